/*
 * Collects metadata from slicer G-code comment lines passed one at a time to Parse, storing
 * recognised header lines verbatim and pulling numbers from the time and filament lines. Parsed
 * time and filament totals build up on the same instance, and GetTimeWithDelay later rebuilds a
 * time line with an added delay.
 */
using System;
using System.Globalization;

namespace Belraren.Slicing
{
    public class InfoFromSlicer
    {
        public string MachineType;
        public string Extruder0Temperature;
        public string Extruder1Temperature;
        public string BedTemperature;
        public string InfillDensity;
        public string Time;
        public double TimeD { get; private set; }
        public double TotalFilament;

        public void Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (text.StartsWith(";MachineType"))
            {
                MachineType = text;
            }
            else if (text.StartsWith(";Extruder0Temperature"))
            {
                Extruder0Temperature = text;
            }
            else if (text.StartsWith(";Extruder1Temperature"))
            {
                Extruder1Temperature = text;
            }
            else if (text.StartsWith(";BedTemperature"))
            {
                BedTemperature = text;
            }
            else if (text.StartsWith(";InfillDensity"))
            {
                InfillDensity = text;
            }
            else if (text.StartsWith(";TIME:"))
            {
                double d;
                // Parses the value after ";TIME:" with invariant culture, so ";TIME:3600" sets
                // TimeD to 3600; an unparsable value leaves TimeD unchanged, but the raw line is
                // still stored.
                if (double.TryParse(text.Substring(";TIME:".Length).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    this.TimeD = d;
                }
                Time = text;
            }
            else if(text.StartsWith(";FilamentUsed"))
            {
                // Sums comma-separated amounts, so ";FilamentUsed:1.5,2.25" adds 3.75; non-numeric
                // parts are skipped, and repeated lines keep adding.
                var parts = text.Substring(";FilamentUsed:".Length).Trim().Split(',');
                foreach(var part in parts)
                {
                    double filament;
                    if (double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out filament))
                    {
                        TotalFilament += filament;
                    }
                }
            }
        }

        public string GetTimeWithDelay(double totalDelay)
        {
            // When TimeD is 3600 and the delay is 120, this returns ";TIME:3720"; without a
            // positive parsed time, the stored raw line is returned instead.
            if (TimeD > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, ";TIME:{0}", TimeD + totalDelay);
            }
            return Time;
        }

    }
}
