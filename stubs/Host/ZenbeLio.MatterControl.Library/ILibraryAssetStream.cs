// Plain stand-in for the host application's library asset interfaces: items backed by a file (a stream) or a design (an IObject3D).
using System;
using System.IO;
using System.Threading.Tasks;
using ZenbeLio.DataConverters3D;

namespace ZenbeLio.MatterControl.Library
{
	public interface ILibraryAsset : ILibraryItem
	{
		string FileName { get; }

		string ContentType { get; }
	}

	public interface ILibraryAssetStream : ILibraryAsset
	{
		Task<StreamAndLength> GetStream(Action<double, string> progress);
	}

	public interface ILibraryObject3D : ILibraryAsset
	{
		Task<IObject3D> GetObject3D(Action<double, string> progress);
	}

	public class StreamAndLength : IDisposable
	{
		public Stream Stream { get; set; }

		public long Length { get; set; }

		public void Dispose()
		{
			Stream?.Dispose();
		}
	}
}
