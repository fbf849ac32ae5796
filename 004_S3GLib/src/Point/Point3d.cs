namespace S3GLib.Point
{
	/// <summary>
	/// A point on X, Y, Z: a coordinate system offset.
	/// </summary>
	public class Point3d
	{
		public double x;
		public double y;
		public double z;

		public Point3d() { }

		public Point3d(double x, double y, double z)
		{
			this.x = x; this.y = y; this.z = z;
		}
	}
}
