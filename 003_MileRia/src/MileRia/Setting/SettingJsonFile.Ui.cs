namespace MileRia.Setting
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// What the Cura settings panel reads and is told: the settings that enable or show other
    /// rows, the support choice of its drop-down, and the change notices.
    /// </summary>
    public partial class SettingJsonFile
    {
        /// <summary>
        /// Settings whose rows the panel shows, hides or enables by the printer or by another
        /// setting, and the settings that decide it.
        /// </summary>
        public static List<string> SpecialKeys { get; } = new List<string>
        {
            "machine_heated_bed", "material_bed_temperature", "default_material_print_temperature", "default_material_print_temperature_1",
            "prime_tower_enable", "ooze_shield_enabled", "machine_nozzle1_size", "z_seam_type", "z_seam_x", "z_seam_y", "z_seam_corner",
            "z_seam_relative", "material_standby_enable", "material_standby_temperature", "start_layers_at_same_position", "layer_start_x",
            "layer_start_y", "draft_shield_enabled", "draft_shield_dist",
        };

        /// <summary>
        /// Raised when a profile or material is read in, so the UI shows the new values.
        /// </summary>
        public event Action AnyJChanged;

        /// <summary>
        /// Raised with the key when one of SpecialKeys is set.
        /// </summary>
        public event Action<string> SpecialSettingValueChanged;

        /// <summary>
        /// The support drop-down: 0 none, 1 everywhere, 2 touching the build plate.
        /// </summary>
        public void SetComboSupport(int index)
        {
            SetSettingValue("support_enable", index > 0);
            if (index > 0)
            {
                SetSettingValue("support_type", index == 1 ? "everywhere" : "buildplate");
            }
        }

        public int GetComboSupportIndex()
        {
            if (!GetUISettingBoolValue("support_enable"))
            {
                return 0;
            }

            return GetUISettingStringValue("support_type") == "buildplate" ? 2 : 1;
        }

        /// <summary>
        /// The UI's extruder choice of the setting (0 default, 1 right, 2 left) as text.
        /// </summary>
        public string GetUIExtruderNrValue(string key)
        {
            return ((int)GetUISettingNumberValue(key)).ToString();
        }
    }
}
