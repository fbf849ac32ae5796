// Plain stand-in for the host application's JsonResponseDictionary (a web service's JSON answer as strings).
using System.Collections.Generic;

namespace ZenbeLio.MatterControl
{
	public class JsonResponseDictionary : Dictionary<string, string>
	{
		public string get(string key)
		{
			return TryGetValue(key, out string value) ? value : null;
		}
	}
}
