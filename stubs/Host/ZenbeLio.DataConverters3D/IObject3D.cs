// Plain stand-in for the host application's IObject3D: an item of the scene tree.
using System.Collections.Generic;
using ZenbeLio.PolygonMesh;
using ZenbeLio.VectorMath;

namespace ZenbeLio.DataConverters3D
{
	public interface IObject3D
	{
		string ID { get; set; }

		string Name { get; set; }

		IObject3D Parent { get; set; }

		SafeList<IObject3D> Children { get; }

		Mesh Mesh { get; set; }

		string MeshPath { get; set; }

		Matrix4X4 Matrix { get; set; }

		/// <summary>The extruder that prints the item; -1 takes the parent's.</summary>
		int MaterialIndex { get; set; }

		PrintOutputTypes OutputType { get; set; }

		IObject3D Clone(bool withChildren = true);

		Matrix4X4 WorldMatrix();

		int WorldMaterialIndex();

		IEnumerable<IObject3D> DescendantsAndSelf();

		AxisAlignedBoundingBox GetAxisAlignedBoundingBox();
	}
}
