namespace MileRia.Setting
{
    /// <summary>
    /// Image format of the thumbnail written into the G-code: a plain JPEG, or the block-wise SJPG.
    /// </summary>
    public enum ThumbnailType
    {
        Jpeg,
        Sjpeg
    }

    /// <summary>
    /// Wireless module a machine carries.
    /// </summary>
    public enum WLanType
    {
        ESP32
    }

    /// <summary>
    /// Serial protocol of a machine's driver board.
    /// </summary>
    public enum SerialDriverType
    {
        StandardRepRap,
        S3G,
        WMarlin6
    }
}
