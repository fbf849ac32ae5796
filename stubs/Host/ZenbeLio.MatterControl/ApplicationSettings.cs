// Plain stand-in for the host application's ApplicationSettings: named application values, kept in memory.
using System.Collections.Generic;

namespace ZenbeLio.MatterControl
{
	public class ApplicationSettings
	{
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>();

		public static ApplicationSettings Instance { get; } = new ApplicationSettings();

		/// <summary>The model file types the library shows.</summary>
		public static string LibraryFilterFileExtensions { get; } = "stl,amf,obj,3mf,mcx";

		public static string OpenPrintableFileParams { get; } = "STL, AMF, ZIP, GCODE|*.stl;*.amf;*.zip;*.gcode";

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
			}
		}

		public string GetClientToken() => get("ClientToken");

		public void SetClientToken(string clientToken) => set("ClientToken", clientToken);
	}
}
