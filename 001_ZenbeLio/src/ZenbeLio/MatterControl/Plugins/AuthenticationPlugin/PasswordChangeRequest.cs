/*
 * Sends a reset code and the new password to the password-change endpoint of the accounts service.
 */
namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class PasswordChangeRequest : AuthenticationWebRequestBase
	{
		public PasswordChangeRequest(string resetCode, string userPassword) : base()
		{
			requestValues["ResetCode"] = resetCode;
			requestValues["UserPassword"] = userPassword;

			uri = AuthenticationWebRequestBase.baseUrl + "user-password-change";
		}
	}
}
