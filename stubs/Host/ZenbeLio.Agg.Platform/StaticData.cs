// Plain stand-in for the host application's StaticData: the folder of the shipped data files (a setting: RootPath or ZENBELIO_STATIC_DATA_PATH) and its icons.
using System;
using System.IO;
using ZenbeLio.Agg.Image;

namespace ZenbeLio.Agg.Platform
{
	public class StaticData
	{
		public static StaticData Instance { get; } = new StaticData();

		public static string RootPath { get; set; } =
			Environment.GetEnvironmentVariable("ZENBELIO_STATIC_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "StaticData");

		public System.IO.Stream OpenStream(string path) => File.OpenRead(Path.Combine(RootPath, path));

		/// <summary>Icons are blank placeholders of the asked size.</summary>
		public ImageBuffer LoadIcon(string path, int width, int height, bool invertIcons = false) => new ImageBuffer(width, height);
	}
}
