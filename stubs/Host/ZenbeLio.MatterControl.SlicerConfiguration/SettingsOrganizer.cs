// Plain stand-in for the host application's SettingsOrganizer (how settings are grouped; nothing of it is called here).
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class SettingsOrganizer
	{
	}
}
