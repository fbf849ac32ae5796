// Plain stand-in for the host application's SystemWindow (the outermost widget of a window).
namespace ZenbeLio.Agg.UI
{
	public class SystemWindow : GuiWidget
	{
		public SystemWindow(double width, double height)
		{
			Width = width;
			Height = height;
		}
	}
}
