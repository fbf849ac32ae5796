// Plain stand-in for the host application's OemSettings: the public (maker) printer profiles, read from their cache file.
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.SettingsManagement
{
	public class OemSettings
	{
		public static OemSettings Instance { get; } = new OemSettings();

		public OemProfileDictionary OemProfiles { get; private set; } = new OemProfileDictionary();

		public Task ReloadOemProfiles()
		{
			string cachePath = ApplicationController.CacheablePath("public-profiles", "oemprofiles.json");
			if (File.Exists(cachePath))
			{
				OemProfiles = JsonConvert.DeserializeObject<OemProfileDictionary>(File.ReadAllText(cachePath));
			}

			return Task.CompletedTask;
		}
	}
}
