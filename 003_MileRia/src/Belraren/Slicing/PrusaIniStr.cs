/*
 * Gathers setting key strings in one class, and each constant's value is exactly its own
 * identifier text.
 */
namespace Belraren.Slicing
{
    public class PrusaIniStr
    {
        public const string fill_density = "fill_density";

        public const string brim_width = "brim_width";

        /// <summary>
        /// This key is separate from bed_temperature below.
        /// </summary>
        public const string temperature = "temperature";

        public const string bed_temperature = "bed_temperature";

        public const string filament_type = "filament_type";

        public const string layer_height = "layer_height";
    }
}
