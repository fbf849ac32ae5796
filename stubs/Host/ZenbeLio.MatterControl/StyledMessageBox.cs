// Plain stand-in for the host application's StyledMessageBox: a DialogWindow with the message and its buttons; a button closes it and answers the callback.
using System;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;

namespace ZenbeLio.MatterControl
{
	public static class StyledMessageBox
	{
		public enum MessageType
		{
			OK, YES_NO
		}

		public static DialogWindow ShowMessageBox(string message, string caption, MessageType messageType = MessageType.OK, string yesOk = "", string noCancel = "")
		{
			return ShowMessageBox(null, message, caption, messageType, yesOk, noCancel);
		}

		public static DialogWindow ShowMessageBox(Action<bool> callback, string message, string caption, MessageType messageType = MessageType.OK, string yesOk = "", string noCancel = "")
		{
			var page = new DialogPage(string.IsNullOrEmpty(noCancel) ? "Cancel".Localize() : noCancel)
			{
				WindowTitle = caption,
				HeaderText = caption,
			};
			page.AddChild(new WrappedTextWidget(message) { Name = "Message Box Text" }, 0);

			var yesButton = ApplicationController.Instance.Theme.CreateDialogButton(string.IsNullOrEmpty(yesOk) ? "Ok".Localize() : yesOk);
			yesButton.Name = "Yes Button";
			page.AddPageAction(yesButton);
			if (messageType != MessageType.YES_NO)
			{
				page.HideCancelButton();
			}

			var window = DialogWindow.Show(page);
			bool answered = false;
			yesButton.Click += (s, e) =>
			{
				answered = true;
				window.Close();
				callback?.Invoke(true);
			};
			window.Closed += (s, e) =>
			{
				if (!answered)
				{
					answered = true;
					callback?.Invoke(false);
				}
			};

			return window;
		}
	}
}
