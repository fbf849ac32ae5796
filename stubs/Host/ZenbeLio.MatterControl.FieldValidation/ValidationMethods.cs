// Plain stand-in for the host application's ValidationMethods: the checks a form field's text must pass.
using System.Text.RegularExpressions;
using ZenbeLio.Localizations;

namespace ZenbeLio.MatterControl.FieldValidation
{
	public class ValidationMethods
	{
		public FormField.ValidationStatus StringIsNotEmpty(string value)
		{
			return Check(!string.IsNullOrWhiteSpace(value), "Oops! Field cannot be left blank".Localize());
		}

		public FormField.ValidationStatus StringLooksLikeEmail(string value)
		{
			return Check(Regex.IsMatch(value ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$"), "Sorry, this isn't a valid email address.".Localize());
		}

		public FormField.ValidationStatus StringLooksLikePhoneNumber(string value)
		{
			return Check(Regex.IsMatch(value ?? "", @"^\+?[0-9 ()\-.]{7,}$"), "Sorry, this isn't a valid phone number.".Localize());
		}

		private static FormField.ValidationStatus Check(bool isValid, string message)
		{
			return new FormField.ValidationStatus { IsValid = isValid, ErrorMessage = isValid ? "" : message };
		}
	}
}
