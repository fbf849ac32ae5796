// Plain stand-in for the host application's RoundedToggleSwitch: a check box shown as a switch; a click flips Checked and raises CheckedStateChanged.
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class RoundedToggleSwitch : CheckBox
	{
		public RoundedToggleSwitch(ThemeConfig theme)
			: base("")
		{
		}

		public Color activeBarColor;

		public Color inactiveBarColor;
	}
}
