// Plain stand-in for the host application's LibraryContainer: the base of library folders, holding what Load() found.
using System;
using System.Collections.Generic;

namespace ZenbeLio.MatterControl.Library
{
	public abstract class LibraryContainer : ILibraryContainer
	{
		public string ID { get; set; }

		public string Name { get; set; }

		public bool IsProtected { get; protected set; } = true;

		/// <summary>Set when the content changed and the folder must be loaded again.</summary>
		public bool IsDirty { get; set; }

		public List<ILibraryContainerLink> ChildContainers { get; set; } = new List<ILibraryContainerLink>();

		public List<ILibraryItem> Items { get; set; } = new List<ILibraryItem>();

		public event EventHandler ContentChanged;

		public abstract void Load();

		public void OnContentChanged()
		{
			ContentChanged?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Dispose()
		{
		}
	}
}
