// Plain stand-in for the host application's Vector2: a point or direction in the plane.
namespace ZenbeLio.VectorMath
{
	public struct Vector2
	{
		public double X;
		public double Y;

		public Vector2(double x, double y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);

		public override string ToString() => $"{X}, {Y}";
	}
}
