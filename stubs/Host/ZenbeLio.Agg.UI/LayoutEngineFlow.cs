// Plain stand-in for the host application's LayoutEngineFlow (the direction a widget's children flow in; stored only).
namespace ZenbeLio.Agg.UI
{
	public class LayoutEngineFlow
	{
		public LayoutEngineFlow(FlowDirection flowDirection)
		{
			FlowDirection = flowDirection;
		}

		public FlowDirection FlowDirection { get; }
	}
}
