// Plain stand-in for the host application's DoubleOrPercentField: a text edit for a length or a percentage ("20%").
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class DoubleOrPercentField : TextField
	{
		public DoubleOrPercentField(ThemeConfig theme)
			: base(theme)
		{
		}
	}
}
