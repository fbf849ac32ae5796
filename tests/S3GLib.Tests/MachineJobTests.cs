/*
 * Checks the host-side paths that need no board: loading a machine description from XML, time
 * estimates, converting G-code to X3G files, and parsing G-code lines. MachineXml, parsed by
 * MachineNode, is the shared description whose steps per mm and warm-up and cool-down lines shape
 * the converted files. Convert subscribes to progress and FileSaveFinished, starts buildToFile and
 * blocks until the file is saved. It then unsubscribes so repeated calls on one Machine do not
 * stack handlers. Tests then inspect the model, the last progress event or the packets read back
 * from the written file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using S3GLib.Enum;
using S3GLib.GCode;
using S3GLib.Machine;
using Xunit;

namespace S3GLib.Tests
{
	/// <summary>Jobs S1-S4, run the way a caller runs them: through Machine and GCodeCommand.</summary>
	public class MachineJobTests
	{
		/// <summary>
		/// X and Y at 80 steps per mm make X10 Y5 in S3 come out as 800 and 400 steps. The warmup
		/// and cooldown lines become the first and last packets of each converted file.
		/// </summary>
		internal const string MachineXml = @"<machine>
  <name>Wedo Test</name>
  <geometry type=""cartesian"">
    <axis id=""x"" length=""200"" maxfeedrate=""6000"" homingfeedrate=""2000"" stepspermm=""80"" endstops=""min""/>
    <axis id=""y"" length=""150"" maxfeedrate=""6000"" homingfeedrate=""2000"" stepspermm=""80"" endstops=""min""/>
    <axis id=""z"" length=""120"" maxfeedrate=""600"" homingfeedrate=""500"" stepspermm=""400"" endstops=""max""/>
    <axis id=""a"" length=""100000"" maxfeedrate=""1600"" stepspermm=""96"" endstops=""none""/>
  </geometry>
  <tools>
    <tool name=""Left"" index=""0"" type=""extruder"" material=""pla"" motor=""true"" motor_steps=""3200"" stepper_axis=""a"" heater=""true"" heatedplatform=""true"" fan=""true""/>
  </tools>
  <warmup>M104 S200 T0</warmup>
  <cooldown>M104 S0 T0</cooldown>
</machine>";

		internal static XmlNode MachineNode()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(MachineXml);
			return doc.DocumentElement;
		}

		/// <summary>Runs buildToFile and waits for FileSaveFinished; gives the progress events it saw.</summary>
		internal static List<MachineProgressEvent> Convert(S3GLib.Machine.Machine machine, IEnumerable<string> lines, string path)
		{
			var progress = new ConcurrentQueue<MachineProgressEvent>();
			using var saved = new ManualResetEventSlim();
			EventHandler<MachineProgressEvent> onProgress = (s, e) => progress.Enqueue(e);
			Action<string> onSaved = p => saved.Set();
			// Handlers are attached before buildToFile so no event from this conversion is missed.
			machine.MachineProgressChanged += onProgress;
			machine.machineThread.FileSaveFinished += onSaved;
			machine.buildToFile(new GCodeSource(lines), path);
			// buildToFile returns before the file is done: x3gFinished is still false here and
			// true once FileSaveFinished has fired.
			Assert.False(machine.machineThread.x3gFinished);
			Assert.True(saved.Wait(TimeSpan.FromSeconds(20)), "FileSaveFinished was not raised");
			Assert.True(machine.machineThread.x3gFinished);
			machine.MachineProgressChanged -= onProgress;
			machine.machineThread.FileSaveFinished -= onSaved;
			return progress.ToList();
		}

		[Fact]
		public void S1_MachineModelFromXmlAndTheBuiltInDefault()
		{
			// A Machine built without a description carries the built-in default model checked
			// here.
			var machine = new S3GLib.Machine.Machine();
			try
			{
				MachineModel model = machine.getModel();
				Assert.Equal(MachineType.Daldanix, machine.getMachineType());
				Assert.Equal(250, model.getAxisLengths().x());
				Assert.Equal(400, model.getStepsPerMM().z());
				Assert.Equal("MK8", model.getTool(0).Name);

				// Loading the XML replaces the model and changes the machine type.
				machine.LoadMachineModel(MachineNode());
				model = machine.getModel();
				Assert.Equal(MachineType.Wedo, machine.getMachineType());
				Assert.Equal(new[] { AxisId.X, AxisId.Y, AxisId.Z }, model.getAvailableAxes());
				// A is not an available axis but a tool axis, because the tool's stepper_axis
				// names it.
				Assert.Equal(new[] { AxisId.A }, model.getToolAxes());
				Assert.Equal(80, model.getStepsPerMM().y());
				Assert.Equal(600, model.getMaximumFeedrates().z());
				Assert.Equal(96, model.getStepsPerMM().a());
				Assert.True(model.getTool(0).hasHeatedPlatform);
				Assert.Equal(AxisId.A, model.getTool(0).MotorStepperAxis);
				Assert.Contains("Axis Z: Length = 120mm", machine.GetAxisInfo());
				Assert.Contains("Left", machine.GetToolInfo());
				// The volume text ends with a carriage return and a line feed.
				Assert.Equal("Build Volume: 200 x 150 x 120 mm\r\n", machine.GetVolumeInfo());
			}
			finally
			{
				machine.dispose();
			}
		}

		[Fact]
		public void S1_DescriptorAttributesStandAloneAndReadTheSameUnderAnyCulture()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(@"<machine><name>Wedo Sparse</name><geometry>
    <axis id=""x"" length=""200.5"" maxfeedrate=""6000.5"" scale=""80.25""/>
    <axis id=""y"" length="""" maxfeedrate=""5000"" stepspermm=""94.5"" endstops=""min""/>
    <axis id=""z"" length=""120"" maxfeedrate=""600"" stepspermm=""400"" endstops=""max"" maxstepz=""0.5""/>
  </geometry><tools><tool name=""Right"" index=""1"" type=""extruder"" motor=""true"" motor_steps=""3200.5"" default_rpm=""1.5""/></tools></machine>");
			// Saved so the finally block can restore it for later tests on this thread.
			CultureInfo culture = CultureInfo.CurrentCulture;
			var machine = new S3GLib.Machine.Machine();
			try
			{
				// In de-DE the comma is the decimal separator and the dot groups thousands, so
				// culture-bound parsing would read 200.5 as 2005. The expected values need
				// culture-independent parsing.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				machine.LoadMachineModel(doc.DocumentElement);
				MachineModel model = machine.getModel();
				// x: no stepspermm takes scale; no endstops still stores the axis
				Assert.Equal((200.5, 6000.5, 6000.5, 80.25, 20.0), (model.getAxisLengths().x(), model.getMaximumFeedrates().x(),
					model.getHomingFeedrates().x(), model.getStepsPerMM().x(), model.getTimeOut().x()));
				// y: an empty length leaves the max feedrate, and the homing feedrate that copies it
				Assert.Equal((0.0, 5000.0, 5000.0, 94.5), (model.getAxisLengths().y(), model.getMaximumFeedrates().y(),
					model.getHomingFeedrates().y(), model.getStepsPerMM().y()));
				Assert.Equal(0.5, model.MaxStepZ);
				// tools from index 1: the list and the current tool
				Assert.Equal("Right", model.GetCurrentTool().Name);
				Assert.Equal(new[] { "Right" }, model.getTools().Select(t => t.Name));
				// Fractional motor_steps and default_rpm are kept, under de-DE as well.
				Assert.Equal((3200.5, 1.5), (model.getTool(1).MotorSteps, model.getTool(1).MotorSpeedRPM));
				// tools without an index take their place in the list
				doc.LoadXml(@"<machine><name>Wedo Duo</name><tools><tool name=""Left""/><tool name=""Right""/></tools></machine>");
				machine.LoadMachineModel(doc.DocumentElement);
				Assert.Equal(new[] { "Left", "Right" }, machine.getModel().getTools().Select(t => t.Name));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				machine.dispose();
			}
		}

		[Fact]
		public void S2_EstimateReachesTheProgressEvents()
		{
			var machine = new S3GLib.Machine.Machine();
			string path = Path.GetTempFileName();
			try
			{
				// 60 mm at 600 mm/min = 6 s, a 1.5 s dwell, a rapid 90 mm Y move at 18000 mm/min = 0.3 s
				string[] lines = { "G21", "G90", "G1 X60 F600", "G4 P1500", "G0 Y90" };
				// The estimate runs first, and the figure it produces is expected in the progress
				// events of the conversion that follows.
				machine.estimate(new GCodeSource(lines));
				List<MachineProgressEvent> progress = Convert(machine, lines, path);
				Assert.NotEmpty(progress);
				Assert.Equal(7.8, progress.Last().getEstimated(), 6);
			}
			finally
			{
				machine.dispose();
				File.Delete(path);
			}
		}

		[Fact]
		public void S3_BuildToFileAgainGivesAStandaloneFile()
		{
			var machine = new S3GLib.Machine.Machine();
			// The loaded description supplies the 80 steps per mm behind the step counts asserted
			// below.
			machine.LoadMachineModel(MachineNode());
			var states = new ConcurrentQueue<MachineState.State>();
			// States are recorded from creation, and the final check skips everything before the
			// first BUILDING_OFFLINE.
			machine.MachineStateChanged += (s, e) => states.Enqueue(e.getState().getState());
			string first = Path.GetTempFileName(), second = Path.GetTempFileName();
			try
			{
				string[] lines = { "G92 X0 Y0 Z0", "G1 X10 Y5 F1200", "M109 S210", "G4 P250", "M106" };
				List<MachineProgressEvent> progress = Convert(machine, lines, first);
				Assert.Equal(7, progress.Last().getTotalLines());    // warm-up + 5 lines + cool-down
				Assert.Equal(7, progress.Last().getLines());

				List<X3g.Packet> packets = X3g.Read(File.ReadAllBytes(first));
				Assert.Equal(new[] {
					HostCommands.TOOL_COMMAND,            // warm-up: M104 S200
					HostCommands.SET_POSITION,            // G92
					HostCommands.QUEUE_POINT_NEW,         // G1
					HostCommands.TOOL_COMMAND,            // M109: set 210
					HostCommands.CHANGE_TOOL,             //   and wait for the tool
					HostCommands.WAIT_FOR_TOOL,
					HostCommands.DELAY,                   // G4
					HostCommands.TOOL_COMMAND,            // M106
					HostCommands.TOOL_COMMAND },          // cool-down: M104 S0
					packets.Select(p => p.Command));
				// Tool 0's SET_TEMP carries its temperature in the last two bytes, low byte first:
				// 200 for warm-up here, 0 for cool-down below.
				Assert.Equal(new byte[] { 0, (byte)SlaveCommands.SET_TEMP, 2, 200, 0 }, packets[0].Args);
				Assert.Equal(new byte[] { 0, (byte)SlaveCommands.SET_TEMP, 2, 0, 0 }, packets[8].Args);
				Assert.Equal(800, BitConverter.ToInt32(packets[2].Args, 0));   // X10 at 80 steps/mm
				Assert.Equal(400, BitConverter.ToInt32(packets[2].Args, 4));   // Y5
				// The G4 P250 dwell appears as 250 in the first four bytes of the DELAY packet.
				Assert.Equal(250, BitConverter.ToInt32(packets[6].Args, 0));

				// each file stands alone: another file in between, then each file again, give the same bytes
				string[] extruding = { "G1 X20 Y20 F3000", "G1 X30 Y25 E2.006 F1500", "G1 X40 Y25 F3000", "M101" };   // E2.006: 192.576 steps
				// The order matters: the first job is converted again after a different job, then
				// that job is repeated, so output cannot depend on any earlier conversion on this
				// Machine.
				Convert(machine, extruding, second);
				byte[] extruded = File.ReadAllBytes(second);
				Convert(machine, lines, second);
				Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(second));
				Convert(machine, extruding, second);
				Assert.Equal(extruded, File.ReadAllBytes(second));
				// Four conversions give four BUILDING_OFFLINE, NOT_ATTACHED pairs in order.
				Assert.Equal(new[] { MachineState.State.BUILDING_OFFLINE, MachineState.State.NOT_ATTACHED,
					MachineState.State.BUILDING_OFFLINE, MachineState.State.NOT_ATTACHED,
					MachineState.State.BUILDING_OFFLINE, MachineState.State.NOT_ATTACHED,
					MachineState.State.BUILDING_OFFLINE, MachineState.State.NOT_ATTACHED },
					states.SkipWhile(s => s != MachineState.State.BUILDING_OFFLINE));
			}
			finally
			{
				// Dispose runs on a task with a 10 s limit, so a machine thread that never ends
				// fails the test instead of hanging it.
				var stopped = System.Threading.Tasks.Task.Run(machine.dispose);
				Assert.True(stopped.Wait(TimeSpan.FromSeconds(10)), "dispose did not end the machine thread");
				File.Delete(first);
				File.Delete(second);
			}
		}

		[Fact]
		public void S4_GCodeCommandParsesCodesAndComment()
		{
			var command = new GCodeCommand("G1 X10.5 Y-2 E0.25 F1800 ; outer wall");
			Assert.True(command.hasCode('G'));
			Assert.Equal(1, command.getCodeValue('G'));
			Assert.Equal(10.5, command.getCodeValue('X'));
			Assert.Equal(-2, command.getCodeValue('Y'));
			Assert.Equal(0.25, command.getCodeValue('E'));
			// An absent code gives -1, so hasCode is the way to tell absence from a real value.
			Assert.Equal(-1, command.getCodeValue('Z'));
			Assert.False(command.hasCode('Z'));
			Assert.Equal("; outer wall", command.getComment());
			Assert.Equal("X10.5", command.getCodeCommand('X'));
			// A parenthesised comment is left out of getCommand, and Trim ignores any surrounding
			// whitespace.
			Assert.Equal("M70 P5", new GCodeCommand("M70 P5 (Hello)").getCommand().Trim());
		}
	}
}
