/*
 * Asks the accounts service to start a password reset for an email address.
 */
namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class PasswordResetRequest : AuthenticationWebRequestBase
	{
		public PasswordResetRequest(string userEmail) : base()
		{
			requestValues["UserEmail"] = userEmail;

			uri = AuthenticationWebRequestBase.baseUrl + "user-password-reset";
		}
	}
}
