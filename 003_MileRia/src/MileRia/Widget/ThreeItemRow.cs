/*
 * A horizontal row of three 12-point text cells that are 130, 110 and 160 wide, 400 in total. The
 * first two cells have right-hand gray borders that act as column dividers. The first cell's
 * current text serves as the row's Key, which ThreeColumnListBox uses to index rows.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace MileRia.Widget
{
	public class ThreeItemRow : FlowLayoutWidget
    {
		public TextWidget item1;
		public TextWidget item2;
		public TextWidget item3;

		public string Key
		{
			get
			{
				// The key is read live from the first cell, so it changes whenever that cell's
				// text changes.
				return item1.Text;
			}
		}

        public ThreeItemRow(BorderDouble border) :
            base(FlowDirection.LeftToRight)
        {
            this.Border = border;
            this.BorderColor = Color.Gray;

            item1 = new TextWidget("", 0, 0, 12, Justification.Left)
            {
                Height = 20,
                Width = 130,
                Border = new BorderDouble(0, 0, 1, 0),
                BorderColor = Color.Gray,
				VAnchor = VAnchor.Center
			};

            item2 = new TextWidget("", 0, 0, 12, Justification.Left)
            {
                Height = 20,
                Width = 110,
                Border = new BorderDouble(0, 0, 1, 0),
                BorderColor = Color.Gray,
				VAnchor = VAnchor.Center
			};

            // The last cell has no right border, because the row's own border closes it off.
            item3 = new TextWidget("", 0, 0, 12, Justification.Left)
            {
                Height = 20,
                Width = 160
            };

			this.AddChild(item1);
			this.AddChild(item2);
			this.AddChild(item3);
		}
    }
}
