using System.Collections.Generic;
using S3GLib.Command;
using S3GLib.Drivers;
using S3GLib.Except;
using S3GLib.GCode;

namespace S3GLib.Machine
{
	/// <summary>
	/// Builds a G-code source on a driver: each step parses the next line into driver commands
	/// and runs them. A command the machine can't take yet (RetryException) is run again at the next step.
	/// </summary>
	public class Direct : MachineBuilder
	{
		private Driver driver;
		private GCodeParser parser = new GCodeParser();
		private Queue<DriverCommand> pending = new Queue<DriverCommand>();
		private IEnumerator<string> lines;
		private bool sourceDone = false;
		private int linesProcessed = 0;
		private int linesTotal;

		public Direct(Driver driver, GCodeSource source)
		{
			this.driver = driver;
			linesTotal = source.getLineCount();
			lines = source.GetEnumerator();
			parser.init(driver);
		}

		public bool finished()
		{
			return sourceDone && pending.Count == 0;
		}

		public void runNext()
		{
			if (pending.Count == 0)
			{
				if (sourceDone || !lines.MoveNext())
				{
					sourceDone = true;
					return;
				}
				parser.parse(lines.Current, pending);
				linesProcessed++;
			}

			while (pending.Count > 0)
			{
				try
				{
					pending.Peek().run(driver);
				}
				catch (RetryException)
				{
					return;
				}
				pending.Dequeue();
			}
		}

		public int getLinesTotal() { return linesTotal; }

		public int getLinesProcessed() { return linesProcessed; }

		public bool isInteractive() { return false; }

		public JobTarget getTarget() { return JobTarget.MACHINE; }
	}
}
