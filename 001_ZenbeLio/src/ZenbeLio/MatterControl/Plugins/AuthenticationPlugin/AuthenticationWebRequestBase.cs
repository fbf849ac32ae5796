/*
 * Base for requests to the accounts service. Before each send it makes sure a client token exists,
 * fetching one first if needed, and it records the server's error code. If no token can be
 * obtained, the request fails locally with code 00 and the server is never contacted.
 */
using ZenbeLio.MatterControl.VersionManagement;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class AuthenticationWebRequestBase: WebRequestBase
	{
		protected string errorCode;
		protected static string baseUrl = CloudServices2.ServiceUrls.Accounts;

		public AuthenticationWebRequestBase() : base()
		{
		}

		public string ErrorCode { get { return errorCode; } }

		public override void Request()
		{
			// Cleared on each send, so ErrorCode only reflects the latest attempt.
			errorCode = null;

			if (ApplicationSettings.Instance.GetClientToken() == null)
			{
				var clientTokenRequest = new ClientTokenRequest();
				// Success and failure both continue. onClientTokenReady reads the token again and
				// handles the case where it is still missing.
				clientTokenRequest.RequestSucceeded += (s, e) => {
					onClientTokenReady();
				};
				clientTokenRequest.RequestFailed += (s, e) => {
					onClientTokenReady();
				};
				clientTokenRequest.Request();
			}
			else
			{
				onClientTokenReady();
			}
		}

		public void onClientTokenReady()
		{
			var clientToken = ApplicationSettings.Instance.GetClientToken();
			requestValues["ClientToken"] = clientToken;

			if (clientToken != null)
			{
				base.Request();
			}
			else
			{
				// Without a client token the request can't be sent: it fails as a server not reached
				var responseValues = new JsonResponseDictionary { ["Status"] = "error", ["ErrorCode"] = "00" };
				ProcessErrorResponse(responseValues);
				OnRequestFailed(responseValues);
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
