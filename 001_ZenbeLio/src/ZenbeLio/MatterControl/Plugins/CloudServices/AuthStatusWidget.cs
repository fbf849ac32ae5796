/*
 * Shows a small icon and text label that report the cloud service connection state, refreshed on
 * the UI thread by a repeating interval that is cleared when the widget closes.
 * GetConnectionStatus folds session validity, the connected flag and the socket status into one of
 * four states. ConnectionStatusMessage turns that state into localized text.
 * RefreshControlVisibility uses both to pick the icon, label and tooltip. The offline and limited
 * icons are built lazily by drawing an overlay icon onto a copy of the connected icon, then cached
 * in fields.
 */
using System;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class AuthStatusWidget : FlowLayoutWidget
	{
		private TextWidget textWidget;
		private ThemeConfig theme;
		private ImageBuffer connectedImage;
		private ImageBuffer offlineImage;
		private ImageBuffer limitedConnectivityImage;
		private ImageWidget imageWidget;
		private RunningInterval runningInterval;

		public enum ConnectionStatus
		{
			Disconnected,
			LimitedConnectivity,
			Connected,
			RetryLogin,
		}

		public AuthStatusWidget()
			: base(FlowDirection.LeftToRight)
		{
			this.HAnchor = HAnchor.Absolute;
			this.VAnchor = VAnchor.Center;
			this.Height = 9;
			this.Width = 9;

			this.theme = AppContext.Theme;

			// Loaded once at 16x16; it is shown for Connected and is also the base copied by
			// BuildStatusImage, so it must exist before any refresh runs.
			this.connectedImage = StaticData.Instance.LoadIcon("web.png", 16, 16);
			this.AddChild(this.imageWidget = new ImageWidget(connectedImage)
			{
				VAnchor = VAnchor.Center,
			});

			this.AddChild(this.textWidget = new TextWidget("", 0, 0, theme.FontSize8, textColor: theme.TextColor)
			{
				VAnchor = VAnchor.Center,
				HAnchor = HAnchor.Stretch,
				Margin = new BorderDouble(4, 0),
				AutoExpandBoundsToText = true,
				EllipsisIfClipped = true,
			});

			// The label stays empty until the first tick fires; the handle is kept so OnClosed can
			// stop the callback.
			runningInterval = UiThread.SetInterval(RefreshControlVisibility, 2);
		}

		/// <summary>
		/// The socket status is checked only when the session is both valid and connected: socket
		/// Disconnected gives LimitedConnectivity, Connected gives Connected, and any other value
		/// throws. Otherwise a "CredentialsInvalid" user setting of exactly "true" gives
		/// RetryLogin, and anything else gives Disconnected.
		/// </summary>
		public static ConnectionStatus GetConnectionStatus()
		{
			if (AuthenticationData.Instance.ClientAuthenticatedSessionValid
				&& AuthenticationData.Instance.IsConnected)
			{
				switch (AuthenticationPlugin.SockteerStatus)
				{
					case SocketeerStatus.Disconnected:
						return ConnectionStatus.LimitedConnectivity;

					case SocketeerStatus.Connected:
						return ConnectionStatus.Connected;

					default:
						throw new NotImplementedException();
				}
			}
			else if (UserSettings.Instance.get("CredentialsInvalid") == "true")
			{
				return ConnectionStatus.RetryLogin;
			}

			return ConnectionStatus.Disconnected;
		}

		public static string ConnectionStatusMessage(ConnectionStatus connectionStatus)
		{
			switch (connectionStatus)
			{
				case ConnectionStatus.Disconnected:
					return "Disconnected".Localize();

				case ConnectionStatus.LimitedConnectivity:
					return "Limited Connectivity".Localize();

				case ConnectionStatus.Connected:
					return "Connected".Localize();

				case ConnectionStatus.RetryLogin:
					return "Retry Login".Localize();

				default:
					// Reached only for values outside the four declared states.
					return "";
			}
		}

		internal void RefreshControlVisibility()
		{
			var status = AuthStatusWidget.GetConnectionStatus();

			switch (status)
			{
				case ConnectionStatus.Disconnected:
				// RetryLogin reuses the offline icon, so only the text tells it apart from
				// Disconnected.
				case ConnectionStatus.RetryLogin:
					// The image is built on first need and reused on every later tick.
					if (offlineImage == null)
					{
						offlineImage = BuildStatusImage("web_offline.png");
					}
					this.imageWidget.Image = offlineImage;
					break;

				case ConnectionStatus.LimitedConnectivity:
					if (limitedConnectivityImage == null)
					{
						limitedConnectivityImage = BuildStatusImage("web_limited.png");
					}
					this.imageWidget.Image = limitedConnectivityImage;
					break;

				case ConnectionStatus.Connected:
					this.imageWidget.Image = connectedImage;
					break;

				default:
					throw new NotImplementedException();
			}

			var statusMessage = ConnectionStatusMessage(status);

			this.textWidget.Text = statusMessage;
			this.ToolTipText = "Services".Localize() + ": " + statusMessage;
		}

		/// <summary>
		/// Copies the connected icon and renders the status icon over it at the origin, so the
		/// overlay sits on top of the base image; premultiplying comes after drawing.
		/// </summary>
		private ImageBuffer BuildStatusImage(string statusImagePath)
		{
			var image = new ImageBuffer(connectedImage);

			var statusBuffer = StaticData.Instance.LoadIcon(statusImagePath, 16, 16);

			image.NewGraphics2D().Render(statusBuffer, 0, 0);
			image.SetPreMultiply();

			return image;
		}

		public override void OnClosed(EventArgs e)
		{
			// Clearing the interval before the base close stops refresh callbacks from touching a
			// closed widget.
			UiThread.ClearInterval(runningInterval);

			base.OnClosed(e);
		}
	}
}
