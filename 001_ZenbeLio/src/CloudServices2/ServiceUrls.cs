using System;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.ConfigurationPage.PrintLeveling;
using ZenbeLio.MatterControl.SlicerConfiguration;
using Newtonsoft.Json;

namespace CloudServices2
{
	public static class ServiceUrls
	{
		public static string Appspot { get; }

		public static string Ofs { get; }

		public static string Dfs { get; }

		public static string SyncSite { get; }

		public static string BruhaAuth = "https://accounts.example/api/v1/";

		public static string DfsRootUrl { get; }

		static ServiceUrls()
		{
			if (ZenbeLio.MatterControl.AppContext.Options.McwsTestEnvironment)
			{
				Appspot = "https://app-test.example/api/1/";
				Ofs = "https://ofs-test.example/api/1/";
				Dfs = "https://dfs-test.example/api/1/";
				SyncSite = "http://sync-test.example";
				DfsRootUrl = "https://dfs-test.example/";
			}
			else
			{
				Appspot = "https://app-prod.example/api/1/";
				Ofs = "https://ofs-prod.example/api/1/";
				Dfs = "https://dfs-prod.example/api/1/";
				SyncSite = "http://sync-prod.example";
				DfsRootUrl = "https://dfs-prod.example/";
			}
		}
	}
}
