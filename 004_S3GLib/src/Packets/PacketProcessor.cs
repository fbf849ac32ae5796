/*
 * Parses a reply packet one byte at a time with a state machine: start byte, length byte, that
 * many payload bytes fed through the iButton CRC, then the CRC byte. processByte returns true once
 * the CRC matches, and getResponse then wraps the payload. A bad start byte or a bad CRC throws.
 */
using System;
using System.Collections.Generic;
using S3GLib.Stream;

namespace S3GLib.Packets
{
	/// <summary>
	/// Reads a reply packet byte by byte: start byte, length, payload, CRC.
	/// </summary>
	public class PacketProcessor
	{
		public class CRCException : Exception
		{
			public CRCException(string message) : base(message) { }
		}

		public class PacketNoiseException : Exception
		{
			public PacketNoiseException(string message) : base(message) { }
		}

		private enum PacketState { START, LENGTH, PAYLOAD, CRC, DONE }

		private PacketState state = PacketState.START;
		private int length;
		private List<byte> payload = new List<byte>();
		private IButtonCrc crc = new IButtonCrc();

		/// <summary>Takes the next byte; true when the packet is complete.</summary>
		public bool processByte(byte b)
		{
			switch (state)
			{
				case PacketState.START:
					if (b != PacketBuilder.START_BYTE)
						throw new PacketNoiseException("Bad start byte " + b);
					state = PacketState.LENGTH;
					return false;
				case PacketState.LENGTH:
					length = b;
					payload.Clear();
					crc.reset();
					// A zero length skips PAYLOAD, so the next byte is compared with the freshly
					// reset CRC of 0.
					state = length == 0 ? PacketState.CRC : PacketState.PAYLOAD;
					return false;
				case PacketState.PAYLOAD:
					payload.Add(b);
					crc.update(b);
					if (payload.Count == length)
						state = PacketState.CRC;
					return false;
				case PacketState.CRC:
					if (b != crc.getCrc())
					{
						// Going back to START before throwing lets this processor read the next
						// packet.
						state = PacketState.START;
						throw new CRCException("CRC mismatch: expected " + crc.getCrc() + ", got " + b);
					}
					state = PacketState.DONE;
					return true;
				// DONE ignores further bytes and keeps returning true, because no code here leaves
				// DONE.
				default:
					return true;
			}
		}

		public PacketResponse getResponse()
		{
			return new PacketResponse(payload.ToArray());
		}
	}
}
