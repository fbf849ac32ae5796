/*
 * Sets every service base URL once, in the static constructor: test or production hosts are chosen
 * from the McwsTestEnvironment option, and then, if MCWS_BASE_URL is set, all of them are rebuilt
 * from that one origin.
 */
using System;
using ZenbeLio.MatterControl;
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

		public static string Accounts { get; } = "https://accounts.service.example/api/v1/client/";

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

			// MCWS_BASE_URL (for example "http://127.0.0.1:5100/") points every service at one origin.
			string baseUrl = Environment.GetEnvironmentVariable("MCWS_BASE_URL");
			if (!string.IsNullOrEmpty(baseUrl))
			{
				baseUrl = baseUrl.TrimEnd('/') + "/";
				Appspot = Ofs = Dfs = baseUrl + "api/1/";
				// SyncSite has no trailing slash, matching the form of its default values.
				SyncSite = baseUrl.TrimEnd('/');
				DfsRootUrl = baseUrl;
				// BruhaAuth and Accounts are overridden only here; otherwise they keep their fixed
				// initial values.
				BruhaAuth = baseUrl + "api/v1/";
				Accounts = baseUrl + "api/v1/client/";
			}
		}
	}
}
