// Replacement for the SocketIOSharp library (no registry serves it): a socket.io client with the
// members the socket client calls, handing on to the served SocketIOClient package. Connect and
// Emit return at once; handlers run on the package's threads.
using System;
using System.Linq;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using SocketIOSharp.Common;

namespace SocketIOSharp.Client
{
	public class SocketIOClient
	{
		private readonly global::SocketIOClient.SocketIO socket;

		public SocketIOClient(SocketIOClientOption option)
		{
			socket = new global::SocketIOClient.SocketIO(new Uri($"{option.Scheme}://{option.Host}:{option.Port}/"));
		}

		public void Connect()
		{
			socket.ConnectAsync().ContinueWith(task => Console.WriteLine("Socket connect failed: " + task.Exception?.InnerException?.Message),
				System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
		}

		public void Close()
		{
			socket.DisconnectAsync().Wait(TimeSpan.FromSeconds(5));
			socket.Dispose();
		}

		public void Emit(string eventName, JObject data)
		{
			socket.EmitAsync(eventName, new object[] { JsonDocument.Parse(data.ToString()).RootElement });
		}

		public void On(string eventName, Action handler)
		{
			if (eventName == SocketIOEvent.CONNECTION)
			{
				socket.OnConnected += (s, e) => handler();
			}
			else
			{
				On(eventName, data => handler());
			}
		}

		/// <summary>The handler gets the event's arguments as JSON tokens, a binary one as its bytes.</summary>
		public void On(string eventName, Action<JToken[]> handler)
		{
			socket.On(eventName, context =>
			{
				var message = JArray.Parse(context.RawText);
				handler(message.Skip(1).Select((data, i) => data is JObject placeholder && placeholder["_placeholder"] != null ? new JValue(context.GetValue<byte[]>(i)) : data).ToArray());
				return System.Threading.Tasks.Task.CompletedTask;
			});
		}
	}
}
