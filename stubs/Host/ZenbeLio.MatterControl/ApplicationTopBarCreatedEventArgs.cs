// Plain stand-in for the host application's ApplicationTopBarCreatedEventArgs: the top bar that plug-ins add their widgets to.
using System;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl
{
	public class ApplicationTopBarCreatedEventArgs : EventArgs
	{
		public ApplicationTopBarCreatedEventArgs(GuiWidget source)
		{
			Source = source;
		}

		public GuiWidget Source { get; }
	}
}
