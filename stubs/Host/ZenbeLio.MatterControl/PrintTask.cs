// Plain stand-in for the host application's PrintTask: the history record of one print.
using System;

namespace ZenbeLio.MatterControl
{
	public class PrintTask
	{
		public string Guid { get; set; }

		public string DeviceToken { get; set; }

		public string PrinterName { get; set; }

		public string PrintName { get; set; }

		public string QualitySettingsName { get; set; }

		public string MaterialSettingsName { get; set; }

		public double VolumeMm3 { get; set; }

		public DateTime PrintStart { get; set; }

		public DateTime PrintEnd { get; set; }

		public bool PrintComplete { get; set; }

		public bool PrintCanceled { get; set; }

		public string Note { get; set; }

		public int RecoveryCount { get; set; }

		public int PrintQuality { get; set; }

		public bool QualityWasSet { get; set; }

		public int PrintedItems { get; set; } = 1;

		public int ItemsPrinted() => PrintedItems;
	}
}
