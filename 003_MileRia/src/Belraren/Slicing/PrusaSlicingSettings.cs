using System.Globalization;
using System.IO;
using SharpConfig;

namespace Belraren.Slicing
{
    /// <summary>
    /// One PrusaSlicer profile file (print, filament or printer): its key = value settings.
    /// </summary>
    public class PrusaSlicingSettings
    {
        private readonly string iniPath;
        private readonly Configuration configuration;

        /// <summary>
        /// The profile's name: the file name without ".ini".
        /// </summary>
        public string Name { get; private set; }

        public Section Settings => configuration.DefaultSection;

        public PrusaSlicingSettings(string iniPath, string type)
        {
            this.iniPath = iniPath;
            Name = Path.GetFileNameWithoutExtension(iniPath);
            configuration = Configuration.LoadFromFile(iniPath);
        }

        public float GetFloat(string key) => Settings[key].FloatValue;

        public bool GetBool(string key) => Settings[key].BoolValue;

        public string GetString(string key) => Settings[key].StringValue;

        /// <summary>
        /// A value that may be a length or a percentage ("35%"), as written.
        /// </summary>
        public string GetPercentStr(string key) => Settings[key].StringValue;

        public void SetValue(UiRowSetting rowSetting, object value)
        {
            Settings[rowSetting.Name].SetValue(value);
        }

        public void SetBool(string key, bool value) => Settings[key].SetValue(value);

        public bool GetBrimEnable() => GetBool("brim_enable");

        /// <summary>
        /// none, build_plate or everywhere, from support_material and support_material_buildplate_only.
        /// </summary>
        public string GetSupportStr()
        {
            if (!GetBool("support_material"))
            {
                return "none";
            }

            return GetBool("support_material_buildplate_only") ? "build_plate" : "everywhere";
        }

        public void SetSupportStr(string support)
        {
            SetBool("support_material", support != "none");
            SetBool("support_material_buildplate_only", support == "build_plate");
        }

        public void SaveIniFile()
        {
            configuration.SaveToFile(iniPath);
        }
    }
}
