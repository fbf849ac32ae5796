// Plain stand-in for the host application's mcx file format: the item tree as JSON, meshes named by their asset file;
// loading a design fetches the assets it lacks through the asset manager.
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using ZenbeLio.PolygonMesh.Processors;

namespace ZenbeLio.DataConverters3D
{
	public static class Object3DFile
	{
		public static string ToJson(IObject3D item) => ToJObject(item).ToString();

		/// <summary>
		/// Reads a design: each mesh from its asset in Object3D.AssetsPath, fetched first through the
		/// program's asset manager when it is not on this machine.
		/// </summary>
		public static IObject3D Load(string path, CancellationToken cancellationToken)
		{
			return FromJObject(JObject.Parse(File.ReadAllText(path)), cancellationToken);
		}

		private static IObject3D FromJObject(JObject json, CancellationToken cancellationToken)
		{
			var item = new Object3D { Name = (string)json["Name"], MeshPath = (string)json["MeshPath"] };
			if (item.MeshPath != null)
			{
				string assetPath = Path.Combine(Object3D.AssetsPath, item.MeshPath);
				if (!File.Exists(assetPath))
				{
					AssetObject3D.AssetManager.AcquireAsset(item.MeshPath, cancellationToken, null).Wait(cancellationToken);
				}

				item.Mesh = StlProcessing.Load(assetPath);
			}

			item.Children.Modify(list => list.AddRange(json["Children"].Select(child => FromJObject((JObject)child, cancellationToken))));
			return item;
		}

		private static JObject ToJObject(IObject3D item)
		{
			return new JObject
			{
				["Name"] = item.Name,
				["MeshPath"] = item.MeshPath,
				["Children"] = new JArray(item.Children.Select(ToJObject))
			};
		}
	}
}
