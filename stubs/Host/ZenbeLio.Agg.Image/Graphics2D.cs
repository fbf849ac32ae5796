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
