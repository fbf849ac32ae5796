// Plain stand-in for the host application's ToolTab: a SimpleTab with its colours.
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class ToolTab : SimpleTab
	{
		public ToolTab(string tabKey, string tabLabel, SimpleTabs parentTabControl, GuiWidget tabContent, ThemeConfig theme, string tabImageUrl = null)
			: base(tabKey, tabLabel, parentTabControl, tabContent, theme)
		{
		}

		public Color InactiveTabColor { get; set; }

		public Color ActiveTabColor { get; set; }
	}
}
