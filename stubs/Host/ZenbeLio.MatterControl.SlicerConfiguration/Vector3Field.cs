// Plain stand-in for the host application's Vector3Field: three text edits (X, Y, Z); the value is "x,y,z".
using System.Globalization;
using System.Linq;
using ZenbeLio.Agg.UI;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class Vector3Field : UIField
	{
		private readonly TextEditWidget[] edits;

		public Vector3Field(ThemeConfig theme)
		{
			Content = new FlowLayoutWidget();
			edits = new[] { "X", "Y", "Z" }.Select(axis => new TextEditWidget("0") { Name = axis + " Field" }).ToArray();
			foreach (var edit in edits)
			{
				Content.AddChild(edit);
				edit.EditComplete += (s, e) => SetValue(string.Join(",", edits.Select(x => x.Text)), userInitiated: true);
			}
		}

		public Vector3 Vector3
		{
			get
			{
				var parts = (Value ?? "0,0,0").Split(',').Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0).ToArray();
				return new Vector3(parts[0], parts[1], parts[2]);
			}

			set => SetValue(string.Join(",", new[] { value.X, value.Y, value.Z }.Select(v => v.ToString(CultureInfo.InvariantCulture))), userInitiated: false);
		}

		public void SetSubEnable(bool x, bool y, bool z)
		{
			edits[0].Enabled = x;
			edits[1].Enabled = y;
			edits[2].Enabled = z;
		}

		protected override void OnValueChanged(FieldChangedEventArgs fieldChangedEventArgs)
		{
			var parts = Value.Split(',');
			for (int i = 0; i < 3 && i < parts.Length; i++)
			{
				edits[i].Text = parts[i];
			}

			base.OnValueChanged(fieldChangedEventArgs);
		}
	}
}
