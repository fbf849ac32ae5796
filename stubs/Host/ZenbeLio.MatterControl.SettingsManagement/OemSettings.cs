// Plain stand-in for the host application's OemSettings: the public (maker) printer profiles, fetched through a hook a plug-in sets and cached.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.SettingsManagement
{
	public class OemSettings
	{
		public static OemSettings Instance { get; } = new OemSettings();

		/// <summary>Where the public profile list comes from (a plug-in's web call); null keeps the cached list.</summary>
		public Func<Task<OemProfileDictionary>> FetchPublicProfiles { get; set; }

		public OemProfileDictionary OemProfiles { get; private set; } = new OemProfileDictionary();

		public async Task ReloadOemProfiles()
		{
			string cachePath = ApplicationController.CacheablePath("public-profiles", "oemprofiles.json");
			var fetched = FetchPublicProfiles == null ? null : await FetchPublicProfiles();
			if (fetched != null)
			{
				File.WriteAllText(cachePath, JsonConvert.SerializeObject(fetched));
			}

			if (File.Exists(cachePath))
			{
				OemProfiles = JsonConvert.DeserializeObject<OemProfileDictionary>(File.ReadAllText(cachePath));
			}
		}
	}
}
