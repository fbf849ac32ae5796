// Plain stand-in for the host application's OverflowBar: a Toolbar with a button for the actions that don't fit.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class OverflowBar : Toolbar
	{
		public OverflowBar(ThemeConfig theme)
			: base(theme.TabbarPadding)
		{
			OverflowButton = new GuiWidget { Name = "Overflow Button" };
		}

		public GuiWidget OverflowButton { get; }
	}
}
