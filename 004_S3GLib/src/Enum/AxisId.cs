namespace S3GLib.Enum
{
	/// <summary>
	/// Machine axes; X..B are the bit positions of the axis bitfields in the packets.
	/// </summary>
	public enum AxisId
	{
		X = 0,
		Y = 1,
		Z = 2,
		A = 3,
		B = 4,
		V = 5
	}
}
