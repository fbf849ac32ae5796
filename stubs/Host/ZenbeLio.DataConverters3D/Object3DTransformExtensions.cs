// Plain stand-in for the host application's Object3D extension methods: bounds, centre and transforms about a point.
using System.Linq;
using ZenbeLio.VectorMath;

namespace ZenbeLio.DataConverters3D
{
	public static class Object3DTransformExtensions
	{
		/// <summary>The bounds of the item's meshes in world space, then moved by offset.</summary>
		public static AxisAlignedBoundingBox GetAxisAlignedBoundingBox(this IObject3D item, Matrix4X4 offset)
		{
			var bounds = AxisAlignedBoundingBox.Empty();
			foreach (var part in item.DescendantsAndSelf().Where(i => i.Mesh != null))
			{
				bounds.ExpandToInclude(part.Mesh.GetAxisAlignedBoundingBox(part.WorldMatrix() * offset));
			}

			return bounds;
		}

		public static Vector3 GetCenter(this IObject3D item) => item.GetAxisAlignedBoundingBox().Center;

		/// <summary>The item's matrix with the transform applied about the centre of its bounds.</summary>
		public static Matrix4X4 ApplyAtBoundsCenter(this IObject3D item, Matrix4X4 transform)
		{
			return item.Matrix.ApplyAtPosition(item.GetCenter(), transform);
		}

		/// <summary>The matrix followed by the transform applied about the position.</summary>
		public static Matrix4X4 ApplyAtPosition(this Matrix4X4 matrix, Vector3 position, Matrix4X4 transform)
		{
			return matrix * Matrix4X4.CreateTranslation(-position.X, -position.Y, -position.Z) * transform * Matrix4X4.CreateTranslation(position);
		}
	}
}
