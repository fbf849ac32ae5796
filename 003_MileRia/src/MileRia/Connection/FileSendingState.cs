namespace MileRia.Connection
{
    /// <summary>
    /// Stage of a file upload, reported by WTcpClient.FileSendingChanged.
    /// </summary>
    public enum FileSendingState
    {
        Start,
        Process,
        End,
        Error,
        Cancel
    }
}
