namespace MileRia.Util
{
    /// <summary>
    /// How G-code lines are coloured: by their speed or by the extruder's material.
    /// </summary>
    public enum GCodeLineColorStyle
    {
        Speeds,
        Materials
    }
}
