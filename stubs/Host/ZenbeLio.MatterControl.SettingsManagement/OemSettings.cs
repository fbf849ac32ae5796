// Plain stand-in for the host application's OemSettings: the public (maker) printer profiles, which nothing here reads, so a reload has nothing to load.
using System.Threading.Tasks;

namespace ZenbeLio.MatterControl.SettingsManagement
{
	public class OemSettings
	{
		public static OemSettings Instance { get; } = new OemSettings();

		public Task ReloadOemProfiles() => Task.CompletedTask;
	}
}
