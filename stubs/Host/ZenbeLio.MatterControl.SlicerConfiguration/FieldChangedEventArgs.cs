// Plain stand-in for the host application's FieldChangedEventArgs: whether the user made the change.
using System;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class FieldChangedEventArgs : EventArgs
	{
		public FieldChangedEventArgs(bool userInitiated)
		{
			UserInitiated = userInitiated;
		}

		public bool UserInitiated { get; }
	}
}
