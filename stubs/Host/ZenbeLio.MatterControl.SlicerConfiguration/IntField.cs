// Plain stand-in for the host application's IntField: a NumberField holding a whole number.
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class IntField : NumberField
	{
		public IntField(ThemeConfig theme)
			: base(theme)
		{
		}

		public int IntValue
		{
			get => int.TryParse(Value, out int value) ? value : 0;
			set => SetValue(value.ToString(), userInitiated: false);
		}
	}
}
