/*
 * Builds one shared environment for the firmware tests and gives them helpers to create printers
 * and drive the plug-in's widgets. The constructor copies the avrdude script and its config into a
 * temp app folder and points the data storage there. It then starts the local web-services server
 * and exports its address through MCWS_BASE_URL, registers firmware and initializes the plug-in.
 * Widget lookups walk the GUI tree depth first. Waits pump the UI thread's queued actions, because
 * the status text only changes when those run. Dispose stops the server and deletes the whole temp
 * tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WebServices;
using Xunit;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.Plugins.MarlinFirmwareUpdatePlugin;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace FirmwarePlugin.Tests
{
	/// <summary>
	/// The host's part, once for all tests: a temp install folder holding the avrdude stand-in (its
	/// board's flash is board-flash.bin there), a temp user data folder, the web-services stand-in on a
	/// free loopback port knowing firmware 1.2.0 for Acme Mk1, and the plug-in initialized.
	/// </summary>
	public class FirmwareHost : IDisposable
	{
		/// <summary>
		/// The update tests expect the board's first four bytes to read 1, 2, 3, 4 after this is
		/// flashed.
		/// </summary>
		public const string NewFirmwareHex = ":0400000001020304F2\n:00000001FF\n";

		public FirmwareHost()
		{
			Root = Directory.CreateTempSubdirectory("firmware-plugin-tests-").FullName;
			string appPath = Directory.CreateDirectory(Path.Combine(Root, "app")).FullName;
			foreach (string file in new[] { "avrdude", "avrdude-mac.conf" })
			{
				File.Copy(Path.Combine(System.AppContext.BaseDirectory, "avrdude", file), Path.Combine(appPath, file));
			}

			// The copied script must be executable for the plug-in to launch it, so the owner gets
			// read, write and execute.
			File.SetUnixFileMode(Path.Combine(appPath, "avrdude"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			BoardFlash = Path.Combine(appPath, "board-flash.bin");
			ApplicationDataStorage.Instance.ApplicationPath = appPath;
			ApplicationDataStorage.ApplicationUserDataPath = Path.Combine(Root, "user");

			Server = WebServicesStandIn.Start(0);
			Environment.SetEnvironmentVariable("MCWS_BASE_URL", Server.BaseUrl);
			Server.Data.AddFirmware("Acme", "Mk1", "1.2.0", NewFirmwareHex);

			new MarlinFirmwareUpdatePlugin().Initialize();
		}

		public string Root { get; }

		public string BoardFlash { get; }

		public WebServicesStandIn Server { get; }

		/// <summary>
		/// Builds a printer of the make and model the server has firmware for, on a fixed serial
		/// port. Passing a firmware version also connects it and reports that version, which the
		/// tests do before waiting for the check's status.
		/// </summary>
		public (PrinterConfig printer, ManualPrinterControls controls) AddPrinter(string id, bool backupBeforeUpdate, string firmwareVersion = null)
		{
			var settings = new PrinterSettings { ID = id };
			settings.SetValue(SettingsKey.make, "Acme");
			settings.SetValue(SettingsKey.model, "Mk1");
			settings.SetValue(SettingsKey.com_port, "/dev/ttyUSB0");
			settings.SetValue(SettingsKey.backup_firmware_before_update, backupBeforeUpdate ? "1" : "0");
			var printer = new PrinterConfig(settings);
			var controls = new ManualPrinterControls(printer, ApplicationController.Instance.Theme);
			if (firmwareVersion != null)
			{
				Connect(printer, firmwareVersion);
			}

			return (printer, controls);
		}

		/// <summary>
		/// Sets the state to Connected first and then reports the version as if the printer had
		/// sent it; tests call this again to reconnect a printer for a second update.
		/// </summary>
		public static void Connect(PrinterConfig printer, string firmwareVersion)
		{
			printer.Connection.CommunicationState = CommunicationStates.Connected;
			printer.Connection.OnFirmwareVersionRead(firmwareVersion);
		}

		/// <summary>
		/// Depth-first: the widget itself is tested first, then each child subtree in order. Select
		/// with FirstOrDefault is lazy, so the search stops at the first hit; null means nothing
		/// below matched.
		/// </summary>
		public static T Find<T>(GuiWidget widget, Func<T, bool> match) where T : GuiWidget
		{
			if (widget is T found && match(found))
			{
				return found;
			}

			return widget.Children.Select(child => Find(child, match)).FirstOrDefault(w => w != null);
		}

		public static GuiWidget Button(GuiWidget root, string text) => Find<TextButton>(root, b => b.Text == text);

		/// <summary>
		/// The status widget must exist under root; if none is found, Find's null makes the Text
		/// read throw.
		/// </summary>
		public static string Status(GuiWidget root) => Find<TextWidget>(root, w => w.Name == "firmwareStatusWidget").Text;

		/// <summary>
		/// Pumps the queued UI actions at least once before testing done, then sleeps 10 ms between
		/// passes. The message is built, and what evaluated, on every pass, and the assertion fails
		/// once 20 seconds have gone by.
		/// </summary>
		public static void PumpUntil(Func<bool> done, Func<string> what)
		{
			var waiting = Stopwatch.StartNew();
			do
			{
				Assert.True(waiting.ElapsedMilliseconds < 20000, "timed out waiting for " + what());
				UiThread.InvokePendingActions();
				Thread.Sleep(10);
			}
			while (!done());
		}

		/// <summary>Clicks the button, then pumps until the update starts and until it ends with finalStatus.</summary>
		public static void Click(GuiWidget controls, string buttonText, string finalStatus)
		{
			Button(controls, buttonText).InvokeClick();
			// Waiting for the in-progress text first stops a final status that matches the status
			// before the click, such as the disconnected prompt, from ending the wait at once.
			PumpUntil(() => Status(controls).StartsWith("Update In Progress"), () => "the update to start");
			PumpUntil(() => Status(controls) == finalStatus, () => $"\"{finalStatus}\", not \"{Status(controls)}\"");
		}

		/// <summary>
		/// Reads the flash file again on each call, so it sees what the last avrdude run wrote; a
		/// count past the file's length just returns fewer bytes.
		/// </summary>
		public byte[] Board(int count) => File.ReadAllBytes(BoardFlash).Take(count).ToArray();

		public void Dispose()
		{
			Server.Dispose();
			Directory.Delete(Root, true);
		}
	}
}
