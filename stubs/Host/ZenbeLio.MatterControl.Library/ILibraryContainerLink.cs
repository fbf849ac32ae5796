// Plain stand-in for the host application's ILibraryContainerLink: a library item that opens a folder.
using System.Threading.Tasks;

namespace ZenbeLio.MatterControl.Library
{
	public interface ILibraryContainerLink : ILibraryItem
	{
		Task<ILibraryContainer> GetContainer(System.Action<double, string> reportProgress);
	}
}
