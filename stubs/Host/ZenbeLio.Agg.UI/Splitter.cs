// Plain stand-in for the host application's Splitter: two panels side by side.
namespace ZenbeLio.Agg.UI
{
	public class Splitter : GuiWidget
	{
		public Splitter()
		{
			AddChild(Panel1);
			AddChild(Panel2);
		}

		public GuiWidget Panel1 { get; } = new GuiWidget();

		public GuiWidget Panel2 { get; } = new GuiWidget();

		public int SplitterDistance { get; set; }

		public double SplitterSize { get; set; }

		public Color SplitterBackground { get; set; }
	}
}
