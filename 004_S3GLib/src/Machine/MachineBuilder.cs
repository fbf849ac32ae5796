namespace S3GLib.Machine
{
	/// <summary>
	/// Runs a build one step at a time on the machine thread.
	/// </summary>
	public interface MachineBuilder
	{
		bool finished();
		void runNext();
		int getLinesTotal();
		int getLinesProcessed();
		bool isInteractive();
		JobTarget getTarget();
	}
}
