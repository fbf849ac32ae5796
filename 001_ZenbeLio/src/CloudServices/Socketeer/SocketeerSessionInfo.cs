/*
 * Holds the socket URL and tokens that SocketeerClient uses to connect and join its channels.
 */
namespace CloudServices.Socketeer
{
	public class SocketeerSessionInfo
	{
		public string SocketUrl { get; set; }

		public string SessionToken { get; set; }

		public string ClientToken { get; set; }

		public string DeviceToken { get; set; }

		public int SessionKey { get; set; }
	}
}
