// Plain stand-in for the host application's MHPasswordTextEditWidget: a text field whose text can be hidden.
namespace ZenbeLio.MatterControl
{
	public class MHPasswordTextEditWidget : MHTextEditWidget
	{
		public MHPasswordTextEditWidget(string text = "", ThemeConfig theme = null, double pixelWidth = 0, double pixelHeight = 0, bool multiLine = false, int tabIndex = 0, string messageWhenEmpty = null)
			: base(text, theme, pixelWidth, pixelHeight, multiLine, tabIndex, messageWhenEmpty)
		{
		}

		public bool Hidden { get; set; } = true;
	}
}
