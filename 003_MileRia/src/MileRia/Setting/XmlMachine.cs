/*
 * Builds one printer's description from a single machine node, reading each child element by its
 * tag name in one pass. Unknown tags are ignored, and a tag that appears twice overwrites the
 * earlier value. A property whose element is missing keeps its initializer default: one extruder,
 * a rectangular bed, 200 on each axis, empty material and profile lists, and a null Prusa. Numbers
 * are parsed with the invariant culture, so "0.5" reads the same on any locale, and text that does
 * not parse falls back to a default.
 */
namespace MileRia.Setting
{
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using ZenbeLio.MatterControl.SlicerConfiguration;
    using ZenbeLio.VectorMath;

    /// <summary>
    /// One printer of the printer-definition XML, as the slicers and views read it.
    /// </summary>
    public class XmlMachine
    {
        public string Name { get; private set; }
        public int ExtruderCount { get; private set; } = 1;
        public bool HasHeatBed { get; private set; }
        /// <summary>
        /// Seconds added to the print time for each tool change.
        /// </summary>
        public double ToolSwitchDelay { get; private set; }
        public string StartCode { get; private set; }
        /// <summary>
        /// Start code when only the second extruder prints.
        /// </summary>
        public string StartCode2 { get; private set; }
        public string StartCodeDual { get; private set; }
        public string EndCode { get; private set; }
        public string[] Materials { get; private set; } = new string[0];
        public string[] Profiles { get; private set; } = new string[0];
        /// <summary>
        /// The PrusaSlicer profiles; null for a machine that has none.
        /// </summary>
        public Prusa Prusa { get; private set; }
        public BedShape bedShape { get; private set; } = BedShape.Rectangular;
        public Vector2 PrinterCenter { get; private set; }
        public Vector3 Size { get; private set; } = new Vector3(200, 200, 200);

        private bool mix;

        /// <summary>
        /// A mixing machine has several extruders feeding one nozzle.
        /// </summary>
        public bool IsMixMachine()
        {
            return mix;
        }

        public XmlMachine(XmlNode machineNode)
        {
            foreach (XmlNode node in machineNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "name":
                        Name = node.InnerText;
                        break;
                    case "geometry":
                        // Starts from the current size, so an axis that is not listed, or has an
                        // unknown id, keeps 200. A listed axis whose length is missing or does not
                        // parse becomes 0.
                        var size = Size;
                        foreach (XmlNode axis in node.SelectNodes("axis"))
                        {
                            var length = ToDouble(axis.Attributes["length"]?.Value, 0);
                            switch (axis.Attributes["id"]?.Value)
                            {
                                case "x": size.X = length; break;
                                case "y": size.Y = length; break;
                                case "z": size.Z = length; break;
                            }
                        }
                        Size = size;
                        break;
                    case "tools":
                        // The parsed value is truncated, so "2.7" gives 2, and a missing or
                        // unparsable count gives 1. The flags below are set only for the exact
                        // lowercase text "true", so "True" reads as false.
                        ExtruderCount = (int)ToDouble(node["extruderCount"]?.InnerText, 1);
                        HasHeatBed = node["heatedBed"]?.InnerText == "true";
                        mix = node["mix"]?.InnerText == "true";
                        ToolSwitchDelay = ToDouble(node["toolSwitchDelay"]?.InnerText, 0);
                        break;
                    case "bedShape":
                        // Trimmed and case-insensitive, so " Circular " gives Circular; any other
                        // text gives Rectangular.
                        bedShape = node.InnerText.Trim().ToLower() == "circular" ? BedShape.Circular : BedShape.Rectangular;
                        break;
                    case "printerCenter":
                        // "100,50" gives (100, 50). A single value "100" gives y 0, because the
                        // missing second part is null and falls back to 0.
                        var center = node.InnerText.Split(',');
                        PrinterCenter = new Vector2(ToDouble(center[0], 0), ToDouble(center.ElementAtOrDefault(1), 0));
                        break;
                    case "startCode": StartCode = node.InnerText; break;
                    case "startCode2": StartCode2 = node.InnerText; break;
                    case "startCodeDual": StartCodeDual = node.InnerText; break;
                    case "endCode": EndCode = node.InnerText; break;
                    case "materials": Materials = Texts(node); break;
                    case "profiles": Profiles = Texts(node); break;
                    case "prusa":
                        Prusa = new Prusa { Print = Texts(node, "print"), Filament = Texts(node, "filament") };
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the trimmed text of each element child and skips comment and text nodes. With a
        /// childName it keeps only elements of that tag, which lets the print and filament lists of
        /// one prusa node stay apart.
        /// </summary>
        private static string[] Texts(XmlNode node, string childName = null)
        {
            return node.ChildNodes.OfType<XmlElement>()
                .Where(child => childName == null || child.Name == childName)
                .Select(child => child.InnerText.Trim())
                .ToArray();
        }

        /// <summary>
        /// Text that is null, empty or not a number yields defaultValue instead of throwing.
        /// </summary>
        private static double ToDouble(string text, double defaultValue)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }
    }
}
