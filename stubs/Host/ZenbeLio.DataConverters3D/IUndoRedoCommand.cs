// Plain stand-in for the host application's IUndoRedoCommand: one step the undo buffer can undo and redo.
namespace ZenbeLio.DataConverters3D
{
	public interface IUndoRedoCommand
	{
		void Do();

		void Undo();
	}
}
