// Plain stand-in for the host application's PrinterViewState: what the printer's bed view shows.
using ZenbeLio.MatterControl.PartPreviewWindow;

namespace ZenbeLio.MatterControl
{
	public class PrinterViewState
	{
		public PartViewMode ViewMode { get; set; } = PartViewMode.Model;
	}
}
