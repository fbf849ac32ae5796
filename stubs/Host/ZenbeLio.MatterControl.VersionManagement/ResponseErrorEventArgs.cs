// Plain stand-in for the host application's ResponseErrorEventArgs (the answer of a failed web request).
using System;

namespace ZenbeLio.MatterControl.VersionManagement
{
	public class ResponseErrorEventArgs : EventArgs
	{
		public ResponseErrorEventArgs(JsonResponseDictionary responseValues)
		{
			ResponseValues = responseValues;
		}

		public JsonResponseDictionary ResponseValues { get; }
	}
}
