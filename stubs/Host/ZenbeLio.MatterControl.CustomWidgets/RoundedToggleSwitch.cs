// Plain stand-in for the host application's RoundedToggleSwitch: a click flips Checked and raises CheckedStateChanged.
using System;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class RoundedToggleSwitch : GuiWidget
	{
		private bool isChecked;

		public RoundedToggleSwitch(ThemeConfig theme)
		{
		}

		public Color activeBarColor;

		public Color inactiveBarColor;

		public event EventHandler CheckedStateChanged;

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked != value)
				{
					isChecked = value;
					CheckedStateChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public override void OnClick(MouseEventArgs mouseEvent)
		{
			Checked = !Checked;
			base.OnClick(mouseEvent);
		}
	}
}
