// Plain stand-in for the host application's PluginInfo (a plug-in's description).
namespace ZenbeLio.MatterControl.Extensibility
{
	public class PluginInfo
	{
		public string Name { get; set; }
		public string UUID { get; set; }
		public string About { get; set; }
		public string Developer { get; set; }
		public string Url { get; set; }
	}
}
