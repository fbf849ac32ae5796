// Plain stand-in for the host application's VerticalSpacer (an empty filler).
namespace ZenbeLio.Agg.UI
{
	public class VerticalSpacer : GuiWidget
	{
	}
}
