// Plain stand-in for the host application's ResponseErrorEventArgs (the event of a failed web request).
using System;

namespace ZenbeLio.MatterControl.VersionManagement
{
	public class ResponseErrorEventArgs : EventArgs
	{
	}
}
