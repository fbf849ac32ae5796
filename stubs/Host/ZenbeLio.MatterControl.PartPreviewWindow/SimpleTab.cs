// Plain stand-in for the host application's SimpleTab: a tab button of a SimpleTabs; a click makes it the active tab.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class SimpleTab : GuiWidget, ITab
	{
		protected SimpleTabs parentTabControl;

		public SimpleTab(string tabKey, string tabLabel, SimpleTabs parentTabControl, GuiWidget tabContent, ThemeConfig theme)
		{
			Key = tabKey;
			Text = tabLabel;
			this.parentTabControl = parentTabControl;
			TabContent = tabContent;
		}

		public string Key { get; }

		public GuiWidget TabContent { get; }

		public string Title { get; set; }

		public override void OnClick(MouseEventArgs mouseEvent)
		{
			if (parentTabControl != null)
			{
				parentTabControl.ActiveTab = this;
			}

			base.OnClick(mouseEvent);
		}
	}
}
