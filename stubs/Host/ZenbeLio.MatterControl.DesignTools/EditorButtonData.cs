// Plain stand-in for the host application's editor buttons: what a design item offers as buttons in its editor.
using System;
using System.Collections.Generic;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.DesignTools
{
	public class EditorButtonData
	{
		public string Name { get; set; }

		public string HelpText { get; set; }

		public Action Action { get; set; }

		public bool PrimaryAction { get; set; }

		/// <summary>Called with the button and its row once they are made.</summary>
		public Action<GuiWidget, GuiWidget> SetStates { get; set; }
	}

	public interface IEditorButtonProvider
	{
		IEnumerable<EditorButtonData> GetEditorButtonsData();
	}

	public interface IPropertyGridModifier
	{
		void UpdateControls(PublicPropertyChange change);
	}

	/// <summary>A property change in the editor; the item says which rows stay visible (no editor rows are shown).</summary>
	public class PublicPropertyChange
	{
		public void SetRowVisible(string propertyName, Func<bool> visible)
		{
		}
	}
}
