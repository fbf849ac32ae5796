/*
 * Builds the page, then queues the profile sync on the UI thread. When the sync has been awaited,
 * or when no sync service exists, it queues the sign-in completion.
 */
using System;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.Plugins.CloudServices;

namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	/// <summary>
	/// Shown after sign-in: syncs the user's printer profiles with the cloud, showing its progress,
	/// then completes the sign-in.
	/// </summary>
	public class SyncingPrintersPage : DialogPage
	{
		private readonly TextWidget syncingDetails;

		public SyncingPrintersPage(AuthenticationContext authenticationContext)
			: base("Cancel".Localize())
		{
			this.WindowTitle = "Sync Printer Profiles".Localize();
			this.HeaderText = "Syncing Printer Profiles".Localize();

			contentRow.AddChild(new TextWidget("Syncing Profiles...".Localize(), pointSize: theme.DefaultFontSize)
			{
				TextColor = theme.TextColor
			});
			contentRow.AddChild(syncingDetails = new TextWidget("", pointSize: theme.DefaultFontSize)
			{
				Name = "Syncing Details",
				TextColor = theme.TextColor
			});

			var progress = new Progress<ProgressStatus>(status =>
			{
				// Progress0To1 is formatted with P0, so 0.5 shows as fifty percent with no
				// decimals, in the current culture's format.
				string text = $"{status.Status} ({status.Progress0To1:P0})";
				// The Progress callback may run off the UI thread, so the text change is queued
				// onto it.
				UiThread.RunOnIdle(() => syncingDetails.Text = text);
			});

			UiThread.RunOnIdle(async () =>
			{
				if (CloudServicesPlugin.ProfileSyncService != null)
				{
					await CloudServicesPlugin.ProfileSyncService.StartSync("SyncingPrintersPage", progress);
				}

				// This runs only after StartSync has finished.
				UiThread.RunOnIdle(authenticationContext.OnSignInComplete);
			});
		}
	}
}
