/*
 * Drives the sharing, share code redeeming and permission features through their pages, as a user
 * would, and checks the results in Server.Data. ShareAnItem seeds one item in a new user's root
 * collection, signs in and opens the share page from the library's Share action. Texts collects
 * the visible text on a page, skipping edit fields so that typed input cannot match an expected
 * message. Refusals are produced by changing Server.Data, for example by removing the item or
 * session or by making routes answer 500 through FailingRoutes. The permission tests set
 * Server.Data.Permissions and watch PermissionCheckRequest and the Autopilot Multi tool react.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WebServices;
using Xunit;
using ZenbeLio.Agg.UI;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.DesignTools;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.Plugins.AuthenticationPlugin;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;
using static CloudPlugin.Tests.CloudHost;

namespace CloudPlugin.Tests
{
	public class SharingTests
	{
		/// <summary>
		/// Joins the text of every visible widget that is not an edit field and has non-empty text,
		/// separated by "|", so tests can look for a message with Contains.
		/// </summary>
		private static string Texts(GuiWidget page) => string.Join("|", All(page).Where(w => w.Visible && !(w is MHTextEditWidget) && !(w is TextEditWidget) && w.Text != "").Select(w => w.Text));

		/// <summary>Signs in a new user owning one library item and opens the share page from the item's Share action.</summary>
		private static (string User, StandInData.Item Item, CloudSharePage Page) ShareAnItem()
		{
			var user = Start();
			// The item is given a one-byte file so that it can be listed and shared.
			var item = new StandInData.Item { Key = "item-" + user.Name, Name = "gear.stl", Owner = user.Name, FileKey = "file-" + user.Name, FileName = "gear.stl" };
			Server.Data.Items[item.Key] = item;
			Server.Data.Files[item.FileKey] = new byte[] { 1 };
			// Adding the key to the user's root collection makes the item appear in "My Library".
			Server.Data.Collections[Server.Data.Users[user.Name].RootCollectionKey].ItemKeys.Add(item.Key);
			SignIn(user.Name, user.Password);

			var libraryLink = ApplicationController.Instance.Library.RootItems.First(r => r.Link.Name == "My Library").Link;
			var library = libraryLink.GetContainer(null).Result;
			library.Load();
			Pump(() => library.Items.Any(), "the library item");
			var share = ApplicationController.Instance.Library.MenuExtensions.Single(a => a.Title == "Share");
			// Share must be enabled for the user's own item; the shared-with-me case below expects
			// the opposite.
			Assert.True(share.IsEnabled(library.Items));
			share.Action(library.Items);
			return (user.Name, item, Page<CloudSharePage>());
		}

		[Fact]
		public void C10_ShareAnItemAndGetACode()
		{
			var (user, item, page) = ShareAnItem();
			Press(page, "Share Code");
			Press(page, "Continue");
			Pump(() => All(page).OfType<MHTextEditWidget>().Any(f => f.Text != ""), "the share code");
			string code = All(page).OfType<MHTextEditWidget>().First(f => f.Text != "").Text;
			// The code shown in the page's field is the key into ShareCodes, and its entry must
			// point at the shared item.
			Assert.Equal(item.Key, Server.Data.ShareCodes[code].ItemKey);
		}

		[Fact]
		public void C11_InviteByEmailRefusingAMalformedAddress()
		{
			var (user, item, page) = ShareAnItem();
			Press(page, "Share with someone");
			Type(page, "Email address", "friend-at-mail");
			Press(page, "Continue");
			// The malformed address is refused on the page itself: a message is shown and no share
			// code is created for the item.
			Assert.Contains("Sorry, this isn't a valid email address.", Texts(page));
			Assert.DoesNotContain(Server.Data.ShareCodes.Values, s => s.ItemKey == item.Key);

			Type(page, "Email address", "friend@mail.example");
			Press(page, "Continue");
			Pump(() => Texts(page).Contains("Your invite has been sent!"), "the invite");
			Assert.Equal("friend@mail.example", Server.Data.ShareCodes.Values.Single(s => s.ItemKey == item.Key).Email);
		}

		[Fact]
		public void C12_RedeemACodeAndTheItemShowsForTheRedeemingUser()
		{
			var (owner, item, sharePage) = ShareAnItem();
			Press(sharePage, "Share Code");
			Press(sharePage, "Continue");
			Pump(() => Server.Data.ShareCodes.Values.Any(s => s.ItemKey == item.Key), "the share code");
			string code = Server.Data.ShareCodes.Values.First(s => s.ItemKey == item.Key).Code;

			var friend = Start();
			SignIn(friend.Name, friend.Password);
			// Opens the redeem page through the "Enter Share Code..." entry of the top bar's user
			// menu.
			Click(((PopupMenu)Find<PopupMenuButton>(TopBar, "User Options Menu").PopupContent).Children.First(c => c.Text == "Enter Share Code..."));
			var redeem = Page<CloudShareRedeemPage>();
			Type(redeem, "Share Code TextWidget", "NOSUCHCODE");
			Click(Find<GuiWidget>(redeem, "Continue Button"));
			Pump(() => Texts(redeem).Contains("Oops! Invalid code."), "the invalid-code message");

			// The redeem dialog is closed before EnterShareCode opens a fresh one.
			DialogWindow.OpenWindows.Last().Close();
			ApplicationController.Instance.EnterShareCode();
			redeem = Page<CloudShareRedeemPage>();
			Type(redeem, "Share Code TextWidget", code);
			Click(Find<GuiWidget>(redeem, "Continue Button"));
			// A valid code switches the library's active container to "Shared With Me".
			Pump(() => ApplicationController.Instance.Library.ActiveContainer is CloudLibraryContainer shared && shared.Name == "Shared With Me", "the shared library");
			var sharedLibrary = ApplicationController.Instance.Library.ActiveContainer;
			sharedLibrary.Load();
			Pump(() => sharedLibrary.Items.Any(i => i.ID == item.Key), "the shared item");
			// An item shared with the user is protected, and Share is disabled for it.
			Assert.True(sharedLibrary.Items.Single().IsProtected);
			Assert.False(ApplicationController.Instance.Library.MenuExtensions.Single(a => a.Title == "Share").IsEnabled(sharedLibrary.Items));
		}

		[Fact]
		public void ShareAndRedeemRefusalsShowThePagesOwnMessages()
		{
			var (user, item, page) = ShareAnItem();
			// Removing the item on the server makes the code request be refused.
			Server.Data.Items.Remove(item.Key);
			Press(page, "Share Code");
			Press(page, "Continue");
			Pump(() => Texts(page).Contains("Oops! You cannot share this item."), "the cannot-share message");

			DialogWindow.OpenWindows.Last().Close();
			// Removing the active session on the server makes the redeem request be refused as
			// expired.
			Server.Data.Sessions.Remove(AuthenticationData.Instance.ActiveSessionKey);
			ApplicationController.Instance.EnterShareCode();
			var redeem = Page<CloudShareRedeemPage>();
			Type(redeem, "Share Code TextWidget", "ANYCODE");
			Click(Find<GuiWidget>(redeem, "Continue Button"));
			Pump(() => Texts(redeem).Contains("Oops! Your session has expired."), "the expired-session message");
		}

		[Fact]
		public void ShareInviteAndRedeemWithNoReplyShowTheConnectionMessage()
		{
			const string noServer = "Sorry! Unable to connect to server. Please try again later.";
			// All three share routes answer 500 here; the finally block clears FailingRoutes
			// because Server.Data is shared by every test.
			lock (Server.Data)
			{
				foreach (string route in new[] { "create-code", "create-invite", "redeem-code" })
				{
					Server.Data.FailingRoutes["/api/1/client/share/" + route] = 500;
				}
			}

			try
			{
				var page = ShareAnItem().Page;
				Press(page, "Share Code");
				Press(page, "Continue");
				Pump(() => Texts(page).Contains(noServer), "the code request's message");

				// A second user and share page are needed because the first page has already shown
				// its error.
				page = ShareAnItem().Page;
				Press(page, "Share with someone");
				Type(page, "Email address", "friend@mail.example");
				Press(page, "Continue");
				Pump(() => Texts(page).Contains(noServer), "the invite's message");

				DialogWindow.OpenWindows.Last().Close();
				ApplicationController.Instance.EnterShareCode();
				var redeem = Page<CloudShareRedeemPage>();
				Type(redeem, "Share Code TextWidget", "ANYCODE");
				Click(Find<GuiWidget>(redeem, "Continue Button"));
				Pump(() => Texts(redeem).Contains(noServer), "the redeem's message");
			}
			finally
			{
				lock (Server.Data)
				{
					Server.Data.FailingRoutes.Clear();
				}
			}
		}

		[Fact]
		public void C16_PermissionCheckAsksTheServiceAndCachesAGrant()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			const string key = CloudServicesPlugin.AutopilotMultiPermission;
			// The user holds only an unrelated permission, so the Autopilot Multi check must come
			// back refused.
			Server.Data.Permissions[user.Name] = new HashSet<string> { "unknown-feature" };
			PermissionCheckRequest.CheckPermission(key);
			PermissionCheckRequest.CheckPermission("unknown-feature");
			// A refusal raises nothing that can be waited for, so the test just lets one second
			// pass before checking.
			var answered = System.DateTime.Now.AddSeconds(1);
			Pump(() => System.DateTime.Now > answered, "the answers");
			Assert.False(PermissionCheckRequest.UserAuthorized(key));
			Assert.False(PermissionCheckRequest.UserAuthorized("unknown-feature"));

			Server.Data.Permissions[user.Name].Add(key);
			PermissionCheckRequest.CheckPermission(key);
			Pump(() => PermissionCheckRequest.UserAuthorized(key), "the grant");
			// Only the grant is cached: exactly one ".bin" file is in the cache folder.
			Assert.Single(Directory.GetFiles(Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "cache"), "*.bin"));

			var other = Start();
			// Starting another user drops the cached grant, and signing in as that user does not
			// bring it back, so a grant belongs to one user.
			Assert.False(PermissionCheckRequest.UserAuthorized(key));
			SignIn(other.Name, other.Password);
			Assert.False(PermissionCheckRequest.UserAuthorized(key));
		}

		[Fact]
		public async Task C17_AutopilotMultiPrintsOnlyWithThePermission()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			var printer = new PrinterConfig(new PrinterSettings { ID = "autopilot-printer" });
			ApplicationController.Instance.ActivePrinters.Add(printer);
			await printer.Bed.LoadContent(new EditContext());
			printer.Connection.CommunicationState = CommunicationStates.Connected;

			var autopilot = (AutopilotMulti)await ApplicationController.Instance.Library.DesignTools["Autopilot Multi"]();
			var part = new Object3D { Name = "part", Mesh = autopilot.Mesh };
			printer.Bed.Scene.Children.Modify(list => list.AddRange(new IObject3D[] { autopilot, part }));
			Pump(() => printer.Connection.TerminalLog.Lines.Contains("AP: Entering State 'WaitingForUserToStartPrinters'"), "the autopilot on the bed");

			Assert.True(autopilot.CenterPartsBeforePrinting);
			autopilot.ValidateAfterClear = true;
			autopilot.Invalidate(InvalidateType.Properties);
			// The property change is stored in user settings under a key built from the printer ID
			// and the property name, with true saved as "1".
			Assert.Equal("1", UserSettings.Instance.get("Autopilot_autopilot-printer_ValidateAfterClear"));

			var buttons = autopilot.GetEditorButtonsData().ToDictionary(b => b.Name);
			buttons["Add to Queue"].Action();
			// Add to Queue moves the bed part into the autopilot, leaving it as the only child.
			Assert.Same(part, autopilot.Children.Single());

			buttons["Start Printing"].Action();
			// Without the permission, Start Printing shows a dialog instead of printing, and the
			// printer stays merely connected.
			Assert.Equal("MatterControl Pro Only", Page<DialogPage>().HeaderText);
			DialogWindow.OpenWindows.Last().Close();
			Assert.Equal(CommunicationStates.Connected, printer.Connection.CommunicationState);

			// Granting the permission on the server and checking it again lets the next Start
			// Printing begin a print.
			Server.Data.Permissions[user.Name] = new HashSet<string> { CloudServicesPlugin.AutopilotMultiPermission };
			PermissionCheckRequest.CheckPermission(CloudServicesPlugin.AutopilotMultiPermission);
			Pump(() => PermissionCheckRequest.UserAuthorized(CloudServicesPlugin.AutopilotMultiPermission), "the permission");
			buttons["Start Printing"].Action();
			Pump(() => printer.Connection.Printing, "the print to start");
			// Starting a print moves the part from the autopilot back onto the bed.
			Assert.Contains(part, printer.Bed.Scene.Children);
			Assert.Empty(autopilot.Children);
		}
	}
}
