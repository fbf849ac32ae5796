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
	}
}
