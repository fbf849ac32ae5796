/*
 * Builds labelled vertical setting blocks for a properties editor, each with a title label above a
 * row that holds an input widget and an optional bold unit label. The instance constructor wraps a
 * three-component vector field made by CreateV3Field. It keeps that field and the title and unit
 * widgets so callers can read values, retitle the block or change the unit later. The static
 * CreateSettingsColumn builds the same shape around any UIField. It gets the label block from the
 * private overload first, then appends the value row beneath it.
 */
using System.Linq;

using ZenbeLio.DataConverters3D;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;

using ZenbeLio.VectorMath;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DesignTools.Operations;
using ZenbeLio.MatterControl.SlicerConfiguration;

using ZenbeLio.RenderOpenGl;
using System.Security.Cryptography;
using ZenbeLio.Agg.Platform;

using Font = ZenbeLio.Agg.Font;
using ZenbeLio.Agg.Font;
using ZenbeLio.Agg;
using ZenbeLio.MatterControl.CustomWidgets;

namespace MileRia.View
{
    public class EditorSetttingColumn : FlowLayoutWidget
    {
        ThemeConfig theme;
        public Vector3Field V3Field { get; private set; }
        public FlowLayoutWidget Column { get; private set; }
        public TextWidget unitText { get; set; }
        public TextWidget titleWidget { get; set; }
        public EditorSetttingColumn(string title, Vector3 value, ThemeConfig theme, string unit = null) : base(FlowDirection.LeftToRight)
        {
            // The base is constructed left-to-right but switched here to top-to-bottom, so the
            // title ends up stacked above the value row instead of beside it.
            this.FlowDirection = FlowDirection.TopToBottom;
            this.HAnchor = HAnchor.Stretch;
            this.Padding = new BorderDouble(9, 5, 5, 5);
            this.theme = theme;

            //Value column
            this.V3Field = CreateV3Field(value);
            FlowLayoutWidget valueColumn = new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                HAnchor = HAnchor.Stretch,
            };

            valueColumn.AddChild(this.V3Field.Content);
            // The cast assumes the settings label is a TextWidget. Keeping it in titleWidget lets
            // its text be replaced later, for example when the language changes.
            titleWidget = (TextWidget)SettingsRow.CreateSettingsLabel(title, "", theme.TextColor);
            this.titleWidget.VAnchor = VAnchor.Absolute;
            this.titleWidget.HAnchor = HAnchor.Left;
            this.titleWidget.AutoExpandBoundsToText = true;
            this.AddChild(titleWidget);
            this.AddChild(valueColumn);

            // With no unit, unitText stays null, and SetUnitText then quietly does nothing.
            if (unit != null)
            {
                unitText = new TextWidget(unit, 0, 0, 10, Justification.Left, theme.TextColor, bold: true)
                {
                    AutoExpandBoundsToText = true,
                    VAnchor = VAnchor.Center,
                    HAnchor = HAnchor.Absolute,
                    MinimumSize = new Vector2(10, 20)
                };
                valueColumn.AddChild(unitText);
            }
        }

        /// <summary>
        /// The field is initialized and its undo history cleared before the starting vector is
        /// assigned, so the initial value is simply what the field shows.
        /// </summary>
        public Vector3Field CreateV3Field( Vector3 v3)
        {
            Vector3Field v3Field = new Vector3Field(theme);
            v3Field.Initialize(0);
            v3Field.ClearUndoHistory();
            v3Field.Vector3 = v3;

            return v3Field;
        }
        public void SetUnitText( string unit)
        {
            if( unitText != null)
            {
                unitText.Text = unit;
            }
        }
        //from SettingsRow 
        public static FlowLayoutWidget CreateSettingsColumn(string labelText, UIField field, ThemeConfig theme, string unit = null, string toolTipText = null, bool fullWidth = false)
        {
            FlowLayoutWidget valueColumn = new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                HAnchor = HAnchor.Stretch,
            };

            // Unless fullWidth is set, a spacer goes in first and pushes the field to the right
            // edge of the row.
            if (!fullWidth)
            {
                valueColumn.AddChild(new HorizontalSpacer());
            }
            valueColumn.AddChild(field.Content);

            // The private overload supplies the column with its label already added, so the value
            // row appended next sits below the label.
            FlowLayoutWidget settingsColumn = CreateSettingsColumn(labelText, theme, toolTipText);
            settingsColumn.AddChild(valueColumn);

            if (unit != null)
            {
                valueColumn.AddChild(new TextWidget(unit, 0, 0, 10, Justification.Left, theme.TextColor, bold: true)
                {
                    AutoExpandBoundsToText = true,
                    VAnchor = VAnchor.Center,
                    HAnchor = HAnchor.Absolute,
                    MinimumSize = new Vector2(10, 20)
                });
            }

            return settingsColumn;
        }
        /// <summary>
        /// The tooltip goes on both the column and its label, so hovering either one shows it.
        /// </summary>
        private static FlowLayoutWidget CreateSettingsColumn(string labelText, ThemeConfig theme, string toolTipText = null)
        {
            FlowLayoutWidget settingsColumn = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.Stretch,
                Padding = new BorderDouble(9, 5, 5, 5),
                ToolTipText = toolTipText,
            };

            var labelWidget = SettingsRow.CreateSettingsLabel(labelText, toolTipText, theme.TextColor);

            labelWidget.VAnchor = VAnchor.Absolute;
            labelWidget.HAnchor = HAnchor.Left;
            settingsColumn.AddChild(labelWidget);

            return settingsColumn;
        }
       
    }
}
