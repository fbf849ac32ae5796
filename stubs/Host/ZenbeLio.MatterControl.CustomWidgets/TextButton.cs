// Plain stand-in for the host application's TextButton (a button with a label; Click is raised by InvokeClick).
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class TextButton : GuiWidget
	{
		public TextButton(string text, ThemeConfig theme, double pointSize = -1)
		{
			Text = text;
		}

		public Color TextColor { get; set; }

		public Color HoverColor { get; set; }

		public Color MouseDownColor { get; set; }
	}
}
