/*
 * Builds a dialog for sharing a library item, either by emailing an invite or by getting a share
 * code, then sends the matching cloud request and shows what came back. The constructor builds
 * every widget first through AddFormElements, then registers the email box with its validators.
 * Continue calls SubmitForm, which validates, then calls GetShareCode or SendShareInvite with
 * ShareItemDigitalKey. Each request hides the options and the Continue button, and its handlers
 * return to the UI thread through UiThread.RunOnIdle. There they show the code or a message chosen
 * from the request's ErrorCode, and Continue stays hidden afterwards.
 */
using System;
using System.Collections.Generic;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.FieldValidation;
using ZenbeLio.MatterControl.VersionManagement;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CloudSharePage : DialogPage
	{
		private ValidationMethods validationMethods;
		private List<FormField> formFields;
		private TextButton continueButton;
		private FlowLayoutWidget shareOptionsContainer;
		private FlowLayoutWidget shareResultsContainer;
		private MHTextEditWidget emailInput;
		private MHTextEditWidget codeReturnedInput;
		private WrappedTextWidget processingMessage;
		private TextWidget codeReturnedWidget;
		private TextWidget codeMessageWidget;
		private RadioButton shareCodeButton;
		private RadioButton shareEmailButton;
		private CloudShareInviteRequest inviteRequest;
		private CloudShareCodeRequest codeRequest;
		public CloudSharePage()
			: base("Close".Localize(), false)
		{
			this.WindowTitle = "MatterControl: " + "Share Library Item".Localize();
			this.HeaderText = $"{"Library".Localize()} - {"Share Options".Localize()}";

			this.AnchorAll();
			this.contentRow.Padding = this.theme.DefaultContainerPadding;

			// Must run before the FormField below is built, because it is what assigns emailInput
			// and processingMessage.
			this.AddFormElements();

			this.formFields = new List<FormField>();
			this.validationMethods = new ValidationMethods();

			// Both checks run against the email text. The field's error widget is
			// processingMessage, so validation errors and request status share one label.
			FormField.ValidationHandler[] formValidationMethods = {
					validationMethods.StringIsNotEmpty,
					validationMethods.StringLooksLikeEmail
				};

			// The email box is the only registered field, so validation only ever concerns it.
			formFields.Add(new FormField(emailInput, processingMessage, formValidationMethods));
		}

		protected void AddFormElements()
		{
			continueButton = theme.CreateDialogButton("Continue".Localize());
			continueButton.Click += (sender, e) =>
			{
				this.SubmitForm();
			};
			this.AddPageAction(continueButton, true);

			// Hidden until a code request succeeds with a null ErrorCode.
			this.shareResultsContainer = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				HAnchor = HAnchor.Stretch,
				Visible = false
			};

			codeReturnedWidget = new TextWidget("Your Share Code".Localize() + ":", pointSize: 12)
			{
				TextColor = theme.TextColor,
				HAnchor = HAnchor.Left
			};
			shareResultsContainer.AddChild(codeReturnedWidget);

			this.codeReturnedInput = new MHTextEditWidget("", theme)
			{
				HAnchor = HAnchor.Stretch,
				MinimumSize = new Vector2(340, 0),
					Margin = new BorderDouble(0, 0, 0, 4),
			};
			shareResultsContainer.AddChild(codeReturnedInput);

			shareResultsContainer.AddChild(new TextWidget("Provide this code to grant someone read-only access.".Localize(), pointSize: 11)
			{
				HAnchor = HAnchor.Left,
				Margin = new BorderDouble(0, 0, 0, 4),
				TextColor = theme.PrimaryAccentColor
			});

			contentRow.AddChild(shareResultsContainer);

			//Share options container
			this.shareOptionsContainer = new FlowLayoutWidget(FlowDirection.TopToBottom);
			this.shareOptionsContainer.HAnchor = HAnchor.Stretch;

			//Invite Someone by Email section begin
			this.shareEmailButton = new RadioButton("Share with someone".Localize(), theme.TextColor, theme.DefaultFontSize)
			{
				Checked = true,
				Margin = new BorderDouble(0),
				HAnchor = HAnchor.Left,
				VAnchor = VAnchor.Fit,
			};
			// Enables the email box only while this radio is checked. ValidateForm skips disabled
			// fields, so with the email option unchecked the email checks do not run.
			this.shareEmailButton.CheckedStateChanged += new EventHandler((s, e) =>
			{
				this.emailInput.Enabled = this.shareEmailButton.Checked;
			});
			shareOptionsContainer.AddChild(shareEmailButton);
			this.emailInput = new MHTextEditWidget("", theme, messageWhenEmpty: "Email address")
			{
				Width = this.Width * 0.5f,
				Margin = new BorderDouble(21, 0, 0, 4),
				HAnchor = HAnchor.Stretch
			};
			this.shareOptionsContainer.AddChild(emailInput);
			// Invite Someone by Email section end

			// Invite Someone by Share Code section begin
			this.shareCodeButton = new RadioButton("Share Code".Localize(), theme.TextColor, theme.DefaultFontSize)
			{
				HAnchor = HAnchor.Left,
				Margin = new BorderDouble(0, 0, 0, 15),
					VAnchor = VAnchor.Fit
			};
			// Greys the share-code message in step with its radio. The message starts disabled to
			// match the email radio being checked first.
			this.shareCodeButton.CheckedStateChanged += new EventHandler((s, e) =>
			{
				this.codeMessageWidget.Enabled = this.shareCodeButton.Checked;
			});
			shareOptionsContainer.AddChild(shareCodeButton);
			this.codeMessageWidget = new TextWidget("Anyone with this code will have access".Localize(), pointSize: 11, textColor: theme.TextColor)
			{
				HAnchor = HAnchor.Left,
				Margin = new BorderDouble(21, 0, 0, 4),
				Enabled = false
			};
			shareOptionsContainer.AddChild(codeMessageWidget);
			// Invite Someone by Share Code section end
			contentRow.AddChild(this.shareOptionsContainer);

			FlowLayoutWidget processingMessageRow = new FlowLayoutWidget(FlowDirection.LeftToRight)
			{
				HAnchor = HAnchor.Stretch,
				Margin = new BorderDouble(0, 0, 0, 6)
			};
			// One label serves for validation errors, progress text and final results.
			processingMessage = new WrappedTextWidget("", pointSize: theme.DefaultFontSize, textColor: theme.TextColor);

			processingMessageRow.AddChild(processingMessage);
			contentRow.AddChild(processingMessageRow);
			contentRow.AddChild(new VerticalSpacer());
		}

		/// <summary>
		/// Hides the options and Continue first so the form cannot be resubmitted while waiting.
		/// Handlers are attached before Request() is called. The request is kept in a field because
		/// both handlers read ErrorCode and ShareCode from it rather than from sender.
		/// </summary>
		protected void GetShareCode(string digitalItemKey)
		{
			this.shareOptionsContainer.Visible = false;
			this.continueButton.Visible = false;
			this.processingMessage.Text = "Please wait. Retrieving share code...".Localize();
			this.codeRequest = new CloudShareCodeRequest(digitalItemKey);
			this.codeRequest.RequestSucceeded += new EventHandler(this.Request_CodeRequestSucceeded);
			this.codeRequest.RequestFailed += new EventHandler<ResponseErrorEventArgs>(this.request_CodeRequestFailed);
			this.codeRequest.Request();
		}

		private void Request_CodeRequestSucceeded(object sender, System.EventArgs e)
		{
			// The success event can still carry a server error code. Only a null code counts as a
			// real success; anything else shows the generic connection message.
			if (codeRequest.ErrorCode == null)
			{
				UiThread.RunOnIdle(() =>
				{
					shareResultsContainer.Visible = true;
					codeReturnedInput.Text = codeRequest.ShareCode;
					// Clearing undo keeps an undo from blanking the returned code. ReadOnly lets
					// the user select and copy the code but not edit it.
					codeReturnedInput.ActualTextEditWidget.ClearUndoHistory();
					codeReturnedInput.ReadOnly = true;
					continueButton.Visible = false;
					// Hides the "Please wait" text so it does not remain below the code.
					processingMessage.Visible = false;
				});
			}
			else
			{
				UiThread.RunOnIdle(() =>
				{
					processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
					continueButton.Visible = false;
				});
			}
		}

		private void request_CodeRequestFailed(object sender, EventArgs e)
		{
			UiThread.RunOnIdle(() =>
			{
				this.processingMessage.Text = "";
				// Code "32" maps to the expired-session message and "43" to the cannot-share
				// message. "00" and any other value, including null, fall through to the
				// connection message.
				if (this.codeRequest.ErrorCode == "00")
				{
					this.processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
				}
				else if (this.codeRequest.ErrorCode == "32")
				{
					this.processingMessage.Text = "Oops! Your session has expired.  Please sign-in again to continue.".Localize();
				}
				else if (this.codeRequest.ErrorCode == "43")
				{
					this.processingMessage.Text = "Oops! You cannot share this item.".Localize();
				}
				else
				{
					this.processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
				}
				// The label is re-shown here in case it was hidden earlier.
				this.processingMessage.Visible = true;
				this.continueButton.Visible = false;
			});
		}

		/// <summary>
		/// Same flow as GetShareCode. The email address is read from the box at call time, after
		/// validation has passed.
		/// </summary>
		protected void SendShareInvite(string digitalItemKey)
		{
			this.shareOptionsContainer.Visible = false;
			this.continueButton.Visible = false;
			this.processingMessage.Text = "Please wait. Sending invite...".Localize();
			inviteRequest = new CloudShareInviteRequest(digitalItemKey, this.emailInput.Text);
			inviteRequest.RequestSucceeded += new EventHandler(this.request_InviteRequestSucceeded);
			inviteRequest.RequestFailed += new EventHandler<ResponseErrorEventArgs>(this.request_InviteRequestFailed);
			inviteRequest.Request();
		}

		private void request_InviteRequestSucceeded(object sender, EventArgs e)
		{
			// As with the code request, a non-null ErrorCode on the success event is treated as a
			// failure.
			if (this.inviteRequest.ErrorCode == null)
			{
				UiThread.RunOnIdle(() =>
				{
					this.processingMessage.Text = "Your invite has been sent!".Localize();
					this.processingMessage.Visible = true;
					this.continueButton.Visible = false;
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

		/// <summary>
		/// Uses the same code-to-message mapping as request_CodeRequestFailed, but reads from
		/// inviteRequest.
		/// </summary>
		private void request_InviteRequestFailed(object sender, EventArgs e)
		{
			UiThread.RunOnIdle(() =>
			{
				this.processingMessage.Text = "";
				if (this.inviteRequest.ErrorCode == "00")
				{
					this.processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
				}
				else if (this.inviteRequest.ErrorCode == "32")
				{
					this.processingMessage.Text = "Oops! Your session has expired.  Please sign-in again to continue.".Localize();
				}
				else if (this.inviteRequest.ErrorCode == "43")
				{
					this.processingMessage.Text = "Oops! You cannot share this item.".Localize();
				}
				else
				{
					this.processingMessage.Text = "Sorry! Unable to connect to server. Please try again later.".Localize();
				}
				this.processingMessage.Visible = true;
				this.continueButton.Visible = false;
			});
		}

		/// <summary>
		/// Returns a full-width container of fixed height with the label pinned to its bottom-left.
		/// The defaults give a 12 pt label in a 28-unit row.
		/// </summary>
		protected GuiWidget LabelGenerator(string labelText, int fontSize = 12, int height = 28)
		{
			GuiWidget container = new GuiWidget()
			{
				HAnchor = HAnchor.Stretch,
				Height = height
			};

			container.AddChild(new TextWidget(labelText, pointSize: fontSize)
			{
				TextColor = theme.TextColor,
				VAnchor = VAnchor.Bottom,
				HAnchor = HAnchor.Left,
				Margin = new BorderDouble(0, 2, 0, 0)
			});

			return container;
		}

		/// <summary>
		/// Returns a hidden red label that grows to fit whatever text is later set on it.
		/// </summary>
		protected TextWidget ErrorMessageGenerator()
		{
			return new TextWidget("", pointSize: 11)
			{
				AutoExpandBoundsToText = true,
				Margin = new BorderDouble(0, 5),
				TextColor = Color.Red,
				HAnchor = HAnchor.Left,
				Visible = false
			};
		}

		/// <summary>
		/// Read only when the form is submitted, so it can be set any time before Continue is
		/// clicked. It is passed unchanged to both request types.
		/// </summary>
		public string ShareItemDigitalKey { get; set; }

		/// <summary>
		/// Each field that is both visible and enabled first has its error widget hidden, so only
		/// current errors show. The loop carries on after a failure so every field is checked.
		/// Returns true when no field was checked.
		/// </summary>
		private bool ValidateForm()
		{
			bool allValid = true;
			foreach (FormField field in formFields)
			{
				if (field.FieldEditWidget.Visible
					&& field.FieldEditWidget.Enabled)
				{
					field.FieldErrorMessageWidget.Visible = false;
					if (!field.Validate())
					{
						allValid = false;
					}
				}
			}
			return allValid;
		}

		/// <summary>
		/// Does nothing if validation fails. Otherwise the share code option is tested before the
		/// email option, and a message is shown if neither radio is checked.
		/// </summary>
		private void SubmitForm()
		{
			if (this.ValidateForm())
			{
				UiThread.RunOnIdle(() =>
				{
					if (this.shareCodeButton.Checked)
					{
						this.GetShareCode(this.ShareItemDigitalKey);
					}
					else if (this.shareEmailButton.Checked)
					{
						this.SendShareInvite(this.ShareItemDigitalKey);
					}
					else
					{
						this.processingMessage.Text = "Oops! Please select a device to continue.".Localize();
						this.processingMessage.Visible = true;
					}
				});
			}
		}
	}
}
