// Plain stand-in for the host application's ApplicationController (the one application object).
namespace ZenbeLio.MatterControl
{
	public partial class ApplicationController
	{
		public static ApplicationController Instance { get; } = new ApplicationController();

		public ThemeConfig Theme { get; set; } = new ThemeConfig();
	}
}
