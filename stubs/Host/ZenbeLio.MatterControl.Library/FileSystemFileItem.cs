// Plain stand-in for the host application's FileSystemFileItem: a library item that is a file on disk.
using System.IO;

namespace ZenbeLio.MatterControl.Library
{
	public class FileSystemFileItem : ILibraryAssetStream
	{
		public FileSystemFileItem(string path)
		{
			FilePath = path;
		}

		public string FilePath { get; }

		public string ID => FilePath;

		public string Name => Path.GetFileName(FilePath);

		public string FileName => Path.GetFileName(FilePath);

		public string ContentType => Path.GetExtension(FilePath).TrimStart('.').ToLower();

		public System.Threading.Tasks.Task<StreamAndLength> GetStream(System.Action<double, string> progress)
		{
			var stream = File.OpenRead(FilePath);
			return System.Threading.Tasks.Task.FromResult(new StreamAndLength { Stream = stream, Length = stream.Length });
		}
	}
}
