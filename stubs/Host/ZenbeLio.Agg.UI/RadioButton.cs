// Plain stand-in for the host application's RadioButton: checking one unchecks its checked siblings.
using System;

namespace ZenbeLio.Agg.UI
{
	public class RadioButton : GuiWidget
	{
		private bool isChecked;

		/// <summary>
		/// This stub ignores textColor and fontSize, which the host's RadioButton applies to its
		/// label.
		/// </summary>
		public RadioButton(string label, Color textColor, double fontSize = 12)
			: this(label)
		{
		}

		public RadioButton(string label, int fontSize = 12)
		{
			Text = label;
		}

		public event EventHandler CheckedStateChanged;

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value)
				{
					return;
				}

				isChecked = value;
				if (value && Parent != null)
				{
					foreach (var sibling in Parent.Children)
					{
						if (sibling != this && sibling is RadioButton radio)
						{
							radio.Checked = false;
						}
					}
				}

				CheckedStateChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override void OnClick(MouseEventArgs mouseEvent)
		{
			Checked = true;
			base.OnClick(mouseEvent);
		}
	}
}
