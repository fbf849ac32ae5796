using System;
using S3GLib.Enum;

namespace S3GLib.Packets
{
	/// <summary>
	/// A reply payload: the response code byte at [0], then the data, read in order by get8/get16/get32.
	/// Reading past the end throws IndexOutOfRangeException.
	/// </summary>
	public class PacketResponse
	{
		private byte[] payload;
		private ResponseCode code;
		private int readIndex = 1;

		public PacketResponse() : this(new byte[] { (byte)ResponseCode.GENERIC_ERROR }) { }

		public PacketResponse(byte[] payload)
		{
			this.payload = payload;
			code = payload.Length > 0 && System.Enum.IsDefined(typeof(ResponseCode), (int)payload[0])
				? (ResponseCode)payload[0] : ResponseCode.UNKNOWN;
		}

		public static PacketResponse timeoutResponse()
		{
			PacketResponse pr = new PacketResponse(new byte[] { 0 });
			pr.code = ResponseCode.TIMEOUT;
			return pr;
		}

		public static PacketResponse okResponse()
		{
			return new PacketResponse(new byte[] { (byte)ResponseCode.SUCCESS });
		}

		public ResponseCode getResponseCode() { return code; }

		public bool isOK() { return code == ResponseCode.SUCCESS; }

		/// <summary>True when no data follows the response code.</summary>
		public bool isEmpty() { return payload.Length <= 1; }

		public byte[] getPayload() { return payload; }

		public int get8()
		{
			return payload[readIndex++];
		}

		public int get16()
		{
			return get8() | (get8() << 8);
		}

		/// <summary>A signed 32-bit value.</summary>
		public long get32()
		{
			return (int)(get16() | (get16() << 16));
		}

		public void printDebug()
		{
			Base.logger.finest(ToString());
		}

		public override string ToString()
		{
			return code + " [" + BitConverter.ToString(payload) + "]";
		}
	}
}
