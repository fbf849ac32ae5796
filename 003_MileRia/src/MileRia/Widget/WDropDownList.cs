using System;
using System.Collections.Generic;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;

namespace MileRia.Widget
{
    /// <summary>
    /// Drop-down list whose items added by AddItemT keep their untranslated name and show it
    /// localized; the CodeSet methods change the selection without raising SelectionChanged.
    /// </summary>
    public class WDropDownList : MHDropDownList
    {
        private readonly Dictionary<MenuItem, string> rawNames = new Dictionary<MenuItem, string>();
        private bool settingByCode;

        public WDropDownList(string noSelectionString, ThemeConfig theme, Direction direction = Direction.Down, double maxHeight = 0, bool useLeftIcons = false)
            : base(noSelectionString, theme, direction, maxHeight, useLeftIcons)
        {
        }

        /// <summary>
        /// Adds an item showing the name localized; its value is the given value, else the name.
        /// </summary>
        public MenuItem AddItemT(string rawName, string value = null, ImageBuffer icon = null)
        {
            var item = AddItem(rawName.Localize(), value ?? rawName);
            rawNames[item] = rawName;
            return item;
        }

        public void ClearItems()
        {
            MenuItems.Clear();
            rawNames.Clear();
            CodeSetSelectedIndex(-1);
        }

        public void CodeSetSelectedIndex(int index)
        {
            settingByCode = true;
            SelectedIndex = index;
            settingByCode = false;
        }

        public void CodeSetSelectedValue(string value)
        {
            CodeSetSelectedIndex(MenuItems.FindIndex(item => item.Value == value));
        }

        /// <summary>
        /// The untranslated name of the selected item.
        /// </summary>
        public string SelectedRawName()
        {
            if (SelectedIndex < 0 || SelectedIndex >= MenuItems.Count)
            {
                return null;
            }

            var item = MenuItems[SelectedIndex];
            return rawNames.TryGetValue(item, out string rawName) ? rawName : item.Text;
        }

        public void LanguageChange()
        {
            foreach (var item in MenuItems)
            {
                if (rawNames.TryGetValue(item, out string rawName))
                {
                    item.Text = rawName.Localize();
                }
            }
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            if (!settingByCode)
            {
                base.OnSelectionChanged(e);
            }
        }
    }
}
