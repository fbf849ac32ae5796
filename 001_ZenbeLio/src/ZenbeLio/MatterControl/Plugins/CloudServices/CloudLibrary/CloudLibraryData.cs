using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.Plugins.CloudServices.CloudLibrary
{
	/// <summary>
	/// A collection as the library reads it: the service's collection with value equality, so an
	/// unchanged reply compares equal to the last one.
	/// </summary>
	public class CollectionData : CloudServices2.CloudDatatypes.CollectionData
	{
		public override bool Equals(object obj)
		{
			return obj is CollectionData other
				&& JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(other);
		}

		public override int GetHashCode()
		{
			return JsonConvert.SerializeObject(this).GetHashCode();
		}
	}

	public class CloudUserData : CloudServices2.CloudDatatypes.CloudUserData
	{
	}

	public class DigitalItemRetrieveResponse : CloudServices2.CloudDatatypes.DigitalItemResponse
	{
	}
}
