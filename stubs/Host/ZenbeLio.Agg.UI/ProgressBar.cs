// Plain stand-in for the host application's ProgressBar (a ratio; nothing is drawn).
namespace ZenbeLio.Agg.UI
{
	public class ProgressBar : GuiWidget
	{
		public Color FillColor { get; set; }

		public double RatioComplete { get; set; }
	}
}
