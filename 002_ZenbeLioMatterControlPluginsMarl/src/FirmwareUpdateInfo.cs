/*
 * Keeps one printer's latest-firmware values from the webservice and owns that printer's
 * FirmwareUpdateController. Each time the connection reads a firmware version, the values are
 * dropped and a new request goes out. The response handler calls SetAll, which stores the known
 * keys and raises FirmwareValuesChanged for the panel.
 */
using System.Collections.Generic;
using System.IO;
using ZenbeLio.Agg;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.PrinterCommunication;

namespace ZenbeLio.MatterControl.Plugins.MarlinFirmwareUpdatePlugin
{
	public class FirmwareUpdateInfo
	{
		private static string updateFirmwareLocation = Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "firmware");
		private PrinterConnection printerConnection;
		private PrinterConfig printer;
		public RootedObjectEventHandler FirmwareValuesChanged = new RootedObjectEventHandler();
		private Dictionary<string, string> firmwareValues = new Dictionary<string, string>();

		public FirmwareUpdateInfo(PrinterConfig printer)
		{
			this.printer = printer;
			this.printerConnection = printer.Connection;

			this.RemoteRequestCompleted = false;

			this.FirmwareUpdater = new FirmwareUpdateController(printer, this);

			printer.Connection.FirmwareVersionRead += GetActiveFirmwareVersion;
			printer.Disposed += (s, e) =>
			{
				printer.Connection.FirmwareVersionRead -= GetActiveFirmwareVersion;
			};

			// Runs once right away, so a request is sent without waiting for the next version
			// read.
			this.GetActiveFirmwareVersion(null, null);
		}

		public FirmwareUpdateController FirmwareUpdater { get; }

		public bool RemoteRequestCompleted { get; set; }

		/// <summary>
		/// Returns null for a key not received yet, because TryGetValue leaves value at its
		/// default.
		/// </summary>
		public string Get(string key)
		{
			string value;
			firmwareValues.TryGetValue(key, out value);

			return value;
		}

		/// <summary>
		/// Only these four keys are kept and any others are ignored; the event fires even if none
		/// were present.
		/// </summary>
		public void SetAll(Dictionary<string, string> valueDict)
		{
			string value;
			string[] settings = new string[] { "CurrentFirmwareKey", "CurrentFirmwareUrl", "CurrentFirmwareReference", "CurrentFirmwareReleaseDate" };
			foreach (string setting in settings)
			{
				if (valueDict.TryGetValue(setting, out value))
				{
					this.Set(setting, value);
				}
			}

			FirmwareValuesChanged.CallEvents(null, null);
		}

		public void Set(string key, string value)
		{
			this.firmwareValues[key] = value;
		}

		/// <summary>
		/// Starts from an empty dictionary, so old values are gone before the new answer arrives;
		/// no request is made when no printer is selected.
		/// </summary>
		private void GetActiveFirmwareVersion(object sender, System.EventArgs e)
		{
			firmwareValues = new Dictionary<string, string>();
			if (printer.Settings.PrinterSelected)
			{
				RequestLatestFirmwareVersion requestVersion = new RequestLatestFirmwareVersion(printer, this);
				requestVersion.Request();
			}
		}
	}
}
