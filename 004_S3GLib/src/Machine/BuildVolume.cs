/*
 * Keeps a machine's build size as three whole-millimetre axis lengths, each settable alone and
 * printable as text.
 */
namespace S3GLib.Machine
{
	/// <summary>The build envelope of a machine, in mm.</summary>
	public class BuildVolume
	{
		private int x;
		private int y;
		private int z;

		public BuildVolume(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void setX(int x) { this.x = x; }
		public void setY(int y) { this.y = y; }
		public void setZ(int z) { this.z = z; }

		public string toString()
		{
			// For example, sizes 200, 150 and 100 give "200 x 150 x 100 mm".
			return x + " x " + y + " x " + z + " mm";
		}
	}
}
