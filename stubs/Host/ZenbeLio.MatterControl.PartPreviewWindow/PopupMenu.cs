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
			var menuItem = new MenuItem { Text = name, Name = name + " Menu Item", Icon = icon };
			AddChild(menuItem);
			return menuItem;
		}

		public GuiWidget CreateSeparator()
		{
			return AddChild(new GuiWidget { Name = "Separator" });
		}

		public class MenuItem : GuiWidget
		{
			public ImageBuffer Icon { get; set; }
		}
	}
}
