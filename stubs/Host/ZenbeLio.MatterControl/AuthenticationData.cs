// Plain stand-in for the host application's AuthenticationData: the signed-in session, the last user name and whether the services answer.
using System;
using ZenbeLio.Agg;

namespace ZenbeLio.MatterControl
{
	public class AuthenticationData
	{
		public static AuthenticationData Instance { get; } = new AuthenticationData();

		public RootedObjectEventHandler AuthSessionChanged { get; } = new RootedObjectEventHandler();

		/// <summary>The session token; null while no user is signed in.</summary>
		public string ActiveSessionKey { get; private set; }

		public string ActiveSessionUsername { get; private set; }

		/// <summary>The name last typed or created, kept in the user settings.</summary>
		public string LastSessionUsername
		{
			get => UserSettings.Instance.get("LastSessionUsername");
			set => UserSettings.Instance.set("LastSessionUsername", value);
		}

		/// <summary>False after a web request failed, until one succeeds.</summary>
		public bool IsConnected { get; private set; } = true;

		public bool ClientAuthenticatedSessionValid => !string.IsNullOrEmpty(ActiveSessionKey)
			&& UserSettings.Instance.get("CredentialsInvalid") != "true";

		public void SetActiveSession(string userName, string userEmail, string sessionKey, string clientToken)
		{
			ActiveSessionUsername = userName;
			ActiveSessionKey = sessionKey;
			UserSettings.Instance.set("CredentialsInvalid", "false");
			AuthSessionChanged.CallEvents(this, EventArgs.Empty);
		}

		public void ClearActiveSession()
		{
			ActiveSessionUsername = null;
			ActiveSessionKey = null;
			AuthSessionChanged.CallEvents(this, EventArgs.Empty);
		}

		public void WebRequestFailed()
		{
			IsConnected = false;
		}

		public void WebRequestSucceeded()
		{
			IsConnected = true;
		}
	}
}
