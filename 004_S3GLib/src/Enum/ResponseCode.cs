namespace S3GLib.Enum
{
	/// <summary>
	/// The response code byte that starts every reply payload. TIMEOUT and UNKNOWN are host-side only.
	/// </summary>
	public enum ResponseCode
	{
		GENERIC_ERROR = 0x80,
		SUCCESS = 0x81,
		BUFFER_OVERFLOW = 0x82,
		CRC_MISMATCH = 0x83,
		QUERY_OVERFLOW = 0x84,
		UNSUPPORTED = 0x85,
		DOWNSTREAM_TIMEOUT = 0x87,
		TOOL_LOCK_TIMEOUT = 0x88,
		CANCEL = 0x89,
		BOT_BUILDING = 0x8A,
		BOT_OVERHEAT = 0x8B,
		BOT_RX_TIMEDOUT = 0x8C,
		TIMEOUT = -1,
		UNKNOWN = -2
	}
}
