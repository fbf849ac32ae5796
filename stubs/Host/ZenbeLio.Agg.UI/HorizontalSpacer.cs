// Plain stand-in for the host application's HorizontalSpacer (empty room that stretches across).
namespace ZenbeLio.Agg.UI
{
	public class HorizontalSpacer : GuiWidget
	{
		public HorizontalSpacer()
		{
			HAnchor = HAnchor.Stretch;
		}
	}
}
