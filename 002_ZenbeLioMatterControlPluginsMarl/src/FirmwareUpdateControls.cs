/*
 * Builds the firmware section in a printer's manual controls: a status line plus Change, Revert
 * and Update buttons that call the printer's FirmwareUpdateController. Connection events, the
 * controller's status messages and new webservice values all go to Update_Status, which recomputes
 * the text and the visible buttons on the UI thread. Communication state changes also enable or
 * disable the whole panel. Subscriptions made in the constructor are removed in OnClosed, and the
 * firmware-version one also when the printer is disposed.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace ZenbeLio.MatterControl.Plugins.MarlinFirmwareUpdatePlugin
{
	public class FirmwareUpdateControls : FlowLayoutWidget
	{
		private TextWidget firmwareStatusWidget;
		private GuiWidget restoreButton;
		private GuiWidget updateButton;
		private GuiWidget uploadButton;

		private PrinterConfig printer;

		/// <summary>
		/// Set as a side effect of GetDisplayStatus once the webservice supplies
		/// CurrentFirmwareReference; while it is null, the Update button stays hidden.
		/// </summary>
		private string targetFirmwareVersion;

		private FirmwareUpdateInfo firmwareUpdateInfo;

		/// <summary>
		/// Collects unsubscribe actions from RegisterEvent; invoking it in OnClosed detaches from
		/// the controller and info events.
		/// </summary>
		private event System.EventHandler unregisterEvents;

		public FirmwareUpdateControls(PrinterConfig printer, ThemeConfig theme)
			: base(FlowDirection.TopToBottom)
		{
			this.printer = printer;
			this.HAnchor = HAnchor.Stretch;

			var buttonFooter = new FlowLayoutWidget(FlowDirection.LeftToRight)
			{
				HAnchor = HAnchor.Stretch,
				Margin = new BorderDouble(0, 0, 2, 0),
			};

			firmwareStatusWidget = new TextWidget("", pointSize: theme.FontSize10, textColor: theme.TextColor)
			{
				AutoExpandBoundsToText = true,
				Name = "firmwareStatusWidget",
				VAnchor = VAnchor.Center,
				Margin = new BorderDouble(10, 0, 0, 0)
			};
			buttonFooter.AddChild(firmwareStatusWidget);

			buttonFooter.AddChild(new HorizontalSpacer());

			uploadButton = new TextButton("Change".Localize(), theme)
			{
				BackgroundColor = theme.MinimalShade,
				Margin = new BorderDouble(0, 0, 0, 3)
			};
			// The dialog is opened on the next idle pass, not inside the click handler. When
			// FileNames is null, nothing is flashed; otherwise the chosen hex is flashed, with a
			// backup first if backup_firmware_before_update is on.
			uploadButton.Click += (s, e) =>
			{
				UiThread.RunOnIdle(() =>
				{
					// Open a file browser to let the user pick a file
					AggContext.FileDialogs.OpenFileDialog(
						new OpenFileDialogParams(ApplicationSettings.OpenPrintableFileParams)
						{
							ActionButtonLabel = "Upload".Localize(),
							Title = "MatterControl: Select Firmware File".Localize(),
							Filter = "Load Firmware File|*.hex;",
							MultiSelect = false
						},
						async (openParams) =>
						{
							if (openParams.FileNames != null)
							{
								try
								{
									bool backupBeforeFlashing = printer.Settings.GetValue<bool>(SettingsKey.backup_firmware_before_update);
									await firmwareUpdateInfo.FirmwareUpdater.UpdateFirmwareAsync(
										openParams.FileName, 
										backupBeforeFlashing);
								}
								catch (System.Exception ex)
								{
									// Errors from the flash are written to the terminal log and
									// not thrown out of the dialog callback.
									printer.Connection.TerminalLog.WriteLine("Error flashing firmware: " + ex.Message);
								}
							}
						});
				});
			};
			buttonFooter.AddChild(uploadButton);

			restoreButton = new TextButton("Revert".Localize(), theme)
			{
				BackgroundColor = theme.MinimalShade,
				Margin = new BorderDouble(6, 0, 0, 3)
			};
			restoreButton.Click += async (s, e) =>
			{
				try
				{
					await firmwareUpdateInfo.FirmwareUpdater.RestoreAsync();
				}
				catch (System.Exception ex)
				{
					printer.Connection.TerminalLog.WriteLine("Error restoring firmware: " + ex.Message);
				}
			};

			buttonFooter.AddChild(restoreButton);

			updateButton = new TextButton("Update".Localize(), theme)
			{
				BackgroundColor = theme.MinimalShade,
				Margin = new BorderDouble(6, 0, 0, 3)
			};
			// A null path makes the controller download the firmware named by the webservice
			// before flashing.
			updateButton.Click += async (s, e) =>
			{
				try
				{
					await firmwareUpdateInfo.FirmwareUpdater.UpdateFirmwareAsync(
						null,
						printer.Settings.GetValue<bool>(SettingsKey.backup_firmware_before_update));
				}
				catch (System.Exception ex)
				{
					printer.Connection.TerminalLog.WriteLine("Error flashing firmware: " + ex.Message);
				}
			};
			buttonFooter.AddChild(updateButton);

			this.AddChild(buttonFooter);

			// Assigned after the click handlers are built; the handlers read this field only when
			// clicked. Creating it also starts the webservice lookup for the latest firmware.
			firmwareUpdateInfo = new FirmwareUpdateInfo(printer);

			// register for updates
			printer.Connection.CommunicationStateChanged += Connection_CommunicationStateChanged;
			printer.Connection.FirmwareVersionRead += Update_Status;
			// Both RegisterEvent calls add their unsubscribe action to unregisterEvents.
			firmwareUpdateInfo.FirmwareUpdater.StatusMessageChanged.RegisterEvent(Update_Status, ref unregisterEvents);
			firmwareUpdateInfo.FirmwareValuesChanged.RegisterEvent(Update_Status, ref unregisterEvents);

			printer.Disposed += (s, e) =>
			{
				printer.Connection.FirmwareVersionRead -= Update_Status;
			};

			//Update the status out of the gate
			Update_Status(null, null);
		}

		/// <summary>
		/// Used by the plugin to wrap a new panel in a titled, padded section.
		/// </summary>
		public static SectionWidget CreateSection(PrinterConfig printer, ThemeConfig theme)
		{
			return new SectionWidget(
				"Firmware Updates".Localize(),
				new FirmwareUpdateControls(printer, theme)
				{
					Name = "Firmware Updater",
					Padding = new BorderDouble(10, 10, 10, 0)
				},
				theme);
		}

		/// <summary>
		/// The panel is usable when the printer is disconnected, failed to connect, connected,
		/// paused or finished printing; any other state disables it.
		/// </summary>
		private void SetEnabledStates(object sender, System.EventArgs e)
		{
			switch (printer.Connection.CommunicationState)
			{
				case CommunicationStates.Disconnected:
				case CommunicationStates.FailedToConnect:
				case CommunicationStates.Connected:
				case CommunicationStates.Paused:
				case CommunicationStates.FinishedPrint:
					this.Enabled = true;
					break;

				default:
					// We are not connection enabled
					this.Enabled = false;
					break;
			}

			this.Invalidate();
		}

		public override void OnClosed(System.EventArgs e)
		{
			// stop listening for events
			printer.Connection.CommunicationStateChanged -= Connection_CommunicationStateChanged;
			printer.Connection.FirmwareVersionRead -= Update_Status;
			unregisterEvents?.Invoke(this, null);

			base.OnClosed(e);
		}

		/// <summary>
		/// Can be raised off the UI thread, for example by the controller's download task, so all
		/// widget changes are posted to the UI thread.
		/// </summary>
		private void Update_Status(object sender, System.EventArgs e)
		{
			UiThread.RunOnIdle(() =>
			{
				// GetDisplayStatus must run before the Update button check because it refreshes
				// targetFirmwareVersion.
				firmwareStatusWidget.Text = GetDisplayStatus();
				if (firmwareUpdateInfo.FirmwareUpdater.ModificationInProgress)
				{
					updateButton.Visible = false;
					restoreButton.Visible = false;
					uploadButton.Visible = false;
				}
				else
				{
					uploadButton.Visible = true;
					restoreButton.Visible = firmwareUpdateInfo.FirmwareUpdater.BackupFileExists;
					// For example, board firmware 1.0.0 with reference 1.1.0 shows Update; equal
					// versions, or either one still null, hide it.
					updateButton.Visible = printer.Connection.FirmwareVersion != null 
											&& targetFirmwareVersion != null
											&& printer.Connection.FirmwareVersion != targetFirmwareVersion;
				}
			});
		}

		private void Connection_CommunicationStateChanged(object s, System.EventArgs e)
		{
			Update_Status(s, e);
			SetEnabledStates(s, e);
		}

		/// <summary>
		/// Returns the first case that matches, in this order: a flash running, a failed flash, no
		/// connection, firmware version not yet read, then comparison with the webservice
		/// reference.
		/// </summary>
		private string GetDisplayStatus()
		{
			if (firmwareUpdateInfo.FirmwareUpdater.ModificationInProgress)
			{
				return string.Format(
					"Update In Progress: {0}".Localize(),
					firmwareUpdateInfo.FirmwareUpdater.StatusMessage);
			}

			if (firmwareUpdateInfo.FirmwareUpdater.ModificationErrorFlag)
			{
				return string.Format(
					"Update In Progress: {0}".Localize(),
					firmwareUpdateInfo.FirmwareUpdater.ModificationErrorMessage);
			}

			if (!printer.Connection.IsConnected)
			{
				return "Connect your printer to check for firmware updates.".Localize();
			}

			if (printer.Connection.FirmwareVersion == null)
			{
				return "Detecting device firmware...".Localize();
			}

			string CurrentFirmwareReference = firmwareUpdateInfo.Get("CurrentFirmwareReference");
			if (CurrentFirmwareReference != null)
			{
				targetFirmwareVersion = CurrentFirmwareReference;
				if (targetFirmwareVersion != printer.Connection.FirmwareVersion)
				{
					// set the message
					return string.Format(
						"{0} (Update Available)".Localize(),
						printer.Connection.FirmwareVersion);
				}
				else
				{
					return string.Format(
						"Firmware Version: {0}".Localize(),
						printer.Connection.FirmwareVersion);
				}
			}
			else if (firmwareUpdateInfo.RemoteRequestCompleted)
			{
				// Just show the current firmware version (it's all we know)
				return string.Format(
					"Firmware Version: {0}".Localize(),
					printer.Connection.FirmwareVersion);
			}

			// Reached while connected with a known version but before any webservice answer.
			return "Checking with webservice".Localize() + "...";
		}
	}
}
