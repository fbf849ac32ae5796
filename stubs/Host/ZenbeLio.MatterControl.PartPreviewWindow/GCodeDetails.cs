// Plain stand-in for the host application's GCodeDetails: print-time text and tool-change delay of a G-code file.
using System;
using MatterControl.Printing;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public static class GCodeDetails
	{
		/// <summary>For example "1h 02m" or "3m 05s".</summary>
		public static string SecondsToTime(double seconds)
		{
			var time = TimeSpan.FromSeconds(Math.Round(Math.Max(0, seconds)));
			return time.TotalHours >= 1 ? $"{(int)time.TotalHours}h {time.Minutes:00}m" : $"{time.Minutes}m {time.Seconds:00}s";
		}

		/// <summary>The seconds the tool changes of the file add.</summary>
		public static double GetTotalDelayTime(GCodeFile gCodeFile, double toolSwitchDelay) => (gCodeFile?.ToolChanges ?? 0) * toolSwitchDelay;

		/// <summary>The host's own estimate from the moves of the file.</summary>
		public static string EstimatedPrintTime(GCodeFile gCodeFile, double toolSwitchDelay) =>
			SecondsToTime((gCodeFile?.TotalSecondsInPrint ?? 0) + GetTotalDelayTime(gCodeFile, toolSwitchDelay));
	}
}
