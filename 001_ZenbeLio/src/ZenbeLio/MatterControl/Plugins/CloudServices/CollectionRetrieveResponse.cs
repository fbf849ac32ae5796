/*
 * Holds the reply to a collection retrieve request, with equality and hashing based only on
 * Collection.
 */
using System;
using System.Net;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CollectionRetrieveResponse
	{
		public string Status { get; set; }

		public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

		public CloudLibrary.CollectionData Collection { get; set; }

		public CloudLibrary.CloudUserData UserData { get; set; }

		/// <summary>
		/// Returns false for any object that is not a CollectionRetrieveResponse.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is CollectionRetrieveResponse objCast)
			{
				return this.Equals(objCast);
			}

			return false;
		}

		/// <summary>
		/// Hashes the JSON text of Collection; a null Collection serializes to "null", giving one
		/// shared hash.
		/// </summary>
		public override int GetHashCode()
		{
			return JsonConvert.SerializeObject(this.Collection).GetHashCode();
		}

		public bool Equals(CollectionRetrieveResponse other)
		{
			// Returns false whenever either Collection is null, even when comparing an instance
			// with itself.
			if (this.Collection != null
				&& other?.Collection != null)
			{
				return this.Collection.Equals(other.Collection);
			}

			return false;
		}
	}
}
