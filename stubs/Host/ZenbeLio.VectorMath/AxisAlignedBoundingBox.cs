// Plain stand-in for the host application's AxisAlignedBoundingBox: the box around a set of points.
namespace ZenbeLio.VectorMath
{
	public class AxisAlignedBoundingBox
	{
		public Vector3 MinXYZ;
		public Vector3 MaxXYZ;

		public AxisAlignedBoundingBox(Vector3 minXYZ, Vector3 maxXYZ)
		{
			MinXYZ = minXYZ;
			MaxXYZ = maxXYZ;
		}

		public static AxisAlignedBoundingBox Empty() => new AxisAlignedBoundingBox(
			new Vector3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity),
			new Vector3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity));

		public bool IsEmpty => MinXYZ.X > MaxXYZ.X;

		public Vector3 Size => MaxXYZ - MinXYZ;

		public double XSize => MaxXYZ.X - MinXYZ.X;

		public double YSize => MaxXYZ.Y - MinXYZ.Y;

		public double ZSize => MaxXYZ.Z - MinXYZ.Z;

		public Vector3 Center => (MinXYZ + MaxXYZ) / 2;

		public void ExpandToInclude(Vector3 p)
		{
			MinXYZ = new Vector3(System.Math.Min(MinXYZ.X, p.X), System.Math.Min(MinXYZ.Y, p.Y), System.Math.Min(MinXYZ.Z, p.Z));
			MaxXYZ = new Vector3(System.Math.Max(MaxXYZ.X, p.X), System.Math.Max(MaxXYZ.Y, p.Y), System.Math.Max(MaxXYZ.Z, p.Z));
		}

		public void ExpandToInclude(AxisAlignedBoundingBox other)
		{
			if (!other.IsEmpty)
			{
				ExpandToInclude(other.MinXYZ);
				ExpandToInclude(other.MaxXYZ);
			}
		}

		/// <summary>Whether the two boxes overlap in X and Y.</summary>
		public bool IntersectsXY(AxisAlignedBoundingBox other) =>
			MinXYZ.X < other.MaxXYZ.X && other.MinXYZ.X < MaxXYZ.X && MinXYZ.Y < other.MaxXYZ.Y && other.MinXYZ.Y < MaxXYZ.Y;
	}
}
