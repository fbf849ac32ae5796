using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.PartPreviewWindow;

namespace MileRia.View
{
    public static class ToolTabExtention
    {
        /// <summary>
        /// Shows the tab's title in the current language.
        /// </summary>
        public static void ChangeLanguage(this ToolTab tab)
        {
            tab.Text = tab.Title.Localize();
        }
    }
}
