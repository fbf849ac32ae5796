// Plain stand-in for the host application's DropButton: a click builds its PopupContent and holds it open as Popup until it is closed.
using ZenbeLio.Agg.UI;
using System;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class DropButton : GuiWidget
	{
		protected ThemeConfig theme;

		public DropButton(ThemeConfig theme)
		{
			this.theme = theme;
		}

		public Func<GuiWidget> PopupContent { get; set; }

		/// <summary>The open popup, or null.</summary>
		public GuiWidget Popup { get; private set; }

		public bool MenuVisible => Popup != null;

		public override void OnClick(MouseEventArgs mouseEvent)
		{
			Popup = PopupContent?.Invoke();
			if (Popup != null)
			{
				Popup.Closed += (s, e) => Popup = null;
			}

			base.OnClick(mouseEvent);
		}
	}
}
