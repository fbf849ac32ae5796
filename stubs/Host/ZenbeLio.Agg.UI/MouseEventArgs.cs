// Plain stand-in for the host application's MouseEventArgs.
using System;

namespace ZenbeLio.Agg.UI
{
	public enum MouseButtons
	{
		Left
	}

	public class MouseEventArgs : EventArgs
	{
		public MouseEventArgs(MouseButtons button)
		{
			Button = button;
		}

		public MouseButtons Button { get; }
	}
}
