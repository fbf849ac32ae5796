/*
 * Builds the SliceSettingData the settings UI uses from setting descriptions. One overload reads a
 * JSON property whose name is the config key and whose value carries type, label, unit,
 * description, default_value and options; unknown types return null. The other reads a
 * UiRowSetting, and unknown types become multi-line text. Drop-list options are copied as name and
 * value pairs.
 */
using ZenbeLio.MatterControl.SlicerConfiguration;
using Belraren.Slicing;
using Newtonsoft.Json.Linq;

namespace MileRia.Util
{
    public class SettingHelper
    {
        /// <summary>
        /// 把 ui setting 转化为可供UI所用的 SliceSettingData
        /// </summary>
        /// <param name="jp"></param>
        /// <returns></returns>
        public static SliceSettingData UiSettingToSettingData(JProperty jp) 
        {
            // A missing unit, label or description becomes an empty string.
            var unit = (string)(jp.Value["unit"] ?? "");
            var label = (string)(jp.Value["label"] ?? "");
            var description = (string)(jp.Value["description"] ?? ""); 
            SliceSettingData setting = new SliceSettingData
            {
                SlicerConfigName = jp.Name,
                PresentationName = label,
                ShowAsOverride = false,
                HelpText = description,
                Units = unit
            };
            // A missing "type" casts to a null string, hits the default case and returns null, so
            // callers must check the result.
            switch ((string)jp.Value["type"])
            {
                case "enum":
                    setting.DataEditType = SliceSettingData.DataEditTypes.DROPLIST;
                    // An enum whose default_value matches no option gets an empty default.
                    SetSettingOptions(setting, jp, "");
                    break;
                case "float":
                    setting.DataEditType = SliceSettingData.DataEditTypes.FLOAT;
                    setting.DefaultValue = (string)jp.Value["default_value"];
                    break;
                case "int":
                    setting.DataEditType = SliceSettingData.DataEditTypes.INT;
                    setting.DefaultValue = (string)jp.Value["default_value"];
                    break;
                case "bool":
                    setting.DataEditType = SliceSettingData.DataEditTypes.CHECK_BOX;
                    // Check boxes store their default as "1" or "0".
                    setting.DefaultValue = (bool)jp.Value["default_value"] ? "1" : "0";
                    break;
                case "optional_extruder":
                case "extruder":
                    setting.DataEditType = SliceSettingData.DataEditTypes.EXTRUDER_NUMBER;
                    // Extruder settings default to "0" when default_value matches no option.
                    SetSettingOptions(setting, jp, "0");
                    break;
                case "[int]":
                    setting.DataEditType = SliceSettingData.DataEditTypes.ARRAY_INT_STRING;
                    // "[int]" always starts as "[ ]"; default_value is not read.
                    setting.DefaultValue = "[ ]";
                    break;
                default:
                    setting = null;
                    break;
            }
            return setting;
        }
        /// <summary>
        /// A PrusaSlicer layout row as SliceSettingData: "enum" a drop list of its options, "bool"
        /// a check box, "float", "int", "%" a length or percentage, anything else text.
        /// </summary>
        public static SliceSettingData UiSettingToSettingData(UiRowSetting row)
        {
            // Every type starts with GetStrDefaultValue; only bool replaces it below.
            SliceSettingData setting = new SliceSettingData
            {
                SlicerConfigName = row.Name,
                PresentationName = row.Label ?? "",
                HelpText = row.Description ?? "",
                Units = row.Unit ?? "",
                DefaultValue = row.GetStrDefaultValue()
            };
            switch (row.Type)
            {
                case "enum":
                    setting.DataEditType = SliceSettingData.DataEditTypes.DROPLIST;
                    foreach (var option in row.GetOptionsDict())
                    {
                        setting.DropDownListValue.Add((option.Key, option.Value));
                    }
                    break;
                case "bool":
                    setting.DataEditType = SliceSettingData.DataEditTypes.CHECK_BOX;
                    setting.DefaultValue = row.GetBoolDefaultValue() ? "1" : "0";
                    break;
                case "float":
                    setting.DataEditType = SliceSettingData.DataEditTypes.FLOAT;
                    break;
                case "int":
                    setting.DataEditType = SliceSettingData.DataEditTypes.INT;
                    break;
                case "%":
                    setting.DataEditType = SliceSettingData.DataEditTypes.PERCENT_OR_MM;
                    break;
                default:
                    // Any other type, including "%"-less strings and null, is edited as multi-line
                    // text.
                    setting.DataEditType = SliceSettingData.DataEditTypes.MULTI_LINE_TEXT;
                    break;
            }
            return setting;
        }

        static void SetSettingOptions(SliceSettingData setting, JProperty jp,string fallbackValue) 
        {
            // Each entry of "options" is cast to JProperty, so options must be a JSON object of
            // name and value pairs.
            foreach (var item in jp.Value["options"])
            {
                var option = (JProperty)item;
                setting.DropDownListValue.Add((option.Name, (string)option.Value));
            }
            // Find returns a default tuple with a null Value when no name matches, so
            // fallbackValue is used. On a match the default is the option's value, not its name:
            // options {"a":"Alpha"} with default_value "a" gives "Alpha".
            var defaultOption = setting.DropDownListValue.Find(v => v.Name == (string)jp.Value["default_value"]).Value;
            setting.DefaultValue = defaultOption ?? fallbackValue;

        }
    }
}
