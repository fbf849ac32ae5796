// Plain stand-in for the host application's ILibraryWritableContainer: a library folder the user can change.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenbeLio.DataConverters3D;

namespace ZenbeLio.MatterControl.Library
{
	public enum ContainerActions
	{
		AddItems, AddContainers, RenameItems, RemoveItems
	}

	public interface ILibraryWritableContainer : ILibraryContainer
	{
		event EventHandler<LibraryItemChangedEventArgs> ItemContentChanged;

		void Add(IEnumerable<ILibraryItem> items);

		void Remove(IEnumerable<ILibraryItem> items);

		void Rename(ILibraryItem item, string revisedName);

		void Move(IEnumerable<ILibraryItem> items, ILibraryWritableContainer sourceContainer);

		Task Save(ILibraryItem item, IObject3D content);

		bool AllowAction(ContainerActions containerActions);
	}

	public class LibraryItemChangedEventArgs : EventArgs
	{
		/// <summary>
		/// This stub drops the item, while the host's class keeps it in a LibraryItem property.
		/// </summary>
		public LibraryItemChangedEventArgs(ILibraryItem libraryItem)
		{
		}
	}
}
