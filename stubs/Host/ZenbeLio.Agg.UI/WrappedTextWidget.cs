// Plain stand-in for the host application's WrappedTextWidget (a label that wraps; nothing is drawn).
namespace ZenbeLio.Agg.UI
{
	public class WrappedTextWidget : GuiWidget
	{
		public WrappedTextWidget(string text, double pointSize = 12, Justification justification = Justification.Left, Color textColor = default, bool doubleBufferText = true)
		{
			Text = text;
			TextColor = textColor;
		}

		public Color TextColor { get; set; }
	}
}
