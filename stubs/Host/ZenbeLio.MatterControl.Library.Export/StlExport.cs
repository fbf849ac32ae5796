// Plain stand-in for the host application's StlExport: nothing of it is called beyond its creation.
namespace ZenbeLio.MatterControl.Library.Export
{
	public class StlExport
	{
	}
}
