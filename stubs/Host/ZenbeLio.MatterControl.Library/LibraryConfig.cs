// Plain stand-in for the host application's LibraryConfig: the library's root folder, the folder shown and the folders plug-ins add at the root.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeLio.DataConverters3D;

namespace ZenbeLio.MatterControl.Library
{
	public class LibraryConfig
	{
		public LibraryConfig()
		{
			RootLibaryContainer = new RootLibraryContainer(this);
			ActiveContainer = RootLibaryContainer;
		}

		public ILibraryContainer RootLibaryContainer { get; }

		/// <summary>The folders at the root, each shown while its condition holds.</summary>
		public List<(ILibraryContainerLink Link, Func<bool> Visible)> RootItems { get; } = new List<(ILibraryContainerLink, Func<bool>)>();

		/// <summary>The actions the library offers on selected items, beside its own; plug-ins add to them.</summary>
		public List<LibraryAction> MenuExtensions { get; } = new List<LibraryAction>();

		/// <summary>The design tools the library offers (its "Design Apps"), by name; plug-ins add to them.</summary>
		public Dictionary<string, Func<Task<IObject3D>>> DesignTools { get; } = new Dictionary<string, Func<Task<IObject3D>>>();

		public ILibraryContainer ActiveContainer { get; set; }

		public void RegisterContainer(ILibraryContainerLink containerLink, Func<bool> visible = null)
		{
			RootItems.Add((containerLink, visible ?? (() => true)));
		}

		public class LibraryAction
		{
			public string Title { get; set; }

			public Func<IEnumerable<ILibraryItem>, bool> IsEnabled { get; set; }

			public Action<IEnumerable<ILibraryItem>> Action { get; set; }
		}

		private class RootLibraryContainer : LibraryContainer
		{
			private readonly LibraryConfig library;

			public RootLibraryContainer(LibraryConfig library)
			{
				this.library = library;
				ID = "root";
				Name = "Home";
			}

			public override void Load()
			{
				ChildContainers = library.RootItems.Where(r => r.Visible()).Select(r => r.Link).ToList();
				OnContentChanged();
			}
		}
	}
}
