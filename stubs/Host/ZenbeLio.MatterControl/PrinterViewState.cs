// Plain stand-in for the host application's PrinterViewState: what the printer's bed view shows.
using ZenbeLio.MatterControl.PartPreviewWindow;

namespace ZenbeLio.MatterControl
{
	public class PrinterViewState
	{
		private PartViewMode viewMode = PartViewMode.Model;

		public event System.EventHandler<ViewModeChangedEventArgs> ViewModeChanged;

		public PartViewMode ViewMode
		{
			get => viewMode;
			set
			{
				if (viewMode != value)
				{
					var previousMode = viewMode;
					viewMode = value;
					ViewModeChanged?.Invoke(this, new ViewModeChangedEventArgs { ViewMode = value, PreviousMode = previousMode });
				}
			}
		}
	}
}
