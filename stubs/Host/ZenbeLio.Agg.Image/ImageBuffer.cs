// Plain stand-in for the host application's ImageBuffer: a width by height array of RGBA pixels.
using ZenbeLio.Agg;

namespace ZenbeLio.Agg.Image
{
	public class ImageBuffer
	{
		private readonly Color[] pixels;

		public ImageBuffer(int width, int height)
		{
			Width = width;
			Height = height;
			pixels = new Color[width * height];
		}

		public ImageBuffer(ImageBuffer sourceImage)
			: this(sourceImage.Width, sourceImage.Height)
		{
			sourceImage.pixels.CopyTo(pixels, 0);
		}

		public int Width { get; }

		public int Height { get; }

		public Color GetPixel(int x, int y) => pixels[y * Width + x];

		public void SetPixel(int x, int y, Color color) => pixels[y * Width + x] = color;

		public Graphics2D NewGraphics2D() => new Graphics2D(this);

		/// <summary>A copy of the image scaled by the ratio.</summary>
		public ImageBuffer ScaleImage(double ratio)
		{
			var scaled = new ImageBuffer((int)(Width * ratio), (int)(Height * ratio));
			scaled.NewGraphics2D().Render(this, 0, 0, scaled.Width, scaled.Height);
			return scaled;
		}

		public void SetPreMultiply()
		{
		}

		/// <summary>Gives every pixel that is not transparent the color; returns this image.</summary>
		public ImageBuffer SetToColor(Color color)
		{
			for (int i = 0; i < pixels.Length; i++)
			{
				if (pixels[i].alpha > 0)
				{
					pixels[i] = color;
				}
			}

			return this;
		}
	}
}
