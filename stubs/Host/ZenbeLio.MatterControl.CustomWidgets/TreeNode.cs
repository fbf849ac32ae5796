// Plain stand-in for the host application's TreeNode: a labelled node; a click selects it in its TreeView.
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class TreeNode : FlowLayoutWidget
	{
		public TreeNode(ThemeConfig theme)
			: base(FlowDirection.TopToBottom)
		{
		}

		public object Tag { get; set; }

		public TreeView TreeView { get; set; }

		public Color TextColor { get; set; }

		public double PointSize { get; set; }

		public override void OnClick(MouseEventArgs mouseEvent)
		{
			if (TreeView != null)
			{
				TreeView.SelectedNode = this;
			}

			base.OnClick(mouseEvent);
		}
	}
}
