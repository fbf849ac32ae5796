/*
 * A centred, semi-transparent panel that stacks a progress bar, a message line and a Close button
 * vertically. Callers push updates through UpdateProgress, and visibility is toggled by Show and
 * Hide. The Close button raises CloseEvent and then hides the panel itself.
 */
using System;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.VectorMath;

namespace MileRia.View
{
    public class ProgressMessageWidget:FlowLayoutWidget
    {
        private ThemeConfig theme;
        public TextEditWidget textWidget;
        public ZenbeLio.Agg.UI.ProgressBar progressBar;
        public ZenbeLio.MatterControl.CustomWidgets.TextButton CloseButton { get; private set; }
        public EventHandler<MouseEventArgs> CloseEvent = null;
        public ProgressMessageWidget(ThemeConfig theme, Vector2 size):base(FlowDirection.LeftToRight)
        {
            // The base is built left-to-right but is switched to top-to-bottom here, so the bar,
            // text and button stack vertically in the order they are added.
            FlowDirection = FlowDirection.TopToBottom;
            this.HAnchor = HAnchor.Center | HAnchor.Fit;
            this.VAnchor = VAnchor.Center | VAnchor.Fit;
            this.BackgroundColor = new Color(0, 0, 0, 180);
            this.Margin = new BorderDouble(10, 0, 0, 50);
            this.Name = "Progress Message Widget";
            // Bar size is multiplied by DeviceScale, while the Close button width further down is
            // a fixed 180 and does not scale.
            progressBar = new ZenbeLio.Agg.UI.ProgressBar()
            {
                FillColor = new Color(53, 230, 249),
                BorderColor = Color.Gray,
                Height = 11*DeviceScale,
                Width = 300*DeviceScale,
                HAnchor = HAnchor.Center,
                VAnchor = VAnchor.Absolute,
                Margin = new BorderDouble(20, 10, 20, 30),
            };
            this.AddChild(progressBar);
            textWidget = new TextEditWidget("Processing".Localize() + " ...", 0, 0, 12, 100, 0)
            {
                TextColor = Color.White,
                HAnchor = HAnchor.Stretch,
                BackgroundColor=new Color(0, 0, 0,10),
                Margin=new BorderDouble(20,10,20,10),
            };
            this.AddChild(textWidget);
            CloseButton = new ZenbeLio.MatterControl.CustomWidgets.TextButton("Close".Localize(), theme)
            {
                HAnchor = HAnchor.Center,
                VAnchor = VAnchor.Absolute,
                BackgroundColor = new Color(200, 200, 200,100),
                HoverColor = new Color(180, 180, 180,160),
                TextColor = Color.White,
                Width=180,
                Margin=new BorderDouble(20,30,20,10)
            };
            // CloseEvent runs before Hide, so a handler still sees the panel visible.
            CloseButton.Click += (s, e) =>
            {
                CloseEvent?.Invoke(s, e);
                this.Hide();
            };
            this.AddChild(CloseButton);
        }

        /// <summary>
        /// Update progress bar by progress number
        /// </summary>
        public void UpdateProgress(string mes,double progress)
        {
            if (!string.IsNullOrEmpty(mes))
            {
                textWidget.Text = mes + " :" + (progress * 100).ToString("0.00") + "%";
            }
            if(progress>=0&&progress<=1)
            {
                this.progressBar.RatioComplete = progress;
            }
        }

        /// <summary>
        /// Hide progress bar
        /// </summary>
        public void Hide()
        {
            // Focus is released before hiding so the hidden panel does not keep keyboard input.
            this.Unfocus();
            this.Visible = false;
        }

        /// <summary>
        /// Show progress bar
        /// </summary>
        public void Show()
        {
            this.Visible = true;
        }
    }
}
