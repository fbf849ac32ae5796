/*
 * Builds a settings row made of a title label and a drop-down list. The short constructor stacks
 * the two top to bottom through CreateDropDownRow, with a label that sizes itself to its text. The
 * margin constructor places them side by side with a fixed-width label. ChangeLanguage localizes
 * the title again and tells the list to update its own text.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.VectorMath;

namespace MileRia.Widget
{
	public class DropDownRow:FlowLayoutWidget
	{
		
		public WDropDownList dropDown;
		private ThemeConfig theme;
		public TextWidget titleWidget { get; private set; }
		public string Title { get; private set; }
		/// <summary>
		/// A left value above 0 indents both the label and the list by that amount.
		/// </summary>
		public DropDownRow(string title, ThemeConfig theme, int left=0):base(FlowDirection.LeftToRight)
		{
            LayoutEngine = new LayoutEngineFlow(FlowDirection.TopToBottom);
            this.theme = theme;
			Title = title;
			CreateDropDownRow(title, left);
		}

		/// <summary>
		/// The label's width is fixed at textWidth (200 by default) and does not grow with its
		/// text; left is used as the left margin of both the label and the list.
		/// </summary>
		public DropDownRow(string title, ThemeConfig theme, BorderDouble margin, int left = 0, int textWidth = 200) : base(FlowDirection.LeftToRight)
		{
			LayoutEngine = new LayoutEngineFlow(FlowDirection.LeftToRight);
			this.theme = theme;
			Title = title;
			this.Margin = margin;

			titleWidget = new TextWidget(
			   title,
		   0,
		   0,
		   theme.DefaultFontSize)
			{
				AutoExpandBoundsToText = false,
				Width=textWidth,
				VAnchor = VAnchor.Center,
				Margin = new BorderDouble(left, 0, 0, 0)

			};

			this.AddChild(this.titleWidget);
	
			dropDown = new WDropDownList("", theme)
			{
				MinimumSize = new Vector2(200, 20),
			};
	
			dropDown.Margin = new BorderDouble(left, 0, 0, 0);
			this.AddChild(dropDown);
		}

		public void CreateDropDownRow(string title,int left)
		{
			titleWidget = new TextWidget(
				title,
			0,
			0,
			theme.DefaultFontSize)
			{

				AutoExpandBoundsToText = true

			};
			dropDown = new WDropDownList("", theme)
			{
				MinimumSize = new Vector2(200, 20),
			};

			this.AddChild(titleWidget);
			this.AddChild(dropDown);
			if (left > 0)
			{
				this.titleWidget.Margin = new BorderDouble(left, 0, 0, 0);
				this.dropDown.Margin = new BorderDouble(left, 0, 0, 0);
			}

		}

		/// <summary>
		/// Localizes from Title, the text given to the constructor, so each language change starts
		/// from that text and not from an earlier translation.
		/// </summary>
		public void ChangeLanguage()
		{
            titleWidget.Text = Title.Localize();
            dropDown.LanguageChange();
		}
	}
}
