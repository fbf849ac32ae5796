/*
 * Shows that sign-up succeeded, with a Continue button that opens the sign-in page using the same
 * authentication context.
 */
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class ConfirmAccountCreatedForm : AuthenticationFormBase
	{
		private AuthenticationContext authenticationContext;
		public ConfirmAccountCreatedForm(AuthenticationContext authenticationContext)
		{
			this.authenticationContext = authenticationContext;
			HeaderText = "Account created".Localize();
			TextButton continueButton = theme.CreateDialogButton("Continue".Localize());
			continueButton.Name = "Continue to Sign In Button";

			var vContentBetweenFieldsAndButtons = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				HAnchor = HAnchor.Stretch
			};
			vContentBetweenFieldsAndButtons.AddChild(LabelGenerator("Success! Your account has been created.".Localize()));
			vContentBetweenFieldsAndButtons.AddChild(LabelGenerator("Please sign in to continue.".Localize()));
			contentRow.AddChild(vContentBetweenFieldsAndButtons);

			AddPageAction(continueButton);

			continueButton.Click += (s, e) =>
			{
				// The page switch waits for the UI idle loop instead of running inside the click
				// handler.
				UiThread.RunOnIdle(() =>
				{
					// formFields stays empty on this page, so AllFieldsValid returns true and each
					// click moves to sign-in.
					if (AllFieldsValid())
					{
						DialogWindow.ChangeToPage(new SignInToAccountForm(authenticationContext));
					}
				});
			};
		}
	}
}
