/*
 * Shows one settings tab as a splitter, with a tree of page names on the left and the chosen
 * page's settings on the right. AddPages builds one tree node and one SettingPageView per page
 * setting, keys the views by page name, and shows the first view. Selecting a node swaps the right
 * pane to the view whose key matches the page setting stored in that node's Tag. Node labels are
 * re-localized whenever the language changes, and every built view is closed when the tab closes.
 */
using Belraren.Slicing;
using MileRia.Setting;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using System.Collections.Generic;
using System.Linq;
using ZenbeLio.Localizations;

namespace MileRia.View.Slicing.PrusaSlicer
{
    public class SettingTabView : FlowLayoutWidget
    {
        private ThemeConfig theme;
        private PrinterConfig printer;
        private readonly TreeView pageTreeView;
        private Splitter horizontalSplitter;
        private FlowLayoutWidget rootColumn;

        public string TabName { get; set; }

        /// <summary>
        /// If two page settings share a name, the later view replaces the earlier one, and both
        /// tree nodes then open the later view.
        /// </summary>
        private Dictionary<string, SettingPageView> pages
            = new Dictionary<string, SettingPageView>();

        public SettingTabView(ThemeConfig theme, PrinterConfig printer)
            : base(FlowDirection.LeftToRight)
        {
            this.theme = theme;
            this.printer = printer;
            this.LayoutEngine = new LayoutEngineFlow(ZenbeLio.Agg.UI.FlowDirection.TopToBottom);
            this.HAnchor = HAnchor.Stretch;
            this.VAnchor = VAnchor.Stretch;

            horizontalSplitter = new Splitter()
            {
                SplitterDistance = 200,
                SplitterSize = theme.SplitterWidth,
                SplitterBackground = theme.SplitterBackground
            };
            horizontalSplitter.AnchorAll();

            // Nav Tree View
            pageTreeView = new TreeView(theme)
            {
                HAnchor = HAnchor.Stretch,
                VAnchor = VAnchor.Stretch,
                Margin = 0
            };

            pageTreeView.AfterSelect += this.TreeViewAfterSelect;

            horizontalSplitter.Panel1.AddChild(pageTreeView);
            AddChild(horizontalSplitter);

            rootColumn = new FlowLayoutWidget(ZenbeLio.Agg.UI.FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.Fit,
                VAnchor = VAnchor.Fit,
                Margin = new BorderDouble(0)
            };
            // OnLanguageChanged walks only this column's direct children, so top-level nodes must
            // be added here to be relabelled.
            pageTreeView.AddChild(rootColumn);

            LanguageWSelector.Instance.LanguageChanged += OnLanguageChanged;
            // Unsubscribing on close stops the language singleton from holding this tab and
            // calling into it after it is gone.
            Closed += (s, e) =>
            {
                LanguageWSelector.Instance.LanguageChanged -= OnLanguageChanged;
                // Pages not shown at the time are not children, so they are closed here.
                foreach (var page in pages.Values)
                {
                    page.Close();
                }
            };
        }

        /// <summary>
        /// TabName must be set before this call, because each page copies it as it is built. An
        /// empty PageSettings makes First() throw InvalidOperationException.
        /// </summary>
        public void AddPages(UiTabSetting uiTabSetting, Dictionary<string, SettingRowView> allSettingRows)
        {
            LoadPageNodes(uiTabSetting);

            foreach (var pageSetting in uiTabSetting.PageSettings)
            {
                var pageView = new SettingPageView(theme, printer)
                {
                    TabParent = this.TabName,
                };

                pageView.AddGroups(pageSetting, allSettingRows);
                pages[pageSetting.Name] = pageView;
            }

            // The first page is shown before any node is selected.
            horizontalSplitter.Panel2.AddChild(pages.Values.First());

            // CreateTreeNode sets the raw Label, so this call swaps in the localized text at once.
            OnLanguageChanged();
        }

        void LoadPageNodes(UiTabSetting uiTabSetting)
        {
            foreach (var pageSetting in uiTabSetting.PageSettings)
            {
                var rootNode = CreateTreeNode(pageSetting);
                rootNode.TreeView = pageTreeView;
                rootColumn.AddChild(rootNode);
            }
        }

        private TreeNode CreateTreeNode(UiPageSetting pageSetting)
        {
            return new TreeNode(theme)
            {
                Text = pageSetting.Label,
                Tag = pageSetting,
                TextColor = theme.TextColor,
                PointSize = theme.DefaultFontSize,
                Margin = new BorderDouble(0, 2),
            };
        }

        private void TreeViewAfterSelect(object s, TreeNode node)
        {
            // The current page is removed before the chosen one is added, so the right pane holds
            // one page at a time.
            horizontalSplitter.Panel2.RemoveChildren();
            foreach (var page in pages.Values)
            {
                page.ClearRemovedFlag();
            }

            // With no selection, or a Tag that is not a UiPageSetting, the right pane stays empty.
            if (pageTreeView.SelectedNode != null)
            {
                var selectedPage = pageTreeView.SelectedNode.Tag as UiPageSetting;
                if (selectedPage != null)
                {
                    // Throws KeyNotFoundException if no page view was built under this name.
                    var pageView = pages[selectedPage.Name];
                    horizontalSplitter.Panel2.AddChild(pageView);
                }
            }
        }

        public void OnLanguageChanged()
        {
            foreach (GuiWidget child in rootColumn.Children)
            {
                if (child is TreeNode node
                    && node.Tag is UiPageSetting setting)
                {
                    // Localizing the stored Label each time, not the current Text, means repeated
                    // language switches never translate already-translated text.
                    node.Text = setting.Label.Localize();
                }
            }
        }
    }
}
