// Plain stand-in for the host application's EditContext: where the bed's content came from.
using System.IO;
using ZenbeLio.MatterControl.Library;

namespace ZenbeLio.MatterControl
{
	public class EditContext
	{
		public ILibraryItem SourceItem { get; set; }

		public object ContentStore { get; set; }

		public string SourceFilePath => (SourceItem as FileSystemFileItem)?.FilePath;

		public bool IsGGCodeSource => Path.GetExtension(SourceFilePath ?? "").ToLower() == ".gcode";
	}
}
