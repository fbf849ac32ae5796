/*
 * Dialog page where the user types a share code and redeems it against the cloud library.
 * AddFormElements builds the code entry, a message line, and the Continue and Done buttons. The
 * constructor then registers the entry as a required field whose error text goes to that same
 * message line. Continue or Enter validates the form, then on the idle loop hides the entry and
 * starts a CloudShareRedeemCodeRequest. The request's success and failure events queue UI updates
 * that choose a message from its ErrorCode; on success they also show Done and switch the
 * application to the shared library.
 */
using System.Collections.Generic;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.Plugins.CloudServices.CloudLibrary;
using ZenbeLio.MatterControl.FieldValidation;
using ZenbeLio.MatterControl.Library.Widgets;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CloudShareRedeemPage : DialogPage
	{
		protected FlowLayoutWidget messageContainer = null;
		protected TextWidget submissionStatus;

		protected ValidationMethods validationMethods;
		protected List<FormField> formFields;
		protected FormField.ValidationHandler[] stringValidationHandlers;
		protected FormField.ValidationHandler[] emailValidationHandlers;
		protected FormField.ValidationHandler[] phoneValidationHandlers;

		GuiWidget continueButton;
		GuiWidget doneButton;

		WrappedTextWidget processingMessage;
		List<KeyedRadioButton> ShareOptionList = new List<KeyedRadioButton>();

		MHTextEditWidget codeInput;
		TextWidget codeInputLabel;
		FlowLayoutWidget codeInputContainer;

		/// <summary>
		/// Kept as a field so the event handlers can read its ErrorCode after the request ends. It
		/// is replaced on each redeem attempt.
		/// </summary>
		CloudShareRedeemCodeRequest redeemRequest;

		public CloudShareRedeemPage()
			: base()
		{
			WindowTitle = "Redeem Code".Localize();
			HeaderText = "Library - Enter Share Code".Localize();
			AnchorAll();

			// Must run before the field setup below, because it creates codeInput,
			// processingMessage and both buttons, which the form field and the click handlers use.
			AddFormElements();

			// setup all the various form fields
			formFields = new List<FormField>();
			validationMethods = new ValidationMethods();

			stringValidationHandlers = new FormField.ValidationHandler[] {
				validationMethods.StringIsNotEmpty,
			};
			emailValidationHandlers = new FormField.ValidationHandler[] {
				validationMethods.StringIsNotEmpty,
				validationMethods.StringLooksLikeEmail,
			};
			phoneValidationHandlers = new FormField.ValidationHandler[] {
				validationMethods.StringIsNotEmpty,
				validationMethods.StringLooksLikePhoneNumber,
			};

			// The code box is the only field registered. processingMessage doubles as its error
			// widget, so validation errors and request progress share one line.
			formFields.Add(new FormField(codeInput, processingMessage, stringValidationHandlers));

			doneButton.Click += (s, e) =>  UiThread.RunOnIdle(this.DialogWindow.Close);

			this.continueButton.Click += (s, e) =>
			{
				// Redeeming starts only when every visible field passes. RunOnIdle defers the
				// network start until after the click has been handled.
				if (ValidateForm())
				{
					// now submit the form
					UiThread.RunOnIdle(RedeemShareCode);
				}
			};
		}

		protected void AddFormElements()
		{
			continueButton = this.theme.CreateDialogButton("Continue".Localize());
			continueButton.Name = "Continue Button";
			doneButton = this.theme.CreateDialogButton("Done".Localize());
			doneButton.Name = "Done Button";
			// Hidden until a redeem succeeds; the success handler is the only place that shows it.
			doneButton.Visible = false;

			this.codeInputContainer = new FlowLayoutWidget(FlowDirection.TopToBottom);
			this.codeInputContainer.HAnchor = HAnchor.Stretch;

			codeInputLabel = new TextWidget("Enter Share Code".Localize() + ":", pointSize: 12);
			codeInputLabel.TextColor = theme.TextColor;
			codeInputLabel.HAnchor = HAnchor.Left;

			codeInputContainer.AddChild(codeInputLabel);

			codeInput = new MHTextEditWidget("", theme: this.theme)
			{
				Name = "Share Code TextWidget",
				Margin = new BorderDouble(0, 0, 0, 4),
				HAnchor = HAnchor.Stretch
			};

			// Enter is routed through the Continue button, so typing a code and pressing Enter
			// takes the same validation path as clicking.
			codeInput.ActualTextEditWidget.EnterPressed += (s, e) =>
			{
				this.continueButton.InvokeClick();
			};

			codeInputContainer.AddChild(codeInput);

			
			var infoToReadOnlyMsg = new TextWidget("This code to will provide read-only access.".Localize(), pointSize: 11)
			{
				HAnchor = HAnchor.Left,
				Margin = new BorderDouble(0, 0, 0, 4),
				TextColor = theme.PrimaryAccentColor
			};
			
			codeInputContainer.AddChild(infoToReadOnlyMsg);
			
			contentRow.AddChild(codeInputContainer);

			var processingMessageRow = new FlowLayoutWidget(FlowDirection.LeftToRight)
			{
				HAnchor = HAnchor.Stretch,
				Margin = new BorderDouble(0, 0, 0, 6),
			};

			processingMessage = new WrappedTextWidget("", pointSize: 12)
			{
				TextColor = theme.PrimaryAccentColor
			};
			processingMessageRow.AddChild(processingMessage);
			contentRow.AddChild(processingMessageRow);

			var shareHintMessage = new WrappedTextWidget(
				"You can also share items with friends, navigate to your Cloud Library Folder and select 'Share' on items you have added.".Localize(),
				pointSize: 11)
			{
				TextColor = theme.TextColor,
			};
			contentRow.AddChild(shareHintMessage);

			contentRow.AddChild(new VerticalSpacer());

			this.AddPageAction(continueButton);
			this.AddPageAction(doneButton);
		}

		private string GetShareOption()
		{
			foreach (var radioButton in this.ShareOptionList)
			{
				if (radioButton.Checked)
				{
					return radioButton.Key;
				}
			}

			return null;
		}

		/// <summary>
		/// Hides the entry and both buttons so the code cannot be resubmitted while the request is
		/// running.
		/// </summary>
		void RedeemShareCode()
		{
			this.codeInputContainer.Visible = false;
			this.continueButton.Visible = false;
			this.doneButton.Visible = false;
			this.processingMessage.Text = "Please wait. Redeeming code...".Localize();

			// The code is sent exactly as typed, without trimming or other changes.
			redeemRequest = new CloudShareRedeemCodeRequest(codeInput.Text);
			redeemRequest.RequestSucceeded += Request_RedeemRequestSucceeded;
			redeemRequest.RequestFailed += Request_RedeemRequestFailed;
			redeemRequest.Request();
		}

		void Request_RedeemRequestSucceeded(object sender, System.EventArgs e)
		{
			// Only a null ErrorCode counts as a real success. A non-null code on the success event
			// is shown with the connection-problem text.
			if (redeemRequest.ErrorCode == null)
			{
				UiThread.RunOnIdle(() => 
				{
                    this.processingMessage.Text = "Your code has been redeemed.  Please check your 'Shared With Me' folder in your Library.".Localize();
                    this.processingMessage.Visible = true;
					this.continueButton.Visible = false;
					this.HideCancelButton();
					this.doneButton.Visible = true;
					ApplicationController.Instance.SwitchToSharedLibrary();
				});
			}
			else
			{
				UiThread.RunOnIdle(() =>
				{
					this.processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
					this.continueButton.Visible = false;
				});
			}
		}

		void Request_RedeemRequestFailed(object sender, System.EventArgs e)
		{
			UiThread.RunOnIdle(() =>
			{
				this.processingMessage.Text = "";
				// Maps codes to messages. "00" comes from SendRequest when no reply arrived, while
				// "32" (expired session) and "40" (invalid code) come from the server. Anything
				// else, including "01" for an unreadable reply, gets the generic connection text.
				if (redeemRequest.ErrorCode == "00")
				{
					// Couldn't connect.
					this.processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
				}
				else if (redeemRequest.ErrorCode == "32")
				{
					// Expired Session ID
					this.processingMessage.Text = "Oops! Your session has expired.  Please sign-in again to continue.".Localize();
				}
				else if (redeemRequest.ErrorCode == "40")
				{
					// Invalid code
					this.processingMessage.Text = "Oops! Invalid code.".Localize();
				}
				else
				{
					// Unexpected failure
					this.processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
				}
				this.processingMessage.Visible = true;
				this.continueButton.Visible = false;
				this.doneButton.Visible = false;
			});
		}

		/// <summary>
		/// Checks every visible field without stopping at the first failure, so each invalid field
		/// shows its own message. Hidden fields are skipped and count as passing.
		/// </summary>
		private bool ValidateForm()
		{
			bool validationPassed = true;
			foreach (FormField field in formFields)
			{
				if (field.FieldEditWidget.Visible == true)
				{
					// Clears the previous error before revalidating, so a field that is now valid
					// loses its old message.
					field.FieldErrorMessageWidget.Visible = false;
					if (field.Validate() == false)
					{
						validationPassed = false;
					}
				}
			}

			return validationPassed;
		}

		/// <summary>
		/// Key handler with the same effect as the Continue click: validate the form, then redeem
		/// on the idle loop.
		/// </summary>
		protected void SubmitFormEnterKey(object sender, KeyEventArgs keyEvent)
		{
			if (ValidateForm())
			{
				// now submit the form
				UiThread.RunOnIdle(RedeemShareCode);
			}
		}
	}
}
