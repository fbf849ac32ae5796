// Plain stand-in for the host application's TreeView: holds the selected TreeNode and raises AfterSelect when it changes.
using System;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.CustomWidgets
{
	public class TreeView : ScrollableWidget
	{
		private TreeNode selectedNode;

		public TreeView(ThemeConfig theme)
			: base(true)
		{
		}

		public event EventHandler<TreeNode> AfterSelect;

		public TreeNode SelectedNode
		{
			get => selectedNode;
			set
			{
				if (selectedNode != value)
				{
					selectedNode = value;
					AfterSelect?.Invoke(this, value);
				}
			}
		}
	}
}
