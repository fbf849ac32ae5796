// Plain stand-in for the host application's MatterControlApplication: where its web services are.
using System;

namespace ZenbeLio.MatterControl.VersionManagement
{
	public static class MatterControlApplication
	{
		/// <summary>The web services' base address, without a trailing '/'; MCWS_BASE_URL points it at this machine.</summary>
		public static string MCWSBaseUri =>
			(Environment.GetEnvironmentVariable("MCWS_BASE_URL") ?? "https://services.zenbelio.example").TrimEnd('/');
	}
}
