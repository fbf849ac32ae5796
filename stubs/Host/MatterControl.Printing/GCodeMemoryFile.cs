// Plain stand-in for the host application's GCodeMemoryFile: reads a G-code file, its moves, tool changes and the slicer's print time.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace MatterControl.Printing
{
	public class GCodeMemoryFile : GCodeFile
	{
		private static readonly Regex Word = new Regex(@"([XYZEF])(-?[\d.]+)");
		private static readonly Regex Estimate = new Regex(@"^;\s*estimated printing time.*=\s*(.+)$");

		/// <summary>Seconds from the last ";TIME_ELAPSED:" line, else from a ";TIME:" header; 0 when absent.</summary>
		public double PrintTimeFromSlicer { get; private set; }

		/// <summary>Text from an "; estimated printing time" line; null when absent.</summary>
		public string ReadablePrintTimeFromSlicer { get; private set; }

		public static GCodeMemoryFile Load(string path)
		{
			var file = new GCodeMemoryFile();
			double x = 0, y = 0, z = 0, feedRate = 1800;
			int tool = 0;
			double? elapsed = null;
			foreach (var line in File.ReadLines(path))
			{
				file.Lines.Add(line);
				var text = line.Trim();
				if (text.StartsWith(";TIME:") && double.TryParse(text.Substring(6), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
				{
					file.PrintTimeFromSlicer = elapsed ?? seconds;
				}
				else if (text.StartsWith(";TIME_ELAPSED:") && double.TryParse(text.Substring(14), NumberStyles.Float, CultureInfo.InvariantCulture, out double total))
				{
					file.PrintTimeFromSlicer = (elapsed = total).Value;
				}
				else if (Estimate.Match(text) is Match estimate && estimate.Success)
				{
					file.ReadablePrintTimeFromSlicer = estimate.Groups[1].Value.Trim();
				}
				else if (text.Length > 1 && text[0] == 'T' && int.TryParse(text.Substring(1).Split(' ', ';')[0], out int newTool))
				{
					if (newTool != tool)
					{
						file.ToolChanges++;
					}

					tool = newTool;
				}
				else if (text.StartsWith("G0 ") || text.StartsWith("G1 "))
				{
					double nx = x, ny = y, nz = z;
					foreach (Match word in Word.Matches(text.Split(';')[0]))
					{
						double value = double.Parse(word.Groups[2].Value, CultureInfo.InvariantCulture);
						switch (word.Groups[1].Value)
						{
							case "X": nx = value; break;
							case "Y": ny = value; break;
							case "Z": nz = value; break;
							case "F": feedRate = value; break;
						}
					}

					double distance = Math.Sqrt((nx - x) * (nx - x) + (ny - y) * (ny - y) + (nz - z) * (nz - z));
					file.TotalSecondsInPrint += feedRate > 0 ? distance / (feedRate / 60) : 0;
					(x, y, z) = (nx, ny, nz);
				}
			}

			return file;
		}
	}
}
