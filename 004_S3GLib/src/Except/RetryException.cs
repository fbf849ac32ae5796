using System;

namespace S3GLib.Except
{
	/// <summary>
	/// The board could not take the command now (buffer full, packet timed out): send the same command again later.
	/// </summary>
	public class RetryException : Exception
	{
		public RetryException() : base("Retry the command later") { }
	}
}
