// Plain stand-in for the host application's NumberField: a text edit for a number; what the user types becomes the value.
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class NumberField : TextField
	{
		public NumberField(ThemeConfig theme)
			: base(theme)
		{
		}
	}
}
