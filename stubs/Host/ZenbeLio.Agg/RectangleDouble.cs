// Plain stand-in for the host application's RectangleDouble (left, bottom, right, top).
namespace ZenbeLio.Agg
{
	public struct RectangleDouble
	{
		public double Left;
		public double Bottom;
		public double Right;
		public double Top;

		public RectangleDouble(double left, double bottom, double right, double top)
		{
			Left = left;
			Bottom = bottom;
			Right = right;
			Top = top;
		}

		public double Width => Right - Left;

		public double Height => Top - Bottom;
	}
}
