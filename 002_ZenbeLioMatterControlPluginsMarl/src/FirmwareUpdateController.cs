/*
 * Flashes AVR printer-board firmware by running the external avrdude program. It can read the
 * board's current flash into a per-printer backup hex file, write a downloaded or user-chosen hex
 * file, or write the backup back. The two public async flows disconnect the printer, reset the
 * board and run avrdude on a worker task. Each step reports through StatusMessage, which raises
 * StatusMessageChanged for listeners. The ModificationInProgress, ModificationErrorFlag and
 * ModificationCompleteFlag properties are cleared at the start of a flow and set again as it
 * finishes or fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.PrinterCommunication;

namespace ZenbeLio.MatterControl.Plugins.MarlinFirmwareUpdatePlugin
{
	public class FirmwareUpdateController
	{
		/// <summary>
		/// The member name is interpolated as-is into the avrdude -Uflash argument, so r reads the
		/// board's flash into a file and w writes a file to the board.
		/// </summary>
		private enum TransferType
		{
			r, w
		}

		/// <summary>
		/// Per-user folder that holds both the backup hex files and downloaded firmware;
		/// IsInsideFirmwareDirectory checks candidate paths against it.
		/// </summary>
		internal static string FirmwareDirectory = Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "firmware");

		private PrinterConfig printer;
		private PrinterConnection printerConnection;
		private FirmwareUpdateInfo firmwareUpdateInfo;
		private string statusMessage;
		/// <summary>
		/// True while a download task runs; during that time another update call without a file
		/// path does not start a second download.
		/// </summary>
		private bool downloadingFirmware;

		public bool ModificationErrorFlag { get; private set; }
		public bool ModificationCompleteFlag { get; private set; }
		public bool ModificationInProgress { get; private set; }
		/// <summary>
		/// Raised with a null sender and null args each time StatusMessage is assigned through its
		/// setter.
		/// </summary>
		public RootedObjectEventHandler StatusMessageChanged = new RootedObjectEventHandler();
		/// <summary>
		/// Starts as the generic failure text; resetBoard replaces it with a device message and
		/// SetAvrDudeError restores it.
		/// </summary>
		public string ModificationErrorMessage { get; private set; } = "Oops! Could not complete update.".Localize();

		public FirmwareUpdateController(PrinterConfig printer, FirmwareUpdateInfo firmwareUpdateInfo)
		{
			this.printer = printer;
			this.printerConnection = printer.Connection;
			this.firmwareUpdateInfo = firmwareUpdateInfo;
		}

		public string StatusMessage
		{
			get
			{
				return statusMessage;
			}

			set
			{
				// The field is stored before the event fires, so handlers that read StatusMessage
				// see the new text.
				statusMessage = value;
				this.OnStatusMessageChanged();
			}
		}

		/// <summary>
		/// One backup per printer, keyed by settings ID; for example, ID abc gives
		/// firmware/backup_abc.hex.
		/// </summary>
		private string backupFirmwareLocation
		{
			get
			{
				return Path.Combine(FirmwareDirectory, "backup_" + printer.Settings.ID + ".hex");
			}
		}

		/// <summary>
		/// Controls whether the Revert button is shown in the controls panel.
		/// </summary>
		public bool BackupFileExists
		{
			get
			{
				return File.Exists(backupFirmwareLocation);
			}
		}

		private void OnStatusMessageChanged()
		{
			StatusMessageChanged.CallEvents(null, null);
		}

		/// <summary>
		/// Writes the saved backup hex back to the board. If resetBoard fails, the method returns
		/// without running avrdude and keeps the error state that resetBoard set.
		/// </summary>
		public async Task RestoreAsync()
		{
			ModificationInProgress = true;
			ModificationErrorFlag = false;
			ModificationCompleteFlag = false;
			// The field is written directly, so clearing the old text raises no
			// StatusMessageChanged; the next AddOutputMessage raises it.
			this.statusMessage = "";

			if (printerConnection.IsConnected)
			{
				AddOutputMessage("Disconnecting from printer...".Localize());
				// Frees the serial port so avrdude can open it itself through its -P argument.
				printerConnection.Disable();
			}

			if (resetBoard())
			{
				AddOutputMessage("Reverting firmware to previous version...".Localize());
				// avrdude blocks until it exits, so it runs on a worker task and the calling
				// thread is not held.
				if (!await Task.Run(() => RunAvrDude(printerConnection, GetFlashCommand(printerConnection, backupFirmwareLocation, TransferType.w))))
				{
					SetAvrDudeError();
					return;
				}

				AddOutputMessage("Firmware restored successfully. Please reconnect.".Localize());
				ModificationInProgress = false;
				ModificationCompleteFlag = true;
			}
		}

		/// <summary>
		/// With a null or empty firmwarePath, the hex file named by the webservice's
		/// CurrentFirmwareKey is downloaded and then flashed; otherwise the given file is flashed.
		/// When doBackup is true, the current flash is read into the backup file before anything is
		/// written.
		/// </summary>
		public async Task UpdateFirmwareAsync(string firmwarePath = null, bool doBackup = true)
		{
			ModificationInProgress = true;
			ModificationErrorFlag = false;
			ModificationCompleteFlag = false;
			statusMessage = "";

			AddOutputMessage("Starting firmware update...".Localize());

			if (printerConnection.IsConnected)
			{
				AddOutputMessage("Disconnecting from printer...".Localize());
				printerConnection.Disable();
			}

			// The board is reset before each avrdude run, so an update with a backup resets it
			// twice.
			if (doBackup
				&& resetBoard())
			{
				AddOutputMessage("Creating firmware backup...".Localize());
				if (!await Task.Run(() =>
				{
					// The folder may not exist yet on first use, and avrdude writes the backup
					// file into it.
					Directory.CreateDirectory(FirmwareDirectory);
					return RunAvrDude(printerConnection, GetFlashCommand(printerConnection, backupFirmwareLocation, TransferType.r));
				}))
				{
					SetAvrDudeError();
					return;
				}
			}

			if (string.IsNullOrEmpty(firmwarePath)
				&& !downloadingFirmware)
			{
				// download the new firmware
				string currentFirmwareKey = firmwareUpdateInfo.Get("CurrentFirmwareKey");
				// For example, key 1.2.3 gives firmware/1.2.3.hex; the key comes from the
				// webservice response, so the combined path is checked next.
				firmwarePath = Path.Combine(FirmwareDirectory, currentFirmwareKey + ".hex");

				// Rejects keys that resolve outside the firmware folder, such as ones with ..
				// segments, before any file is fetched.
				if (!IsInsideFirmwareDirectory(firmwarePath))
				{
					AddOutputMessage("Firmware download failed".Localize());
					ModificationErrorFlag = true;
					ModificationInProgress = false;
					return;
				}

				downloadingFirmware = true;

				// get the firmware
				AddOutputMessage("Downloading firmware update...".Localize());
				bool downloaded = await Task.Run(() =>
				{
					// download the firmware
					try
					{
						Directory.CreateDirectory(FirmwareDirectory);
						// DownloadFile blocks and writes the response straight to firmwarePath;
						// any exception is caught below and shown as a status message.
						System.Net.WebClient client = new System.Net.WebClient();
						client.DownloadFile(firmwareUpdateInfo.Get("CurrentFirmwareUrl"), firmwarePath);
						return true;
					}
					catch (Exception ex)
					{
						AddOutputMessage("Firmware download failed".Localize() + ": " + ex.Message);
						return false;
					}
				});

				// Cleared whether or not the download succeeded, so a later call can download
				// again.
				downloadingFirmware = false;
				if (!downloaded)
				{
					SetAvrDudeError();
					return;
				}
			}

			if (resetBoard())
			{
				AddOutputMessage("Updating firmware...".Localize());

				if (!await Task.Run(() => RunAvrDude(printerConnection, GetFlashCommand(printerConnection, firmwarePath, TransferType.w))))
				{
					SetAvrDudeError();
					return;
				}

				AddOutputMessage("Firmware updated successfully. Please reconnect.".Localize());
				ModificationInProgress = false;
				ModificationCompleteFlag = true;
			}
		}

		/// <summary>
		/// GetFullPath resolves .. segments before the prefix test. The trailing separator keeps a
		/// sibling such as firmware2 from matching. Case is ignored only on Windows.
		/// </summary>
		private static bool IsInsideFirmwareDirectory(string path)
		{
			string baseDirectory = Path.GetFullPath(FirmwareDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			StringComparison comparison = AggContext.OperatingSystem == OSType.Windows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return Path.GetFullPath(path).StartsWith(baseDirectory, comparison);
		}

		/// <summary>
		/// Resets the board through the connection's DTR line before avrdude runs. On any exception
		/// it records the error state and returns false, and callers then skip the avrdude step.
		/// </summary>
		private bool resetBoard()
		{
			AddOutputMessage("Initializing hardware...".Localize());

			try
			{
				printerConnection.ArduinoDtrReset();
				return true;
			}
			catch
			{
				ModificationErrorFlag = true;
				ModificationErrorMessage = "Oops! Unable to initialize device.".Localize();
				AddOutputMessage("Oops! Unable to initialize device.".Localize());
				ModificationInProgress = false;

				return false;
			}
		}

		/// <summary>
		/// Shared failure exit for avrdude and download errors. It restores the generic message,
		/// which resetBoard may have replaced, and ends the in-progress state so the panel shows
		/// its buttons again.
		/// </summary>
		private void SetAvrDudeError()
		{
			ModificationErrorFlag = true;
			ModificationErrorMessage = "Oops! Could not complete update.".Localize();
			AddOutputMessage(ModificationErrorMessage);
			ModificationInProgress = false;
		}

		/// <summary>
		/// Each progress line goes through StatusMessage, so each one raises StatusMessageChanged.
		/// </summary>
		public void AddOutputMessage(string message)
		{
			this.StatusMessage = message;
		}

		/// <summary>
		/// For example, COM12 becomes \\.\COM12 on Windows, while other systems pass the device
		/// path unchanged.
		/// </summary>
		private static string GetAvrFriendlyComPort(string comPort)
		{
			if (AggContext.OperatingSystem == OSType.Windows)
			{
				// on windows avr dude needs you to use a special
				// file name for serial ports using an id greater than
				// COM9. But for all ids use the same type of string.
				return string.Format(@"\\.\{0}", comPort);
			}

			return comPort;
		}

		private static string GetFlashCommand(PrinterConnection printerConnection, string filePath, TransferType transferType)
		{
			string config_file_path = GetAvrConfigPath();
			string friendlyComPort = GetAvrFriendlyComPort(printerConnection.ComPort);

			// avrdude options: -C config file, -v verbose, -patmega2560 target chip, -cwiring
			// programmer type, -P port, -b115200 baud, -D no chip erase, and -Uflash:op:file:i to
			// read or write flash as Intel hex.
			return $"-C \"{Path.GetFullPath(config_file_path)}\" -v -patmega2560 -cwiring" +
				$" -P{friendlyComPort} -b115200" +
				" -D" +
				$" -Uflash:{transferType}:\"{Path.GetFullPath(filePath)}\":i";
		}

		/// <summary>
		/// On Windows, the config is looked for in ../avrdude_files and then ./avrdude_files
		/// relative to the working directory; the second path is returned even if it is absent.
		/// </summary>
		private static string GetAvrConfigPath()
		{
			if (AggContext.OperatingSystem == OSType.Windows)
			{
				string config_file_path = Path.Combine("..", "avrdude_files", "avrdude.conf");
				if (!File.Exists(config_file_path))
				{
					config_file_path = Path.Combine(".", "avrdude_files", "avrdude.conf");
				}

				return config_file_path;
			}

			// Non-Windows systems use the config file next to the application under the mac name.
			return Path.Combine(ApplicationDataStorage.Instance.ApplicationPath, "avrdude-mac.conf");
		}

		/// <summary>
		/// Runs avrdude to completion and returns true only when it starts and exits with code 0.
		/// Its stdout and stderr lines are copied to the printer's terminal log.
		/// </summary>
		private static bool RunAvrDude(PrinterConnection printerConnection, string processArguments)
		{
			string avrdude_exe_path;

			// The executable is found with the same two-folder search as the config file.
			if (AggContext.OperatingSystem == OSType.Windows)
			{
				avrdude_exe_path = Path.Combine("..", "avrdude_files", "avrdude.exe");
				if (!File.Exists(avrdude_exe_path))
				{
					avrdude_exe_path = Path.Combine(".", "avrdude_files", "avrdude.exe");
				}
			}
			else
			{
				avrdude_exe_path = Path.Combine(ApplicationDataStorage.Instance.ApplicationPath, "avrdude");
			}

			printerConnection.TerminalLog.WriteLine("Arguments: " + processArguments);

			Process avrdude = new Process()
			{
				StartInfo = {
					Arguments = processArguments,
					CreateNoWindow = true,
					RedirectStandardError = true,
					RedirectStandardOutput = true,
					FileName = avrdude_exe_path,
					UseShellExecute = false
				}
			};

			// These events are raised off the UI thread, so each line is posted to the UI thread
			// before it is written to the log. A null Data marks the end of the stream and is
			// skipped.
			avrdude.ErrorDataReceived += (sender, args) =>
			{
				if (args.Data != null)
				{
					UiThread.RunOnIdle(() =>
					{
						printerConnection.TerminalLog.WriteLine(args.Data);
					});
				}
			};

			avrdude.OutputDataReceived += (sender, args) =>
			{
				if (args.Data != null)
				{
					UiThread.RunOnIdle(() =>
					{
						printerConnection.TerminalLog.WriteLine(args.Data);
					});
				}
			};

			printerConnection.TerminalLog.WriteLine("Starting AVRDude:");
			try
			{
				// A missing executable throws here; the message is logged and the call reports
				// failure.
				avrdude.Start();
			}
			catch (Exception ex)
			{
				printerConnection.TerminalLog.WriteLine(ex.Message);
				return false;
			}

			// Asynchronous reading starts after Start and before WaitForExit, so a full output
			// pipe cannot stall the child process.
			avrdude.BeginOutputReadLine();
			avrdude.BeginErrorReadLine();

			avrdude.WaitForExit();
			printerConnection.TerminalLog.WriteLine("Stopping AVRDude:");

			return avrdude.ExitCode == 0;
		}
	}
}
