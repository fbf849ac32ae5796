// Stand-in for the product's web services (a server that can't be had): printer status (device
// status updates, print history, print images), the public OEM profiles, and the socket push.
//
// The socket push is npm's socket.io in socket/server.js (run `npm ci` in stubs/WebServices/socket
// once): server.StartSocket(3000) starts it on 127.0.0.1, where the socket client connects (it
// takes port 3000 from its own code). It confirms the user and device channels against this
// store and relays what server.PushDeviceEvent(...) and server.PushBinary(...) send.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace WebServices
{
	public partial class WebServicesStandIn
	{
		private Process socketProcess;

		private void MapStatusRoutes()
		{
			// A device's status: MHWebServices posts it under api/1, the cloud monitor's requests under api/v1.
			foreach (string devicePath in new[] { "/api/1/device/", "/api/v1/device/" })
			{
				UserPost(devicePath + "update-device-status", (v, user) =>
				{
					if (!Data.Devices.TryGetValue(Get(v, "DeviceToken") ?? "", out var d) || d.Owner != user)
					{
						return Error("", "Unknown device");
					}

					d.Status = Get(v, "Status");
					d.Description = Get(v, "Description");
					Data.DeviceStatusUpdates.Add(v);
					return Ok();
				});
			}

			UserPost("/api/1/device/update-device-history", (v, user) =>
			{
				Data.PrintHistory.Add(v);
				return Ok();
			});
			UserPost("/api/v1/device/get-image-upload-url", (v, user) =>
			{
				string token = Data.NewKey("image");
				return Ok("ImageToken", token, "UploadUrl", BaseUrl + "upload/image/" + token);
			});

			// A print image: the file of a multipart form, or the raw body.
			Map("POST", "/upload/image/{token}", (v, file, context) =>
			{
				using var content = new MemoryStream();
				(file?.OpenReadStream() ?? context.Request.Body).CopyToAsync(content).Wait();
				Data.PrintImages[(string)context.Request.RouteValues["token"]] = content.ToArray();
				return Ok();
			});

			Post("/api/1/device/get-public-profile-list", v =>
			{
				string json = JsonSerializer.Serialize(Data.PublicProfiles);
				string sha = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(json))).ToLower();
				return Get(v, "PublicProfilesSha") == sha
					? Ok("PublicProfilesSha", sha)
					: new Dictionary<string, object> { ["Status"] = "success", ["PublicProfilesSha"] = sha, ["PublicProfiles"] = Data.PublicProfiles };
			});
			Map("GET", "/api/1/device/get-public-profile/{token}", (v, file, context) =>
			{
				return Data.PublicProfileContents.TryGetValue((string)context.Request.RouteValues["token"], out string profile) ? profile : Results.NotFound();
			});

			// File transfers: the packages of a transfer, then each package's file.
			Post("/api/1/events/get-file-transfer", v =>
			{
				if (!Data.Transfers.TryGetValue(Get(v, "TransferToken") ?? "", out var transfer) || transfer.DeviceToken != Get(v, "device_token"))
				{
					return Error("", "Unknown transfer");
				}

				return new Dictionary<string, object>
				{
					["Status"] = "success",
					["TransferEvent"] = new Dictionary<string, object> { ["TransferKey"] = transfer.Key, ["RemotePackages"] = transfer.Files.Keys.ToList() }
				};
			});
			Map("GET", "/api/1/events/file/{key}/{package}", (v, file, context) =>
			{
				var transfer = Data.Transfers.Values.FirstOrDefault(t => t.Key == (string)context.Request.RouteValues["key"]);
				string package = (string)context.Request.RouteValues["package"];
				return transfer?.Files.GetValueOrDefault(package) is byte[] bytes ? Results.File(bytes, "application/octet-stream", package) : Results.NotFound();
			});

			// The socket server asks here whether a channel may be joined, and under which room.
			UserPost("/socket/channel", (v, user) =>
			{
				string deviceToken = Get(v, "Token");
				if (deviceToken == null)
				{
					return Ok("Token", user, "Room", "user:" + user);
				}

				return Data.Devices.TryGetValue(deviceToken, out var d) && d.Owner == user
					? Ok("Token", deviceToken, "Room", "device:" + deviceToken)
					: Error("", "Unknown device");
			});
		}

		/// <summary>
		/// Sends a DeviceEvent on the device's channel (deviceToken given) or else on the user's
		/// channel: how library notices and device events reach the socket client.
		/// </summary>
		public void PushDeviceEvent(string user, string deviceToken, string eventType, string eventKey, string eventDescription)
		{
			var message = new Dictionary<string, object>
			{
				["room"] = deviceToken != null ? "device:" + deviceToken : "user:" + user,
				["event"] = "DeviceEvent",
				["data"] = new Dictionary<string, string>
				{
					["EventType"] = eventType,
					["EventKey"] = eventKey,
					["DeviceKey"] = deviceToken,
					["EventDescription"] = eventDescription,
					["Timestamp"] = StandInData.Now()
				}
			};
			lock (this)
			{
				socketProcess?.StandardInput.WriteLine(JsonSerializer.Serialize(message));
			}
		}

		/// <summary>Sends an event to a room ("user:" + user or "device:" + token) as the bytes of its data's JSON.</summary>
		public void PushBinary(string room, string eventName, object data)
		{
			lock (this)
			{
				socketProcess?.StandardInput.WriteLine(JsonSerializer.Serialize(new Dictionary<string, object> { ["room"] = room, ["event"] = eventName, ["data"] = data, ["binary"] = true }));
			}
		}

		/// <summary>Starts the socket.io server (node socket/server.js) on 127.0.0.1 at the given port.</summary>
		public void StartSocket(int socketPort = 3000)
		{
			string script = new[] { AppContext.BaseDirectory, Environment.CurrentDirectory }
				.SelectMany(start => Enumerable.Range(0, 8).Select(up => Path.GetFullPath(Path.Combine(new[] { start }.Concat(Enumerable.Repeat("..", up)).Concat(new[] { "stubs", "WebServices", "socket", "server.js" }).ToArray()))))
				.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("stubs/WebServices/socket/server.js not found");
			var start = new ProcessStartInfo("node") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			foreach (string arg in new[] { script, socketPort.ToString(), BaseUrl })
			{
				start.ArgumentList.Add(arg);
			}

			socketProcess = Process.Start(start);
			string line;
			while ((line = socketProcess.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
			{
				Log(line);
			}

			if (line == null)
			{
				throw new InvalidOperationException("The socket server did not start (run npm ci in stubs/WebServices/socket)");
			}

			Log(line);
			var process = socketProcess;
			System.Threading.Tasks.Task.Run(() =>
			{
				while (process.StandardOutput.ReadLine() is string output)
				{
					Log(output);
				}
			});
		}

		private void StopSocket()
		{
			lock (this)
			{
				if (socketProcess != null && !socketProcess.HasExited)
				{
					socketProcess.Kill();
					socketProcess.WaitForExit();
				}

				socketProcess = null;
			}
		}
	}
}
