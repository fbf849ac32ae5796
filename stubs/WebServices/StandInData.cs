// Stand-in for the product's web services (a server that can't be had): the in-memory store
// that the handlers in WebServicesStandIn read and write. Tests seed it through server.Data
// (firmware files, users, permissions, public profiles) and read what the code sent (status
// updates, print history, reset codes). Lock on the store object while changing it from a test.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebServices
{
	public class StandInData
	{
		public class FirmwareFile
		{
			public string Make, Model, Version, Key, HexText, ReleaseDate;
		}

		public class User
		{
			public string Name, Email, Password, RootCollectionKey;
		}

		public class Device
		{
			public string Token, ShortID, Owner, Name, Make, Model, ActiveProfileSha1, Status, Description;
			public bool IsDeleted;
			public List<ProfileVersion> Versions = new List<ProfileVersion>();
		}

		public class ProfileVersion
		{
			public string Token, DeviceToken, Sha1, Content, Date;
		}

		public class Collection
		{
			public string Key, Name, Owner, ParentKey;
			public List<string> ItemKeys = new List<string>();
		}

		public class Item
		{
			public string Key, Name, Owner, FileKey, FileName;
		}

		public class Transfer
		{
			public string Key, DeviceToken;
			public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		}

		public class ShareCode
		{
			public string Code, ItemKey, Email;
		}

		// Firmware: printer make/model -> versions; the last one added is the current one.
		public List<FirmwareFile> Firmware = new List<FirmwareFile>();

		// Accounts: users by name, session token -> user name, reset code -> user name.
		public Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, string> Sessions = new Dictionary<string, string>();
		public Dictionary<string, string> ResetCodes = new Dictionary<string, string>();
		public Dictionary<string, DateTime> ResetCodeExpiry = new Dictionary<string, DateTime>();
		public string LastResetCode;

		// Printer profiles: devices by token, profile versions by token.
		public Dictionary<string, Device> Devices = new Dictionary<string, Device>();
		public Dictionary<string, ProfileVersion> ProfileVersions = new Dictionary<string, ProfileVersion>();

		// Printer status: every update-device-status and update-device-history post, print images by token.
		public List<Dictionary<string, string>> DeviceStatusUpdates = new List<Dictionary<string, string>>();
		public List<Dictionary<string, string>> PrintHistory = new List<Dictionary<string, string>>();
		public Dictionary<string, byte[]> PrintImages = new Dictionary<string, byte[]>();

		// File transfers to a device (events/get-file-transfer) by transfer token; a test adds one
		// and pushes a DeviceEvent naming its token.
		public Dictionary<string, Transfer> Transfers = new Dictionary<string, Transfer>();

		// Library: collections, items and stored files by key; assets per user by lower-case sha1.
		public Dictionary<string, Collection> Collections = new Dictionary<string, Collection>();
		public Dictionary<string, Item> Items = new Dictionary<string, Item>();
		public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public Dictionary<string, Dictionary<string, byte[]>> Assets = new Dictionary<string, Dictionary<string, byte[]>>();
		public Dictionary<string, Dictionary<string, string>> PendingUploads = new Dictionary<string, Dictionary<string, string>>();

		// Sharing: codes (and invites, which are codes sent to an address) and the items shared with each user.
		public Dictionary<string, ShareCode> ShareCodes = new Dictionary<string, ShareCode>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, HashSet<string>> SharedWith = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

		// Permissions: user name -> permission keys granted. Empty unless a test adds one.
		public Dictionary<string, HashSet<string>> Permissions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

		// Public OEM profiles: the list (make -> model -> entry, sent as given) and profile JSON by token.
		public Dictionary<string, object> PublicProfiles = new Dictionary<string, object>();
		public Dictionary<string, string> PublicProfileContents = new Dictionary<string, string>();

		// Routes as mapped (like "/api/1/client/share/create-code") that answer this HTTP status with no body.
		public Dictionary<string, int> FailingRoutes = new Dictionary<string, int>();

		private int nextId = 1000;

		public string NewKey(string prefix) => prefix + (nextId++) + Guid.NewGuid().ToString("N").Substring(0, 8);

		public static string Now() => DateTime.UtcNow.ToString("o");

		/// <summary>Adds a firmware file; it becomes the current version for its make and model.</summary>
		public FirmwareFile AddFirmware(string make, string model, string version, string hexText)
		{
			lock (this)
			{
				string key = new string($"{make}_{model}_{version}".Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray());
				var file = new FirmwareFile { Make = make, Model = model, Version = version, Key = key, HexText = hexText, ReleaseDate = DateTime.UtcNow.ToString("yyyy-MM-dd") };
				Firmware.Add(file);
				return file;
			}
		}

		public FirmwareFile CurrentFirmware(string make, string model)
		{
			return Firmware.LastOrDefault(f => string.Equals(f.Make, make, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(f.Model, model, StringComparison.OrdinalIgnoreCase));
		}
	}
}
