namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	/// <summary>
	/// The socket client's state as the status widget reads it; Disconnected while no client runs.
	/// </summary>
	public enum SocketeerStatus
	{
		Disconnected,
		Connected
	}
}
