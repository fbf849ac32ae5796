// Replacement for the SocketIOSharp library (no registry serves it): the names of the built-in events.
namespace SocketIOSharp.Common
{
	public static class SocketIOEvent
	{
		/// <summary>Raised once the client has connected to the server.</summary>
		public const string CONNECTION = "connection";
	}
}
