/*
 * Gives the account dialogs a shared base. It builds the validator arrays once per form, makes
 * labels and hidden red error text, and checks whatever fields a subclass adds to formFields.
 * Subclasses fill formFields after building their widgets, then call AllFieldsValid from button
 * handlers before sending anything.
 */
using System.Collections.Generic;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Font;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.FieldValidation;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class AuthenticationFormBase : DialogPage
	{
		protected TextWidget submissionStatus;
		protected ValidationMethods validationMethods;
		protected List<FormField> formFields;
		protected FormField.ValidationHandler[] stringValidationHandlers;
		protected FormField.ValidationHandler[] emailValidationHandlers;
		protected FormField.ValidationHandler[] phoneValidationHandlers;

		public AuthenticationFormBase() : base(null, false)
		{
			this.AnchorAll();
			formFields = new List<FormField>();

			validationMethods = new ValidationMethods();

			// Each array goes to a FormField: email and phone values must pass the non-empty check
			// and then their format check.
			stringValidationHandlers = new FormField.ValidationHandler[] {
				validationMethods.StringIsNotEmpty
			};

			emailValidationHandlers = new FormField.ValidationHandler[] {
				validationMethods.StringIsNotEmpty,
				validationMethods.StringLooksLikeEmail,
			};

			phoneValidationHandlers = new FormField.ValidationHandler[] {
				validationMethods.StringIsNotEmpty,
				validationMethods.StringLooksLikePhoneNumber,
			};
		}

		protected GuiWidget LabelGenerator(string labelText, int fontSize = 12)
		{
			GuiWidget label = new GuiWidget()
			{
				HAnchor = HAnchor.Stretch,
				VAnchor = VAnchor.Fit,
				Padding = 3,
			};
			label.AddChild(new TextWidget(labelText, pointSize: fontSize)
			{
				TextColor = theme.TextColor,
				HAnchor = HAnchor.Left,
			});

			return label;
		}

		protected WrappedTextWidget ErrorMessageGenerator()
		{
			return new WrappedTextWidget("", 11)
			{
				Margin = new BorderDouble(0, 5),
				TextColor = Color.Red,
				Visible = false
			};
		}

		protected bool AllFieldsValid()
		{
			bool valid = true;

			foreach (var field in formFields)
			{
				// A field whose container is hidden is skipped, so a hidden row never blocks
				// submission.
				if (field.FieldEditWidget.Parent.Visible)
				{
					// Hides the previous message before checking again. The loop never stops
					// early, so every visible field is checked on each call.
					field.FieldErrorMessageWidget.Visible = false;
					if (!field.Validate())
					{
						valid = false;
					}
				}
			}

			return valid;
		}
	}
}
