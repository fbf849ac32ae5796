/*
 * Exercises the firmware update plug-in through its widgets, using the shared host fixture. Each
 * test builds its own printer, clicks Update, Change or Revert, and then checks the board's flash
 * file, the backup hex, the status text and the terminal log. xUnit runs the constructor once per
 * test, and it rewrites the board with a four-byte old image, so every test starts from the same
 * board. Picking a file writes the hex under the temp root and replaces the file dialog with one
 * that returns it. The failure cases are a bad hex record, a blank port, a download that
 * disappears and a missing avrdude.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZenbeLio.Agg.Platform;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;
using static FirmwarePlugin.Tests.FirmwareHost;

namespace FirmwarePlugin.Tests
{
	public class FirmwareUpdateTests : IClassFixture<FirmwareHost>
	{
		private const string Disconnected = "Connect your printer to check for firmware updates.";
		/// <summary>
		/// Four bytes, so host.Board(4) can be compared with it directly after a revert or a failed
		/// flash.
		/// </summary>
		private static readonly byte[] OldFirmware = { 0xAA, 0xBB, 0xCC, 0xDD };
		private readonly FirmwareHost host;

		public FirmwareUpdateTests(FirmwareHost host)
		{
			this.host = host;
			File.WriteAllBytes(host.BoardFlash, OldFirmware);
		}

		/// <summary>
		/// ChooseFiles is set through the type, so every later file dialog returns this path until
		/// another PickFile call replaces it.
		/// </summary>
		private string PickFile(string name, string hexText)
		{
			string path = Path.Combine(host.Root, name);
			File.WriteAllText(path, hexText);
			AggContext.FileDialogs.ChooseFiles = dialog => new[] { path };
			return path;
		}

		[Fact]
		public void F1_PrinterControlsGetTheFirmwareUpdatesSection()
		{
			var (printer, controls) = host.AddPrinter("f1", false);

			// Exactly one SectionWidget must be among the controls' direct children.
			var section = Assert.Single(controls.Children.OfType<SectionWidget>());
			Assert.Equal("Firmware Updates", section.Text);
			Assert.Equal("Firmware Updater", section.ContentPanel.Name);
			Assert.NotNull(Button(section, "Change"));
		}

		[Fact]
		public void F2_CheckShowsUpdateAvailableWhenTheServiceNamesAnotherVersion()
		{
			var (older, olderControls) = host.AddPrinter("f2-old", false, "1.0.0");
			var (current, currentControls) = host.AddPrinter("f2-current", false, "1.2.0");

			// Both printers are added before either wait, so their checks run side by side. The
			// older version shows Update Available and a visible Update button, while the matching
			// version shows only its version.
			PumpUntil(() => Status(olderControls) == "1.0.0 (Update Available)", () => "update available");
			Assert.True(Button(olderControls, "Update").Visible);
			PumpUntil(() => Status(currentControls) == "Firmware Version: 1.2.0", () => "firmware version");
			Assert.False(Button(currentControls, "Update").Visible);
		}

		[Fact]
		public void F3_UpdateBacksUpDownloadsAndFlashesAgainAndAgain()
		{
			var (printer, controls) = host.AddPrinter("f3", true, "1.0.0");
			PumpUntil(() => Status(controls) == "1.0.0 (Update Available)", () => "the check");

			// The update ends with the printer disconnected, so the final status is the prompt to
			// connect.
			Click(controls, "Update", Disconnected);

			Assert.Equal(new byte[] { 1, 2, 3, 4 }, host.Board(4));
			Assert.Equal(CommunicationStates.Disconnected, printer.Connection.CommunicationState);
			string backup = Path.Combine(host.Root, "user", "firmware", "backup_f3.hex");
			// The backup was read from the board before flashing, so its first data record carries
			// the old bytes AA BB CC DD.
			Assert.StartsWith(":04000000AABBCCDD", File.ReadAllText(backup));
			Assert.True(Button(controls, "Revert").Visible);

			// a second update, with backups turned off, downloads again instead of flashing no file
			File.WriteAllBytes(host.BoardFlash, new byte[] { 0x11, 0x22 });
			printer.Settings.SetValue(SettingsKey.backup_firmware_before_update, "0");
			// Reporting the old version again makes the check offer Update once more.
			Connect(printer, "1.0.0");
			PumpUntil(() => Status(controls) == "1.0.0 (Update Available)", () => "the check");
			Click(controls, "Update", Disconnected);
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, host.Board(4));
			Assert.StartsWith(":04000000AABBCCDD", File.ReadAllText(backup));
			// No flashing error may appear anywhere in this printer's log, including the first
			// run.
			Assert.DoesNotContain(printer.Connection.TerminalLog.Lines, line => line.StartsWith("Error flashing firmware"));
		}

		[Fact]
		public void F4_PickedHexFileIsFlashed()
		{
			var (printer, controls) = host.AddPrinter("f4", false);
			PickFile("picked.hex", ":0400000005060708E2\n:00000001FF\n");

			Click(controls, "Change", Disconnected);

			Assert.Equal(new byte[] { 5, 6, 7, 8 }, host.Board(4));
			// A picked file flashed with backups off leaves nothing to revert to, so Revert stays
			// hidden.
			Assert.False(Button(controls, "Revert").Visible);
		}

		[Fact]
		public void F5_RevertRestoresTheBackup()
		{
			var (printer, controls) = host.AddPrinter("f5", true);
			PickFile("picked.hex", ":0400000005060708E2\n:00000001FF\n");
			Click(controls, "Change", Disconnected);
			Assert.Equal(new byte[] { 5, 6, 7, 8 }, host.Board(4));
			Assert.True(Button(controls, "Revert").Visible);

			Click(controls, "Revert", Disconnected);

			// Revert flashes the backup taken before the picked file, which brings back the
			// original four bytes.
			Assert.Equal(OldFirmware, host.Board(4));
		}

		[Fact]
		public void F6_AvrdudeOutputReachesTheTerminalAndItsFailureIsReported()
		{
			var (printer, controls) = host.AddPrinter("f6", false);
			// The same record as picked.hex but with a checksum one higher, so avrdude rejects it.
			string path = PickFile("broken.hex", ":0400000005060708E3\n:00000001FF\n");

			Click(controls, "Change", "Update In Progress: Oops! Could not complete update.");

			Assert.Equal(OldFirmware, host.Board(4));
			// avrdude's own error text is polled for because it reaches the log after the status
			// has already settled.
			PumpUntil(() => printer.Connection.TerminalLog.Lines.Any(line => line.Contains("invalid Intel hex record")), () => "avrdude's error in the terminal");
			var log = printer.Connection.TerminalLog.Lines;
			// The logged arguments must name the printer's port and write the picked path to flash
			// in Intel hex mode, the trailing i.
			Assert.Contains(log, line => line.StartsWith("Arguments: ") && line.Contains("-P/dev/ttyUSB0") && line.Contains($"-Uflash:w:\"{path}\":i"));
			Assert.Contains("Stopping AVRDude:", log);
			Assert.True(Button(controls, "Change").Visible);

			// a printer that names no port can't reset its board
			var (portless, portlessControls) = host.AddPrinter("f6-portless", false);
			// The port is blanked after AddPrinter, which always sets one.
			portless.Settings.SetValue(SettingsKey.com_port, "");
			PickFile("picked.hex", ":0400000005060708E2\n:00000001FF\n");
			Click(portlessControls, "Change", "Update In Progress: Oops! Unable to initialize device.");
			Assert.Equal(OldFirmware, host.Board(4));
		}

		[Fact]
		public void F7_FailedDownloadStopsTheUpdate()
		{
			// A newer firmware registered just for this test makes the check offer an update;
			// removing it after the check makes the download started by Update fail.
			var firmware = host.Server.Data.AddFirmware("Acme", "Mk1", "1.3.0", NewFirmwareHex);
			var (printer, controls) = host.AddPrinter("f7", false, "1.0.0");
			PumpUntil(() => Status(controls) == "1.0.0 (Update Available)", () => "the check");
			host.Server.Data.Firmware.Remove(firmware);

			Click(controls, "Update", "Update In Progress: Oops! Could not complete update.");

			// No flash command reached avrdude, so the failed download stopped the update before
			// flashing.
			Assert.DoesNotContain(printer.Connection.TerminalLog.Lines, line => line.Contains("-Uflash:w:"));
			Assert.True(Button(controls, "Change").Visible);
		}

		[Fact]
		public void F8_MissingAvrdudeIsReportedAndTheButtonsComeBack()
		{
			var (printer, controls) = host.AddPrinter("f8", false);
			// A backup file is placed by hand so that Revert is offered without any earlier
			// update.
			Directory.CreateDirectory(Path.Combine(host.Root, "user", "firmware"));
			File.WriteAllText(Path.Combine(host.Root, "user", "firmware", "backup_f8.hex"), FirmwareHost.NewFirmwareHex);
			PickFile("picked.hex", ":0400000005060708E2\n:00000001FF\n");
			string avrdude = Path.Combine(host.Root, "app", "avrdude");
			// With the executable renamed away every start fails; the finally block puts it back
			// for the other tests.
			File.Move(avrdude, avrdude + ".off");
			try
			{
				int runs = 0;
				// Revert is clicked first, then Change. After each click the log must show one
				// more start line, and the error status must come back with both buttons visible.
				foreach (string button in new[] { "Revert", "Change" })
				{
					PumpUntil(() => Button(controls, button).Visible, () => button);
					Button(controls, button).InvokeClick();
					runs++;
					// Counting start lines against runs tells the second attempt apart from the
					// first, whose lines are still in the log.
					PumpUntil(() => printer.Connection.TerminalLog.Lines.Count(line => line == "Starting AVRDude:") == runs, () => "avrdude's start");
					PumpUntil(() => Status(controls) == "Update In Progress: Oops! Could not complete update."
						&& Button(controls, "Revert").Visible && Button(controls, "Change").Visible, () => "the error and the buttons, not " + Status(controls));
				}
			}
			finally
			{
				File.Move(avrdude + ".off", avrdude);
			}

			// Neither failed run touched the board.
			Assert.Equal(OldFirmware, host.Board(4));
		}
	}
}
