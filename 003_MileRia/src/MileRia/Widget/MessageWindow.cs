/*
 * Shows a fixed-size window with a close button in its title bar. When centering is on, the window
 * centers itself within a given parent. It centers once on construction and again each time the
 * parent's size changes, until the window closes. Closing is queued to run when the UI thread is
 * idle. Opacity scales the alpha of the title bar, client area and border colors.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;
using ZenbeLio.VectorMath;
using System;
using System.Linq;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl;

namespace MileRia.Widget
{
    public class MessageWindow : WindowWidget
    {
        public IconButton closeButton;
        bool centerPostition;

        public double Opacity
        {
            set
            {
                // Each alpha is its base value times the factor, truncated to int. For example,
                // the constructor's 0.96 gives a title bar alpha of (int)(245 * 0.96) = 235, a
                // client area alpha of 240 and a border alpha of 244.
                TitleBar.BackgroundColor = new Color(210, 210, 210, (int)(245 * value));
                ClientArea.BackgroundColor = new Color(245, 245, 245, (int)(250 * value));
                WindowBorderColor = new Color(170, 170, 175, (int)(255 * value));
            }
        }
        
        public MessageWindow(double width, double height, ThemeConfig theme, GuiWidget parent, bool centerPostition = true) : base(new RectangleDouble(0, 0, width, height))
        {
            Opacity = .96;

            closeButton = new IconButton(StaticData.Instance.LoadIcon("close.png", 16, 16, theme.InvertIcons), theme)
            {
                HAnchor = HAnchor.Right,
            };
            closeButton.Click += (s, e) =>
            {
                CloseView();
            };
            TitleBar.AddChild(closeButton);

            // This must be stored before the UpdatePosition call below, which reads it.
            this.centerPostition = centerPostition;
            EventHandler parentSizeChanged = (s, e) =>
            {
                UpdatePosition(parent);
            };
            parent.SizeChanged += parentSizeChanged;
            // A closed window no longer follows its parent.
            Closed += (s, e) => parent.SizeChanged -= parentSizeChanged;
            UpdatePosition(parent);
        }

        public void CloseView()
        {
            // The close is queued to run on the UI thread's idle callback rather than during this
            // call.
            UiThread.RunOnIdle(() =>
            {
                this.Close();
            });
        }

        public void UpdatePosition(GuiWidget parent)
        {
            // When centering is off, the window keeps whatever Position it already has.
            if (centerPostition)
            {
                // Math.Max clamps the offset so a window larger than its parent sits at 0 rather
                // than at a negative offset. For example, a parent 800 wide and a window 300 wide
                // give left = 250, while a window 1000 wide gives 0.
                var left = Math.Max(0, (parent.Width - this.Width) / 2);
                var top = Math.Max(0, (parent.Height - this.Height) / 2);
                this.Position = new ZenbeLio.VectorMath.Vector2(left, top);
            }
        }
    }
}
