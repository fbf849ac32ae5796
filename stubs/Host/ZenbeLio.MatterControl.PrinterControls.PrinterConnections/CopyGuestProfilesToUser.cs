// Plain stand-in for the host application's CopyGuestProfilesToUser: copies the guest's printer profiles into the signed-in user's store, then goes on.
using System;
using System.IO;
using System.Linq;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace ZenbeLio.MatterControl.PrinterControls.PrinterConnections
{
	public class CopyGuestProfilesToUser : DialogPage
	{
		public CopyGuestProfilesToUser(Action onCopyComplete)
		{
			HeaderText = "Copy Printers to Account";
			var copyButton = theme.CreateDialogButton("Copy");
			copyButton.Click += (s, e) => UiThread.RunOnIdle(() =>
			{
				var guest = ProfileManager.Load("guest");
				var user = ProfileManager.Instance;
				// This stub copies every guest profile that the user store lacks, while the host's
				// page lets the user tick which printers to copy.
				foreach (var printerInfo in guest.Profiles.Where(p => user[p.ID] == null))
				{
					string guestPath = Path.Combine(guest.ProfilesDirectory, printerInfo.ID + ProfileManager.ProfileExtension);
					if (File.Exists(guestPath))
					{
						Directory.CreateDirectory(user.ProfilesDirectory);
						File.Copy(guestPath, Path.Combine(user.ProfilesDirectory, printerInfo.ID + ProfileManager.ProfileExtension), true);
					}

					user.Profiles.Add(new PrinterInfo { ID = printerInfo.ID, Name = printerInfo.Name, Make = printerInfo.Make, Model = printerInfo.Model, ContentSHA1 = printerInfo.ContentSHA1 });
				}

				user.PrintersImported = true;
				user.Save();
				onCopyComplete();
			});
			AddPageAction(copyButton);
		}
	}
}
