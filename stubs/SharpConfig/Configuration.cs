// Replacement for SharpConfig's Configuration: an INI file of key = value lines, with settings before any [section] in the default section.
// Only lines that start with # or ; are comments: # and ; inside a value stay part of it.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SharpConfig
{
	public class Configuration : IEnumerable<Section>
	{
		public const string DefaultSectionName = "$SharpConfigDefaultSection";

		private readonly List<Section> sections = new List<Section> { new Section(DefaultSectionName) };

		public Section DefaultSection => sections[0];

		public Section this[string name]
		{
			get
			{
				var section = sections.FirstOrDefault(s => s.Name == name);
				if (section == null)
				{
					section = new Section(name);
					sections.Add(section);
				}

				return section;
			}
		}

		public static Configuration LoadFromFile(string path)
		{
			var configuration = new Configuration();
			var section = configuration.DefaultSection;
			foreach (var rawLine in File.ReadAllLines(path))
			{
				var line = rawLine.Trim();
				if (line == "" || line.StartsWith("#") || line.StartsWith(";"))
				{
					continue;
				}

				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = configuration[line.Substring(1, line.Length - 2).Trim()];
					continue;
				}

				int equals = line.IndexOf('=');
				// A line that is neither a comment nor a section and has no name before an '=' is
				// skipped here without notice, unlike SharpConfig, which throws a parser error for
				// it.
				if (equals > 0)
				{
					section.Add(new Setting(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
				}
			}

			return configuration;
		}

		public void SaveToFile(string path)
		{
			var text = new StringBuilder();
			foreach (var section in sections)
			{
				if (section != DefaultSection)
				{
					text.Append('[').Append(section.Name).Append("]\n");
				}

				foreach (var setting in section)
				{
					text.Append(setting.Name).Append(" = ").Append(setting.RawValue).Append('\n');
				}
			}

			File.WriteAllText(path, text.ToString());
		}

		public IEnumerator<Section> GetEnumerator() => sections.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
