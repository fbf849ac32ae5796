/*
 * Tool commands that capture a tool index and settings when built and forward them to the driver
 * in run. In the base implementation, the driver records them on that tool's ToolModel. SetMotor
 * and SetSpindle first write the direction onto the tool from getMachine before switching on, so
 * the direction is already in place when the enable call runs.
 */
using S3GLib.Drivers;

namespace S3GLib.Command
{
	/// <summary>Makes a tool the current one.</summary>
	public class SelectTool : DriverCommand
	{
		private int tool;

		public SelectTool(int tool) { this.tool = tool; }

		public void run(Driver driver) { driver.selectTool(tool); }
	}

	/// <summary>Changes to a tool and waits for it (and a heated platform) to reach temperature.</summary>
	public class WaitForTool : DriverCommand
	{
		private int tool;
		private int timeout;

		public WaitForTool(int tool, int timeout)
		{
			this.tool = tool;
			this.timeout = timeout;
		}

		/// <summary>
		/// The base driver only selects the tool here; waiting for temperature and honouring the
		/// timeout are left to drivers that override requestToolChange.
		/// </summary>
		public void run(Driver driver) { driver.requestToolChange(tool, timeout); }
	}

	public class SetTemperature : DriverCommand
	{
		private double temperature;
		private int tool;

		public SetTemperature(double temperature, int tool)
		{
			this.temperature = temperature;
			this.tool = tool;
		}

		public void run(Driver driver) { driver.setTemperature(temperature, tool); }
	}

	public class SetPlatformTemperature : DriverCommand
	{
		private double temperature;
		private int tool;

		public SetPlatformTemperature(double temperature, int tool)
		{
			this.temperature = temperature;
			this.tool = tool;
		}

		public void run(Driver driver) { driver.setPlatformTemperature(temperature, tool); }
	}

	public class ReadTemperature : DriverCommand
	{
		/// <summary>
		/// The base driver does nothing here, so only overriding drivers refresh temperature
		/// readings.
		/// </summary>
		public void run(Driver driver) { driver.readTemperature(); }
	}

	/// <summary>Turns a tool's extruder motor on (clockwise or counter-clockwise) or off.</summary>
	public class SetMotor : DriverCommand
	{
		private int tool;
		private bool on;
		private int direction;

		public SetMotor(int tool, bool on, int direction)
		{
			this.tool = tool;
			this.on = on;
			this.direction = direction;
		}

		public void run(Driver driver)
		{
			if (on)
			{
				// The direction is written to the model before enableMotor, so the enable sees it.
				driver.getMachine().getTool(tool).MotorDirection = direction;
				driver.enableMotor(tool);
			}
			else
			{
				driver.disableMotor(tool);
			}
		}
	}

	/// <summary>Sets a tool's motor speed in RPM, or as PWM when given so.</summary>
	public class SetMotorSpeed : DriverCommand
	{
		private int tool;
		private double rpm;
		private int pwm;

		public SetMotorSpeed(int tool, double rpm, int pwm)
		{
			this.tool = tool;
			this.rpm = rpm;
			this.pwm = pwm;
		}

		public void run(Driver driver)
		{
			// A pwm of 0 or more wins over rpm. A negative pwm, e.g. -1, selects setMotorRPM with
			// the given rpm instead.
			if (pwm >= 0) driver.setMotorSpeedPWM(pwm, tool);
			else driver.setMotorRPM(rpm, tool);
		}
	}

	/// <summary>Turns a tool's spindle on (at a speed, when given) or off.</summary>
	public class SetSpindle : DriverCommand
	{
		private int tool;
		private bool on;
		private int direction;
		private double rpm;

		public SetSpindle(int tool, bool on, int direction, double rpm)
		{
			this.tool = tool;
			this.on = on;
			this.direction = direction;
			this.rpm = rpm;
		}

		public void run(Driver driver)
		{
			// Turning off returns early, so direction and rpm are ignored in that case.
			if (!on)
			{
				driver.disableSpindle(tool);
				return;
			}
			driver.getMachine().getTool(tool).SpindleDirection = direction;
			// An rpm of 0 or below leaves the tool's previous spindle speed untouched and only
			// switches the spindle on.
			if (rpm > 0) driver.setSpindleRPM(rpm, tool);
			driver.enableSpindle(tool);
		}
	}

	public class SetFan : DriverCommand
	{
		private int tool;
		private bool on;

		public SetFan(int tool, bool on)
		{
			this.tool = tool;
			this.on = on;
		}

		public void run(Driver driver)
		{
			if (on) driver.enableFan(tool); else driver.disableFan(tool);
		}
	}

	public class SetValve : DriverCommand
	{
		private int tool;
		private bool open;

		public SetValve(int tool, bool open)
		{
			this.tool = tool;
			this.open = open;
		}

		public void run(Driver driver)
		{
			if (open) driver.openValve(tool); else driver.closeValve(tool);
		}
	}

	public class Beep : DriverCommand
	{
		private int frequencyHz;
		private int durationMs;

		public Beep(int frequencyHz, int durationMs)
		{
			this.frequencyHz = frequencyHz;
			this.durationMs = durationMs;
		}

		/// <summary>
		/// The effect id is fixed at 0; the base driver ignores the beep entirely.
		/// </summary>
		public void run(Driver driver) { driver.sendBeep(frequencyHz, durationMs, 0); }
	}
}
