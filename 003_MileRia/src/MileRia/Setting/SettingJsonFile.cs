namespace MileRia.Setting
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The CuraEngine settings store. The user's folder holds a chain of definition files that
    /// CuraEngine reads with -j: default.def.json (the printer, inherits fdmprinter), profile.def.json
    /// (speed and quality), material.def.json (material and the user's changes) and nozzle.def.json.
    /// The printer, profile and material sets they are filled from lie in the machines, profiles and
    /// materials folders beside them, with the printers' extruder definitions. The user's choices are
    /// kept in ui_values.json; the UI settings file gives each setting's type and default.
    /// </summary>
    public partial class SettingJsonFile
    {
        private const string Overrides = "overrides";
        private readonly string setPath;
        private readonly Dictionary<string, JObject> jsonFiles = new Dictionary<string, JObject>();
        private JObject uiValues = new JObject();

        /// <summary>
        /// The chain from the engine's entry file down to the base, as file id and what it inherits.
        /// </summary>
        private static readonly (string Id, string Inherits)[] Chain =
        {
            ("nozzle", "material"), ("material", "profile"), ("profile", "default"), ("default", "fdmprinter"),
        };

        public Func<(bool, int)> IsSingleMaterialModels { get; set; }
        public bool AutoSave { get; }
        public JObject UiJson { get; private set; }
        public List<string> ProfileList { get; } = new List<string>();
        public List<string> MaterialList { get; } = new List<string>();
        public bool isNeedNozzleJson { get; }
        public int DefaultExtruder { get; }
        public int RightExtruder { get; }

        public string MaterialJsonPath => JsonPath("material");
        public string NozzleJsonPath => JsonPath("nozzle");

        public bool IsAllJsonFileExits => Chain.All(v => File.Exists(JsonPath(v.Id)));

        public SettingJsonFile(string setPath, string uiPath, bool autoSave)
        {
            this.setPath = setPath;
            AutoSave = autoSave;
            UiJson = File.Exists(uiPath) ? JObject.Parse(File.ReadAllText(uiPath)) : new JObject();
            ReadJsonFiles();
        }

        private string JsonPath(string id)
        {
            return Path.Combine(setPath, id + ".def.json");
        }

        private string UiValuesPath => Path.Combine(setPath, "ui_values.json");

        private void ReadJsonFiles()
        {
            uiValues = File.Exists(UiValuesPath) ? JObject.Parse(File.ReadAllText(UiValuesPath)) : new JObject();
            foreach (var (id, inherits) in Chain)
            {
                var path = JsonPath(id);
                var json = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                json["version"] = 2;
                json["name"] = id;
                json["inherits"] = inherits;
                if (!(json[Overrides] is JObject))
                {
                    json[Overrides] = new JObject();
                }

                jsonFiles[id] = json;
            }
        }

        /// <summary>
        /// Fills the chain from the printer's, the profile's and the material's sets.
        /// </summary>
        public void ReadAllSettingJsonFile(string printer, string profile, string material, string nozzle, string extra)
        {
            ReadJsonFiles();
            CopyOverrides("default", Path.Combine("machines", printer + ".json"));
            CopyOverrides("nozzle", nozzle == null ? null : Path.Combine("nozzles", nozzle + ".json"));
            UpdateSpeedJson(profile);
            UpdateMaterialJson(material, profile);
        }

        public void UpdateSpeedJson(string profile)
        {
            CopyOverrides("profile", Path.Combine("profiles", profile + ".json"));
            SaveIfAuto();
            AnyJChanged?.Invoke();
        }

        public void UpdateMaterialJson(string material, string profile)
        {
            CopyOverrides("material", Path.Combine("materials", material + ".json"));
            SaveIfAuto();
            AnyJChanged?.Invoke();
        }

        private void CopyOverrides(string id, string setFile)
        {
            var path = setFile == null ? null : Path.Combine(setPath, setFile);
            var set = path != null && File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            jsonFiles[id][Overrides] = set[Overrides] as JObject ?? new JObject();
            // A printer's metadata names its extruder definitions.
            jsonFiles[id]["metadata"] = set["metadata"] as JObject ?? new JObject();
        }

        /// <summary>
        /// The value the engine gets: the first file of the chain that sets the key, else the UI
        /// default.
        /// </summary>
        private JToken GetValue(string key)
        {
            foreach (var (id, _) in Chain.Where(v => v.Id != "nozzle" || isNeedNozzleJson))
            {
                var value = jsonFiles[id][Overrides]?[key]?["default_value"];
                if (value != null)
                {
                    return value;
                }
            }

            return FindUiSetting(UiJson, key)?["default_value"];
        }

        private static JToken FindUiSetting(JToken node, string key)
        {
            foreach (var child in node.Children<JProperty>())
            {
                if (child.Name == key && child.Value is JObject)
                {
                    return child.Value;
                }

                var found = child.Value is JObject ? FindUiSetting(child.Value, key) : null;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static double ToNumber(JToken value)
        {
            if (value == null)
            {
                return 0;
            }

            if (value.Type == JTokenType.Boolean)
            {
                return (bool)value ? 1 : 0;
            }

            return double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0;
        }

        private static bool ToBool(JToken value)
        {
            return value != null && (value.Type == JTokenType.Boolean ? (bool)value : value.ToString().ToLower() == "true" || ToNumber(value) != 0);
        }

        public double GetDefaultSettingNumberValue(string key) => ToNumber(GetValue(key));

        public bool GetDefaultSettingBoolValue(string key) => ToBool(GetValue(key));

        public string GetDefaultSettingStringValue(string key) => ToText(GetValue(key));

        /// <summary>
        /// The value the UI shows: the user's choice, else the engine's value.
        /// </summary>
        private JToken GetUIValue(string key) => uiValues[key] ?? GetValue(key);

        public double GetUISettingNumberValue(string key) => ToNumber(GetUIValue(key));

        public bool GetUISettingBoolValue(string key) => ToBool(GetUIValue(key));

        public string GetUISettingStringValue(string key) => ToText(GetUIValue(key));

        private static string ToText(JToken value)
        {
            return value is JValue plain && plain.Value is IFormattable number && !(plain.Value is bool)
                ? number.ToString(null, CultureInfo.InvariantCulture)
                : value?.ToString() ?? "";
        }

        public void SetSettingValue(string key, string value) => SetSettingToken(key, value);

        public void SetSettingValue(string key, bool value) => SetSettingToken(key, value);

        public void SetSettingValue(string key, int value) => SetSettingToken(key, value);

        public void SetSettingValue(string key, double value) => SetSettingToken(key, value);

        /// <summary>
        /// The user's changes go into the UI values and the material file, the last file before the nozzle.
        /// </summary>
        private void SetSettingToken(string key, JToken value)
        {
            uiValues[key] = value;
            ((JObject)jsonFiles["material"][Overrides])[key] = new JObject { ["default_value"] = value };
            SaveIfAuto();
            if (SpecialKeys.Contains(key))
            {
                SpecialSettingValueChanged?.Invoke(key);
            }
        }

        /// <summary>
        /// Turns the UI's extruder choices (0 default, 1 right, 2 left) into the engine's extruder
        /// numbers.
        /// </summary>
        public void UpdateExtruderNrFromUI()
        {
            foreach (var key in uiValues.Properties().Select(p => p.Name).Where(name => name.EndsWith("extruder_nr")).ToList())
            {
                var choice = (int)ToNumber(uiValues[key]);
                var extruder = choice == 1 ? RightExtruder : choice == 2 ? 1 - RightExtruder : DefaultExtruder;
                ((JObject)jsonFiles["material"][Overrides])[key] = new JObject { ["default_value"] = extruder };
            }

            SaveIfAuto();
        }

        private void SaveIfAuto()
        {
            if (AutoSave)
            {
                SaveAllJsonFile();
            }
        }

        public void SaveAllJsonFile()
        {
            Directory.CreateDirectory(setPath);
            foreach (var (id, _) in Chain)
            {
                File.WriteAllText(JsonPath(id), jsonFiles[id].ToString(Formatting.Indented));
            }

            File.WriteAllText(UiValuesPath, uiValues.ToString(Formatting.Indented));
        }
    }
}
