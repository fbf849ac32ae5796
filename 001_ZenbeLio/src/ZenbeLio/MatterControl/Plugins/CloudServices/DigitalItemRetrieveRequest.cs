/*
 * Builds a request that fetches one digital item from the cloud library. The item key, client
 * token and session token are read when the request is constructed, and the reply is typed as
 * DigitalItemRetrieveResponse.
 */
using ZenbeLio.MatterControl.Plugins.CloudServices.CloudLibrary;
using ZenbeLio.MatterControl.VersionManagement;
using CloudServices2;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class DigitalItemRetrieveRequest : WebRequestBase<DigitalItemRetrieveResponse>
	{
		public DigitalItemRetrieveRequest(string digitalItemKey)
			: base()
		{
			this.requestValues["DigitalItemKey"] = digitalItemKey;
			// Unlike the share requests, this one does not fetch a client token first, so whatever
			// value is stored at construction is used.
			this.requestValues["ClientToken"] = ApplicationSettings.Instance.GetClientToken();
			this.requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;

			uri = ServiceUrls.DfsRootUrl + "api/1/client/item/retrieve";
		}
	}
}
