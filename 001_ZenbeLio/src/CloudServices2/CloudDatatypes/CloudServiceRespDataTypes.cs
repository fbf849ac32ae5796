/*
 * Plain data classes that JSON replies from the cloud service are deserialized into, as the
 * generic PostJsonAsync in MHWebServices does with JsonConvert.DeserializeObject<T>. Reply types
 * derive from ServiceResponse and add their payload, while the classes for devices, collections,
 * permissions and digital items are nested inside those replies. Many ports, flags and prices are
 * kept as strings, so callers must parse them themselves.
 */
using System.Collections.Generic;
using ZenbeLio.MatterControl;

namespace CloudServices2.CloudDatatypes
{
	public class CollectionRetrieveResponse : ServiceResponse
	{
		public CollectionData Collection { get; set; }
	}

	public class PackageTokenResponse : ServiceResponse
	{
		/// <summary>
		/// The endpoint data comes as address and port string pairs for local, public and relay
		/// routes, alongside the package token and a public key.
		/// </summary>
		public string PackageToken { get; set; }
		public string LocalAddress { get; set; }
		public string LocalPort { get; set; }
		public string PublicAddress { get; set; }
		public string PublicPort { get; set; }
		public string RelayAddress { get; set; }
		public string RelayPort { get; set; }
		public string PublicKey { get; set; }
		public string SharedNetwork { get; set; }
	}
	
	public class GetImageTokenResponse : ServiceResponse
	{
		public string ImageToken { get; set; }
		public string UploadUrl { get; set; }
	}
	
	public class ProductData
	{
		public string ProductName { get; set; }
		public string ProductType { get; set; }
		public string ProductWeight { get; set; }
		public string ProductBasePrice { get; set; }
	}

	public class DeviceData
	{
		public string DeviceName { get; set; }
		public string DeviceToken { get; set; }
		public string DeviceMake { get; set; }
		public string DeviceModel { get; set; }
		public string DeviceStatus { get; set; }
		public string DeviceDisplayStatus { get; set; }
		public string DeviceIsOnline { get; set; }
		/// <summary>
		/// IsDeleted and IsInvalid start as true, and Json.NET leaves an initialized property alone
		/// when the JSON omits it. A device entry without these keys therefore reads as deleted and
		/// invalid.
		/// </summary>
		public bool IsDeleted { get; set; } = true;
		public bool IsInvalid { get; set; } = true;
		public string ClientIsAvailable { get; set; }
		public string ActivePrinterProfileSHA1 { get; set; }
		public string ShortID { get; set; }
	}

	public class DeviceListResponse : ServiceResponse
	{
		/// <summary>
		/// Devices is a public field, not a property, and Json.NET fills public fields as well. It
		/// stays null when the reply has no Devices key.
		/// </summary>
		public List<DeviceData> Devices;
	}
	
	public class ChildPermissionsData
	{	
		public string DateTimeCreated { get; set; }
		public DigitalItemData DigitalItem { get; set; }
		public PermissionTypesEnum PermissionType { get; set; }
		int PermissionCount { get; set; }

		/// <summary>
		/// Numeric values 0, 1 and 2 map to read, write and owner in declaration order, so
		/// reordering these names changes how stored or received numbers are read.
		/// </summary>
		public enum PermissionTypesEnum
		{
			read, write, owner
		}
	}
	
	public class CloudUserData
	{
		/// <summary>
		/// Byte totals use long, so quotas above the int range still deserialize.
		/// </summary>
		public long BytesAvailable { get; set; }
		public long BytesUsed { get; set; }
		public long BytesAllowed { get; set; }
		public int FileCount { get; set; }
	}

	public class CollectionData
	{
		/// <summary>
		/// Both lists are created up front so that code building a CollectionData, or JSON that
		/// omits these keys, still gets empty lists instead of null.
		/// </summary>
		public CollectionData()
		{
			ChildCollections = new List<CollectionReferenceData>();
			ChildPermissions = new List<ChildPermissionsData>();
		}

		public List<CollectionReferenceData> ChildCollections { get; set; }
		public List<ChildPermissionsData> ChildPermissions { get; set; }
		public string DateTimeCreated { get; set; }
		public string DateTimeModified { get; set; }
		public bool IsLocked { get; set; }
		public int ItemCount { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// The parent is the lighter reference type, which has counts, key and name but no child
		/// lists, so one reply never nests collections recursively.
		/// </summary>
		public CollectionReferenceData ParentCollection { get; set; }
	}

	public class CollectionReferenceData
	{
		public int ChildCollectionCount { get; set; }
		public string DateTimeCreated { get; set; }
		public string DateTimeModified { get; set; }
		public int ItemCount { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
	}

	public class DigitalItemData
	{
		public string DateTimeCreated { get; set; }
		public string Description { get; set; }
		public string DownloadLink { get; set; }
		public string FileExtension { get; set; }
		public string FileKey { get; set; }
		public int FileSizeBytes { get; set; }
		public string ItemType { get; set; }
		public string Key { get; set; }
		public string LicenseCode { get; set; }
		public string LicenseType { get; set; }
		public string Name { get; set; }
		public string ThumbnailUrl { get; set; }
	}
	
	public class SearchQueryData : ServiceResponse
	{
		/// <summary>
		/// The initializer makes a reply with no SearchResults key produce an empty list instead of
		/// null.
		/// </summary>
		public List<ChildPermissionsData> SearchResults { get; set; } = new List<ChildPermissionsData>();
	}

	public class PrinterProfileHistoryResponse : ServiceResponse
	{
		/// <summary>
		/// GetPrinterProfileHistory returns this dictionary as it is, or null when the request
		/// failed or the reply had no History.
		/// </summary>
		public Dictionary<string, string> History { get; set;}
	}

	public class PrinterProfileUploadResponse : ServiceResponse
	{
		public string UploadUrl { get; set; }
		public string PrinterToken { get; set; }
		public string PrinterProfileToken { get; set; }
	}

	public class PublicProfilesResponse : ServiceResponse
	{
		/// <summary>
		/// GetPublicProfileList stores this hash in user settings and sends it back on the next
		/// request. It returns the profiles only when both this hash and PublicProfiles are
		/// present.
		/// </summary>
		public string PublicProfilesSha { get; set; }
		public OemProfileDictionary PublicProfiles { get; set; }
	}

	public class DigitalItemResponse : ServiceResponse
	{
		public string DigitalItemKey { get; set; }
		public DigitalItemData DigitalItem { get; set; }
	}

	public class CollectionAddResponse : ServiceResponse
	{
		public string CollectionKey { get; set; }
	}

	public class CreatePrinterResponse : ServiceResponse
	{
		/// <summary>
		/// CreatePrinterAsync also builds this reply locally when the printer already has a token,
		/// putting the local printer ID into ShortID.
		/// </summary>
		public string DeviceToken { get; set; }
		
		public string ShortID { get; set; }
	}
	
	public class PermissionCheckResponse : ServiceResponse
	{
		/// <summary>
		/// Exists is a string rather than a bool, so callers compare text.
		/// </summary>
		public string Exists { get; set; }
	}
	
	public class ClientTokenResponse : ServiceResponse
	{
		public string ProjectToken { get; set; }
		public string ClientToken { get; set; }
	}

	public class RequestSessionResponse : ServiceResponse
	{
		public string SessionEmail { get; set; }
		public string SessionUsername { get; set; }
		public string SessionToken { get; set; }
	}

	public class OrderProcessResponse : ServiceResponse
	{
		public string PurchaseOrderNumber { get; set; }
		public string PurchaseOrderKey { get; set; }
		public string PurchaseOrderAmount { get; set; }
	}
}
