// Stand-in for the product's web services (a server that can't be had): the program's start.
// dotnet run --project stubs/WebServices -- --port 5100 [--socket-port 3000] [--firmware MAKE MODEL VERSION FILE.hex]...
using System;
using System.IO;

namespace WebServices
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 5100;
			int socketPort = 0;
			var firmware = new System.Collections.Generic.List<string[]>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port")
				{
					port = int.Parse(args[++i]);
				}
				else if (args[i] == "--socket-port")
				{
					socketPort = int.Parse(args[++i]);
				}
				else if (args[i] == "--firmware")
				{
					firmware.Add(new[] { args[i + 1], args[i + 2], args[i + 3], args[i + 4] });
					i += 4;
				}
			}

			using var server = WebServicesStandIn.Start(port);
			foreach (var f in firmware)
			{
				server.Data.AddFirmware(f[0], f[1], f[2], File.ReadAllText(f[3]));
			}

			if (socketPort != 0)
			{
				server.StartSocket(socketPort);
			}

			WebServicesStandIn.Log("listening at " + server.BaseUrl + " (Ctrl+C stops it)");
			server.WaitForShutdown();
		}
	}
}
