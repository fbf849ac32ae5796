// Plain stand-in for the host application's ToggleboxField: a switch whose value is "1" or "0"; a click on it changes the value.
using ZenbeLio.MatterControl.CustomWidgets;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class ToggleboxField : UIField
	{
		private readonly RoundedToggleSwitch toggleSwitch;

		public ToggleboxField(ThemeConfig theme)
		{
			Content = toggleSwitch = new RoundedToggleSwitch(theme);
			toggleSwitch.CheckedStateChanged += (s, e) => SetValue(toggleSwitch.Checked ? "1" : "0", userInitiated: true);
		}

		public bool Checked
		{
			get => Value == "1";
			set => SetValue(value ? "1" : "0", userInitiated: false);
		}

		protected override void OnValueChanged(FieldChangedEventArgs fieldChangedEventArgs)
		{
			toggleSwitch.Checked = Value == "1";
			base.OnValueChanged(fieldChangedEventArgs);
		}
	}
}
