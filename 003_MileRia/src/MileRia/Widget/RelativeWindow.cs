/*
 * Places a window next to an anchor widget, inside the last SystemWindow found among that widget's
 * ancestors. By default the window hangs just below the anchor. If there is too little room below,
 * it is cut down to a scrollable height, or flipped above the anchor when even that room is tiny.
 * Content is meant to go through AddContentChild into an inner ScrollableWidget.
 * RecalculatePosition does all placement and ignores nested calls. It makes the scroll-or-flip
 * decision only once, on its first run that has an attached anchor. The close button only hides
 * and unfocuses the window, so it can be shown again with its content.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using System;
using ZenbeLio.VectorMath;
using System.Linq;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;

namespace MileRia.Widget
{
    public class RelativeWindow : WindowWidget
    {
        protected GuiWidget widgetRelativeTo;
        public SystemWindow windowToAddTo;
        Direction direction;
        bool alignToRightEdge;
        public IconButton closeButton;
        private ScrollableWidget scrollingWindow;
        bool centerX;
        /// <summary>
        /// This is nonzero while RecalculatePosition is running, so any nested call made during
        /// that run returns without doing anything.
        /// </summary>
        int recursCount = 0;

        public TextWidget TitleText { get; private set; }

        public string Title
        {
            get
            {
                return TitleText.Text;
            }
            set
            {
                TitleText.Text = value;
            }
        }

        public double Opacity
        {
            set
            {
                TitleBar.BackgroundColor = new Color(210, 210, 240, (int)(245 * value));
                ClientArea.BackgroundColor = new Color(245, 245, 245, (int)(250 * value));
                WindowBorderColor = new Color(170, 170, 175, (int)(255 * value));
            }
        }
        
        public RelativeWindow(Vector2 size, GuiWidget widgetRelativeTo, ThemeConfig theme, bool centerX = false)
            : this(size.X, size.Y, widgetRelativeTo, theme, centerX)
        {
        }

        /// <summary>
        /// This is a one-shot flag. After the first real positioning pass, the direction and any
        /// scroll sizing stay fixed for the life of the window.
        /// </summary>
        bool checkIfNeedScrollBar = true;

        public RelativeWindow(double width, double height, GuiWidget widgetRelativeTo, ThemeConfig theme, bool centerX = false) :
            base(width, height)
        {
            this.widgetRelativeTo = widgetRelativeTo;
            // Screen placement and the right-edge overflow test both use this window's Width.
            windowToAddTo = widgetRelativeTo.Parents<SystemWindow>().LastOrDefault();
            direction = Direction.Down;
            this.centerX = centerX;
            Opacity = .98;
            
            closeButton = new IconButton(StaticData.Instance.LoadIcon("close.png", 16, 16, theme.InvertIcons), theme)
            {
                HAnchor = HAnchor.Right,
            };
            closeButton.Click += (s, e) =>
            {
                Unfocus();
                // Hiding instead of closing keeps the window and its children alive.
                this.Visible = false;
            };

            TitleText = new TextWidget("")
            {
                HAnchor = HAnchor.Left,
                VAnchor = VAnchor.Center,
                PointSize = theme.FontSize9,
                Margin = new BorderDouble(5, 0),
                AutoExpandBoundsToText = true,
                TextColor = new Color(theme.TextColor, 190)
            };
            TitleBar.AddChild(TitleText);

            TitleBar.AddChild(closeButton);
            scrollingWindow = new ScrollableWidget(true) { HAnchor = HAnchor.Stretch, VAnchor = VAnchor.Stretch };
            ClientArea.AddChild(scrollingWindow);
            // An anchor that has no parent yet, or no SystemWindow above it, makes this call do
            // nothing. In that case checkIfNeedScrollBar stays true for a later call.
            RecalculatePosition(null, null);
        }

        /// <summary>
        /// Once the title bar and client area exist, content goes into the scroller. Otherwise it
        /// falls back to the window's own AddChild.
        /// </summary>
        public GuiWidget AddContentChild(GuiWidget childToAdd, int indexInChildrenList = -1)
        {
            if (this.TitleBar != null
                && this.ClientArea != null)
            {
                return scrollingWindow.AddChild(childToAdd, indexInChildrenList);
            }
            return AddChild(childToAdd, indexInChildrenList);
        }

        public void RecalculatePosition(object sender, EventArgs e)
        {
            if (recursCount == 0
                && widgetRelativeTo != null
                && widgetRelativeTo.Parent != null
                && windowToAddTo != null)
            {
                recursCount++;
                double parentWidth = windowToAddTo.Width;
                Vector2 relativeUnderPosition;
                // This is the anchor's bottom-left corner in screen space, used for left-aligned
                // placement.
                Vector2 screenItemLocation = widgetRelativeTo.Parent.TransformToScreenSpace(widgetRelativeTo.Position);

                // Calculate position without moving to the far left
                Vector2 relativeLocation = widgetRelativeTo.Position;
                relativeLocation += new Vector2(0, 0);

                // Move the widget to the left by its width
                relativeLocation -= new Vector2(this.Width, 0);

                // Move the widget to the right by widgetRelative width
                relativeLocation += new Vector2(widgetRelativeTo.LocalBounds.Width - 0, 0);

                // The x computed above makes the window's right edge line up with the anchor's
                // right edge. For example, an anchor at x 500 that is 40 wide and a window 200
                // wide give 500 - 200 + 40 = 340, so the window spans 340 to 540.
                Vector2 innerLocalPosition = widgetRelativeTo.Parent.TransformToScreenSpace(relativeLocation);

                // Right alignment is used when left alignment would run past the SystemWindow's
                // width. For example, an anchor at screen x 700 with a window 200 wide in an
                // 800-wide window gives 900 > 800, so the window is right-aligned.
                if ((alignToRightEdge && innerLocalPosition.X >= 0)
                    || screenItemLocation.X + this.Width > parentWidth)
                {
                    relativeUnderPosition = innerLocalPosition;
                }
                else
                {
                    relativeUnderPosition = screenItemLocation;
                }

                if (checkIfNeedScrollBar)
                {
                    // If more room than this threshold is left below the anchor, the window
                    // shrinks and scrolls. With less room, it opens upward instead.
                    double maxHeight = 50 * GuiWidget.DeviceScale;
                    if (direction == Direction.Down)
                    {
                        // Y grows upward here, since placing below subtracts Height. For example,
                        // an anchor at y 120 with a window 300 tall gives 120 - 300 < 0. Because
                        // 120 > 50, the scroller is set to 115. An anchor at y 30 flips the window
                        // to Up.
                        if (relativeUnderPosition.Y - this.LocalBounds.Height < 0)
                        {
                            if (relativeUnderPosition.Y > maxHeight)
                            {
                                MakeMenuHaveScroll(relativeUnderPosition.Y - 5);
                            }
                            else
                            {
                                direction = Direction.Up;
                            }
                        }
                    }
                    else
                    {
                        SystemWindow systemWindow = widgetRelativeTo.Parents<SystemWindow>().FirstOrDefault();
                        if (relativeUnderPosition.Y + this.LocalBounds.Height > systemWindow.Height)
                        {
                            MakeMenuHaveScroll(relativeUnderPosition.Y - 5);
                        }
                    }
                    checkIfNeedScrollBar = false;
                }

                switch (direction)
                {
                    case Direction.Down:
                        if (centerX)
                        {
                            var left = Math.Max(0, (parentWidth - this.Width) / 2);
                            // Down puts the window's top edge on the anchor's bottom edge by
                            // moving it down by its own Height. With centerX, x is centered across
                            // the SystemWindow and clamped at 0.
                            this.Position = new ZenbeLio.VectorMath.Vector2(left, relativeUnderPosition.Y) + new ZenbeLio.VectorMath.Vector2(0, -Height);
                        }
                        else
                        {
                            this.Position = relativeUnderPosition + new ZenbeLio.VectorMath.Vector2(0, -Height);
                        }
                        break;

                    case Direction.Up:
                        if (centerX)
                        {
                            var left = Math.Max(0, (parentWidth - this.Width) / 2);
                            // Up puts the window's bottom edge on the anchor's top edge by moving
                            // it up by the anchor's Height.
                            this.Position = new ZenbeLio.VectorMath.Vector2(left, relativeUnderPosition.Y) + new ZenbeLio.VectorMath.Vector2(0, widgetRelativeTo.Height);
                        }
                        else
                        {
                            this.Position = relativeUnderPosition + new ZenbeLio.VectorMath.Vector2(0, widgetRelativeTo.Height);
                        }
                        break;

                    default:
                        // Only Down and Up are handled. Any other direction throws.
                        throw new NotImplementedException();
                }
                recursCount--;
            }
        }

        internal void MakeMenuHaveScroll(double maxHeight)
        {
            // Before the scrolling container is made, the size is left unchanged.
            if (scrollingWindow == null)
            {
                return;
            }

            // Absolute anchoring lets the fixed height below take effect instead of stretching to
            // the client area.
            scrollingWindow.VAnchor = VAnchor.Absolute;
            scrollingWindow.Height = maxHeight;
            // The minimum width is the current window width plus 15, and the window then takes the
            // scroller's resulting width.
            scrollingWindow.MinimumSize = new Vector2(this.Width + 15, 0);

            Width = scrollingWindow.Width;
            Height = maxHeight;

            // The scroll area fits its content, so it can be taller than the fixed viewport and
            // scroll within it.
            scrollingWindow.ScrollArea.VAnchor = VAnchor.Fit;
        }
    }
}
