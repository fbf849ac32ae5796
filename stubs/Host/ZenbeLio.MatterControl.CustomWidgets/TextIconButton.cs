// Plain stand-in for the host application's TextIconButton: a button with a label and an image.
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class TextIconButton : GuiWidget
	{
		public TextIconButton(string text, ImageBuffer icon, ThemeConfig theme)
		{
			Text = text;
		}

		public Color MouseDownColor { get; set; }

		public Color NormalBackColor { get; set; }
	}
}
