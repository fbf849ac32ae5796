/*
 * Initialize subscribes to ManualPrinterControls.AddPluginControls, so each time that event fires,
 * the printer's manual controls get a firmware update section built with the application theme.
 */
using ZenbeLio.MatterControl.Extensibility;

namespace ZenbeLio.MatterControl.Plugins.MarlinFirmwareUpdatePlugin
{
	public class MarlinFirmwareUpdatePlugin : IApplicationPlugin
	{
		public PluginInfo MetaData { get; } = new PluginInfo()
		{
			Name = "Firmware Updater",
			UUID = "336afe80-66c4-11e3-949a-0800200c9a67",
			About = "A plugin that checks for RoBo 3D firmware updates.",
			Developer = "ZenbeLio, Inc.",
			Url = "https://www.zenbelio.example"
		};

		public void Initialize()
		{
			ManualPrinterControls.AddPluginControls += (s, e) =>
			{
				e.AddPluginWidget(FirmwareUpdateControls.CreateSection(
					e.Printer,
					ApplicationController.Instance.Theme));
			};
		}
	}
}
