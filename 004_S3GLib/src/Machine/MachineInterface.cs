namespace S3GLib.Machine
{
	/// <summary>A machine as its events name it.</summary>
	public interface MachineInterface
	{
	}

	/// <summary>Listens to a machine's state changes.</summary>
	public interface MachineListener
	{
		void machineStateChanged(MachineStateChangeEvent evt);
	}
}
