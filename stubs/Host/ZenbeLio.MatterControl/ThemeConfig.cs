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

		public CustomWidgets.TextButton CreateDialogButton(string text) => new CustomWidgets.TextButton(text, this) { Name = text + " Button" };
	}
}
