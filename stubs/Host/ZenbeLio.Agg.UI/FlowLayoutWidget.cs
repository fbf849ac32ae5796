// Plain stand-in for the host application's FlowLayoutWidget (children in a row or a column; nothing is laid out).
namespace ZenbeLio.Agg.UI
{
	public enum FlowDirection
	{
		LeftToRight, TopToBottom
	}

	public class FlowLayoutWidget : GuiWidget
	{
		public FlowLayoutWidget(FlowDirection direction = FlowDirection.LeftToRight)
		{
			FlowDirection = direction;
		}

		public FlowDirection FlowDirection { get; set; }

		public LayoutEngineFlow LayoutEngine { get; set; }
	}
}
