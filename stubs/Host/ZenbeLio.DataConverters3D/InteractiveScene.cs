// Plain stand-in for the host application's InteractiveScene: the bed's root item, its selection and undo buffer.
namespace ZenbeLio.DataConverters3D
{
	public class InteractiveScene : Object3D
	{
		public IObject3D SelectedItem { get; set; }

		public UndoBuffer UndoBuffer { get; } = new UndoBuffer();
	}
}
