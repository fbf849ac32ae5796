/*
 * Keeps local printer profiles in step with the cloud device list, and refreshes OEM profiles,
 * from a background loop. The constructor starts CloudSyncTask, which polls every 5 seconds. It
 * also subscribes to active-profile changes, which call QueueCloudProfileSync to set the dirty
 * flag and a deadline. Once the loop sees the flag set, no sync running and the deadline passed,
 * it calls StartSync. StartSync blocks overlapping runs and needs a valid authenticated session
 * before ExecuteSync reconciles remote and local profiles, pushes locally created and locally
 * deleted ones, and sets the next deadline.
 */
using CloudServices;
using CloudServices.Socketeer;
using CloudServices2;
using CloudServices2.CloudDatatypes;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.SettingsManagement;
using ZenbeLio.MatterControl.SlicerConfiguration;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class ProfileSyncService
	{
		/// <summary>
		/// Set for the whole of StartSync, including when it fails, so a second call that arrives
		/// meanwhile returns at once.
		/// </summary>
		bool processingSync = false;
		/// <summary>
		/// Set only by QueueCloudProfileSync and cleared at the start of ExecuteSync, so a change
		/// made during a sync queues another one.
		/// </summary>
		bool isDirty = false;

		/// <summary>
		/// void ProfileSyncService_RemotePrinterCreated(object sender, EventArgs e)
		/// </summary>
		public static event EventHandler RemotePrinterCreated;

		/// <summary>
		/// void ProfileSyncService_DeviceTokenAcquired(object sender, EventArgs e)
		/// </summary>
		public static event EventHandler DeviceTokenAcquired;

		internal SocketeerClient Socketeer { get; set; }

		/// <summary>
		/// 60 * 60 * 1000 = 3,600,000 ms, one hour. It is applied after each finished ExecuteSync,
		/// so a change queued while that sync ran is held back until this hour passes.
		/// </summary>
		int autoCloudSyncInterval = 60 /*minutes*/ * 60 * 1000; // ms
		long nextCloudSync = UiThread.CurrentTimerMs * 60 * 1000; // ms

		private EventHandler unregisterEvents;

		public ProfileSyncService()
		{
			// The loop runs on the thread pool until ApplicationExiting is set, and each instance
			// starts its own loop.
			Task.Run((Action)CloudSyncTask);

			ApplicationController.Instance.ActiveProfileModified.RegisterEvent((s, e) =>
			{
				// Each edit calls the 30-second overload, so a burst of edits triggers one sync 30
				// seconds after the last edit.
				this.QueueCloudProfileSync("ActiveSliceSettings.ActiveProfileModified");
			}, ref unregisterEvents);
		}

		private void CloudSyncTask()
		{
			int publicProfileRefreshInterval = 24 /*hours*/ * 60 /*minute*/ * 60 * 1000; // ms
			bool processingPublicSync = false;
			// With a cached OEM file the first reload waits (1 * 60) * 1000 = 60,000 ms; without
			// one it is due at once.
			long nextPublicProfileSync = UiThread.CurrentTimerMs
				+ (File.Exists(ApplicationController.CacheablePath("public-profiles", "oemprofiles.json")) ? 1 * 60 /* 1 minute*/ : 0) * 1000;

			while (!ApplicationController.Instance.ApplicationExiting)
			{
				try
				{
					if (!processingPublicSync
						&& nextPublicProfileSync < UiThread.CurrentTimerMs)
					{
						Task.Run(async () =>
						{
							try
							{
								// The next time is set before the awaited reload, so a failed
								// reload is still not retried for 24 hours.
								nextPublicProfileSync = UiThread.CurrentTimerMs + publicProfileRefreshInterval;
								processingPublicSync = true;

								await OemSettings.Instance.ReloadOemProfiles();
							}
							catch (Exception ex)
							{
								Trace.WriteLine(ex.Message);
							}

							// Reached after success and after a logged failure alike, so the loop
							// can schedule later reloads.
							processingPublicSync = false;
						});
					}

					// StartSync is not awaited, so the loop keeps polling; its own processingSync
					// check stops a second run from starting.
					if (!processingSync
						&& isDirty
						&& nextCloudSync < UiThread.CurrentTimerMs)
					{
						// Fire and forget
						this.StartSync("Queued sync", null).ConfigureAwait(false);
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.Message);
				}

				// All deadlines are checked at this 5-second granularity, so a sync may start up
				// to 5 seconds after its due time.
				Thread.Sleep(5000);
			}
		}

		internal void QueueCloudProfileSync(string source)
		{
			this.QueueCloudProfileSync(source, 30);
		}

		internal void QueueCloudProfileSync(string source, int syncAfterSeconds)
		{
			this.isDirty = true;
			// Each call replaces the deadline instead of keeping the earlier one, which pushes a
			// pending sync later.
			nextCloudSync = UiThread.CurrentTimerMs + syncAfterSeconds * 1000;
		}

		internal async Task StartSync(string source, IProgress<ProgressStatus> syncReport)
		{
			if (processingSync)
			{
				// ProfileSync task has been triggered and is currently running. Return and check for another sync request later.
				return;
			}

			try
			{
				processingSync = true;

				// Without a valid session ExecuteSync is skipped and isDirty stays true, so the
				// loop calls StartSync again on every 5-second pass until a session exists.
				if (AuthenticationData.Instance.ClientAuthenticatedSessionValid)
				{
					await this.ExecuteSync(source, syncReport);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}

			processingSync = false;
		}

		private async Task ExecuteSync(string source, IProgress<ProgressStatus> syncReport)
		{
			// Cleared before any await, so edits queued during the network calls below set it
			// again and are not lost.
			this.isDirty = false;
			var profileManager = ProfileManager.Instance;
			if (profileManager.IsGuestProfile)
			{
				// Guest profiles return before nextCloudSync is pushed forward.
				return;
			}

			var progressStatus = new ProgressStatus();
			Trace.WriteLine("ExecuteSync: " + source);

			// Get existing records from S3
			var existingProfiles = await MHWebServices.Instance.Devices.GetProfileListAsync();
			if (existingProfiles?.Devices?.Any() == true)
			{
				// Counts the same filtered set the loop walks, so when it is 0 the loop body never
				// runs and the division below is never reached.
				int total = existingProfiles.Devices.Where(p => !p.IsInvalid && !p.IsDeleted).Count();
				double amountComplete = 0;

				// If exists on remote and not local create printer locally
				foreach (var remotePrinter in existingProfiles.Devices.Where(p => !p.IsInvalid && !p.IsDeleted))
				{
					// Remote Created Profiles not yet present locally have no PrinterInfo
					var localPrinter = ProfileManager.Instance[remotePrinter.ShortID];

					if (localPrinter == null)
					{
						Trace.WriteLine("  - Create missing remote printer: {0}", JsonConvert.SerializeObject(new { remotePrinter.ShortID, remotePrinter.DeviceName }));

						// Both hashes take the remote value, so later syncs see this profile as
						// unchanged until one side edits it.
						localPrinter = new PrinterInfo
						{
							ID = remotePrinter.ShortID,
							Name = remotePrinter.DeviceName,
							Make = remotePrinter.DeviceMake,
							Model = remotePrinter.DeviceModel,
							DeviceToken = remotePrinter.DeviceToken,
							ContentSHA1 = remotePrinter.ActivePrinterProfileSHA1,
							ServerSHA1 = remotePrinter.ActivePrinterProfileSHA1
						};

						if (syncReport != null)
						{
							progressStatus.Status = localPrinter.Name;
							// Example: with 4 remote devices, the third new one reports 2 / 4 =
							// 0.5.
							progressStatus.Progress0To1 = amountComplete / total;
							syncReport.Report(progressStatus);
						}

						profileManager.Profiles.Add(localPrinter);

						// Download the printer's profile
						var settings = await MHWebServices.Instance.Devices.GetPrinterProfileAsync(localPrinter);
						if (settings != null)
						{
							settings.Save();
						}
					}
					else
					{
						if (string.IsNullOrEmpty(localPrinter.DeviceToken))
						{
							// Skip, awaiting creation during 'new profile' step below
							amountComplete++;
							continue;
						}

						string localFingerPrint = localPrinter.ContentSHA1;
						if (remotePrinter.ActivePrinterProfileSHA1 != localFingerPrint)
						{
							Trace.WriteLine("  - Remote/local fingerprints differ: " + JsonConvert.SerializeObject(new
							{
								Remote = remotePrinter.ActivePrinterProfileSHA1,
								Local = localFingerPrint
							}));

							Trace.WriteLine("     Remote: " + JsonConvert.SerializeObject(new { remotePrinter.ShortID, remotePrinter.DeviceName, remotePrinter.ActivePrinterProfileSHA1 }));
							Trace.WriteLine("      Local: " + JsonConvert.SerializeObject(new { localPrinter.ID, localPrinter.Name, localPrinter.ContentSHA1 }));

							// When the fingerprints differ, pending local edits win and are
							// uploaded; otherwise the remote copy replaces the local one.
							if (localPrinter.IsDirty)
							{
								Trace.WriteLine("  - Uploading dirty profile: " + JsonConvert.SerializeObject(new { localPrinter.ID, localPrinter.Name }));
								if (syncReport != null)
								{
									progressStatus.Status = $"Uploading profile updates for {localPrinter.Name}...";
									syncReport.Report(progressStatus);
								}

								var response = await MHWebServices.Instance.Devices.UploadPrinterProfile(localPrinter);
								// localFingerPrint was captured before the await. If the profile
								// changed during the upload, it stays dirty and is uploaded again
								// on a later sync.
								if (localFingerPrint == localPrinter.ContentSHA1
									&& response?.Status == "success")
								{
									localPrinter.ServerSHA1 = localFingerPrint;
									localPrinter.IsDirty = false;
									ProfileManager.Instance.Save();
								}
							}
							else
							{
								Trace.WriteLine("  - Downloading remote profile");
								if (syncReport != null)
								{
									progressStatus.Status = $"Downloading profile updates for {localPrinter.Name}...";
									syncReport.Report(progressStatus);
								}

								var settings = await MHWebServices.Instance.Devices.GetPrinterProfileAsync(localPrinter);
								// As with uploads, the download is dropped if the local content
								// changed while waiting, so newer local edits are not overwritten.
								if (settings != null && localFingerPrint == localPrinter.ContentSHA1)
								{
									settings.Save();

									localPrinter.ContentSHA1 = remotePrinter.ActivePrinterProfileSHA1;
									localPrinter.ServerSHA1 = remotePrinter.ActivePrinterProfileSHA1;
									localPrinter.Name = remotePrinter.DeviceName;

									// We need to queue a profile save or the file SHA1 save check will never catch up
									profileManager.Save();

									// A printer that is currently active switches to the
									// downloaded settings at once, instead of keeping the replaced
									// ones.
									if (ApplicationController.Instance.ActivePrinters.FirstOrDefault(p => p.Settings.ID == localPrinter.ID) is PrinterConfig connectedPrinter)
									{
										connectedPrinter.SwapToSettings(settings);
									}

									UiThread.RunOnIdle(() =>
									{
										ProfileManager.ProfilesListChanged.CallEvents(this, null);
									});
								}
							}

							localFingerPrint = null;
						}
					}

					amountComplete++;
				}

				// Remove remotely deleted
				foreach (var remote in existingProfiles.Devices.Where(p => p.IsDeleted))
				{
					var localPrinter = profileManager[remote.ShortID];
					if (localPrinter != null)
					{
						Trace.WriteLine("  - Removing remotely deleted profile: " + JsonConvert.SerializeObject(new { remote.ShortID, remote.DeviceName }));
						// Only the list entry is removed here; the profile file is not touched.
						profileManager.Profiles.Remove(localPrinter);
					}
				}
			}

			// Create new remote for any existing local without a device token
			var missingDeviceToken = ProfileManager.Instance.Profiles.Where(p => string.IsNullOrEmpty(p.DeviceToken));
			foreach (var printerInfo in missingDeviceToken)
			{
				Trace.WriteLine("  - Adding locally created profile: " + JsonConvert.SerializeObject(new { printerInfo.ID, printerInfo.Name }));

				// Profiles whose file is missing keep no device token and are tried again on every
				// sync.
				if (!File.Exists(printerInfo.ProfilePath))
				{
					Trace.WriteLine("  - Skipped: File missing - " + printerInfo.ProfilePath);
					continue;
				}

				var response = await MHWebServices.Instance.Devices.CreatePrinterAsync(printerInfo);

				if (response != null)
				{
					// The local ID is replaced by the server-assigned ShortID, so the
					// active-printer lookup below uses the new ID.
					printerInfo.ID = response.ShortID;
					printerInfo.DeviceToken = response.DeviceToken;

					var printer = ApplicationController.Instance.ActivePrinters.FirstOrDefault(p => p.Settings.ID == printerInfo.ID);
					if (printer != null)
					{
						var settings = printer.Settings.ID == printerInfo.ID ?
							printer.Settings :
							ProfileManager.Instance.LoadSettingsWithoutRecovery(printerInfo.ID);
						// Writes the new token into the active printer's settings so they carry
						// the same token as the profile record.
						settings?.SetValue(SettingsKey.device_token, printerInfo.DeviceToken);
					}

					ProfileManager.Instance.Save();

					UiThread.RunOnIdle(() =>
					{
						ProfileManager.ProfilesListChanged.CallEvents(this, null);
					});

					var uploadResponse = await MHWebServices.Instance.Devices.UploadPrinterProfile(printerInfo);

					// The events fire only when an active printer has this profile's new ID, with
					// that printer as the DeviceTokenAcquired sender.
					if (printer != null
						&& printer.Settings.ID == printerInfo.ID)
					{
						RemotePrinterCreated?.Invoke(null, null);
						DeviceTokenAcquired?.Invoke(printer, null);
					}

					if (uploadResponse?.Status == "success")
					{
						// ServerSHA1 is only advanced after a confirmed upload; a failed upload
						// leaves the hashes unequal.
						printerInfo.ServerSHA1 = printerInfo.ContentSHA1;
						ProfileManager.Instance.Save();
					}
				}
			}

			// Delete locally marked profiles from the cloud, then locally
			var markedDeleted = ProfileManager.Instance.Profiles.Where(p => p.MarkedForDelete && !string.IsNullOrEmpty(p.DeviceToken)).ToList();
			foreach (var printerInfo in markedDeleted)
			{
				Trace.WriteLine("  - Deleting locally marked for delete: " + JsonConvert.SerializeObject(new { printerInfo.ID, printerInfo.Name }));

				// Delete printer to the cloud
				var response = await MHWebServices.Instance.Devices.DeletePrinterProfile(printerInfo.DeviceToken);

				// The file and entry are removed only after the cloud confirms; otherwise the
				// profile stays marked and is retried on the next sync.
				if (response?.Status == "success")
				{
					if (File.Exists(printerInfo.ProfilePath))
					{
						File.Delete(printerInfo.ProfilePath);
					}

					profileManager.Profiles.Remove(printerInfo);
				}
			}

			// Reached only by a sync that got past the guest check, postponing the next
			// loop-driven sync by one hour.
			nextCloudSync = UiThread.CurrentTimerMs + autoCloudSyncInterval;
		}
	}
}
