// Plain stand-in for the host application's LinkLabel (a clickable text).
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class LinkLabel : GuiWidget
	{
		public LinkLabel(string text, ThemeConfig theme, double pointSize = 12)
		{
			Text = text;
		}
	}
}
