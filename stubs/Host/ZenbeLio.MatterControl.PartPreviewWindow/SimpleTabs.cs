// Plain stand-in for the host application's SimpleTabs: a tab bar and the tabs' contents; only the active tab's content is visible.
using System.Collections.Generic;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class SimpleTabs : FlowLayoutWidget
	{
		private readonly List<ITab> allTabs = new List<ITab>();
		private ITab activeTab;

		public SimpleTabs(ThemeConfig theme, GuiWidget rightAnchorItem = null)
			: base(FlowDirection.TopToBottom)
		{
			RightAnchorItem = rightAnchorItem;
			AddChild(TabBar = new Toolbar(theme.TabbarPadding, rightAnchorItem));
		}

		public Toolbar TabBar { get; }

		public GuiWidget RightAnchorItem { get; }

		public IEnumerable<ITab> AllTabs => allTabs;

		public int TabCount => allTabs.Count;

		public ITab ActiveTab
		{
			get => activeTab;
			// This stub only switches which tab content is visible, while the host's SimpleTabs
			// also raises an ActiveTabChanged event.
			set
			{
				if (activeTab != value)
				{
					activeTab = value;
					foreach (var tab in allTabs)
					{
						tab.TabContent.Visible = tab == value;
					}
				}
			}
		}

		public int SelectedTabIndex
		{
			get => allTabs.IndexOf(ActiveTab);
			set => ActiveTab = allTabs[value];
		}

		public void AddTab(GuiWidget tabWidget)
		{
			var tab = (ITab)tabWidget;
			allTabs.Add(tab);
			TabBar.ActionArea.AddChild(tabWidget);
			AddChild(tab.TabContent);
			tab.TabContent.Visible = tab == activeTab;
		}

		public void SetTabVisible(ITab tab, bool visible)
		{
			((GuiWidget)tab).Visible = visible;
			if (!visible && ActiveTab == tab)
			{
				ActiveTab = null;
			}
		}
	}
}
