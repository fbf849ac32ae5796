using System;
using System.Collections.Generic;
using S3GLib.Stream;

namespace S3GLib.Packets
{
	/// <summary>
	/// Builds one framed packet: start byte 0xD5, payload length, payload (command byte, then its
	/// little-endian arguments), CRC of the payload.
	/// </summary>
	public class PacketBuilder
	{
		public const byte START_BYTE = 0xD5;

		private List<byte> payload = new List<byte>();

		public PacketBuilder(byte command)
		{
			payload.Add(command);
		}

		public void add8(int v)
		{
			payload.Add((byte)(v & 0xFF));
		}

		public void add16(int v)
		{
			add8(v);
			add8(v >> 8);
		}

		public void add32(long v)
		{
			add16((int)(v & 0xFFFF));
			add16((int)((v >> 16) & 0xFFFF));
		}

		public void addFloat(float f)
		{
			byte[] bytes = BitConverter.GetBytes(f);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			payload.AddRange(bytes);
		}

		/// <summary>Adds up to max characters and a NUL; returns the number of characters added.</summary>
		public int addString(string s, int max)
		{
			int count = Math.Min(s.Length, max);
			for (int i = 0; i < count; i++)
				add8(s[i]);
			add8(0);
			return count;
		}

		public byte[] getPacket()
		{
			byte[] packet = new byte[payload.Count + 3];
			packet[0] = START_BYTE;
			packet[1] = (byte)payload.Count;
			payload.CopyTo(packet, 2);
			packet[packet.Length - 1] = IButtonCrc.compute(packet, 2, payload.Count);
			return packet;
		}
	}
}
