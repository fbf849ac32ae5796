// Plain stand-in for the host application's ILibraryContainer: a folder of the library, with its sub-folders (links) and items.
using System;
using System.Collections.Generic;

namespace ZenbeLio.MatterControl.Library
{
	public interface ILibraryContainer : IDisposable
	{
		string ID { get; }

		string Name { get; }

		bool IsProtected { get; }

		List<ILibraryContainerLink> ChildContainers { get; }

		List<ILibraryItem> Items { get; }

		event EventHandler ContentChanged;

		void Load();
	}
}
