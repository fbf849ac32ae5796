/*
 * Base class for the cloud share requests; it makes sure a client token exists before anything is
 * sent. Request clears errorCode. When no token is stored, it first runs a ClientTokenRequest
 * whose success continues into onClientTokenReady; otherwise it calls onClientTokenReady directly.
 * That method adds the token to the request values and only then hands off to the inherited send.
 */
using ZenbeLio.Agg;
using ZenbeLio.MatterControl.VersionManagement;
using System;
using System.Resources;
using CloudServices2;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CloudShareWebRequestBase : WebRequestBase
	{
		protected string errorCode;

		protected static string baseUrl
		{
			get
			{
				return ServiceUrls.DfsRootUrl + "api/1/client/";
			}
		}

		public CloudShareWebRequestBase()
			: base()
		{
		}

		public virtual string ErrorCode
		{
			get { return errorCode; }
		}

		public override void Request()
		{
			errorCode = null;
			if (ApplicationSettings.Instance.GetClientToken() == null)
			{
				WebRequestBase clientTokenRequest = new ClientTokenRequest();
				// Only success is subscribed, so if the token request fails, this request is never
				// sent.
				clientTokenRequest.RequestSucceeded += this.onRequestSucceeded;
				clientTokenRequest.Request();
			}
			else
			{
				onClientTokenReady();
			}
		}

		private void onRequestSucceeded(object sender, EventArgs e)
		{
			onClientTokenReady();
		}

		public void onClientTokenReady()
		{
			string clientToken = ApplicationSettings.Instance.GetClientToken();
			this.requestValues["ClientToken"] = clientToken;

			// If the token is still missing at this point, the inherited Request is not called and
			// nothing is sent.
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
			// Used by subclasses that do not override it. It stores the server's "ErrorCode" entry
			// as this request's code.
			errorCode = responseValues.get("ErrorCode");
		}

	}
}
