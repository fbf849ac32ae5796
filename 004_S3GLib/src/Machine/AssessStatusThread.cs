using System.Threading;

namespace S3GLib.Machine
{
	/// <summary>
	/// Asks the driver of a connected machine that is not building to assess its state, once a second.
	/// </summary>
	public class AssessStatusThread : S3GThread
	{
		private MachineThread machineThread;
		private int ticks = 0;

		public AssessStatusThread(MachineThread machineThread)
		{
			this.machineThread = machineThread;
		}

		public override void run()
		{
			while (!isStopRequested())
			{
				Thread.Sleep(100);
				if (++ticks % 10 == 0 && machineThread.isConnected() && !machineThread.getMachineState().isBuilding())
				{
					machineThread.getDriver().assessState();
				}
			}
		}

		public override void Dispose()
		{
			stop();
		}
	}
}
