using S3GLib.Drivers;

namespace S3GLib.Command
{
	/// <summary>
	/// One action for a driver, made by the G-code parser or by a caller of Machine.runCommand.
	/// run may throw RetryException when the machine can't take it yet.
	/// </summary>
	public interface DriverCommand
	{
		void run(Driver driver);
	}
}
