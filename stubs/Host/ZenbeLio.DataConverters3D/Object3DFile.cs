// Plain stand-in for the host application's mcx file format: the item tree as JSON, meshes named by their asset file.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZenbeLio.DataConverters3D
{
	public static class Object3DFile
	{
		public static string ToJson(IObject3D item) => ToJObject(item).ToString();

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
