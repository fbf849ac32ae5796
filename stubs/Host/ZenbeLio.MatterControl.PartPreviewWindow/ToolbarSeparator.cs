// Plain stand-in for the host application's ToolbarSeparator (a line between toolbar buttons; nothing is drawn).
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class ToolbarSeparator : GuiWidget
	{
		public ToolbarSeparator(Color color, BorderDouble margin)
		{
			BackgroundColor = color;
			Margin = margin;
		}
	}
}
