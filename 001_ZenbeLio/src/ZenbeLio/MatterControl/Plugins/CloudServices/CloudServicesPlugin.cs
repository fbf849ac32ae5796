using ZenbeLio.MatterControl.Extensibility;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	/// <summary>
	/// Application plugin that starts the cloud services the other parts of this plugin rely on.
	/// </summary>
	public class CloudServicesPlugin : IApplicationPlugin
	{
		public PluginInfo MetaData { get; } = new PluginInfo()
		{
			Name = "MatterControl Cloud Services",
			UUID = "336afe80-66c4-12e3-949a-0801400c7a67",
			About = "A plugin that syncs printer profiles and the library with the cloud services.",
			Developer = "Northwind Labs",
			Url = "https://www.northwind.example"
		};

		/// <summary>
		/// The printer profile sync, started by Initialize.
		/// </summary>
		internal static ProfileSyncService ProfileSyncService { get; private set; }

		/// <summary>
		/// Whether a permission key is one this plugin grants features for.
		/// </summary>
		public static bool KnowPermission(string permissionKey)
		{
			return false;
		}

		public void Initialize()
		{
			ProfileSyncService = new ProfileSyncService();
		}
	}
}
