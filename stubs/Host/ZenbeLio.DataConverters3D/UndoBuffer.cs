// Plain stand-in for the host application's UndoBuffer: the undo and redo stacks of a scene.
using System.Collections.Generic;

namespace ZenbeLio.DataConverters3D
{
	public class UndoBuffer
	{
		private readonly Stack<IUndoRedoCommand> undoStack = new Stack<IUndoRedoCommand>();
		private readonly Stack<IUndoRedoCommand> redoStack = new Stack<IUndoRedoCommand>();

		public event System.EventHandler Changed;

		public int UndoCount => undoStack.Count;

		/// <summary>Records a step that has already been done.</summary>
		public void Add(IUndoRedoCommand command)
		{
			undoStack.Push(command);
			redoStack.Clear();
			Changed?.Invoke(this, System.EventArgs.Empty);
		}

		public void Undo()
		{
			if (undoStack.Count > 0)
			{
				var command = undoStack.Pop();
				command.Undo();
				redoStack.Push(command);
				Changed?.Invoke(this, System.EventArgs.Empty);
			}
		}

		public void Redo()
		{
			if (redoStack.Count > 0)
			{
				var command = redoStack.Pop();
				command.Do();
				undoStack.Push(command);
				Changed?.Invoke(this, System.EventArgs.Empty);
			}
		}
	}
}
