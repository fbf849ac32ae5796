// Plain stand-in for the host application's UserSettings: the user's named values, kept in a JSON file in the user data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ZenbeLio.MatterControl.DataStorage;

namespace ZenbeLio.MatterControl
{
	public class UserSettings
	{
		private readonly Dictionary<string, string> settings;

		private UserSettings()
		{
			settings = File.Exists(SettingsPath)
				? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingsPath))
				: new Dictionary<string, string>();
		}

		public static UserSettings Instance { get; } = new UserSettings();

		private static string SettingsPath => Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "usersettings.json");

		public event EventHandler<ZenbeLio.Agg.UI.StringEventArgs> SettingChanged;

		public string get(string key)
		{
			lock (settings)
			{
				return settings.TryGetValue(key, out string value) ? value : null;
			}
		}

		public void set(string key, string value)
		{
			lock (settings)
			{
				settings[key] = value;
				Directory.CreateDirectory(ApplicationDataStorage.ApplicationUserDataPath);
				File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings));
			}

			SettingChanged?.Invoke(this, new ZenbeLio.Agg.UI.StringEventArgs(key));
		}

		public T GetValue<T>(string key, T defaultValue = default)
		{
			var value = get(key);
			if (typeof(T) == typeof(bool) && (value == "1" || value == "0"))
			{
				return (T)(object)(value == "1");
			}

			return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
