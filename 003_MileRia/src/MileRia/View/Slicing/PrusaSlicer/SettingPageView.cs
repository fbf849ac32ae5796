/*
 * Builds the contents of one settings page: a scrollable column holding one boxed, titled section
 * per group in the page's layout data, each filled with a row per setting. The page's TabParent is
 * copied to each group and then to each row, and the rows are registered by name in the shared
 * dictionary that the settings view uses to save and refresh values. Group titles follow language
 * changes until their section closes.
 */
using System.Collections.Generic;
using ZenbeLio.MatterControl;
using ZenbeLio.Localizations;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using Belraren.Slicing;
using ZenbeLio.Agg.Image;
using ZenbeLio.MatterControl.CustomWidgets;
using MileRia.Setting;

namespace MileRia.View.Slicing.PrusaSlicer
{
    public class SettingGroupView
    {
        public string TabParent { get; set; }
        public SectionWidget GroupSection { get; private set; }
        private ThemeConfig theme;
        private FlowLayoutWidget contentPanel;
        private UiGroupSetting uiGroupSetting;

        /// <summary>
        /// The section is added to the page column and styled at once; AddRows fills it afterwards.
        /// </summary>
        public SettingGroupView(GuiWidget settingsColumn, UiGroupSetting uiGroupSetting, ThemeConfig theme)
        {
            this.theme = theme;
            this.uiGroupSetting = uiGroupSetting;

            contentPanel = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.Stretch,
                VAnchor = VAnchor.Fit
            };

            GroupSection = new SectionWidget(
                uiGroupSetting.Label,
                contentPanel,
                theme)
            {
                Name = uiGroupSetting.Name + "-Section",
                HAnchor = HAnchor.Stretch,
                VAnchor = VAnchor.Fit,
            };
            settingsColumn.AddChild(GroupSection);

            theme.ApplyBoxStyle(GroupSection);

            LanguageWSelector.Instance.LanguageChanged += OnLanguageChanged;
            GroupSection.Closed += (s, e) => LanguageWSelector.Instance.LanguageChanged -= OnLanguageChanged;
            OnLanguageChanged();
        }

        /// <summary>
        /// The row index continues from the number of rows already registered and is advanced by
        /// each row through the ref parameter. A row with no Content widget is neither shown nor
        /// registered, and a duplicate name replaces the earlier entry.
        /// </summary>
        public void AddRows(UiGroupSetting groupSetting, PrinterConfig printer, Dictionary<string,SettingRowView> allSettingRows)
        {
            var index = allSettingRows.Count;
            foreach (var rowSetting in groupSetting.RowSettings)
            {
                if (new SettingRowView(theme, printer, rowSetting, ref index) is SettingRowView settingRow)
                {
                    // TabParent must already be set on this group, because it decides which
                    // settings object the row is saved to and read from.
                    settingRow.TabParent = TabParent;
                    if (settingRow.Content != null)
                    {
                        allSettingRows[settingRow.Name] = settingRow;
                        contentPanel.AddChild(settingRow.Content);
                    }
                }
            }
        }

        public void OnLanguageChanged()
        {
            GroupSection.Text = uiGroupSetting.Label.Localize();
        }
    }

    /// <summary>
    /// Page set must have TabParent assigned before AddGroups is called, since each group and its
    /// rows take their tab name from it.
    /// </summary>
    public class SettingPageView : ScrollableWidget
	{
        public string TabParent { get; set; }
        private FlowLayoutWidget settingsColumn;
		private ThemeConfig theme;
        private PrinterConfig printer;

        public SettingPageView(ThemeConfig theme,PrinterConfig printer) : base(true)
        {
            this.theme = theme;
            this.printer = printer;
            ScrollArea.HAnchor |= HAnchor.Stretch;
            AnchorAll();
            this.BackgroundColor = theme.MinimalShade;

            settingsColumn = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.MaxFitOrStretch
            };

            this.AddChild(settingsColumn);
        }

        public void AddGroups(UiPageSetting pageSetting,  Dictionary<string, SettingRowView> allSettingRows)
        {
            foreach (var uiGroupSetting in pageSetting.GroupSettings)
            {
                // TabParent is set in the initializer so it is already in place when AddRows tags
                // the rows.
                var groupView = new SettingGroupView(settingsColumn,uiGroupSetting,theme)
                {
                    TabParent = TabParent,
                };
                groupView.AddRows(uiGroupSetting, printer, allSettingRows);
            }
        }
	}
}
