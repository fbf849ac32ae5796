// Plain stand-in for the host application's TextWidget (a label; nothing is drawn).
using ZenbeLio.Agg.Font;

namespace ZenbeLio.Agg.UI
{
	public enum Justification
	{
		Left
	}

	public class TextWidget : GuiWidget
	{
		/// <summary>
		/// Drops position, justification, underline, typeface and bold; the host's TextWidget uses
		/// them.
		/// </summary>
		public TextWidget(string text, double x = 0, double y = 0, double pointSize = 12, Justification justification = Justification.Left, Color textColor = default, bool ellipsisIfClipped = true, bool underline = false, Color backgroundColor = default, TypeFace typeFace = null, bool bold = false)
		{
			Text = text;
			PointSize = pointSize;
			TextColor = textColor;
			EllipsisIfClipped = ellipsisIfClipped;
			BackgroundColor = backgroundColor;
		}

		public double PointSize { get; set; }
		public Color TextColor { get; set; }
		public bool EllipsisIfClipped { get; set; }
		public bool AutoExpandBoundsToText { get; set; }
	}
}
