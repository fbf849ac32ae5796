// Plain stand-in for the host application's OpenFileDialogParams.
namespace ZenbeLio.Agg.Platform
{
	public class OpenFileDialogParams
	{
		public OpenFileDialogParams(string fileTypeFilter)
		{
			this.Filter = fileTypeFilter;
		}

		public string Filter { get; set; }
		public bool MultiSelect { get; set; }
		public string Title { get; set; }
		public string ActionButtonLabel { get; set; }
		public string[] FileNames { get; set; }
		public string FileName => FileNames != null && FileNames.Length > 0 ? FileNames[0] : null;
	}
}
