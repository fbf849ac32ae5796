// Plain stand-in for the host application's ThemeConfig (font sizes and colours; stored only).
using ZenbeLio.Agg;

namespace ZenbeLio.MatterControl
{
	public class ThemeConfig
	{
		public double FontSize10 { get; set; } = 10;

		public bool InvertIcons { get; set; }

		public Color TextColor { get; set; } = new Color(0, 0, 0);

		public Color MinimalShade { get; set; } = new Color(0, 0, 0, 15);

		public Color PrimaryAccentColor { get; set; } = new Color(0, 100, 200);

		public Color LightTextColor { get; set; } = new Color(100, 100, 100);

		public double DefaultFontSize { get; set; } = 11;

		public double FontSize8 { get; set; } = 8;

		public ZenbeLio.Agg.UI.BorderDouble DefaultContainerPadding { get; set; } = new ZenbeLio.Agg.UI.BorderDouble(10);

		public double FontSize9 { get; set; } = 9;

		public Color BackgroundColor { get; set; } = new Color(255, 255, 255);

		public Color Shade { get; set; } = new Color(0, 0, 0, 40);

		public double ButtonHeight { get; set; } = 32;

		public ZenbeLio.Agg.UI.BorderDouble ButtonSpacing { get; set; } = new ZenbeLio.Agg.UI.BorderDouble(3, 0, 0, 0);

		public ZenbeLio.Agg.UI.BorderDouble SeparatorMargin { get; set; } = new ZenbeLio.Agg.UI.BorderDouble(4, 0);

		public ZenbeLio.Agg.UI.BorderDouble TabbarPadding { get; set; } = new ZenbeLio.Agg.UI.BorderDouble(3, 1);

		public ZenbeLio.Agg.UI.BorderDouble TextButtonPadding { get; set; } = new ZenbeLio.Agg.UI.BorderDouble(14, 0);

		public ZenbeLio.Agg.UI.BorderDouble ToolbarPadding { get; set; } = new ZenbeLio.Agg.UI.BorderDouble(3, 1);

		public Color ToolbarButtonBackground { get; set; } = new Color(0, 0, 0, 0);

		public Color ToolbarButtonDown { get; set; } = new Color(0, 0, 0, 60);

		public double SplitterWidth { get; set; } = 5;

		public Color SplitterBackground { get; set; } = new Color(0, 0, 0, 30);

		public Color GetBorderColor(int alpha) => new Color(TextColor.red, TextColor.green, TextColor.blue, alpha);

		public void ApplyBoxStyle(ZenbeLio.Agg.UI.GuiWidget widget)
		{
			widget.BackgroundColor = MinimalShade;
		}

		public void ApplyPrimaryActionStyle(ZenbeLio.Agg.UI.GuiWidget widget)
		{
			widget.BackgroundColor = PrimaryAccentColor;
		}

		public CustomWidgets.TextButton CreateDialogButton(string text) => new CustomWidgets.TextButton(text, this) { Name = text + " Button" };
	}
}
