// Plain stand-in for the host application's file dialogs: nothing is shown; the host sets ChooseFiles to answer for the user.
using System;

namespace ZenbeLio.Agg.Platform
{
	public class FileDialogProvider
	{
		/// <summary>The user's answer to an open-file dialog: the chosen paths, or null for Cancel.</summary>
		public Func<OpenFileDialogParams, string[]> ChooseFiles { get; set; }

		public bool OpenFileDialog(OpenFileDialogParams openParams, Action<OpenFileDialogParams> callback)
		{
			openParams.FileNames = ChooseFiles?.Invoke(openParams);
			callback(openParams);
			return openParams.FileNames != null;
		}
	}
}
