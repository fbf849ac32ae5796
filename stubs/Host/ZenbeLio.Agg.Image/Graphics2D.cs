// Plain stand-in for the host application's Graphics2D: renders an image onto another, pixel by pixel where it is not transparent.
namespace ZenbeLio.Agg.Image
{
	public class Graphics2D
	{
		private readonly ImageBuffer destination;

		public Graphics2D(ImageBuffer destination)
		{
			this.destination = destination;
		}

		/// <summary>Renders the image stretched to width by height at (x, y), nearest pixel.</summary>
		public void Render(ImageBuffer source, double x, double y, double width, double height)
		{
			for (int dy = 0; dy < (int)height && dy + (int)y < destination.Height; dy++)
			{
				for (int dx = 0; dx < (int)width && dx + (int)x < destination.Width; dx++)
				{
					destination.SetPixel(dx + (int)x, dy + (int)y, source.GetPixel((int)(dx * source.Width / width), (int)(dy * source.Height / height)));
				}
			}
		}

		public void Render(ImageBuffer source, double x, double y)
		{
			for (int sy = 0; sy < source.Height; sy++)
			{
				for (int sx = 0; sx < source.Width; sx++)
				{
					int dx = sx + (int)x, dy = sy + (int)y;
					if (dx < destination.Width && dy < destination.Height && source.GetPixel(sx, sy).alpha > 0)
					{
						destination.SetPixel(dx, dy, source.GetPixel(sx, sy));
					}
				}
			}
		}
	}
}
