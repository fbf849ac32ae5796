// Plain stand-in for the host application's Mesh: vertices and triangles.
using System.Collections.Generic;
using ZenbeLio.VectorMath;

namespace ZenbeLio.PolygonMesh
{
	public struct Face
	{
		public int v0;
		public int v1;
		public int v2;

		public Face(int v0, int v1, int v2)
		{
			this.v0 = v0;
			this.v1 = v1;
			this.v2 = v2;
		}
	}

	public class Mesh
	{
		public List<Vector3Float> Vertices { get; } = new List<Vector3Float>();

		public List<Face> Faces { get; } = new List<Face>();

		public void CreateFace(Vector3 a, Vector3 b, Vector3 c)
		{
			int start = Vertices.Count;
			Vertices.Add(new Vector3Float(a));
			Vertices.Add(new Vector3Float(b));
			Vertices.Add(new Vector3Float(c));
			Faces.Add(new Face(start, start + 1, start + 2));
		}

		public AxisAlignedBoundingBox GetAxisAlignedBoundingBox(Matrix4X4 transform)
		{
			var bounds = AxisAlignedBoundingBox.Empty();
			foreach (var vertex in Vertices)
			{
				bounds.ExpandToInclude(Vector3.Transform(vertex.AsVector3(), transform));
			}

			return bounds;
		}

		public AxisAlignedBoundingBox GetAxisAlignedBoundingBox() => GetAxisAlignedBoundingBox(Matrix4X4.Identity);

		public void Transform(Matrix4X4 matrix)
		{
			for (int i = 0; i < Vertices.Count; i++)
			{
				Vertices[i] = new Vector3Float(Vector3.Transform(Vertices[i].AsVector3(), matrix));
			}
		}
	}
}
