// Plain stand-in for the host application's ClientTokenRequest: asks the web services for a client token and stores it.
namespace ZenbeLio.MatterControl.VersionManagement
{
	public class ClientTokenRequest : WebRequestBase
	{
		public ClientTokenRequest()
		{
			uri = MatterControlApplication.MCWSBaseUri + "/api/1/get-client-consumer-token";
		}

		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			ApplicationSettings.Instance.SetClientToken(responseValues.get("ClientToken"));
		}
	}
}
