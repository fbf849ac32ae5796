// Plain stand-in for the host application's Object3D: a scene item with a mesh, a matrix, a material and children; loads and saves STL, and loads designs (mcx).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.PolygonMesh;
using ZenbeLio.PolygonMesh.Processors;
using ZenbeLio.VectorMath;

namespace ZenbeLio.DataConverters3D
{
	public partial class Object3D : IObject3D
	{
		public Object3D()
		{
			Children = new SafeList<IObject3D>(child => child.Parent = this);
		}

		/// <summary>Where the meshes of saved scenes lie: the user's library assets folder.</summary>
		public static string AssetsPath => ApplicationDataStorage.Instance.LibraryAssetsPath;

		public string ID { get; set; } = Guid.NewGuid().ToString();

		public string Name { get; set; }

		public IObject3D Parent { get; set; }

		public SafeList<IObject3D> Children { get; }

		public Mesh Mesh { get; set; }

		public string MeshPath { get; set; }

		public Matrix4X4 Matrix { get; set; } = Matrix4X4.Identity;

		public int MaterialIndex { get; set; } = -1;

		public PrintOutputTypes OutputType { get; set; }

		public virtual IObject3D Clone(bool withChildren = true)
		{
			var clone = new Object3D
			{
				Name = Name,
				Mesh = Mesh,
				MeshPath = MeshPath,
				Matrix = Matrix,
				MaterialIndex = MaterialIndex,
				OutputType = OutputType,
			};
			if (withChildren)
			{
				clone.Children.Modify(list => list.AddRange(Children.Select(c => c.Clone(true))));
			}

			return clone;
		}

		public Matrix4X4 WorldMatrix() => Parent == null ? Matrix : Matrix * Parent.WorldMatrix();

		public int WorldMaterialIndex() => MaterialIndex != -1 || Parent == null ? MaterialIndex : Parent.WorldMaterialIndex();

		public IEnumerable<IObject3D> DescendantsAndSelf() => new IObject3D[] { this }.Concat(Children.SelectMany(c => c.DescendantsAndSelf()));

		/// <summary>The world bounds of the item's meshes.</summary>
		public AxisAlignedBoundingBox GetAxisAlignedBoundingBox()
		{
			var bounds = AxisAlignedBoundingBox.Empty();
			foreach (var item in DescendantsAndSelf().Where(i => i.Mesh != null))
			{
				bounds.ExpandToInclude(item.Mesh.GetAxisAlignedBoundingBox(item.WorldMatrix()));
			}

			return bounds;
		}

		/// <summary>Loads a model file (STL) as one item, or a design (mcx) as its item tree.</summary>
		public static IObject3D Load(string path, CancellationToken cancellationToken)
		{
			if (File.Exists(path) && Path.GetExtension(path).ToLower() == ".mcx")
			{
				return Object3DFile.Load(path, cancellationToken);
			}

			if (!File.Exists(path) || Path.GetExtension(path).ToLower() != ".stl")
			{
				return null;
			}

			return new Object3D { Name = Path.GetFileName(path), Mesh = StlProcessing.Load(path), MeshPath = path };
		}

		/// <summary>Writes the item's meshes as one STL, each moved by its matrices below the item.</summary>
		public static bool Save(IObject3D item, string path, CancellationToken cancellationToken = default)
		{
			var meshes = new List<(Mesh, Matrix4X4)>();
			void Collect(IObject3D node, Matrix4X4 matrix)
			{
				if (node.Mesh != null)
				{
					meshes.Add((node.Mesh, matrix));
				}

				foreach (var child in node.Children)
				{
					Collect(child, child.Matrix * matrix);
				}
			}

			Collect(item, Matrix4X4.Identity);
			StlProcessing.Save(meshes, path);
			return true;
		}
	}
}
