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

		public int Width { get; }

		public int Height { get; }

		public Color GetPixel(int x, int y) => pixels[y * Width + x];

		public void SetPixel(int x, int y, Color color) => pixels[y * Width + x] = color;
	}
}
