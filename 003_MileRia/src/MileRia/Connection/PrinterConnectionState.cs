namespace MileRia.Connection
{
    /// <summary>
    /// State carried by PrinterConnectionEventArgs.
    /// </summary>
    public enum PrinterConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Error
    }

    /// <summary>
    /// State carried by OctoConnectionEventArgs.
    /// </summary>
    public enum OctoConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Error
    }
}
