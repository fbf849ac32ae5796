/*
 * Drives a Machine over a serial port to a separate S3GBoard process and checks connection states,
 * direct and SD-card builds, single driver commands and EEPROM round trips. Each test opens a
 * Connected. It subscribes to state and progress events before connecting and returns only after
 * READY, so later WaitFor calls consume the states in the order they were raised. Tests act
 * through Machine or the MightyBoard driver, wait on states, then assert positions, settings or
 * lines the board printed. Disposal ends the Machine first, then the board process unless Unplug
 * already stopped it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using S3GLib.Command;
using S3GLib.Drivers;
using S3GLib.Enum;
using S3GLib.Except;
using S3GLib.GCode;
using S3GLib.Machine;
using S3GLib.Point;
using Xunit;

namespace S3GLib.Tests
{
	/// <summary>Jobs S5-S9 against the board stand-in (socat pty pair + stubs/S3GBoard).</summary>
	public class BoardJobTests
	{
		/// <summary>A Machine connected to a fresh board stand-in, with its state changes in order.</summary>
		sealed class Connected : IDisposable
		{
			/// <summary>
			/// Field initializers run before the constructor body, so the board process and its
			/// Port exist by the time connect is called.
			/// </summary>
			public readonly BoardStandIn Board = new BoardStandIn();
			public readonly S3GLib.Machine.Machine Machine = new S3GLib.Machine.Machine(new MJSerialObj());
			/// <summary>
			/// WaitFor takes states out of this collection, so a state matched or skipped once
			/// cannot be matched again; the blocking take lets it wait with a timeout.
			/// </summary>
			public readonly BlockingCollection<MachineState.State> States = new BlockingCollection<MachineState.State>();
			public readonly ConcurrentQueue<MachineProgressEvent> Progress = new ConcurrentQueue<MachineProgressEvent>();

			public Connected()
			{
				// Subscribing before connect keeps the first CONNECTING and READY from being
				// missed.
				Machine.MachineStateChanged += (s, e) => States.Add(e.getState().getState());
				Machine.MachineProgressChanged += (s, e) => Progress.Enqueue(e);
				Machine.connect(Board.Port, 115200);
				// WaitFor fails after 30 s if READY never arrives, so every test starts from a
				// connected, ready machine.
				WaitFor(MachineState.State.READY);
			}

			public MightyBoard Driver => (MightyBoard)Machine.getDriver();

			/// <summary>Waits for the state, skipping others; fails after the timeout.</summary>
			public void WaitFor(MachineState.State wanted, int seconds = 30)
			{
				var deadline = DateTime.UtcNow.AddSeconds(seconds);
				// The remaining time is recomputed on each pass and clamped at zero, because
				// TryTake rejects negative timeouts other than minus one millisecond. Other states
				// are discarded: a queue of CONNECTING then READY, waited on for READY, drops
				// CONNECTING and returns on READY.
				while (States.TryTake(out MachineState.State state, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero))
				{
					if (state == wanted) return;
				}
				// Reached when TryTake returns false because the deadline passed with no further
				// state.
				Assert.Fail("no " + wanted + " state within " + seconds + " s");
			}

			/// <summary>
			/// Set by Unplug so Dispose does not dispose the board again, which would try to delete
			/// its already removed directory and throw.
			/// </summary>
			bool unplugged;

			/// <summary>Stops the stand-in and socat: the port goes away.</summary>
			public void Unplug()
			{
				unplugged = true;
				Board.Dispose();
			}

			public void Dispose()
			{
				Machine.dispose();
				if (!unplugged) Board.Dispose();
			}
		}

		/// <summary>A caller's command that asks to stop here.</summary>
		sealed class StopHere : DriverCommand
		{
			/// <summary>
			/// S8 runs this through Machine.runCommand and then checks that a command queued after
			/// it is still carried out.
			/// </summary>
			public void run(Driver driver) { throw new StopException("stop here"); }
		}

		static GCodeSource Square(int repeats)
		{
			// The job is 5 set-up lines, 4 moves per repeat and one final move to X5 Y7 at Z1.
			// Square(8) is 38 lines and Square(50) is 206, the counts S6 checks against.
			var lines = new List<string> { "G21", "G90", "G92 X0 Y0 Z0 E0", "M104 S200 T0", "G1 Z1 F600" };
			for (int i = 0; i < repeats; i++)
			{
				lines.AddRange(new[] { "G1 X10 Y0 F3000", "G1 X10 Y10", "G1 X0 Y10", "G1 X0 Y0" });
			}
			lines.Add("G1 X5 Y7 F3000");
			return new GCodeSource(lines);
		}

		static void AssertAt(MightyBoard driver, double x, double y, double z)
		{
			Point5d p = driver.getCurrentPosition(true);
			// Precision 1 compares each coordinate rounded to one decimal place.
			Assert.Equal(x, p.x(), 1);
			Assert.Equal(y, p.y(), 1);
			Assert.Equal(z, p.z(), 1);
		}

		[Fact]
		public void S5_ConnectResetDisconnectWithStateEvents()
		{
			using var c = new Connected();
			Assert.True(c.Machine.isConnected());
			Assert.Equal("S3GBoard", c.Machine.getMachineName());
			Assert.Equal(new Version(7, 5), c.Driver.getVersionInternal());

			c.Machine.reset();
			c.Machine.disconnect();
			// Skips whatever states reset and disconnect raise until NOT_ATTACHED arrives.
			c.WaitFor(MachineState.State.NOT_ATTACHED);
			Assert.False(c.Machine.isConnected());

			// Reconnecting to the same port must raise CONNECTING before READY, as the two waits
			// in a row require.
			c.Machine.connect(c.Board.Port, 115200);
			c.WaitFor(MachineState.State.CONNECTING);
			c.WaitFor(MachineState.State.READY);

			c.Unplug();
			// With the port removed, reading the position yields null rather than throwing, and
			// the machine must reach NOT_ATTACHED within 5 s.
			Assert.Null(c.Driver.getCurrentPosition(true));
			c.WaitFor(MachineState.State.NOT_ATTACHED, 5);
			Assert.False(c.Machine.isConnected());
		}

		[Fact]
		public void Connect_ToAMissingPortEndsNotAttached()
		{
			// No Connected here: the port path does not exist, so no board process is needed.
			var machine = new S3GLib.Machine.Machine(new MJSerialObj());
			var states = new BlockingCollection<MachineState.State>();
			machine.MachineStateChanged += (s, e) => states.Add(e.getState().getState());
			machine.connect("/nonexistent/tty", 115200);
			var seen = new List<MachineState.State>();
			while (seen.LastOrDefault() != MachineState.State.CONNECTING && states.TryTake(out var state, 5000)) seen.Add(state);
			// The loop above gathers states until CONNECTING or a 5 s gap, and the state that
			// follows must be NOT_ATTACHED.
			Assert.True(states.TryTake(out var after, 5000));
			Assert.Equal(MachineState.State.NOT_ATTACHED, after);
			Assert.False(machine.isConnected());
			machine.dispose();
		}

		[Fact]
		public void S6_BuildDirectWithProgressPauseUnpauseAndStop()
		{
			using var c = new Connected();
			c.Machine.buildDirect(Square(8));
			c.WaitFor(MachineState.State.BUILDING);
			c.Machine.pause();
			c.WaitFor(MachineState.State.PAUSED);
			Assert.True(c.Machine.isPaused());
			// While paused, the processed-line count must not advance over 300 ms.
			int lines = c.Machine.getLinesProcessed();
			Thread.Sleep(300);
			Assert.Equal(lines, c.Machine.getLinesProcessed());
			c.Machine.unpause();
			c.WaitFor(MachineState.State.BUILDING);
			// The whole 38-line build gets 60 s to reach READY.
			c.WaitFor(MachineState.State.READY, 60);
			MachineProgressEvent last = c.Progress.Last();
			Assert.Equal(38, last.getTotalLines());
			Assert.Equal(38, last.getLines());
			Assert.InRange(last.getElapsed(), 0.5, 60);      // seconds
			AssertAt(c.Driver, 5, 7, 1);
			Assert.Equal(200, c.Driver.getTemperatureSetting(0));

			// This job is 206 lines and is stopped after 300 ms of building, so fewer than 206
			// processed lines shows the stop cut it short.
			c.Machine.buildDirect(Square(50));
			c.WaitFor(MachineState.State.BUILDING);
			Thread.Sleep(300);
			c.Machine.stopAll();
			c.WaitFor(MachineState.State.READY);
			Assert.True(c.Machine.getLinesProcessed() < 206);
		}

		[Fact]
		public void S7_UploadListAndBuildFromTheSdCard()
		{
			using var c = new Connected();
			c.Machine.upload(Square(1), "SQUARE.S3G");
			c.WaitFor(MachineState.State.BUILDING);
			c.WaitFor(MachineState.State.READY);
			AssertAt(c.Driver, 0, 0, 0);                     // captured, not run
			// Each Connected starts a fresh board, so the uploaded file is the only one listed.
			Assert.Equal(new List<string> { "SQUARE.S3G" }, c.Driver.getFileList());

			c.Machine.buildRemote("SQUARE.S3G");
			c.WaitFor(MachineState.State.BUILDING);
			c.WaitFor(MachineState.State.READY);
			AssertAt(c.Driver, 5, 7, 1);

			// A missing file is reported as a response code, not an exception.
			Assert.Equal(SDResponseCode.FAIL_NO_FILE, c.Driver.playback("NONE.S3G"));
		}

		[Fact]
		public void S8_DriveTheBoardThroughTheDriver()
		{
			using var c = new Connected();
			MightyBoard driver = c.Driver;
			driver.homeAxes(new List<AxisId> { AxisId.X, AxisId.Y, AxisId.Z }, false, 0);
			AssertAt(driver, 0, 0, 0);
			driver.queuePoint(new Point5d(12, 8, 2, 0, 0), 1200);
			AssertAt(driver, 12, 8, 2);
			c.Machine.runCommand(new StopHere());          // ends its run; the next command still runs
			c.Machine.runCommand(new S3GLib.Command.QueuePoint(new Point5d(3, 4, 2, 0, 0), 1200));
			// Commands given to runCommand are carried out asynchronously, so this polls up to 50
			// times at 100 ms, about 5 s, until X comes within 0.1 of 3.
			for (int i = 0; i < 50 && Math.Abs(driver.getCurrentPosition(true).x() - 3) > 0.1; i++) Thread.Sleep(100);
			AssertAt(driver, 3, 4, 2);

			driver.setTemperature(215, 0);
			driver.setPlatformTemperature(70, 0);
			Assert.Equal(215, driver.getTemperatureSetting(0));
			Assert.Equal(70, driver.getPlatformTemperatureSetting(0));
			// Reading updates tool 0's CurrentTemperature, which must lie between 1 and the 215
			// just set.
			driver.readTemperature(0);
			Assert.InRange(driver.getMachine().getTool(0).CurrentTemperature, 1, 215);

			driver.setSpindleRPM(100, 0);
			Assert.Equal(100, driver.getSpindleSpeedRPM(0), 1);
			driver.setMotorSpeedPWM(180, 0);
			Assert.Equal(180, driver.getMotorSpeedPWM(0));
			driver.openValve(0);
			driver.enableFan(0);
			driver.setLedStrip(Color.FromArgb(255, 0, 0), 0);
			driver.sendBeep(1000, 100, 0);
			driver.displayMessage(5, "Hello from the host, in two parts", false);
			Assert.True(driver.isFinished());
			// Each call above should make the board print a line, and Saw matches these texts as
			// substrings of its output.
			foreach (string shown in new[] { "fan 0 on", "led 255 0 0", "beep 1000 Hz 100 ms", "lcd Hello from the host, in two parts" })
				Assert.True(c.Board.Saw(shown), "the board did not show: " + shown);
		}

		[Fact]
		public void S9_EepromParametersReadBackAsWritten()
		{
			using var c = new Connected();
			MightyBoard driver = c.Driver;
			driver.setMachineName("Bench");
			Assert.Equal("Bench", driver.getMachineName());
			driver.setAxisHomeOffset(1, 12.5);
			Assert.Equal(12.5, driver.getAxisHomeOffset(1), 1);
			driver.eepromStoreToolDelta(0, 33.0);
			Assert.Equal(33.0, driver.getToolheadsOffset(0), 1);
			driver.setInvertedAxes(new List<AxisId> { AxisId.Y, AxisId.A });
			Assert.Equal(new List<AxisId> { AxisId.Y, AxisId.A }, driver.getInvertedAxes());
			driver.setInvertedEndstops(EndstopType.ALL_INVERTED);
			Assert.Equal(EndstopType.ALL_INVERTED, driver.getInvertedEndstops());
			driver.setAccelerationRate(2000);
			driver.setAxisAccelerationRate(2, 150);
			Assert.Equal(2000, driver.getAccelerationRate());
			Assert.Equal(150, driver.getAxisAccelerationRate(2));
			driver.setEEPROMParam(EEPROMParams.ACCEL_MAX_SPEED_CHANGE_Z, 10);
			Assert.Equal(10, driver.getEEPROMParamInt(EEPROMParams.ACCEL_MAX_SPEED_CHANGE_Z));
			driver.setEEPROMParam(EEPROMParams.ACCEL_ADVANCE_K, 0.0085);
			Assert.Equal(0.0085, driver.getEEPROMParamFloat(EEPROMParams.ACCEL_ADVANCE_K), 5);
			driver.setPIDParameters(0, new PIDParameters { p = 7.5f, i = 0.25f, d = 36.0f }, 0);
			PIDParameters pid = driver.getPIDParameters(0, 0);
			Assert.Equal((7.5f, 0.25f, 36.0f), (pid.p, pid.i, pid.d));
			// The test never sets these thermistor values; they are read back from the board as it
			// started.
			Assert.Equal((100000, 25, 4067), (driver.getR0(0, 0), driver.getT0(0, 0), driver.getBeta(0, 0)));
			driver.setToolCountOnboard(2);
			Assert.Equal(2, driver.toolCountOnboard());
			driver.setHbpSetting(false);
			Assert.False(driver.hasHbp());
			driver.setHbpSetting(true);
			Assert.True(driver.hasHbp());
			driver.setCoolingFanParameters(true, 45, 0);
			Assert.True(driver.getCoolingFanEnabled(0));
			Assert.Equal(45, driver.getCoolingFanSetpoint(0));

			// A factory reset undoes the name and the tool count written above.
			driver.resetSettingsToFactory();
			Assert.Equal("S3GBoard", driver.getMachineName());
			Assert.Equal(1, driver.toolCountOnboard());
		}
	}
}
