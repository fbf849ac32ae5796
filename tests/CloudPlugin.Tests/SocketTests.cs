using System;
using System.IO;
using System.Linq;
using System.Threading;
using WebServices;
using Xunit;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.Agg.UI;
using static CloudPlugin.Tests.CloudHost;

namespace CloudPlugin.Tests
{
	public class SocketTests
	{
		// The socket client connects to port 3000 (its own code names it).
		static SocketTests() => Server.StartSocket(3000);

		[Fact]
		public void C15_PushedNoticesRefreshTheLibraryAndBringFilesAndTheStatusShowsTheSocket()
		{
			var user = Start();
			// another user's printer is open too; the user's own printer gets its device token from the sign-in's sync
			// (no bed holds an Autopilot: a transfer needs none)
			var other = PrinterStatusTests.AddPrinter("other-" + user.Name, "other-" + user.Name);
			var printer = PrinterStatusTests.AddUnregisteredPrinter(user.Name);

			SignIn(user.Name, user.Password);
			Pump(() => printer.Settings.GetValue("device_token") is string t && t != "", "the sync to register the printer");
			var root = ApplicationController.Instance.Library.RootLibaryContainer;
			root.Load();
			var library = root.ChildContainers.First(c => c.Name == "My Library").GetContainer(null).Result;
			library.Load();
			Pump(() => library.ID != null && !library.Items.Any(), "the empty library");
			Pump(() => ServicesStatus() == "Services: Connected", "the status widget to show the socket connected", 20000);

			// an item added elsewhere: the service tells the user's channel
			lock (Server.Data)
			{
				var item = new StandInData.Item { Key = "pushed-" + user.Name, Name = "pushed.stl", Owner = user.Name, FileKey = "none", FileName = "pushed.stl" };
				Server.Data.Items[item.Key] = item;
				Server.Data.Collections[Server.Data.Users[user.Name].RootCollectionKey].ItemKeys.Add(item.Key);
			}

			Server.PushDeviceEvent(user.Name, null, "LibraryNotice", library.ID, null);
			Pump(() => library.Items.Any(i => i.Name == "pushed.stl"), "the library to reload");

			// channel confirmations sent as binary are read as their JSON
			var console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(TextWriter.Synchronized(output));
			try
			{
				Server.PushBinary("user:" + user.Name, "UserChannelConnectConfirm", new { Token = "binary-" + user.Name, Status = "success" });
				Pump(() => output.ToString().Contains("Connected to user channel: binary-" + user.Name), "the binary confirmation");
				Server.PushBinary("device:" + printer.Settings.GetValue("device_token"), "DeviceChannelConnectConfirm", new { Token = "binary-device", Status = "success" });
				Pump(() => output.ToString().Contains("Connected to device channel: binary-device"), "the binary device confirmation");
			}
			finally
			{
				Console.SetOut(console);
			}

			// files sent to the printer the sync registered: an event on its device channel names the transfer
			string token = printer.Settings.GetValue("device_token"), package = "sent-" + user.Name + ".gcode";
			lock (Server.Data)
			{
				Server.Data.Transfers["transfer-" + user.Name] = new StandInData.Transfer { Key = "key-" + user.Name, DeviceToken = token, Files = { [package] = new byte[] { 1, 2, 3 } } };
				Server.Data.Transfers["other-" + user.Name] = new StandInData.Transfer { Key = "other-" + user.Name, DeviceToken = other.Settings.GetValue("device_token"), Files = { ["other.gcode"] = new byte[] { 4 } } };
			}

			// one for another user's printer brings nothing
			Server.PushDeviceEvent("other-" + user.Name, other.Settings.GetValue("device_token"), "FileTransfer", "other-" + user.Name, "files sent");
			Server.PushDeviceEvent(user.Name, token, "FileTransfer", "transfer-" + user.Name, "files sent");
			Pump(() => { lock (QueueData.Instance.Items) { return QueueData.Instance.Items.Any(i => Path.GetFileName(i) == package); } }, "the transferred file in the queue");
			lock (QueueData.Instance.Items)
			{
				Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(QueueData.Instance.Items.Single()));
				QueueData.Instance.Items.Clear();
			}

			// signing out stops the client: a later event brings nothing
			AuthenticationData.Instance.ClearActiveSession();
			ApplicationController.Instance.ReloadAll();
			Thread.Sleep(1000);
			Server.PushDeviceEvent(user.Name, token, "FileTransfer", "transfer-" + user.Name, "files sent");
			Thread.Sleep(2000);
			lock (QueueData.Instance.Items)
			{
				Assert.Empty(QueueData.Instance.Items);
			}
		}
	}
}
