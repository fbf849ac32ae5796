using System.Collections.Generic;
using MileRia.Widget;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace MileRia.View
{
    /// <summary>
    /// Called when the user edits a setting: its key, the new value as text, and the kind of value
    /// the editor holds (TOGGLE "1"/"0", INT, DOUBLE, or the setting's own edit type).
    /// </summary>
    public delegate void SetValueAction(string key, string value, SliceSettingData.DataEditTypes type);

    /// <summary>
    /// One settings row: the setting's label and an editor chosen by its edit type.
    /// </summary>
    public class SettingsRowW : SettingsRow
    {
        private readonly TextWidget label;
        private string labelText;

        private SettingsRowW(SliceSettingData settingData, UIField field, ThemeConfig theme, bool valueFirst)
            : base(settingData.PresentationName.Localize(), settingData.HelpText, theme)
        {
            Name = settingData.SlicerConfigName + " Row";
            labelText = settingData.PresentationName;
            label = (TextWidget)Children[0];
            AddChild(field.Content, valueFirst ? 0 : -1);
            if (!string.IsNullOrEmpty(settingData.Units))
            {
                AddChild(new TextWidget(settingData.Units, pointSize: theme.FontSize10, textColor: theme.TextColor));
            }
        }

        /// <summary>
        /// Builds the row of a setting; its editor starts at the default value, goes into fields
        /// under the setting's name, and hands each user edit to ValueAction. The row is also
        /// added to container when one is given.
        /// </summary>
        public static GuiWidget CreateItemRow(SliceSettingData settingData, PrinterConfig printer, ThemeConfig theme, ref int rowIndex, bool valueFirst = false, Dictionary<string, UIField> fields = null, GuiWidget container = null, SetValueAction ValueAction = null)
        {
            UIField field;
            var valueType = settingData.DataEditType;
            switch (settingData.DataEditType)
            {
                case SliceSettingData.DataEditTypes.CHECK_BOX:
                    field = new ToggleboxField(theme);
                    valueType = SliceSettingData.DataEditTypes.TOGGLE;
                    break;
                case SliceSettingData.DataEditTypes.INT:
                    field = new IntField(theme);
                    break;
                case SliceSettingData.DataEditTypes.FLOAT:
                    field = new DoubleField(theme);
                    valueType = SliceSettingData.DataEditTypes.DOUBLE;
                    break;
                case SliceSettingData.DataEditTypes.PERCENT_OR_MM:
                    field = new DoubleOrPercentField(theme);
                    break;
                case SliceSettingData.DataEditTypes.DROPLIST:
                case SliceSettingData.DataEditTypes.EXTRUDER_NUMBER:
                    field = new ListField(theme, settingData.DropDownListValue);
                    break;
                default:
                    field = new TextField(theme);
                    break;
            }

            field.Initialize(rowIndex++);
            field.SetValue(settingData.DefaultValue, userInitiated: false);
            if (fields != null)
            {
                fields[settingData.SlicerConfigName] = field;
            }

            field.ValueChanged += (s, e) =>
            {
                if (e.UserInitiated)
                {
                    ValueAction?.Invoke(settingData.SlicerConfigName, field.Value, valueType);
                }
            };

            var row = new SettingsRowW(settingData, field, theme, valueFirst);
            container?.AddChild(row);
            return row;
        }

        public void ChangeLanguage()
        {
            label.Text = labelText.Localize();
            foreach (var child in Children)
            {
                (child as WDropDownList)?.LanguageChange();
            }
        }

        /// <summary>
        /// Shows another label (given in English; shown localized, also after a language change).
        /// </summary>
        public void SetLabelText(string text)
        {
            labelText = text;
            label.Text = text.Localize();
        }

        public void SetTextColor(Color color)
        {
            label.TextColor = color;
        }

        /// <summary>
        /// Chooses one of the setting's options; the value is the option's name.
        /// </summary>
        private class ListField : UIField
        {
            private readonly WDropDownList dropDown;

            public ListField(ThemeConfig theme, List<(string Name, string Value)> options)
            {
                Content = dropDown = new WDropDownList("", theme);
                foreach (var option in options)
                {
                    dropDown.AddItemT(option.Value, option.Name);
                }

                dropDown.SelectionChanged += (s, e) => SetValue(dropDown.SelectedValue, userInitiated: true);
            }

            protected override void OnValueChanged(FieldChangedEventArgs fieldChangedEventArgs)
            {
                dropDown.CodeSetSelectedValue(Value);
                base.OnValueChanged(fieldChangedEventArgs);
            }
        }
    }
}
