// Stand-in for the product's web services (a server that can't be had): a small in-memory
// service on 127.0.0.1 that answers the calls the plug-ins make, in the shapes their code reads.
//
// Usage from a test:
//   using var server = WebServicesStandIn.Start(0);          // 0 = any free port; server.BaseUrl tells it
//   Environment.SetEnvironmentVariable("MCWS_BASE_URL", server.BaseUrl);   // "http://127.0.0.1:PORT/"
//   server.Data.AddFirmware("Acme", "Mk1", "1.2.0", hexText);  // firmware the version check names
//   server.AddUser("alice", "alice@example.org", "secret");    // a registered user with a root collection
//   lock (server.Data) { server.Data.Permissions["alice"] = new() { "permission-key" }; }
//   ... run the code; read server.Data under lock (Sessions, LastResetCode, Devices,
//   DeviceStatusUpdates, PrintHistory, Items, SharedWith ...); removing a token from
//   Data.Sessions expires that session (error 32); Data.FailingRoutes[path] = 500 fails a route ...
//   server.StartSocket(3000); server.PushDeviceEvent("alice", null, type, key, text);  // socket push
//   server.Dispose() stops it (and the socket server).
// As a program: dotnet run --project stubs/WebServices -- --port 5100 [--socket-port 3000]
//
// Routes: /api/1/... (app, the monitor under /api/1/device/ and, under /api/1/client/, the
// library), /api/v1/client/... (accounts), and the URLs the answers hand out (/firmware, /upload,
// /download).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WebServices
{
	public partial class WebServicesStandIn : IDisposable
	{
		private WebApplication app;

		private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions();

		public StandInData Data { get; } = new StandInData();

		/// <summary>Like "http://127.0.0.1:5100/": what MCWS_BASE_URL is set to.</summary>
		public string BaseUrl { get; private set; }

		public static WebServicesStandIn Start(int port)
		{
			var server = new WebServicesStandIn();
			var builder = WebApplication.CreateSlimBuilder();
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
			builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
			server.app = builder.Build();
			server.app.UseRouting();
			server.MapRoutes();
			server.app.StartAsync().GetAwaiter().GetResult();
			string address = server.app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
				.Features.Get<IServerAddressesFeature>().Addresses.First();
			server.BaseUrl = $"http://127.0.0.1:{new Uri(address).Port}/";
			return server;
		}

		public void WaitForShutdown() => app.WaitForShutdown();

		public void Dispose()
		{
			StopSocket();
			app?.StopAsync().GetAwaiter().GetResult();
			app = null;
		}

		public static void Log(string message) => Console.WriteLine("[web-services] " + message);

		private static Dictionary<string, string> Ok(params string[] pairs) => Reply("success", pairs);

		private static Dictionary<string, string> Error(string code, string message) => Reply("error", "ErrorCode", code, "ErrorMessage", message);

		private static Dictionary<string, string> Reply(string status, params string[] pairs)
		{
			var reply = new Dictionary<string, string> { ["Status"] = status };
			for (int i = 0; i < pairs.Length; i += 2)
			{
				reply[pairs[i]] = pairs[i + 1];
			}

			return reply;
		}

		/// <summary>The posted values: a JSON object's members as strings, or the fields of a form.</summary>
		private static async Task<(Dictionary<string, string> values, IFormFile file)> ReadValues(HttpRequest request)
		{
			var values = new Dictionary<string, string>();
			if (request.ContentType?.StartsWith("multipart/") == true)
			{
				var form = await request.ReadFormAsync();
				foreach (var field in form)
				{
					values[field.Key.Trim('"')] = field.Value.ToString();
				}

				return (values, form.Files.FirstOrDefault());
			}

			request.EnableBuffering();
			string body = await new StreamReader(request.Body, Encoding.UTF8, false, 1024, true).ReadToEndAsync();
			request.Body.Position = 0;
			if (body.TrimStart().StartsWith("{"))
			{
				foreach (var property in JsonDocument.Parse(body).RootElement.EnumerateObject())
				{
					values[property.Name] = property.Value.ValueKind switch
					{
						JsonValueKind.String => property.Value.GetString(),
						JsonValueKind.Null => null,
						_ => property.Value.GetRawText()
					};
				}
			}
			else
			{
				foreach (var field in Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(body))
				{
					values[field.Key] = field.Value.ToString();
				}
			}

			return (values, null);
		}

		/// <summary>
		/// Maps a POST (or GET) route whose handler runs under the store's lock. A handler returns a
		/// reply object (sent as JSON), a string (sent as it is), a byte[] or an IResult.
		/// </summary>
		private void Map(string method, string path, Func<Dictionary<string, string>, IFormFile, HttpContext, object> handler)
		{
			app.MapMethods(path, new[] { method }, async (HttpContext context) =>
			{
				var (values, file) = await ReadValues(context.Request);
				object result;
				lock (Data)
				{
					result = Data.FailingRoutes.TryGetValue(path, out int status) ? Results.StatusCode(status) : handler(values, file, context);
				}

				switch (result)
				{
					case IResult r:
						await r.ExecuteAsync(context);
						break;
					case string text:
						context.Response.ContentType = "application/json";
						await context.Response.WriteAsync(text);
						break;
					case byte[] bytes:
						context.Response.ContentType = "application/octet-stream";
						context.Response.ContentLength = bytes.Length;
						await context.Response.Body.WriteAsync(bytes);
						break;
					default:
						context.Response.ContentType = "application/json";
						await context.Response.WriteAsync(JsonSerializer.Serialize(result, result.GetType(), jsonOptions));
						break;
				}
			});
		}

		private void Post(string path, Func<Dictionary<string, string>, object> handler) => Map("POST", path, (v, f, c) => handler(v));

		private static string Get(Dictionary<string, string> values, string key) => values.TryGetValue(key, out string value) ? value : null;

		private void MapRoutes()
		{
			MapAccountRoutes();
			MapLibraryRoutes();
			MapStatusRoutes();
			Post("/api/1/get-client-consumer-token", v =>
			{
				return Ok("ClientToken", Data.NewKey("ct"));
			});

			// Firmware: the current version for the printer's make and model, and its .hex file.
			Post("/api/1/get-current-firmware-version", v =>
			{
				var firmware = Data.CurrentFirmware(Get(v, "DeviceMake"), Get(v, "DeviceModel"));
				if (firmware == null)
				{
					return Error("", "No firmware is known for this printer");
				}

				return Ok(
					"CurrentFirmwareKey", firmware.Key,
					"CurrentFirmwareUrl", BaseUrl + "firmware/" + firmware.Key + ".hex",
					"CurrentFirmwareReference", firmware.Version,
					"CurrentFirmwareReleaseDate", firmware.ReleaseDate);
			});
			Map("GET", "/firmware/{key}.hex", (v, f, c) =>
			{
				var firmware = Data.Firmware.LastOrDefault(x => x.Key == (string)c.Request.RouteValues["key"]);
				return firmware == null ? Results.NotFound() : Results.Text(firmware.HexText, "text/plain");
			});
		}
	}
}
