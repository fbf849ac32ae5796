/*
 * Drives the cloud device calls end to end against a locally hosted service. It signs in a fresh
 * user and seeds the service's data under its lock. It then checks the public profile list and
 * download, the profile history, an older profile version and a device-status update. Two failures
 * follow: a route forced to answer 500, and a removed session. Each makes the call yield null, and
 * the second must also turn the cloud sync status to session expired.
 */
using System.Collections.Generic;
using System.Linq;
using CloudServices2;
using Newtonsoft.Json;
using WebServices;
using Xunit;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.SlicerConfiguration;
using static CloudPlugin.Tests.CloudHost;

namespace CloudPlugin.Tests
{
	public class WebServicesCallsTests
	{
		[Fact]
		public void C18_TheHostsCallsReturnWhatTheServiceHolds()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			var devices = MHWebServices.Instance.Devices;
			var publicProfile = new PrinterSettings { ID = "public", PrinterName = "Acme Mk1" };
			publicProfile.SetValue("temperature", "200");
			var version = new StandInData.ProfileVersion { Token = "version-" + user.Name, Sha1 = "sha", Content = JsonConvert.SerializeObject(new PrinterSettings { ID = "old", PrinterName = "Then" }), Date = "2020-01-01" };
			var printer = PrinterStatusTests.AddPrinter(user.Name, "calls-" + user.Name);
			// Server.Data is shared with the server's request threads, so all seeding and every
			// read of it happen under its lock.
			lock (Server.Data)
			{
				Server.Data.PublicProfiles["Acme"] = new Dictionary<string, object> { ["Mk1"] = new PublicDevice { DeviceToken = "public-mk1", ProfileToken = "p1" } };
				Server.Data.PublicProfileContents["public-mk1"] = JsonConvert.SerializeObject(publicProfile);
				// The version is tied to the device token the printer got when it was added, so
				// the history and version calls find it under that device.
				version.DeviceToken = printer.Settings.GetValue("device_token");
				Server.Data.Devices[version.DeviceToken].Versions.Add(version);
				Server.Data.ProfileVersions[version.Token] = version;
			}

			Assert.Equal("public-mk1", devices.GetPublicProfileList().Result["Acme"]["Mk1"].DeviceToken);
			var downloaded = devices.DownloadPublicProfileAsync("public-mk1").Result;
			Assert.Equal(("200", "public-mk1"), (downloaded.GetValue("temperature"), downloaded.OemLayer["oem_profile_token"]));

			Assert.Equal(new Dictionary<string, string> { ["2020-01-01"] = version.Token }, devices.GetPrinterProfileHistory(version.DeviceToken).Result);
			var info = new PrinterInfo { ID = printer.Settings.ID, DeviceToken = version.DeviceToken };
			var old = devices.GetPrinterProfileAsync(info, version.Token).Result;
			// The old content was saved with its own ID, yet the loaded profile takes the ID of
			// the PrinterInfo passed in.
			Assert.Equal(("Then", printer.Settings.ID), (old.PrinterName, old.ID));

			Assert.Equal("success", devices.UpdateDeviceStatusAsync(printer, "Connected", "Ready", false).Result["Status"]);
			lock (Server.Data)
			{
				Assert.Equal("Ready", Server.Data.Devices[version.DeviceToken].Description);
			}

			// a failed post: no answer
			lock (Server.Data)
			{
				// Every call to this route now answers 500 until the table is cleared, which the
				// finally block below always does.
				Server.Data.FailingRoutes["/api/1/device/update-device-status"] = 500;
			}

			try
			{
				Assert.Null(devices.UpdateDeviceStatusAsync(printer, "Connected", "Ready", false).Result);
			}
			finally
			{
				lock (Server.Data)
				{
					Server.Data.FailingRoutes.Clear();
				}
			}

			// an expired session: no answer, and the cloud sync shows why
			ApplicationController.Instance.ChangeCloudSyncStatus(true);
			lock (Server.Data)
			{
				Server.Data.Sessions.Remove(AuthenticationData.Instance.ActiveSessionKey);
			}

			Assert.Null(devices.GetPrinterProfileHistory(version.DeviceToken).Result);
			Pump(() => ApplicationController.Instance.CloudSyncStatus == (false, "Session Expired"), "the session-expired status");
		}
	}
}
