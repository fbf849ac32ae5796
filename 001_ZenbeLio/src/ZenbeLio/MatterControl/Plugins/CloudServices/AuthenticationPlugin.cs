/*
 * Adds account sign-in and sign-out to the application. A static constructor points
 * ApplicationController's hooks at AuthenticationData and the sign-in form. Initialize resets the
 * stored credentials flag, hooks top-bar creation when network traffic is enabled, and listens to
 * printer communication changes. AddAuthenticationWidget builds a popup button that opens sign-in
 * followed by profile pages when there is no session key, or a menu with sign out when there is
 * one. The signInOutWidget field is shared with the communication handler, which disables that
 * control while any print task runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.Extensibility;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.Plugins.AuthenticationPlugin;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.PrinterControls.PrinterConnections;
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.MatterControl.VersionManagement;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class AuthenticationPlugin : IApplicationPlugin
	{
		public PluginInfo MetaData { get; } = new PluginInfo()
		{
			Name = "MatterControl Authentication",
			UUID = "336afe80-66c4-12e3-949a-0801400c7a66",
			About = "A plugin that allows the client application to authenticate a session.",
			Developer = "Northwind Labs",
			Url = "https://www.northwind.example"
		};

		/// <summary>
		/// Holds the sign-in button when signed out, or the sign-out menu item when signed in. Only
		/// AddAuthenticationWidget sets it, and it stays null until the top bar is created, which
		/// the communication handler checks for.
		/// </summary>
		private GuiWidget signInOutWidget;
		public static SocketeerStatus SockteerStatus { get; set; }

		public AuthenticationPlugin()
		{
		}

		public void Initialize()
		{
			// Every start-up clears the "CredentialsInvalid" user setting to an empty string.
			UserSettings.Instance.set("CredentialsInvalid", string.Empty);

			// Without network traffic no top-bar widget is added. The communication handler below
			// is still attached, but it does nothing while signInOutWidget is null.
			if (Application.EnableNetworkTraffic)
			{
				ApplicationController.Instance.ApplicationTopBarCreated += AddAuthenticationWidget;
			}

			PrinterConnection.AnyCommunicationStateChanged += PrinterConnection_AnyCommunicationStateChanged;
		}

		/// <summary>
		/// Runs once, before the first instance or static member of this class is used.
		/// GuestUserActive counts both a null and an empty session key as a guest.
		/// </summary>
		static AuthenticationPlugin()
		{
			ApplicationController.GuestUserActive = () => string.IsNullOrEmpty(AuthenticationData.Instance.ActiveSessionKey);
			ApplicationController.GetAuthPage = (authenticationContext) => new SignInToAccountForm(authenticationContext);
			ApplicationController.ServicesStatusType = typeof(AuthStatusWidget);
			ApplicationController.WebRequestFailed = AuthenticationData.Instance.WebRequestFailed;
			ApplicationController.WebRequestSucceeded = AuthenticationData.Instance.WebRequestSucceeded;
		}

        private void AddAuthenticationWidget(object sender, ApplicationTopBarCreatedEventArgs sourceEventArgs)
        {
			GuiWidget source = sourceEventArgs.Source;

            // Only a null key selects the signed-out branch and the "(sign in)" label here, while
            // GuestUserActive also counts an empty key as a guest.
            string userToken = AuthenticationData.Instance.ActiveSessionKey;
            var labelAndImage = new FlowLayoutWidget(FlowDirection.LeftToRight) { Selectable = false };
            string displayString = userToken == null ? "(" + "sign in".Localize() + ")" : AuthenticationData.Instance.ActiveSessionUsername;
            labelAndImage.AddChild(
                new TextWidget(displayString, 0, 0, 12)
                {
                    TextColor = AppContext.Theme.TextColor,
                    Margin = new BorderDouble(5),
                    Name = "Authenticated Username"
                });

            var signInOutButton = new PopupMenuButton(labelAndImage, ApplicationController.Instance.Theme)
            {
                Name = "User Options Menu",
                VAnchor = VAnchor.Center,
                Padding = new BorderDouble(5, 0),
                AlignToRightEdge = true,
                DrawArrow = true
            };

			if (userToken == null)
			{
				signInOutWidget = signInOutButton;

				signInOutButton.Click += (s, e) => UiThread.RunOnIdle(() =>
				{
					// Declared before the completion handler so its closures capture the variable;
					// it gets its value only once SignInUser returns.
					DialogWindow dialogWindow = null;

					var authenticationContext = new AuthenticationContext();
					EventHandler signInComplete = (s2, e2) =>
					{
						// Guest printers exist-> We know we've loaded a user at this point and need to move profiles from guest
						if (ApplicationController.Instance.ActivePrinters.Any(p => p.Settings.PrinterSelected))
						{
							dialogWindow.Close();

							return;
						}

						// The null-conditional chain counts a missing guest profile set or profile
						// list as no guest profiles. The copy page is offered only when guest
						// profiles exist, the current profile is not the guest one, and printers
						// have not been imported; CopyComplete then runs after copying.
						bool guestProfilesExist = ProfileManager.Load("guest")?.Profiles?.Any() == true;
						if(guestProfilesExist && !ProfileManager.Instance.IsGuestProfile && !ProfileManager.Instance.PrintersImported)
						{
							dialogWindow.ChangeToPage(new CopyGuestProfilesToUser(() => CopyComplete()));
						}
						else
						{
							CopyComplete();
						}
					};
					authenticationContext.SignInComplete += signInComplete;

					void CopyComplete()
					{
						// Profiles Exist -> Show select printer to continue
						if (ProfileManager.Instance.ActiveProfiles.Count() > 0)
						{
							dialogWindow.ChangeToPage(new OpenPrinterPage("Finish".Localize()));
						}
						else
						{
							// No profiles available -> Show setup printer step (manual printer configuration)
							dialogWindow.ChangeToPage(new SetupStepMakeModelName(false));
						}
					}

					dialogWindow = AuthenticationPlugin.SignInUser(authenticationContext);
					// SignInUser returns null when a print task is running, and no dialog exists
					// then, so the completion handler is detached from the unused context.
					if (dialogWindow == null)
					{
						authenticationContext.SignInComplete -= signInComplete;
					}
				});

				signInOutButton.Name = "Authentication Sign In";
				signInOutButton.ToolTipText = "Sign in to your MatterControl account".Localize();
			}
			else
			{
				var theme = ApplicationController.Instance.MenuTheme;

				var popupMenu = new PopupMenu(ApplicationController.Instance.MenuTheme);
				signInOutButton.PopupContent = popupMenu;
				popupMenu.CreateMenuItem("Sync Dashboard".Localize() + "...").Click += (s, e) =>
				{
					ApplicationController.LaunchBrowser(CloudServices2.ServiceUrls.SyncSite + "/my/dashboard");
				};

				popupMenu.CreateSeparator();

				// EnterShareCode is an optional delegate; when it is unset, the null-conditional
				// invoke makes this item do nothing.
				popupMenu.CreateMenuItem("Enter Share Code".Localize() + "...", StaticData.Instance.LoadIcon("enter-code.png", 16, 16).SetToColor(theme.TextColor)).Click += (s, e) =>
					UiThread.RunOnIdle(() => ApplicationController.Instance.EnterShareCode?.Invoke());

				popupMenu.CreateSeparator();

				var signOutMenuItem = popupMenu.CreateMenuItem("Sign Out".Localize());
				signOutMenuItem.Click += (s, e) =>
				{
					UiThread.RunOnIdle(() => 
					{ 
						// if any of our printers are printing refuse to sign out
						if (ApplicationController.Instance.AnyPrintTaskRunning)
						{
							UiThread.RunOnIdle(() =>
							{
								StyledMessageBox.ShowMessageBox("Please wait until the print has finished and try again.".Localize(), "Can't log out while printing".Localize());
							});

							return;
						}

						StyledMessageBox.ShowMessageBox(
							(clickedSignOut) =>
							{
								if (clickedSignOut)
								{
									// Sign-out runs only after the user confirms. The returned
									// task is not awaited, so the callback returns before sign-out
									// finishes.
									SignOutCurrentUser().ConfigureAwait(false);
								}
							},
							"Are you sure you want to sign out? You will not have access to your printer profiles or cloud library.".Localize(),
							"Sign Out?".Localize(),
							StyledMessageBox.MessageType.YES_NO,
							"Sign Out".Localize(),
							"Cancel".Localize());
					});
				};

				signInOutWidget = signOutMenuItem;
			}

			source.AddChild(signInOutButton);
		}

		/// <summary>
		/// While any print task runs, this queues a message and returns null. Otherwise it creates
		/// a context when none is given and shows the sign-in form in a new dialog. Because the
		/// form always gets a non-null context, a successful sign-in moves on to the syncing
		/// printers page instead of closing the dialog.
		/// </summary>
		public static DialogWindow SignInUser(AuthenticationContext authenticationContext = null)
		{
			if (ApplicationController.Instance.AnyPrintTaskRunning)
			{
				UiThread.RunOnIdle(() =>
				{
					StyledMessageBox.ShowMessageBox("Please wait until the print has finished and try again.".Localize(), "Can't sign in while printing".Localize());
				});

				return null;
			}

			if (authenticationContext == null)
			{
				authenticationContext = new AuthenticationContext();
			}

			return DialogWindow.Show(new SignInToAccountForm(authenticationContext));
		}

		private void PrinterConnection_AnyCommunicationStateChanged(object sender, EventArgs e)
		{
			if (signInOutWidget != null)
			{
				// Any printer's communication change re-evaluates AnyPrintTaskRunning, so the
				// control is disabled for as long as any print task runs.
				signInOutWidget.Enabled = !ApplicationController.Instance.AnyPrintTaskRunning;
			}
		}

		/// <summary>
		/// The session is cleared first, then every active printer connection is disabled and
		/// workspaces are cleared, all before the library, the guest profiles and the tabs are
		/// reset.
		/// </summary>
		private async Task SignOutCurrentUser()
		{
			AuthenticationData.Instance.ClearActiveSession();

			foreach (var printer in ApplicationController.Instance.ActivePrinters)
			{
				printer.Connection.Disable();
			}

			ApplicationController.Instance.Workspaces.Clear();

			var library = ApplicationController.Instance.Library;

			if (library.ActiveContainer is CloudLibraryWritableContainer)
			{
				// Currently active CloudLibraryContainer is inaccessible, forcibly switch back
				// to RootLibaryContainer
				library.ActiveContainer = library.RootLibaryContainer;
			}

			ProfileManager.Load("guest");

			// Tab restoration is awaited before ReloadAll, so the reload happens after the tabs
			// are restored.
			await ApplicationController.Instance.RestoreUserTabs();
			await ApplicationController.Instance.ReloadAll();
		}

		private void OpenUserDashBoard()
		{
			ApplicationController.LaunchBrowser(CloudServices2.ServiceUrls.SyncSite + "/my/dashboard");
		}
	}
}
