// Plain stand-in for the host application's FormField: an edit widget, its error label and the checks its text must pass.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.FieldValidation
{
	public class FormField
	{
		public delegate ValidationStatus ValidationHandler(string valueToValidate);

		public FormField(GuiWidget textEditWidget, GuiWidget errorMessageWidget, ValidationHandler[] validationHandlers)
		{
			FieldEditWidget = textEditWidget;
			FieldErrorMessageWidget = errorMessageWidget;
			FieldValidationHandlers = validationHandlers;
		}

		public GuiWidget FieldEditWidget { get; set; }

		public GuiWidget FieldErrorMessageWidget { get; set; }

		private ValidationHandler[] FieldValidationHandlers { get; }

		/// <summary>Runs the checks in order; the first that fails shows its message.</summary>
		public bool Validate()
		{
			foreach (var validationHandler in FieldValidationHandlers)
			{
				var status = validationHandler(FieldEditWidget.Text);
				if (!status.IsValid)
				{
					FieldErrorMessageWidget.Text = status.ErrorMessage;
					FieldErrorMessageWidget.Visible = true;
					return false;
				}
			}

			return true;
		}

		public class ValidationStatus
		{
			public bool IsValid { get; set; } = true;

			public string ErrorMessage { get; set; } = "";
		}
	}
}
