// Stand-in for the product's web services (a server that can't be had): each user's cloud
// library (collections, items, their files and assets), sharing by code or invite, and the
// permission check.
//
// collection/retrieve takes a CollectionKey, or a CollectionKeyName: "root" (or nothing) is the
// user's own library, "shared" lists the items shared with the user (read-only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace WebServices
{
	public partial class WebServicesStandIn
	{
		public const string SharedCollectionKey = "shared";

		private Dictionary<string, object> ItemData(StandInData.Item item) => new Dictionary<string, object>
		{
			["Key"] = item.Key,
			["Name"] = item.Name,
			["DownloadLink"] = BaseUrl + "download/" + item.FileKey,
			["FileExtension"] = Path.GetExtension(item.FileName).TrimStart('.').ToLower(),
			["FileKey"] = item.FileKey
		};

		private StandInData.Collection OwnCollection(string key, string user)
		{
			return Data.Collections.TryGetValue(key ?? "", out var collection) && collection.Owner == user ? collection : null;
		}

		private StandInData.Item OwnItem(string key, string user)
		{
			return Data.Items.TryGetValue(key ?? "", out var item) && item.Owner == user ? item : null;
		}

		/// <summary>Runs a handler for a signed-in user; an unknown session token gets error 32.</summary>
		private void UserPost(string path, Func<Dictionary<string, string>, string, object> handler)
		{
			Post(path, v => UserOf(v) is string user ? handler(v, user) : SessionExpired());
		}

		private void MapLibraryRoutes()
		{
			const string dfs = "/api/1/client/";
			UserPost(dfs + "collection/retrieve", (v, user) =>
			{
				var items = new List<(StandInData.Item item, string permission)>();
				string keyName = Get(v, "CollectionKeyName");
				var collection = Get(v, "CollectionKey") is string key ? OwnCollection(key, user)
					: keyName == SharedCollectionKey ? null
					: Data.Collections[Data.Users[user].RootCollectionKey];
				if (collection != null)
				{
					items.AddRange(collection.ItemKeys.Select(k => (Data.Items[k], "owner")));
				}
				else if (keyName == SharedCollectionKey || Get(v, "CollectionKey") == SharedCollectionKey)
				{
					items.AddRange(Data.SharedWith.GetValueOrDefault(user, new HashSet<string>()).Where(Data.Items.ContainsKey).Select(k => (Data.Items[k], "read")));
				}
				else
				{
					return Error("", "Unknown collection");
				}

				var children = Data.Collections.Values.Where(c => c.Owner == user && collection != null && c.ParentKey == collection.Key);
				return new Dictionary<string, object>
				{
					["Status"] = "success",
					["Collection"] = new Dictionary<string, object>
					{
						["Key"] = collection?.Key ?? SharedCollectionKey,
						["IsLocked"] = collection == null,
						["ChildCollections"] = children.Select(c => new Dictionary<string, object> { ["Key"] = c.Key, ["Name"] = c.Name }).ToList(),
						["ChildPermissions"] = items.Select(i => new Dictionary<string, object>
						{
							["PermissionType"] = i.permission,
							["DigitalItem"] = ItemData(i.item)
						}).ToList()
					}
				};
			});
			UserPost(dfs + "collection/add", (v, user) =>
			{
				var parent = OwnCollection(Get(v, "ParentCollectionKey"), user);
				if (parent == null)
				{
					return Error("", "Unknown collection");
				}

				var collection = new StandInData.Collection { Key = Data.NewKey("col"), Name = Get(v, "CollectionName"), Owner = user, ParentKey = parent.Key };
				Data.Collections[collection.Key] = collection;
				return Ok("CollectionKey", collection.Key);
			});
			UserPost(dfs + "collection/remove", (v, user) =>
			{
				var collection = OwnCollection(Get(v, "CollectionKey"), user);
				if (collection == null || collection.ParentKey == null)
				{
					return Error("", "Unknown collection");
				}

				Data.Collections.Remove(collection.Key);
				return Ok();
			});
			UserPost(dfs + "collection/remove-item", (v, user) =>
			{
				var collection = OwnCollection(Get(v, "CollectionKey"), user);
				if (collection == null || !collection.ItemKeys.Remove(Get(v, "DigitalItemKey") ?? ""))
				{
					return Error("", "Unknown item");
				}

				return Ok();
			});
			UserPost(dfs + "collection/edit", (v, user) =>
			{
				var collection = OwnCollection(Get(v, "CollectionKey"), user);
				if (collection == null)
				{
					return Error("", "Unknown collection");
				}

				collection.Name = Get(v, "CollectionName");
				return Ok();
			});
			UserPost(dfs + "item/edit", (v, user) =>
			{
				var item = OwnItem(Get(v, "DigitalItemKey"), user);
				if (item == null)
				{
					return Error("", "Unknown item");
				}

				item.Name = Get(v, "Name");
				return Ok();
			});
			UserPost(dfs + "collection/move-item", (v, user) =>
			{
				var origin = OwnCollection(Get(v, "OriginCollectionKey"), user);
				var target = OwnCollection(Get(v, "TargetCollectionKey"), user);
				if (origin == null || target == null)
				{
					return Error("", "Unknown collection");
				}

				if (Get(v, "CollectionKey") is string key)
				{
					var moved = OwnCollection(key, user);
					if (moved == null || moved.ParentKey != origin.Key)
					{
						return Error("", "Unknown collection");
					}

					moved.ParentKey = target.Key;
				}
				else if (origin.ItemKeys.Remove(Get(v, "DigitalItemKey") ?? ""))
				{
					target.ItemKeys.Add(Get(v, "DigitalItemKey"));
				}
				else
				{
					return Error("", "Unknown item");
				}

				return Ok();
			});

			// Files: an upload URL for a new item in a collection (or a new file for an item), then
			// the multipart upload to it; the stored file is downloaded from the item's DownloadLink.
			UserPost(dfs + "file/get-upload-url", (v, user) =>
			{
				var upload = new Dictionary<string, string> { ["User"] = user, ["FileKey"] = Data.NewKey("file") };
				if (Get(v, "DigitalItemKey") is string itemKey)
				{
					if (OwnItem(itemKey, user) == null)
					{
						return Error("", "Unknown item");
					}

					upload["ItemKey"] = itemKey;
				}
				else
				{
					if (OwnCollection(Get(v, "CollectionKey"), user) == null)
					{
						return Error("", "Unknown collection");
					}

					upload["ItemKey"] = Data.NewKey("item");
					upload["CollectionKey"] = Get(v, "CollectionKey");
					upload["Name"] = Get(v, "DigitalItemName");
					upload["FileName"] = Get(v, "FileName");
				}

				string token = Data.NewKey("upload");
				Data.PendingUploads[token] = upload;
				return Ok("UploadToken", token, "UploadUrl", BaseUrl + "upload/file/" + token, "TargetFileKey", upload["FileKey"], "DigitalItemKey", upload["ItemKey"]);
			});
			Map("POST", "/upload/file/{token}", (v, file, context) =>
			{
				string token = (string)context.Request.RouteValues["token"];
				if (!Data.PendingUploads.Remove(token, out var upload) || file == null)
				{
					return Error("", "Unknown upload");
				}

				using var content = new MemoryStream();
				file.CopyTo(content);
				Data.Files[upload["FileKey"]] = content.ToArray();
				if (upload.ContainsKey("CollectionKey"))
				{
					Data.Items[upload["ItemKey"]] = new StandInData.Item { Key = upload["ItemKey"], Name = upload["Name"], Owner = upload["User"], FileName = upload["FileName"] ?? file.FileName };
					Data.Collections[upload["CollectionKey"]].ItemKeys.Add(upload["ItemKey"]);
				}

				Data.Items[upload["ItemKey"]].FileKey = upload["FileKey"];
				return Ok("DigitalItemKey", upload["ItemKey"]);
			});
			Map("GET", "/download/{fileKey}", (v, file, context) =>
			{
				string fileKey = (string)context.Request.RouteValues["fileKey"];
				var item = Data.Items.Values.FirstOrDefault(i => i.FileKey == fileKey);
				return item == null ? Results.NotFound() : Results.File(Data.Files[fileKey], "application/octet-stream", item.FileName);
			});

			// Assets: stored once per user by their lower-case sha1, read back by it.
			UserPost(dfs + "asset/retrieve", (v, user) =>
			{
				return Data.Assets.GetValueOrDefault(user)?.GetValueOrDefault(Get(v, "FileHash") ?? "") is byte[] bytes ? bytes : Results.NotFound();
			});
			UserPost(dfs + "asset/get-upload-url", (v, user) => new Dictionary<string, object>
			{
				["Status"] = "success",
				["AssetUploadUrl"] = BaseUrl + "api/1/client/asset/upload",
				["AssetExists"] = Data.Assets.GetValueOrDefault(user)?.ContainsKey(Get(v, "FileHash") ?? "") == true
			});
			Map("POST", dfs + "asset/upload", (v, file, context) =>
			{
				string user = UserOf(v);
				if (user == null || file == null || Get(v, "FileHash") == null)
				{
					return user == null ? SessionExpired() : Error("", "No asset");
				}

				using var content = new MemoryStream();
				file.CopyTo(content);
				if (!Data.Assets.ContainsKey(user))
				{
					Data.Assets[user] = new Dictionary<string, byte[]>();
				}

				Data.Assets[user][Get(v, "FileHash").ToLower()] = content.ToArray();
				return Ok();
			});

			// Sharing: a code (or an invite, a code sent to an address and printed to the log) that
			// grants the item to the user who redeems it.
			UserPost(dfs + "share/create-code", (v, user) =>
			{
				if (OwnItem(Get(v, "DigitalItemKey"), user) == null)
				{
					return Error("43", "This item cannot be shared");
				}

				var share = NewShareCode(Get(v, "DigitalItemKey"), null);
				return Ok("Code", share.Code);
			});
			UserPost(dfs + "share/create-invite", (v, user) =>
			{
				if (OwnItem(Get(v, "DigitalItemKey"), user) == null)
				{
					return Error("43", "This item cannot be shared");
				}

				var share = NewShareCode(Get(v, "DigitalItemKey"), Get(v, "UserEmail"));
				Log($"share invite for {share.Email}: code {share.Code}");
				return Ok();
			});
			UserPost(dfs + "share/redeem-code", (v, user) =>
			{
				if (!Data.ShareCodes.TryGetValue(Get(v, "ShareCode") ?? "", out var share) || !Data.Items.ContainsKey(share.ItemKey))
				{
					return Error("40", "Invalid share code");
				}

				if (!Data.SharedWith.ContainsKey(user))
				{
					Data.SharedWith[user] = new HashSet<string>();
				}

				Data.SharedWith[user].Add(share.ItemKey);
				return Ok();
			});

			// Permissions: granted only where Data.Permissions holds the key for the user.
			UserPost(dfs + "permission/verify", (v, user) =>
			{
				bool granted = Data.Permissions.TryGetValue(user, out var keys) && keys.Contains(Get(v, "DigitalItemKey") ?? "");
				return Ok("Exists", granted ? "true" : "false");
			});
		}

		private StandInData.ShareCode NewShareCode(string itemKey, string email)
		{
			var share = new StandInData.ShareCode { Code = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper(), ItemKey = itemKey, Email = email };
			Data.ShareCodes[share.Code] = share;
			return share;
		}
	}
}
