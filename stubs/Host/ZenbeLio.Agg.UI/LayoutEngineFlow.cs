// Plain stand-in for the host application's LayoutEngineFlow (the direction a widget's children flow in; nothing is laid out).
namespace ZenbeLio.Agg.UI
{
	public class LayoutEngineFlow
	{
		public LayoutEngineFlow(FlowDirection flowDirection)
		{
		}
	}
}
