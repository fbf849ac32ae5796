/*
 * Builds the slicing settings panel: a basic tab with printer mode, profile, material, support,
 * infill and brim, followed by one advanced tab each for print, filament and printer settings, all
 * described by layout data read when the view is constructed. Edits to a row go only to the
 * in-memory settings held by SettingsManager: rows in AllSettingRows go through SaveUiData2Memory,
 * while support and brim have their own handlers. ReadMemoryData2Ui copies those settings back
 * into every row whenever the mode, profile, material or printer changes. The drop-down lists stay
 * empty until ReadSlicingSettingData runs, which happens through OnPrinterChanged or
 * OnSettingFilesReset. Nothing is written to disk until SaveMemoryData2File is called.
 */
using ZenbeLio.Agg.UI;
using ZenbeLio.Agg;
using MileRia.View.Slicing;
using System.Collections.Generic;
using MileRia.Setting;
using System;
using System.IO;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.VectorMath;
using ZenbeLio.Localizations;
using Belraren.Slicing;
using MileRia.View.Slicing.PrusaSlicer;
using MileRia.Widget;

namespace MileRia.View
{
    public class SliceSettingsViewP : SimpleTabs
    {
        public PSlicingSettingsManager SettingsManager { get; private set; }
        private TextWidget testModeTipsWidget;
        private DropDownRow printerModeRow;
        private DropDownRow profileRow;
        private DropDownRow materialRow;
        private SettingRowView supportRow;
        private SettingRowView brimRow;
        /// <summary>
        /// Black at alpha 15 of 255, a faint shade behind the tab bar.
        /// </summary>
        private Color toolbarColor = new Color(0, 0, 0, 15);
        /// <summary>
        /// Rows keyed by setting name that are saved and refreshed by tab; the basic tab's infill
        /// row and every advanced row end up here, so a later row with the same name replaces the
        /// earlier entry.
        /// </summary>
        public Dictionary<string, SettingRowView> AllSettingRows { get; private set; } = new Dictionary<string, SettingRowView>();

        public Dictionary<string, GuiWidget> SpecialRow { get; private set; } = new Dictionary<string, GuiWidget>();

        private ToolTab basicToolTab;
        private ThemeConfig theme;
        private PrinterConfig printer;

        /// <summary>
        /// The layout data must be read before either tab builder runs, because both read
        /// SettingsManager.UiLayoutSetting for tab names and rows. The basic tab is built first, so
        /// its infill row is already in AllSettingRows when AddAllAdvancedTabs attaches the save
        /// handler to every row. The language handler is removed on Closed and called once at the
        /// end so the current language is applied straight away.
        /// </summary>
        public SliceSettingsViewP(ThemeConfig theme, PrinterConfig printer, Vector2 parentSize) : base(theme, new FlowLayoutWidget(FlowDirection.LeftToRight))
        {
            this.printer = printer;
            this.theme = theme;
            AnchorAll();
            TabBar.BorderColor = Color.White;
            TabBar.Border = new BorderDouble(0, 1, 0, 0);
            TabBar.BackgroundColor = toolbarColor;

            SettingsManager = new PSlicingSettingsManager();
            SettingsManager.ReadUiLayoutData(Path.Combine(ZenbeLio.Agg.Platform.StaticData.RootPath, "Belraren"));
            AddBasicTab();
            AddAllAdvancedTabs(SettingsManager.UiLayoutSetting, this.AllSettingRows, printer);
            LanguageWSelector.Instance.LanguageChanged += OnLanguageChanged;
            Closed += (s, e) => LanguageWSelector.Instance.LanguageChanged -= OnLanguageChanged;
            OnLanguageChanged();
            // Index 0 is the basic tab, which is added before the advanced tabs.
            this.SelectedTabIndex = 0;
        }

        /// <summary>
        /// For the usual print setting
        /// Such as printer mode, profile, material, support, infill, brim
        /// </summary>
        public void AddBasicTab()
        {
            FlowLayoutWidget basicWidget = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.Stretch,
                VAnchor = VAnchor.Fit
            };

            printerModeRow = new DropDownRow("Printer Mode", theme, new BorderDouble(0, 5));
            // The order matters: the new mode is set first, then that mode's profile files are
            // loaded, then the profile and material lists are rebuilt from the loaded keys, and
            // only then are the rows refreshed from the current settings.
            printerModeRow.dropDown.SelectionChanged += (s, e) =>
            {
                SettingsManager.SetPrinterMode(printerModeRow.dropDown.SelectedRawName());
                testModeTipsWidget.Visible = printerModeRow.dropDown.SelectedRawName() == "test";
                SettingsManager.ReadProfileSettings(SettingsManager.CurrentSettingsRoorDir);
                ResetProfileComboboxItems();
                ReadMemoryData2Ui();

            };
            basicWidget.AddChild(printerModeRow);

            FlowLayoutWidget testModeTipsSection = new FlowLayoutWidget(FlowDirection.LeftToRight);
            testModeTipsWidget = new TextWidget("3DBenchy boat test mode is only used to test the printing time of the boat.", 0, 0, 9)
            {
                TextColor = Color.Red,
                Margin = new BorderDouble(10, 0, 0, 0),
                Visible = false,
                AutoExpandBoundsToText = true
            };

            testModeTipsSection.AddChild(testModeTipsWidget);

            basicWidget.AddChild(testModeTipsSection);

            profileRow = new DropDownRow("Profile", theme, new BorderDouble(0, 5));
            // The selection is applied and shown before it is persisted under "current_print", so
            // the rows show the chosen profile's values.
            profileRow.dropDown.SelectionChanged += (s, e) =>
            {
                SettingsManager.CurrentPrintKey = profileRow.dropDown.SelectedRawName();
                ReadMemoryData2Ui();
                SettingsManager.SaveSelection("current_print", SettingsManager.CurrentPrintKey);
            };
            basicWidget.AddChild(profileRow);

            materialRow = new DropDownRow("Material", theme, new BorderDouble(0, 5));
            materialRow.dropDown.SelectionChanged += (s, e) =>
            {
                SettingsManager.CurrentFilamentKey = materialRow.dropDown.SelectedRawName();
                ReadMemoryData2Ui();
                SettingsManager.SaveSelection("current_filament", SettingsManager.CurrentFilamentKey);
            };
            basicWidget.AddChild(materialRow);

            basicWidget.AddChild(new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                HAnchor = HAnchor.Stretch,
                BorderColor = new Color(0, 0, 120, 50),
                Border = new BorderDouble(0, 1, 0, 0),
                Margin = new BorderDouble(0, 20, 0, 8),
            });

            // Shared counter passed by ref to each basic row, starting at 0 here; the advanced
            // rows start from the count already in AllSettingRows.
            int index = 0;
            UiRowSetting supportSetting = new UiRowSetting()
            {
                Name = "support",
                Label = "Support",
                Type = "enum",
                Unit = "",
                DefaultValue = "none",
                Options = new Newtonsoft.Json.Linq.JObject() {
                    {"none","None" },
                    {"build_plate","Support on build plate only" },
                    {"everywhere","Everywhere" },
                }
            };
            // Support and brim are kept out of AllSettingRows. Each writes through its own handler
            // and is refreshed explicitly in ReadMemoryData2Ui.
            supportRow = new SettingRowView(theme, printer, supportSetting, ref index)
            {
                TabParent = SettingsManager.UiLayoutSetting.Print.Name
            };
            // The chosen option key, e.g. "build_plate", is stored through SetSupportStr, and then
            // every row is refreshed from memory.
            supportRow.ValueChanged += (s, v) =>
            {
                SettingsManager.GetCurrentPrintSettings().SetSupportStr(v.ToString());
                ReadMemoryData2Ui();
            };
            basicWidget.AddChild(supportRow.Content);

            UiRowSetting fillDensitySetting = new UiRowSetting()
            {
                Name = "fill_density",
                Label = "Infill",
                Type = "%",
                Unit = "%",
                DefaultValue = 15
            };
            SettingRowView fillDensityRow = new SettingRowView(theme, printer, fillDensitySetting, ref index)
            {
                TabParent = SettingsManager.UiLayoutSetting.Print.Name
            };
            // Registering the row here gives it the generic save path, including the clamp in
            // SaveUiData2Memory.
            AllSettingRows[fillDensityRow.Name] = fillDensityRow;
            basicWidget.AddChild(fillDensityRow.Content);

            UiRowSetting brimSetting = new UiRowSetting()
            {
                Name = "brim_enable",
                Label = "Brim",
                Type = "bool",
                Unit = "",
                DefaultValue = true,
            };
            brimRow = new SettingRowView(theme, printer, brimSetting, ref index)
            {
                TabParent = SettingsManager.UiLayoutSetting.Print.Name
            };
            // The TOGGLE path in SettingRowView delivers a bool, which is why the cast is used
            // here.
            brimRow.ValueChanged += (s, v) =>
            {
                SettingsManager.GetCurrentPrintSettings().SetBool("brim_enable", (bool)v);
            };
            basicWidget.AddChild(brimRow.Content);

            ScrollableWidget scrollArea = new ScrollableWidget(true);
            scrollArea.ScrollArea.HAnchor |= HAnchor.Stretch;
            scrollArea.AnchorAll();
            scrollArea.AddChild(basicWidget);

            basicToolTab = new ToolTab(
                "basic",
                "Basic",
                this,
                scrollArea,
                theme)
            {
                Name = "Basic Tab",
                Title = "Basic",
                InactiveTabColor = Color.Transparent,
                ActiveTabColor = theme.BackgroundColor
            };

            this.AddTab(basicToolTab);
        }

        /// <summary>
        /// Rebuilds the mode list from the manager's mode list and selects the current mode; the
        /// test tip shows only when that mode is "test". It then refreshes the profile and material
        /// lists.
        /// </summary>
        private void ResetComboboxItems()
        {
            InitTabSelectionCombobox(printerModeRow.dropDown, SettingsManager.SelectionSettings.ModeList);
            printerModeRow.dropDown.CodeSetSelectedValue(SettingsManager.SelectionSettings.CurrentPrinterMode);
            testModeTipsWidget.Visible = SettingsManager.SelectionSettings.CurrentPrinterMode == "test";
            ResetProfileComboboxItems();
        }

        private void ResetProfileComboboxItems()
        {
            // The profile and material lists come from the keys of the loaded print and filament
            // files, so they follow whatever ReadProfileSettings or OnPrinterChanged last loaded.
            InitTabSelectionCombobox(profileRow.dropDown, SettingsManager.GeneralPrintFiles.Keys);
            InitTabSelectionCombobox(materialRow.dropDown, SettingsManager.FilamentFiles.Keys);
            profileRow.dropDown.CodeSetSelectedValue(SettingsManager.CurrentPrintKey);
            materialRow.dropDown.CodeSetSelectedValue(SettingsManager.CurrentFilamentKey);
        }

        /// <summary>
        /// Each key is used as both the shown text and the raw name that SelectedRawName returns;
        /// an empty key set leaves the list empty.
        /// </summary>
        private void InitTabSelectionCombobox(WDropDownList dropDown, IEnumerable<string> keys)
        {
            dropDown.ClearItems();
            foreach (var key in keys)
            {
                dropDown.AddItemT(key, key, null);
            }
        }

        /// <summary>
        ///  For the advanced print, filament and printer settings
        /// </summary>
        private void AddAllAdvancedTabs(UiLayoutSetting uiLayoutSetting, Dictionary<string, SettingRowView> allSettingRows, PrinterConfig printer)
        {
            // Each call adds that tab's rows to allSettingRows, so the subscriptions below only
            // see the rows once all three tabs are built.
            AddAdvancedTab(uiLayoutSetting.Print, allSettingRows);
            AddAdvancedTab(uiLayoutSetting.Filament, allSettingRows);
            AddAdvancedTab(uiLayoutSetting.Printer, allSettingRows);

            foreach (var rowView in allSettingRows.Values)
            {
                // Every registered row, basic or advanced, saves through SaveUiData2Memory.
                rowView.ValueChanged += this.SaveUiData2Memory;
                if (rowView.Content is SettingsRowW settingRow)
                {
                    LanguageWSelector.Instance.LanguageChanged += settingRow.ChangeLanguage;
                    // A row on a page not shown at the time is not closed with the view.
                    Closed += (s, e) => LanguageWSelector.Instance.LanguageChanged -= settingRow.ChangeLanguage;
                }
            }
        }

        /// <summary>
        /// The content panel is filled with pages and rows before its tab is added.
        /// </summary>
        private void AddAdvancedTab(UiTabSetting uiTabSetting, Dictionary<string, SettingRowView> allSettingRows)
        {
            SettingTabView advancedContentPanel = new SettingTabView(theme, printer)
            {
                TabName = uiTabSetting.Name
            };
            var advancedTab = new ToolTab(
                uiTabSetting.Name,
                uiTabSetting.Label,
                this,
                advancedContentPanel,
                theme)
            {
                Name = "Advanced Tab",
                Title = uiTabSetting.Label,
                InactiveTabColor = Color.Transparent,
                ActiveTabColor = theme.BackgroundColor
            };

            advancedContentPanel.AddPages(uiTabSetting, allSettingRows);
            this.AddTab(advancedTab);
        }

        /// <summary>
        /// Pulls the current print, filament and printer settings into the UI. Each row reads from
        /// the settings object that matches its TabParent, and a row whose TabParent matches none
        /// of the three tab names is left unchanged.
        /// </summary>
        private void ReadMemoryData2Ui()
        {
            brimRow.UIField.SetValue(SettingsManager.GetCurrentPrintSettings().GetBrimEnable() ? "1" : "0", false);
            supportRow.UIField.SetValue(SettingsManager.GetCurrentPrintSettings().GetSupportStr(), false);
            var layout = SettingsManager.UiLayoutSetting;
            foreach (var row in AllSettingRows.Values)
            {
                if (row.TabParent == layout.Print.Name)
                {
                    row.ReadMemoryData2Ui(SettingsManager.GetCurrentPrintSettings());
                }
                else if (row.TabParent == layout.Filament.Name)
                {
                    row.ReadMemoryData2Ui(SettingsManager.GetCurrentFilamentSettings());
                }
                else if (row.TabParent == layout.Printer.Name)
                {
                    row.ReadMemoryData2Ui(SettingsManager.GetCurrentPrinterSettings());
                }
            }
        }

        private void UpdateSpacialUiRows()
        {
        }

        /// <summary>
        /// Routes an edited value to the print, filament or printer settings by the row's
        /// TabParent. An infill value of 100 or more is stored as "99.99", so 100 becomes 99.99,
        /// while 50 or a value that does not parse as a float is stored unchanged.
        /// </summary>
        private void SaveUiData2Memory(SettingRowView row, object value)
        {
            var layout = SettingsManager.UiLayoutSetting;
            if (row.TabParent == layout.Print.Name)
            {
                if (row.RowSetting.Name == "fill_density" && float.TryParse(value.ToString(), out float result))
                {
                    if (result >= 100)
                    {
                        value = "99.99";
                    }
                }
                SettingsManager.GetCurrentPrintSettings().SetValue(row.RowSetting, value);
            }
            else if (row.TabParent == layout.Filament.Name)
            {
                SettingsManager.GetCurrentFilamentSettings().SetValue(row.RowSetting, value);
            }
            else if (row.TabParent == layout.Printer.Name)
            {
                SettingsManager.GetCurrentPrinterSettings().SetValue(row.RowSetting, value);
            }
        }

        /// <summary>
        /// Writes all three current settings objects to their ini files; edits made since the last
        /// call exist only in memory until then.
        /// </summary>
        public void SaveMemoryData2File()
        {
            SettingsManager.GetCurrentPrintSettings().SaveIniFile();
            SettingsManager.GetCurrentFilamentSettings().SaveIniFile();
            SettingsManager.GetCurrentPrinterSettings().SaveIniFile();
        }

        /// <summary>
        /// A null machine, or one whose Prusa part is null, is ignored and leaves the stored
        /// machine and the current settings as they are.
        /// </summary>
        public void OnPrinterChanged(object sender, XmlMachine machine)
        {
            if (machine?.Prusa == null)
            {
                return;
            }
            this.machine = machine;
            ReadSlicingSettingData();
        }

        XmlMachine machine;

        /// <summary>
        /// Relabels the basic widgets, then every tab that is a ToolTab; advanced rows relabel
        /// through their own subscriptions.
        /// </summary>
        public void OnLanguageChanged()
        {
            testModeTipsWidget.Text = "Only for print time test of 3DBenchy boat.".Localize();
            printerModeRow.ChangeLanguage();
            profileRow.ChangeLanguage();
            materialRow.ChangeLanguage();
            if (supportRow.Content is SettingsRowW supportSettingsRow)
            {
                supportSettingsRow.ChangeLanguage();
            }
            if (brimRow.Content is SettingsRowW brimSettingsRow)
            {
                brimSettingsRow.ChangeLanguage();
            }
            foreach (var tab in AllTabs)
            {
                if (tab is ToolTab toolTab)
                {
                    toolTab.ChangeLanguage();
                }
            }
        }

        /// <summary>
        /// Reloads only after a machine has been accepted by OnPrinterChanged, since
        /// ReadSlicingSettingData reads machine.Name.
        /// </summary>
        public void OnSettingFilesReset()
        {
            if (machine != null)
            {
                ReadSlicingSettingData();
            }
        }

        public void ReadSlicingSettingData()
        {
            try
            {
                // The machine name is passed with its spaces removed, so "My Printer" becomes
                // "MyPrinter".
                SettingsManager.OnPrinterChanged(ZenbeLio.MatterControl.DataStorage.ApplicationDataStorage.UserProfilePath
                    , machine.Name.Replace(" ", ""));
            }
            catch (Exception ex)
            {
                // A failure is shown to the user and the method carries on, so the lists and rows
                // are still refreshed from whatever the manager holds.
                ZenbeLio.MatterControl.StyledMessageBox.ShowMessageBox(ex.Message, "Copy file error");
            }
            ResetComboboxItems();
            ReadMemoryData2Ui();
        }
    }
}
