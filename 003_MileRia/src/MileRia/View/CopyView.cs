/*
 * Builds a dialog that asks how many copies to make and whether to auto-arrange afterwards, and
 * passes both answers to a caller-supplied callback when OK is clicked. The constructor builds two
 * label-and-input rows and an OK button, stacks them vertically and places them in the window's
 * client area. The button handler reads the current values, invokes OKAction if one is set, and
 * closes the window.
 */
namespace MileRia.View
{
	using System;
	using ZenbeLio.Agg;
	using ZenbeLio.Agg.Font;
	using ZenbeLio.Agg.UI;
	using ZenbeLio.Localizations;
	using ZenbeLio.MatterControl;
	using ZenbeLio.MatterControl.CustomWidgets;
	using ZenbeLio.MatterControl.SlicerConfiguration;
	using MileRia.Widget;

	public class CopyView : MessageWindow
	{
		private RoundedToggleSwitch autoArrangeField;
		private IntField numberField;
		private TextWidget numberLabel;
		private TextWidget autoArrangeLabel;
		private TextButton okButton;
		/// <summary>
		/// Receives the copy count and the auto-arrange flag; it stays null unless a caller assigns
		/// it.
		/// </summary>
		public Action<int, bool> OKAction;

		public CopyView(ThemeConfig theme, GuiWidget parent, double width = 400.0, double height = 200.0) : base(width, height, theme, parent, true)
		{
			// Scales the background alpha values: 240 * 0.8 gives 192 for the title bar, and 250 *
			// 0.8 gives 200 for the client area.
			double mul = 0.8;

			this.TitleBar.BackgroundColor = new Color(200, 200, 200, (int)(240.0 * mul));
			this.ClientArea.BackgroundColor = new Color(20, 20, 20, (int)(250.0 * mul));

			var lightColor = Color.White;
			this.closeButton.BackgroundColor = new Color(255, 255, 255, 240);

			var allWindow = new FlowLayoutWidget(FlowDirection.TopToBottom)
			{
				VAnchor = VAnchor.Fit | VAnchor.Center,
				HAnchor = HAnchor.Fit | HAnchor.Center,
			};

			var numberPanel = new FlowLayoutWidget(FlowDirection.LeftToRight);
			var autoArrangePanel = new FlowLayoutWidget(FlowDirection.LeftToRight);

			this.numberLabel = new TextWidget("Number of copies".Localize(), 0, 0, 12, Justification.Left, new Color(), true, false, new Color(), (TypeFace)null, false)
			{
				AutoExpandBoundsToText = true,
				TextColor = lightColor,
				VAnchor = VAnchor.Center,
				Margin = new BorderDouble(5, 0),
			};

			this.numberField = new IntField(theme);
			// The field is initialized to 0 and then set to 1, so the dialog opens with one copy.
			// ClearUndoHistory runs after that, so the default value starts the field's history.
			this.numberField.Initialize(0);
			this.numberField.IntValue = 1;
			this.numberField.ClearUndoHistory();

			numberPanel.AddChild(this.numberLabel);
			// The field's Content widget, not the field object, is what goes into the layout.
			numberPanel.AddChild(this.numberField.Content);

			this.autoArrangeLabel = new TextWidget("Auto arrange after copying".Localize(), 0, 0, 12, Justification.Left, new Color(), true, false, new Color(), (TypeFace)null, false)
			{
				TextColor = lightColor,
				VAnchor = VAnchor.Center,
				Margin = new BorderDouble(5, 0),
			};

			// Starts checked, so auto-arrange is on unless the user turns it off.
			this.autoArrangeField = new RoundedToggleSwitch(theme)
			{
				Checked = true,
				inactiveBarColor = theme.Shade,
				activeBarColor = new Color(theme.PrimaryAccentColor),
			};

			autoArrangePanel.AddChild(this.autoArrangeLabel);
			autoArrangePanel.AddChild(this.autoArrangeField);

			this.okButton = new TextButton("OK".Localize(), theme, -1.0)
			{
				VAnchor = VAnchor.Absolute,
				HAnchor = HAnchor.Center,
				Width = 150,
				Margin = new BorderDouble(0, 4),
				BackgroundColor = lightColor,
				HoverColor = new Color(230, 230, 250, 240),
				MouseDownColor = new Color(230, 230, 250, 190),
			};

			okButton.Click += (s, e) =>
			{
				// Reads both values when the button is clicked, so the callback gets whatever the
				// user last entered.
				this.OKAction?.Invoke(this.numberField.IntValue, this.autoArrangeField.Checked);
				// Runs after the callback returns, and also runs when OKAction is null.
				this.CloseView();
			};

			allWindow.AddChild(numberPanel);
			allWindow.AddChild(autoArrangePanel);
			allWindow.AddChild(this.okButton);

			// The stack's Fit and Center anchors keep it sized to its contents and centered in the
			// client area.
			this.ClientArea.AddChild(allWindow);
		}
	}
}
