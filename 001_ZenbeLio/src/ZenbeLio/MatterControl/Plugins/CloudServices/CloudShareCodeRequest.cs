/*
 * Asks the cloud share service to create a share code for one digital item and exposes the
 * returned code. The constructor fills the request values with the active session key and the item
 * key, and sets the create-code endpoint. SendRequest then runs on the background worker, posts
 * the JSON and turns every outcome into a ShareCodeResponse with a Status. ProcessResponse stores
 * that result in shareCodeResponseValues, which ErrorCode and both Process methods read. It then
 * raises the succeeded or failed event, followed by the completion event.
 */
using ZenbeLio.Agg;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.VersionManagement;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	/// <summary>
	/// Typed form of the server's JSON reply. Only a Status of "success" is treated as success, and
	/// Code carries the new share code.
	/// </summary>
	public class ShareCodeResponse
	{
		public string Status { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
		public string Code { get; set; }
		
	}

	public class CloudShareCodeRequest : CloudShareWebRequestBase
	{
		/// <summary>
		/// Set from the reply only on the success path, so it stays null after a failed request.
		/// </summary>
		public string ShareCode;

		private ShareCodeResponse shareCodeResponseValues;

		public CloudShareCodeRequest(string digitalItemKey)
			: base()
		{
			this.requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;
			this.requestValues["DigitalItemKey"] = digitalItemKey;

			uri = baseUrl + "share/create-code";
		}

		/// <summary>
		/// Runs on the background worker. A null response becomes error "00" and unparseable JSON,
		/// an empty body or "null" becomes error "01", so ProcessResponse always gets a result with a Status.
		/// </summary>
		protected override void SendRequest(object sender, DoWorkEventArgs e)
		{
			ShareCodeResponse shareCodeResponse;
			RequestManager r = new RequestManager();

			string jsonToSend = getJsonToSend();

			r.SendPOSTRequest(uri, jsonToSend, "", "");

			if (r.LastResponse == null)
			{
				shareCodeResponse = new ShareCodeResponse();
				shareCodeResponse.Status = "error";
				shareCodeResponse.ErrorMessage = "Unable to connect to server".Localize();
				shareCodeResponse.ErrorCode = "00";
			}
			else
			{
				try
				{
					shareCodeResponse = JsonConvert.DeserializeObject<ShareCodeResponse>(r.LastResponse) ?? throw new JsonException();
				}
				catch
				{
					shareCodeResponse = new ShareCodeResponse();
					shareCodeResponse.Status = "error";
					shareCodeResponse.ErrorMessage = "Unexpected response".Localize();
					shareCodeResponse.ErrorCode = "01";
				}
			}

			e.Result = shareCodeResponse;
		}

		/// <summary>
		/// Reads the parsed reply, not the inherited errorCode field, so the "99" set in
		/// ProcessSuccessResponse never shows here. The reply is stored by ProcessResponse, and
		/// reading this before then throws a NullReferenceException.
		/// </summary>
		public override string ErrorCode
		{
			get { return shareCodeResponseValues.ErrorCode; }
		}

		protected override void ProcessResponse(object sender, RunWorkerCompletedEventArgs e)
		{
			this.shareCodeResponseValues = e.Result as ShareCodeResponse;

			// A null result, or any Status other than "success" (including the locally built
			// "error" replies), takes the failure branch.
			switch (this.shareCodeResponseValues?.Status)
			{
				case "success":
					// Runs before OnRequestSuceeded so that ShareCode is already filled when
					// success listeners read it. The empty dictionary carries nothing, because the
					// values come from the typed reply.
					this.ProcessSuccessResponse(new JsonResponseDictionary());
					this.OnRequestSuceeded();
					break;

				default:
					this.ProcessErrorResponse(new JsonResponseDictionary());
					this.OnRequestFailed(null);
					break;
			}

			this.OnRequestComplete();
		}

		public override void ProcessErrorResponse(JsonResponseDictionary responseValues)
		{
			string reason = shareCodeResponseValues.ErrorMessage;
			if (reason != null)
			{
				Console.WriteLine(string.Format("Request Failed: {0}", reason));
			}
			else
			{
				Console.WriteLine(string.Format("Request Failed: Unknown Reason"));
			}
		}

		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			try
			{
				ShareCode = shareCodeResponseValues.Code;
			}
			catch
			{
				this.errorCode = "99";
			}
		}
	}
}
