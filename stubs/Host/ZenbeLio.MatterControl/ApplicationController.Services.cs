// Plain stand-in for the host application's ApplicationController: the printers, hooks, events and reloads that plug-ins use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ZenbeLio.Agg;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace ZenbeLio.MatterControl
{
	public partial class ApplicationController
	{
		/// <summary>Whether no user is signed in; a plug-in sets it.</summary>
		public static Func<bool> GuestUserActive { get; set; }

		/// <summary>The sign-in page a plug-in offers.</summary>
		public static Func<AuthenticationContext, DialogPage> GetAuthPage { get; set; }

		/// <summary>The type of the services status widget a plug-in offers.</summary>
		public static Type ServicesStatusType { get; set; }

		public static Action WebRequestFailed { get; set; }

		public static Action WebRequestSucceeded { get; set; }

		/// <summary>The addresses the browser was asked to open, the newest last.</summary>
		public static List<string> LaunchedUrls { get; } = new List<string>();

		public event EventHandler<ApplicationTopBarCreatedEventArgs> ApplicationTopBarCreated;

		public ThemeConfig MenuTheme { get; set; } = new ThemeConfig();

		public List<PrinterConfig> ActivePrinters { get; } = new List<PrinterConfig>();

		public bool AnyPrintTaskRunning => ActivePrinters.Any(p => p.Connection.Printing || p.Connection.Paused);

		public Action EnterShareCode { get; set; }

		/// <summary>The open part and printer tabs.</summary>
		public List<object> Workspaces { get; } = new List<object>();

		public RootedObjectEventHandler ActiveProfileModified { get; } = new RootedObjectEventHandler();

		public bool ApplicationExiting { get; set; }

		public Uri HelpArticleSource { get; set; }

		/// <summary>The cloud sync state a plug-in last reported, and why.</summary>
		public (bool Connected, string Reason) CloudSyncStatus { get; private set; } = (true, "");

		public static void LaunchBrowser(string targetUri)
		{
			lock (LaunchedUrls)
			{
				LaunchedUrls.Add(targetUri);
			}

			Console.WriteLine("Open in browser: " + targetUri);
		}

		/// <summary>A path in the cache folder of the given scope; the folder is made.</summary>
		public static string CacheablePath(string cacheScope, string cacheFileName)
		{
			string scopeDirectory = Path.Combine(ApplicationDataStorage.Instance.CacheDirectory, cacheScope);
			Directory.CreateDirectory(scopeDirectory);
			return Path.Combine(scopeDirectory, cacheFileName);
		}

		/// <summary>The top bar the host built last.</summary>
		public Agg.UI.GuiWidget TopBar { get; private set; }

		/// <summary>
		/// Puts the services status widget a plug-in offers in the top bar and raises
		/// ApplicationTopBarCreated, as the host does each time it builds its top bar.
		/// </summary>
		public void OnApplicationTopBarCreated(Agg.UI.GuiWidget topBar)
		{
			TopBar = topBar;
			if (ServicesStatusType != null)
			{
				topBar.AddChild((Agg.UI.GuiWidget)Activator.CreateInstance(ServicesStatusType));
			}

			ApplicationTopBarCreated?.Invoke(this, new ApplicationTopBarCreatedEventArgs(topBar));
		}

		public void ChangeCloudSyncStatus(bool userAuthenticated, string reason = "")
		{
			CloudSyncStatus = (userAuthenticated, reason);
		}

		/// <summary>Loads the profiles of the signed-in user (or the guest's) again and builds the top bar anew.</summary>
		public Task ReloadAll()
		{
			ProfileManager.ReloadActiveUser();
			if (TopBar != null)
			{
				Agg.UI.UiThread.RunOnIdle(() =>
				{
					foreach (var child in TopBar.Children.ToArray())
					{
						child.Close();
					}

					OnApplicationTopBarCreated(TopBar);
				});
			}

			return Task.CompletedTask;
		}

		public Task RestoreUserTabs()
		{
			Workspaces.Clear();
			return Task.CompletedTask;
		}

		public string SanitizeFileName(string fileName, string replacement = "_")
		{
			return Regex.Replace(fileName, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", replacement);
		}
	}
}
