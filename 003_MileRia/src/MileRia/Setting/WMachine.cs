namespace MileRia.Setting
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using ZenbeLio.MatterControl;

    /// <summary>
    /// The machine list: loads the printer definitions, remembers the last printer and holds the
    /// current one (ApplicationController.Instance.WMachine).
    /// </summary>
    public class WMachine
    {
        public const string LastPrinterKey = "LastPrinterName";

        /// <summary>
        /// Printer name to its definition node, in file order.
        /// </summary>
        public Dictionary<string, XmlNode> machines { get; private set; } = new Dictionary<string, XmlNode>();

        /// <summary>
        /// The definitions as host printer settings.
        /// </summary>
        public PrinterSettingHelper PrinterSettings { get; private set; }

        public XmlMachine CurrentPrinter { get; private set; }

        public event EventHandler PrintersLoaded;

        /// <summary>
        /// Raised with the new current printer.
        /// </summary>
        public event EventHandler<XmlMachine> PrinterChanged;

        public void LoadPrinters(string xmlPath)
        {
            var document = new XmlDocument();
            document.Load(xmlPath);
            machines = new Dictionary<string, XmlNode>();
            foreach (XmlNode node in document.DocumentElement.SelectNodes("machine"))
            {
                var name = node["name"]?.InnerText;
                if (!string.IsNullOrEmpty(name))
                {
                    machines[name] = node;
                }
            }

            PrinterSettings = new PrinterSettingHelper(machines, GetLastPrinterName());
            CurrentPrinter = GetPrinter(PrinterSettings.CurrentPrinterSettings.PrinterName);
            PrintersLoaded?.Invoke(this, EventArgs.Empty);
            PrinterChanged?.Invoke(this, CurrentPrinter);
        }

        public string GetLastPrinterName()
        {
            return UserSettings.Instance.get(LastPrinterKey);
        }

        public XmlMachine GetPrinter(string name)
        {
            return name != null && machines.TryGetValue(name, out XmlNode node) ? new XmlMachine(node) : null;
        }

        /// <summary>
        /// Makes the named printer current and remembers it; an unknown name changes nothing.
        /// </summary>
        public void SetCurrentPrinter(string name)
        {
            var machine = GetPrinter(name);
            if (machine == null)
            {
                return;
            }

            PrinterSettings.SwapActivatePrinterSetting(name);
            CurrentPrinter = machine;
            UserSettings.Instance.set(LastPrinterKey, name);
            PrinterChanged?.Invoke(this, machine);
        }
    }
}
