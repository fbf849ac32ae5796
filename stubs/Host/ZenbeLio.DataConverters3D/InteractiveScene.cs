// Plain stand-in for the host application's InteractiveScene: the bed's root item, its selection and undo buffer.
namespace ZenbeLio.DataConverters3D
{
	public class InteractiveScene : Object3D
	{
		private IObject3D selectedItem;

		public event System.EventHandler SelectionChanged;

		public IObject3D SelectedItem
		{
			get => selectedItem;
			set
			{
				if (selectedItem != value)
				{
					selectedItem = value;
					SelectionChanged?.Invoke(this, System.EventArgs.Empty);
				}
			}
		}

		public UndoBuffer UndoBuffer { get; } = new UndoBuffer();
	}
}
