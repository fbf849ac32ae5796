/*
 * Asks the webservice for the current firmware that matches this printer's make, model, device
 * code and reported firmware version. A client token is fetched first if none is stored, and the
 * request is sent only once a token exists. Either response marks the lookup as finished and
 * passes its values to FirmwareUpdateInfo.SetAll, which updates the panel.
 */
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.MatterControl.VersionManagement;

namespace ZenbeLio.MatterControl.Plugins.MarlinFirmwareUpdatePlugin
{
	public class RequestLatestFirmwareVersion : WebRequestBase
	{
		private FirmwareUpdateInfo firmwareUpdateInfo;

		public RequestLatestFirmwareVersion(PrinterConfig printer, FirmwareUpdateInfo firmwareUpdateInfo)
		{
			this.firmwareUpdateInfo = firmwareUpdateInfo;

			// Device keys are left out of the request while the connection has not reported them.
			if (printer.Connection.FirmwareVersion != null)
			{
				requestValues["DeviceFirmware"] = printer.Connection.FirmwareVersion;
			}

			if (printer.Connection.DeviceCode != null)
			{
				requestValues["DeviceCode"] = printer.Connection.DeviceCode;
			}

			requestValues["DeviceMake"] = printer.Settings.GetValue(SettingsKey.make);
			requestValues["DeviceModel"] = printer.Settings.GetValue(SettingsKey.model);

			this.uri = MatterControlApplication.MCWSBaseUri + "/api/1/get-current-firmware-version";
		}

		public override void Request()
		{
			if (ApplicationSettings.Instance.GetClientToken() == null)
			{
				var clientTokenRequester = new ClientTokenRequest();
				clientTokenRequester.RequestSucceeded += (s, e) =>
				{
					onClientTokenReady();
				};

				clientTokenRequester.Request();
			}
			else
			{
				onClientTokenReady();
			}
		}

		public void onClientTokenReady()
		{
			string clientToken = ApplicationSettings.Instance.GetClientToken();
			requestValues["ClientToken"] = clientToken;
			// If no token could be obtained, nothing is sent and RemoteRequestCompleted stays
			// false, so the panel keeps showing the checking message.
			if (clientToken != null)
			{
				base.Request();
			}
		}

		public override void ProcessErrorResponse(JsonResponseDictionary responseValues)
		{
			firmwareUpdateInfo.RemoteRequestCompleted = true;
			base.ProcessErrorResponse(responseValues);
			firmwareUpdateInfo.SetAll(responseValues);
		}

		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			firmwareUpdateInfo.RemoteRequestCompleted = true;
			this.firmwareUpdateInfo.SetAll(responseValues);
		}
	}
}
