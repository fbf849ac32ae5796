namespace S3GLib.Stream
{
	/// <summary>
	/// The packet checksum: the 8-bit iButton (Dallas/Maxim) CRC, polynomial x^8 + x^5 + x^4 + 1
	/// (0x8C reflected), starting at 0, over the payload bytes of a packet.
	/// </summary>
	public class IButtonCrc
	{
		private byte crc = 0;

		public void update(byte data)
		{
			crc ^= data;
			for (int i = 0; i < 8; i++)
			{
				crc = (byte)((crc & 0x01) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
			}
		}

		public byte getCrc() { return crc; }

		public void reset() { crc = 0; }

		public static byte compute(byte[] data, int offset, int count)
		{
			IButtonCrc c = new IButtonCrc();
			for (int i = offset; i < offset + count; i++)
				c.update(data[i]);
			return c.getCrc();
		}
	}
}
