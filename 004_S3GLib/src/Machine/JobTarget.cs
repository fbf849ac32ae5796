namespace S3GLib.Machine
{
	/// <summary>Where a build goes: nowhere yet, the connected machine, a local file, or a file on the machine's SD card.</summary>
	public enum JobTarget { NONE, MACHINE, FILE, REMOTE_FILE }
}
