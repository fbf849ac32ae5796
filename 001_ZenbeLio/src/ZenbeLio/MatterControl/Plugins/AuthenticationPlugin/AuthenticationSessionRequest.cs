/*
 * Asks the accounts service for a session using a user name or email and a password. It keeps the
 * success response; SetActiveSession then stores it with the client token the base class added.
 */
namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class AuthenticationSessionRequest : AuthenticationWebRequestBase
	{
		private JsonResponseDictionary responseValues;

		public AuthenticationSessionRequest(string userNameOrEmail, string userPassword) : base()
		{
			requestValues["UserEmail"] = userNameOrEmail;
			requestValues["UserPassword"] = userPassword;
			Timeout = 10000;

			uri = AuthenticationWebRequestBase.baseUrl + "request-session";
		}

		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			this.responseValues = responseValues;
		}

		public void SetActiveSession()
		{
			try
			{
				AuthenticationData.Instance.SetActiveSession(
					responseValues["SessionUsername"],
					responseValues["SessionEmail"],
					responseValues["SessionToken"],
					requestValues["ClientToken"]);
			}
			catch
			{
				// Any exception becomes error code 99. This includes a null responseValues when no
				// success response arrived.
				errorCode = "99";
			}
		}
	}
}
