namespace MileRia.Connection
{
    /// <summary>
    /// State of a LAN printer link (UDP control, TCP upload or broadcast listener).
    /// </summary>
    public enum WNetStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Timeout,
        Error
    }
}
