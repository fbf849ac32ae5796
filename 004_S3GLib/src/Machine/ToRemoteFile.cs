using System;
using S3GLib.Drivers;
using S3GLib.Enum;
using S3GLib.GCode;

namespace S3GLib.Machine
{
	/// <summary>
	/// Builds a G-code source into a file on the machine's SD card: the machine captures the packets
	/// between beginCapture and endCapture instead of running them.
	/// </summary>
	public class ToRemoteFile : MachineBuilder
	{
		private Direct directBuilder;
		private SDCardCapture sdcc;

		public bool setupFailed = true;

		public ToRemoteFile(Driver driver, GCodeSource source, String remoteName)
		{
			sdcc = (SDCardCapture)driver;
			SDResponseCode code = sdcc.beginCapture(remoteName);
			if (code == SDResponseCode.SUCCESS)
			{
				directBuilder = new Direct(driver, source);
				setupFailed = false;
			}
			else
			{
				Base.logger.severe("Could not start writing " + remoteName + " to the SD card: " + code);
			}
		}

		public bool finished()
		{
			if (setupFailed)
			{
				return true;
			}
			if (!directBuilder.finished())
			{
				return false;
			}
			Base.logger.info("Wrote " + sdcc.endCapture() + " bytes to the SD card");
			return true;
		}

		public void runNext()
		{
			directBuilder?.runNext();
		}

		public int getLinesTotal() { return directBuilder == null ? -1 : directBuilder.getLinesTotal(); }

		public int getLinesProcessed() { return directBuilder == null ? -1 : directBuilder.getLinesProcessed(); }

		public bool isInteractive() { return false; }

		public JobTarget getTarget() { return JobTarget.REMOTE_FILE; }
	}
}
