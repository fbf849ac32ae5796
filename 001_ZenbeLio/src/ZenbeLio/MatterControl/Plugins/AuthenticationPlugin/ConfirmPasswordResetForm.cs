/*
 * Tells the user their password was updated and offers a Continue button that leads to the sign-in
 * page with the given authentication context.
 */
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class ConfirmPasswordResetForm : AuthenticationFormBase
	{
		/// <summary>
		/// The context is only captured by the click lambda; it is not kept in a field.
		/// </summary>
		public ConfirmPasswordResetForm(AuthenticationContext authenticationContext) : base()
		{
			HeaderText = "Password update complete".Localize();
			TextButton continueButton = theme.CreateDialogButton("Continue".Localize());

			var vContentBetweenFieldsAndButtons = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				HAnchor = HAnchor.Stretch
			};

			GuiWidget line1 = LabelGenerator("Success! Your password has been updated.".Localize());
			GuiWidget line2 = LabelGenerator("Please sign in to continue.".Localize());

			vContentBetweenFieldsAndButtons.AddChild(line1);
			vContentBetweenFieldsAndButtons.AddChild(line2);
			contentRow.AddChild(vContentBetweenFieldsAndButtons);

			AddPageAction(continueButton);

			continueButton.Click += (s, e) =>
			{
				UiThread.RunOnIdle(() =>
				{
					// No fields are registered on this page, so this check always passes and
					// Continue always opens sign-in.
					if (AllFieldsValid())
					{
						DialogWindow.ChangeToPage(new SignInToAccountForm(authenticationContext));
					}
				});
			};
		}
	}
}
