/*
 * Extension methods that localize text now and subscribe to
 * LanguageWSelector.Instance.LanguageChanged, so the text is localized again whenever the language
 * changes. Each call adds one more handler, and nothing here unsubscribes.
 */
using System;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.PartPreviewWindow;
using MileRia.Setting;
using MileRia.View;

namespace MileRia.Util
{
    public static class LangExtension
    {
        /// <summary>
        /// Returns the current translation at once; on later language changes the new translation
        /// is passed to langChangedAction, and with a null action the handler does nothing.
        /// </summary>
        public static string Translate(this string text,Action<string> langChangedAction = null) 
        {
            var res = text.Localize();
            LanguageWSelector.Instance.LanguageChanged += () =>
            {
                langChangedAction?.Invoke(text.Localize());
            };
            return res;
        }

        /// <summary>
        /// 给menu item设置文本,并监听语言切换事件
        /// </summary>
        /// <param name="tool"></param>
        /// <param name="text"></param>
        public static void SetTextL(this ToolMenuItem tool, string text) 
        {
            tool.MenuText = text.Localize();
            // Localizes the original text again, not the current MenuText, so each language change
            // starts from the untranslated key.
            LanguageWSelector.Instance.LanguageChanged += () =>
            {
                tool.MenuText = text.Localize();
            };
        }


        /// <summary>
        /// 创建pop menu item,并监听语言切换事件
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="text"></param>
        /// <param name="icon"></param>
        /// <param name="shortCut"></param>
        /// <returns></returns>
        public static PopupMenu.MenuItem CreateMenuItemL(this PopupMenu menu, string text, ImageBuffer icon = null, string shortCut = null)
        {
            // The item is created with translated text; the handler later overwrites its Text.
            var item = menu.CreateMenuItem(text.Localize(), icon, shortCut);
            LanguageWSelector.Instance.LanguageChanged += () =>
            {
                item.Text = text.Localize();
            };
            return item;
        }
    }
}
