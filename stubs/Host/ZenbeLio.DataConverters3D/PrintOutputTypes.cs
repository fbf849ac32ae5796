// Plain stand-in for the host application's PrintOutputTypes: what an object prints as.
namespace ZenbeLio.DataConverters3D
{
	public enum PrintOutputTypes
	{
		Default,
		Support
	}
}
