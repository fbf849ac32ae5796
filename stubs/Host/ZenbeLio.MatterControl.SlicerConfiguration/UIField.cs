// Plain stand-in for the host application's UIField: an editor of one value (a string) shown by its Content; a change raises ValueChanged.
using System;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class UIField
	{
		public GuiWidget Content { get; protected set; }

		public string Value { get; private set; }

		public event EventHandler<FieldChangedEventArgs> ValueChanged;

		public virtual void Initialize(int tabIndex)
		{
		}

		public void SetValue(string newValue, bool userInitiated = false, bool treatAsOriginalValue = true)
		{
			if (newValue != Value)
			{
				Value = newValue;
				OnValueChanged(new FieldChangedEventArgs(userInitiated));
			}
		}

		public void ClearUndoHistory()
		{
		}

		protected virtual void OnValueChanged(FieldChangedEventArgs fieldChangedEventArgs)
		{
			ValueChanged?.Invoke(this, fieldChangedEventArgs);
		}
	}
}
