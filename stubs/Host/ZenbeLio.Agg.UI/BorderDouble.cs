// Plain stand-in for the host application's BorderDouble (left, bottom, right, top sizes).
namespace ZenbeLio.Agg.UI
{
	public struct BorderDouble
	{
		public double Left;
		public double Bottom;
		public double Right;
		public double Top;

		public BorderDouble(double valueForAll)
			: this(valueForAll, valueForAll, valueForAll, valueForAll)
		{
		}

		public BorderDouble(double leftRight, double bottomTop)
			: this(leftRight, bottomTop, leftRight, bottomTop)
		{
		}

		public BorderDouble(double left = 0, double bottom = 0, double right = 0, double top = 0)
		{
			Left = left;
			Bottom = bottom;
			Right = right;
			Top = top;
		}

		/// <summary>A copy with the given sides changed.</summary>
		public BorderDouble Clone(double? left = null, double? bottom = null, double? right = null, double? top = null)
		{
			return new BorderDouble(left ?? Left, bottom ?? Bottom, right ?? Right, top ?? Top);
		}

		public double Height => Bottom + Top;

		public static implicit operator BorderDouble(double valueForAll) => new BorderDouble(valueForAll);
	}
}
