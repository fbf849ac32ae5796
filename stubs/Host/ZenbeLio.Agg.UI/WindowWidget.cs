// Plain stand-in for the host application's WindowWidget: a movable window with a title bar and a client area.
namespace ZenbeLio.Agg.UI
{
	public class WindowWidget : GuiWidget
	{
		public WindowWidget(RectangleDouble bounds)
			: this(bounds.Width, bounds.Height)
		{
			Position = new VectorMath.Vector2(bounds.Left, bounds.Bottom);
		}

		public WindowWidget(double width, double height)
		{
			Width = width;
			Height = height;
			AddChild(TitleBar = new FlowLayoutWidget());
			AddChild(ClientArea = new GuiWidget());
		}

		public GuiWidget TitleBar { get; }

		public GuiWidget ClientArea { get; }

		public Color WindowBorderColor { get; set; }
	}
}
