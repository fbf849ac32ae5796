// Plain stand-in for the host application's AppContext: its theme, start options and platform services (camera).
using System;

namespace ZenbeLio.MatterControl
{
	public static class AppContext
	{
		public static ThemeConfig Theme => ApplicationController.Instance.Theme;

		public static StartupOptions Options { get; } = new StartupOptions();

		public static PlatformFeatures Platform { get; } = new PlatformFeatures();

		public class StartupOptions
		{
			public bool McwsTestEnvironment { get; set; }
		}

		/// <summary>The camera: TakePhoto writes an image file (a bare name in the working folder) and raises PictureTaken.</summary>
		public class PlatformFeatures
		{
			public event EventHandler PictureTaken;

			public bool CameraInUseByExternalProcess { get; set; }

			public void TakePhoto(string imageFileName)
			{
				var path = System.IO.Path.GetFullPath(imageFileName);
				System.IO.File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
				PictureTaken?.Invoke(path, EventArgs.Empty);
			}
		}
	}
}
