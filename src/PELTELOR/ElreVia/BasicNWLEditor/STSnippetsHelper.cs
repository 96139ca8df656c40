using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.NWLEditor;

namespace PELTELOR.ElreVia.BasicNWLEditor
{
	/// <summary>
	/// Helper class which handles the GfxEdControl's behaviour.
	/// </summary>
	public class STSnippetsHelper
	{
		/// <summary>
		/// Snippet controls are added to and removed from this control's Controls collection.
		/// </summary>
		private readonly GfxEdControl _gfxEdControl;

		#region fields: stControls and stCells

		/// <summary> will hold all Id/STSnippetControl current values
		/// </summary>
		private readonly LDictionary<long, STSnippetControl> stControls = new LDictionary<long, STSnippetControl>();

		/// <summary> will hold all Id/STSnippetTextCell current values
		/// </summary>
		private readonly LDictionary<long, List<NWLSTSnippetCell>> stCellsAll = new LDictionary<long, List<NWLSTSnippetCell>>();

		#endregion fields: stControls and stCells

		#region construction

		/// <summary>
		/// Ctor
		/// </summary>
		public STSnippetsHelper(GfxEdControl gfxEdControl)
		{
			this._gfxEdControl = gfxEdControl;
		}

		#endregion construction

		/// <summary>
		/// Selects the text at the given position and with the given length.
		/// </summary>
		/// <param name="nPosition">Allows combined line and char number.</param>
		/// <param name="nLength">Length of characters.</param>
		public void Select(long nPosition, int nLength)
		{
			// Every registered control holding the focus receives the selection; normally at most
			// one does.
			foreach (var kvp in stControls)
			{
				if (kvp.Value != null && kvp.Value.Editor != null && kvp.Value.ContainsFocus)
				{
					kvp.Value.Editor.Select(nPosition, nLength);
				}
			}
		}

		/// <summary>
		/// Registers an STSnippetControl and an STSnippetCell with a tag to this adapter. The tag
		/// identifies the relation between the control and the cell. When this method is called the
		/// second time for the same tag (but of course with a different control) then the first
		/// control is overwritten.
		/// </summary>
		/// <param name="cell">Must be of type NWLSTSnippetCell.</param>
		public void RegisterSTSnippetControl(object cell)
		{
			NWLSTSnippetCell stCell = cell as NWLSTSnippetCell;
			if (stCell != null)
			{
				// Subscribing before the tag check means cells without a long tag still raise
				// creation events, which OnSnippetControlCreated then ignores.
				stCell.SnippetControlCreated += OnSnippetControlCreated;
				long currentId;
				if (stCell.Tag is long)
				{
					currentId = (long)stCell.Tag;
					RegisterSTCell(cell);
					// Overwrites any earlier control for this tag once the cell has created its
					// control.
					if (stCell.STSnippetControl != null)
					{
						stControls[currentId] = stCell.STSnippetControl;
					}
				}
			}
		}

		/// <summary>
		/// Registers an STSnippetCell with a tag to this adapter. The tag
		/// identifies the relation between the control and the cell. When this method is called the
		/// second time for the same tag (but of course with a different cell) then the first
		/// cell is overwritten. Tag must have the same value type as your Controls value.
		/// </summary>
		/// <param name="cell">Must be of type NWLSTSnippetCell.</param>
		public void RegisterSTCell(object cell)
		{
			NWLSTSnippetCell stCell = cell as NWLSTSnippetCell;
			if (stCell != null)
			{
				long currentId;
				if (stCell.Tag is long)
				{
					currentId = (long)stCell.Tag;
					// Several cells may share one tag, so each tag maps to a list; the same cell
					// is never added twice.
					if (!stCellsAll.ContainsKey(currentId))
					{
						stCellsAll[currentId] = new List<NWLSTSnippetCell>();
					}
					List<NWLSTSnippetCell> stCells = stCellsAll[currentId];
					if (!stCells.Contains(stCell))
					{
						stCells.Add(stCell);
					}
				}
			}
		}

		private void OnSnippetControlCreated(object sender, STSnippeltControlEventArgs e)
		{
			if (e.Control != null && sender is NWLSTSnippetCell stCell)
			{
				// Controls with empty text are neither registered nor added to the graphics
				// control.
				if (string.IsNullOrEmpty(e.Control.STContent))
				{
					return;
				}
				long currentID;
				if (stCell.Tag is long)
				{
					currentID = (long)stCell.Tag;
					// The first control created for a tag wins; later ones for the same tag are
					// not added.
					if (!stControls.ContainsKey(currentID))
					{
						stControls.Add(currentID, e.Control);
						_gfxEdControl.Controls.Add(e.Control);

					}
				}
			}
		}

		/// <summary>
		/// Unregisters an STSnippetControl with the given tag from this adapter.
		/// </summary>
		/// <param name="cell">Must be of type NWLSTSnippetCell.</param>
		public void UnregisterSTSnippetControl(object cell)
		{
			NWLSTSnippetCell stCell = cell as NWLSTSnippetCell;
			if (stCell != null)
			{
				long currentId;
				if (stCell.Tag is long)
				{
					currentId = (long)stCell.Tag;
					stCell.SnippetControlCreated -= OnSnippetControlCreated;
					// Only the lookup entry is removed; the control stays in the graphics control
					// and is not disposed here.
					stControls.Remove(currentId);
				}
			}
		}

		/// <summary>
		/// Gets the selection of the focused STSnippetControl; returns false if no STSnippetControl has the focus.
		/// </summary>
		public bool GetSelection(out long nPosition, out int nLength)
		{
			nPosition = 0;
			nLength = 0;

			foreach (var kvp in stControls)
			{
				var control = kvp.Value?.Editor;
				if (control != null)
				{
					// Each editor's selection is written to the out values in turn, so on false
					// they hold the last editor's values.
					control.GetSelection(out nPosition, out nLength);

					// A position of zero is treated as no selection, even for a focused control.
					if (kvp.Value.ContainsFocus && nPosition > 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Applies the online behaviour for an ST Editor. 
		/// Is only called if the online setting of an authored editor is changed.
		/// bVisible is a check performed in EditorView.WndProc. Otherwise, deactivated NWL editors would overtake the monitoring states at click events.
		/// </summary>
		/// <param name="bVisible">
		/// True makes sense for online, both for an activated editor but also for an authored editor in the background 
		/// because some more or less hidden WM_PAINT events reapply the online state mode.
		/// If false (not visible), clean up all the authored and non-activated editors.
		/// </param>
		public void ApplyOnlineMode(OnlineState onlineState, bool bVisible)
		{
			// Monitoring is set up only with an instance path and a visible editor; otherwise
			// existing controls are torn down.
			if ((onlineState.InstancePath != null) && bVisible)
			{
				// this call might be redundant to the OnCreateCellAdapter() call - therefore remove them before adding them
				this.DisposeSTSnippetControls();

				// Cells are collected fresh from the graphics control each time, so cells added
				// since the last call are included.
				IList<NWLSTSnippetCell> stCells = Common.CollectCells<NWLSTSnippetCell>(_gfxEdControl.Cells);
				if (stCells != null && stCells.Any())
				{
					foreach (var stCell in stCells)
					{
						stCell.SetOnlineStateToEditor(onlineState);

						// monitoring: need to register mouse events of ST cell so that ST Control gets an update
						stCell.SubscribeToMouseDownEvent();

						// For a better online behaviour of ST Controls, we need to register them ...
						stCell.SnippetControlCreated += this.OnSnippetControlCreated;
						// ... and ST cells
						stCell.Adapter.RegisterSTCell(stCell);
					}
				}
			}
			else if (stControls.Any())
			{
				// With no registered controls there is nothing to clean up, so mouse subscriptions
				// stay as they are.
				CleanupOnLogout();
			}

			// Runs on every call so newly added child controls also leave the tab order; the
			// graphics control itself keeps its tab stop.
			DisableTabStop(_gfxEdControl);
		}

		private void CleanupOnLogout()
		{
			var cells = Common.CollectCells<NWLSTSnippetCell>(_gfxEdControl.Cells);
			if (cells != null && cells.Any())
			{
				foreach (var stCell in cells)
				{
					// monitoring: unsubscribe after usage
					stCell.UnsubscribeFromMouseDownEvent();
				}
			}

			// unregister ST cells (at least the STSnippetControls, which call equivalent sub methods) ... this is a general cleanup as offline-ST can then initialize again
			this.DisposeSTSnippetControls();
		}

		private void DisposeSTSnippetControls()
		{
			foreach (KeyValuePair<long, STSnippetControl> kvp in stControls)
			{
				// The cells are collected again for each control, so the cost grows with controls
				// times cells.
				NWLSTSnippetCell nwlSTSnippetCell = Common.CollectCells<NWLSTSnippetCell>(_gfxEdControl.Cells).FirstOrDefault(p => p.Tag is long && (long)p.Tag == kvp.Key);
				if (nwlSTSnippetCell != null)
				{
					nwlSTSnippetCell.SnippetControlCreated -= OnSnippetControlCreated;
				}

				STSnippetControl ctrl = kvp.Value;
				if (ctrl != null)
				{
					// The control is removed from its parent before disposal so the graphics
					// control never holds a disposed child.
					_gfxEdControl.Controls.Remove(ctrl);
					ctrl.Dispose();
					ctrl = null;
				}
			}
			// Clearing after the loop avoids changing the dictionary while enumerating it.
			stControls.Clear();

			DisposeSTSnippetCells();
		}

		private void DisposeSTSnippetCells()
		{
			foreach (var cell in stCellsAll.Values)
			{
				foreach (var c in cell)
				{
					c.SnippetControlCreated -= OnSnippetControlCreated;
					// Cells are disposed as well as unsubscribed, so they must be registered again
					// before reuse.
					c.Dispose();
				}
				cell.Clear();
			}
			stCellsAll.Clear();
		}

		private void DisableTabStop(System.Windows.Forms.Control control)
		{
			if (! (control is GfxEdControl))
			{
				control.TabStop = false;
			}

			foreach (System.Windows.Forms.Control c in control.Controls)
			{
				DisableTabStop(c);
			}
		}

		public void ReplaceInSTSnippets(long nId, long nPosition, int nLength, string stReplacement)
		{
			STSnippetControl stControl;
			// An unknown id, or an editor without find-and-replace support, makes the replace a
			// silent no-op.
			if (stControls.TryGetValue(nId, out stControl))
			{
				if (stControl.Editor is Core.Objects.IEditorBasedFindReplace)
				{
					(((stControl.Editor) as Core.Objects.IEditorBasedFindReplace) as Core.Objects.IEditorBasedFindReplace).UndoableReplace(nPosition, nLength, stReplacement);
				}
			}
		}
	} // class end
} // namespace end
