// Plain stand-in for the host application's AggContext (the platform: operating system and file dialogs).
using System.Runtime.InteropServices;

namespace ZenbeLio.Agg.Platform
{
	public enum OSType
	{
		Unknown, Windows, Mac, X11, Other, Android
	}

	public static class AggContext
	{
		public static OSType OperatingSystem { get; } =
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OSType.Windows
			: RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OSType.Mac
			: RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OSType.X11
			: OSType.Other;

		public static FileDialogProvider FileDialogs { get; } = new FileDialogProvider();
	}
}
