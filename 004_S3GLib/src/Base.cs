using System;

namespace S3GLib
{
	/// <summary>
	/// Library-wide services: the levelled logger.
	/// </summary>
	public static class Base
	{
		public static readonly Logger logger = new Logger();
	}

	public enum LogLevel { FINEST, FINER, FINE, INFO, WARNING, SEVERE, OFF }

	/// <summary>
	/// Writes each message at or above <see cref="Level"/> to <see cref="Output"/> (standard error by default).
	/// </summary>
	public class Logger
	{
		public LogLevel Level = LogLevel.WARNING;
		public System.IO.TextWriter Output = Console.Error;
		private readonly object sync = new object();

		private void write(LogLevel level, string message)
		{
			if (level < Level || Output == null)
				return;
			lock (sync)
			{
				Output.WriteLine("[S3GLib " + level + "] " + message);
			}
		}

		public void log(string message) { write(LogLevel.INFO, message); }
		public void info(string message) { write(LogLevel.INFO, message); }
		public void warning(string message) { write(LogLevel.WARNING, message); }
		public void severe(string message) { write(LogLevel.SEVERE, message); }
		public void fine(string message) { write(LogLevel.FINE, message); }
		public void finer(string message) { write(LogLevel.FINER, message); }
		public void finest(string message) { write(LogLevel.FINEST, message); }
	}
}
