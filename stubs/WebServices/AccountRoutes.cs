// Stand-in for the product's web services (a server that can't be had): accounts (sign-in,
// account creation, password reset) and the printer profiles kept for each user.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace WebServices
{
	public partial class WebServicesStandIn
	{
		private readonly Dictionary<string, int> failedSignIns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		private static Dictionary<string, string> SessionExpired() => Error("32", "Session expired");

		/// <summary>The user whose session token was posted, or null.</summary>
		private string UserOf(Dictionary<string, string> values)
		{
			return Data.Sessions.TryGetValue(Get(values, "SessionToken") ?? "", out string user) ? user : null;
		}

		private StandInData.User FindUser(string nameOrEmail)
		{
			return Data.Users.Values.FirstOrDefault(u => string.Equals(u.Name, nameOrEmail, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(u.Email, nameOrEmail, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Adds a user with an empty root collection (what user-create does).</summary>
		public StandInData.User AddUser(string name, string email, string password)
		{
			lock (Data)
			{
				var root = new StandInData.Collection { Key = Data.NewKey("col"), Name = name, Owner = name };
				Data.Collections[root.Key] = root;
				var user = new StandInData.User { Name = name, Email = email, Password = password, RootCollectionKey = root.Key };
				Data.Users[name] = user;
				return user;
			}
		}

		private StandInData.Device OwnDevice(Dictionary<string, string> values, string user)
		{
			return Data.Devices.TryGetValue(Get(values, "PrinterToken") ?? "", out var device) && device.Owner == user ? device : null;
		}

		private void MapAccountRoutes()
		{
			const string accounts = "/api/v1/client/";
			Post(accounts + "request-session", v =>
			{
				string login = Get(v, "UserEmail") ?? "";
				failedSignIns.TryGetValue(login, out int failures);
				if (failures >= 5)
				{
					return Error("36", "Too many sign-in attempts");
				}

				var user = FindUser(login);
				if (user == null || user.Password != Get(v, "UserPassword"))
				{
					failedSignIns[login] = failures + 1;
					return Error("30", "Invalid username or password");
				}

				failedSignIns.Remove(login);
				string token = Data.NewKey("session");
				Data.Sessions[token] = user.Name;
				return Ok("SessionUsername", user.Name, "SessionEmail", user.Email, "SessionToken", token);
			});
			Post(accounts + "user-create", v =>
			{
				if (Data.Users.ContainsKey(Get(v, "UserName") ?? ""))
				{
					return Error("25", "Username already exists");
				}

				if (FindUser(Get(v, "UserEmail") ?? "") != null)
				{
					return Error("24", "Email already exists");
				}

				AddUser(Get(v, "UserName"), Get(v, "UserEmail"), Get(v, "UserPassword"));
				return Ok();
			});
			Post(accounts + "user-password-reset", v =>
			{
				var user = FindUser(Get(v, "UserEmail") ?? "");
				if (user == null)
				{
					return Error("51", "No account with this email");
				}

				string code = Random.Shared.Next(100000, 1000000).ToString();
				Data.ResetCodes[code] = user.Name;
				Data.ResetCodeExpiry[code] = DateTime.UtcNow.AddHours(1);
				Data.LastResetCode = code;
				Log($"password reset code for {user.Email}: {code}");
				return Ok();
			});
			Post(accounts + "user-password-change", v =>
			{
				string code = Get(v, "ResetCode") ?? "";
				if (!Data.ResetCodes.TryGetValue(code, out string name))
				{
					return Error("52", "Invalid reset code");
				}

				if (Data.ResetCodeExpiry[code] < DateTime.UtcNow)
				{
					return Error("53", "Reset code expired");
				}

				Data.ResetCodes.Remove(code);
				Data.Users[name].Password = Get(v, "UserPassword");
				return Ok();
			});

			// Printer profiles: a device token per printer, and the profile versions uploaded for it.
			UserPost("/api/1/device/get-device-token", (v, user) =>
			{
				var device = new StandInData.Device
				{
					Token = Data.NewKey("device"),
					ShortID = Guid.NewGuid().ToString("N").Substring(0, 8),
					Owner = user,
					Name = Get(v, "DeviceName"),
					Make = Get(v, "DeviceMake"),
					Model = Get(v, "DeviceModel")
				};
				Data.Devices[device.Token] = device;
				return Ok("DeviceToken", device.Token, "ShortID", device.ShortID);
			});
			UserPost("/api/1/user/printer-profile/get-list", (v, user) =>
			{
				return new Dictionary<string, object>
				{
					["Status"] = "success",
					["Devices"] = Data.Devices.Values.Where(d => d.Owner == user).Select(d => new Dictionary<string, object>
					{
						["DeviceName"] = d.Name,
						["DeviceToken"] = d.Token,
						["DeviceMake"] = d.Make,
						["DeviceModel"] = d.Model,
						["IsDeleted"] = d.IsDeleted,
						["IsInvalid"] = d.Versions.Count == 0,
						["ActivePrinterProfileSHA1"] = d.ActiveProfileSha1,
						["ShortID"] = d.ShortID
					}).ToList()
				};
			});
			Map("POST", "/api/1/user/printer-profile/upload", (v, file, context) =>
			{
				string user = UserOf(v);
				if (user == null)
				{
					return SessionExpired();
				}

				var device = OwnDevice(v, user);
				if (device == null || file == null)
				{
					return Error("", "Unknown printer or no profile file");
				}

				using var reader = new System.IO.StreamReader(file.OpenReadStream());
				var version = new StandInData.ProfileVersion
				{
					Token = Data.NewKey("profile"),
					DeviceToken = device.Token,
					Sha1 = Get(v, "PrinterProfileSHA1"),
					Content = reader.ReadToEnd(),
					Date = StandInData.Now()
				};
				device.Versions.Add(version);
				Data.ProfileVersions[version.Token] = version;
				device.ActiveProfileSha1 = version.Sha1;
				device.Name = Get(v, "PrinterName") ?? device.Name;
				return Ok();
			});
			UserPost("/api/1/user/printer-profile/get", (v, user) =>
			{
				StandInData.ProfileVersion version = Get(v, "ProfileToken") is string profileToken
					? (Data.ProfileVersions.TryGetValue(profileToken, out var found) && Data.Devices[found.DeviceToken].Owner == user ? found : null)
					: OwnDevice(v, user)?.Versions.LastOrDefault();
				return version == null ? Results.NotFound() : version.Content;
			});
			UserPost("/api/1/user/printer-profile/delete", (v, user) =>
			{
				var device = OwnDevice(v, user);
				if (device == null)
				{
					return Error("", "Unknown printer");
				}

				device.IsDeleted = true;
				return Ok();
			});
			UserPost("/api/1/user/printer-profile/get-history", (v, user) =>
			{
				var device = OwnDevice(v, user);
				if (device == null)
				{
					return Error("", "Unknown printer");
				}

				// Each uploaded version: its date -> its profile token (what printer-profile/get takes as ProfileToken).
				return new Dictionary<string, object>
				{
					["Status"] = "success",
					["History"] = device.Versions.ToDictionary(p => p.Date, p => p.Token)
				};
			});
		}
	}
}
