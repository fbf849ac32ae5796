// Plain stand-in for the host application's ApplicationController: the library, background tasks, permission checks and starting a print.
using System;
using System.Threading;
using System.Threading.Tasks;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl.DesignTools;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.PrinterCommunication;

namespace ZenbeLio.MatterControl
{
	public partial class ApplicationController
	{
		public LibraryConfig Library { get; } = new LibraryConfig();

		public RunningTasksConfig Tasks { get; } = new RunningTasksConfig();

		/// <summary>Whether the user holds the permission an item type needs; a plug-in sets it. Unset, nobody does.</summary>
		public Func<Type, bool> UserHasPermissionToType { get; set; }

		/// <summary>The library folder of items shared with the user; a plug-in sets it.</summary>
		public ILibraryContainerLink SharedLibraryLink { get; set; }

		/// <summary>Items marked [RequiresPermissions] are allowed only when the user holds their permission.</summary>
		public bool UserHasPermission(IObject3D item)
		{
			return !item.GetType().IsDefined(typeof(RequiresPermissionsAttribute), true)
				|| UserHasPermissionToType?.Invoke(item.GetType()) == true;
		}

		public async void SwitchToSharedLibrary()
		{
			if (SharedLibraryLink != null)
			{
				Library.ActiveContainer = await SharedLibraryLink.GetContainer(null);
			}
		}

		/// <summary>Starts printing the bed: the connection goes to Printing with the item's name.</summary>
		public Task PrintPart(PrinterConfig printer, EditContext editContext, ILibraryContainer destinationContext, CancellationToken cancellationToken)
		{
			printer.Connection.PrintingItemName = editContext?.SourceItem?.Name ?? printer.Bed.Scene.Name ?? "";
			printer.Connection.PrintWasCanceled = false;
			printer.Connection.ActivePrintTask = new PrintTask
			{
				PrintName = printer.Connection.PrintingItemName,
				PrinterName = printer.Settings.PrinterName,
				DeviceToken = printer.Settings.GetValue("device_token"),
				PrintStart = DateTime.Now
			};
			printer.Connection.CommunicationState = CommunicationStates.PreparingToPrint;
			printer.Connection.CommunicationState = CommunicationStates.Printing;
			return Task.CompletedTask;
		}
	}

	public class RunningTasksConfig
	{
		public Task Execute(string taskTitle, object owner, Func<IProgress<ProgressStatus>, CancellationTokenSource, Task> func, object taskActions = null)
		{
			return func(new Progress<ProgressStatus>(), new CancellationTokenSource());
		}
	}
}
