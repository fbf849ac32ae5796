/*
 * A popup menu button shown as a single text label, optionally bound to a menu supplied at
 * construction. The label can be changed later through MenuText.
 */
using System.Diagnostics.Contracts;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Font;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.PolygonMesh.Processors;
using ZenbeLio.VectorMath;
using MileRia.Setting;

namespace MileRia.View
{
    public class ToolMenuItem : PopupMenuButton
    {
        private ThemeConfig theme;
        private TextWidget textWidget;

        public ToolMenuItem(ThemeConfig theme, string text, PopupMenu popupMenu = null) : base(theme)
        {
            this.theme = theme;
            Name = "Base Menu Item";
            VAnchor = VAnchor.Fit;
            HAnchor = HAnchor.Fit;
            Margin = new BorderDouble(0);
            // When a menu is given it is stored and also returned by DynamicPopupContent each time
            // the popup opens, so the same instance is shown every time; without one, PopupMenu
            // stays null.
            if (popupMenu != null)
            {
                PopupMenu = popupMenu;
                DynamicPopupContent = () => popupMenu;
            }
            FlowLayoutWidget buttonContainer = new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                HAnchor = HAnchor.Fit,
                VAnchor = VAnchor.Fit
            };
            AddChild(buttonContainer);

            textWidget = new TextWidget(text, 0, 0, theme.FontSize10, Justification.Left, theme.TextColor)
            {
                VAnchor = VAnchor.Center,
                Margin = theme.TextButtonPadding,
                Selectable = false,
                AutoExpandBoundsToText = true
            };

            buttonContainer.AddChild(textWidget);
            // At this point the only direct child is buttonContainer, so this marks the container
            // as not selectable, matching the label.
            foreach (var widget in Children)
            {
                widget.Selectable = false;
            }
        }

        public string MenuText
        {
            get { return textWidget.Text; }
            set {
                textWidget.Text = value;
                // Invalidate requests a redraw so the new label appears right away.
                Invalidate();
            }
        }

        public PopupMenu PopupMenu
        {
            get;
        }
    }
}
