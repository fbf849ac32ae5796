// Plain stand-in for the host application's SettingsKey: the names of printer settings.
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public static class SettingsKey
	{
		public const string backup_firmware_before_update = nameof(backup_firmware_before_update);
		public const string clear_bed_gcode = nameof(clear_bed_gcode);
		public const string com_port = nameof(com_port);
		public const string device_token = nameof(device_token);
		public const string make = nameof(make);
		public const string model = nameof(model);
	}
}
