// Plain stand-in for the host application's TransformCommand: the undo step of an item's matrix change.
using ZenbeLio.DataConverters3D;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class TransformCommand : IUndoRedoCommand
	{
		private readonly IObject3D item;
		private readonly Matrix4X4 undoTransform;
		private readonly Matrix4X4 redoTransform;

		public TransformCommand(IObject3D item, Matrix4X4 undoTransform, Matrix4X4 redoTransform)
		{
			this.item = item;
			this.undoTransform = undoTransform;
			this.redoTransform = redoTransform;
		}

		public void Do() => item.Matrix = redoTransform;

		public void Undo() => item.Matrix = undoTransform;
	}
}
