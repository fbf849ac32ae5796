// Plain stand-in for the host application's InMemoryLibraryItem: a design held in memory, streamed as an mcx (JSON) file.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ZenbeLio.DataConverters3D;

namespace ZenbeLio.MatterControl.Library
{
	public class InMemoryLibraryItem : ILibraryObject3D, ILibraryAssetStream
	{
		private readonly IObject3D item;

		public InMemoryLibraryItem(IObject3D item)
		{
			this.item = item;
			Name = item.Name;
		}

		public string ID => item.ID;

		public string Name { get; set; }

		public string FileName => Name + ".mcx";

		public string ContentType => "mcx";

		public Task<IObject3D> GetObject3D(Action<double, string> progress) => Task.FromResult(item);

		public Task<StreamAndLength> GetStream(Action<double, string> progress)
		{
			var stream = new MemoryStream(Encoding.UTF8.GetBytes(Object3DFile.ToJson(item)));
			return Task.FromResult(new StreamAndLength { Stream = stream, Length = stream.Length });
		}
	}
}
