/*
 * Plain holder for an x, y, z offset, with setters and getters; the parameterless constructor
 * leaves all three at 0.
 */
namespace S3GLib.Machine
{
	public class ToolheadsOffset
	{
		private double x;
		private double y;
		private double z;

		public ToolheadsOffset()
		{

		}

		public ToolheadsOffset( double x, double y, double z )
		{
			setX( x );
			setY( y );
			setZ( z );
		}

		public void setX( double x )
		{
			this.x = x;
		}

		public void setY( double y )
		{
			this.y = y;
		}

		public void setZ( double z )
		{
			this.z = z;
		}

		public double X()
		{
			return x;
		}

		public double Y()
		{
			return y;
		}

		public double Z()
		{
			return z;
		}

	}
}
