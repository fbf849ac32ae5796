// Plain stand-in for the host application's MeshContentProvider: no renderer; a thumbnail is the scene seen from above, each triangle filled in its material colour.
using System;
using System.Collections.Generic;
using System.Linq;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.DataConverters3D;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl
{
	public class MeshContentProvider
	{
		public ImageBuffer GetThumbnail(IObject3D scene, string cacheId, int width, int height, Dictionary<int, Color> materialColors)
		{
			var image = new ImageBuffer(width, height);
			var items = scene.DescendantsAndSelf().Where(i => i.Mesh != null).ToList();
			var bounds = scene.GetAxisAlignedBoundingBox();
			if (bounds.IsEmpty)
			{
				return image;
			}

			double scale = Math.Min(width / Math.Max(bounds.XSize, 1e-6), height / Math.Max(bounds.YSize, 1e-6)) * 0.9;
			foreach (var item in items)
			{
				materialColors.TryGetValue(Math.Max(0, item.WorldMaterialIndex()), out Color color);
				color = color.alpha == 0 ? new Color(128, 128, 128) : color;
				var matrix = item.WorldMatrix();
				var points = item.Mesh.Vertices.Select(v => Vector3.Transform(v.AsVector3(), matrix))
					.Select(p => new Vector2(width / 2 + (p.X - bounds.Center.X) * scale, height / 2 - (p.Y - bounds.Center.Y) * scale)).ToList();
				foreach (var face in item.Mesh.Faces)
				{
					FillTriangle(image, points[face.v0], points[face.v1], points[face.v2], color);
				}
			}

			return image;
		}

		private static void FillTriangle(ImageBuffer image, Vector2 a, Vector2 b, Vector2 c, Color color)
		{
			int minX = Math.Max(0, (int)Math.Floor(Math.Min(a.X, Math.Min(b.X, c.X))));
			int maxX = Math.Min(image.Width - 1, (int)Math.Ceiling(Math.Max(a.X, Math.Max(b.X, c.X))));
			int minY = Math.Max(0, (int)Math.Floor(Math.Min(a.Y, Math.Min(b.Y, c.Y))));
			int maxY = Math.Min(image.Height - 1, (int)Math.Ceiling(Math.Max(a.Y, Math.Max(b.Y, c.Y))));
			double Edge(Vector2 p, Vector2 q, double x, double y) => (q.X - p.X) * (y - p.Y) - (q.Y - p.Y) * (x - p.X);
			for (int y = minY; y <= maxY; y++)
			{
				for (int x = minX; x <= maxX; x++)
				{
					double e0 = Edge(a, b, x + .5, y + .5), e1 = Edge(b, c, x + .5, y + .5), e2 = Edge(c, a, x + .5, y + .5);
					if ((e0 >= 0 && e1 >= 0 && e2 >= 0) || (e0 <= 0 && e1 <= 0 && e2 <= 0))
					{
						image.SetPixel(x, y, color);
					}
				}
			}
		}
	}
}
