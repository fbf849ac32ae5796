// Plain stand-in for the host application's PopupMenu: a column of menu items and separators.
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class PopupMenu : FlowLayoutWidget
	{
		public PopupMenu(ThemeConfig theme)
			: base(FlowDirection.TopToBottom)
		{
		}

		public MenuItem CreateMenuItem(string name, ImageBuffer icon = null, string shortCut = null)
		{
			var menuItem = new MenuItem { Text = name, Name = name + " Menu Item" };
			AddChild(menuItem);
			return menuItem;
		}

		public bool CloseAfterClick { get; set; }

		/// <summary>An item with a check state read from getter; a click hands the new state to setter (true for a radio item), then closes the menu if CloseAfterClick.</summary>
		public MenuItem CreateBoolMenuItem(string name, ImageBuffer icon, System.Func<bool> getter, System.Action<bool> setter, bool useRadioStyle = false, System.Collections.Generic.IList<GuiWidget> siblingRadioButtonList = null)
		{
			var menuItem = CreateMenuItem(name, icon);
			siblingRadioButtonList?.Add(menuItem);
			menuItem.Click += (s, e) =>
			{
				setter(useRadioStyle || !getter());
				if (CloseAfterClick)
				{
					Close();
				}
			};
			return menuItem;
		}

		public GuiWidget CreateSeparator()
		{
			return AddChild(new GuiWidget { Name = "Separator" });
		}

		public class MenuItem : GuiWidget
		{
		}
	}
}
