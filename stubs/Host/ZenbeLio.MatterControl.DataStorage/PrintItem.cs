// Plain stand-in for the host application's PrintItem: a named file of the library.
namespace ZenbeLio.MatterControl.DataStorage
{
	public class PrintItem
	{
		public string Name { get; set; }

		public string FileLocation { get; set; }
	}
}
