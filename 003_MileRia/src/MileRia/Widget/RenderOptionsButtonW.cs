/*
 * A drop-down button with a globe icon. Its popup lists each entry of the layer's Drawables, then
 * each entry of its ItemDrawables. Every entry gets a settings row showing its title and
 * description, with a toggle switch. Each switch starts at the entry's Enabled value and writes
 * back to it when flipped. The popup is built by a factory delegate, so the rows reflect the
 * Enabled values at the moment the delegate runs.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;
using ZenbeLio.VectorMath;
using System;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.PartPreviewWindow;

namespace MileRia.Widget
{
    public class RenderOptionsButtonW : DropButton
    {
        public ThemeConfig MenuTheme { get; set; }
        public RenderOptionsButtonW(ThemeConfig theme, Object3DControlsLayer object3DControlLayer) :
            base(theme)
        {
            HAnchor = HAnchor.Fit;
            VAnchor = VAnchor.Fit;

            AddChild(new IconButton(StaticData.Instance.LoadIcon("web.png", 16, 16, theme.InvertIcons), theme)
            {
                Selectable = false,
            });

            this.PopupContent = () =>
            {
                // MenuTheme only supplies the popup's background color and falls back to the
                // constructor's theme when null. Rows and switches always use the constructor's
                // theme.
                var menuTheme = this.MenuTheme == null ? theme : this.MenuTheme;

                var popupContainer = new FlowLayoutWidget(FlowDirection.TopToBottom)
                {                    
                    Padding = theme.DefaultContainerPadding,
                    BackgroundColor = menuTheme.BackgroundColor,
                    HAnchor = HAnchor.Absolute,
                    VAnchor = VAnchor.Fit
                };

                popupContainer.BoundsChanged += (s, e) =>
                {
                    Console.WriteLine();
                };

                foreach (var drawable in object3DControlLayer.Drawables)
                {
                    var rowContainer = new SettingsRow(drawable.Title, drawable.Description, theme, null);
                    popupContainer.AddChild(rowContainer);

                    var toggleSwitch = new RoundedToggleSwitch(theme)
                    {
                        Checked = drawable.Enabled,
                    };
                    // C# gives each foreach iteration its own drawable variable, so each switch
                    // updates only the entry it was built for.
                    toggleSwitch.CheckedStateChanged += (s, e) =>
                    {
                        // Update corresponding widget
                        drawable.Enabled = toggleSwitch.Checked;
                    };

                    rowContainer.AddChild(toggleSwitch);
                }

                // Item drawables get the same row-and-switch treatment and appear below the layer
                // drawables.
                foreach (var drawable in object3DControlLayer.ItemDrawables)
                {
                    var rowContainer = new SettingsRow(drawable.Title, drawable.Description, theme, null);
                    popupContainer.AddChild(rowContainer);

                    var toggleSwitch = new RoundedToggleSwitch(theme)
                    {
                        Checked = drawable.Enabled,
                    };
                    toggleSwitch.CheckedStateChanged += (s, e) =>
                    {
                        // Update corresponding widget
                        drawable.Enabled = toggleSwitch.Checked;
                    };

                    rowContainer.AddChild(toggleSwitch);
                }

                popupContainer.Width = 400;
                                                     
                return popupContainer;
            };
        }
    }
}
