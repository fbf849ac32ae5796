/*
 * Keeps the cloud service informed of one printer's state and, when enabled, attaches a bed photo
 * to those updates. The constructor subscribes SendPrintEvent to the connection's state-change
 * events, starts a repeating timer that calls CheckPrinterStatus, and queues an immediate update.
 * Each timed check goes through PublishImageAndSendPrintEvent. That method either sends the status
 * at once, or runs a chain: request an upload URL, take a photo, upload it, store its token in
 * lastImageToken, then send the status. Printer_Disposed undoes the subscriptions, stops the timer
 * and drops the printer reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.Plugins.PrintNotifications;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class PrinterServices
	{
		PrinterConfig printer;
		/// <summary>
		/// Image token included with the next status update. It is cleared at the start of each
		/// publish cycle and set again only after an upload succeeds.
		/// </summary>
		string lastImageToken;
		RequestImageUploadUrl uploadUrlRequest;
		RequestImageUpload uploadRequest;
		RunningInterval runningInterval;
		/// <summary>
		/// A relative file name, resolved against the process's current directory. It is used both
		/// when taking the photo and when uploading it.
		/// </summary>
		readonly string imageFileName = "last_print.jpg";

		public PrinterServices(PrinterConfig printer)
		{
			this.printer = printer;
			printer.Connection.CommunicationStateChanged += SendPrintEvent;
			printer.Connection.DetailedPrintingStateChanged += SendPrintEvent;

			this.printer.Disposed += Printer_Disposed;

			// send the status update every two minutes
			runningInterval = UiThread.SetInterval(CheckPrinterStatus, 120);
			// Send quickly to update PC UI with latest Sync setting
			UiThread.RunOnIdle(() =>
			{
				SendPrintEvent(null, null);
			});
		}

		public string PrinterID => printer.Settings.ID;

		private void Printer_Disposed(object sender, EventArgs e)
		{
			// Removes every handler added in the constructor or during an upload and clears the
			// timer, so later events and ticks no longer reach this instance.
			this.printer.Disposed -= Printer_Disposed;
			printer.Connection.CommunicationStateChanged -= SendPrintEvent;
			printer.Connection.DetailedPrintingStateChanged -= SendPrintEvent;
			UiThread.ClearInterval(runningInterval);
			AppContext.Platform.PictureTaken -= UploadImage;
			uploadUrlRequest?.RequestSucceeded -= onImageUploadUrlReceived;
			uploadRequest?.RequestSucceeded -= onImageUploadComplete;
			this.uploadRequest = null;
			this.uploadUrlRequest = null;
			this.runningInterval = null;
			this.printer = null;
		}

		//update printer status and ready to print from currentStatus and Printer Status
		public void SendPrintEvent()
		{
			var token = printer.Settings.GetValue("device_token");

			Trace.WriteLine($"SendPrintEvent - AuthAndSessionValid: {AuthenticationData.Instance.ClientAuthenticatedSessionValid}; PrinterSelected: {printer.Settings.PrinterSelected}; TokenPopulated: {!string.IsNullOrEmpty(token)}");
			// Updates go out only when the authenticated session is valid, the printer is selected
			// and device_token is non-empty. Otherwise only a trace line is written.
			if (AuthenticationData.Instance.ClientAuthenticatedSessionValid
				&& printer.Settings.PrinterSelected
				&& !string.IsNullOrEmpty(token))
			{
				var currentStatus = printer.Connection.CommunicationState.ToString();

				string printerStatus = "";
				var stateList = new List<string>()
				{
					nameof(CommunicationStates.PreparingToPrint),
					nameof(CommunicationStates.Printing),
					nameof(CommunicationStates.PrintingFromSd),
					nameof(CommunicationStates.Paused),
					nameof(CommunicationStates.FinishedPrint)
				};

				var printerIsActive = false;
				// Matches by substring of the state name. For example, Printing, PrintingFromSd
				// and Paused all count as active. In any other state, printerIsActive stays false
				// and printerStatus stays empty.
				if (stateList.Any(s => currentStatus.Contains(s)))
				{
					printerIsActive = true;
					switch (printer.Connection.CommunicationState)
					{
						case CommunicationStates.Printing:
						case CommunicationStates.Paused:
						case CommunicationStates.PrintingFromSd:
							// When the detailed state is not Printing (for example, while paused),
							// the connection's own status text is sent instead of the item name.
							if (printer.Connection.DetailedPrintingState == DetailedPrintingState.Printing)
							{
								printerStatus = "Printing: {0}".Localize().FormatWith(printer.Connection.PrintingItemName);
							}
							else
							{
								printerStatus = this.printer.PrinterConnectionStatus;
							}
							break;

						case CommunicationStates.FinishedPrint:
							printerStatus = string.Format("Finished Print: {0}".Localize(), printer.Connection.LastPrintedItemName);
							break;

						// Covers PreparingToPrint, and any other state whose name contains one of
						// the listed names.
						default:
							printerStatus = this.printer.PrinterConnectionStatus;
							break;
					}
				}

				// A new request is built for each update and started without keeping a reference,
				// so its outcome is not checked here.
				var statusRequest = new CloudMonitorSendUpdateRequest(
					token,
					printer,
					currentStatus,
					printerStatus,
					printerIsActive,
					lastImageToken);
				
				statusRequest.Request();

			}
			else
			{
				Trace.WriteLine($"SendPrintEvent - *Skipped* AuthAndSessionValid: {AuthenticationData.Instance.ClientAuthenticatedSessionValid} ");

			}
		}



		private void UploadImage(object sender, EventArgs e)
		{
			// The camera flag must be exactly the string "true"; any other value skips the upload.
			if (ApplicationSettings.Instance.get("HardwareHasCamera") == "true")
			{
				// now send the image
				AppContext.Platform.PictureTaken -= UploadImage;

				string fileLocation = imageFileName; // no path, for now. this will save it in the executable folder.

				// Uses the token and URL from the upload-URL request that started this cycle.
				uploadRequest = new RequestImageUpload(uploadUrlRequest.ImageToken, uploadUrlRequest.UploadUrl, fileLocation);
				uploadRequest.RequestSucceeded += onImageUploadComplete;
				uploadRequest.Request();
			}
		}

		// Create the request and enqueue to publish image, upon completion publish 
		public void PublishImageAndSendPrintEvent(bool userRequestedImage = false)
		{
			// Cleared first so that an update sent without a fresh upload never reuses an earlier
			// image token.
			lastImageToken = null;

			// A user request bypasses every other check. Otherwise, a photo needs a camera not in
			// use elsewhere, the hardware flag, an active print and the publish_bed_image setting.
			if ((!AppContext.Platform.CameraInUseByExternalProcess
				&& ApplicationSettings.Instance.get("HardwareHasCamera") == "true"
				&& printer.Connection.Printing
				&& printer.Settings.GetValue<bool>("publish_bed_image"))
				|| userRequestedImage)
			{
				// it's all good so send it up
				uploadUrlRequest = new RequestImageUploadUrl();
				uploadUrlRequest.RequestSucceeded += onImageUploadUrlReceived;
				uploadUrlRequest.Request();
			}
			else
			{
				SendPrintEvent(null, null);
			}
		}


		void CheckPrinterStatus()
		{
			// only report the status if we are connected
			// the server will handle the lost of the connection redirecting to the login page
			try
			{
				// Exceptions are logged and swallowed here, so they do not propagate out of the
				// timer callback.
				PublishImageAndSendPrintEvent(false);
			}
			catch (Exception e)
			{
				// Perhaps there was an Internet connectivity error, log and continue
				Trace.WriteLine("** Error sending status update **");
				Trace.WriteLine(e.Message);
			}
		}

		void SendPrintEvent(object sender, EventArgs e)
		{
			SendPrintEvent();
		}

		void onImageUploadComplete(object sender, EventArgs e)
		{
			// The token is read from the URL request, because the upload request was created with
			// that same token.
			lastImageToken = uploadUrlRequest.ImageToken;
			uploadRequest.RequestSucceeded -= onImageUploadComplete;

			// send the event with the image token
			SendPrintEvent(null, null);
		}

		void onImageUploadUrlReceived(object sender, EventArgs e)
		{
			if (ApplicationSettings.Instance.get("HardwareHasCamera") == "true")
			{
				// now take the picture and send it
				AppContext.Platform.PictureTaken += UploadImage;
				AppContext.Platform.TakePhoto(imageFileName);
			}
			// Removed whether or not a photo was taken, so this handler runs once per URL request.
			uploadUrlRequest.RequestSucceeded -= onImageUploadUrlReceived;
		}
	}
}
