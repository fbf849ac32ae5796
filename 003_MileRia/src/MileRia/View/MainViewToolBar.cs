/*
 * A horizontal main-window toolbar that builds a row of icon buttons and forwards each button's
 * click to a public event field, so the owning view wires up behaviour without touching the
 * buttons. The constructor fixes the bar height and hides the overflow button, creates every
 * button in AddToolButton, subscribes to language changes, and then sets tooltips through
 * Translate. Because Translate writes to every button property, it only works once AddToolButton
 * has run. The button properties stay readable from outside so callers can change state such as
 * Enabled after construction.
 */
using System;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using MileRia.Util;
using MileRia.Setting;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.VectorMath;
namespace MileRia.View
{
	public class MainViewToolBar:OverflowBar
	{
        #region public function
        /// <summary>
        /// Each field stays null until a caller assigns a handler; the button click lambdas use
        /// null-conditional invokes, so a click with no handler does nothing.
        /// </summary>
        public EventHandler<MouseEventArgs> ConnectEvent = null;
        public EventHandler<MouseEventArgs> WifiClickEvent = null;
        public EventHandler<MouseEventArgs> SaveEvent = null;
        public EventHandler<MouseEventArgs> OpenEvent = null;
        public EventHandler<MouseEventArgs> ExportEvent = null;
        public EventHandler<MouseEventArgs> RedoEvent = null;
        public EventHandler<MouseEventArgs> UndoEvent = null;
        public EventHandler<MouseEventArgs> SliceEvent = null;
        public EventHandler<MouseEventArgs> SliceSettingEvent = null;

        public MainViewToolBar(ThemeConfig theme):base(theme)
        {
            // An absolute VAnchor makes the action area keep the fixed 34 height instead of sizing
            // to its children.
            ActionArea.VAnchor = VAnchor.Absolute;
            ActionArea.Height = 34;
            // With the overflow button hidden, buttons that do not fit are not reachable through
            // an overflow menu.
            this.OverflowButton.Visible = false;
			Margin = new BorderDouble(0);
			Padding = new BorderDouble(0);

            this.theme = theme;
            // Buttons must exist before Translate below, which sets text on each of them and would
            // throw on a null property.
            this.AddToolButton();

			// The handler is attached to a shared instance, so it is detached when the toolbar
			// closes.
			LanguageWSelector.Instance.LanguageChanged += Translate;
			Closed += (s, e) => LanguageWSelector.Instance.LanguageChanged -= Translate;
			// Sets the initial tooltips in the current language; later changes arrive through
			// LanguageChanged.
			this.Translate();
		}

        public IconButton SerialButton
        {
            get;
            private set;
        }

		public IconButton WifiButton
		{
			get;
			private set;
		}

		public IconButton SaveButton
        {
            get;
            private set;
        }

        public PopupMenuButton OpenButton
        {
            get;
            private set;
        }

        public IconButton UndoButton
        {
            get;
            private set;
        }

        public IconButton RedoButton
        {
            get;
            private set;
        }

        public TextIconButton SliceButton
        {
            get;
            private set;
        }

        public IconButton SliceSettingButton
        {
            get;
            private set;
        }

        /// <summary>
        /// Rewrites only tooltips and the slice label, so calling it repeatedly is harmless; it
        /// throws if any button property is still null.
        /// </summary>
        public void Translate()
        {
            SerialButton.ToolTipText = "Serial Connection".Localize();
            WifiButton.ToolTipText = "WiFi Connection".Localize();
            OpenButton.ToolTipText = "Open File".Localize();
            SaveButton.ToolTipText = "Save".Localize();
            UndoButton.ToolTipText = "Undo".Localize();
            RedoButton.ToolTipText = "Redo".Localize();
            // The slice button shows its label as text rather than a tooltip, so its text is
            // refreshed here in addition to the localized text given at creation.
            SliceButton.Text = "Slice".Localize();
            SliceSettingButton.ToolTipText = "Slicing Settings".Localize();
        }
        #endregion
        #region private function
        private readonly ThemeConfig theme;

        /// <summary>
        /// Children are added in this order: serial, WiFi, save, open, undo, redo, a separator,
        /// slice, then slice settings. Each icon is fetched with the same theme and a size argument
        /// of 32.
        /// </summary>
        private void AddToolButton()
        {
            SerialButton = new IconButton(MileRia.Util.RalvonorImage.GetIcon("usb_connect", theme, 32), theme)
            {
                Margin = theme.ButtonSpacing,
                Name = "Serial Connect Button"
            };
            SerialButton.Click += (s, e) =>
            {
                ConnectEvent?.Invoke(s, e);
            };
            this.AddChild(SerialButton);

			WifiButton = new IconButton(MileRia.Util.RalvonorImage.GetIcon("wifi", theme, 32), theme)
			{
				Margin = theme.ButtonSpacing,
				Name = "WiFi Connect Button"
			};
			WifiButton.Click += (s, e) =>
			{
				WifiClickEvent?.Invoke(s, e);
			};
			this.AddChild(WifiButton);


			// Save starts disabled and nothing in this class enables it, so the owner must set
			// SaveButton.Enabled when there is something to save.
			SaveButton = new IconButton(MileRia.Util.RalvonorImage.GetIcon("save", theme, 32), theme)
			{
                Margin = theme.ButtonSpacing,
                Name = "Save Button",
                Enabled = false,
            };
            SaveButton.Click += (s, e) =>
            {
                SaveEvent?.Invoke(s, e);
            };
            this.AddChild(SaveButton);

            // Unlike the others this is a popup menu button drawn with an arrow, but its Click is
            // still forwarded to OpenEvent like a plain button.
            OpenButton = new PopupMenuButton(MileRia.Util.RalvonorImage.GetIcon("open_folder", theme, 32), theme)
            {
                Name = "Open Menu",
                Enabled = true,
                Margin = theme.ButtonSpacing,
                VAnchor = VAnchor.Center,
                DrawArrow = true,
                
            };
            OpenButton.Click += (s, e) =>
            {
                OpenEvent?.Invoke(s, e);
            };
            this.AddChild(OpenButton);

            UndoButton = new IconButton(MileRia.Util.RalvonorImage.GetIcon("undo", theme, 32), theme)
            {
                Margin = theme.ButtonSpacing,
                Name = "Undo Button",
            };
            UndoButton.Click += (s, e) =>
            {
                UndoEvent?.Invoke(s, e);
            };
            this.AddChild(UndoButton);

            RedoButton = new IconButton(MileRia.Util.RalvonorImage.GetIcon("redo", theme, 32), theme)
            {
                Margin = theme.ButtonSpacing,
                Name = "Redo Button",
            };
            RedoButton.Click += (s, e) =>
            {
                RedoEvent?.Invoke(s, e);
            };
            this.AddChild(RedoButton);

            // The separator takes the theme button height so it lines up with the icon buttons
            // between the edit group and the slice group.
            this.AddChild(new ToolbarSeparator(theme.GetBorderColor(50), theme.SeparatorMargin)
            {
                VAnchor = VAnchor.Absolute,
                Height = theme.ButtonHeight,
            });

            SliceButton = new TextIconButton("Slice".Localize(), MileRia.Util.RalvonorImage.GetIcon("slice", theme, 32), theme)
            {
                Name = "Slice button"
            };
            // These colours are set before the primary action style is applied to the same button.
            SliceButton.MouseDownColor = theme.ToolbarButtonDown;
            SliceButton.NormalBackColor = theme.ToolbarButtonBackground;
            SliceButton.Click += (s, e) =>
            {
                SliceEvent?.Invoke(s, e);
            };
            theme.ApplyPrimaryActionStyle(SliceButton);
            this.AddChild(SliceButton);

            SliceSettingButton = new IconButton(MileRia.Util.RalvonorImage.GetIcon("slice_setting", theme, 32), theme)
            {
                Margin = theme.ButtonSpacing,
                Name = "Slice Setting Button",
            };
            SliceSettingButton.Click += (s, e) =>
            {
                SliceSettingEvent?.Invoke(s, e);
            };
            this.AddChild(SliceSettingButton);
           // The background colour is set last, after all children have been added.
           this.BackgroundColor = new Color(244, 244, 244);
        }


        #endregion
    }
}
