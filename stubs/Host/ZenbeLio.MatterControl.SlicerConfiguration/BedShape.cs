// Plain stand-in for the host application's BedShape.
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public enum BedShape
	{
		Rectangular,
		Circular
	}
}
