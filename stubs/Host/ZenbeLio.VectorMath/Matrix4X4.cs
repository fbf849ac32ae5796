// Plain stand-in for the host application's Matrix4X4: a 4x4 transform for row vectors, the translation in row 3.
using System;
using System.Linq;

namespace ZenbeLio.VectorMath
{
	public struct Matrix4X4 : IEquatable<Matrix4X4>
	{
		private double[] values;

		private double[] Values => values ??= new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

		public static Matrix4X4 Identity => new Matrix4X4();

		public double this[int row, int column]
		{
			get => Values[row * 4 + column];
			set
			{
				values = (double[])Values.Clone();
				values[row * 4 + column] = value;
			}
		}

		public static Matrix4X4 CreateTranslation(double x, double y, double z)
		{
			var m = Identity;
			m[3, 0] = x;
			m[3, 1] = y;
			m[3, 2] = z;
			return m;
		}

		public static Matrix4X4 CreateTranslation(Vector3 offset) => CreateTranslation(offset.X, offset.Y, offset.Z);

		public static Matrix4X4 CreateScale(double scale) => CreateScale(scale, scale, scale);

		public static Matrix4X4 CreateScale(double x, double y, double z)
		{
			var m = Identity;
			m[0, 0] = x;
			m[1, 1] = y;
			m[2, 2] = z;
			return m;
		}

		public static Matrix4X4 CreateScale(Vector3 scale) => CreateScale(scale.X, scale.Y, scale.Z);

		/// <summary>About X, then Y, then Z.</summary>
		public static Matrix4X4 CreateRotation(Vector3 radians)
		{
			double cx = Math.Cos(radians.X), sx = Math.Sin(radians.X), cy = Math.Cos(radians.Y), sy = Math.Sin(radians.Y);
			var x = Identity;
			x[1, 1] = cx;
			x[1, 2] = sx;
			x[2, 1] = -sx;
			x[2, 2] = cx;
			var y = Identity;
			y[0, 0] = cy;
			y[0, 2] = -sy;
			y[2, 0] = sy;
			y[2, 2] = cy;
			return x * y * CreateRotationZ(radians.Z);
		}

		public static Matrix4X4 CreateRotationZ(double radians)
		{
			var m = Identity;
			double c = Math.Cos(radians), s = Math.Sin(radians);
			m[0, 0] = c;
			m[0, 1] = s;
			m[1, 0] = -s;
			m[1, 1] = c;
			return m;
		}

		/// <summary>a then b.</summary>
		public static Matrix4X4 operator *(Matrix4X4 a, Matrix4X4 b)
		{
			var m = new Matrix4X4 { values = new double[16] };
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					double sum = 0;
					for (int i = 0; i < 4; i++)
					{
						sum += a[row, i] * b[i, column];
					}

					m.values[row * 4 + column] = sum;
				}
			}

			return m;
		}

		public bool Equals(Matrix4X4 other) => Values.SequenceEqual(other.Values);

		public override bool Equals(object obj) => obj is Matrix4X4 other && Equals(other);

		public override int GetHashCode() => Values.Aggregate(17, (h, v) => h * 31 + v.GetHashCode());
	}
}
