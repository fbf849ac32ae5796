/*
 * Redeems a share code so the shared item becomes available to the signed-in user. The constructor
 * records the session key and the code, and targets the redeem-code endpoint. SendRequest posts on
 * the background worker and hands back a RedeemCodeResponse. ProcessResponse stores it in
 * redeemResponse, whose ErrorCode the redeem page inspects in both its success and failure
 * handlers.
 */
using ZenbeLio.Agg;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.VersionManagement;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class RedeemCodeResponse
	{
		public string Status { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class CloudShareRedeemCodeRequest : CloudShareWebRequestBase
	{
		/// <summary>
		/// Null until ProcessResponse runs, so reading ErrorCode before then throws a
		/// NullReferenceException.
		/// </summary>
		public RedeemCodeResponse redeemResponse;

		public override string ErrorCode
		{
			get { return redeemResponse.ErrorCode; }
		}

		public CloudShareRedeemCodeRequest(string shareCode)
			: base()
		{
			this.requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;
			this.requestValues["ShareCode"] = shareCode;

			uri = baseUrl + "share/redeem-code";
		}

		/// <summary>
		/// Error "00" marks no response and "01" an unparseable, empty or "null" reply; the redeem page maps "00" to
		/// a connection message.
		/// </summary>
		protected override void SendRequest(object sender, DoWorkEventArgs e)
		{
			RedeemCodeResponse redeemResponse;
			RequestManager r = new RequestManager();

			string jsonToSend = getJsonToSend();

			r.SendPOSTRequest(uri, jsonToSend, "", "");

			if (r.LastResponse == null)
			{
				redeemResponse = new RedeemCodeResponse();
				redeemResponse.Status = "error";
				redeemResponse.ErrorMessage = "Unable to connect to server".Localize();
				redeemResponse.ErrorCode = "00";
			}
			else
			{
				try
				{
					redeemResponse = JsonConvert.DeserializeObject<RedeemCodeResponse>(r.LastResponse) ?? throw new JsonException();
				}
				catch
				{
					redeemResponse = new RedeemCodeResponse();
					redeemResponse.Status = "error";
					redeemResponse.ErrorMessage = "Unexpected response".Localize();
					redeemResponse.ErrorCode = "01";
				}
			}

			e.Result = redeemResponse;
		}

		/// <summary>
		/// Same JSON round trip as the invite request: the dictionary is serialized and read back
		/// into redeemResponse. A failure keeps the old value and sets errorCode to "99".
		/// </summary>
		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			try
			{
				string to_json = base.SerializeObject(responseValues);
				this.redeemResponse = JsonConvert.DeserializeObject<RedeemCodeResponse>(to_json);
			}
			catch
			{
				this.errorCode = "99";
			}
		}

		protected override void ProcessResponse(object sender, RunWorkerCompletedEventArgs e)
		{
			this.redeemResponse = e.Result as RedeemCodeResponse;

			// Only a Status of "success" leads to RequestSucceeded. The locally built "00" and
			// "01" replies both carry "error" and therefore fail.
			switch (this.redeemResponse?.Status)
			{
				case "success":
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
	}
}
