using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using ZenbeLio.MatterControl;

namespace CloudServices.Socketeer
{
	public partial class SocketeerClient
	{
		/// <summary>
		/// An event that names one of the open printers (sent on its device channel) brings that
		/// printer the files of the transfer its key names. Other events are library notices:
		/// notices of one description that arrive within a second are joined into one, raised
		/// when the second has passed.
		/// </summary>
		private void LibraryNoticeEvent(JToken[] data)
		{
			var deviceEvent = Unwrap<DeviceEvent>(data[0]);

			var printer = string.IsNullOrEmpty(deviceEvent.DeviceKey) ? null
				: ApplicationController.Instance.ActivePrinters.FirstOrDefault(p => p.Settings.GetValue("device_token") == deviceEvent.DeviceKey);
			if (printer != null)
			{
				AcquireTransferItems(printer, deviceEvent.EventKey);
				return;
			}

			// NotificationTimerElapsed removes the timer under the event's own description.
			deviceEvent.EventDescription ??= "";
			lock (notificationTimers)
			{
				if (notificationTimers.TryGetValue(deviceEvent.EventDescription, out Timer timer))
				{
					timer.Change(1000, Timeout.Infinite);
				}
				else
				{
					notificationTimers[deviceEvent.EventDescription] = new Timer(NotificationTimerElapsed, deviceEvent, 1000, Timeout.Infinite);
				}
			}
		}
	}
}
