using System.Threading;
using Newtonsoft.Json.Linq;

namespace CloudServices.Socketeer
{
	public partial class SocketeerClient
	{
		/// <summary>
		/// Notices of one description that arrive within a second are joined into one library
		/// notice, raised when the second has passed.
		/// </summary>
		private void LibraryNoticeEvent(JToken[] data)
		{
			var deviceEvent = Unwrap<DeviceEvent>(data[0]);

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
