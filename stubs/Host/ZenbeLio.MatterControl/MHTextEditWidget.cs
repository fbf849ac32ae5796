// Plain stand-in for the host application's MHTextEditWidget: a text field around an edit widget that raises EditComplete.
using System;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl
{
	public class MHTextEditWidget : GuiWidget
	{
		public MHTextEditWidget(string text = "", ThemeConfig theme = null, double pixelWidth = 0, double pixelHeight = 0, bool multiLine = false, int tabIndex = 0, string messageWhenEmpty = null)
		{
			ActualTextEditWidget = new TextEditWidget(text);
			AddChild(ActualTextEditWidget);
			MessageWhenEmpty = messageWhenEmpty;
		}

		public TextEditWidget ActualTextEditWidget { get; }

		public string MessageWhenEmpty { get; set; }

		public bool ReadOnly { get; set; }

		public override string Text
		{
			get => ActualTextEditWidget.Text;
			set => ActualTextEditWidget.Text = value;
		}
	}

	/// <summary>The edit widget inside a text field: typing ends with EditComplete.</summary>
	public class TextEditWidget : GuiWidget
	{
		public TextEditWidget(string text)
		{
			Text = text;
		}

		public TextEditWidget(string text, double x, double y, double pointSize, double pixelWidth, double pixelHeight)
			: this(text)
		{
			Width = pixelWidth;
			Height = pixelHeight;
		}

		public ZenbeLio.Agg.Color TextColor { get; set; }

		public event EventHandler EditComplete;

		public event KeyEventHandler EnterPressed;

		public void ClearUndoHistory()
		{
		}

		/// <summary>What the host does when the user types text and leaves the field.</summary>
		public void Type(string text)
		{
			Text = text;
			EditComplete?.Invoke(this, EventArgs.Empty);
		}
	}

	public delegate void KeyEventHandler(object sender, KeyEventArgs keyEvent);
}
