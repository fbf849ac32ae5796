// Plain stand-in for the host application's ViewModeChangedEventArgs (the new and the previous view mode).
using System;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class ViewModeChangedEventArgs : EventArgs
	{
		public PartViewMode ViewMode { get; set; }

		public PartViewMode PreviousMode { get; set; }
	}
}
