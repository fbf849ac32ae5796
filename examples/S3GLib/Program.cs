/*
 * Converts a G-code file to .x3g: it estimates the source, starts the build to file, then blocks
 * until the machine thread raises FileSaveFinished or five minutes pass. The progress event
 * supplies the estimate and the line count that are printed at the end.
 */
using System;
using System.IO;
using System.Threading;
using S3GLib.Enum;
using S3GLib.GCode;
using S3GLib.Machine;

namespace S3GLib.Example
{
	/// <summary>
	/// Converts a G-code file to an .x3g file on the built-in machine and prints the estimated build time.
	/// Usage: FILE.gcode [OUT.x3g]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: S3GLibExample FILE.gcode [OUT.x3g]");
				return 2;
			}
			string output = args.Length > 1 ? args[1] : Path.ChangeExtension(args[0], ".x3g");

			S3GLib.Machine.Machine machine = new S3GLib.Machine.Machine();
			double estimated = 0;
			int lines = 0;
			ManualResetEventSlim saved = new ManualResetEventSlim();
			// The handler stores the values from the last progress event, which are read only
			// after the wait.
			machine.MachineProgressChanged += (s, e) => { estimated = e.getEstimated(); lines = e.getLines(); };
			machine.machineThread.FileSaveFinished += path => saved.Set();

			GCodeSource source = GCodeSource.fromFile(args[0]);
			machine.estimate(source);
			machine.buildToFile(source, output);
			bool finished = saved.Wait(TimeSpan.FromMinutes(5));
			// The machine type is read before dispose, and the machine is disposed on both the
			// success and the failure path.
			MachineType type = machine.getMachineType();
			machine.dispose();
			if (!finished || !File.Exists(output))
			{
				Console.Error.WriteLine("The conversion did not finish.");
				return 1;
			}

			Console.WriteLine("Machine: " + type + ", " + lines + " lines converted");
			Console.WriteLine("Wrote " + output + " (" + new FileInfo(output).Length + " bytes)");
			Console.WriteLine("Estimated build time: " + S3GLib.Drivers.EstimationDriver.getBuildTimestring(estimated));
			return 0;
		}
	}
}
