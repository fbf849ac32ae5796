using System;
using System.Collections.Generic;
using System.Xml;
using S3GLib.Enum;
using S3GLib.Machine;
using S3GLib.Point;

namespace S3GLib.Drivers
{
	/// <summary>
	/// A machine driver: turns driver calls into machine actions (or, for an estimator, into time).
	/// </summary>
	public interface Driver
	{
		void loadXML(XmlNode node);
		MachineModel getMachine();

		void initialize();
		void uninitialize();
		bool isInitialized();
		void reset();
		void stop(bool abort);
		void dispose();
		bool hasError();
		DriverError getError();
		bool isFinished();
		void assessState();

		Point5d getCurrentPosition(bool forceUpdate);
		void setCurrentPosition(Point5d p);
		void invalidatePosition();
		void queuePoint(Point5d p, double feedrate);
		void homeAxes(List<AxisId> axes, bool positive, double feedrate);
		void delay(long millis);
		void storeHomePositions(List<AxisId> axes);
		void recallHomePositions(List<AxisId> axes);
		void enableDrives();
		void disableDrives();
		void setStepperVoltage(int stepperId, int referenceValue);
		void setAccelerationToggle(bool on);
		void pauseAtZPos(double zpos);

		void selectTool(int toolIndex);
		void requestToolChange(int toolhead, int timeout);
		void setTemperature(double temperature, int toolhead);
		void readTemperature();
		void setPlatformTemperature(double temperature, int toolhead);
		void enableMotor(int toolhead);
		void disableMotor(int toolhead);
		void setMotorRPM(double rpm, int toolhead);
		void setMotorSpeedPWM(int pwm, int toolhead);
		void enableSpindle(int toolhead);
		void disableSpindle(int toolhead);
		void setSpindleRPM(double rpm, int toolhead);
		void enableFan(int toolhead);
		void disableFan(int toolhead);
		void openValve(int toolhead);
		void closeValve(int toolhead);
		void sendBeep(int frequencyHz, int durationMs, int effectId);
	}

	/// <summary>Marks a driver whose state can be queried from outside the machine thread.</summary>
	public interface DriverQueryInterface
	{
	}

	/// <summary>Parameters kept in the board's onboard memory.</summary>
	public interface OnboardParameters
	{
		String getMachineName();
	}

	/// <summary>A driver that can capture its packets to a local file, or to a file on the machine's SD card, and play those back.</summary>
	public interface SDCardCapture
	{
		void beginFileCapture(String path);
		void endFileCapture();
		SDResponseCode beginCapture(String filename);
		int endCapture();
		SDResponseCode playback(String filename);
	}

	/// <summary>A machine with a display and buttons.</summary>
	public interface InteractiveDisplay
	{
		void displayMessage(double seconds, String message, bool buttonWait);
		void playSong(int songId);
		void updateBuildPercent(int percentDone);
	}

	/// <summary>An error a driver met; disconnected tells whether the link is gone.</summary>
	public class DriverError
	{
		private String message;
		private bool disconnected;

		public DriverError(String message, bool disconnected)
		{
			this.message = message;
			this.disconnected = disconnected;
		}

		public String getMessage() { return message; }
		public bool getDisconnected() { return disconnected; }
	}

	public class CommunicationStatistics
	{
		public int packetCount;
		public int sentPacketCount;
		public int packetFailureCount;
		public int packetRetryCount;
		public int noiseByteCount;
	}

	public class ExtraFeatures
	{
		public bool swapMotorController;
		public int heaterChannel;
		public int hbpChannel;
		public int abpChannel;
	}

	public class BackoffParameters
	{
		public int forwardMs;
		public int stopMs;
		public int reverseMs;
		public int triggerMs;
	}

	public class PIDParameters
	{
		public float p;
		public float i;
		public float d;
	}
}
