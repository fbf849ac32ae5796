// Replacement for SharpConfig's Section: named settings in file order; asking for a missing one adds it empty.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SharpConfig
{
	public class Section : IEnumerable<Setting>
	{
		private readonly List<Setting> settings = new List<Setting>();

		public Section(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public Setting this[string name]
		{
			get
			{
				var setting = settings.FirstOrDefault(s => s.Name == name);
				if (setting == null)
				{
					setting = new Setting(name);
					settings.Add(setting);
				}

				return setting;
			}
		}

		public void Add(Setting setting) => settings.Add(setting);

		public IEnumerator<Setting> GetEnumerator() => settings.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
