/*
 * Puts the new user's name, email and password into the request values and targets the user-create
 * endpoint.
 */
namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class CreateAccountRequest : AuthenticationWebRequestBase
	{
		public CreateAccountRequest(string userName, string userEmail, string userPassword)
			: base()
		{
			requestValues["UserName"] = userName;
			requestValues["UserEmail"] = userEmail;
			requestValues["UserPassword"] = userPassword;

			uri = AuthenticationWebRequestBase.baseUrl + "user-create";
		}
	}
}
