// Plain stand-in for the host application's PrinterInfo: one printer of the profile store, the file of its settings and its sync state.
using System.IO;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class PrinterInfo
	{
		private string id;

		/// <summary>Changing the ID moves the profile file and renames the open printer with it.</summary>
		public string ID
		{
			get => id;
			set
			{
				string oldId = id;
				string oldPath = oldId == null ? null : ProfilePath;
				id = value;
				if (oldId == null || oldId == value)
				{
					return;
				}

				if (File.Exists(oldPath))
				{
					File.Move(oldPath, ProfilePath, true);
				}

				foreach (var printer in ApplicationController.Instance.ActivePrinters)
				{
					if (printer.Settings.ID == oldId)
					{
						printer.Settings.ID = value;
					}
				}
			}
		}

		public string Name { get; set; }

		public string Make { get; set; }

		public string Model { get; set; }

		public string DeviceToken { get; set; }

		public string ContentSHA1 { get; set; }

		public string ServerSHA1 { get; set; }

		public bool IsDirty { get; set; }

		public bool MarkedForDelete { get; set; }

		[JsonIgnore]
		public string ProfilePath => Path.Combine(ProfileManager.Instance.ProfilesDirectory, ID + ProfileManager.ProfileExtension);
	}
}
