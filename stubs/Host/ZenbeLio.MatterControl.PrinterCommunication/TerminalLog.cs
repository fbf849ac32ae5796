// Plain stand-in for the host application's TerminalLog: the lines shown in a printer's terminal.
using System.Collections.Generic;

namespace ZenbeLio.MatterControl.PrinterCommunication
{
	public class TerminalLog
	{
		private readonly List<string> lines = new List<string>();

		public string[] Lines
		{
			get
			{
				lock (lines)
				{
					return lines.ToArray();
				}
			}
		}

		public void WriteLine(string line)
		{
			lock (lines)
			{
				lines.Add(line);
			}
		}
	}
}
