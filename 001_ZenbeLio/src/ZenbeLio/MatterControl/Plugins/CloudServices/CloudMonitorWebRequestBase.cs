/*
 * Base for device monitoring requests. Request first makes sure a client token exists, fetching
 * one through ClientTokenRequest when none is stored. It then adds the token to requestValues and
 * sends through WebRequestBase. An error reply stores its ErrorCode for callers, and a success
 * body is ignored.
 */
using ZenbeLio.MatterControl.VersionManagement;
using System;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CloudMonitorWebRequestBase : WebRequestBase
	{
		protected static string baseUrl = MatterControlApplication.MCWSBaseUri + "/api/v1/device/";
		protected string errorCode;

		protected int SyncFeatureSet { get; } = 3;

		public CloudMonitorWebRequestBase()
		{
			// Becomes 1 only when the "HardwareHasCamera" setting is exactly "true", otherwise 0.
			ClientHasCamera = (ApplicationSettings.Instance.get("HardwareHasCamera") == "true") ? 1 : 0;
		}

		public int ClientHasCamera { get; set; }

		public string ErrorCode => errorCode;

		public override void Request()
		{
			// Cleared so that a code from an earlier attempt is not reported for this one.
			errorCode = null;

			if (ApplicationSettings.Instance.GetClientToken() == null)
			{
				WebRequestBase getTokenRequest = new ClientTokenRequest();

				getTokenRequest.RequestSucceeded += OnRequestSucceeded;
				getTokenRequest.Request();
			}
			else
			{
				OnClientTokenReady();
			}
		}

		private void OnRequestSucceeded(object sender, EventArgs e)
		{
			OnClientTokenReady();
		}

		public void OnClientTokenReady()
		{
			var clientToken = ApplicationSettings.Instance.GetClientToken();
			requestValues["ClientToken"] = clientToken;
			// If the token is still null after the fetch, nothing is sent and no error is
			// recorded.
			if (clientToken != null)
			{
				base.Request();
			}
		}

		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
		}

		public override void ProcessErrorResponse(JsonResponseDictionary responseValues)
		{
			errorCode = responseValues.get("ErrorCode");
		}
	}
}
