/*
 * Motion and stepper commands that store their arguments when built and pass them to a single
 * driver call in run, so building a command never touches the machine. QueuePoint and SetPosition
 * keep a new Point5d built from the argument rather than the caller's instance. The axis lists in
 * HomeAxes, StoreHomePositions and RecallHomePositions are kept by reference.
 */
using System.Collections.Generic;
using S3GLib.Drivers;
using S3GLib.Enum;
using S3GLib.Point;

namespace S3GLib.Command
{
	/// <summary>Moves to a point at a feedrate in mm/min (0: the fastest safe feedrate).</summary>
	public class QueuePoint : DriverCommand
	{
		private Point5d destination;
		private double feedrate;

		public QueuePoint(Point5d destination, double feedrate)
		{
			// A new Point5d is built from the argument instead of holding the caller's object, so
			// the queued command has its own instance.
			this.destination = new Point5d(destination);
			this.feedrate = feedrate;
		}

		public void run(Driver driver) { driver.queuePoint(destination, feedrate); }
	}

	/// <summary>Declares the machine to be at a point, without moving.</summary>
	public class SetPosition : DriverCommand
	{
		private Point5d position;

		public SetPosition(Point5d position) { this.position = new Point5d(position); }

		public void run(Driver driver) { driver.setCurrentPosition(position); }
	}

	/// <summary>Homes axes to their minimum or maximum endstops.</summary>
	public class HomeAxes : DriverCommand
	{
		private List<AxisId> axes;
		private bool positive;
		private double feedrate;

		public HomeAxes(List<AxisId> axes, bool positive, double feedrate)
		{
			// The list is stored as given, so a caller that changes it before run changes which
			// axes are homed.
			this.axes = axes;
			this.positive = positive;
			this.feedrate = feedrate;
		}

		/// <summary>
		/// In DriverBaseImplementation, homing clears the believed position, so the next
		/// getCurrentPosition asks the machine again.
		/// </summary>
		public void run(Driver driver) { driver.homeAxes(axes, positive, feedrate); }
	}

	/// <summary>Waits a number of milliseconds.</summary>
	public class Delay : DriverCommand
	{
		private long millis;

		public Delay(long millis) { this.millis = millis; }

		public void run(Driver driver) { driver.delay(millis); }
	}

	public class StoreHomePositions : DriverCommand
	{
		private List<AxisId> axes;

		public StoreHomePositions(List<AxisId> axes) { this.axes = axes; }

		public void run(Driver driver) { driver.storeHomePositions(axes); }
	}

	public class RecallHomePositions : DriverCommand
	{
		private List<AxisId> axes;

		public RecallHomePositions(List<AxisId> axes) { this.axes = axes; }

		/// <summary>
		/// As with homing, the base driver drops the believed position when home positions are
		/// recalled.
		/// </summary>
		public void run(Driver driver) { driver.recallHomePositions(axes); }
	}

	/// <summary>Turns all stepper drives on or off.</summary>
	public class SetDrives : DriverCommand
	{
		private bool enabled;

		public SetDrives(bool enabled) { this.enabled = enabled; }

		public void run(Driver driver)
		{
			// enabled picks one of two driver calls; the base implementation passes both on to the
			// machine model.
			if (enabled) driver.enableDrives(); else driver.disableDrives();
		}
	}

	/// <summary>Sets the reference voltage of one stepper driver.</summary>
	public class SetStepperVoltage : DriverCommand
	{
		private int stepperId;
		private int referenceValue;

		public SetStepperVoltage(int stepperId, int referenceValue)
		{
			this.stepperId = stepperId;
			this.referenceValue = referenceValue;
		}

		public void run(Driver driver) { driver.setStepperVoltage(stepperId, referenceValue); }
	}

	public class SetAccelerationToggle : DriverCommand
	{
		private bool on;

		public SetAccelerationToggle(bool on) { this.on = on; }

		public void run(Driver driver) { driver.setAccelerationToggle(on); }
	}

	public class PauseAtZPos : DriverCommand
	{
		private double z;

		public PauseAtZPos(double z) { this.z = z; }

		/// <summary>
		/// z is passed through as given; the base driver ignores it.
		/// </summary>
		public void run(Driver driver) { driver.pauseAtZPos(z); }
	}
}
