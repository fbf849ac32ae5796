/*
 * Builds a view that takes the groups under the "advanced" key of a UI JSON and splits them
 * between two stacked tab sets. Each non-empty group becomes a SettingPanel inside a ToolTab. The
 * first half of the groups, rounded up, goes to the upper set and the rest to the lower set. The
 * two containers share the parent's height minus 40, and this is recomputed whenever the view is
 * resized. Tabs keyed "dual" are collected so that SetDualTabVisible can later show or hide them.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.VectorMath;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using MileRia.Util;

namespace MileRia.View
{
    public class AdvancedSSetingView : FlowLayoutWidget
    {
        /// <summary>
        /// Black with alpha 8, so both tab bars get only a faint tint over whatever is behind them.
        /// </summary>
        private Color subToolbarColor = new Color(0, 0, 0, 8);

        /// <summary>
        /// Holds only the tabs whose key is "dual"; SetDualTabVisible walks this list.
        /// </summary>
        public List<ToolTab> SpecialTabs = new List<ToolTab>();

        private FlowLayoutWidget upContainer;

        private FlowLayoutWidget downContainer;

        private SimpleTabs upTabs;

        private SimpleTabs downTabs;

        public override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            // While the parent has no height the resize is ignored and the containers keep their
            // previous heights.
            if (Parent.Size.Y > 0)
            {
                UpdateHeight(Parent.Size);
            }
        }

        private void UpdateHeight(Vector2 parentSize)
        {
            // The 40 units are reserved and the remainder is halved; for example, a parent 640
            // high gives (640 - 40) / 2 = 300 for each container.
            var height = (parentSize.Y - 40) / 2;
            upContainer.Height = height;
            downContainer.Height = height;
        }

        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="theme">CS內建型態定義</param>
        /// <param name="printer">印表機資訊</param>
        /// <param name="parentSize">父視窗2D長寬</param>
        /// <param name="uiJson">介面結構</param>
        /// <param name="allUIField">UIField資料集</param>
        /// <param name="specialRow">特殊欄位Widget存放地點</param>
        /// <param name="setValue">Value設定事件</param>
        public AdvancedSSetingView(ThemeConfig theme, PrinterConfig printer, Vector2 parentSize, JObject uiJson, Dictionary<string, ZenbeLio.MatterControl.SlicerConfiguration.UIField> allUIField, Dictionary<string, GuiWidget> specialRow, SetValueAction setValue)
        {
            LayoutEngine = new LayoutEngineFlow(FlowDirection.TopToBottom);
            HAnchor = HAnchor.Stretch;
            VAnchor = VAnchor.Stretch;

            // Absolute vertical anchoring lets the height set by UpdateHeight stick; UpdateHeight
            // must run after both containers exist, or it would dereference null.
            upContainer = new FlowLayoutWidget(FlowDirection.TopToBottom) { HAnchor = HAnchor.Stretch, VAnchor = VAnchor.Absolute };
            downContainer = new FlowLayoutWidget(FlowDirection.TopToBottom) { HAnchor = HAnchor.Stretch, VAnchor = VAnchor.Absolute };

            UpdateHeight(parentSize);

            upTabs = new SimpleTabs(theme) { HAnchor = HAnchor.Stretch, VAnchor = VAnchor.Stretch };
            upTabs.TabBar.BorderColor = Color.White;
            upTabs.TabBar.Border = new BorderDouble(0, 1, 0, 0);
            upTabs.TabBar.BackgroundColor = subToolbarColor;

            downTabs = new SimpleTabs(theme) { HAnchor = HAnchor.Stretch, VAnchor = VAnchor.Stretch };
            downTabs.TabBar.BorderColor = Color.White;
            downTabs.TabBar.Border = new BorderDouble(0, 1, 0, 0);
            downTabs.TabBar.BackgroundColor = subToolbarColor;

            upContainer.AddChild(upTabs);
            downContainer.AddChild(downTabs);
            AddChild(upContainer);
            AddChild(downContainer);
            // Without an "advanced" entry both tab sets stay empty and no tab is selected.
            if (uiJson?["advanced"] != null)
            {
                IEnumerable<JToken> groups = (uiJson["advanced"]["children"]).Children();
                // Rounds up so the upper set gets the odd group, e.g. 5 groups give mid 3: indexes
                // 0 to 2 go up and 3 to 4 go down. An empty group hits the continue below and
                // skips the i++, so it takes no slot, but it is still counted in mid.
                var mid = (int)System.Math.Ceiling(groups.Count() / 2d);
                int i = 0;
                foreach (JToken child in groups)
                {
                    if (child is JProperty groupJson)
                    {
                        var groupChildren = groupJson.Value["children"];
                        if (groupChildren == null || groupChildren.Children().Count() == 0) continue;

                        var settingPanel = new SettingPanel(
                            theme,
                            printer,
                            parentSize,
                            groupJson,
                            allUIField,
                            specialRow,
                            setValue
                        );

                        // Groups are placed by the running count i rather than by name, so their
                        // order in the JSON decides which set they land in.
                        var belongTabs = i < mid ? upTabs : downTabs;

                        var toolTab = new ToolTab(
                                settingPanel.Key,
                                settingPanel.Label,
                                belongTabs,
                                settingPanel,
                                theme)
                        {
                            Name = settingPanel.Key,
                            VAnchor = VAnchor.Absolute,
                            Title = settingPanel.Label,
                        };

                        // Each tab stays subscribed to the language selector until it closes.
                        Setting.LanguageWSelector.Instance.LanguageChanged += toolTab.ChangeLanguage;
                        // Unsubscribing on Closed stops the singleton selector from keeping a
                        // closed tab alive and calling into it.
                        toolTab.Closed += (s, e) => Setting.LanguageWSelector.Instance.LanguageChanged -= toolTab.ChangeLanguage;

                        belongTabs.AddTab(toolTab);

                        //記錄所有雙噴才有的項目
                        if (toolTab.Key == "dual")
                        {
                            // Only tabs with this exact key are tracked; other tabs never change
                            // visibility through SetDualTabVisible.
                            SpecialTabs.Add(toolTab);
                        }
                    }
                    i++;
                }
                // Selecting index 0 is guarded because a set can end up with no tabs, for example
                // when every group is empty or there is only one group.
                if (upTabs.TabCount > 0)
                {
                    upTabs.SelectedTabIndex = 0;
                }
                if (downTabs.TabCount > 0)
                {
                    downTabs.SelectedTabIndex = 0;
                }
            }

        }

        /// <summary>
        /// Applies the visibility through downTabs for every tracked tab, whichever set it was
        /// added to.
        /// </summary>
        public void SetDualTabVisible(bool visible)
        {
            foreach (ToolTab tab in SpecialTabs)
            {
                downTabs.SetTabVisible(tab, visible);
            }
        }
    }
}
