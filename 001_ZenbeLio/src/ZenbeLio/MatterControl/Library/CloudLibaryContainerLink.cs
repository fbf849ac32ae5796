using System;
using System.Threading.Tasks;

namespace ZenbeLio.MatterControl.Library
{
	/// <summary>
	/// A cloud collection as a folder of the library. Without a key it names the collection by
	/// its key name (none: the user's root collection).
	/// </summary>
	public class CloudLibaryContainerLink : ILibraryContainerLink
	{
		public CloudLibaryContainerLink(string collectionKey, string name, bool isProtected, string collectionKeyName = null)
		{
			this.ID = collectionKey;
			this.Name = name;
			this.IsProtected = isProtected;
			this.CollectionKeyName = collectionKeyName;
		}

		public string ID { get; }

		public string Name { get; set; }

		public bool IsProtected { get; }

		public string CollectionKeyName { get; }

		public Task<ILibraryContainer> GetContainer(Action<double, string> reportProgress)
		{
			return Task.FromResult<ILibraryContainer>(new CloudLibraryWritableContainer(this, this.IsProtected));
		}
	}
}
