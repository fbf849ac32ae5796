/*
 * Lets the user enter the emailed reset code and a new password twice, then sends a
 * PasswordChangeRequest when Change Password is clicked. Three fields are registered for
 * validation, and once they pass, the two password entries must also match before the button is
 * hidden and the request is sent. The request's events either move the dialog to
 * ConfirmPasswordResetForm, or clear the wait message, put an error under the confirm field and
 * show the button again. Cancel goes back to SignInToAccountForm.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.Font;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.FieldValidation;
using ZenbeLio.MatterControl.VersionManagement;
using static ZenbeLio.Localizations.TranslationMap;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class ResetPasswordForm : AuthenticationFormBase
	{
		private GuiWidget saveButton;
		private MHTextEditWidget resetCodeField;
		private MHPasswordTextEditWidget passwordField;
		private MHPasswordTextEditWidget confirmPasswordField;
		private WrappedTextWidget resetCodeMessage;
		private WrappedTextWidget passwordErrorMessage;
		private WrappedTextWidget passwordConfirmErrorMessage;
		private WrappedTextWidget processingMessage;
		/// <summary>
		/// Holds the request from the latest valid submit so both result handlers can read its
		/// ErrorCode.
		/// </summary>
		private PasswordChangeRequest request;

		private AuthenticationContext authenticationContext;

		public ResetPasswordForm(AuthenticationContext authenticationContext)
		{
			this.authenticationContext = authenticationContext;

			HeaderText = "Update my password".Localize();

			var cancelButton = theme.CreateDialogButton("Cancel".Localize());
			saveButton = theme.CreateDialogButton("Change Password".Localize());

			// processing message
			var statusMessage = new FlowLayoutWidget()
			{
				HAnchor = HAnchor.Stretch,
				Margin = new BorderDouble(0, 0, 0, 6)
			};

			// ForgotPasswordForm opens this page after its reset request reports no error code, so
			// this message is shown from the start with no condition.
			var successMessage = new TextWidget("Success! Please check your email for the reset code.".Localize(), 0, 0, 12);
			successMessage.AutoExpandBoundsToText = true;
			successMessage.TextColor = theme.PrimaryAccentColor;
			statusMessage.AddChild(successMessage);

			contentRow.AddChild(statusMessage);

			// _____ Reset code + error message
			var resetWrapper = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				HAnchor = HAnchor.Stretch,
			};

			var resetCodeLabel = LabelGenerator("Password Reset Code".Localize(), 12);
			var resetCodeInstructions = LabelGenerator("A six-digit code - sent to your email account".Localize(), 9);

			resetWrapper.AddChild(resetCodeLabel);
			resetWrapper.AddChild(resetCodeInstructions);

			resetCodeField = new MHTextEditWidget(
					text: "",
					theme: theme,
					pixelHeight: 0,
					pixelWidth: 0,
					tabIndex: 0,
					messageWhenEmpty: "Enter reset code".Localize());
			resetCodeField.HAnchor = HAnchor.Stretch;
			resetWrapper.AddChild(resetCodeField);

			resetCodeMessage = ErrorMessageGenerator();
			resetWrapper.AddChild(resetCodeMessage);

			contentRow.AddChild(resetWrapper);

			// _____ New "Password" Field
			var passWrapper = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				HAnchor = HAnchor.Stretch,
			};

			var titleRow = new FlowLayoutWidget()
			{
				HAnchor = HAnchor.Stretch
			};

			var passwordLabel = LabelGenerator("New Password".Localize(), 12);

			passWrapper.AddChild(passwordLabel);

			passwordField = new MHPasswordTextEditWidget(
					text: "",
					theme: theme,
					pixelHeight: 0,
					pixelWidth: 0,
					tabIndex: 1,
					messageWhenEmpty: "Enter your new password".Localize());
			passwordField.HAnchor = HAnchor.Stretch;
			passWrapper.AddChild(passwordField);

			passwordErrorMessage = ErrorMessageGenerator();
			passWrapper.AddChild(passwordErrorMessage);

			contentRow.AddChild(passWrapper);

			// _____ Confirm Password Field
			var confirmPassWrapper = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				HAnchor = HAnchor.Stretch,
			};

			var confirmPassTitleRow = new FlowLayoutWidget()
			{
				HAnchor = HAnchor.Stretch
			};

			var confirmPasswordLabel = LabelGenerator("Re-enter New Password".Localize(), 12);

			confirmPassWrapper.AddChild(confirmPasswordLabel);

			confirmPasswordField = new MHPasswordTextEditWidget(
					text: "",
					theme: theme,
					pixelHeight: 0,
					pixelWidth: 0,
					tabIndex: 2,
					messageWhenEmpty: "Confirm your new password".Localize());
			confirmPasswordField.HAnchor = HAnchor.Stretch;
			confirmPassWrapper.AddChild(confirmPasswordField);

			passwordConfirmErrorMessage = ErrorMessageGenerator();
			confirmPassWrapper.AddChild(passwordConfirmErrorMessage);

			contentRow.AddChild(confirmPassWrapper);

			// _____ error message
			var messageRow = new FlowLayoutWidget()
			{
				HAnchor = HAnchor.Stretch,
				Margin = new BorderDouble(0, 0, 0, 6)
			};

			// Starts empty and is filled only while a change request is pending; both result
			// handlers clear it again.
			processingMessage = new WrappedTextWidget("", 12);
			processingMessage.TextColor = theme.PrimaryAccentColor;
			messageRow.AddChild(processingMessage);

			contentRow.AddChild(messageRow);

			contentRow.AddChild(new VerticalSpacer());

			AddPageAction(saveButton, true);

			// Each field is paired with the error label placed directly under it, so a validation
			// failure shows beside the matching input.
			formFields.Add(new FormField(resetCodeField, resetCodeMessage, stringValidationHandlers));
			formFields.Add(new FormField(confirmPasswordField, passwordConfirmErrorMessage, stringValidationHandlers));
			formFields.Add(new FormField(passwordField, passwordErrorMessage, stringValidationHandlers));

			// wire up controls
			cancelButton.Click += (sender, e) =>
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
					if (AllFieldsValid())
					{
						// Checked only after validation passes. For example, "abc1" against "abc2"
						// differ, so the mismatch message appears under the new-password field
						// (not the confirm field), nothing is sent, and the save button stays
						// visible.
						if (passwordField.Text != confirmPasswordField.Text)
						{
							passwordErrorMessage.Text = "Uh oh! Passwords do not match.".Localize();
							passwordErrorMessage.Visible = true;
							return;
						}

						// show processing message
						saveButton.Visible = false;
						// The save button was hidden just above, so no second request can be
						// started from it until a handler shows it again.
						processingMessage.Text = "Please wait while we update your password...".Localize();

						// Only the reset code and the new password are sent; the re-entered copy
						// served just the match check above.
						request = new PasswordChangeRequest(resetCodeField.Text, passwordField.Text);
						request.RequestSucceeded += (sender, e2) => { request_RequestSucceeded(sender, e2); };
						request.RequestFailed += (sender, e2) => { request_RequestFailed (sender, e2); };
						request.Request();
					}
				});
			};
		}

		private void request_RequestSucceeded(object sender, System.EventArgs e)
		{
			// A null ErrorCode is the only path to ConfirmPasswordResetForm; a succeeded event
			// that carries a code is reported as a processing problem under the confirm field.
			if (request.ErrorCode == null)
			{
				DialogWindow.ChangeToPage(new ConfirmPasswordResetForm(authenticationContext));
			}
			else
			{
				UiThread.RunOnIdle(() =>
				{
					processingMessage.Text = "";

					passwordConfirmErrorMessage.Text = "Oops! There was a problem processing your request.".Localize();
					passwordConfirmErrorMessage.Visible = true;
					saveButton.Visible = true;
				});
			}
		}

		private void request_RequestFailed(object sender, System.EventArgs e)
		{
			UiThread.RunOnIdle(() =>
			{
				processingMessage.Text = "";

				// Every server error is shown under the confirm-password field: "00" gives the
				// connection message, "52" the invalid-code message, "53" the expired-code
				// message, and any other code the generic one. The save button is shown again
				// after any branch.
				if (request.ErrorCode == "00")
				{
					passwordConfirmErrorMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
					passwordConfirmErrorMessage.Visible = true;
				}
				else if (request.ErrorCode == "52")
				{
					passwordConfirmErrorMessage.Text = "Sorry! Looks like that reset code is invalid.".Localize();
					passwordConfirmErrorMessage.Visible = true;
				}
				else if (request.ErrorCode == "53")
				{
					passwordConfirmErrorMessage.Text = "Sorry! Looks like that reset code has expired.".Localize();
					passwordConfirmErrorMessage.Visible = true;
				}
				else
				{
					passwordConfirmErrorMessage.Text = "Oops! There was a problem updating your password.";
					passwordConfirmErrorMessage.Visible = true;
				}
				saveButton.Visible = true;
			});
		}
	}
}
