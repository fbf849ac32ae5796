using ZenbeLio.MatterControl.Plugins.CloudServices;

namespace ZenbeLio.MatterControl.Plugins.PrintNotifications
{
	/// <summary>
	/// Asks the monitoring service where to upload a print image, and the token that names it.
	/// </summary>
	public class RequestImageUploadUrl : CloudMonitorWebRequestBase
	{
		public RequestImageUploadUrl()
		{
			requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;
			uri = baseUrl + "get-image-upload-url";
		}

		public string ImageToken { get; private set; }

		public string UploadUrl { get; private set; }

		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			ImageToken = responseValues.get("ImageToken");
			UploadUrl = responseValues.get("UploadUrl");
		}
	}
}
