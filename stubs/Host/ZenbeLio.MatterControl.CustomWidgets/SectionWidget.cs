// Plain stand-in for the host application's SectionWidget: a titled section holding one content widget.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class SectionWidget : FlowLayoutWidget
	{
		public SectionWidget(string sectionTitle, GuiWidget sectionContent, ThemeConfig theme, GuiWidget rightAlignedContent = null)
			: base(FlowDirection.TopToBottom)
		{
			Text = sectionTitle;
			var header = AddChild(new FlowLayoutWidget());
			header.AddChild(new TextWidget(sectionTitle, pointSize: theme.FontSize10, textColor: theme.TextColor));
			if (rightAlignedContent != null)
			{
				header.AddChild(rightAlignedContent);
			}

			ContentPanel = AddChild(sectionContent);
		}

		public GuiWidget ContentPanel { get; }
	}
}
