// Plain stand-in for the host application's MouseEventArgs.
using System;

namespace ZenbeLio.Agg.UI
{
	[Flags]
	public enum MouseButtons
	{
		None = 0, Left = 1, Right = 2, Middle = 4
	}

	public class MouseEventArgs : EventArgs
	{
		public MouseEventArgs(MouseButtons button, int clicks, double x, double y, int wheelDelta)
		{
			Button = button;
			Clicks = clicks;
			X = x;
			Y = y;
			WheelDelta = wheelDelta;
		}

		public MouseButtons Button { get; }
		public int Clicks { get; }
		public double X { get; }
		public double Y { get; }
		public int WheelDelta { get; }
	}
}
