// Plain stand-in for the host application's GCodeFile: a loaded G-code file's lines and totals.
using System.Collections.Generic;

namespace MatterControl.Printing
{
	public abstract class GCodeFile
	{
		public List<string> Lines { get; } = new List<string>();

		public int LineCount => Lines.Count;

		/// <summary>Changes from one tool to another.</summary>
		public int ToolChanges { get; protected set; }

		/// <summary>The time the moves take at their feed rates.</summary>
		public double TotalSecondsInPrint { get; protected set; }
	}
}
