// Plain stand-in for the host application's ImageWidget: holds an image; nothing is drawn.
using ZenbeLio.Agg.Image;

namespace ZenbeLio.Agg.UI
{
	public class ImageWidget : GuiWidget
	{
		public ImageWidget(ImageBuffer image)
		{
			Image = image;
		}

		public ImageBuffer Image { get; set; }
	}
}
