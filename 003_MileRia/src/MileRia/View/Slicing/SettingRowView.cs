/*
 * Wraps one setting row: it turns a layout row description into setting data, has SettingsRowW
 * build the widget, and keeps the row's input field. Values flow both ways. ReadMemoryData2Ui
 * loads a value from a settings object into the field by field type, and SetValueAction turns a
 * field edit into a typed value raised through ValueChanged, which the settings views use to store
 * it.
 */
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.Agg.UI;
using ZenbeLio.Agg;
using System;
using MileRia.View.Slicing.PrusaSlicer;
using MileRia.Util;
using Belraren.Slicing;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.SlicerConfiguration;
using System.Linq;
using System.Collections.Generic;

namespace MileRia.View.Slicing
{
    public class SettingRowView
    {
        /// <summary>
        /// A public delegate field, so several handlers can be attached with +=; a value is raised
        /// only when someone is subscribed.
        /// </summary>
        public Action<SettingRowView, object> ValueChanged;
        public string Name => RowSetting?.Name;
        public string TabParent { get;set; }
        public UiRowSetting RowSetting { get; set; }
        public GuiWidget Content { get; private set; }
        public UIField UIField { get; private set; }

        public SettingRowView(ThemeConfig theme, PrinterConfig printer, UiRowSetting rowSetting, ref int index)
        {
            RowSetting = rowSetting;


            var settingData = SettingHelper.UiSettingToSettingData(rowSetting);
            var settingFields = new Dictionary<string, UIField>();
            Content = SettingsRowW.CreateItemRow(settingData, printer, theme, ref index, false, settingFields, null, this.SetValueAction);
            // First throws if CreateItemRow put no field into the dictionary, so every row is
            // expected to produce at least one field.
            UIField = settingFields.Values.First();
        }

        /// <summary>
        /// Picks the getter by field type: toggles read a bool and show "1" or "0", number fields
        /// read a float and show its ToString, percent-or-mm fields read a percent string, and any
        /// other field reads a plain string.
        /// </summary>
        public void ReadMemoryData2Ui(PrusaSlicingSettings prusaSlicingSettings)
        {
            if (UIField is ToggleboxField toggleBox)
            {
                bool boolValue = prusaSlicingSettings.GetBool(RowSetting.Name);
                toggleBox.SetValue(boolValue ? "1" : "0", userInitiated: false);
            }
            else if (UIField is NumberField number)
            {
                float floatValue = prusaSlicingSettings.GetFloat(RowSetting.Name);
                number.SetValue(floatValue.ToString(), userInitiated: false);
            }
            else if (UIField is DoubleOrPercentField doubleOrPercent)
            {
                string percentStr = prusaSlicingSettings.GetPercentStr(RowSetting.Name);
                doubleOrPercent.SetValue(percentStr, userInitiated: false);
            }
            else
            {
                string strValue = prusaSlicingSettings.GetString(RowSetting.Name);
                UIField.SetValue(strValue, userInitiated: false);
            }
        }

        /// <summary>
        /// Converts the edited string by edit type. A TOGGLE raises true only for "1". INT and
        /// DOUBLE raise the parsed number, or nothing if parsing fails, so "abc" raises no event.
        /// Every other type passes the string unchanged. Any exception thrown during conversion or
        /// by a handler is caught here and goes no further.
        /// </summary>
        public void SetValueAction(string key, string value, SliceSettingData.DataEditTypes type)
        {
            try
            {
                switch (type)
                {
                    case SliceSettingData.DataEditTypes.TOGGLE:
                        var boolValue = value == "1";
                        ValueChanged?.Invoke(this, boolValue);
                        break;
                    case SliceSettingData.DataEditTypes.INT:
                        if (int.TryParse(value, out int resultInt))
                        {
                            ValueChanged?.Invoke(this, resultInt);
                        }

                        break;
                    case SliceSettingData.DataEditTypes.DOUBLE:
                        if (double.TryParse(value, out double resultDouble))
                        {
                            ValueChanged?.Invoke(this, resultDouble);
                        }

                        break;
                    case SliceSettingData.DataEditTypes.PERCENT_OR_MM:
                        ValueChanged?.Invoke(this, value);

                        break;
                    case SliceSettingData.DataEditTypes.MULTI_LINE_TEXT:
                        ValueChanged?.Invoke(this, value);

                        break;
                    default:
                        ValueChanged?.Invoke(this, value);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
