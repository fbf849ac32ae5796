using System.Collections.Generic;
using System.Linq;
using SharpConfig;

namespace Belraren.Slicing
{
    /// <summary>
    /// A printer's selection.ini: the printer mode in the selection section, and for each mode a
    /// section with its current_print, current_filament and current_printer.
    /// </summary>
    public class SelectionIniSettings
    {
        private const string PrinterModeKey = "printer_mode";
        private readonly string iniPath;
        private readonly string selectionSection;
        private readonly Configuration configuration;

        public SelectionIniSettings(string iniPath, string selectionSection)
        {
            this.iniPath = iniPath;
            this.selectionSection = selectionSection;
            configuration = Configuration.LoadFromFile(iniPath);
        }

        /// <summary>
        /// The mode, which is also the folder of its profiles.
        /// </summary>
        public string CurrentPrinterMode => configuration[selectionSection][PrinterModeKey].StringValue;

        public IEnumerable<string> ModeList => configuration.Select(s => s.Name)
            .Where(name => name != selectionSection && name != Configuration.DefaultSectionName).ToList();

        public string GetString(string key) => configuration[CurrentPrinterMode][key].StringValue;

        public void SetString(string key, string value) => configuration[CurrentPrinterMode][key].SetValue(value);

        public void SetPrinterModeSection(string mode) => configuration[selectionSection][PrinterModeKey].SetValue(mode);

        public void SaveIniFile()
        {
            configuration.SaveToFile(iniPath);
        }
    }
}
