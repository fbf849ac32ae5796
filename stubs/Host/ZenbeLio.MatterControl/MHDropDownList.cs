// Plain stand-in for the host application's MHDropDownList: menu items with a text and a value; choosing one (a click on it, or SelectedIndex) raises SelectionChanged.
using System;
using System.Collections.Generic;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl
{
	public class MHDropDownList : GuiWidget
	{
		private int selectedIndex = -1;

		public MHDropDownList(string noSelectionString, ThemeConfig theme, Direction direction = Direction.Down, double maxHeight = 0, bool useLeftIcons = false)
		{
			Text = noSelectionString;
		}

		public List<MenuItem> MenuItems { get; } = new List<MenuItem>();

		public BorderDouble MenuItemsPadding { get; set; }

		public event EventHandler SelectionChanged;

		public int SelectedIndex
		{
			get => selectedIndex;
			set
			{
				if (selectedIndex != value)
				{
					selectedIndex = value;
					OnSelectionChanged(EventArgs.Empty);
				}
			}
		}

		public string SelectedValue => selectedIndex >= 0 && selectedIndex < MenuItems.Count ? MenuItems[selectedIndex].Value : null;

		public string SelectedLabel => selectedIndex >= 0 && selectedIndex < MenuItems.Count ? MenuItems[selectedIndex].Text : null;

		public MenuItem AddItem(string name, string value = null)
		{
			var item = new MenuItem { Text = name, Value = value ?? name, Name = name + " Menu Item" };
			item.Click += (s, e) => SelectedIndex = MenuItems.IndexOf(item);
			MenuItems.Add(item);
			return item;
		}

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			SelectionChanged?.Invoke(this, e);
		}

		public class MenuItem : GuiWidget
		{
			public string Value { get; set; }
		}
	}
}
