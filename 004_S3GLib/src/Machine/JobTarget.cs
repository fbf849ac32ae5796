namespace S3GLib.Machine
{
	/// <summary>Where a build goes: nowhere yet, the connected machine, or a local file.</summary>
	public enum JobTarget { NONE, MACHINE, FILE }
}
