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

		public PopupMenuButton(ThemeConfig theme)
		{
		}

		public PopupMenuButton(ZenbeLio.Agg.Image.ImageBuffer icon, ThemeConfig theme)
			: this(new ImageWidget(icon), theme)
		{
		}

		/// <summary>Builds the menu each time the button opens it.</summary>
		public System.Func<GuiWidget> DynamicPopupContent { get; set; }

		public GuiWidget PopupContent { get; set; }

		public bool AlignToRightEdge { get; set; }

		public bool DrawArrow { get; set; }
	}
}
