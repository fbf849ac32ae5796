/*
 * Loads PrusaSlicer-style profile sets (print, filament and printer ini files) from a per-printer
 * work copy, tracks which profile of each kind is selected, and merges the selected three into one
 * temporary ini for slicing. ReadUiLayoutData must run first because it records the static data
 * folder that OnPrinterChanged copies bundled profiles from. OnPrinterChanged then calls
 * ReadAllPrusaSlicingSettings, which loads selection.ini, and ReadProfileSettings, which fills the
 * three dictionaries through ReadNewIni and picks the current keys. The getters and
 * SaveTempSlicingIni only work after that read. Selection changes are written back through
 * SelectionSettings.
 */
using Newtonsoft.Json;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl;
using SharpConfig;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belraren.Common;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl.DesignTools.Operations;

namespace Belraren.Slicing
{
    public class PSlicingSettingsManager
    {
        /// <summary>
        /// Set only by ReadUiLayoutData; if that has not run, the Path.Combine in
        /// CopyPrinterProfiles2WorkDir gets null and throws ArgumentNullException.
        /// </summary>
        private string _staticDataDir;
        public UiLayoutSetting UiLayoutSetting { get; private set; }
        /// <summary>
        /// Keyed by each profile's Name as read from the file, not by its file name.
        /// </summary>
        public Dictionary<string, PrusaSlicingSettings> GeneralPrintFiles { get; private set; }
        public Dictionary<string, PrusaSlicingSettings> FilamentFiles { get; private set; }
        public Dictionary<string, PrusaSlicingSettings> PrinterFiles { get; private set; }
        public SelectionIniSettings SelectionSettings { get; private set; }
        /// <summary>
        /// Keys into the dictionaries above; ReadProfileSettings sets them to the saved choice or
        /// falls back to the first entry.
        /// </summary>
        public string CurrentPrintKey { get; set; }
        public string CurrentFilamentKey { get; set; }
        public string CurrentPrinterKey { get; set; }

        /// <summary>
        /// Points to workDir/PrusaSlicer/printerName after each OnPrinterChanged call.
        /// </summary>
        public string CurrentSettingsRoorDir { get; private set; }

        /// <summary>
        /// Exact setting names left out of the temporary ini; SetIgnoreKeys replaces this list in
        /// the constructor.
        /// </summary>
        private List<string> IgnoreKeys = new List<string>();

        public PSlicingSettingsManager()
        {
            GeneralPrintFiles = new Dictionary<string, PrusaSlicingSettings>();
            FilamentFiles = new Dictionary<string, PrusaSlicingSettings>();
            PrinterFiles = new Dictionary<string, PrusaSlicingSettings>();
            SetIgnoreKeys();
        }

        /// <summary>
        /// A null key throws ArgumentNullException and an unknown key throws KeyNotFoundException,
        /// so a profile read must have set the key first.
        /// </summary>
        public PrusaSlicingSettings GetCurrentPrintSettings()
        {
            return GeneralPrintFiles[CurrentPrintKey];
        }

        public PrusaSlicingSettings GetCurrentFilamentSettings()
        {
            return FilamentFiles[CurrentFilamentKey];
        }

        public PrusaSlicingSettings GetCurrentPrinterSettings()
        {
            return PrinterFiles[CurrentPrinterKey];
        }

        public void CopyAllProfiles2WorkDir(string src, string workDir)
        {
        }

        private void CopyPrinterProfiles2WorkDir(string staticDir, string workDir, string printerName)
        {
            // Bundled source is staticDir/profile/PrusaSlicer/printerName; the target mirrors it
            // as workDir/PrusaSlicer/printerName.
            string printerDir = Path.Combine(staticDir, "profile", "PrusaSlicer", printerName);
            string slicerWorkDir = Path.Combine(workDir, "PrusaSlicer", printerName);
            FileHelper.CopyAll(printerDir, slicerWorkDir);
        }

        public void OnPrinterChanged(string workDir, string printerName)
        {
            // Copying happens only when the work folder is absent, so profiles already in the work
            // copy survive later printer switches; an existing but incomplete folder is not
            // refilled.
            if (!Directory.Exists(Path.Combine(workDir, "PrusaSlicer", printerName)))
            {
                CopyPrinterProfiles2WorkDir(_staticDataDir, workDir, printerName);
            }
            CurrentSettingsRoorDir = Path.Combine(workDir, "PrusaSlicer", printerName);
            ReadAllPrusaSlicingSettings(CurrentSettingsRoorDir);
        }

        public void ReadUiLayoutData(string staticDataDir)
        {
            _staticDataDir = staticDataDir;
            string uiLayoutFileName = Path.Combine(staticDataDir, "slicing_setting_ui_layout_p.json");
            // Throws if the layout file is missing or its JSON doesn't match UiLayoutSetting.
            UiLayoutSetting = JsonConvert.DeserializeObject<UiLayoutSetting>(File.ReadAllText(uiLayoutFileName));
        }

        public void ReadProfileSettings(string settingsRootDir)
        {
            // Profiles sit under a subfolder named by the printer mode from selection.ini, for
            // example root/mode/print, so SelectionSettings must be loaded first.
            string printDir = Path.Combine(settingsRootDir, SelectionSettings.CurrentPrinterMode, "print");
            string filamentDir = Path.Combine(settingsRootDir, SelectionSettings.CurrentPrinterMode, "filament");
            string printerDir = Path.Combine(settingsRootDir, SelectionSettings.CurrentPrinterMode, "printer");

            // Each call clears its dictionary first, so profiles from a previous printer or mode
            // do not linger.
            ReadNewIni(printDir, "print", GeneralPrintFiles);
            ReadNewIni(filamentDir, "filament", FilamentFiles);
            ReadNewIni(printerDir, "printer", PrinterFiles);

            //Read selection
            CurrentPrintKey = SelectionSettings.GetString("current_print");
            // A missing or stale saved name falls back to the first profile. Keys.First() throws
            // InvalidOperationException when the folder held no ini files.
            if (string.IsNullOrEmpty(CurrentPrintKey) || !GeneralPrintFiles.ContainsKey(CurrentPrintKey))
            {
                CurrentPrintKey = GeneralPrintFiles.Keys.First();
            }

            CurrentFilamentKey = SelectionSettings.GetString("current_filament");
            if (string.IsNullOrEmpty(CurrentFilamentKey) || !FilamentFiles.ContainsKey(CurrentFilamentKey))
            {
                CurrentFilamentKey = FilamentFiles.Keys.First();
            }

            CurrentPrinterKey = SelectionSettings.GetString("current_printer");
            if (string.IsNullOrEmpty(CurrentPrinterKey) || !PrinterFiles.ContainsKey(CurrentPrinterKey))
            {
                CurrentPrinterKey = PrinterFiles.Keys.First();
            }
        }

        public void ReadAllPrusaSlicingSettings(string settingsRootDir)
        {
            string selectionFileName = Path.Combine(settingsRootDir, "selection.ini");
            // Must come before ReadProfileSettings, which reads CurrentPrinterMode and the
            // current_* names from this object.
            SelectionSettings = new SelectionIniSettings(selectionFileName, "selection");
            ReadProfileSettings(settingsRootDir);
        }

        /// <summary>
        /// When two files share a profile Name, the later file read replaces the earlier entry.
        /// </summary>
        private void ReadNewIni(string dir, string type, Dictionary<string, PrusaSlicingSettings> settingFiles)
        {
            settingFiles.Clear();
            foreach (string fileName in Directory.GetFiles(dir, "*.ini"))
            {
                PrusaSlicingSettings pSettings = new PrusaSlicingSettings(fileName, type);
                settingFiles[pSettings.Name] = pSettings;
            }

            //Sort by layer height
            if (dir.EndsWith("print"))
            {
                // ToList runs before Clear, so if any layer_height read throws, the dictionary
                // stays filled and simply unsorted. Only the print folder matches, because the
                // printer folder's path ends in "printer".
                try
                {
                    // Entries are re-added in ascending layer_height, so a 0.1 mm profile is
                    // enumerated before a 0.3 mm one, which also makes the Keys.First() fallback
                    // pick the thinnest layer.
                    List<KeyValuePair<string, PrusaSlicingSettings>> sortedList = settingFiles.OrderBy(v => v.Value.GetFloat("layer_height")).ToList();
                    settingFiles.Clear();
                    foreach (KeyValuePair<string, PrusaSlicingSettings> item in sortedList)
                    {
                        settingFiles[item.Key] = item.Value;
                    }
                }
                catch (Exception)
                {

                }

            }
        }

        private void AddNewTempSetting(List<Setting> settings, Section srcSection)
        {
            foreach (Setting setting in srcSection)
            {
                if (IgnoreSetting(setting))
                {
                    continue;
                }
                // Copies only the name and raw text into a new Setting; the source section is not
                // changed.
                settings.Add(new Setting(setting.Name, setting.RawValue));
            }
        }

        /// <summary>
        /// All three current keys must be valid, or the getters throw before anything is written.
        /// </summary>
        public void SaveTempSlicingIni(string iniPath)
        {
            var printSection = GetCurrentPrintSettings().Settings;
            var filamentSection = GetCurrentFilamentSettings().Settings;
            var printerSection = GetCurrentPrinterSettings().Settings;

            var configuration = new SharpConfig.Configuration();
            List<Setting> allList = new List<Setting>();
            AddNewTempSetting(allList, printSection);
            AddNewTempSetting(allList, filamentSection);
            AddNewTempSetting(allList, printerSection);
            // Orders the merged settings by name, with null names first. List.Sort is not stable,
            // so a name present in more than one profile can land in any relative order.
            allList.Sort((Setting x, Setting y) => 
            {
                if (x.Name == null && y.Name == null) return 0;
                else if (x.Name == null) return -1;
                else if (y.Name == null) return 1;
                else return x.Name.CompareTo(y.Name);
            });

            foreach (var item in allList)
            {
                configuration.DefaultSection.Add(item);
            }

            // brim_enable itself was dropped by IgnoreSetting, so its effect is folded into
            // brim_width here.
            DealSpecialKey("brim_enable", printSection, configuration.DefaultSection);

            configuration.SaveToFile(iniPath);
        }

        private void SetIgnoreKeys()
        {
            IgnoreKeys = new List<string> {
                "brim_enable", "last_brim_width"
            };
        }

        private bool IgnoreSetting(Setting setting)
        {
            // Prefix checks drop every compatible_* and inherits* key; IgnoreKeys adds exact-name
            // matches.
            return setting.Name.StartsWith("compatible_") ||
                setting.Name.StartsWith("inherits") ||
                IgnoreKeys.Any(v => setting.Name == v);
        }

        /// <summary>
        /// Traced with example values: enabled with width -1 writes 5; disabled writes 0 whatever
        /// the width; enabled with width 3 leaves the merged 3 untouched. Only the brim_enable key
        /// is handled.
        /// </summary>
        private void DealSpecialKey(string key, Section uiSection, Section tempSection)
        {
            if (key == "brim_enable")
            {
                bool brimEnable = uiSection["brim_enable"].BoolValue;
                float brimWidth = uiSection["brim_width"].FloatValue;
                if (brimEnable && brimWidth < 0)
                {
                    tempSection["brim_width"].SetValue(5);
                }
                else if(!brimEnable)
                {
                    tempSection["brim_width"].SetValue(0);
                }
            }
        }

        /// <summary>
        /// Each call writes selection.ini to disk immediately.
        /// </summary>
        public void SaveSelection(string key, string value)
        {
            SelectionSettings.SetString(key, value);
            SelectionSettings.SaveIniFile();
        }

        /// <summary>
        /// The profile dictionaries are not reloaded here; they reflect the new mode only after
        /// ReadProfileSettings runs again.
        /// </summary>
        public void SetPrinterMode(string value)
        {
            SelectionSettings.SetPrinterModeSection(value);
            SelectionSettings.SaveIniFile();
        }
        
        
    }
}
