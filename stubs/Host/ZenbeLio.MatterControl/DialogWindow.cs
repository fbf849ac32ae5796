// Plain stand-in for the host application's DialogWindow: a window showing one DialogPage at a time; the open windows are listed.
using System;
using System.Collections.Generic;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl
{
	public class DialogWindow : GuiWidget
	{
		private static readonly List<DialogWindow> openWindows = new List<DialogWindow>();

		/// <summary>The windows shown and not yet closed, the newest last.</summary>
		public static IReadOnlyList<DialogWindow> OpenWindows
		{
			get
			{
				lock (openWindows)
				{
					return openWindows.ToArray();
				}
			}
		}

		public DialogPage ActivePage { get; private set; }

		public static DialogWindow Show(DialogPage dialogPage)
		{
			var window = new DialogWindow();
			lock (openWindows)
			{
				openWindows.Add(window);
			}

			window.ChangeToPage(dialogPage);
			return window;
		}

		public void ChangeToPage(DialogPage pageToChangeTo)
		{
			ActivePage?.Close();
			ActivePage = pageToChangeTo;
			pageToChangeTo.DialogWindow = this;
			Text = pageToChangeTo.WindowTitle;
			AddChild(pageToChangeTo);
		}

		public override void OnClosed(EventArgs e)
		{
			lock (openWindows)
			{
				openWindows.Remove(this);
			}

			base.OnClosed(e);
		}
	}
}
