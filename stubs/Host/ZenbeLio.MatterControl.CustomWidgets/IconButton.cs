// Plain stand-in for the host application's IconButton: a button showing an image; Click is raised by InvokeClick.
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class IconButton : GuiWidget
	{
		public IconButton(ImageBuffer icon, ThemeConfig theme)
		{
		}

		/// <summary>The colour of the last flash, so one can see it was asked for.</summary>
		public Color FlashColor { get; private set; }

		public void SetIcon(ImageBuffer icon)
		{
		}

		public void FlashBackground(Color color)
		{
			FlashColor = color;
		}
	}
}
