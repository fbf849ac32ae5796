// Plain stand-in for the host application's MockLibraryItem: an item known by its ID only.
namespace ZenbeLio.MatterControl.Library
{
	public class MockLibraryItem : ILibraryItem
	{
		public string ID { get; set; }

		public string Name { get; set; }
	}
}
