using System;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.FieldValidation;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.Plugins;
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.MatterControl.VersionManagement;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	/// <summary>
	/// Sign-in page. On success it closes the dialog, or opens printer syncing when a caller passed
	/// an authentication context.
	/// </summary>
	public class SignInToAccountForm : AuthenticationFormBase
	{
		private GuiWidget signInButton;
		private MHTextEditWidget usernameField;
		private MHPasswordTextEditWidget passwordField;
		private WrappedTextWidget passwordErrorMessage;
		private TextWidget processingMessage;
		private AuthenticationContext authenticationContext;

		/// <summary>
		/// With no context, a successful sign-in closes the dialog instead of going on to printer
		/// syncing.
		/// </summary>
		public SignInToAccountForm()
			: this(null)
		{

		}

		public SignInToAccountForm(AuthenticationContext authenticationContext)
		{
			this.authenticationContext = authenticationContext;
			this.HeaderText = "Sign in to my account".Localize();

			WrappedTextWidget userValidationMessage;

			// User
			{
				FlowLayoutWidget userField = new FlowLayoutWidget(FlowDirection.TopToBottom)
				{
					HAnchor = HAnchor.Right,
					Margin = new BorderDouble(0, 3),
				};
				contentRow.AddChild(userField);

				userField.AddChild(this.LabelGenerator("Username or Email".Localize(), 12));

				usernameField = new MHTextEditWidget("", theme, 0, 0, false, 0, "Enter your username or email address".Localize())
				{
					Name = "Sign In User Name Edit",
					HAnchor = HAnchor.Right,
				};

				// The typed username is stored on each edit so the field comes back filled next
				// time.
				usernameField.ActualTextEditWidget.EditComplete += (s, e) =>
				{
					AuthenticationData.Instance.LastSessionUsername = usernameField.Text;
				};

				// The pattern match skips a null stored username, so the field stays empty.
				if (AuthenticationData.Instance.LastSessionUsername is string username)
				{
					usernameField.Text = username;
				}

				userField.AddChild(usernameField);

				userValidationMessage = this.ErrorMessageGenerator();
				userField.AddChild(userValidationMessage);
			}

			// Password
			{
				FlowLayoutWidget passwordContainer = new FlowLayoutWidget(FlowDirection.TopToBottom)
				{
					HAnchor = HAnchor.Right,
					Margin = new BorderDouble(0, 3),
				};
				contentRow.AddChild(passwordContainer);

				FlowLayoutWidget passwordLabelArea = new FlowLayoutWidget(FlowDirection.LeftToRight)
				{
					HAnchor = HAnchor.Right
				};
				passwordContainer.AddChild(passwordLabelArea);
				var linkLabel = new LinkLabel("Forgot Password".Localize(), theme)
				{
					VAnchor = VAnchor.Bottom
				};
				linkLabel.Click += (s, e) =>
				{
					// The current context, which may be null, is passed on so the flow can
					// continue from that form.
					DialogWindow.ChangeToPage(new ForgotPasswordForm(this.authenticationContext));
				};
				passwordLabelArea.AddChild(this.LabelGenerator("Password".Localize(), 12));
				passwordLabelArea.AddChild(new HorizontalSpacer());
				passwordLabelArea.AddChild(linkLabel);

				passwordField = new MHPasswordTextEditWidget("", theme, 0, 0, false, 0, "Enter your password".Localize())
				{
					Name = "Sign In Password Edit",
					HAnchor = HAnchor.Right,
				};
				passwordContainer.AddChild(passwordField);

				passwordContainer.AddChild(passwordErrorMessage = this.ErrorMessageGenerator());

				// Show Password check box
				CheckBox showPassword = new CheckBox("Show Password".Localize(), 12)
				{
					Margin = new BorderDouble(5, 5, 5, 8),
					Checked = !passwordField.Hidden,
					TextColor = theme.TextColor
				};
				// The password shows while the box is checked; the box starts with the field's
				// current state.
				showPassword.CheckedStateChanged += (s, e) =>
				{
					passwordField.Hidden = !showPassword.Checked;
				};
				passwordContainer.AddChild(showPassword);
			}

			// Processing layout
			{
				FlowLayoutWidget processingRow = new FlowLayoutWidget(FlowDirection.LeftToRight)
				{
					HAnchor = HAnchor.Right,
					Margin = new BorderDouble(0, 0, 0, 6),
				};
				processingMessage = new TextWidget("", pointSize: 12)
				{
					AutoExpandBoundsToText = true,
					TextColor = theme.PrimaryAccentColor,
				};
				processingRow.AddChild(processingMessage);

				contentRow.AddChild(processingRow);
			}

			// Add a filler between the top and bottom rows
			contentRow.AddChild(new VerticalSpacer());

			// New User row
			{
				FlowLayoutWidget notSignedInLayout = new FlowLayoutWidget(FlowDirection.LeftToRight)
				{
					HAnchor = HAnchor.Right,
				};
				contentRow.AddChild(notSignedInLayout);

				notSignedInLayout.AddChild(
					new TextWidget("New User?".Localize() + " ", pointSize: 12)
					{
						VAnchor = VAnchor.Bottom,
						TextColor = theme.TextColor,
					});

				var createAccount = new LinkLabel("Create An Account".Localize(), theme)
				{
					Name = "Create An Account Link",
					VAnchor = VAnchor.Bottom,
				};
				createAccount.Click += (s, e) =>
				{
					DialogWindow.ChangeToPage(new CreateAccountForm(this.authenticationContext));
				};

				notSignedInLayout.AddChild(createAccount);
			}

			signInButton = this.theme.CreateDialogButton("Sign in".Localize());
			signInButton.Name = "Sign In Button";
			this.AddPageAction(signInButton);

			// Both fields use the same string validators; AllFieldsValid checks them before any
			// request is sent.
			formFields.Add(new FormField(usernameField, userValidationMessage, stringValidationHandlers));
			formFields.Add(new FormField(passwordField, passwordErrorMessage, stringValidationHandlers));

			// The button and the Enter key share one handler, so both go through the same
			// validation and request.
			signInButton.Click += Process_SignIn;
			passwordField.ActualTextEditWidget.EnterPressed += Process_SignIn;
		}

		private void Process_SignIn(object sender, EventArgs eventArgs)
		{
			// onIdle
			UiThread.RunOnIdle(ProcessSignIn);

			// Runs on idle. Nothing happens if validation fails, and the button stays visible.
			void ProcessSignIn()
			{
				// If the data is valid continue the signin process.
				if (this.AllFieldsValid())
				{
					// Disable the signin button and notify the user that their request is processing.
					signInButton.Visible = false;
					processingMessage.Text = "Please wait. Signing in...".Localize();

					AuthenticationSessionRequest request = new AuthenticationSessionRequest(usernameField.Text, passwordField.Text);
					request.RequestSucceeded += (s, e) =>
					{
						// The result is marshalled onto the UI thread, where the session is set
						// before the error code is checked.
						UiThread.RunOnIdle(async () =>
						{
							// Setting the session fails with an error code when the reply lacks its values;
							// only a null code goes on to clear workspaces, reload and close or advance.
							request.SetActiveSession();

							// If request succeeded
							if (request.ErrorCode == null)
							{
								ApplicationController.Instance.Workspaces.Clear();

								// Reload all printers for the new user - this will load cloud settings
								await ApplicationController.Instance.ReloadAll();

								// A null context means the caller is not waiting on a later step,
								// so the dialog simply closes.
								if (this.authenticationContext == null)
								{
									// If nothing is waiting at context as the caller, close the dialog
									this.DialogWindow.Close();
								}
								else
								{
									// Otherwise move on to syncing printers page where user selects default printer
									this.DialogWindow.ChangeToPage(new SyncingPrintersPage(this.authenticationContext));
								}
							}
							else
							{
								processingMessage.Text = "";
								passwordErrorMessage.Text = "Oops! There was a problem processing your request.".Localize();
								passwordErrorMessage.Visible = true;

								signInButton.Visible = true;
							}
						});
					};

					request.RequestFailed += (s, e) =>
					{
						UiThread.RunOnIdle(() =>
						{
							processingMessage.Text = "";
							// Code "00" means the server could not be reached, and "36" means too
							// many attempts; any other code is reported as bad credentials.
							if (request.ErrorCode == "00")
							{
								passwordErrorMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
							}
							else if (request.ErrorCode == "36")
							{
								passwordErrorMessage.Text = "Sorry! Too many sign in attempts. Please try again later.".Localize();
							}
							else
							{
								passwordErrorMessage.Text = "Oops! Invalid username, email or password.".Localize();
							}
							passwordErrorMessage.Visible = true;

							signInButton.Visible = true;
						});
					};

					// Sends the request; results arrive through the handlers above, each of which
					// hops back to the UI thread.
					request.Request();
				}
			}
		}
	}
}
