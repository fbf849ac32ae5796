// Plain stand-in for the host application's PrinterSettings: a printer's named setting values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public partial class PrinterSettings
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public string ID { get; set; }

		public string PrinterName { get; set; }

		public int ExtruderCount { get; set; } = 1;

		public bool PrinterSelected => !string.IsNullOrEmpty(ID);

		/// <summary>The value of a setting; "" when it is not set.</summary>
		public string GetValue(string settingsKey)
		{
			lock (values)
			{
				// This stub looks only at values set on this object, so a key that was never set
				// gives "". The host's settings instead fall back through their layers to each
				// setting's default value.
				return values.TryGetValue(settingsKey, out string value) ? value : "";
			}
		}

		public T GetValue<T>(string settingsKey)
		{
			string value = GetValue(settingsKey);
			if (typeof(T) == typeof(bool))
			{
				return (T)(object)(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
			}

			if (value == "" && typeof(T) != typeof(string))
			{
				return default;
			}

			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public void SetValue(string settingsKey, string settingsValue)
		{
			lock (values)
			{
				values[settingsKey] = settingsValue;
			}
		}
	}
}
