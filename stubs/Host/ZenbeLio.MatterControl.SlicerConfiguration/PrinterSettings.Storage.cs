// Plain stand-in for the host application's PrinterSettings: the JSON profile file of a printer in the profile store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public partial class PrinterSettings
	{
		/// <summary>The values the printer's maker set (its OEM profile).</summary>
		public Dictionary<string, string> OemLayer { get; set; } = new Dictionary<string, string>();

		[JsonProperty("UserLayer", ObjectCreationHandling = ObjectCreationHandling.Replace)]
		private Dictionary<string, string> UserLayer
		{
			get
			{
				lock (values)
				{
					return new Dictionary<string, string>(values);
				}
			}

			set
			{
				foreach (var pair in value)
				{
					SetValue(pair.Key, pair.Value);
				}
			}
		}

		public SettingsHelpers Helpers => new SettingsHelpers(this);

		public static PrinterSettings LoadFile(string path)
		{
			return JsonConvert.DeserializeObject<PrinterSettings>(File.ReadAllText(path));
		}

		/// <summary>
		/// Writes the profile file of the printer with this ID and records its SHA1 in the store; the
		/// settings of an open printer are the user's edit: its profile is marked dirty and
		/// ActiveProfileModified is raised.
		/// </summary>
		public void Save()
		{
			var profiles = ProfileManager.Instance;
			string path = profiles[ID]?.ProfilePath ?? Path.Combine(profiles.ProfilesDirectory, ID + ProfileManager.ProfileExtension);
			string json = JsonConvert.SerializeObject(this, Formatting.Indented);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, json);
			if (profiles[ID] is PrinterInfo printerInfo)
			{
				printerInfo.ContentSHA1 = Sha1(json);
				if (ApplicationController.Instance.ActivePrinters.Any(p => p.Settings == this))
				{
					printerInfo.IsDirty = true;
					profiles.Save();
					ApplicationController.Instance.ActiveProfileModified.CallEvents(this, EventArgs.Empty);
				}
			}
		}

		public class SettingsHelpers
		{
			private readonly PrinterSettings settings;

			public SettingsHelpers(PrinterSettings settings)
			{
				this.settings = settings;
			}

			/// <summary>The temperature setting of the extruder (temperature, temperature1, ...).</summary>
			public double ExtruderTargetTemperature(int extruderIndex)
			{
				return settings.GetValue<double>(extruderIndex == 0 ? "temperature" : "temperature" + extruderIndex);
			}
		}

		private static string Sha1(string text)
		{
			using (var sha1 = SHA1.Create())
			{
				return System.BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
			}
		}
	}
}
