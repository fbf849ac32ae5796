// Plain stand-in for the host application's MathHelper.
using System;

namespace ZenbeLio.VectorMath
{
	public static class MathHelper
	{
		public static double DegreesToRadians(double degrees) => degrees * Math.PI / 180;
	}
}
