// Plain stand-in for the host application's Application settings (whether the program may use the network).
namespace ZenbeLio.MatterControl
{
	public static class Application
	{
		public static bool EnableNetworkTraffic { get; set; } = true;
	}
}
