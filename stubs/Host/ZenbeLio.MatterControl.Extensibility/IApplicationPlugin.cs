// Plain stand-in for the host application's IApplicationPlugin: what the host calls on each plug-in it loads.
namespace ZenbeLio.MatterControl.Extensibility
{
	public interface IApplicationPlugin
	{
		PluginInfo MetaData { get; }

		void Initialize();
	}
}
