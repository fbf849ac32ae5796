using System;
using S3GLib.Enum;

namespace S3GLib.Point
{
	/// <summary>
	/// A point or vector on the five axes X, Y, Z, A, B. The arithmetic methods store their result in this point.
	/// </summary>
	public class Point5d
	{
		private const int DIMENSIONS = 5;
		private double[] values = new double[DIMENSIONS];

		public Point5d() { }

		public Point5d(double x, double y, double z, double a, double b)
		{
			values[0] = x; values[1] = y; values[2] = z; values[3] = a; values[4] = b;
		}

		public Point5d(Point5d p)
		{
			Array.Copy(p.values, values, DIMENSIONS);
		}

		public double x() { return values[0]; }
		public double y() { return values[1]; }
		public double z() { return values[2]; }
		public double a() { return values[3]; }
		public double b() { return values[4]; }

		public void setX(double v) { values[0] = v; }
		public void setY(double v) { values[1] = v; }
		public void setZ(double v) { values[2] = v; }
		public void setA(double v) { values[3] = v; }
		public void setB(double v) { values[4] = v; }

		public double get(int index) { return values[index]; }

		/// <summary>The value on an axis; V, which no point carries, reads 0.</summary>
		public double axis(AxisId id)
		{
			return (int)id < DIMENSIONS ? values[(int)id] : 0;
		}

		public void setAxis(AxisId id, double v)
		{
			if ((int)id < DIMENSIONS)
				values[(int)id] = v;
		}

		/// <summary>this = a - b</summary>
		public void sub(Point5d a, Point5d b)
		{
			for (int i = 0; i < DIMENSIONS; i++) values[i] = a.values[i] - b.values[i];
		}

		/// <summary>this = a * b, per axis</summary>
		public void mul(Point5d a, Point5d b)
		{
			for (int i = 0; i < DIMENSIONS; i++) values[i] = a.values[i] * b.values[i];
		}

		/// <summary>this = a / b, per axis; an axis divided by 0 gives 0</summary>
		public void div(Point5d a, Point5d b)
		{
			for (int i = 0; i < DIMENSIONS; i++) values[i] = b.values[i] == 0 ? 0 : a.values[i] / b.values[i];
		}

		/// <summary>this += p</summary>
		public void add(Point5d p)
		{
			for (int i = 0; i < DIMENSIONS; i++) values[i] += p.values[i];
		}

		public void round()
		{
			for (int i = 0; i < DIMENSIONS; i++) values[i] = Math.Round(values[i]);
		}

		/// <summary>Rounds each axis and stores what rounding left over in 'excess'.</summary>
		public void round(Point5d excess)
		{
			for (int i = 0; i < DIMENSIONS; i++)
			{
				double rounded = Math.Round(values[i]);
				excess.values[i] = values[i] - rounded;
				values[i] = rounded;
			}
		}

		public void absolute()
		{
			for (int i = 0; i < DIMENSIONS; i++) values[i] = Math.Abs(values[i]);
		}

		/// <summary>The largest absolute value over the axes.</summary>
		public double absolute_maximum()
		{
			double max = 0;
			for (int i = 0; i < DIMENSIONS; i++) max = Math.Max(max, Math.Abs(values[i]));
			return max;
		}

		/// <summary>The Euclidean length over all five axes.</summary>
		public double magnitude()
		{
			double sum = 0;
			for (int i = 0; i < DIMENSIONS; i++) sum += values[i] * values[i];
			return Math.Sqrt(sum);
		}

		public double length() { return magnitude(); }

		public double distance(Point5d p)
		{
			Point5d delta = new Point5d();
			delta.sub(this, p);
			return delta.magnitude();
		}

		public override string ToString()
		{
			return "(" + string.Join(", ", values) + ")";
		}
	}
}
