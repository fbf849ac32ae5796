/*
 * A base driver that keeps a host-side model of the machine instead of talking to hardware. Tool
 * settings go into the MachineModel, the believed position into currentPosition, and most other
 * calls are empty virtual hooks. Subclasses override the calls their hardware acts on. Overloads
 * without a toolhead pass -1, which tool() resolves to the machine's current tool. The believed
 * position is cleared by homing or by recalling home positions, and is refilled from
 * reconcilePosition or from the next queued point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using S3GLib.Enum;
using S3GLib.Machine;
using S3GLib.Point;

namespace S3GLib.Drivers
{
	/// <summary>
	/// What every driver shares: the machine model, the initialized flag, the last error,
	/// the position the host believes the machine is at, and the tool state kept in the model.
	/// Drivers override the calls their machine acts on and call these to keep the model in step.
	/// </summary>
	public class DriverBaseImplementation : Driver, DriverQueryInterface
	{
		/// <summary>
		/// A fresh MachineModel gives the tool calls a target before configuration; setMachine or
		/// loadXML later replace it as a whole.
		/// </summary>
		protected MachineModel machine = new MachineModel();
		protected Version version = new Version(0, 0);
		protected Version minimumVersion = new Version(0, 0);
		protected Version preferredVersion = new Version(0, 0);
		protected Version minimumJettyAccelerationVersion = new Version(0, 0);
		protected bool mhasEmergencyStop = false;
		protected bool mhasSoftStop = false;
		protected String botName = null;
		protected String buildingFileName = "";
		protected List<Point3d> offsets = new List<Point3d>();
		/// <summary>
		/// null means the position is unknown; getCurrentPosition then asks reconcilePosition.
		/// </summary>
		protected Point5d currentPosition = null;

		private bool initialized = false;
		private DriverError error = null;

		public DriverBaseImplementation()
		{
			// Seven offset entries, indices 0 to 6, are created up front. getOffset and
			// setOffsetX/Y/Z index them directly, so any other index throws
			// ArgumentOutOfRangeException.
			for (int i = 0; i < 7; i++)
			{
				offsets.Add(new Point3d());
			}
		}

		#region Machine and state
		public virtual void loadXML(XmlNode node)
		{
			// The XML is loaded into a new model and only then swapped in through setMachine. A
			// subclass override of setMachine therefore sees the change, and if m.loadXML throws,
			// the old model stays.
			MachineModel m = new MachineModel();
			m.loadXML(node);
			setMachine(m);
		}

		public virtual MachineModel getMachine() { return machine; }

		public virtual void setMachine(MachineModel m) { machine = m; }

		public virtual String getDriverName() { return "virtual"; }

		/// <summary>
		/// No handshake is done here; initialize only sets the flag that isInitialized reports.
		/// </summary>
		public virtual void initialize() { setInitialized(true); }

		public virtual void uninitialize() { setInitialized(false); }

		public bool isInitialized() { return initialized; }

		public void setInitialized(bool status) { initialized = status; }

		public virtual void dispose() { setInitialized(false); }

		public bool hasError() { return error != null; }

		/// <summary>Gives the last error and clears it.</summary>
		public DriverError getError()
		{
			// Reading clears the error, so a second call returns null until a new error is stored;
			// hasError checks without clearing.
			DriverError e = error;
			error = null;
			return e;
		}

		public virtual void reset() { }
		public virtual void stop(bool abort) { }
		public virtual void pause() { }
		public virtual void unpause() { }
		/// <summary>
		/// With no hardware, the base reports every command finished and its buffer empty.
		/// </summary>
		public virtual bool isFinished() { return true; }
		public virtual bool isBufferEmpty() { return true; }
		public virtual void assessState() { }
		public virtual String getConfigValue(String key, String baseline) { return baseline; }

		/// <summary>The .x3g version a build to file targets (see BotToFileVersionInfo); 0 lets the connected bot decide.</summary>
		public int getBuildToFileVersion() { return (int)BotToFileVersionInfo.NONE; }
		#endregion

		#region Position and motion
		/// <summary>
		/// The position the machine is at, read from it when unknown or when forced; null while it can't be known.
		/// </summary>
		public Point5d getCurrentPosition(bool forceUpdate)
		{
			// When reconcilePosition returns null, the old position is kept. A forced update on a
			// driver that can't read its position therefore still returns the last believed one,
			// or null if there was none.
			if (forceUpdate || currentPosition == null)
			{
				Point5d p = reconcilePosition();
				if (p != null)
				{
					currentPosition = p;
				}
			}
			// Returns a new Point5d built from the field rather than the field itself.
			return currentPosition == null ? null : new Point5d(currentPosition);
		}

		/// <summary>Reads the position from the machine; null when it can't be read.</summary>
		protected virtual Point5d reconcilePosition() { return null; }

		public void invalidatePosition() { currentPosition = null; }

		protected Point5d getPosition() { return getCurrentPosition(false); }

		protected bool positionLost() { return getPosition() == null; }

		protected void setInternalPosition(Point5d p) { currentPosition = new Point5d(p); }

		public virtual void setCurrentPosition(Point5d p) { setInternalPosition(p); }

		/// <summary>
		/// Nothing moves here: p simply becomes the believed position, and feedrate is ignored.
		/// </summary>
		public virtual void queuePoint(Point5d p, double feedrate) { setInternalPosition(p); }

		/// <summary>The length of a move: its XYZ length, or its largest A/B part when it moves on A/B alone.</summary>
		protected static double moveLength(Point5d delta)
		{
			// Example: delta (3,4,0,a,b) gives 5 whatever a and b are; delta (0,0,0,2,-7) gives 7.
			double length = Math.Sqrt(delta.x() * delta.x() + delta.y() * delta.y() + delta.z() * delta.z());
			return length > 0 ? length : Math.Max(Math.Abs(delta.a()), Math.Abs(delta.b()));
		}

		/// <summary>
		/// The fastest feedrate (mm/min) for a move of this absolute delta that keeps every axis
		/// under its maximum feedrate.
		/// </summary>
		public double getSafeFeedrate(Point5d absDelta)
		{
			Point5d maxFeedrates = machine.getMaximumFeedrates();
			double length = moveLength(absDelta);
			double feedrate = double.MaxValue;
			double fastest = 0;
			// For each of the five axes that has a positive maximum and a non-zero delta, the
			// feedrate is capped at max*length/|delta|, which keeps that axis's share of the move
			// at its maximum. Example: X=3, Y=4 (length 5), X max 6000, Y max 4000 gives 10000 and
			// 5000, so 5000.
			for (int i = 0; i < 5; i++)
			{
				double max = maxFeedrates.get(i);
				fastest = Math.Max(fastest, max);
				if (max > 0 && absDelta.get(i) > 0)
				{
					feedrate = Math.Min(feedrate, max * length / Math.Abs(absDelta.get(i)));
				}
			}
			// When no axis moves, or no moving axis has a maximum, the result is the largest
			// maximum over all five axes, or 0 when none is set.
			return feedrate == double.MaxValue ? fastest : feedrate;
		}

		/// <summary>
		/// Homing leaves the position unknown, so the believed position is dropped and rebuilt on
		/// the next getCurrentPosition.
		/// </summary>
		public virtual void homeAxes(List<AxisId> axes, bool positive, double feedrate) { invalidatePosition(); }
		public virtual void delay(long millis) { }
		public virtual void storeHomePositions(List<AxisId> axes) { }
		public virtual void recallHomePositions(List<AxisId> axes) { invalidatePosition(); }
		public virtual void enableAxes(List<AxisId> axes) { }
		public virtual void disableAxes(List<AxisId> axes) { }
		public virtual void enableDrives() { machine.enableDrives(); }
		public virtual void disableDrives() { machine.disableDrives(); }
		public virtual void setStepperVoltage(int stepperId, int referenceValue) { }
		public virtual int getStepperVoltage(int stepperId) { return 0; }
		public virtual void setAccelerationToggle(bool on) { }
		public virtual void pauseAtZPos(double zpos) { }
		public virtual void x3GVersion(double versionNumber) { }
		public virtual void RestoreOffset(List<AxisId> axes) { }

		public virtual Point3d getOffset(int i) { return offsets[i]; }
		public virtual void setOffsetX(int offsetSystemNum, double j) { offsets[offsetSystemNum].x = j; }
		public virtual void setOffsetY(int offsetSystemNum, double j) { offsets[offsetSystemNum].y = j; }
		public virtual void setOffsetZ(int offsetSystemNum, double j) { offsets[offsetSystemNum].z = j; }
		#endregion

		#region Tools
		/// <summary>
		/// -1 stands for the current tool; any other value goes to getTool unchanged.
		/// </summary>
		private ToolModel tool(int toolhead)
		{
			return machine.getTool(toolhead == -1 ? machine.CurrentTool : toolhead);
		}

		public virtual void selectTool(int toolIndex) { machine.selectTool(toolIndex); }
		/// <summary>
		/// Without hardware there is nothing to wait for, so a tool change is only a selection and
		/// timeout is ignored.
		/// </summary>
		public virtual void requestToolChange(int toolhead, int timeout) { selectTool(toolhead); }
		public virtual void readToolStatus() { }

		/// <summary>
		/// Overloads without a toolhead forward -1, so they act on the current tool.
		/// </summary>
		public virtual void enableMotor() { enableMotor(-1); }
		public virtual void enableMotor(int toolhead) { tool(toolhead).enableMotor(); }
		public virtual void disableMotor() { disableMotor(-1); }
		public virtual void disableMotor(int toolhead) { tool(toolhead).disableMotor(); }
		public virtual void setMotorRPM(double rpm, int toolhead) { tool(toolhead).MotorSpeedRPM = rpm; }
		public virtual double getMotorRPM() { return tool(-1).MotorSpeedRPM; }
		public virtual void setMotorSpeedPWM(int pwm) { setMotorSpeedPWM(pwm, -1); }
		public virtual void setMotorSpeedPWM(int pwm, int toolhead) { tool(toolhead).MotorSpeedPWM = pwm; }
		public virtual int getMotorSpeedPWM() { return tool(-1).MotorSpeedPWM; }

		public virtual void enableSpindle() { enableSpindle(-1); }
		public virtual void enableSpindle(int toolhead) { tool(toolhead).enableSpindle(); }
		public virtual void disableSpindle() { disableSpindle(-1); }
		public virtual void disableSpindle(int toolhead) { tool(toolhead).disableSpindle(); }
		public virtual void setSpindleRPM(double rpm) { setSpindleRPM(rpm, -1); }
		public virtual void setSpindleRPM(double rpm, int toolhead) { tool(toolhead).SpindleSpeedRPM = rpm; }
		public virtual void setSpindleSpeedPWM(int pwm) { setSpindleSpeedPWM(pwm, -1); }
		public virtual void setSpindleSpeedPWM(int pwm, int toolhead) { tool(toolhead).SpindleSpeedPWM = pwm; }
		public virtual int getSpindleSpeedPWM() { return tool(-1).SpindleSpeedPWM; }

		public virtual void setTemperature(double temperature) { setTemperature(temperature, -1); }
		/// <summary>
		/// Target temperatures are only recorded on the tool model; reading actual temperatures is
		/// left to overrides.
		/// </summary>
		public virtual void setTemperature(double temperature, int toolhead) { tool(toolhead).TargetTemperature = temperature; }
		public virtual void readTemperature() { }
		public virtual void readTemperature(int toolhead) { }
		public virtual void readAllTemperatures() { }
		public virtual double getTemperatureSetting() { return tool(-1).TargetTemperature; }

		public virtual void setPlatformTemperature(double temperature) { setPlatformTemperature(temperature, -1); }
		public virtual void setPlatformTemperature(double temperature, int toolhead) { tool(toolhead).PlatformTargetTemperature = temperature; }
		public virtual void readPlatformTemperature() { }
		public virtual void readPlatformTemperature(int toolhead) { }
		public virtual void readAllPlatformTemperatures() { }
		public virtual double getPlatformTemperatureSetting() { return tool(-1).PlatformTargetTemperature; }

		public virtual void enableFan() { enableFan(-1); }
		public virtual void enableFan(int toolhead) { tool(toolhead).enableFan(); }
		public virtual void disableFan() { disableFan(-1); }
		public virtual void disableFan(int toolhead) { tool(toolhead).disableFan(); }

		public virtual void openValve() { openValve(-1); }
		public virtual void openValve(int toolhead) { tool(toolhead).openValve(); }
		public virtual void closeValve() { closeValve(-1); }
		public virtual void closeValve(int toolhead) { tool(toolhead).closeValve(); }

		public virtual void setAutomatedBuildPlatformRunning(bool state) { setAutomatedBuildPlatformRunning(state, -1); }
		public virtual void setAutomatedBuildPlatformRunning(bool state, int toolhead) { tool(toolhead).setAutomatedBuildPlatformRunning(state); }
		#endregion

		#region Interface extras
		/// <summary>
		/// LED, beep and SD capture calls are accepted and do nothing unless a driver overrides
		/// them.
		/// </summary>
		public virtual void setLedStrip(Color color, int effectId) { }
		public virtual void sendBeep(int frequencyHz, int durationMs, int effectId) { }
		public virtual void beginSDCapture(String filename) { }
		public virtual void endSDCapture() { }
		#endregion
	}
}
