// Plain stand-in for the host application's VersionInfo (the build's version and project token).
namespace ZenbeLio.MatterControl
{
	public class VersionInfo
	{
		public static VersionInfo Instance { get; } = new VersionInfo();

		public string ProjectToken { get; set; } = "standin-project";

		public string GetProjectToken() => ProjectToken;
	}
}
