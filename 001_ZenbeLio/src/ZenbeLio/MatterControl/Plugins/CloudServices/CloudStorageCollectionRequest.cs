/*
 * Requests one collection from the collection retrieve endpoint, with the reply parsed into
 * CollectionRetrieveResponse. Both tokens are read once at construction. Setting CollectionKey or
 * CollectionKeyName also writes it into requestValues, so they must be set before the request is
 * sent.
 */
using ZenbeLio.MatterControl.CloudServices;
using ZenbeLio.MatterControl.Plugins.CloudServices.CloudLibrary;
using ZenbeLio.MatterControl.VersionManagement;
using CloudServices2;
using ZenbeLio.Agg;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CloudStorageCollectionRequest : WebRequestBase<CollectionRetrieveResponse>
	{
		private string collectionKey;
		private string collectionKeyName;

		public CloudStorageCollectionRequest()
		{
			requestValues["ClientToken"] = ApplicationSettings.Instance.GetClientToken();
			requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;
			this.uri = ServiceUrls.DfsRootUrl + "api/1/client/collection/retrieve";
		}

		/// <summary>
		/// Prefers the key, then the name, and returns 0 when both are null or empty. Two requests
		/// with the same key therefore hash alike whatever their names are.
		/// </summary>
		public ulong GetLongHashCode()
		{
			if (!string.IsNullOrEmpty(this.CollectionKey))
			{
				return this.CollectionKey.GetLongHashCode();
			}
			else if (!string.IsNullOrEmpty(this.CollectionKeyName))
			{
				return this.CollectionKeyName.GetLongHashCode();
			}

			return 0;
		}

		public string CollectionKey
		{
			get
			{
				return collectionKey;
			}

			set
			{
				collectionKey = value;
				this.requestValues["CollectionKey"] = collectionKey;
			}
		}

		public string CollectionKeyName
		{
			get
			{
				return collectionKeyName;
			}

			set
			{
				collectionKeyName = value;
				this.requestValues["CollectionKeyName"] = collectionKeyName;
			}
		}
	}
}
