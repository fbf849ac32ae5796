// Plain stand-in for the host application's OpenFileDialogParams.
namespace ZenbeLio.Agg.Platform
{
	public class OpenFileDialogParams
	{
		public OpenFileDialogParams(string fileTypeFilter, string initialDirectory = "", bool multiSelect = false, string title = "", string actionButtonLabel = "")
		{
			this.Filter = fileTypeFilter;
			this.InitialDirectory = initialDirectory;
			this.MultiSelect = multiSelect;
			this.Title = title;
			this.ActionButtonLabel = actionButtonLabel;
		}

		public string Filter { get; set; }
		public string InitialDirectory { get; set; }
		public bool MultiSelect { get; set; }
		public string Title { get; set; }
		public string ActionButtonLabel { get; set; }
		public string[] FileNames { get; set; }
		public string FileName => FileNames != null && FileNames.Length > 0 ? FileNames[0] : null;
	}
}
