namespace MileRia.Render
{
    using ZenbeLio.Agg;
    using ZenbeLio.MatterControl;

    /// <summary>
    /// The colour each extruder's material is shown in. Material lists put the right extruder
    /// first and the left one second.
    /// </summary>
    public class MaterialRenderColors
    {
        public Color[] ExtruderColors { get; } = { new Color(255, 140, 0), new Color(0, 120, 255) };

        public int RightExtruder { get; private set; }

        public void OnExtruderTrainsChanged(int rightExtruder)
        {
            RightExtruder = rightExtruder;
        }

        /// <summary>
        /// The colour of the material at a position of a material list (0 right, 1 left, then
        /// extruders by number); anything else gets the first extruder's colour.
        /// </summary>
        public Color GetColorFromCombo(int comboIndex)
        {
            int extruder = comboIndex == 0 ? RightExtruder : comboIndex == 1 ? RightExtruder ^ 1 : comboIndex;
            return extruder >= 0 && extruder < ExtruderColors.Length ? ExtruderColors[extruder] : ExtruderColors[0];
        }
    }
}
