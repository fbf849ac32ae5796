// Plain stand-in for the host application's DoubleField: a NumberField holding a decimal number.
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class DoubleField : NumberField
	{
		public DoubleField(ThemeConfig theme)
			: base(theme)
		{
		}
	}
}
