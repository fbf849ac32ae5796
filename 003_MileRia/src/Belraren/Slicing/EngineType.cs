/*
 * Names the two slicer back ends a caller can choose between.
 */
namespace Belraren.Slicing
{
    public enum EngineType
    {
        PrusaSlicer,
        CuraEngine
    }
}
