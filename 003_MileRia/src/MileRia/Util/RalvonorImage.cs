using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using System.IO;

namespace MileRia.Util
{
    public class RalvonorImage
    {
        public static ImageBuffer GetIcon(string name,ThemeConfig theme,int iconSize = 32)
        {
            // Icons are looked up as belraren/<name>.png in the static data.
            string path = Path.Combine("belraren", name + ".png");
            // The icon is square at iconSize and inverted when the theme asks.
            return StaticData.Instance.LoadIcon(path, iconSize, iconSize,theme.InvertIcons);
        }
    }
}
