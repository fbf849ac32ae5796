// Plain stand-in for the host application's CheckBox: a label with a checked state that raises CheckedStateChanged.
using System;

namespace ZenbeLio.Agg.UI
{
	public class CheckBox : GuiWidget
	{
		private bool isChecked;

		public CheckBox(string label, int fontSize = 12)
		{
			Text = label;
		}

		public Color TextColor { get; set; }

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
