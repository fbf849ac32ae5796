// Plain stand-in for the host application's FileSystemFileItem: a library item that is a file on disk.
using System.IO;

namespace ZenbeLio.MatterControl.Library
{
	public class FileSystemFileItem : ILibraryItem
	{
		public FileSystemFileItem(string path)
		{
			FilePath = path;
		}

		public string FilePath { get; }

		public string ID => FilePath;

		public string Name => Path.GetFileName(FilePath);
	}
}
