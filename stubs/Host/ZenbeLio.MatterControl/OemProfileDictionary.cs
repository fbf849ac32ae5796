// Plain stand-in for the host application's OemProfileDictionary: the public printer profiles, by make, then by model.
using System.Collections.Generic;

namespace ZenbeLio.MatterControl
{
	public class OemProfileDictionary : Dictionary<string, Dictionary<string, PublicDevice>>
	{
	}

	public class PublicDevice
	{
		public string DeviceToken { get; set; }

		public string ProfileToken { get; set; }
	}
}
