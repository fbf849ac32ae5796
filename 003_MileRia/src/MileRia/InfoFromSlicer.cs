/*
 * Collects header comment lines from sliced G-code, one line per Parse call, keeping the raw text
 * of recognised keys and parsing print time and filament amounts into numbers; GetTimeWithDelay
 * then rebuilds the time line with a delay added.
 */
using System;
using System.Globalization;

namespace MileRia
{
	public class InfoFromSlicer
	{
		public string MachineType;
		public string Extruder0Temperature;
		public string Extruder1Temperature;
		public string BedTemperature;
		public string InfillDensity;
		public string Time;
		public double TimeD
		{
			get;
			private set;
		}

		public double TotalFilament;

		public void Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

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
				double time;
				// Substring(6) skips ";TIME:"; if the value fails to parse, TimeD keeps its
				// previous value while Time still takes the raw line.
				if (double.TryParse(text.Substring(6).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out time))
				{
					TimeD = time;
				}
				Time = text;

			}
			else if (text.StartsWith(";FilamentUsed"))
			{
				// Substring(14) skips ";FilamentUsed" plus one separator, so
				// ";FilamentUsed:1.5,2.25" adds 3.75; bad entries are skipped and repeated lines
				// keep accumulating.
				string [] values = text.Substring(14).Trim().Split(new char[] { ',' });
				foreach(string value in values)
				{
					double filament;
					if(double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out filament))
					{
						TotalFilament += filament;
					}
				}
			}
		}

		public string GetTimeWithDelay(double totalDelay)
		{
			if(TimeD > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, ";TIME:{0}", TimeD + totalDelay);
			}

			// Returns null when no time line was seen.
			return Time;
		}
	}
}
