// Plain stand-in for the host application's Vector3Float: a single-precision point, as meshes store them.
namespace ZenbeLio.VectorMath
{
	public struct Vector3Float
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3Float(double x, double y, double z)
		{
			X = (float)x;
			Y = (float)y;
			Z = (float)z;
		}

		public Vector3Float(Vector3 v)
			: this(v.X, v.Y, v.Z)
		{
		}

		public Vector3 AsVector3() => new Vector3(X, Y, Z);

		public override string ToString() => $"{X}, {Y}, {Z}";
	}
}
