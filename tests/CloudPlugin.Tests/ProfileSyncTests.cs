/*
 * Tests the printer profile sync that runs at sign-in between the user's profile store from
 * ProfileManager and the devices in Server.Data. AddDevice registers a device and, when it is
 * given profile JSON, one profile version whose Sha1 becomes the active one. Each test writes
 * local profile files and PrinterInfo entries, signs in, and then compares the two sides: a
 * changed remote profile is downloaded unless the local one is dirty, a local printer is
 * registered, a deleted device's profile is dropped, and a later local edit is uploaded.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WebServices;
using Xunit;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.SlicerConfiguration;
using static CloudPlugin.Tests.CloudHost;

namespace CloudPlugin.Tests
{
	public class ProfileSyncTests
	{
		private static StandInData.Device AddDevice(string user, string shortId, bool deleted, string profileJson = null)
		{
			// The token "token-" plus shortId is what local PrinterInfo entries use to refer to
			// the device.
			var device = new StandInData.Device { Token = "token-" + shortId, ShortID = shortId, Owner = user, Name = "Printer " + shortId, Make = "Acme", Model = "Mk1", IsDeleted = deleted };
			// Without JSON the device has no versions and no active Sha1.
			if (profileJson != null)
			{
				var version = new StandInData.ProfileVersion { Token = "version-" + shortId, DeviceToken = device.Token, Sha1 = "sha-" + shortId, Content = profileJson, Date = StandInData.Now() };
				device.Versions.Add(version);
				device.ActiveProfileSha1 = version.Sha1;
				// Each version is also indexed by its token in ProfileVersions.
				Server.Data.ProfileVersions[version.Token] = version;
			}

			Server.Data.Devices[device.Token] = device;
			return device;
		}

		[Fact]
		public void AChangedProfileIsDownloadedUnlessItIsDirtyThenItIsUploaded()
		{
			var user = Start();
			var store = ProfileManager.Load(user.Name);
			Directory.CreateDirectory(store.ProfilesDirectory);
			var changed = AddDevice(user.Name, "changed-" + user.Name, false, JsonConvert.SerializeObject(new PrinterSettings { ID = "x", PrinterName = "Changed" }));
			var dirty = AddDevice(user.Name, "dirty-" + user.Name, false, "{}");
			// Both local profiles set temperature 190 and claim ContentSHA1 "sha-local", which
			// differs from each device's active Sha1; they differ only in IsDirty, which decides
			// whether the sync downloads or uploads.
			foreach (var (device, dirtyProfile) in new[] { (changed, false), (dirty, true) })
			{
				var settings = new PrinterSettings { ID = device.ShortID };
				settings.SetValue("temperature", "190");
				File.WriteAllText(Path.Combine(store.ProfilesDirectory, device.ShortID + ".printer"), JsonConvert.SerializeObject(settings));
				store.Profiles.Add(new PrinterInfo { ID = device.ShortID, Name = "Local", DeviceToken = device.Token, ContentSHA1 = "sha-local", IsDirty = dirtyProfile });
			}

			store.Save();
			SignIn(user.Name, user.Password);

			var downloaded = ProfileManager.Instance[changed.ShortID];
			Assert.Equal(("Printer " + changed.ShortID, "sha-" + changed.ShortID), (downloaded.Name, downloaded.ContentSHA1));
			// The downloaded settings never set temperature, so reading it gives an empty string,
			// which shows that the local file was replaced.
			Assert.Equal("", ProfileManager.Instance.LoadSettingsWithoutRecovery(changed.ShortID).GetValue("temperature"));
			Assert.False(ProfileManager.Instance[dirty.ShortID].IsDirty);
			// The dirty profile was uploaded as a second version carrying the local 190, and its
			// dirty flag was cleared.
			Assert.Equal(2, dirty.Versions.Count);
			Assert.Equal("190", JsonConvert.DeserializeObject<PrinterSettings>(dirty.Versions.Last().Content).GetValue("temperature"));
		}

		[Fact]
		public void C13_ALocalPrinterIsRegisteredAndUploaded()
		{
			var user = Start();
			var store = ProfileManager.Load(user.Name);
			Directory.CreateDirectory(store.ProfilesDirectory);
			var localSettings = new PrinterSettings { ID = "local-1", PrinterName = "Local One" };
			localSettings.SetValue("temperature", "205");
			File.WriteAllText(Path.Combine(store.ProfilesDirectory, "local-1.printer"), JsonConvert.SerializeObject(localSettings));
			store.Profiles.Add(new PrinterInfo { ID = "local-1", Name = "Local One", Make = "Acme", Model = "Mk1", ContentSHA1 = "sha-local" });

			SignIn(user.Name, user.Password);

			var uploaded = ProfileManager.Instance.Profiles.Single(p => p.Name == "Local One");
			var device = Server.Data.Devices[uploaded.DeviceToken];
			// The registered device takes the local profile's ID as its ShortID, and the uploaded
			// version keeps the local ContentSHA1 as the active one.
			Assert.Equal(uploaded.ID, device.ShortID);
			Assert.Equal("205", JsonConvert.DeserializeObject<PrinterSettings>(device.Versions.Single().Content).GetValue("temperature"));
			Assert.Equal("sha-local", device.ActiveProfileSha1);
		}

		[Fact]
		public void C13_ServicePrintersAreDownloadedOrRemovedAndAUsersEditGoesUp()
		{
			var user = Start();
			var store = ProfileManager.Load(user.Name);
			// The device is marked deleted on the server but still listed locally, so the sync
			// must remove the local entry; the null check below confirms this.
			var gone = AddDevice(user.Name, "gone-" + user.Name, true);
			store.Profiles.Add(new PrinterInfo { ID = gone.ShortID, Name = gone.Name, DeviceToken = gone.Token });
			var remoteSettings = new PrinterSettings { ID = "remote", PrinterName = "Remote Two" };
			remoteSettings.SetValue("temperature", "215");
			var remote = AddDevice(user.Name, "remote-" + user.Name, false, JsonConvert.SerializeObject(remoteSettings));

			SignIn(user.Name, user.Password);

			var profiles = ProfileManager.Instance;
			Assert.Null(profiles[gone.ShortID]);
			Assert.Equal("215", profiles.LoadSettingsWithoutRecovery(remote.ShortID).GetValue("temperature"));

			// the store on disk lists exactly the printers the sync left
			Assert.Equal(new[] { remote.ShortID }, ProfileManager.Load(user.Name).Profiles.Select(p => p.ID));

			// a setting changed and saved on the open printer goes up at the next sync and stays
			var printer = new PrinterConfig(profiles.LoadSettingsWithoutRecovery(remote.ShortID));
			ApplicationController.Instance.ActivePrinters.Add(printer);
			printer.Settings.SetValue("temperature", "230");
			printer.Settings.Save();
			// The edit goes up at the next sync rather than at once, so this wait is given a
			// longer limit; the remote versions are read under the lock on Server.Data.
			Pump(() => { lock (Server.Data) { return remote.Versions.Count == 2; } }, "the edit to reach the service", 45000);
			Assert.Equal("230", JsonConvert.DeserializeObject<PrinterSettings>(remote.Versions.Last().Content).GetValue("temperature"));
			Assert.Equal("230", ProfileManager.Instance.LoadSettingsWithoutRecovery(remote.ShortID).GetValue("temperature"));
			// The dirty flag may be cleared only after the upload, so it is waited for separately.
			Pump(() => !ProfileManager.Instance[remote.ShortID].IsDirty, "the profile to be clean");
		}
	}
}
