// Plain stand-in for the host application's GuiWidget: a tree of widgets with stored properties and raised events; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using ZenbeLio.Agg;

namespace ZenbeLio.Agg.UI
{
	public class GuiWidget
	{
		private string text = "";

		public List<GuiWidget> Children { get; } = new List<GuiWidget>();

		public GuiWidget Parent { get; private set; }

		public string Name { get; set; }

		public virtual string Text
		{
			get => text;
			set => text = value;
		}

		public bool Visible { get; set; } = true;

		public bool Enabled { get; set; } = true;

		public bool HasBeenClosed { get; private set; }

		public HAnchor HAnchor { get; set; }

		public VAnchor VAnchor { get; set; }

		public BorderDouble Margin { get; set; }

		public BorderDouble Padding { get; set; }

		public BorderDouble Border { get; set; }

		public Color BackgroundColor { get; set; }

		public Color BorderColor { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }

		public string ToolTipText { get; set; }

		public bool Selectable { get; set; } = true;

		public event EventHandler<MouseEventArgs> Click;

		public event EventHandler Closed;

		public virtual GuiWidget AddChild(GuiWidget childToAdd, int indexInChildrenList = -1)
		{
			childToAdd.Parent?.RemoveChild(childToAdd);
			childToAdd.Parent = this;
			if (indexInChildrenList < 0 || indexInChildrenList > Children.Count)
			{
				Children.Add(childToAdd);
			}
			else
			{
				Children.Insert(indexInChildrenList, childToAdd);
			}

			return childToAdd;
		}

		public virtual void RemoveChild(GuiWidget childToRemove)
		{
			if (Children.Remove(childToRemove))
			{
				childToRemove.Parent = null;
			}
		}

		public void RemoveChildren()
		{
			foreach (var child in Children.ToArray())
			{
				RemoveChild(child);
			}
		}

		public IEnumerable<T> Parents<T>() where T : GuiWidget
		{
			for (var parent = Parent; parent != null; parent = parent.Parent)
			{
				if (parent is T found)
				{
					yield return found;
				}
			}
		}

		public void Close()
		{
			if (HasBeenClosed)
			{
				return;
			}

			HasBeenClosed = true;
			foreach (var child in Children.ToArray())
			{
				child.Close();
			}

			Parent?.RemoveChild(this);
			OnClosed(EventArgs.Empty);
		}

		public virtual void OnClosed(EventArgs e)
		{
			Closed?.Invoke(this, e);
		}

		public virtual void OnClick(MouseEventArgs mouseEvent)
		{
			Click?.Invoke(this, mouseEvent);
		}

		public void InvokeClick()
		{
			OnClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
		}

		public VectorMath.Vector2 MinimumSize { get; set; }

		public void AnchorAll()
		{
			HAnchor = HAnchor.Stretch;
			VAnchor = VAnchor.Stretch;
		}

		public void Invalidate()
		{
		}
	}
}
