using System;
using System.Collections.Generic;
using System.Linq;
using CloudServices.Socketeer;
using CloudServices2;
using System.Threading.Tasks;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl.DesignTools;
using ZenbeLio.MatterControl.Extensibility;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.Plugins.AuthenticationPlugin;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	/// <summary>
	/// Application plugin that starts the cloud services the other parts of this plugin rely on.
	/// </summary>
	public class CloudServicesPlugin : IApplicationPlugin
	{
		public PluginInfo MetaData { get; } = new PluginInfo()
		{
			Name = "Cloud Services",
			UUID = "336afe80-66c4-12e3-949a-0801400c7a67",
			About = "A plugin that syncs printer profiles and the library with the cloud services.",
			Developer = "Northwind Labs",
			Url = "https://www.northwind.example"
		};

		/// <summary>
		/// The printer profile sync, started by Initialize.
		/// </summary>
		internal static ProfileSyncService ProfileSyncService { get; private set; }

		private readonly HashSet<PrinterConfig> reportingPrinters = new HashSet<PrinterConfig>();

		private EventHandler unregisterEvents;

		/// <summary>
		/// The permission that Autopilot Multi's printing needs.
		/// </summary>
		public const string AutopilotMultiPermission = "autopilot-multi";

		/// <summary>
		/// Whether a permission key is one this plugin grants features for.
		/// </summary>
		public static bool KnowPermission(string permissionKey)
		{
			return permissionKey == AutopilotMultiPermission;
		}

		public void Initialize()
		{
			ProfileSyncService = new ProfileSyncService();
			ProfileSyncService.DeviceTokenAcquired += (s, e) =>
			{
				ReportPrinter(s as PrinterConfig);

				// a printer that gets its device token while a user is signed in joins its device channel
				if (ProfileSyncService.Socketeer is SocketeerClient socketeer)
				{
					socketeer.SessionInfo.DeviceToken = (s as PrinterConfig).Settings.GetValue("device_token");
					socketeer.ConnectToDeviceChannel();
				}
			};
			AuthenticationData.Instance.AuthSessionChanged.RegisterEvent((s, e) => SessionChanged(), ref unregisterEvents);

			AssetObject3D.AssetManager = new CloudLibraryAssetManager();

			// The cloud collections are library roots while a user is signed in
			var library = ApplicationController.Instance.Library;
			library.RegisterContainer(
				new CloudLibaryContainerLink(null, "My Library", false),
				() => AuthenticationData.Instance.ClientAuthenticatedSessionValid);

			var sharedLibrary = new CloudLibaryContainerLink(null, "Shared With Me", true, "shared");
			library.RegisterContainer(sharedLibrary, () => AuthenticationData.Instance.ClientAuthenticatedSessionValid);
			ApplicationController.Instance.SharedLibraryLink = sharedLibrary;

			library.MenuExtensions.Add(new LibraryConfig.LibraryAction()
			{
				Title = "Share",
				IsEnabled = (selectedItems) => selectedItems.Count() == 1 && selectedItems.First() is CloudLibraryItem item && !item.IsProtected,
				Action = (selectedItems) => DialogWindow.Show(new CloudSharePage() { ShareItemDigitalKey = selectedItems.First().ID })
			});

			ApplicationController.Instance.EnterShareCode = () => DialogWindow.Show(new CloudShareRedeemPage());

			// A design that requires permissions is allowed once the service has granted its key;
			// the key is asked for at each sign-in and whenever it is not yet granted
			ApplicationController.Instance.UserHasPermissionToType = (type) =>
			{
				if (type != typeof(AutopilotMulti))
				{
					return false;
				}

				if (!PermissionCheckRequest.UserAuthorized(AutopilotMultiPermission))
				{
					PermissionCheckRequest.CheckPermission(AutopilotMultiPermission);
					return false;
				}

				return true;
			};

			library.DesignTools["Autopilot Multi"] = async () => await AutopilotMulti.Create();
		}

		/// <summary>
		/// A sign-in asks for the permission and starts the status reports of the printers with a
		/// device token and the socket client; a sign-out stops the socket client.
		/// </summary>
		private void SessionChanged()
		{
			ProfileSyncService.Socketeer?.Close();
			ProfileSyncService.Socketeer = null;
			if (string.IsNullOrEmpty(AuthenticationData.Instance.ActiveSessionKey))
			{
				return;
			}

			PermissionCheckRequest.CheckPermission(AutopilotMultiPermission);

			foreach (var printer in ApplicationController.Instance.ActivePrinters.ToList())
			{
				ReportPrinter(printer);
			}

			ProfileSyncService.Socketeer = new SocketeerClient(new SocketeerSessionInfo()
			{
				SocketUrl = new Uri(ServiceUrls.Appspot).Host,
				SessionToken = AuthenticationData.Instance.ActiveSessionKey,
				ClientToken = ApplicationSettings.Instance.GetClientToken(),
				DeviceToken = ApplicationController.Instance.ActivePrinters.Select(p => p.Settings.GetValue("device_token")).FirstOrDefault(t => !string.IsNullOrEmpty(t))
			}, this);
		}

		/// <summary>
		/// Sends the status and the finished prints of a printer with a device token to the cloud
		/// monitor, once per printer.
		/// </summary>
		private void ReportPrinter(PrinterConfig printer)
		{
			if (printer != null
				&& !string.IsNullOrEmpty(printer.Settings.GetValue("device_token"))
				&& reportingPrinters.Add(printer))
			{
				new PrinterServices(printer);
				printer.Connection.PrintFinished += (s, printTask) => _ = MHWebServices.Instance.Devices.PushPrintTaskToServer(printTask);
				printer.Disposed += (s, e) => reportingPrinters.Remove(printer);
			}
		}
	}
}
