// Plain stand-in for the host application's ApplicationDataStorage: the install folder and the user data folder.
// Both come from settings a run or test can set: the properties, or the environment variables
// ZENBELIO_APPLICATION_PATH and ZENBELIO_USER_DATA_PATH.
using System;
using System.IO;

namespace ZenbeLio.MatterControl.DataStorage
{
	public class ApplicationDataStorage
	{
		public static ApplicationDataStorage Instance { get; } = new ApplicationDataStorage();

		/// <summary>The install folder, where the host's helper programs (avrdude, CuraEngine) lie.</summary>
		public string ApplicationPath { get; set; } =
			Environment.GetEnvironmentVariable("ZENBELIO_APPLICATION_PATH") ?? System.AppContext.BaseDirectory;

		/// <summary>Temporary files, inside the user data folder (made when first asked for).</summary>
		public string CacheDirectory => Directory.CreateDirectory(Path.Combine(ApplicationUserDataPath, "data", "temp", "cache")).FullName;

		/// <summary>The library's files, inside the user data folder.</summary>
		public string ApplicationLibraryDataPath => Path.Combine(ApplicationUserDataPath, "Library");

		/// <summary>The scene assets (meshes by their SHA1), inside the library folder.</summary>
		public string LibraryAssetsPath => Directory.CreateDirectory(Path.Combine(ApplicationLibraryDataPath, "Assets")).FullName;

		public static string ApplicationUserDataPath { get; set; } =
			Environment.GetEnvironmentVariable("ZENBELIO_USER_DATA_PATH")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenbeLio");
	}
}
