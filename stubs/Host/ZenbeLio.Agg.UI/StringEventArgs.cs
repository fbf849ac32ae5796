// Plain stand-in for the host application's StringEventArgs (an event carrying one string).
using System;

namespace ZenbeLio.Agg.UI
{
	public class StringEventArgs : EventArgs
	{
		public StringEventArgs(string data)
		{
			Data = data;
		}

		public string Data { get; }
	}
}
