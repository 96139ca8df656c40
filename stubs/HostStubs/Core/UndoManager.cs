// Stand-in for the host's undo manager: records undoable actions, groups compound actions, undoes and redoes.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Objects
{
	public class UndoManager : IUndoManager
	{
		/// <summary>Several actions undone and redone as one step.</summary>
		private class CompoundAction : IUndoableAction
		{
			public readonly List<IUndoableAction> Actions = new List<IUndoableAction>();

			public CompoundAction(string stDescription)
			{
				Description = stDescription;
			}

			public string Description { get; private set; }

			public object Undo()
			{
				for (int i = Actions.Count - 1; i >= 0; i--)
					Actions[i].Undo();
				return null;
			}

			public object Redo()
			{
				foreach (IUndoableAction action in Actions)
					action.Redo();
				return null;
			}
		}

		private readonly Stack<IUndoableAction> _undoStack = new Stack<IUndoableAction>();
		private readonly Stack<IUndoableAction> _redoStack = new Stack<IUndoableAction>();
		private readonly Stack<CompoundAction> _openCompounds = new Stack<CompoundAction>();
		private bool _bRunning;

		public bool CanUndo
		{
			get { return _undoStack.Count > 0 && _openCompounds.Count == 0; }
		}

		public bool CanRedo
		{
			get { return _redoStack.Count > 0 && _openCompounds.Count == 0; }
		}

		/// <summary>Records an action that has already been done; actions added while undoing or redoing are ignored.</summary>
		public void AddAction(IUndoableAction action)
		{
			if (action == null)
				throw new ArgumentNullException("action");
			if (_bRunning)
				return;
			if (_openCompounds.Count > 0)
				_openCompounds.Peek().Actions.Add(action);
			else
			{
				_undoStack.Push(action);
				_redoStack.Clear();
			}
		}

		public void BeginCompoundAction(string stDescription)
		{
			_openCompounds.Push(new CompoundAction(stDescription));
		}

		public void EndCompoundAction()
		{
			if (_openCompounds.Count == 0)
				throw new InvalidOperationException("No compound action is open");
			CompoundAction compound = _openCompounds.Pop();
			if (compound.Actions.Count > 0)
				AddAction(compound);
		}

		public void Undo()
		{
			if (!CanUndo)
				return;
			IUndoableAction action = _undoStack.Pop();
			_bRunning = true;
			try
			{
				action.Undo();
			}
			finally
			{
				_bRunning = false;
			}
			_redoStack.Push(action);
		}

		public void Redo()
		{
			if (!CanRedo)
				return;
			IUndoableAction action = _redoStack.Pop();
			_bRunning = true;
			try
			{
				action.Redo();
			}
			finally
			{
				_bRunning = false;
			}
			_undoStack.Push(action);
		}

		public void Clear()
		{
			_undoStack.Clear();
			_redoStack.Clear();
			_openCompounds.Clear();
		}
	}
}
