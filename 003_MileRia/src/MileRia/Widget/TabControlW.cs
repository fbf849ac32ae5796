/*
 * A vertical container with a tab bar on top and tab contents below. It keeps an ordered list of
 * ITab objects and shows only the active tab's content. Adding a tab does three things: it wires
 * the tab's click handler, puts its widget in the bar's ActionArea, and adds its content to
 * TabContainer, which is the control itself unless a subclass changes it. A click, a key, an index
 * or closing a tab all end by setting ActiveTab. That setter updates content visibility and raises
 * ActiveTabChanged.
 */
using ZenbeLio.Agg.UI;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.VectorMath;
using System;
using System.Collections.Generic;
using System.Linq;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl;

namespace MileRia.Widget
{
    public class TabControlW : FlowLayoutWidget
    {
        private ITab _activeTab;
        protected List<ITab> _allTabs = new List<ITab>();

        public int FirstMovableTab { get; set; } = int.MaxValue;

        public TabControlW(ThemeConfig theme, GuiWidget rightAnchorItem = null)
            : base(FlowDirection.TopToBottom)
        {
            // This must be set before AddChild(TabBar) below, because the AddChild override reads
            // TabContainer to decide where children go.
            this.TabContainer = this;

            // Without a right-anchored item the bar is an OverflowBar. Otherwise it is a Toolbar
            // that holds that item.
            if (rightAnchorItem == null)
            {
                TabBar = new OverflowBar(theme)
                {
                    HAnchor = HAnchor.Stretch,
                    VAnchor = VAnchor.Fit,
                };
            }
            else
            {
                TabBar = new Toolbar(theme.TabbarPadding, rightAnchorItem)
                {
                    HAnchor = HAnchor.Stretch,
                    VAnchor = VAnchor.Fit,
                };
            }

            this.AddChild(TabBar);
        }

        public Toolbar TabBar { get; }
        public GuiWidget TabContainer { get; protected set; }

        public event EventHandler ActiveTabChanged;

        public IEnumerable<ITab> AllTabs => _allTabs;

        public int TabCount => _allTabs.Count;

        public virtual void AddTab(GuiWidget tabWidget, int position = -1)
        {
            // tabWidget must implement ITab. Otherwise tab is null and reading TabContent below
            // throws.
            ITab tab = tabWidget as ITab;

            // With -1 the tab goes at the end of the list, and -1 is also passed to AddChild
            // below. The same index is used for both, so list order and bar order stay in step.
            if (position == -1)
            {
                _allTabs.Add(tab);
            }
            else
            {
                _allTabs.Insert(position, tab);
            }

            tabWidget.Click += TabWidget_Click;

            TabBar.ActionArea.AddChild(tabWidget, position);
            // New content keeps its current visibility until ActiveTab next changes, since only
            // that setter toggles Visible.
            this.TabContainer.AddChild(tab.TabContent);
        }

        /// <summary>
        /// This overload takes separate indices for the tab list and the bar's children.
        /// tabPosition must lie in 0..TabCount, because it is always inserted and -1 is not treated
        /// specially.
        /// </summary>
        public virtual void AddTab(GuiWidget tabWidget, int tabPosition, int widgetPosition)
        {
            ITab tab = tabWidget as ITab;

            _allTabs.Insert(tabPosition, tab);

            tabWidget.Click += TabWidget_Click;

            TabBar.ActionArea.AddChild(tabWidget, widgetPosition);
            this.TabContainer.AddChild(tab.TabContent);
        }

        void TabWidget_Click(object sender, MouseEventArgs e)
        {
            // Only left clicks change the active tab.
            if (e.Button == MouseButtons.Left)
            {
                var selectedTab = sender as ITab;
                this.ActiveTab = selectedTab;
                selectedTab.TabContent.Focus();
            }
        }

        public string SelectedTabKey
        {
            get
            {
                return this.ActiveTab.Key;
            }
            set
            {
                // If no key matches, the first tab is selected. If several tabs share the key, the
                // last match wins because the loop never breaks. An empty tab list throws on this
                // index.
                ITab selectedTab = _allTabs[0];

                foreach (ITab tab in _allTabs)
                {
                    if (tab.Key == value)
                    {
                        selectedTab = tab;
                    }
                }

                this.ActiveTab = selectedTab;
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                // This returns -1 when no tab is active or the active tab is not in the list.
                return _allTabs.IndexOf(this.ActiveTab);
            }
            set
            {
                this.ActiveTab = _allTabs[value];
            }
        }

        internal virtual void CloseTab(ITab tab)
        {
            _allTabs.Remove(tab);

            tab.TabContent.Close();
            (tab as GuiWidget)?.Close();

            // The last remaining tab becomes active whichever tab was active before. For example,
            // closing B from A, B, C activates C. Closing the last tab sets null, which hides
            // nothing further and raises the event.
            this.ActiveTab = _allTabs.LastOrDefault();
        }

        public ITab ActiveTab
        {
            get
            {
                return _activeTab;
            }
            set
            {
                // Setting the tab that is already active changes nothing and raises no event.
                if (_activeTab != value)
                {
                    _activeTab = value;

                    GuiWidget newActiveTab = value as GuiWidget;

                    foreach (var tab in _allTabs)
                    {
                        // Content is visible only for the tab that is the same object as the new
                        // value. Setting null hides every tab's content.
                        tab.TabContent.Visible = tab == newActiveTab;
                    }

                    this.OnActiveTabChanged();
                }
            }
        }

        public override GuiWidget AddChild(GuiWidget childToAdd, int indexInChildrenList = -1)
        {
            // Children go to TabContainer when it is a different widget, so content added directly
            // still lands in the content area.
            if (this.TabContainer == this)
            {
                return base.AddChild(childToAdd, indexInChildrenList);
            }
            else
            {
                return this.TabContainer.AddChild(childToAdd, indexInChildrenList);
            }
        }

        protected virtual void OnActiveTabChanged()
        {
            // Handlers receive this control as sender and null event args.
            this.ActiveTabChanged?.Invoke(this, null);
        }

        internal int GetTabIndex(SimpleTab tab)
        {
            return _allTabs.IndexOf(tab);
        }
    }
}
