/*
 * Sends an invite to share one digital item with an email address through the cloud share service.
 * Construction stores the session key, item key and email, and chooses the create-invite endpoint.
 * SendRequest posts on the background worker and always yields a ShareInviteResponse.
 * ProcessResponse keeps that reply in inviteResponse before raising the succeeded or failed event
 * and then the completion event.
 */
using ZenbeLio.Agg;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.VersionManagement;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class ShareInviteResponse
	{
		public string Status { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class CloudShareInviteRequest : CloudShareWebRequestBase
	{
		/// <summary>
		/// Assigned in ProcessResponse and possibly replaced again in ProcessSuccessResponse.
		/// ErrorCode reads from it, so it must be set before that property is used.
		/// </summary>
		public ShareInviteResponse inviteResponse;

		public override string ErrorCode
		{
			get { return inviteResponse.ErrorCode; }
		}

		public CloudShareInviteRequest(string digitalItemKey, string emailAddress)
			: base()
		{
			this.requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;
			this.requestValues["DigitalItemKey"] = digitalItemKey;
			this.requestValues["UserEmail"] = emailAddress;

			uri = baseUrl + "share/create-invite";
		}

		/// <summary>
		/// The local variable shadows the field; the field is only set later in ProcessResponse.
		/// Error "00" means no response, "01" means unparseable JSON, an empty body or "null".
		/// </summary>
		protected override void SendRequest(object sender, DoWorkEventArgs e)
		{
			ShareInviteResponse inviteResponse;
			RequestManager r = new RequestManager();

			string jsonToSend = getJsonToSend();

			r.SendPOSTRequest(uri, jsonToSend, "", "");

			if (r.LastResponse == null)
			{
				inviteResponse = new ShareInviteResponse();
				inviteResponse.Status = "error";
				inviteResponse.ErrorMessage = "Unable to connect to server".Localize();
				inviteResponse.ErrorCode = "00";
			}
			else
			{
				try
				{
					inviteResponse = JsonConvert.DeserializeObject<ShareInviteResponse>(r.LastResponse) ?? throw new JsonException();
				}
				catch
				{
					inviteResponse = new ShareInviteResponse();
					inviteResponse.Status = "error";
					inviteResponse.ErrorMessage = "Unexpected response".Localize();
					inviteResponse.ErrorCode = "01";
				}
			}

			e.Result = inviteResponse;
		}

		/// <summary>
		/// Rebuilds inviteResponse by serializing the given dictionary to JSON and reading it back.
		/// If either step throws, errorCode becomes "99" and inviteResponse keeps its earlier
		/// value.
		/// </summary>
		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			try
			{
				string to_json = base.SerializeObject(responseValues);
				this.inviteResponse = JsonConvert.DeserializeObject<ShareInviteResponse>(to_json);
			}
			catch
			{
				this.errorCode = "99";
			}
		}

		protected override void ProcessResponse(object sender, RunWorkerCompletedEventArgs e)
		{
			this.inviteResponse = e.Result as ShareInviteResponse;

			switch (this.inviteResponse?.Status)
			{
				case "success":
					this.ProcessSuccessResponse(new JsonResponseDictionary());
					this.OnRequestSuceeded();
					break;

				default:
					// This class does not override ProcessErrorResponse, so the base version
					// copies the "ErrorCode" entry of this empty dictionary into errorCode. The
					// ErrorCode property still reports inviteResponse's own code.
					this.ProcessErrorResponse(new JsonResponseDictionary());
					this.OnRequestFailed(null);
					break;
			}

			this.OnRequestComplete();
		}
	}
}
