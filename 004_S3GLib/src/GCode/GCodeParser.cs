using System;
using System.Collections.Generic;
using S3GLib.Command;
using S3GLib.Drivers;
using S3GLib.Enum;
using S3GLib.Machine;
using S3GLib.Point;

namespace S3GLib.GCode
{
	/// <summary>
	/// Turns G-code lines into driver commands, keeping the modal state between lines:
	/// absolute or relative moves, absolute or relative extrusion, units, feedrate, tool and position.
	/// E moves the current tool's axis: A for tool 0, B for tool 1.
	/// </summary>
	public class GCodeParser
	{
		private const double MM_PER_INCH = 25.4;

		private Driver driver;
		private Point5d position = new Point5d();
		private bool absoluteMode = true;
		private bool absoluteExtrusion = true;
		private double units = 1.0;      // mm per G-code unit
		private double feedrate = 0;     // mm/min, 0 = fastest safe feedrate
		private int tool = 0;

		public void init(Driver driver)
		{
			this.driver = driver;
			Point5d current = driver.getCurrentPosition(false);
			position = current ?? new Point5d();
			tool = driver.getMachine().CurrentTool;
		}

		/// <summary>Adds the commands of one line to the queue; a line with nothing to do adds none.</summary>
		public void parse(string line, Queue<DriverCommand> commands)
		{
			GCodeCommand gcode = new GCodeCommand(line);
			int g = gcode.getCommand().IndexOf('G'), m = gcode.getCommand().IndexOf('M');
			if (m >= 0 && (g < 0 || m < g))   // the first of G and M is the code; the other may stand in a message
			{
				parseM(gcode, commands);
			}
			else if (g >= 0)
			{
				parseG(gcode, commands);
			}
			else if (gcode.hasCode('T'))
			{
				tool = (int)gcode.getCodeValue('T');
				commands.Enqueue(new SelectTool(tool));
			}
			else if (hasAxisWord(gcode))
			{
				// a line of coordinates alone repeats the last move
				queueMove(gcode, commands, feedrateOf(gcode));
			}
		}

		private static readonly char[] axisLetters = { 'X', 'Y', 'Z', 'A', 'B', 'E' };
		private static readonly AxisId[] motionAxes = { AxisId.X, AxisId.Y, AxisId.Z, AxisId.A, AxisId.B };

		private static bool hasAxisWord(GCodeCommand gcode)
		{
			foreach (char c in axisLetters)
				if (gcode.hasCode(c)) return true;
			return false;
		}

		private double feedrateOf(GCodeCommand gcode)
		{
			if (gcode.hasCode('F'))
			{
				feedrate = gcode.getCodeValue('F') * units;
			}
			return feedrate;
		}

		private int toolOf(GCodeCommand gcode)
		{
			return gcode.hasCode('T') ? (int)gcode.getCodeValue('T') : tool;
		}

		private List<AxisId> axesOf(GCodeCommand gcode, List<AxisId> ifNone)
		{
			List<AxisId> axes = new List<AxisId>();
			foreach (AxisId axis in motionAxes)
			{
				if (gcode.hasCode(axis.ToString()[0])) axes.Add(axis);
			}
			return axes.Count > 0 ? axes : ifNone;
		}

		private AxisId extruderAxis()
		{
			return tool == 1 ? AxisId.B : AxisId.A;
		}

		/// <summary>The point the line names from the current position, its axis values and E taken as absolute or relative.</summary>
		private Point5d target(GCodeCommand gcode, bool absolute, bool absoluteE)
		{
			Point5d p = new Point5d(position);
			foreach (AxisId axis in motionAxes)
			{
				char letter = axis.ToString()[0];
				if (gcode.hasCode(letter))
				{
					double v = gcode.getCodeValue(letter) * units;
					p.setAxis(axis, absolute ? v : position.axis(axis) + v);
				}
			}
			if (gcode.hasCode('E'))
			{
				double e = gcode.getCodeValue('E') * units;
				AxisId axis = extruderAxis();
				p.setAxis(axis, absoluteE ? e : position.axis(axis) + e);
			}
			return p;
		}

		private void queueMove(GCodeCommand gcode, Queue<DriverCommand> commands, double moveFeedrate)
		{
			Point5d p = target(gcode, absoluteMode, absoluteMode && absoluteExtrusion);
			commands.Enqueue(new QueuePoint(p, moveFeedrate));
			position = p;
		}

		private void parseG(GCodeCommand gcode, Queue<DriverCommand> commands)
		{
			int code = (int)gcode.getCodeValue('G');
			switch (code)
			{
				case 0:   // rapid move
					feedrateOf(gcode);
					queueMove(gcode, commands, 0);
					break;
				case 1:   // linear move
					queueMove(gcode, commands, feedrateOf(gcode));
					break;
				case 4:   // dwell: P milliseconds or S seconds
					long millis = gcode.hasCode('P') ? (long)gcode.getCodeValue('P') : (long)(gcode.getCodeValue('S') * 1000);
					if (millis > 0) commands.Enqueue(new Delay(millis));
					break;
				case 20:
					units = MM_PER_INCH;
					break;
				case 21:
					units = 1.0;
					break;
				case 28:  // home to the minimum
				case 161:
					home(gcode, commands, false);
					break;
				case 162: // home to the maximum
					home(gcode, commands, true);
					break;
				case 90:
					absoluteMode = true;
					break;
				case 91:
					absoluteMode = false;
					break;
				case 92:  // declare the position (all zero when no axis is named)
					position = hasAxisWord(gcode) ? target(gcode, true, true) : new Point5d();
					commands.Enqueue(new SetPosition(position));
					break;
				case 130: // stepper reference voltages
					foreach (AxisId axis in axesOf(gcode, new List<AxisId>()))
					{
						commands.Enqueue(new SetStepperVoltage((int)axis, (int)gcode.getCodeValue(axis.ToString()[0])));
					}
					break;
				default:
					Base.logger.warning("Unsupported G-code: " + gcode.getCommand().Trim());
					break;
			}
		}

		private void home(GCodeCommand gcode, Queue<DriverCommand> commands, bool positive)
		{
			List<AxisId> axes = axesOf(gcode, new List<AxisId> { AxisId.X, AxisId.Y, AxisId.Z });
			double homingFeedrate = gcode.hasCode('F') ? gcode.getCodeValue('F') * units : 0;
			commands.Enqueue(new HomeAxes(axes, positive, homingFeedrate));
			foreach (AxisId axis in axes)
			{
				position.setAxis(axis, positive ? driver.getMachine().getAxisLengths().axis(axis) : 0);
			}
		}

		private void parseM(GCodeCommand gcode, Queue<DriverCommand> commands)
		{
			int code = (int)gcode.getCodeValue('M');
			int t = toolOf(gcode);
			switch (code)
			{
				case 3:   // spindle on, clockwise / counter-clockwise
				case 4:
					commands.Enqueue(new SetSpindle(t, true, code == 3 ? ToolModel.MOTOR_CLOCKWISE : ToolModel.MOTOR_COUNTER_CLOCKWISE,
						gcode.hasCode('S') ? gcode.getCodeValue('S') : 0));
					break;
				case 5:
					commands.Enqueue(new SetSpindle(t, false, 0, 0));
					break;
				case 6:   // tool change, waiting for the tool to heat (P: timeout in seconds)
					tool = t;
					commands.Enqueue(new WaitForTool(t, gcode.hasCode('P') ? (int)gcode.getCodeValue('P') : 120));
					break;
				case 17:
					commands.Enqueue(new SetDrives(true));
					break;
				case 18:
				case 84:
					commands.Enqueue(new SetDrives(false));
					break;
				case 70:  // message for P seconds
				case 71:  // message, then wait for a button
					commands.Enqueue(new DisplayMessage(Math.Max(0, gcode.getCodeValue('P')), gcode.getComment().TrimStart(';', '(').TrimEnd(')').Trim(), code == 71));
					break;
				case 72:
					commands.Enqueue(new PlaySong((int)Math.Max(0, gcode.getCodeValue('P'))));
					break;
				case 73:
					commands.Enqueue(new UpdateBuildPercent((int)Math.Max(0, gcode.getCodeValue('P'))));
					break;
				case 82:
					absoluteExtrusion = true;
					break;
				case 83:
					absoluteExtrusion = false;
					break;
				case 101: // extruder motor forward / reverse / off
					commands.Enqueue(new SetMotor(t, true, ToolModel.MOTOR_CLOCKWISE));
					break;
				case 102:
					commands.Enqueue(new SetMotor(t, true, ToolModel.MOTOR_COUNTER_CLOCKWISE));
					break;
				case 103:
					commands.Enqueue(new SetMotor(t, false, 0));
					break;
				case 104: // tool temperature
					commands.Enqueue(new SetTemperature(gcode.getCodeValue('S'), t));
					break;
				case 105:
					commands.Enqueue(new ReadTemperature());
					break;
				case 106:
					commands.Enqueue(new SetFan(t, true));
					break;
				case 107:
					commands.Enqueue(new SetFan(t, false));
					break;
				case 108: // motor speed: R rpm, or S pwm
					if (gcode.hasCode('R')) commands.Enqueue(new SetMotorSpeed(t, gcode.getCodeValue('R'), -1));
					else if (gcode.hasCode('S')) commands.Enqueue(new SetMotorSpeed(t, 0, (int)gcode.getCodeValue('S')));
					break;
				case 109: // tool temperature, then wait for it
					if (gcode.hasCode('S')) commands.Enqueue(new SetTemperature(gcode.getCodeValue('S'), t));
					tool = t;
					commands.Enqueue(new WaitForTool(t, 120));
					break;
				case 126:
					commands.Enqueue(new SetValve(t, true));
					break;
				case 127:
					commands.Enqueue(new SetValve(t, false));
					break;
				case 131:
					commands.Enqueue(new StoreHomePositions(axesOf(gcode, new List<AxisId>(motionAxes))));
					break;
				case 132:
					commands.Enqueue(new RecallHomePositions(axesOf(gcode, new List<AxisId>(motionAxes))));
					break;
				case 140: // platform temperature
					commands.Enqueue(new SetPlatformTemperature(gcode.getCodeValue('S'), t));
					break;
				case 190: // platform temperature, then wait for tool and platform
					if (gcode.hasCode('S')) commands.Enqueue(new SetPlatformTemperature(gcode.getCodeValue('S'), t));
					commands.Enqueue(new WaitForTool(tool, 120));
					break;
				case 300:
					commands.Enqueue(new Beep((int)gcode.getCodeValue('S'), (int)gcode.getCodeValue('P')));
					break;
				case 320:
				case 321:
					commands.Enqueue(new SetAccelerationToggle(code == 320));
					break;
				case 322:
					commands.Enqueue(new PauseAtZPos(gcode.getCodeValue('Z') * units));
					break;
				case 0:
				case 1:
				case 2:
				case 30:
					// program stop and end: the build ends with its last line
					break;
				default:
					Base.logger.warning("Unsupported M-code: " + gcode.getCommand().Trim());
					break;
			}
		}
	}
}
