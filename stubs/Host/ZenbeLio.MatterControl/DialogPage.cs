// Plain stand-in for the host application's DialogPage: a page of a DialogWindow with a header, a content row and a row of action buttons.
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.CustomWidgets;

namespace ZenbeLio.MatterControl
{
	public class DialogPage : FlowLayoutWidget
	{
		protected ThemeConfig theme;

		protected FlowLayoutWidget contentRow;

		protected FlowLayoutWidget headerRow;

		private readonly FlowLayoutWidget footerRow;

		private readonly GuiWidget cancelButton;

		public DialogPage(string cancelButtonText = null, bool useOverflowBar = false)
			: base(FlowDirection.TopToBottom)
		{
			theme = ApplicationController.Instance.Theme;
			AddChild(headerRow = new FlowLayoutWidget());
			AddChild(contentRow = new FlowLayoutWidget(FlowDirection.TopToBottom));
			AddChild(footerRow = new FlowLayoutWidget());
			cancelButton = theme.CreateDialogButton(cancelButtonText ?? "Cancel".Localize());
			cancelButton.Name = "Cancel Wizard Button";
			cancelButton.Click += (s, e) => UiThread.RunOnIdle(() => DialogWindow?.Close());
			footerRow.AddChild(cancelButton);
		}

		public DialogWindow DialogWindow { get; set; }

		public string WindowTitle { get; set; }

		public ZenbeLio.VectorMath.Vector2 WindowSize { get; set; }

		public string HeaderText { get; set; }

		public void AddPageAction(GuiWidget button, bool highlightFirstAction = true)
		{
			footerRow.AddChild(button, footerRow.Children.Count - 1);
		}

		public void HideCancelButton()
		{
			cancelButton.Visible = false;
		}
	}
}
