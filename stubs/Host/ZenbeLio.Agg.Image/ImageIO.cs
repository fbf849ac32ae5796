// Plain stand-in for the host application's ImageIO: turns an ImageBuffer into an ImageSharp image.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ZenbeLio.Agg.Image
{
	public static class ImageIO
	{
		public static Image<Rgba32> ImageBufferToImage(ImageBuffer image)
		{
			var result = new Image<Rgba32>(image.Width, image.Height);
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					var c = image.GetPixel(x, y);
					result[x, y] = new Rgba32(c.red, c.green, c.blue, c.alpha);
				}
			}

			return result;
		}
	}
}
