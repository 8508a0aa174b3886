/*
 * Holds an undo and a redo delegate and replays them from Rhino's custom undo event. After each
 * replay the handler re-registers the same pair, so the step can be undone and redone again and
 * again.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Zaldetec.RH

{
	public class UndoRedoActions
	{
		public Action RedoAction { get; private set; }
		public Action UndoAction { get; private set; }

		public UndoRedoActions(Action undo, Action redo)
		{
			RedoAction = redo;
			UndoAction = undo;
		}

	}

	public static class UndoHandler
	{
		public static void OnCustomUndo(object sender, Rhino.Commands.CustomUndoEventArgs e)
		{
			// Events tagged with anything other than an UndoRedoActions are ignored.
			var t = e.Tag as UndoRedoActions;
			if (t == null)
				return;

			if (e.CreatedByRedo)
			{
				t.RedoAction?.Invoke();
				e.Document.AddCustomUndoEvent("Add HBObj", OnCustomUndo, t);
			}
			else
			{
				t.UndoAction?.Invoke();
				e.Document.AddCustomUndoEvent("Add HBObj", OnCustomUndo, t);
			}
		}
	}
}
