/*
 * Builds a two-tab slicer settings panel, Basic and Advanced, and keeps it in step with the
 * slicer's settings JSON file. The Basic tab has profile, material and support drop-downs above
 * rows built from the "basic" section of the UI JSON, while the Advanced tab receives the same
 * AllUIField and SpecialRow dictionaries. Edits in either tab flow through SetValueAction into the
 * JSON file, whose AnyJChanged and SpecialSettingValueChanged events flow back into
 * UpdateUISettings and UpdateUIEnable. On a printer change the order is: fill the drop-downs,
 * reload the setting files for the chosen names, then apply row visibility and enabled states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.SettingsManagement;
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.VectorMath;
using Newtonsoft.Json.Linq;
using MileRia.Setting;
using MileRia.Util;
using MileRia.Widget;
using static ZenbeLio.MatterControl.SlicerConfiguration.SliceSettingData;
using Belraren.Slicing;

namespace MileRia.View
{
    public class SliceSettingsViewC : SimpleTabs
    {
        /// <summary>
        /// Read through ApplicationController on every access rather than cached, so it always
        /// refers to the slicer's current JSON file object.
        /// </summary>
        private SettingJsonFile jsonFile { get { return ApplicationController.Instance.Slicer.JsonFile; } }

        private DropDownRow profileRow;
        private DropDownRow materialRow;
        private DropDownRow supportRow;

        private ToolTab basicToolTab;
        private ToolTab advance;

        /// <summary>
        /// Alpha 0x0F over black gives the tab bar only a faint grey tint.
        /// </summary>
        private Color toolbarColor = new Color(0x00, 0x00, 0x00, 0x0F);
        public TextButton resetSettingButton;

        /// <summary>
        /// Maps each setting key to its editing field; UpdateUISettings walks this map to push file
        /// values back into the fields.
        /// </summary>
        public Dictionary<string, UIField> AllUIField { get; private set; } = new Dictionary<string, UIField>();
        /// <summary>
        /// Rows whose keys are in SettingJsonFile.SpecialKeys, looked up by key to change their
        /// visibility, label or enabled state.
        /// </summary>
        public Dictionary<string, GuiWidget> SpecialRow { get; private set; } = new Dictionary<string, GuiWidget>();

        private AdvancedSSetingView advancedTabPage;

        /// <summary>
        /// True when the chosen default extruder is the left one; set by OnExtruderTrainsChanged.
        /// </summary>
        private bool defaultIsLeft;

        public SliceSettingsViewC(ThemeConfig theme, PrinterConfig printer, Vector2 parentSize) : base(theme, new FlowLayoutWidget(FlowDirection.TopToBottom))
        {
            AnchorAll();

            TabBar.BorderColor = Color.White;
            TabBar.Border = new BorderDouble(0, 1, 0, 0);
            TabBar.BackgroundColor = toolbarColor;

            // The reset button is only created when the right anchor item is a FlowLayoutWidget,
            // and its height is the tab bar's height minus its border.
            if (RightAnchorItem is FlowLayoutWidget toolBar)
            {
                this.resetSettingButton = new TextButton("", theme)
                {
                    Height = TabBar.Height - TabBar.Border.Height,
                };
            }

            FlowLayoutWidget flowBasic = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.ParentLeftRight,
                VAnchor = VAnchor.ParentTopBottomStretch,
            };

            var rowOne = new FlowLayoutWidget(FlowDirection.LeftToRight);
            profileRow = new DropDownRow("Profile".Localize(), theme);
            profileRow.dropDown.SelectionChanged += OnProfileSelectionChanged;
            rowOne.AddChild(profileRow);
            materialRow = new DropDownRow("Material".Localize(), theme);
            materialRow.dropDown.SelectionChanged += OnMaterialSelectionChanged;
            rowOne.AddChild(materialRow);
            flowBasic.AddChild(rowOne);

            var rowTwo = new FlowLayoutWidget(FlowDirection.LeftToRight);
            supportRow = new DropDownRow("Support".Localize(), theme, left: 5);
            supportRow.dropDown.AddItemT("None");
            supportRow.dropDown.AddItemT("Everywhere");
            supportRow.dropDown.AddItemT("Touching Buildplate");
            supportRow.dropDown.SelectionChanged += OnSupportSelectionChanged;
            rowTwo.AddChild(supportRow);
            flowBasic.AddChild(rowTwo);

            // An empty full-width widget with only a bottom border, acting as a divider between
            // the drop-downs and the setting rows.
            flowBasic.AddChild(new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                HAnchor = HAnchor.ParentLeftRight,
                BorderColor = new Color(0, 0, 120, 50),
                Border = new BorderDouble(0, 1, 0, 0),
            });

            // Runs before the Advanced page is built, so the Basic rows are the first entries in
            // AllUIField and SpecialRow.
            CreateBasicGroup(flowBasic, ApplicationController.Instance.Slicer.JsonFile.UiJson, printer, theme);

            ScrollableWidget basicScrolArea = new ScrollableWidget(autoScroll: true);
            basicScrolArea.ScrollArea.HAnchor |= HAnchor.ParentLeftRight;
            basicScrolArea.AnchorAll();
            basicScrolArea.AddChild(flowBasic);

            this.basicToolTab = new ToolTab("basic", "Basic".Localize(), this, basicScrolArea, theme, null)
            {
                Name = "Basic Tab",
                InactiveTabColor = Color.Transparent,
                ActiveTabColor = theme.BackgroundColor,
            };

            // The same dictionary instances and SetValueAction are handed to the advanced page, so
            // both tabs share one field map and one write path.
            this.advancedTabPage = new AdvancedSSetingView(theme, printer, parentSize, ApplicationController.Instance.Slicer.JsonFile.UiJson, this.AllUIField, this.SpecialRow,SetValueAction);
            this.advance = new ToolTab("advanced", "Advanced".Localize(), this, this.advancedTabPage, theme, null)
            {
                Name = "Advanced Tab",
                InactiveTabColor = Color.Transparent,
                ActiveTabColor = theme.BackgroundColor
            };

            AddTab(basicToolTab);
            AddTab(this.advance);

            LanguageWSelector.Instance.LanguageChanged += Translate;
            // The handler is removed on close so the language selector does not keep calling into
            // a closed view.
            Closed += (s, e) => LanguageWSelector.Instance.LanguageChanged -= Translate;
            // Called once here so the labels start in the current language.
            Translate();

            base.SelectedTabIndex = 0;

            // Subscribed last, after every row exists, so the handlers always find the fields and
            // rows they update.
            this.jsonFile.AnyJChanged += UpdateUISettings;
            this.jsonFile.SpecialSettingValueChanged += UpdateUIEnable;
        }

        /// <summary>
        /// Resets every fixed label from its English key and then refreshes the drop-down item
        /// texts.
        /// </summary>
        void Translate()
        {
            profileRow.titleWidget.Text = "Profile".Localize();
            supportRow.titleWidget.Text = "Support".Localize();
            materialRow.titleWidget.Text = "Material".Localize();
            basicToolTab.Text = "Basic".Localize();
            advance.Text = "Advanced".Localize();
            resetSettingButton.Text = "Reset All".Localize();

            ComboxSelectingTranslate();
        }

        void ComboxSelectingTranslate()
        {
            supportRow.dropDown.LanguageChange();
            profileRow.dropDown.LanguageChange();
            materialRow.dropDown.LanguageChange();
        }

        /// <summary>
        /// Adds one row per property under UiJson["basic"]["children"], skipping tokens that are
        /// not properties and those SettingHelper cannot turn into setting data. A null UiJson or a
        /// missing "basic" entry adds nothing. Any exception, such as a missing "children" entry or
        /// a duplicate key in SpecialRow.Add, ends the loop silently; rows added before it stay in
        /// place.
        /// </summary>
        public void CreateBasicGroup(FlowLayoutWidget parent, JObject UiJson, PrinterConfig printer, ThemeConfig theme)
        {
            if (UiJson?["basic"] == null)
            {
                return;
            }

            int rowItemIndex = 0;
        
            try
            {
                foreach (JToken jtoken in UiJson["basic"]["children"].Children())
                {

                    if (!(jtoken is JProperty jproperty))
                    {
                        continue;
                    }

                    SliceSettingData settingData = SettingHelper.UiSettingToSettingData(jproperty);

                    if (settingData == null)
                    {
                        continue;
                    }

                    // rowItemIndex is passed by ref, so the row builder can carry its count from
                    // one row to the next.
                    GuiWidget slicingItem = SettingsRowW.CreateItemRow(settingData, printer, theme, ref rowItemIndex, false, AllUIField, null, SetValueAction);

                    parent.AddChild(slicingItem);
                    // Special rows are stored by key so later enable and visibility rules can
                    // reach them.
                    if (SettingJsonFile.SpecialKeys.Contains(jproperty.Name))
                    {
                        SpecialRow.Add(jproperty.Name, slicingItem);
                    }
                    if (slicingItem is SettingsRowW settingsRowW)
                    {
                        LanguageWSelector.Instance.LanguageChanged += settingsRowW.ChangeLanguage;
                        // Each row drops its language subscription when it closes.
                        settingsRowW.Closed += (s, e) => LanguageWSelector.Instance.LanguageChanged -= settingsRowW.ChangeLanguage;
                    }

                }
            }
            catch (System.Exception) {
            }
        }

        /// <summary>
        /// Converts the text a field reports into the type the JSON file stores for that edit type.
        /// If parsing fails for the numeric types nothing is written, so the file keeps its last
        /// value; TryParse uses the current culture's number format.
        /// </summary>
        public void SetValueAction(string key, string value, DataEditTypes type)
        {
            switch (type)
            {
                case DataEditTypes.TOGGLE:
                    // Only the exact string "1" counts as true; "0", "" or anything else is
                    // written as false.
                    bool boolValue = value == "1" ? true : false;
                    jsonFile.SetSettingValue(key, boolValue);
                    break;
                case DataEditTypes.INT:
                    if (int.TryParse(value, out int intValue))
                    {
                        jsonFile.SetSettingValue(key, intValue);
                        
                    }
                    break;
                case DataEditTypes.DOUBLE:
                    if (double.TryParse(value, out double doubleValue))
                    {
                        jsonFile.SetSettingValue(key, doubleValue);
                        
                    }
                    break;
                // Parsed the same way as INT; the value is written as parsed.
                case DataEditTypes.POSITIVE_INT:
                    if (int.TryParse(value, out int positiveIntValue))
                    {
                        jsonFile.SetSettingValue(key, positiveIntValue);
                    }
                    break;
                case DataEditTypes.POSITIVE_DOUBLE:
                    if (double.TryParse(value, out double positiveDoubleValue))
                    {
                        jsonFile.SetSettingValue(key, positiveDoubleValue);
                    }
                    break;
                // Every other edit type is stored as the raw string.
                default:
                    jsonFile.SetSettingValue(key, value);
                    break;
            }
        }

        /// <summary>
        /// Turns a drop-down index into a name, giving null when the index is out of range, for
        /// example -1 when nothing is selected.
        /// </summary>
        private static string GetNameFromList(List<string> names, int index)
        {
            if (index >= 0 && index < names.Count)
            {
                return names[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reloads all setting files for the current printer and the selected profile and material,
        /// which discards the values edited in the view.
        /// </summary>
        public void OnSlicingSettingReset()
        {
            var slicer = ApplicationController.Instance.Slicer;
            slicer.JsonFile.ReadAllSettingJsonFile(
                ApplicationController.Instance.WMachine.CurrentPrinter.Name,
                GetNameFromList(slicer.JsonFile.ProfileList, profileRow.dropDown.SelectedIndex),
                GetNameFromList(slicer.JsonFile.MaterialList, materialRow.dropDown.SelectedIndex),
                null,
                null);
        }

        /// <summary>
        /// Sets the two temperature labels for the default extruder. Example: with two extruders
        /// and rightExtruder 1, the first row reads "Left Filament Temperature" and the second
        /// "Right Filament Temperature". With one extruder the first row reads "Filament
        /// Temperature".
        /// </summary>
        public void OnExtruderTrainsChanged(int rightExtruder)
        {
            this.defaultIsLeft = rightExtruder == 1;

            var firstLabel = "Filament Temperature";
            var leftLabel = "Left Filament Temperature";
            var rightLabel = "Right Filament Temperature";
            if (ApplicationController.Instance.WMachine.CurrentPrinter.ExtruderCount > 1)
            {
                firstLabel = this.defaultIsLeft ? leftLabel : rightLabel;
            }
            var secondLabel = this.defaultIsLeft ? rightLabel : leftLabel;
            // The indexer throws if the key was never added, so both temperature rows must already
            // be in SpecialRow.
            if (this.SpecialRow["default_material_print_temperature"] is SettingsRowW firstTemperatureRow)
            {
                firstTemperatureRow.SetLabelText(firstLabel);
            }
            if (this.SpecialRow["default_material_print_temperature_1"] is SettingsRowW secondTemperatureRow)
            {
                secondTemperatureRow.SetLabelText(secondLabel);
            }
        }

        /// <summary>
        /// A null machine is ignored.
        /// </summary>
        public void OnPrinterChanged(object s, XmlMachine xmlMachine)
        {
            if (xmlMachine == null)
            {
                return;
            }
            // The drop-downs and jsonFile's name lists are rebuilt first, so the selected indexes
            // below refer to this machine's profiles and materials.
            InitComboBoxItems(xmlMachine);
            var slicer = ApplicationController.Instance.Slicer;
            slicer.JsonFile.ReadAllSettingJsonFile(
                xmlMachine.Name,
                GetNameFromList(slicer.JsonFile.ProfileList, profileRow.dropDown.SelectedIndex),
                GetNameFromList(slicer.JsonFile.MaterialList, materialRow.dropDown.SelectedIndex),
                null,
                null);
            // Visibility and enabled states are applied after the reload, so they reflect the new
            // machine and the freshly read values.
            UpdateUIVisible(xmlMachine);
            this.UpdateAllSpecialUI();
        }

        #region Event

        /// <summary>
        /// Index -1, meaning no selection, is ignored; otherwise the index is looked up in
        /// ProfileList, which NewComboxItems keeps aligned with the drop-down items.
        /// </summary>
        public void OnProfileSelectionChanged(object s, EventArgs e)
        {
            var select = profileRow.dropDown.SelectedIndex;
            if (select < 0)
            {
                return;
            }
            var profileName = jsonFile.ProfileList[select];
            jsonFile.UpdateSpeedJson(profileName);

            // Dependent rows are re-enabled or disabled because the profile can change the
            // controlling values.
            UpdateAllSpecialUI();
        }

        /// <summary>
        /// Both a material and a profile must be selected, since the material JSON is updated for
        /// that pair.
        /// </summary>
        public void OnMaterialSelectionChanged(object s, EventArgs e)
        {
            var select = materialRow.dropDown.SelectedIndex;
            if (select < 0)
            {
                return;
            }

            var materialName = jsonFile.MaterialList[select];

            var profileSelect = profileRow.dropDown.SelectedIndex;
            if (profileSelect < 0)
            {
                return;
            }
            var profileName = jsonFile.ProfileList[profileSelect];

            jsonFile.UpdateMaterialJson(materialName, profileName);

            // Stores the drop-down's displayed value, not the list name.
            ApplicationController.Instance.Slicer.CurerntSliceMaterial = materialRow.dropDown.SelectedValue;

            this.UpdateAllSpecialUI();
        }

        public void OnSupportSelectionChanged(object s, EventArgs e)
        {
            // The support index is passed as is: 0 None, 1 Everywhere, 2 Touching Buildplate,
            // matching the order the items were added.
            jsonFile.SetComboSupport(supportRow.dropDown.SelectedIndex);
        }

        #endregion

        #region UI Init


        /// <summary>
        /// Picks the material and profile to preselect from the printer's saved database entry.
        /// Missing or empty values fall back to "m_pla" and "s_normal" and are written back; a
        /// printer with no entry gets a new one with both defaults.
        /// </summary>
        public void InitComboBoxItems(XmlMachine xmlMachine)
        {
            string defaultMaterial = "m_pla";
            string defaultProfile = "s_normal";
            var printerDatabaseSetting = PrinterDbSettings.Instance.Get(xmlMachine.Name);
            if (printerDatabaseSetting != null)
            {
                if (string.IsNullOrEmpty(printerDatabaseSetting.Material))
                {
                    PrinterDbSettings.Instance.SetMaterial(xmlMachine.Name, defaultMaterial);
                }
                else
                {
                    defaultMaterial = printerDatabaseSetting.Material;
                }
                if (string.IsNullOrEmpty(printerDatabaseSetting.Profile))
                {
                    PrinterDbSettings.Instance.SetProfile(xmlMachine.Name, defaultProfile);
                }
                else
                {
                    defaultProfile = printerDatabaseSetting.Profile;
                }
            }
            else
            {
                ZenbeLio.MatterControl.DataStorage.WMachineSetting setting = new ZenbeLio.MatterControl.DataStorage.WMachineSetting()
                {
                    Name = xmlMachine.Name,
                    Material = defaultMaterial,
                    Profile = defaultProfile,
                };
                PrinterDbSettings.Instance.Set(setting);
            }

            NewComboxItems(this.materialRow.dropDown, jsonFile.MaterialList, xmlMachine.Materials, defaultMaterial);
            NewComboxItems(this.profileRow.dropDown, jsonFile.ProfileList, xmlMachine.Profiles, defaultProfile);

            // Set after the material drop-down is refilled, so it matches the new selection.
            ApplicationController.Instance.Slicer.CurerntSliceMaterial = materialRow.dropDown.SelectedValue;
        }

        /// <summary>
        /// Refills a drop-down and its backing list from the machine's names so item i and
        /// itemList[i] stay the same name. An empty names array leaves both unchanged. Example:
        /// names {"s_fast", "s_normal"} with currentName "s_normal" selects index 1; an unknown
        /// currentName selects index 0.
        /// </summary>
        private void NewComboxItems(WDropDownList combo, List<string> itemList, string[] names, string currentName)
        {
            if (names.Length == 0)
            {
                return;
            }
            combo.ClearItems();
            // itemList is one of jsonFile's own lists, so it is cleared and refilled in place
            // rather than replaced.
            itemList.Clear();
            itemList.AddRange(names);

            foreach (var name in names)
            {
                name.Localize();
                combo.AddItemT(name);
            }
            int index = itemList.FindIndex(v => v == currentName);
            // A missing name (-1) or an index past the menu items falls back to the first item.
            index = index > -1 && index < combo.MenuItems.Count ? index : 0;

            combo.CodeSetSelectedIndex(index);
            
        }

        #endregion

        #region Setting From Json

        /// <summary>
        /// Pushes values from the JSON file into every registered field without marking them as
        /// original values. The order of checks matters: toggle fields read booleans as "1" or "0",
        /// number fields read numbers, and only fields of other types whose key contains
        /// "extruder_nr" take the extruder value before the plain string fallback.
        /// </summary>
        public void UpdateUISettings()
        {
            // The support drop-down is not in AllUIField, so it is refreshed separately.
            this.supportRow.dropDown.CodeSetSelectedIndex(jsonFile.GetComboSupportIndex());

            foreach(var item in AllUIField)
            {
                var uiField = item.Value;
                if (uiField is ToggleboxField)
                {
                    var boolValue = jsonFile.GetUISettingBoolValue(item.Key);
                    uiField.SetValue(boolValue ? "1" : "0", treatAsOriginalValue: false);
                }
                else if (uiField is NumberField)
                {
                    var value = jsonFile.GetUISettingNumberValue(item.Key);
                    uiField.SetValue(value.ToString(), treatAsOriginalValue: false);
                }
                else if (item.Key.Contains("extruder_nr"))
                {
                    var value = jsonFile.GetUIExtruderNrValue(item.Key);
                    uiField.SetValue(value, treatAsOriginalValue: false);
                }
                else
                {
                    var value = jsonFile.GetUISettingStringValue(item.Key);
                    uiField.SetValue(value, treatAsOriginalValue: false);
                }

            }
        }

        /// <summary>
        /// Shows rows only when the machine has the hardware: the bed rows need a heated bed, and
        /// the extruder rows need more than one extruder. The second temperature is also hidden on
        /// a mix machine. Each key must already be in SpecialRow, as the indexer throws otherwise.
        /// </summary>
        public void UpdateUIVisible(XmlMachine xmlMachine)
        {
            this.SpecialRow["machine_heated_bed"].Visible = xmlMachine.HasHeatBed;
            this.SpecialRow["material_bed_temperature"].Visible = xmlMachine.HasHeatBed;
            this.SpecialRow["default_material_print_temperature_1"].Visible = xmlMachine.ExtruderCount > 1 && !xmlMachine.IsMixMachine();
            this.SpecialRow["prime_tower_enable"].Visible = xmlMachine.ExtruderCount > 1;
            this.SpecialRow["ooze_shield_enabled"].Visible = xmlMachine.ExtruderCount > 1;
            this.SpecialRow["machine_nozzle1_size"].Visible = xmlMachine.ExtruderCount > 1;
            this.advancedTabPage.SetDualTabVisible(xmlMachine.ExtruderCount > 1);
        }

        /// <summary>
        /// Re-runs every enable rule, used after bulk changes such as a profile, material or
        /// printer switch.
        /// </summary>
        private void UpdateAllSpecialUI()
        {
            foreach (var key in SettingJsonFile.SpecialKeys)
            {
                UpdateUIEnable(key);
            }
        }

        /// <summary>
        /// Enables rows that depend on the value of the given key; keys not listed here change
        /// nothing. Apart from the bed case, missing rows are skipped through TryGetValue or
        /// ContainsKey.
        /// </summary>
        public void UpdateUIEnable(string key)
        {
            switch (key)
            {
                case "machine_heated_bed":
                    // The bed temperature row is enabled only while a heated bed is on, and it
                    // must exist in SpecialRow.
                    this.SpecialRow["material_bed_temperature"].Enabled = jsonFile.GetDefaultSettingBoolValue(key);
                    break;
                // A seam type of "back" enables the x, y and relative rows, and "sharpest_corner"
                // enables only the corner row; any other value disables all four.
                case "z_seam_type":
                    {
                        var value = jsonFile.GetDefaultSettingStringValue(key);
                        var seamAtBack = value == "back";
                        if (this.SpecialRow.TryGetValue("z_seam_x", out var x))
                        {
                            x.Enabled = seamAtBack;
                        }
                        if (this.SpecialRow.TryGetValue("z_seam_y", out var y))
                        {
                            y.Enabled = seamAtBack;
                        }
                        if (this.SpecialRow.TryGetValue("z_seam_corner", out var corner))
                        {
                            corner.Enabled = value == "sharpest_corner";
                        }
                        if (this.SpecialRow.TryGetValue("z_seam_relative", out var relative))
                        {
                            relative.Enabled = seamAtBack;
                        }
                    }
                    break;
                case "material_standby_enable":
                    if (this.SpecialRow.ContainsKey("material_standby_temperature"))
                        this.SpecialRow["material_standby_temperature"].Enabled = jsonFile.GetDefaultSettingBoolValue(key);
                    break;

                // Start x and y only apply when layers start at the same position.
                case "start_layers_at_same_position":
                    {
                        var sameStart = jsonFile.GetDefaultSettingBoolValue(key);
                        if (this.SpecialRow.TryGetValue("layer_start_x", out var xx))
                        {
                            xx.Enabled = sameStart;
                        }
                        if (this.SpecialRow.TryGetValue("layer_start_y", out var yy))
                        {
                            yy.Enabled = sameStart;
                        }
                    }
                    break;

                // The distance row is enabled only while the draft shield is on.
                case "draft_shield_enabled":
                    if(this.SpecialRow.TryGetValue("draft_shield_dist", out var distance))
                    {
                        distance.Enabled = jsonFile.GetDefaultSettingBoolValue(key);
                    }

                    break;
            }
        }

        #endregion
    }
}
