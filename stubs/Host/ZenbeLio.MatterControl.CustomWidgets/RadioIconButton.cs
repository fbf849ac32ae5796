// Plain stand-in for the host application's RadioIconButton: checking one unchecks the others of its SiblingRadioButtonList; a click checks it.
using System.Collections.ObjectModel;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class RadioIconButton : IconButton
	{
		private bool isChecked;

		public RadioIconButton(ImageBuffer icon, ThemeConfig theme)
			: base(icon, theme)
		{
		}

		public ObservableCollection<GuiWidget> SiblingRadioButtonList { get; set; }

		public bool Checked
		{
			get => isChecked;
			set
			{
				isChecked = value;
				if (value && SiblingRadioButtonList != null)
				{
					foreach (var sibling in SiblingRadioButtonList)
					{
						if (sibling != this && sibling is RadioIconButton radio)
						{
							radio.isChecked = false;
						}
					}
				}
			}
		}

		public override void OnClick(MouseEventArgs mouseEvent)
		{
			Checked = true;
			base.OnClick(mouseEvent);
		}
	}
}
