// Replacement for the SocketIOSharp library (no registry serves it): where the client connects.
using EngineIOSharp.Common.Enum;

namespace SocketIOSharp.Client
{
	public class SocketIOClientOption
	{
		public SocketIOClientOption(EngineIOScheme scheme, string host, int port, int policyPort)
		{
			// policyPort is not kept: the served client needs no policy server.
			Scheme = scheme;
			Host = host;
			Port = port;
		}

		public EngineIOScheme Scheme { get; }

		public string Host { get; }

		public int Port { get; }
	}
}
