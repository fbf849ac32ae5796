// Plain stand-in for the host application's GuiWidget: a tree of widgets with stored properties and raised events; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.VectorMath;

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

		private double width;
		private double height;

		public double Width
		{
			get => width;
			set
			{
				if (width != value)
				{
					width = value;
					OnSizeChanged(EventArgs.Empty);
				}
			}
		}

		public double Height
		{
			get => height;
			set
			{
				if (height != value)
				{
					height = value;
					OnSizeChanged(EventArgs.Empty);
				}
			}
		}

		public static double DeviceScale { get; set; } = 1;

		public Vector2 MinimumSize { get; set; }

		/// <summary>The bottom left corner in the parent's space.</summary>
		public Vector2 Position { get; set; }

		public Vector2 Size => new Vector2(Width, Height);

		public RectangleDouble LocalBounds => new RectangleDouble(0, 0, Width, Height);

		public event EventHandler SizeChanged;

		public event EventHandler BoundsChanged;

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

		public virtual void OnSizeChanged(EventArgs e)
		{
			SizeChanged?.Invoke(this, e);
		}

		/// <summary>Nothing is drawn: the host's draw pass reaches each visible widget.</summary>
		public virtual void OnDraw(Graphics2D graphics2D)
		{
			foreach (var child in Children.ToArray())
			{
				if (child.Visible)
				{
					child.OnDraw(graphics2D);
				}
			}
		}

		public void AnchorAll()
		{
			HAnchor = HAnchor.Stretch;
			VAnchor = VAnchor.Stretch;
		}

		/// <summary>
		/// Does nothing in this stub, while the host's GuiWidget gives the widget keyboard focus.
		/// </summary>
		public void Focus()
		{
		}

		public void Unfocus()
		{
		}

		/// <summary>
		/// Adds up only each ancestor's Position here; the host's version applies each widget's
		/// full transform.
		/// </summary>
		public Vector2 TransformToScreenSpace(Vector2 position)
		{
			for (var widget = this; widget != null; widget = widget.Parent)
			{
				position += widget.Position;
			}

			return position;
		}

		public virtual void OnClosed(EventArgs e)
		{
			Closed?.Invoke(this, e);
		}

		public virtual void OnClick(MouseEventArgs mouseEvent)
		{
			Click?.Invoke(this, mouseEvent);
		}

		/// <summary>The user's click: a disabled widget takes none.</summary>
		public void InvokeClick()
		{
			if (Enabled)
			{
				OnClick(new MouseEventArgs(MouseButtons.Left));
			}
		}

		/// <summary>
		/// Does nothing in this stub; in the host it marks the widget to be redrawn.
		/// </summary>
		public void Invalidate()
		{
		}
	}
}
