using System;

namespace S3GLib.Except
{
	/// <summary>
	/// A command asks the build to stop here.
	/// </summary>
	public class StopException : Exception
	{
		public StopException(string message) : base(message) { }
	}
}
