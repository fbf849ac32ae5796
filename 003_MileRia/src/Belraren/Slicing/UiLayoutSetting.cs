/*
 * Newtonsoft JSON model for the slicing-settings screen layout. It deserializes into a tree: three
 * tabs (print, filament, printer), each with pages, then groups, then rows. Each row describes one
 * editable setting with its label, unit, limits and options. Row helpers read the loosely typed
 * default value as a bool, string or float, falling back to false, "" or 0 instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Belraren.Slicing
{
    public class UiBaseSetting
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class UiRowSetting : UiBaseSetting
    {
        [JsonProperty("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// Typed as object because a JSON default can be a bool, number or string; the helpers
        /// below convert it.
        /// </summary>
        [JsonProperty("default_value")]
        public object DefaultValue { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Limits and warnings stay as strings; nothing in this class parses them.
        /// </summary>
        [JsonProperty("minimum_value")]
        public string MinimumValue { get; set; }

        [JsonProperty("maximum_value")]
        public string MaximumValue { get; set; }

        [JsonProperty("minimum_value_warning")]
        public string MinimumValueWarning { get; set; }

        [JsonProperty("maximum_value_warning")]
        public string MaximumValueWarning { get; set; }

        [JsonProperty("limit_to_extruder")]
        public string LimitToExtruder { get; set; }

        [JsonProperty("settable_per_mesh")]
        public bool SettablePerMesh { get; set; }

        [JsonProperty("settable_per_extruder")]
        public bool SettablePerExtruder { get; set; }

        /// <summary>
        /// Raw options object; GetOptionsDict flattens it into name-to-text pairs.
        /// </summary>
        [JsonProperty("options")]
        public JObject Options { get; set; }

        /// <summary>
        /// The direct unbox works only when the JSON held a real boolean. The string "true", a
        /// number or a missing value all end up as false.
        /// </summary>
        public bool GetBoolDefaultValue()
        {
            try
            {
                return (bool)DefaultValue;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// A missing default is caught and returns "".
        /// </summary>
        public string GetStrDefaultValue()
        {
            try
            {
                return DefaultValue.ToString();
            }
            catch (Exception)
            {

            }
            return "";
        }

        public float GetFloatDefaultValue()
        {
            try
            {
                // The invariant culture makes "0.2" parse as 0.2 in any locale. A null default
                // converts to 0 and unparsable text such as "abc" is caught, also giving 0.
                return Convert.ToSingle(DefaultValue, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// Each property's value is cast to string, so numbers become their text; a nested object
        /// or array value, or a null Options, throws instead of being skipped.
        /// </summary>
        public Dictionary<string, string> GetOptionsDict()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            var enumerator = Options.Properties().GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                dict[current.Name] = (string)current.Value;
            }
            return dict;
        }
    }

    public class UiGroupSetting : UiBaseSetting
    {
        [JsonProperty("row_settings")]
        public List<UiRowSetting> RowSettings { get; set; }
    }

    public class UiPageSetting : UiBaseSetting
    {
        [JsonProperty("group_settings")]
        public List<UiGroupSetting> GroupSettings { get; set; }
    }

    public class UiTabSetting : UiBaseSetting
    {
        [JsonProperty("page_settings")]
        public List<UiPageSetting> PageSettings { get; set; }
    }

    public class UiLayoutSetting
    {
        [JsonProperty("print")]
        public UiTabSetting Print { get; set; }

        [JsonProperty("filament")]
        public UiTabSetting Filament { get; set; }

        [JsonProperty("printer")]
        public UiTabSetting Printer { get; set; }
    }

    public class SettingOption
    {
        public string RealValue { get; set; }
        public string ShowText { get; set; }
        public string SourceText { get; set; }
    }
}
