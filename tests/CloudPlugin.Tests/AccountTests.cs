using System.Linq;
using CloudServices2;
using Xunit;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.Plugins.AuthenticationPlugin;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;
using static CloudPlugin.Tests.CloudHost;

namespace CloudPlugin.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// Looked up again on each call. If the button is missing, Find returns null and this
		/// throws; if its content is not a PopupMenu, the cast throws.
		/// </summary>
		private static PopupMenu AccountMenu() => (PopupMenu)Find<PopupMenuButton>(TopBar, "User Options Menu").PopupContent;

		/// <summary>
		/// First throws when no item has that text, so a missing menu entry fails the test here.
		/// </summary>
		private static GuiWidget MenuItem(string text) => AccountMenu().Children.First(c => c.Text == text);

		[Fact]
		public void C1_TopBarShowsSignInThenTheUsersMenuDisabledWhilePrinting()
		{
			var user = Start();
			Assert.Equal("(sign in)", Find<TextWidget>(TopBar, "Authenticated Username").Text);

			SignIn(user.Name, user.Password);
			// Children with empty text are filtered out. The order of the remaining items is part
			// of the assertion.
			Assert.Equal(new[] { "Sync Dashboard...", "Enter Share Code...", "Sign Out" }, AccountMenu().Children.Where(c => c.Text != "").Select(c => c.Text));

			// A printer in the Printing state disables Sign Out, and moving it back to Connected
			// enables it again, without reopening the menu.
			var printer = new PrinterConfig(new PrinterSettings { ID = "p1" });
			ApplicationController.Instance.ActivePrinters.Add(printer);
			printer.Connection.CommunicationState = CommunicationStates.Printing;
			Assert.False(MenuItem("Sign Out").Enabled);
			printer.Connection.CommunicationState = CommunicationStates.Connected;
			Assert.True(MenuItem("Sign Out").Enabled);
		}

		[Fact]
		public void C2_SignInWithUsernameOrEmail()
		{
			var user = Start();
			SignIn(user.Email, user.Password);
			Assert.Equal(user.Name, AuthenticationData.Instance.ActiveSessionUsername);
			Assert.True(AuthenticationData.Instance.ClientAuthenticatedSessionValid);
		}

		[Fact]
		public void SignInRefusesEmptyFieldsAndAWrongPassword()
		{
			var user = Start();
			var form = OpenSignIn();
			// The user name field starts out filled with the last session's user name, so it is
			// cleared to test the blank case.
			Assert.Equal(AuthenticationData.Instance.LastSessionUsername, Find<MHTextEditWidget>(form, "Sign In User Name Edit").Text);
			Type(form, "Sign In User Name Edit", "");
			Click(Find<GuiWidget>(form, "Sign In Button"));
			Pump(() => ErrorText(form) != "", "the form's messages");
			// ErrorText joins every visible, non-empty message with "|". Two identical messages
			// therefore mean both the user name and the password field were reported blank.
			Assert.Equal("Oops! Field cannot be left blank|Oops! Field cannot be left blank", ErrorText(form));

			var password = Find<MHPasswordTextEditWidget>(form, "Sign In Password Edit");
			Assert.True(password.Hidden);
			Press(form, "Show Password");
			Assert.False(password.Hidden);

			Type(form, "Sign In User Name Edit", user.Name);
			Type(form, "Sign In Password Edit", "wrong");
			Click(Find<GuiWidget>(form, "Sign In Button"));
			// After the refusal no session key is stored.
			Pump(() => ErrorText(form) == "Oops! Invalid username, email or password.", "the wrong-password message");
			Assert.Null(AuthenticationData.Instance.ActiveSessionKey);
		}

		[Fact]
		public void C3_CreateAnAccountRefusingMismatchedPasswordsAndATakenName()
		{
			var taken = Start();
			var form = OpenSignIn();
			Click(Find<GuiWidget>(form, "Create An Account Link"));
			var create = Page<CreateAccountForm>();
			Type(create, "Enter a username textbox", "newcomer");
			Type(create, "Enter email textbox", "newcomer@mail.example");
			Type(create, "Enter password textbox", "pass-1");
			Type(create, "Confirm your password textbox", "pass-2");
			Click(Find<GuiWidget>(create, "Create Account Button"));
			Pump(() => ErrorText(create) == "Uh oh! Passwords do not match.", "the mismatch message");

			// The passwords still differ at this point; only the confirmation is corrected next.
			// The check uses Contains because other messages may be showing at the same time.
			Type(create, "Enter a username textbox", taken.Name);
			Type(create, "Confirm your password textbox", "pass-1");
			Click(Find<GuiWidget>(create, "Create Account Button"));
			Pump(() => ErrorText(create).Contains("Sorry! Looks like an account already exists for that username."), "the taken-name message");

			// Both passwords match now, so only a free name is needed for the account to be
			// created.
			Type(create, "Enter a username textbox", "newcomer");
			Click(Find<GuiWidget>(create, "Create Account Button"));
			Page<ConfirmAccountCreatedForm>();
			Assert.Equal("pass-1", Server.Data.Users["newcomer"].Password);
			Assert.Equal("newcomer", AuthenticationData.Instance.LastSessionUsername);
		}

		[Fact]
		public void C4_ForgotPasswordThenResetItWithTheCode()
		{
			var user = Start();
			Press(OpenSignIn(), "Forgot Password");
			var forgot = Page<ForgotPasswordForm>();
			Type(forgot, "Enter your email address", user.Email);
			Press(forgot, "Reset Password");
			var reset = Page<ResetPasswordForm>();
			Type(reset, "Enter reset code", Server.Data.LastResetCode);
			Type(reset, "Enter your new password", "renewed");
			Type(reset, "Confirm your new password", "renewed");
			Press(reset, "Change Password");
			Page<ConfirmPasswordResetForm>();

			DialogWindow.OpenWindows.Last().Close();
			// SignIn waits for a session and times out otherwise, so this passing shows the new
			// password was stored.
			SignIn(user.Name, "renewed");
		}

		[Fact]
		public void ResetRefusesAnUnknownEmailAndAWrongCode()
		{
			var user = Start();
			Press(OpenSignIn(), "Forgot Password");
			var forgot = Page<ForgotPasswordForm>();
			Type(forgot, "Enter your email address", "nobody@mail.example");
			Press(forgot, "Reset Password");
			Pump(() => ErrorText(forgot) == "Sorry! We couldn't find that account.", "the unknown-account message");

			Type(forgot, "Enter your email address", user.Email);
			Press(forgot, "Reset Password");
			var reset = Page<ResetPasswordForm>();
			Type(reset, "Enter reset code", "000000");
			Type(reset, "Enter your new password", "renewed");
			Type(reset, "Confirm your new password", "renewed");
			Press(reset, "Change Password");
			Pump(() => ErrorText(reset) == "Sorry! Looks like that reset code is invalid.", "the invalid-code message");
			// A refused reset leaves the stored password unchanged.
			Assert.Equal(user.Password, Server.Data.Users[user.Name].Password);
		}

		[Fact]
		public void AFormWhoseClientTokenCantBeHadSaysTheServerIsNotReached()
		{
			var user = Start();
			Press(OpenSignIn(), "Forgot Password");
			var forgot = Page<ForgotPasswordForm>();
			Type(forgot, "Enter your email address", user.Email);
			string clientToken = ApplicationSettings.Instance.GetClientToken();
			ApplicationSettings.Instance.SetClientToken(null);
			// The lock is needed because route handlers read FailingRoutes under the same lock on
			// server threads.
			lock (Server.Data)
			{
				Server.Data.FailingRoutes["/api/1/get-client-consumer-token"] = 500;
			}

			try
			{
				Press(forgot, "Reset Password");
				Pump(() => ErrorText(forgot) == "Sorry! Unable to connect to server. Please try again later.", "the no-server message");
				// The Reset Password button stays visible, so the user can try again.
				Assert.True(All(forgot).Single(w => w.Text == "Reset Password" && !(w is TextWidget)).Visible);
			}
			finally
			{
				// The finally block restores the route and the token for later tests, which use
				// the same server and settings.
				lock (Server.Data)
				{
					Server.Data.FailingRoutes.Clear();
				}

				ApplicationSettings.Instance.SetClientToken(clientToken);
			}
		}

		[Fact]
		public void C5_SignOut()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			Click(MenuItem("Sign Out"));
			Click(Find<GuiWidget>(DialogWindow.OpenWindows.Last(), "Yes Button"));
			// The null check on the widget is needed because the top bar's widgets may be replaced
			// while the session reloads.
			Pump(() => Find<TextWidget>(TopBar, "Authenticated Username")?.Text == "(sign in)", "the sign-in button");
			Assert.Null(AuthenticationData.Instance.ActiveSessionKey);
			Assert.True(ProfileManager.Instance.IsGuestProfile);
		}

		[Fact]
		public void SignInAndSignOutAreRefusedWhilePrinting()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			var printer = new PrinterConfig(new PrinterSettings { ID = "p1" });
			ApplicationController.Instance.ActivePrinters.Add(printer);

			// the menu item is disabled while printing: here the print starts after the click, before it is handled
			MenuItem("Sign Out").InvokeClick();
			printer.Connection.CommunicationState = CommunicationStates.Printing;
			// Page pumps the UI queue, which is where the queued click is handled, after the
			// printer has already started printing.
			Assert.Equal("Can't log out while printing", Page<DialogPage>().HeaderText);
			Assert.NotNull(AuthenticationData.Instance.ActiveSessionKey);

			DialogWindow.OpenWindows.Last().Close();
			// A refused sign-in returns null and opens a dialog instead of the form.
			Assert.Null(AuthenticationPlugin.SignInUser());
			Assert.Equal("Can't sign in while printing", Page<DialogPage>().HeaderText);
		}

		[Fact]
		public void C6_StatusWidgetFollowsTheSession()
		{
			var user = Start();
			Pump(() => ServicesStatus() == "Services: Disconnected", "Disconnected");

			SignIn(user.Name, user.Password);
			// Either text is accepted, depending on the socket client's state at the time.
			Pump(() => ServicesStatus() == (AuthenticationPlugin.SockteerStatus == SocketeerStatus.Connected ? "Services: Connected" : "Services: Limited Connectivity"), "the socket's state");

			// Setting the value to empty afterwards stops later tests from starting in the Retry
			// Login state.
			UserSettings.Instance.set("CredentialsInvalid", "true");
			Pump(() => ServicesStatus() == "Services: Retry Login", "Retry Login");
			UserSettings.Instance.set("CredentialsInvalid", "");
		}

		[Fact]
		public void C7_DashboardLinkOpensTheServicesDashboard()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			Click(MenuItem("Sync Dashboard..."));
			Assert.Equal(Server.BaseUrl.TrimEnd('/') + "/my/dashboard", ApplicationController.LaunchedUrls.Last());
			Assert.Equal(ServiceUrls.SyncSite + "/my/dashboard", ApplicationController.LaunchedUrls.Last());
		}
	}
}
