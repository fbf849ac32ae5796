// Plain stand-in for the host application's Color (an RGBA value; nothing is drawn).
namespace ZenbeLio.Agg
{
	public struct Color
	{
		public byte red;
		public byte green;
		public byte blue;
		public byte alpha;

		public Color(int red, int green, int blue, int alpha = 255)
		{
			this.red = (byte)red;
			this.green = (byte)green;
			this.blue = (byte)blue;
			this.alpha = (byte)alpha;
		}

		public Color(Color color)
			: this(color.red, color.green, color.blue, color.alpha)
		{
		}

		public Color(Color color, int alpha)
			: this(color.red, color.green, color.blue, alpha)
		{
		}

		public static Color White => new Color(255, 255, 255);

		public static Color Gray => new Color(128, 128, 128);

		public static Color LightGray => new Color(211, 211, 211);

		public static Color Transparent => new Color(0, 0, 0, 0);

		/// <summary>Colours are only stored, so the colour is kept as it is.</summary>
		public Color WithContrast(Color background, double ratio) => this;

		public Color ToColor() => this;

		public static Color Red => new Color(255, 0, 0);

		public static Color Cyan => new Color(0, 255, 255);

		public override string ToString() => $"#{red:X2}{green:X2}{blue:X2}{alpha:X2}";
	}
}
