// Plain stand-in for the host application's CreateFolderItem: the request to add a folder of this name.
namespace ZenbeLio.MatterControl.Library
{
	public class CreateFolderItem : ILibraryItem
	{
		public string ID { get; set; }

		public string Name { get; set; }
	}
}
