/*
 * Keeps a Socket.IO connection to the session's socket URL, tracks liveness from "time" events and
 * joins the user channel, plus the device channel when a device token is set, each time the socket
 * connects. The constructor opens the socket first and then starts a UI-thread interval that
 * copies the connection state into AuthenticationPlugin.SockteerStatus. Close marks the client
 * stopped and tears down both the interval and the socket. Static helpers post JSON to the Appspot
 * base URL and download transfer packages into the temp folder, adding each saved file to the
 * print queue. A shared timer table keyed by event description ends in LibraryCollectionNotice
 * being raised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Threading.Tasks;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using Newtonsoft.Json.Linq;
using SocketIOSharp.Client;
using SocketIOSharp.Common;

namespace CloudServices.Socketeer
{
	public partial class SocketeerClient
	{
		private class ChannelConnectRequest
		{
			public string Token { get; set; }

			public string SessionToken { get; set; }

			public string ClientToken { get; set; }

			public string LastReceived { get; set; }
		}

		private class ChannelConnectConfirm
		{
			public string Token { get; set; }

			public string Status { get; set; }

			public string ErrorMessage { get; set; }
		}

		public class DeviceEvent
		{
			public string EventType { get; set; }

			public string EventKey { get; set; }

			public string DeviceKey { get; set; }

			public string EventDescription { get; set; }

			public string Timestamp { get; set; }
		}

		public class LibraryNoticeEventArgs : EventArgs
		{
			public DeviceEvent DeviceEvent { get; set; }
		}

		private static readonly string apiBaseUrl = CloudServices2.ServiceUrls.Appspot;

		internal static RootedObjectEventHandler LibraryCollectionNotice = new RootedObjectEventHandler();

		internal static RootedObjectEventHandler LibraryRootNotice = new RootedObjectEventHandler();

		private SocketIOClient activeSocket;

		private readonly CloudServicesPlugin cloudServicesPlugin;

		private bool hasBeenStopped;

		private RunningInterval runningInterval;

		private readonly Stopwatch timeSinceLastTimePing = new Stopwatch();

		/// <summary>
		/// Shared by every instance because it is static, and keyed by
		/// DeviceEvent.EventDescription, so one pending timer exists per description; the timer
		/// callback locks it before removing an entry.
		/// </summary>
		private static readonly Dictionary<string, System.Threading.Timer> notificationTimers = new Dictionary<string, System.Threading.Timer>();

		internal SocketeerSessionInfo SessionInfo { get; private set; }

		/// <summary>
		/// True only after at least one "time" event has started the stopwatch and the latest one
		/// came less than 30000 ms ago; for example, a last ping 31 s ago gives false.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (timeSinceLastTimePing.IsRunning && timeSinceLastTimePing.ElapsedMilliseconds < 30000)
				{
					return true;
				}
				return false;
			}
		}

		public SocketeerClient(SocketeerSessionInfo sessionInfo, CloudServicesPlugin cloudServices)
		{
			cloudServicesPlugin = cloudServices;
			SessionInfo = sessionInfo;
			StartServer();
			// Polling starts after StartServer, so the first status check already sees the socket
			// field set; UpdateConnectionStatus or StopServer clears it again.
			runningInterval = UiThread.SetInterval(UpdateConnectionStatus, 5.0);
		}

		/// <summary>
		/// Once Close has set hasBeenStopped, this clears its own interval if it is still
		/// registered and reports Disconnected whatever the stopwatch says.
		/// </summary>
		private void UpdateConnectionStatus()
		{
			if (runningInterval != null && hasBeenStopped)
			{
				UiThread.ClearInterval(runningInterval);
				runningInterval = null;
			}
			if (!hasBeenStopped)
			{
				if (IsConnected)
				{
					AuthenticationPlugin.SockteerStatus = SocketeerStatus.Connected;
				}
				else
				{
					AuthenticationPlugin.SockteerStatus = SocketeerStatus.Disconnected;
				}
			}
			else
			{
				AuthenticationPlugin.SockteerStatus = SocketeerStatus.Disconnected;
			}
		}

		public void Close()
		{
			// The flag is set before StopServer so a status tick that lands during shutdown
			// reports Disconnected.
			hasBeenStopped = true;
			StopServer();
		}

		/// <summary>
		/// Json.NET keeps anonymous-object property names as the JSON keys, so device_token is sent
		/// with that exact spelling.
		/// </summary>
		private static string ExecuteRequest(string url, object postValues)
		{
			return ExecuteRequest(url, Newtonsoft.Json.JsonConvert.SerializeObject(postValues));
		}

		/// <summary>
		/// The relative url resolves against apiBaseUrl and the body is sent as UTF-8 JSON; any
		/// exception is written to the console and turns into an empty-string result.
		/// </summary>
		private static string ExecuteRequest(string url, string postData)
		{
			try
			{
				using WebClient webClient = new WebClient
				{
					BaseAddress = apiBaseUrl,
					Headers = 
					{
						[HttpRequestHeader.ContentType] = "application/json"
					}
				};
				byte[] buffer = webClient.UploadData(url, "POST", System.Text.Encoding.UTF8.GetBytes(postData));
				return System.Text.Encoding.UTF8.GetString(buffer);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Unexpected error: " + ex.Message);
			}
			return "";
		}

		/// <summary>
		/// data must be a JObject: the as cast gives null for any other type, and the instance call
		/// on null then throws.
		/// </summary>
		private static T Unwrap<T>(object data)
		{
			return (data as JObject).ToObject<T>();
		}

		/// <summary>
		/// Asks events/get-file-transfer for the transfer, then downloads each listed package from
		/// events/file/{key}/{package} and queues the saved path; the first exception stops the
		/// remaining packages and is only logged.
		/// </summary>
		private void AcquireTransferItems(PrinterConfig printer, string transferToken)
		{
			try
			{
				JToken transferReply = JToken.Parse(ExecuteRequest("events/get-file-transfer", new
				{
					TransferToken = transferToken,
					ActiveSessionKey = AuthenticationData.Instance.ActiveSessionKey,
					ClientToken = ApplicationSettings.Instance.GetClientToken(),
					device_token = printer.Settings.GetValue("device_token")
				}));
				string transferKey = transferReply["TransferEvent"]["TransferKey"].Value<string>();
				if (transferKey != null)
				{
					foreach (string remotePackage in transferReply["TransferEvent"]["RemotePackages"].Values<string>())
					{
						// GetTempFileName creates an empty temp file as a side effect; only its
						// directory is kept.
						string downloadFolder = Path.GetDirectoryName(Path.GetTempFileName());
						Directory.CreateDirectory(downloadFolder);
						using WebResponse response = WebRequest.Create(apiBaseUrl + $"events/file/{transferKey}/{remotePackage}").GetResponse();
						ContentDisposition contentDisposition = new ContentDisposition(response.Headers["Content-Disposition"]);
						// Quotes are stripped and only the last path segment is kept, so a header
						// name like "../x.gcode" becomes x.gcode.
						string fileName = Path.GetFileName(contentDisposition.FileName.Replace("\"", ""));
						string filePath = Path.Combine(downloadFolder, fileName);
						// The root ends in exactly one separator, so the prefix check cannot match
						// a sibling folder such as "Temp2" when the root is "Temp".
						string folderRoot = Path.GetFullPath(downloadFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
						// An empty name or a path that resolves outside the download folder skips
						// only this package; the loop goes on with the next one.
						if (string.IsNullOrEmpty(fileName) || !Path.GetFullPath(filePath).StartsWith(folderRoot, StringComparison.OrdinalIgnoreCase))
						{
							continue;
						}
						using (Stream stream = response.GetResponseStream())
						{
							// File.Create truncates, so a later package with the same file name
							// overwrites the earlier download.
							using (Stream destination = File.Create(filePath))
							{
								stream.CopyTo(destination);
							}
						}
						QueueData.Instance.AddItem(filePath);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Unexpected error: " + ex.Message);
			}
		}

		/// <summary>
		/// LastReceived is the current UTC time in round-trip "o" format; Emit errors are
		/// swallowed, and the answer comes back as DeviceChannelConnectConfirm.
		/// </summary>
		public void ConnectToDeviceChannel()
		{
			if (activeSocket != null && !string.IsNullOrEmpty(SessionInfo.DeviceToken))
			{
				try
				{
					activeSocket.Emit("DeviceChannelConnectRequest", new JObject
					{
						["Token"] = SessionInfo.DeviceToken,
						["SessionToken"] = SessionInfo.SessionToken,
						["LastReceived"] = DateTime.UtcNow.ToString("o"),
						["ClientToken"] = SessionInfo.ClientToken
					});
				}
				catch
				{
				}
			}
		}

		public void ConnectToUserChannel()
		{
			// Only a null session token blocks this request, whereas the device request also
			// refuses an empty token.
			if (activeSocket != null && SessionInfo.SessionToken != null)
			{
				try
				{
					activeSocket.Emit("UserChannelConnectRequest", new JObject
					{
						["SessionToken"] = SessionInfo.SessionToken,
						["ClientToken"] = SessionInfo.ClientToken
					});
				}
				catch
				{
				}
			}
		}

		private void StartServer()
		{
			try
			{
				SocketIOClientOption option = new SocketIOClientOption(EngineIOSharp.Common.Enum.EngineIOScheme.http, SessionInfo.SocketUrl, 3000, 843);
				activeSocket = new SocketIOClient(option);
				// Handlers are bound before Connect, so the CONNECTION event that triggers the
				// channel requests is caught.
				BindSocketEventHandlers();
				activeSocket.Connect();
			}
			catch
			{
			}
		}

		private void StopServer()
		{
			try
			{
				if (runningInterval != null)
				{
					UiThread.ClearInterval(runningInterval);
					runningInterval = null;
				}
				// The local copy lets the background Close keep the old socket after the field is
				// cleared; Task.Run means StopServer does not wait for the close to finish.
				SocketIOClient current = activeSocket;
				if (current != null)
				{
					try
					{
						Task.Run(() => current.Close());
					}
					catch
					{
					}
					activeSocket = null;
				}
			}
			catch
			{
			}
		}

		private void BindSocketEventHandlers()
		{
			try
			{
				activeSocket.On("time", () =>
				{
					// Each "time" event resets the window that IsConnected measures.
					timeSinceLastTimePing.Restart();
				});
				activeSocket.On("DeviceEvent", LibraryNoticeEvent);
				activeSocket.On("DeviceChannelConnectConfirm", delegate(JToken[] Data)
				{
					// A binary payload is decoded as UTF-8 JSON before unwrapping; otherwise the
					// first element is used as is. Status must equal "success" exactly, case
					// included.
					ChannelConnectConfirm channelConnectConfirm = Unwrap<ChannelConnectConfirm>(Data[0].Type == JTokenType.Bytes ? JToken.Parse(System.Text.Encoding.UTF8.GetString(Data[0].ToObject<byte[]>())) : Data[0]);
					if (channelConnectConfirm.Status == "success")
					{
						Console.WriteLine("Connected to device channel: {0}", channelConnectConfirm.Token ?? "");
					}
					else
					{
						Console.WriteLine("Unable to connect to device channel: {0}\r\n", channelConnectConfirm.ErrorMessage);
					}
				});
				activeSocket.On("UserChannelConnectConfirm", delegate(JToken[] Data)
				{
					ChannelConnectConfirm channelConnectConfirm = Unwrap<ChannelConnectConfirm>((Data[0].Type == JTokenType.Bytes) ? JToken.Parse(System.Text.Encoding.UTF8.GetString(Data[0].ToObject<byte[]>())) : Data[0]);
					if (channelConnectConfirm.Status == "success")
					{
						Console.WriteLine("Connected to user channel: {0}", channelConnectConfirm.Token ?? "");
					}
					else
					{
						Console.WriteLine("Unable to connect to user channel: {0}\r\n", channelConnectConfirm.ErrorMessage);
					}
				});
				activeSocket.On(SocketIOEvent.CONNECTION, () =>
				{
					// This check repeats the one inside ConnectToDeviceChannel; the user channel
					// request is sent on every connection.
					if (!string.IsNullOrEmpty(SessionInfo.DeviceToken))
					{
						ConnectToDeviceChannel();
					}
					ConnectToUserChannel();
				});
			}
			catch
			{
			}
		}

		/// <summary>
		/// state must be the DeviceEvent the timer was created with; its entry is removed and the
		/// notice raised with a null sender while the table is locked.
		/// </summary>
		private static void NotificationTimerElapsed(object state)
		{
			lock (notificationTimers)
			{
				DeviceEvent deviceEvent = state as DeviceEvent;
				notificationTimers.Remove(deviceEvent.EventDescription);
				LibraryCollectionNotice.CallEvents(null, new LibraryNoticeEventArgs
				{
					DeviceEvent = deviceEvent
				});
			}
		}
	}
}
