/*
 * Display, sound and progress commands that each act only on drivers that also implement
 * InteractiveDisplay. In run, the driver is cast with "as", and when the cast gives null the call
 * is skipped, so one command stream can go to any driver.
 */
using S3GLib.Drivers;

namespace S3GLib.Command
{
	/// <summary>Shows a message on the machine's display, optionally waiting for a button. A machine without a display skips it.</summary>
	public class DisplayMessage : DriverCommand
	{
		private double seconds;
		private string message;
		private bool buttonWait;

		public DisplayMessage(double seconds, string message, bool buttonWait)
		{
			this.seconds = seconds;
			this.message = message;
			this.buttonWait = buttonWait;
		}

		public void run(Driver driver)
		{
			(driver as InteractiveDisplay)?.displayMessage(seconds, message, buttonWait);
		}
	}

	public class PlaySong : DriverCommand
	{
		private int songId;

		public PlaySong(int songId) { this.songId = songId; }

		public void run(Driver driver) { (driver as InteractiveDisplay)?.playSong(songId); }
	}

	/// <summary>
	/// The percent is passed on unchecked; no range is enforced here.
	/// </summary>
	public class UpdateBuildPercent : DriverCommand
	{
		private int percent;

		public UpdateBuildPercent(int percent) { this.percent = percent; }

		public void run(Driver driver) { (driver as InteractiveDisplay)?.updateBuildPercent(percent); }
	}
}
