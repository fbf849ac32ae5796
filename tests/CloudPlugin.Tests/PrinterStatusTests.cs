/*
 * Checks that device status updates, print history and a print image reach Server.Data after a
 * user signs in. AddPrinter registers a device in Server.Data.Devices and opens a printer whose
 * device_token setting names it. AddUnregisteredPrinter writes a saved profile that has no token,
 * so the sync run at sign-in has to register it. Every read of Server.Data is made under a lock on
 * that object, because updates arrive on other threads while the tests read it.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WebServices;
using Xunit;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;
using static CloudPlugin.Tests.CloudHost;

namespace CloudPlugin.Tests
{
	public class PrinterStatusTests
	{
		/// <summary>A printer of the user, known to the stand-in by its device token, open in the host.</summary>
		public static PrinterConfig AddPrinter(string user, string name)
		{
			// Token and ShortID are built from name, so each test passes a name unique to its user
			// to avoid colliding with other tests' devices.
			var device = new StandInData.Device { Token = "device-" + name, ShortID = name, Owner = user, Name = name, Make = "Acme", Model = "Mk1" };
			lock (Server.Data)
			{
				Server.Data.Devices[device.Token] = device;
			}

			var settings = new PrinterSettings { ID = name, PrinterName = name };
			// The device_token setting is what ties this printer to the registered device.
			settings.SetValue("device_token", device.Token);
			var printer = new PrinterConfig(settings);
			ApplicationController.Instance.ActivePrinters.Add(printer);
			return printer;
		}

		private static string[] Statuses(string deviceToken)
		{
			lock (Server.Data)
			{
				// Each update is formatted as "Status: Description"; an empty description gives,
				// for example, "Connected: ".
				return Server.Data.DeviceStatusUpdates.Where(u => u["DeviceToken"] == deviceToken).Select(u => u["Status"] + ": " + u["Description"]).ToArray();
			}
		}

		/// <summary>A printer of the user's profile store without a device token, open in the host: the sign-in's sync registers it.</summary>
		public static PrinterConfig AddUnregisteredPrinter(string user)
		{
			var store = ProfileManager.Load(user);
			Directory.CreateDirectory(store.ProfilesDirectory);
			var settings = new PrinterSettings { ID = "new-" + user, PrinterName = "New One" };
			// The profile file is named after the settings ID with a ".printer" extension in the
			// store's profiles folder, and the store is saved, so the sign-in sync finds it on
			// disk.
			File.WriteAllText(Path.Combine(store.ProfilesDirectory, settings.ID + ".printer"), JsonConvert.SerializeObject(settings));
			store.Profiles.Add(new PrinterInfo { ID = settings.ID, Name = "New One", Make = "Acme", Model = "Mk1", ContentSHA1 = "sha" });
			store.Save();
			var printer = new PrinterConfig(settings);
			ApplicationController.Instance.ActivePrinters.Add(printer);
			return printer;
		}

		[Fact]
		public void APrinterTheSyncRegistersReportsItsStatus()
		{
			var user = Start();
			var printer = AddUnregisteredPrinter(user.Name);
			SignIn(user.Name, user.Password);
			// The wait needs a non-empty token first, since the sync sets it, and then at least
			// one status update for that token.
			Pump(() => printer.Settings.GetValue("device_token") is string token && token != "" && Statuses(token).Any(), "the registered printer's status");
		}

		[Fact]
		public void C14_StatusChangesFinishedPrintAndPrintImageReachTheMonitor()
		{
			var user = Start();
			var printer = AddPrinter(user.Name, "status-" + user.Name);
			string token = printer.Settings.GetValue("device_token");
			SignIn(user.Name, user.Password);

			// The state is set directly, without a real connection, which is enough to trigger the
			// status report.
			printer.Connection.CommunicationState = CommunicationStates.Connected;
			Pump(() => Statuses(token).Contains("Connected: "), "the connected status");
			printer.Bed.Scene.Name = "Cube";
			ApplicationController.Instance.PrintPart(printer, null, null, default);
			// The status is "Printing" and its description is "Printing: " followed by the scene
			// name, which gives the doubled text.
			Pump(() => Statuses(token).Contains("Printing: Printing: Cube"), "the printing status");
			printer.Connection.FinishPrint();
			Pump(() => Statuses(token).Contains("FinishedPrint: Finished Print: Cube"), "the finished status");
			// The history entry is waited for on its own because it may arrive after the finished
			// status.
			Pump(() => { lock (Server.Data) { return Server.Data.PrintHistory.Any(h => h["DeviceToken"] == token); } }, "the history entry");
			lock (Server.Data)
			{
				var history = Server.Data.PrintHistory.Single(h => h["DeviceToken"] == token);
				Assert.Equal(("Cube", "true", "false"), (history["PrintName"], history["Completed"], history["Canceled"]));
				Assert.Equal("FinishedPrint", Server.Data.Devices[token].Status);
			}

			// A photo the user asks for is uploaded, and the next status names it.
			ApplicationSettings.Instance.set("HardwareHasCamera", "true");
			try
			{
				new PrinterServices(printer).PublishImageAndSendPrintEvent(true);
				Pump(() => { lock (Server.Data) { return Server.Data.DeviceStatusUpdates.Any(u => u.ContainsKey("PrintImageToken")); } }, "a status with the image");
			}
			finally
			{
				ApplicationSettings.Instance.set("HardwareHasCamera", "false");
			}

			lock (Server.Data)
			{
				var update = Server.Data.DeviceStatusUpdates.Single(u => u.ContainsKey("PrintImageToken"));
				Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, Server.Data.PrintImages[update["PrintImageToken"]]);
				// ClientHasCamera is sent as the string "1" while the setting is on.
				Assert.Equal("1", update["ClientHasCamera"]);
			}
		}
	}
}
