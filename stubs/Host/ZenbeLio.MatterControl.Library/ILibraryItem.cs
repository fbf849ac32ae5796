// Plain stand-in for the host application's ILibraryItem: an item the library can put on the bed.
namespace ZenbeLio.MatterControl.Library
{
	public interface ILibraryItem
	{
		string ID { get; }

		string Name { get; }

		/// <summary>A protected item cannot be changed or removed.</summary>
		bool IsProtected => false;
	}
}
