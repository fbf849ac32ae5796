using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace S3GLib.GCode
{
	/// <summary>
	/// The lines of a G-code program, read in order; warm-up and cool-down lines can be put around them.
	/// </summary>
	public class GCodeSource : IEnumerable<string>
	{
		private List<string> lines;

		public GCodeSource(IEnumerable<string> lines)
		{
			this.lines = new List<string>(lines);
		}

		/// <summary>The lines of a G-code file.</summary>
		public static GCodeSource fromFile(string path)
		{
			return new GCodeSource(File.ReadAllLines(path));
		}

		public int getLineCount() { return lines.Count; }

		public void Insert(List<string> newLines, int index)
		{
			lines.InsertRange(index, newLines);
		}

		public void Append(List<string> newLines)
		{
			lines.AddRange(newLines);
		}

		/// <summary>Starts the source again from its first line: every enumeration reads it whole.</summary>
		public void Reset()
		{
		}

		public IEnumerator<string> GetEnumerator()
		{
			return lines.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
