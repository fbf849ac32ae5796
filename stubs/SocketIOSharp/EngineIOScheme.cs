// Replacement for the SocketIOSharp library (no registry serves it): the scheme of the server's address.
namespace EngineIOSharp.Common.Enum
{
	public enum EngineIOScheme
	{
		http
	}
}
