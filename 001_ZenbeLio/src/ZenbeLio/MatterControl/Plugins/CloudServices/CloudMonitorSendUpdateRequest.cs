/*
 * Builds a device status update request by filling requestValues and pointing uri at
 * "update-device-status" under the shared base URL. PrintImageToken is added only when non-empty.
 * The print fields are added only when printIsActive, and only then is printer dereferenced.
 * PrintPercent uses "{0:0}", so 42.6 becomes "43".
 */
using ZenbeLio.MatterControl.Plugins.CloudServices;
using System;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CloudMonitorSendUpdateRequest : CloudMonitorWebRequestBase
	{
		public CloudMonitorSendUpdateRequest(string deviceToken,
			PrinterConfig printer,
			string status,
			string description,
			bool printIsActive,
			string printImageToken = null)
			: base()
		{
			requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;
			requestValues["DeviceToken"] = deviceToken;
			requestValues["Status"] = status;
			requestValues["Description"] = description;
			if (!string.IsNullOrEmpty(printImageToken))
			{
				requestValues["PrintImageToken"] = printImageToken;
			}
			// Both values come from the base class: SyncFeatureSet is fixed at 3, and
			// ClientHasCamera is set by the base constructor before this body runs.
			requestValues["SyncFeatureSet"] = this.SyncFeatureSet.ToString();
			requestValues["ClientHasCamera"] = this.ClientHasCamera.ToString();
			requestValues["ClientName"] = System.Environment.MachineName;

			if (printIsActive)
			{
				requestValues["PrintName"] = printer.Connection.PrintingItemName;
				requestValues["LayerProgress"] = printer.Connection.CurrentlyPrintingLayer.ToString();
				requestValues["LayerTotal"] = printer.Connection.TotalLayersInPrint.ToString();
				requestValues["PrintPercent"] = string.Format("{0:0}", printer.Connection.PercentComplete);
			}

			uri = baseUrl + "update-device-status";
		}
	}
}
