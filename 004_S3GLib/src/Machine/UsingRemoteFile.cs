using System.Threading;
using S3GLib.Drivers;

namespace S3GLib.Machine
{
	/// <summary>
	/// Follows a build the machine plays back from its SD card: finished when the machine says so.
	/// </summary>
	public class UsingRemoteFile : MachineBuilder
	{
		private Driver driver;
		private bool done = false;

		public UsingRemoteFile(Driver driver)
		{
			this.driver = driver;
		}

		public bool finished() { return done; }

		public void runNext()
		{
			Thread.Sleep(100);
			done = driver.isFinished();
		}

		public int getLinesTotal() { return -1; }

		public int getLinesProcessed() { return -1; }

		public bool isInteractive() { return false; }

		public JobTarget getTarget() { return JobTarget.REMOTE_FILE; }
	}
}
