/*
 * Lays out one settings group from UI JSON as two columns inside a horizontally scrollable area.
 * Each child property is converted to setting data and turned into a row. The first half of the
 * rows, rounded up, fills the left column and the rest fills the right. Rows whose config name is
 * listed in SettingJsonFile.SpecialKeys are also stored in the caller's shared specialRow
 * dictionary. Rows that are SettingsRowW get the title colour and follow language changes.
 */
using ZenbeLio.MatterControl;
using ZenbeLio.VectorMath;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using ZenbeLio.Agg.UI;
using static ZenbeLio.MatterControl.SlicerConfiguration.SettingsOrganizer;
using MileRia.Setting;
using MileRia.Util;
using ZenbeLio.Agg;

namespace MileRia.View
{
    public class SettingPanel : ScrollableWidget
    {
        /// <summary>
        /// 記錄父容器
        /// </summary>
        FlowLayoutWidget leftContainer, rightContainer;

        public string Key { get; private set; }

        public string Label { get; private set; }

        private Color titleColor = new Color(80, 80, 90);

        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="theme">CS內建型態定義</param>
        /// <param name="printer">印表機資訊</param>
        /// <param name="parentSize">父視窗大小</param>
        /// <param name="panelUiJson">對應介面結構</param>
        /// <param name="allUIField">UIField資料集</param>
        /// <param name="specialRow">特殊欄位Widget存放地點</param>
        /// <param name="setValue">Value設定事件</param>
        public SettingPanel(ThemeConfig theme, PrinterConfig printer, Vector2 parentSize, JProperty panelUiJson, Dictionary<string, ZenbeLio.MatterControl.SlicerConfiguration.UIField> allUIField, Dictionary<string, GuiWidget> specialRow, SetValueAction setValue) : base(horizontalScroll: true)
        {
            AnchorAll();
            this.Key = panelUiJson.Name;
            // When the group has no "label", the literal fallback text is used as the tab title.
            this.Label = (string)(panelUiJson.Value["label"] ?? "Unkown");

            // Two equal columns after reserving 8 units; for example, a parent 808 wide gives (808
            // - 8) / 2 = 400 for each.
            double width = (parentSize.X - 8) / 2;

            leftContainer = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.Absolute,
                VAnchor = VAnchor.Fit | VAnchor.Top,
                Width = width,
            };

            rightContainer = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.Absolute,
                VAnchor = VAnchor.Fit | VAnchor.Top,
                Width = width,
            };

            var horizontalContainer = new FlowLayoutWidget(FlowDirection.LeftToRight);
            horizontalContainer.AddChild(leftContainer);
            horizontalContainer.AddChild(rightContainer);
            AddChild(horizontalContainer);

            // Must run after leftContainer and rightContainer are assigned, since rows are added
            // straight into them.
            CreateSettingWidget(panelUiJson, theme, printer, allUIField, specialRow, setValue);
        }

        /// <summary>
        /// 依據介面結構建立對應Widget
        /// </summary>
        /// <param name="panelUiJson">對應介面結構</param>
        /// <param name="theme">CS內建型態定義</param>
        /// <param name="printer">印表機資訊</param>
        /// <param name="allUIField">UIField資料集</param>
        /// <param name="specialRow">特殊欄位Widget存放地點</param>
        /// <param name="setValue">Value設定事件</param>
        private void CreateSettingWidget(JProperty panelUiJson, ThemeConfig theme, PrinterConfig printer, Dictionary<string, ZenbeLio.MatterControl.SlicerConfiguration.UIField> allUIField, Dictionary<string, GuiWidget> specialRow, SetValueAction setValue)
        {
            int rowIndex = 0;
            // Assumes the group has a "children" entry; without one, calling Children() on null
            // throws.
            IEnumerable<JToken> settings = (panelUiJson.Value["children"]).Children();
            // For example, 7 settings give mid 4, so indexes 0 to 3 go left and 4 to 6 go right.
            var mid = (int)System.Math.Ceiling(settings.Count() / 2d);
            int i = 0;
            foreach (JToken child in settings)
            {
                if (child is JProperty settingJson)
                {
                    var settingData = Util.SettingHelper.UiSettingToSettingData(settingJson);
                    // The continue skips the i++ below, so a setting that yields no data takes no
                    // column slot, though mid still counted it.
                    if (settingData == null) continue;
                    var itemRow = SettingsRowW.CreateItemRow(
                        settingData,
                        printer,
                        theme,
                        ref rowIndex,
                        true,
                        allUIField,
                        null,
                        setValue
                        );

                    //紀錄特例項目
                    if (SettingJsonFile.SpecialKeys.Contains(settingData.SlicerConfigName))
                    {
                        // specialRow is shared by every panel built with it, and Dictionary.Add
                        // throws ArgumentException if the same special key was already stored.
                        specialRow.Add(settingData.SlicerConfigName, itemRow);
                    }

                    //非特例項目定義
                    if (itemRow is SettingsRowW settingsRowW)
                    {
                        settingsRowW.SetTextColor(titleColor);
                        Setting.LanguageWSelector.Instance.LanguageChanged += settingsRowW.ChangeLanguage;
                        // Unsubscribing on Closed keeps the singleton selector from holding on to
                        // rows that have closed.
                        settingsRowW.Closed += (s, e) => Setting.LanguageWSelector.Instance.LanguageChanged -= settingsRowW.ChangeLanguage;
                    }
                    if (i < mid)
                    {
                        leftContainer.AddChild(itemRow);
                    }
                    else
                    {
                        rightContainer.AddChild(itemRow);
                    }
                }
                i++;
            }
        }
    }
}
