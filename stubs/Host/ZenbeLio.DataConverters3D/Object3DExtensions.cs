// Plain stand-in for the host application's Object3D extension methods: descendants, moving, the containing printer and saving meshes as assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ZenbeLio.MatterControl;
using ZenbeLio.PolygonMesh.Processors;
using ZenbeLio.VectorMath;

namespace ZenbeLio.DataConverters3D
{
	public static class Object3DExtensions
	{
		public static IEnumerable<IObject3D> Descendants(this IObject3D item) => item.DescendantsAndSelf().Skip(1);

		public static void Translate(this IObject3D item, double x, double y, double z)
		{
			item.Matrix = item.Matrix * Matrix4X4.CreateTranslation(x, y, z);
		}

		/// <summary>The printer whose bed holds the item, or null.</summary>
		public static PrinterConfig ContainingPrinter(this IObject3D item)
		{
			var root = item;
			while (root.Parent != null)
			{
				root = root.Parent;
			}

			return ApplicationController.Instance.ActivePrinters.FirstOrDefault(p => p.Bed.Scene == root);
		}

		/// <summary>Saves each mesh as an STL named by its SHA1 in Object3D.AssetsPath (its MeshPath), then publishes it through the asset manager.</summary>
		public static async Task PersistAssets(this IObject3D item, Action<double, string> progress, bool publishAfterSave, bool generateThumbnails)
		{
			Directory.CreateDirectory(Object3D.AssetsPath);
			foreach (var meshItem in item.DescendantsAndSelf().Where(i => i.Mesh != null).ToList())
			{
				string tempPath = Path.GetTempFileName();
				StlProcessing.Save(new[] { (meshItem.Mesh, Matrix4X4.Identity) }, tempPath);
				string assetName;
				using (var sha1 = SHA1.Create())
				{
					assetName = BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(tempPath))).Replace("-", "").ToLower() + ".stl";
				}

				File.Move(tempPath, Path.Combine(Object3D.AssetsPath, assetName), true);
				meshItem.MeshPath = assetName;
				if (publishAfterSave)
				{
					await AssetObject3D.AssetManager.PublishAsset(assetName, default, progress);
				}

				progress?.Invoke(1, assetName);
			}
		}
	}
}
