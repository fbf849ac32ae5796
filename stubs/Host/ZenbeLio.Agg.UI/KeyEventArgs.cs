// Plain stand-in for the host application's KeyEventArgs (a key press).
using System;

namespace ZenbeLio.Agg.UI
{
	public class KeyEventArgs : EventArgs
	{
	}
}
