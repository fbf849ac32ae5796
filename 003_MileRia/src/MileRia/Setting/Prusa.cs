/*
 * Holds Print and Filament string arrays, both null until assigned.
 */
namespace MileRia.Setting
{
    public class Prusa
    {
        public string[] Print { get; set; }
        public string[] Filament { get; set; }
    }
}
