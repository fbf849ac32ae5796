/*
 * Builds the sign-up page with username, email, password and re-entered password fields. Clicking
 * Create Account validates the fields and sends a CreateAccountRequest. While the request runs,
 * the button is hidden and a wait message is shown; the result handlers either show the button
 * again or move on. Server error codes map to messages under specific fields, and a successful
 * creation stores the username and opens the confirmation page.
 */
using ZenbeLio.Agg;
using ZenbeLio.MatterControl.CustomWidgets;
using System;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.VersionManagement;
using ZenbeLio.MatterControl.FieldValidation;
using ZenbeLio.Localizations;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class CreateAccountForm : AuthenticationFormBase
	{
		/// <summary>
		/// Hidden while a request is in flight and shown again on every error outcome.
		/// </summary>
		private GuiWidget saveButton;

		private MHTextEditWidget usernameField;
		private MHTextEditWidget emailField;
		private MHPasswordTextEditWidget passwordField;
		private MHPasswordTextEditWidget reenterPasswordField;

		private WrappedTextWidget usernameErrorMessage;
		private WrappedTextWidget emailErrorMessage;
		private WrappedTextWidget passwordErrorMessage;
		private WrappedTextWidget reenterPasswordErrorMessage;
		private WrappedTextWidget processingMessage;

		/// <summary>
		/// Kept in a field because the result handlers read its ErrorCode after the request
		/// finishes.
		/// </summary>
		private CreateAccountRequest request;
		private AuthenticationContext authenticationContext;

		/// <summary>
		/// The parameterless constructor runs first, so the context is assigned after the click
		/// lambdas exist. Those lambdas only read the field when clicked, and by then it is set.
		/// </summary>
		public CreateAccountForm(AuthenticationContext authenticationContext) : this()
		{
			this.authenticationContext = authenticationContext;
		}

		public CreateAccountForm() : base()
		{
			HeaderText = "Sign Up for an Account".Localize();
			TextButton cancelButton = theme.CreateDialogButton("Cancel".Localize());
			saveButton = theme.CreateDialogButton("Create Account".Localize());
			saveButton.Name = "Create Account Button";

			var vContentBetweenFieldsAndButtons = new FlowLayoutWidget(FlowDirection.TopToBottom);
			vContentBetweenFieldsAndButtons.HAnchor = HAnchor.Stretch;

			#region username

			GuiWidget usernameLabel = LabelGenerator("Username".Localize());
			vContentBetweenFieldsAndButtons.AddChild(usernameLabel);

			usernameField = new MHTextEditWidget("", theme, 0, 0, false, 0, "Enter a username".Localize());
			usernameField.Name = "Enter a username textbox";
			usernameField.HAnchor = HAnchor.Stretch;
			vContentBetweenFieldsAndButtons.AddChild(usernameField);

			usernameErrorMessage = ErrorMessageGenerator();
			vContentBetweenFieldsAndButtons.AddChild(usernameErrorMessage);

			contentRow.AddChild(vContentBetweenFieldsAndButtons);
			#endregion username

			#region email

			var vContentForEmail = new FlowLayoutWidget(FlowDirection.TopToBottom);
			vContentForEmail.HAnchor = HAnchor.Stretch;

			GuiWidget emailLabel = LabelGenerator("Email".Localize());
			vContentForEmail.AddChild(emailLabel);

			emailField = new MHTextEditWidget("", theme, 0, 0, false, 0, "Enter your email address".Localize());
			emailField.Name = "Enter email textbox";
			emailField.HAnchor = HAnchor.Stretch;
			vContentForEmail.AddChild(emailField);
			
			emailErrorMessage = ErrorMessageGenerator();
			vContentForEmail.AddChild(emailErrorMessage);

			contentRow.AddChild(vContentForEmail);
			#endregion email

			#region password and reenterPassword

			var vContentForPassword = new FlowLayoutWidget(FlowDirection.TopToBottom);
			vContentForPassword.HAnchor = HAnchor.Stretch;

			GuiWidget passwordLabel = LabelGenerator("Password".Localize());
			vContentForPassword.AddChild(passwordLabel);

			passwordField = new MHPasswordTextEditWidget("", theme, 0, 0, false, 0, "Enter your password".Localize());
			passwordField.Name = "Enter password textbox";
			passwordField.HAnchor = HAnchor.Stretch;
			vContentForPassword.AddChild(passwordField);

			passwordErrorMessage = ErrorMessageGenerator();
			vContentForPassword.AddChild(passwordErrorMessage);

			contentRow.AddChild(vContentForPassword);

			var vContentForReenterPassword = new FlowLayoutWidget(FlowDirection.TopToBottom);
			vContentForReenterPassword.HAnchor = HAnchor.Stretch;

			GuiWidget reenterPasswordLabel = LabelGenerator("Re-enter Password".Localize());
			vContentForReenterPassword.AddChild(reenterPasswordLabel);

			reenterPasswordField = new MHPasswordTextEditWidget("", theme, 0, 0, false, 0, "Confirm your Password".Localize());
			reenterPasswordField.Name = "Confirm your password textbox";
			reenterPasswordField.HAnchor = HAnchor.Stretch;
			vContentForReenterPassword.AddChild(reenterPasswordField);

			reenterPasswordErrorMessage = ErrorMessageGenerator();
			vContentForReenterPassword.AddChild(reenterPasswordErrorMessage);

			contentRow.AddChild(vContentForReenterPassword);
			#endregion

			#region processingMessage

			var vContentForProcessingMessage = new FlowLayoutWidget(FlowDirection.LeftToRight);
			vContentForProcessingMessage.HAnchor = HAnchor.Stretch;
			vContentForProcessingMessage.Margin = new BorderDouble(0, 0, 0, 6);

			// Holds the wait text while a request runs; both result handlers clear it.
			processingMessage = new WrappedTextWidget("");
			processingMessage.TextColor = theme.PrimaryAccentColor;
			vContentForProcessingMessage.AddChild(processingMessage);

			contentRow.AddChild(vContentForProcessingMessage);
			#endregion

			contentRow.AddChild(new VerticalSpacer());

			AddPageAction(saveButton);

			// Each field is paired with its own error widget. Username and both passwords only
			// need to be non-empty; the email must also look like an email address. Whether the
			// passwords match is checked separately in the save handler.
			formFields.Add(new FormField(usernameField, usernameErrorMessage, stringValidationHandlers));
			formFields.Add(new FormField(emailField, emailErrorMessage, emailValidationHandlers));
			formFields.Add(new FormField(reenterPasswordField, reenterPasswordErrorMessage, stringValidationHandlers));
			formFields.Add(new FormField(passwordField, passwordErrorMessage, stringValidationHandlers));

			cancelButton.Click += (s, e) =>
			{
				UiThread.RunOnIdle(() =>
				{
					DialogWindow.ChangeToPage(new SignInToAccountForm(authenticationContext));
				});
			};

			saveButton.Click += (s, e) =>
			{
				UiThread.RunOnIdle(() =>
				{
					// first validate the fields
					if (AllFieldsValid())
					{
						// Reached only after every field passed, so both passwords are non-empty
						// here. A mismatch is shown under the first password field and nothing is
						// sent.
						if (passwordField.Text != reenterPasswordField.Text)
						{
							passwordErrorMessage.Text = "Uh oh! Passwords do not match.".Localize();
							passwordErrorMessage.Visible = true;
							return;
						}

						// The button stays hidden until one of the result handlers shows it again.
						saveButton.Visible = false;
						processingMessage.Text = "Please wait while we create your account...".Localize();
						request = new CreateAccountRequest(usernameField.Text, emailField.Text, passwordField.Text);
						// Handlers are attached before Request so that no result event is raised
						// before anyone listens.
						request.RequestSucceeded += request_RequestSucceeded;
						request.RequestFailed += request_RequestFailed;
						request.Request();
					}
				});
			};
		}

		private void request_RequestSucceeded(object sender, EventArgs e)
		{
			// user has been created
			if (request.ErrorCode == null)
			{
				// The success event can still carry an error code; only a null code means the
				// account was created. The username is then stored as the last session username.
				AuthenticationData.Instance.LastSessionUsername = usernameField.Text;
				DialogWindow.ChangeToPage(new ConfirmAccountCreatedForm(authenticationContext));
			}
			else
			{
				// error case
				UiThread.RunOnIdle(() =>
				{
					processingMessage.Text = "";
					// Every error that arrives through the success event shows the same generic
					// message under the password field.
					passwordErrorMessage.Text = "Oops! There was a problem processing your request.".Localize();
					passwordErrorMessage.Visible = true;
					saveButton.Visible = true;
				});
			}
		}

		private void request_RequestFailed(object sender, EventArgs e)
		{
			UiThread.RunOnIdle(() =>
			{
				processingMessage.Text = "";

				// 00 is the code the base class sets when no client token could be obtained, so it
				// is shown as a connection problem.
				if (request.ErrorCode == "00")
				{
					reenterPasswordErrorMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
					reenterPasswordErrorMessage.Visible = true;
				}
				else if (request.ErrorCode == "25")
				{
					// Codes 25 and 24 put the message under the username or email field. Any other
					// code gets the generic message under the re-entered password.
					usernameErrorMessage.Text = "Sorry! Looks like an account already exists for that username.".Localize();
					usernameErrorMessage.Visible = true;
				}
				else if (request.ErrorCode == "24")
				{
					emailErrorMessage.Text = "Sorry! Looks like an account already exists for that email address.".Localize();
					emailErrorMessage.Visible = true;
				}
				else
				{
					reenterPasswordErrorMessage.Text = "Oops! There was a problem creating your account.".Localize();
					reenterPasswordErrorMessage.Visible = true;
				}

				// Every failure path shows the button again, so the user can edit the fields and
				// retry.
				saveButton.Visible = true;
			});
		}
	}
}
