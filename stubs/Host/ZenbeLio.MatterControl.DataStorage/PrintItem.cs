// Plain stand-in for the host application's PrintItem: a file of the library.
namespace ZenbeLio.MatterControl.DataStorage
{
	public class PrintItem
	{
		public string FileLocation { get; set; }
	}
}
