/*
 * Decides whether the signed-in user holds a permission. Each grant is cached as an empty file
 * named by a hash of the session key and the permission key. UserAuthorized checks an in-memory
 * set first and then the file; CheckPermission asks the server when both miss. A success response
 * with Exists set to true writes the file through WritePermissionKey. Writing or removing a file
 * asks the application to reload.
 */
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using ZenbeLio.MatterControl.VersionManagement;
using CloudServices2;
using System;


namespace ZenbeLio.MatterControl.Plugins.AuthenticationPlugin
{
	public class PermissionCheckRequest : WebRequestBase
	{
		protected string errorCode;

		public PermissionCheckRequest(string digitalItemKey, string sessionToken) : base()
		{
			requestValues["DigitalItemKey"] = digitalItemKey;
			requestValues["SessionToken"] = sessionToken;

			uri = BaseUrl + $"permission/verify";
		}

		public string ErrorCode { get { return errorCode; } }

		protected static string BaseUrl { get => ServiceUrls.DfsRootUrl + "api/1/client/"; }

		public static void CheckPermission(string permissionKey)
		{
			// Invokes any handler stored in the field by earlier registrations, then registers a
			// handler that clears foundKeys when the auth session changes.
			authSessionChangedEvents?.Invoke(null, null);

			AuthenticationData.Instance.AuthSessionChanged.RegisterEvent(
				(s, e) =>
				{
					foundKeys.Clear();
				}, ref authSessionChangedEvents);
			
			// The server is asked only when neither cache grants the permission and a session
			// exists.
			if (!UserAuthorized(permissionKey))
			{
				var activeKey = AuthenticationData.Instance.ActiveSessionKey;
				if (activeKey != null)
				{
					var request = new PermissionCheckRequest(permissionKey, activeKey);
					request.RequestSucceeded += (sender, e) =>
					{
						// Uses the session key captured when the request was sent, so a later
						// session change does not alter which file is checked.
						var key = GetPermissionHashCode(permissionKey, activeKey);
						if (System.IO.File.Exists(System.IO.Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "cache", $"{key}.bin")))
						{
							foundKeys.Add(key);
						}
					};
					request.Request();
				}
			}
		}

		static EventHandler authSessionChangedEvents = null;
		static System.Collections.Generic.HashSet<ulong> foundKeys = new System.Collections.Generic.HashSet<ulong>();

		public static bool UserAuthorized(string permissionKey)
		{
			var activeKey = AuthenticationData.Instance.ActiveSessionKey;
			// Without an active session the answer is false, whatever files exist.
			if (activeKey != null)
			{
				var key = GetPermissionHashCode(permissionKey, activeKey);
				if (foundKeys.Contains(key))
				{
					return true;
				}
				// A file hit is added to foundKeys, so later calls for the same session and
				// permission skip the disk.
				if (System.IO.File.Exists(System.IO.Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "cache", $"{key}.bin")))
				{
					foundKeys.Add(key);
					return true;
				}
			}

			return false;
		}

		private static ulong GetPermissionHashCode(string permissionKey, string activeSessionKey)
		{
			// For session key abc and permission p, the hashed text is abc:p. The same permission
			// under another session therefore gets a different file name.
			return Agg.agg_basics.GetLongHashCode(activeSessionKey + ":" + permissionKey);
		}

		public void OnClientTokenReady()
		{
			var clientToken = ApplicationSettings.Instance.GetClientToken();
			requestValues["ClientToken"] = clientToken;

			if (clientToken != null)
			{
				base.Request();
			}
		}

		public override void ProcessErrorResponse(JsonResponseDictionary responseValues)
		{
			errorCode = responseValues.get("ErrorCode");
		}

		public static void WritePermissionKey(string permisionKey)
		{
			// Permissions that the cloud services plugin does not know are ignored.
			if(!CloudServicesPlugin.KnowPermission(permisionKey))
			{
				return;
			}

			try
			{
				var cachePath = System.IO.Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "cache");
				System.IO.Directory.CreateDirectory(cachePath);

				var key = GetPermissionHashCode(permisionKey, AuthenticationData.Instance.ActiveSessionKey);
				string file = System.IO.Path.Combine(cachePath, $"{key}.bin");
				// Only a newly created file triggers a reload.
				if (!System.IO.File.Exists(file))
				{
					// create the file
					System.IO.File.WriteAllText(file, "");

					// let the current app know it has to do a recheck
					ApplicationController.Instance?.ReloadAll();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Mirrors WritePermissionKey but deletes the file. It leaves foundKeys untouched.
		/// </summary>
		public static void RemovePermissionKey(string permisionKey)
		{
			if (!CloudServicesPlugin.KnowPermission(permisionKey))
			{
				return;
			}

			try
			{
				var cachePath = System.IO.Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "cache");
				System.IO.Directory.CreateDirectory(cachePath);

				var key = GetPermissionHashCode(permisionKey, AuthenticationData.Instance.ActiveSessionKey);
				string file = System.IO.Path.Combine(cachePath, $"{key}.bin");
				if (System.IO.File.Exists(file))
				{
					// delete the file
					System.IO.File.Delete(file);

					// let the current app know it has to do a recheck
					ApplicationController.Instance?.ReloadAll();
				}
			}
			catch
			{
			}
		}

		public override void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
			try
			{
				// Any exception while reading the response sets error code 99.
				if (responseValues["Exists"] == "true")
				{
					WritePermissionKey(requestValues["DigitalItemKey"]);
				}
			}
			catch
			{
				errorCode = "99";
			}
		}

		public override void Request()
		{
			errorCode = null;

			// Only the token request's success is handled. If no token is fetched, the permission
			// request is not sent.
			if (ApplicationSettings.Instance.GetClientToken() == null)
			{
				var clientTokenRequest = new ClientTokenRequest();
				clientTokenRequest.RequestSucceeded += OnRequestSucceeded;
				clientTokenRequest.Request();
			}
			else
			{
				OnClientTokenReady();
			}
		}

		private void OnRequestSucceeded(object sender, EventArgs e)
		{
			OnClientTokenReady();
		}
	}
}
