// Plain stand-in for the host application's LeftClipFlowLayoutWidget (a row that clips on its left; nothing is drawn).
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class LeftClipFlowLayoutWidget : FlowLayoutWidget
	{
	}
}
