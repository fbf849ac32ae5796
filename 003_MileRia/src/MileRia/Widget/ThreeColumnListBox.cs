/*
 * A bordered list with a header row above a ListBox of ThreeItemRow entries. The rows are also
 * indexed by each row's Key. Adding a row whose key already exists first removes the old row, so
 * each key appears at most once. The ListBox's selection-change event is forwarded as this
 * control's SelectedValueChanged.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MileRia.Widget
{
    public class ThreeColumnListBox : FlowLayoutWidget
    {
        private ListBox listBox;
        public ThreeItemRow title;

        private Dictionary<string, ThreeItemRow> rows;

        public event EventHandler SelectedValueChanged;
		public int SelectedIndex
		{
			get
			{
				return listBox.SelectedIndex;
			}
		}

		public ThreeItemRow SelectedItem
		{
			get
			{
				// The selected row is returned only when the selected list item has exactly one
				// child. Otherwise, or with no selection, the result is null.
				if (listBox.SelectedItem != null
					&& listBox.SelectedItem.Children.Count == 1)
				{
					return (ThreeItemRow)listBox.SelectedItem.Children.First();
				}
				return null;
			}
		}

		public ThreeColumnListBox(RectangleDouble rectangle) :
            base(FlowDirection.LeftToRight)
		{
            // The layout engine is replaced with top-to-bottom, so the header stacks above the
            // list even though the base is created left-to-right.
            this.LayoutEngine = new LayoutEngineFlow(FlowDirection.TopToBottom);
			this.Border = new BorderDouble(1);
            this.BorderColor = Color.LightGray;
			listBox = new ListBox(rectangle);
            rows = new Dictionary<string, ThreeItemRow>();

            title = new ThreeItemRow(new BorderDouble(1))
            {
                Padding = new BorderDouble(4, 0, 0, 0),
                Margin = new BorderDouble(0, 4, 0, 0),
			};
			this.AddChild(title);
			this.AddChild(listBox);
            listBox.VerticalScrollBar.SetScrollBarItemColor(Color.Gray);

            listBox.SelectedValueChanged += (s, e) =>
            {
                // The sender passed on is the inner ListBox, not this control.
                SelectedValueChanged?.Invoke(s, e);
            };
        }

        public void AddRow(ThreeItemRow row)
        {
            // A replaced row is removed and then appended at the end, so it moves to the bottom of
            // the list.
            if (rows.ContainsKey(row.Key))
            {
                RemoveRow(row.Key);
            }

            listBox.AddChild(row);
            // The dictionary keeps the Key read at this moment. Changing the row's first cell text
            // afterwards leaves it stored under its old key.
            rows[row.Key] = row;
            Invalidate();
        }

        public void RemoveRow(string key)
        {
            if (rows.TryGetValue(key, out ThreeItemRow row))
            {
                listBox.RemoveChild(row);
                rows.Remove(key);
            }
        }

        /// <summary>
        /// Only rows added through AddRow are removed. The header row stays.
        /// </summary>
        public void ClearRow()
        {
            foreach (var kvp in rows)
            {
                listBox.RemoveChild(kvp.Value);
            }
            rows.Clear();
        }
    }
}
