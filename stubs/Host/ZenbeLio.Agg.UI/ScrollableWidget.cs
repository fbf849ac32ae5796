// Plain stand-in for the host application's ScrollableWidget: children go into its ScrollArea; nothing scrolls.
namespace ZenbeLio.Agg.UI
{
	public class ScrollableWidget : GuiWidget
	{
		public ScrollableWidget(bool horizontalScroll = false, bool autoScroll = false)
		{
			ScrollArea = new FlowLayoutWidget(FlowDirection.TopToBottom);
			base.AddChild(ScrollArea);
		}

		public GuiWidget ScrollArea { get; }

		public ScrollBar VerticalScrollBar { get; } = new ScrollBar();

		public override GuiWidget AddChild(GuiWidget childToAdd, int indexInChildrenList = -1)
		{
			return ScrollArea == null ? base.AddChild(childToAdd, indexInChildrenList) : ScrollArea.AddChild(childToAdd, indexInChildrenList);
		}

		public override void RemoveChild(GuiWidget childToRemove)
		{
			ScrollArea.RemoveChild(childToRemove);
		}

		/// <summary>Lets a widget that was taken out of its parent be added again.</summary>
		public void ClearRemovedFlag()
		{
		}
	}

	public class ScrollBar : GuiWidget
	{
		public void SetScrollBarItemColor(Color color)
		{
		}
	}
}
