namespace MileRia
{
    using MileRia.Render;
    using ZenbeLio.MatterControl;

    /// <summary>
    /// The material colours on the host's ApplicationController.
    /// </summary>
    public static class MaterialRenderColorsExtention
    {
        private static readonly MaterialRenderColors Colors = new MaterialRenderColors();

        extension(ApplicationController controller)
        {
            public MaterialRenderColors MaterialRenderColors => Colors;
        }
    }
}
