using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WebServices;
using Xunit;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.Plugins.AuthenticationPlugin;
using ZenbeLio.MatterControl.Plugins.CloudServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudPlugin.Tests
{
	/// <summary>
	/// The host's part, once for all tests: a temp user data folder, the web-services stand-in on a
	/// free loopback port (MCWS_BASE_URL), both plug-ins initialized and the top bar raised.
	/// </summary>
	public static class CloudHost
	{
		private static int nextUser;

		static CloudHost()
		{
			ApplicationDataStorage.ApplicationUserDataPath = Directory.CreateTempSubdirectory("cloud-plugin-tests-").FullName;
			Server = WebServicesStandIn.Start(0);
			Environment.SetEnvironmentVariable("MCWS_BASE_URL", Server.BaseUrl);
			new AuthenticationPlugin().Initialize();
			new CloudServicesPlugin().Initialize();
			ApplicationController.Instance.OnApplicationTopBarCreated(TopBar);
		}

		public static WebServicesStandIn Server { get; }

		public static GuiWidget TopBar { get; } = new GuiWidget();

		/// <summary>Signs out, closes the dialogs and removes the printers; returns a new user of the stand-in.</summary>
		public static (string Name, string Email, string Password) Start()
		{
			foreach (var window in DialogWindow.OpenWindows)
			{
				window.Close();
			}

			ApplicationController.Instance.ActivePrinters.Clear();
			if (AuthenticationData.Instance.ActiveSessionKey != null)
			{
				AuthenticationData.Instance.ClearActiveSession();
				ApplicationController.Instance.ReloadAll();
			}

			Pump(() => Find<GuiWidget>(TopBar, "Authentication Sign In") != null, "the sign-in button");
			string name = "user" + Interlocked.Increment(ref nextUser);
			Server.AddUser(name, name + "@mail.example", "secret-" + name);
			return (name, name + "@mail.example", "secret-" + name);
		}

		public static void Pump(Func<bool> until, string what, int timeoutMs = 15000)
		{
			var timer = Stopwatch.StartNew();
			while (!until())
			{
				Assert.True(timer.ElapsedMilliseconds < timeoutMs, "Timed out waiting for " + what);
				UiThread.InvokePendingActions();
				Thread.Sleep(10);
			}
		}

		public static T Find<T>(GuiWidget widget, string name) where T : GuiWidget
		{
			return All(widget).OfType<T>().FirstOrDefault(w => w.Name == name);
		}

		public static IEnumerable<GuiWidget> All(GuiWidget widget)
		{
			return new[] { widget }.Concat(widget.Children.ToArray().SelectMany(All));
		}

		/// <summary>The page of the newest open dialog once it is a T.</summary>
		public static T Page<T>() where T : DialogPage
		{
			Pump(() => DialogWindow.OpenWindows.LastOrDefault()?.ActivePage is T, typeof(T).Name);
			return (T)DialogWindow.OpenWindows.Last().ActivePage;
		}

		/// <summary>Types into the field of that name or placeholder text.</summary>
		public static void Type(DialogPage page, string field, string text)
		{
			All(page).OfType<MHTextEditWidget>().First(f => f.Name == field || f.MessageWhenEmpty == field).ActualTextEditWidget.Type(text);
		}

		/// <summary>Clicks the visible button or link with that text.</summary>
		public static void Press(GuiWidget page, string text)
		{
			Click(All(page).First(w => w.Text == text && w.Visible && !(w is TextWidget)));
		}

		public static void Click(GuiWidget widget)
		{
			widget.InvokeClick();
			UiThread.InvokePendingActions();
		}

		/// <summary>Opens the sign-in form from the top bar's button.</summary>
		public static SignInToAccountForm OpenSignIn()
		{
			Click(Find<GuiWidget>(TopBar, "Authentication Sign In"));
			return Page<SignInToAccountForm>();
		}

		/// <summary>
		/// Signs in through the top bar and the form, waits until the sign-in is complete and closes
		/// the page it ends on (none while a printer is open).
		/// </summary>
		public static void SignIn(string user, string password)
		{
			var form = OpenSignIn();
			Type(form, "Sign In User Name Edit", user);
			Type(form, "Sign In Password Edit", password);
			Click(Find<GuiWidget>(form, "Sign In Button"));
			Pump(() => AuthenticationData.Instance.ActiveSessionKey != null
				&& !(DialogWindow.OpenWindows.LastOrDefault()?.ActivePage is SignInToAccountForm or SyncingPrintersPage), "the sign-in to complete");
			Pump(() => Find<TextWidget>(TopBar, "Authenticated Username")?.Text == AuthenticationData.Instance.ActiveSessionUsername, "the user's name in the top bar");
			DialogWindow.OpenWindows.LastOrDefault()?.Close();
		}

		/// <summary>What the services status widget in the top bar shows.</summary>
		public static string ServicesStatus()
		{
			return All(TopBar).OfType<AuthStatusWidget>().SingleOrDefault()?.ToolTipText;
		}

		public static string ErrorText(GuiWidget page)
		{
			return string.Join("|", All(page).OfType<WrappedTextWidget>().Where(w => w.Visible && w.Text != "").Select(w => w.Text));
		}
	}
}
