// Plain stand-in for the host application's Toolbar: children go into its ActionArea; the right anchor item stays beside it.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class Toolbar : FlowLayoutWidget
	{
		public Toolbar(BorderDouble padding, GuiWidget rightAnchorItem = null)
		{
			Padding = padding;
			ActionArea = new FlowLayoutWidget();
			base.AddChild(ActionArea);
			if (rightAnchorItem != null)
			{
				base.AddChild(rightAnchorItem);
			}
		}

		public FlowLayoutWidget ActionArea { get; }

		public override GuiWidget AddChild(GuiWidget childToAdd, int indexInChildrenList = -1)
		{
			return ActionArea == null ? base.AddChild(childToAdd, indexInChildrenList) : ActionArea.AddChild(childToAdd, indexInChildrenList);
		}
	}
}
