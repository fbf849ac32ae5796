// Plain stand-in for the host application's Vector3: a point or direction in space.
namespace ZenbeLio.VectorMath
{
	public struct Vector3
	{
		public double X;
		public double Y;
		public double Z;

		public Vector3(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 xy, double z)
			: this(xy.X, xy.Y, z)
		{
		}

		public static Vector3 Zero => new Vector3(0, 0, 0);

		public static Vector3 One => new Vector3(1, 1, 1);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

		public static Vector3 operator /(Vector3 a, double s) => new Vector3(a.X / s, a.Y / s, a.Z / s);

		/// <summary>The point moved by the matrix (row vector times matrix).</summary>
		public static Vector3 Transform(Vector3 v, Matrix4X4 m)
		{
			return new Vector3(
				v.X * m[0, 0] + v.Y * m[1, 0] + v.Z * m[2, 0] + m[3, 0],
				v.X * m[0, 1] + v.Y * m[1, 1] + v.Z * m[2, 1] + m[3, 1],
				v.X * m[0, 2] + v.Y * m[1, 2] + v.Z * m[2, 2] + m[3, 2]);
		}

		public override string ToString() => $"{X}, {Y}, {Z}";
	}
}
