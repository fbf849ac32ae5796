/*
 * Builds PrinterSettings objects from machine XML nodes, stores them in a dictionary keyed by
 * printer ID, and marks one of them as current. The constructor sends each machine node through
 * the private parser. The parser starts each PrinterSettings with defaults, overrides them from
 * the name, geometry, tools, bedShape, printerCenter, driver and appendGcode children, and
 * registers the result only if it received an ID. If nothing was registered, a placeholder printer
 * is added. The static overload repeats the same per-node mapping for one node without registering
 * it, and both parsers draw missing IDs from one shared static Random.
 */
namespace MileRia.Setting
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Linq;
    using ZenbeLio.MatterControl.SlicerConfiguration;

    public class PrinterSettingHelper
    {
        /// <summary>
        /// Holds the selected printer. The constructor sets it, and SwapActivatePrinterSetting
        /// replaces it only when a name matches.
        /// </summary>
        public PrinterSettings CurrentPrinterSettings { get; set; }
        public Dictionary<string, PrinterSettings> Printers { get; private set; }

        /// <summary>
        /// Only the XmlNode values of machines are read; its keys are ignored. Because the parser
        /// adds a placeholder when no node yields an ID, Printers is non-empty once parsing
        /// returns.
        /// </summary>
        public PrinterSettingHelper(Dictionary<string, XmlNode> machines, string activatePrinter)
        {
            Printers = new Dictionary<string, PrinterSettings>();
            CreatPrinterSettingsFromXml(machines);
            // Matches on the PrinterName property, not the dictionary key. When nothing matches,
            // FirstOrDefault yields a default KeyValuePair, so Value is null.
            var printerSetting = Printers.FirstOrDefault(printer => printer.Value.PrinterName == activatePrinter).Value;
            if (printerSetting == null)
            {
                // Falls back to the first entry the dictionary enumerates. The placeholder printer
                // has no PrinterName set, so it can only ever be chosen through this fallback.
                printerSetting = Printers.FirstOrDefault().Value;
            }
            CurrentPrinterSettings = printerSetting;
        }

        /// <summary>
        /// Looks up by PrinterName as the constructor does. An unknown name leaves
        /// CurrentPrinterSettings unchanged instead of setting it to null.
        /// </summary>
        public void SwapActivatePrinterSetting(string activatePrinter)
        {
            var printerSetting = Printers.FirstOrDefault(printer => printer.Value.PrinterName == activatePrinter).Value;
            if (printerSetting != null)
            {
                CurrentPrinterSettings = printerSetting;
            }
        }

        /// <summary>
        /// The fixed seed 1000 makes RandomID produce the same sequence of numbers in every process
        /// run, and all instances share this generator.
        /// </summary>
        private static Random randomID = new Random(1000);

        /// <summary>
        /// RandomID checks candidates against this list. Nothing in this class adds to it.
        /// </summary>
        private static List<string> existingIDs = new List<string>();

        private void CreatPrinterSettingsFromXml(Dictionary<string, XmlNode> machines)
        {
            try
            {
                // Each machine node yields at most one printer, and nodes are handled in the
                // dictionary's enumeration order.
                foreach (var machine in machines)
                {
                    PrinterSettings printerSettings = new PrinterSettings();

                    // These defaults stay in place unless a later bedShape or printerCenter child
                    // overrides them. filament_diameter is never overridden here.
                    printerSettings.SetValue("bed_shape", "rectangular");
                    printerSettings.SetValue("print_center", "0,0");
                    printerSettings.SetValue("filament_diameter", "1.75");

                    // The steps-per-mm values live at machine scope so that a later driver element
                    // can use them in its M92 line. A driver element placed before geometry in the
                    // XML therefore sees these defaults.
                    var geometryMachinePulseXinmm = "94.139704";
                    var geometryMachinePulseYinmm = "94.139704";
                    var geometryMachinePulseZinmm = "400";
                    var geometryMachinePulseAinmm = "96";

                    foreach (XmlNode tryNode in machine.Value)
                    {
                        if (tryNode.Name == "name")
                        {
                            // The ID comes only from a name element. A machine without one keeps
                            // an empty ID and is skipped at the final check.
                            printerSettings.ID = tryNode.Attributes["id"] == null ? RandomID() : tryNode.Attributes["id"].Value;
                            printerSettings.PrinterName = tryNode.InnerText;
                            printerSettings.SetValue("printer_name", tryNode.InnerText);
                        }

                        if (tryNode.Name == "geometry")
                        {
                            // Axis lengths default to 200 each. Only x, y and z override them, and
                            // axis a contributes only a steps-per-mm value.
                            var geometryMachineWidth = "200";
                            var geometryMachineDepth = "200";
                            var geometryMachineHeight = "200";
                            foreach (XmlNode geometryNode in tryNode)
                            {
                                if (geometryNode.Name == "axis")
                                {
                                    // The id, length and stepspermm attributes are read without
                                    // null checks, so an axis missing one of them throws and
                                    // aborts the whole parse.
                                    switch (geometryNode.Attributes["id"].Value)
                                    {
                                        case "x":
                                            geometryMachineWidth = geometryNode.Attributes["length"].Value;
                                            geometryMachinePulseXinmm = geometryNode.Attributes["stepspermm"].Value;
                                            // continue moves on to the next geometry child.
                                            // Unknown axis ids fall out of the switch and are
                                            // ignored.
                                            continue;
                                        case "y":
                                            geometryMachineDepth = geometryNode.Attributes["length"].Value;
                                            geometryMachinePulseYinmm = geometryNode.Attributes["stepspermm"].Value;
                                            continue;
                                        case "z":
                                            geometryMachineHeight = geometryNode.Attributes["length"].Value;
                                            geometryMachinePulseZinmm = geometryNode.Attributes["stepspermm"].Value;
                                            continue;
                                        case "a":
                                            geometryMachinePulseAinmm = geometryNode.Attributes["stepspermm"].Value;
                                            continue;
                                    }
                                }
                            }
                            // For example, x length 220 and y length 250 give bed_size "220,250".
                            printerSettings.SetValue("bed_size", geometryMachineWidth + "," + geometryMachineDepth);
                            printerSettings.SetValue("build_height", geometryMachineHeight);
                        }

                        if (tryNode.Name == "tools")
                        {
                            // Stored as raw text; the integer below is 1 when the text does not
                            // parse.
                            printerSettings.SetValue("extruder_count", tryNode["extruderCount"].InnerText);
                            var count = 1;
                            // A missing extruderCount child throws. For text such as "two",
                            // extruder_count stays "two" while ExtruderCount becomes 1.
                            printerSettings.ExtruderCount = int.TryParse(tryNode["extruderCount"].InnerText, out count) ? count : 1;
                        }

                        if (tryNode.Name == "bedShape")
                        {
                            printerSettings.SetValue("bed_shape", tryNode.InnerText);
                        }

                        if (tryNode.Name == "printerCenter")
                        {
                            printerSettings.SetValue("print_center", tryNode.InnerText);
                        }

                        if (tryNode.Name == "driver")
                        {
                            // The driver defaults are written even when the element has no name
                            // attribute. In that case the child rate and flipAxis elements are not
                            // read at all.
                            var driverType = "RepRap";
                            var baudRateOptions = "57600,115200";
                            var sendWithChecksum = "1";
                            var flipAxisX = "0";
                            var flipAxisY = "0";
                            var flipAxisZ = "0";
                            if (tryNode.Attributes["name"] != null)
                            {
                                // "mightyboard" must match exactly. The other branch uses a
                                // case-sensitive Contains, so any name containing "WMarlin"
                                // selects that driver. Both branches turn checksums off.
                                if (tryNode.Attributes["name"].Value == "mightyboard")
                                {
                                    driverType = "X3G";
                                    printerSettings.SetValue("enable_sailfish_communication", "1");
                                    // With x stepspermm 88 and the other axes left at their
                                    // defaults, this gives "M92 X88 Y94.139704 Z400 E96".
                                    string s = "M92 X" + geometryMachinePulseXinmm + " Y" + geometryMachinePulseYinmm + " Z" + geometryMachinePulseZinmm + " E" + geometryMachinePulseAinmm;

                                    printerSettings.SetValue("connect_gcode", s);
                                    sendWithChecksum = "0";
                                }
                                else if(tryNode.Attributes["name"].Value.Contains("WMarlin"))
                                {
                                    driverType = "WMarlin";
                                    sendWithChecksum = "0";
                                    
                                }

                                // An empty rate element keeps the default "57600,115200".
                                foreach (XmlNode driverNode in tryNode)
                                {
                                    if (driverNode.Name == "rate" && !string.IsNullOrEmpty(driverNode.InnerText))
                                    {
                                        baudRateOptions = driverNode.InnerText;
                                    }

                                    // Each flag is set by a case-insensitive search for the letter
                                    // anywhere in the text. For example, "xZ" sets flipAxisX and
                                    // flipAxisZ to "1" and leaves flipAxisY at "0".
                                    if (driverNode.Name == "flipAxis" && !string.IsNullOrEmpty(driverNode.InnerText))
                                    {
                                        string flipAxis = driverNode.InnerText;
                                        if (flipAxis.ToLower().Contains("x"))
                                        {
                                            flipAxisX = "1";
                                        }

                                        if (flipAxis.ToLower().Contains("y"))
                                        {
                                            flipAxisY = "1";
                                        }

                                        if (flipAxis.ToLower().Contains("z"))
                                        {
                                            flipAxisZ = "1";
                                        }
                                    }

                                }
                            }
                            printerSettings.SetValue("send_with_checksum", sendWithChecksum);
                            printerSettings.SetValue("baud_rate_options", baudRateOptions);
                            printerSettings.SetValue("driver_type", driverType);
                            printerSettings.SetValue("flipAxisX", flipAxisX);
                            printerSettings.SetValue("flipAxisY", flipAxisY);
                            printerSettings.SetValue("flipAxisZ", flipAxisZ);
                        }
                        if (tryNode.Name == "appendGcode")
                        {
                            foreach (XmlNode gcodeNode in tryNode)
                            {
                                if (gcodeNode.Name == "homeZGcode")
                                {
                                    printerSettings.SetValue("home_z_gcode", gcodeNode.InnerText);
                                }
                            }
                        }
                    }
                    // This check also skips a name element whose id attribute is present but
                    // empty.
                    if (!string.IsNullOrEmpty(printerSettings.ID))
                    {
                        AddPrinter(printerSettings);
                    }
                }
                // Guarantees at least one printer so that the constructor's fallback selection has
                // an entry to return.
                if (Printers.Count == 0)
                {
                    AddPrinter(CreatEmptyPrinter());
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, including the ArgumentException from a duplicate ID in
                // AddPrinter. No printers are selected when this happens.
                throw;
            }
        }

        /// <summary>
        /// Only the printer_name value is set, not the PrinterName property, so name-based lookups
        /// never match this printer.
        /// </summary>
        public PrinterSettings CreatEmptyPrinter()
        {
            PrinterSettings printerSettings = new PrinterSettings();
            printerSettings.ID = RandomID();
            printerSettings.SetValue("printer_name", "Cumstom Printer");
            printerSettings.SetValue("bed_size", "200,200");
            printerSettings.SetValue("build_height", "200");
            printerSettings.SetValue("bed_shape", "rectangular");
            printerSettings.SetValue("print_center", "0,0");
            return printerSettings;
            
        }

        /// <summary>
        /// Recurses until Next() returns a number not in existingIDs. Next() yields a non-negative
        /// int, so IDs are plain decimal digit strings.
        /// </summary>
        public static string RandomID()
        {
            // Recursion repeats until the ID is not in existingIDs.
            string id = randomID.Next().ToString();
            if (existingIDs.Contains(id))
            {
                id = RandomID();
            }
            return id;
        }
        /// <summary>
        /// Applies the same mapping as the private parser to a single node. The result is returned
        /// even when its ID is empty, and it is not added to any helper.
        /// </summary>
        public static PrinterSettings CreatPrinterSettingsFromXml(XmlNode machineNode)
        {
            try
            {
                PrinterSettings printerSettings = new PrinterSettings();

                printerSettings.SetValue("bed_shape", "rectangular");
                printerSettings.SetValue("print_center", "0,0");
                printerSettings.SetValue("filament_diameter", "1.75");

                var geometryMachinePulseXinmm = "94.139704";
                var geometryMachinePulseYinmm = "94.139704";
                var geometryMachinePulseZinmm = "400";
                var geometryMachinePulseAinmm = "96";
                foreach (XmlNode tryNode in machineNode)
                {
                    if (tryNode.Name == "name")
                    {
                        printerSettings.ID = tryNode.Attributes["id"] == null ? RandomID() : tryNode.Attributes["id"].Value;
                        printerSettings.PrinterName = tryNode.InnerText;
                        
                        printerSettings.SetValue("printer_name", tryNode.InnerText);
                    }
                    if (tryNode.Name == "geometry")
                    {
                        var geometryMachineWidth = "200";
                        var geometryMachineDepth = "200";
                        var geometryMachineHeight = "200";
                        foreach (XmlNode geometryNode in tryNode)
                        {
                            if (geometryNode.Name == "axis")
                            {
                                switch (geometryNode.Attributes["id"].Value)
                                {
                                    case "x":
                                        geometryMachineWidth = geometryNode.Attributes["length"].Value;
                                        geometryMachinePulseXinmm = geometryNode.Attributes["stepspermm"].Value;
                                        continue;
                                    case "y":
                                        geometryMachineDepth = geometryNode.Attributes["length"].Value;
                                        geometryMachinePulseYinmm = geometryNode.Attributes["stepspermm"].Value;
                                        continue;
                                    case "z":
                                        geometryMachineHeight = geometryNode.Attributes["length"].Value;
                                        geometryMachinePulseZinmm = geometryNode.Attributes["stepspermm"].Value;
                                        continue;
                                    case "a":
                                        geometryMachinePulseAinmm = geometryNode.Attributes["stepspermm"].Value;
                                        continue;
                                }
                            }
                        }
                        printerSettings.SetValue("bed_size", geometryMachineWidth + "," + geometryMachineDepth);
                        printerSettings.SetValue("build_height", geometryMachineHeight);
                    }

                    if (tryNode.Name == "tools")
                    {
                        printerSettings.SetValue("extruder_count", tryNode["extruderCount"].InnerText);
                        var count = 1;
                        // If parsing fails, TryParse sets count to 0, so ExtruderCount becomes 0
                        // here, whereas the instance parser uses 1.
                        int.TryParse(tryNode["extruderCount"].InnerText, out count);
                        printerSettings.ExtruderCount = count;
                    }

                    if (tryNode.Name == "bedShape")
                    {
                        printerSettings.SetValue("bed_shape", tryNode.InnerText);
                    }

                    if (tryNode.Name == "printerCenter")
                    {
                        printerSettings.SetValue("print_center", tryNode.InnerText);
                    }

                    if (tryNode.Name == "driver")
                    {
                        var driverType = "RepRap";
                        var baudRateOptions = "57600,115200";
                        var sendWithChecksum = "1";
                        var flipAxisX = "0";
                        var flipAxisY = "0";
                        var flipAxisZ = "0";
                        if (tryNode.Attributes["name"] != null)
                        {
                            if (tryNode.Attributes["name"].Value == "mightyboard")
                            {
                                driverType = "X3G";
                                printerSettings.SetValue("enable_sailfish_communication", "1");
                                string s = "M92 X" + geometryMachinePulseXinmm + " Y" + geometryMachinePulseYinmm + " Z" + geometryMachinePulseZinmm + " E" + geometryMachinePulseAinmm;

                                printerSettings.SetValue("connect_gcode", s);
                                sendWithChecksum = "0";
                            }
                            else if (tryNode.Attributes["name"].Value.Contains("WMarlin"))
                            {
                                driverType = "WMarlin";
                                sendWithChecksum = "0";
                            }

                            foreach (XmlNode driverNode in tryNode)
                            {
                                if (driverNode.Name == "rate" && !string.IsNullOrEmpty(driverNode.InnerText))
                                {
                                    baudRateOptions = driverNode.InnerText;
                                }

                                if (driverNode.Name == "flipAxis" && !string.IsNullOrEmpty(driverNode.InnerText))
                                {
                                    string flipAxis = driverNode.InnerText;
                                    if (flipAxis.ToLower().Contains("x"))
                                    {
                                        flipAxisX = "1";
                                    }

                                    if (flipAxis.ToLower().Contains("y"))
                                    {
                                        flipAxisY = "1";
                                    }

                                    if (flipAxis.ToLower().Contains("z"))
                                    {
                                        flipAxisZ = "1";
                                    }
                                }

                            }
                        }
                        printerSettings.SetValue("send_with_checksum", sendWithChecksum);
                        printerSettings.SetValue("baud_rate_options", baudRateOptions);
                        printerSettings.SetValue("driver_type", driverType);
                        printerSettings.SetValue("flipAxisX", flipAxisX);
                        printerSettings.SetValue("flipAxisY", flipAxisY);
                        printerSettings.SetValue("flipAxisZ", flipAxisZ);
                    }
                    if (tryNode.Name == "appendGcode")
                    {
                        foreach (XmlNode gcodeNode in tryNode)
                        {
                            if (gcodeNode.Name == "homeZGcode")
                            {
                                printerSettings.SetValue("home_z_gcode", gcodeNode.InnerText);
                            }
                        }
                    }
                    
                }
                
                return printerSettings;

            }
            catch (Exception)
            {
                throw;
            }
        }
       


        /// <summary>
        /// Creates the dictionary if it is null.
        /// </summary>
        public void AddPrinter(PrinterSettings printerSettings)
        {
            if (Printers == null)
            {
                Printers = new Dictionary<string, PrinterSettings>();
            }
            // Dictionary.Add throws ArgumentException when the ID is already present, so duplicate
            // IDs are never silently replaced.
            Printers.Add(printerSettings.ID, printerSettings);
        }
    }

}
