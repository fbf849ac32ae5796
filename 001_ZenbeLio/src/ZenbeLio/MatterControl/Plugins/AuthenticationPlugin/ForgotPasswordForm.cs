/*
 * Collects an email address, checks it through the inherited form-field validation, and sends a
 * PasswordResetRequest when Reset Password is clicked. The click hides the button and shows a wait
 * message. The request's succeeded and failed events then either move the dialog to
 * ResetPasswordForm, or restore the button and show a message under the email field. The request
 * is kept in a field so both handlers can read its ErrorCode, and Cancel returns to
 * SignInToAccountForm with the same authentication context.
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
	public class ForgotPasswordForm : AuthenticationFormBase
	{
		private GuiWidget saveButton;
		private MHTextEditWidget emailField;
		private TextWidget processingMessage;
		private WrappedTextWidget emailErrorMessage;
		/// <summary>
		/// Replaced on each Reset Password click that passes validation, so the result handlers
		/// read ErrorCode from the request started most recently.
		/// </summary>
		private PasswordResetRequest request;

		/// <summary>
		/// Passed unchanged to the sign-in and reset-password pages that this form switches to.
		/// </summary>
		private AuthenticationContext authenticationContext;

		public ForgotPasswordForm(AuthenticationContext authenticationContext)
		{
			this.authenticationContext = authenticationContext;

			HeaderText = "What was my password again?".Localize();

			var cancelButton = theme.CreateDialogButton("Cancel".Localize());
			saveButton = theme.CreateDialogButton("Reset Password".Localize());

			// _____ Email
			var emailFieldRow = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				HAnchor = HAnchor.Stretch
			};

			var emailFieldLabel = LabelGenerator("Email Address".Localize(), 12);
			emailFieldRow.AddChild(emailFieldLabel);

			emailField = new MHTextEditWidget(
					text: "",
					theme: theme,
					pixelHeight: 0,
					pixelWidth: 0,
					tabIndex: 0,
					messageWhenEmpty: "Enter your email address".Localize());
			emailField.HAnchor = HAnchor.Stretch;
			emailFieldRow.AddChild(emailField);

			emailErrorMessage = ErrorMessageGenerator();
			emailFieldRow.AddChild(emailErrorMessage);

			contentRow.AddChild(emailFieldRow);

			// processing message
			var statusMessage = new FlowLayoutWidget()
			{
				HAnchor = HAnchor.Stretch,
				Margin = new BorderDouble(0, 0, 0, 6)
			};

			processingMessage = new TextWidget("", 0, 0, 12);
			processingMessage.AutoExpandBoundsToText = true;
			processingMessage.TextColor = theme.PrimaryAccentColor;
			statusMessage.AddChild(processingMessage);

			contentRow.AddChild(statusMessage);

			contentRow.AddChild(new VerticalSpacer());

			// _____ Instructions
			var helpRow = new FlowLayoutWidget()
			{
				HAnchor = HAnchor.Stretch,
			};

			var helpMessage = new TextWidget("A password reset code will be sent to your email.".Localize())
			{
				VAnchor = VAnchor.Bottom,
				TextColor = theme.LightTextColor
			};
			helpRow.AddChild(helpMessage);

			contentRow.AddChild(helpRow);

			AddPageAction(saveButton, true);

			// Pairs the email field with its error label so AllFieldsValid checks it before any
			// request is sent.
			formFields.Add(new FormField(emailField, emailErrorMessage, stringValidationHandlers));

			// wire up controls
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
					// Nothing is sent unless the registered fields pass validation; in that case
					// the save button stays visible and no wait message appears.
					if (AllFieldsValid())
					{
						// show processing message
						saveButton.Visible = false;
						processingMessage.Text = "Please wait. Emailing reset code...".Localize();

						// The save button was hidden just above, so it cannot start a second
						// request until one of the handlers below makes it visible again.
						request = new PasswordResetRequest(emailField.Text);
						request.RequestSucceeded += (sender, e2) => { request_RequestSucceeded(sender, e2); };
						request.RequestFailed += (sender, e2) => { request_RequestFailed(sender, e2); };
						request.Request();
					}
				});
			};
		}

		private void request_RequestSucceeded(object sender, System.EventArgs e)
		{
			// A succeeded event still counts as an error when ErrorCode is set; only a null code
			// moves on to ResetPasswordForm, otherwise the wait text is cleared and the button
			// comes back.
			if (request.ErrorCode == null)
			{
				DialogWindow.ChangeToPage(new ResetPasswordForm(authenticationContext));
			}
			else
			{
				UiThread.RunOnIdle(() =>
				{
					processingMessage.Text = "";
					emailErrorMessage.Text = "Oops! There was a problem processing your request.".Localize();
					emailErrorMessage.Visible = true;
					saveButton.Visible = true;
				});
			}
		}

		private void request_RequestFailed(object sender, System.EventArgs e)
		{
			UiThread.RunOnIdle(() =>
			{
				processingMessage.Text = "";

				// Code "00" and code "51" each get their own message, and any other code falls to
				// the generic one; every branch shows the save button again so the user can retry.
				if (request.ErrorCode == "00")
				{
					emailErrorMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
				}
				else if (request.ErrorCode == "51")
				{
					emailErrorMessage.Text = "Sorry! We couldn't find that account.".Localize();
				}
				else
				{
					emailErrorMessage.Text = "Oops! There was a problem resetting your password.".Localize();
				}

				emailErrorMessage.Visible = true;
				saveButton.Visible = true;
			});
		}
	}
}
