// Plain stand-in for the host application's mcx file format: the item tree as JSON, meshes named by their asset file.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZenbeLio.DataConverters3D
{
	public static class Object3DFile
	{
		public static string ToJson(IObject3D item) => ToJObject(item).ToString();

		public static IObject3D FromJson(string json) => FromJObject(JObject.Parse(json));

		private static JObject ToJObject(IObject3D item)
		{
			return new JObject
			{
				["Name"] = item.Name,
				["MeshPath"] = item.MeshPath,
				["Children"] = new JArray(item.Children.Select(ToJObject))
			};
		}

		private static IObject3D FromJObject(JObject json)
		{
			var item = new Object3D { Name = (string)json["Name"], MeshPath = (string)json["MeshPath"] };
			item.Children.Modify(list => list.AddRange(((JArray)json["Children"] ?? new JArray()).Select(c => FromJObject((JObject)c))));
			return item;
		}
	}
}
