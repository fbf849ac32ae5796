// Plain stand-in for the host application's SettingsRow: a label (and help text) followed by its editor.
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl
{
	public class SettingsRow : FlowLayoutWidget
	{
		public SettingsRow(string title, string helpText, ThemeConfig theme, ZenbeLio.Agg.Image.ImageBuffer icon = null)
		{
			Text = title;
			ToolTipText = helpText;
			AddChild(CreateSettingsLabel(title, helpText, theme.TextColor));
		}

		public SettingsRow(string title, string helpText, GuiWidget guiWidget, ThemeConfig theme)
			: this(title, helpText, theme)
		{
			AddChild(guiWidget);
		}

		public static GuiWidget CreateSettingsLabel(string label, string helpText, Color textColor)
		{
			return new TextWidget(label, textColor: textColor) { ToolTipText = helpText };
		}
	}
}
