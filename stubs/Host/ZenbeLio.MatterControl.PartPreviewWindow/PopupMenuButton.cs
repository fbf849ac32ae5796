// Plain stand-in for the host application's PopupMenuButton: a button showing a widget, holding the menu it pops up.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class PopupMenuButton : GuiWidget
	{
		public PopupMenuButton(GuiWidget viewWidget, ThemeConfig theme)
		{
			AddChild(viewWidget);
		}

		public GuiWidget PopupContent { get; set; }

		public bool AlignToRightEdge { get; set; }

		public bool DrawArrow { get; set; }
	}
}
