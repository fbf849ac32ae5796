// Plain stand-in for the host application's RingObject3D: a flat ring (tube) of the given diameters, height and number of sides.
using System;
using ZenbeLio.DataConverters3D;
using ZenbeLio.PolygonMesh;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl.DesignTools
{
	public class RingObject3D : Object3D
	{
		public RingObject3D(double outerDiameter, double innerDiameter, double height, int sides)
		{
			Name = "Ring";
			var mesh = new Mesh();
			for (int i = 0; i < sides; i++)
			{
				double a0 = 2 * Math.PI * i / sides, a1 = 2 * Math.PI * (i + 1) / sides;
				Vector3 P(double radius, double angle, double z) => new Vector3(radius * Math.Cos(angle), radius * Math.Sin(angle), z);
				foreach (var (r0, r1, z0, z1) in new[] { (outerDiameter / 2, outerDiameter / 2, 0.0, height), (innerDiameter / 2, innerDiameter / 2, height, 0.0), (innerDiameter / 2, outerDiameter / 2, 0.0, 0.0), (outerDiameter / 2, innerDiameter / 2, height, height) })
				{
					mesh.CreateFace(P(r0, a0, z0), P(r1, a1, z0 == z1 ? z1 : z0), P(r1, a1, z1));
					mesh.CreateFace(P(r0, a0, z0), P(r1, a1, z1), P(r0, a0, z1));
				}
			}

			Mesh = mesh;
		}
	}
}
