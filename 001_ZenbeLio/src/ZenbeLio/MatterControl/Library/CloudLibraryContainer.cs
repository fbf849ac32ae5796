/*
 * Builds a library folder from one cloud collection. Load sends a CloudStorageCollectionRequest
 * and, on success, replaces the child folder links and items on the UI thread. The constructor
 * subscribes Load to library collection notices, so every notice reloads the folder. Dispose calls
 * the unregister handler that RegisterEvent filled in, which ends that reloading.
 */
using System;
using System.Linq;
using CloudServices.Socketeer;
using CloudServices2;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using static CloudServices2.CloudDatatypes.ChildPermissionsData;

namespace ZenbeLio.MatterControl.Library
{
	/// <summary>
	/// A cloud collection's sub-collections and items, loaded from the service and loaded again on
	/// each library notice.
	/// </summary>
	public class CloudLibraryContainer : LibraryContainer
	{
		private readonly CloudLibaryContainerLink containerLink;

		private EventHandler unregisterEvents;

		public CloudLibraryContainer(CloudLibaryContainerLink containerLink, bool isProtected, string nameOverride = null)
		{
			this.containerLink = containerLink;
			this.ID = containerLink.ID;
			this.Name = nameOverride ?? containerLink.Name;
			this.IsProtected = isProtected;

			SocketeerClient.LibraryCollectionNotice.RegisterEvent((s, e) => this.Load(), ref unregisterEvents);
		}

		public static string DfsApiBaseUrl => ServiceUrls.DfsRootUrl + "api/1/";

		public override void Load()
		{
			var request = new CloudStorageCollectionRequest();
			// An ID takes precedence over the key name. With neither set, the request carries no
			// key at all.
			if (!string.IsNullOrEmpty(containerLink.ID))
			{
				request.CollectionKey = containerLink.ID;
			}
			else if (containerLink.CollectionKeyName != null)
			{
				request.CollectionKeyName = containerLink.CollectionKeyName;
			}

			request.RequestSucceeded += (s, response) =>
			{
				var collection = response?.Collection;
				// A failed or empty reply leaves the current children and items as they are.
				if (collection == null)
				{
					return;
				}

				UiThread.RunOnIdle(() =>
				{
					// ID takes the key the service returns, so a folder opened by key name holds
					// the real key after its first load.
					this.ID = collection.Key;
					this.ChildContainers = collection.ChildCollections
						.Select(c => (ILibraryContainerLink)new CloudLibaryContainerLink(c.Key, c.Name, this.IsProtected))
						.ToList();
					// An item is protected when this folder is protected, the collection is
					// locked, or the user has only read permission on that item.
					this.Items = collection.ChildPermissions
						.Select(p => (ILibraryItem)new CloudLibraryItem(
							p.DigitalItem,
							this.IsProtected || collection.IsLocked || p.PermissionType == PermissionTypesEnum.read))
						.ToList();
					this.IsDirty = false;
					this.OnContentChanged();
				});
			};

			request.Request();
		}

		public override void Dispose()
		{
			unregisterEvents?.Invoke(this, null);
		}
	}
}
