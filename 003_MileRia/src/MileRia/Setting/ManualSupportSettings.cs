/*
 * Holds a manual support's size X, size Y and angle as doubles and exposes each as a float
 * SliceSettingData in mm or degrees. The constructor builds the three descriptors once, taking
 * their DefaultValue strings from the property values at that moment. SetValueAction parses an
 * edited string and writes it to the property whose key matches. Changing a property does not
 * update its descriptor; InitSlicingData must be called again to refresh the defaults.
 */
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.Localizations;

namespace MileRia.Setting
{
    public class ManualSupportSettings
    {
        public double SizeX { get; set; }= 2;
        public double SizeY { get; set; } = 2;
        public double Angle { get; set; } = 0;

        /// <summary>
        /// These keys link each descriptor's SlicerConfigName to the branch in SetValueAction, so
        /// renaming one side alone makes edits to that field be ignored.
        /// </summary>
        string sizeXStr = "sizeXStr";
        string sizeYStr = "sizeYStr";
        string angleStr = "angleStr";
        public ManualSupportSettings()
        {
            // Property initializers have already run here, so the defaults come out as "2", "2"
            // and "0".
            InitSlicingData();
        }

        public SliceSettingData SizeXSeting { get; private set; }
        public SliceSettingData SizeYSeting { get; private set; }
        public SliceSettingData AngleSeting { get; private set; }

        /// <summary>
        /// 初始化打印数据
        /// </summary>
        public void InitSlicingData()
        {
            SizeXSeting = new SliceSettingData
            {
                SlicerConfigName = sizeXStr,
                PresentationName = "Size X",
                ShowAsOverride = false,
                DefaultValue = SizeX.ToString(),
                HelpText = "",
                Units = "mm",
                DataEditType = SliceSettingData.DataEditTypes.FLOAT,
            };

            SizeYSeting = new SliceSettingData
            {
                SlicerConfigName = sizeYStr,
                PresentationName = "Size Y",
                ShowAsOverride = false,
                DefaultValue = SizeY.ToString(),
                HelpText = "",
                Units = "mm",
                DataEditType = SliceSettingData.DataEditTypes.FLOAT,
            };

            AngleSeting = new SliceSettingData
            {
                SlicerConfigName = angleStr,
                PresentationName = "Angle",
                ShowAsOverride = false,
                DefaultValue = Angle.ToString(),
                HelpText = "",
                Units = "°",
                DataEditType = SliceSettingData.DataEditTypes.FLOAT,
            };

        }

        public void SetValueAction(string key, string value, SliceSettingData.DataEditTypes type)
        {
            // Text that does not parse, such as an empty string, returns early and leaves every
            // value unchanged; parsing uses the current culture, as ToString does for the
            // defaults.
            if (!double.TryParse(value, out double result)) return;

            // A key matching none of the three is ignored.
            if (key == sizeXStr)
            {
                SizeX = result;
            }
            else if (key == sizeYStr)
            {
                SizeY = result;
            }
            else if (key == angleStr)
            {
                Angle = result;
            }
        }
    }
}
