// Plain stand-in for the host application's ListBox: each added widget becomes an item; a click on an item selects it.
using System;
using System.Linq;

namespace ZenbeLio.Agg.UI
{
	public class ListBox : ScrollableWidget
	{
		private int selectedIndex = -1;

		public ListBox(RectangleDouble bounds)
			: base(false)
		{
			Width = bounds.Width;
			Height = bounds.Height;
		}

		public event EventHandler SelectedValueChanged;

		public int SelectedIndex
		{
			get => selectedIndex;
			set
			{
				if (selectedIndex != value)
				{
					selectedIndex = value;
					SelectedValueChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>The selected item: the entry that holds the added widget.</summary>
		public GuiWidget SelectedItem => selectedIndex >= 0 && selectedIndex < ScrollArea.Children.Count ? ScrollArea.Children[selectedIndex] : null;

		public override GuiWidget AddChild(GuiWidget childToAdd, int indexInChildrenList = -1)
		{
			var item = new GuiWidget();
			item.AddChild(childToAdd);
			item.Click += (s, e) => SelectedIndex = ScrollArea.Children.IndexOf(item);
			return base.AddChild(item, indexInChildrenList);
		}

		public override void RemoveChild(GuiWidget childToRemove)
		{
			var item = ScrollArea.Children.FirstOrDefault(c => c == childToRemove || c.Children.Contains(childToRemove));
			if (item != null)
			{
				base.RemoveChild(item);
			}
		}
	}
}
