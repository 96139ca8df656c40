/*
 * Keeps the network editor's graphic cells in step with its implementation object, and handles
 * clicks that need special selection rules. A timer tick shows pending tooltips and runs deferred
 * full rebuilds once all libraries are loaded. On scrolling or symbol changes, the same tick
 * refreshes symbol information only for the networks in view. Per-network results are cached by
 * network id in two dictionaries, one for symbol validity and one for safety info; the content
 * update path invalidates these entries according to the network operation before repainting.
 * Repainting builds one network cell per network through the adapter, draws it with a
 * NetworkPainter, links the cells for keyboard navigation and, when online, adds a cell for the
 * implicit return position.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Reflection;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.NWLObject;
	using PELTELOR.ElreVia.Device;
	using PELTELOR.ElreVia.Core.Undo;
	using PELTELOR.ElreVia.Engine;
	using PELTELOR.ElreVia.PouObject;
	using PELTELOR.ElreVia.ImplementationObject;
	using PELTELOR.ElreVia.Breakpoints;
	using PELTELOR.ElreVia.Bookmarks;
	using PELTELOR.ElreVia.ToolBox;
	using PELTELOR.ElreVia.ImageMgr;
	using PELTELOR.ElreVia.Compiler;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.Printing;
	using PELTELOR.ElreVia.Core.ErrorReporting;
	using PELTELOR.ElreVia.ProjectLocalization;
	using PELTELOR.ElreVia.Refactoring;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.ActionObject;

	/// <summary>
	/// Summary description for NWLEditor.
	/// </summary>
	public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints,
		INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection,
		ISupportsUpdatePins, INWLEditorView, IHasOnlineMode3, ILocalizableEditor, ISupportOnlineInstancePreselection
	{
		/// <summary>
		/// Returns true when the click was handled here and false to leave it to default selection.
		/// The cases are tried in order: monitoring text cells, IL text cells, shift-click on a
		/// network cell, shift or ctrl click between two contacts, and a zero-height input brace
		/// connector.
		/// </summary>
		private bool CellSelectionHandler(GfxCell lastFocusedCell, GfxCell clickedCell, bool bShift, bool bCtrl, GfxSelectionEvent selectionEvent)
		{
			if (clickedCell is NWLMonitoringTextCell)
			{
				// A click on a monitoring value removes the tooltip and moves focus and view to
				// the contact the value belongs to, if there is one.
				RemoveToolTip();

				NWLContactCell nwlContactCell = ((NWLMonitoringTextCell)clickedCell).RelatedContact;
				if (nwlContactCell != null)
				{
					_gfxEdControl.FocusedCell = nwlContactCell;
					MoveToCell(nwlContactCell);
				}

				// The hover cell is reset, and the click counts as handled even when no related
				// contact exists.
				_cellLastHover = null;
				return true;
			}
			else if (clickedCell is NWLTextCell)
			{
				// IL text cells are expected directly under a network cell; any other parent
				// leaves the click to default handling.
				NWLNetworkCell netcell = clickedCell.Parent as NWLNetworkCell;

				if (netcell == null)
				{
					return false;
				}

				// The network cell's Tag holds a combined element position, and GetItemId extracts
				// the network id that is matched against the implementation object's networks.
				long lNetworkId = NWLElementPosition.GetItemId((long)netcell.Tag);
				INWLImplementationObject implObject = this.GetImplementationObject(false);
				if (implObject == null)
				{
					return false;
				}

				INetworkWithIL iln = null;
				// The loop ends when GetNetwork returns null. If the matching network is not an IL
				// network, or its IL is not active, the click is left to default handling.
				for (int networks = 0; ; networks++)
				{
					INetwork net = implObject.GetNetwork(networks);
					if (net == null)
						break;
					if (net.Id == lNetworkId)
					{
						iln = net as INetworkWithIL;
						if (iln == null || !iln.ILActive)
						{
							return false;
						}
					}
				}

				// iln is still null here when no network had the matching id.
				if (iln == null)
				{
					return false;
				}

				IILStatement ilLine = null;
				int indexLine = -1;
				// The clicked cell's Tag identifies its IL statement; FindILLineById fills in both
				// the statement and its index in the network.
				FindILLineById(iln, (long)clickedCell.Tag, ref ilLine, ref indexLine);

				if (ilLine == null)
				{
					return false;
				}

				if (selectionEvent == GfxSelectionEvent.CellMouseDown)
				{
					IILStatement firstLine = null;
					int indexFirsLine = -1;
					// Shift with a previously focused IL text cell makes that cell's line the
					// anchor of a line range.
					if (bShift && lastFocusedCell is NWLTextCell)
					{
						FindILLineById(iln, (long)lastFocusedCell.Tag, ref firstLine, ref indexFirsLine);
					}

					if (!bShift && !bCtrl)
					{
						_gfxEdControl.DeselectAll();
						_gfxEdControl.FocusedCell = null;
					}

					// A plain click always selects. With shift or ctrl, the clicked cell's state
					// is toggled, and that value is applied to every line in the range; for
					// example, a ctrl-click on a selected cell gives false and deselects the line.
					bool bSelected = (!bShift && !bCtrl) || !(clickedCell.Selected);
					if (firstLine == null)
					{
						// set selection only of clicked line					
						this.SelectCellsOfILLine(netcell, ilLine, bSelected);
					}
					else
					{
						int minIndex = Math.Min(indexFirsLine, indexLine);
						int maxIndex = Math.Max(indexFirsLine, indexLine);
						for (int index = minIndex; index <= maxIndex; index++)
						{
							this.SelectCellsOfILLine(netcell, iln.GetILLine(index), bSelected);
						}
					}

					// Focus is set after the selection, because a plain click cleared it above.
					_gfxEdControl.FocusedCell = clickedCell;
				}
				else
				{
					// drag and drop , do nothing here		
				}
				// Other selection events, such as dragging, are also reported as handled, so
				// default selection does not change them.
				return true;
			}
			else if
				(
				clickedCell is NWLNetworkCell &&
				selectionEvent == GfxSelectionEvent.CellMouseDown &&
				bShift && lastFocusedCell != null
				)
			{
				// select all networks between last selected network and clicked network
				NWLNetworkCell lastNet = lastFocusedCell.TopLevelParent as NWLNetworkCell;

				// Both indices start at 0, so a focused network that is not found among the
				// top-level cells anchors the range at the first cell.
				int lastFocusedNetwork = 0;
				int networkClicked = 0;
				// Indices are positions in the control's top-level cell list, which holds the
				// network cells.
				for (int id = 0; id < _gfxEdControl.Cells.Count; id++)
				{
					if (_gfxEdControl.Cells[id] == clickedCell)
					{
						networkClicked = id;
					}
					if (_gfxEdControl.Cells[id] == lastNet)
					{
						lastFocusedNetwork = id;
					}
				}

				int minNet = Math.Min(lastFocusedNetwork, networkClicked);
				int maxNet = Math.Max(lastFocusedNetwork, networkClicked);
				if (minNet < 0)
				{
					return false;
				}

				// Cells in the range are only set to selected; selection outside the range is left
				// as it was.
				for (int index = minNet; index <= maxNet; index++)
				{
					_gfxEdControl.Cells[index].Selected = true;
				}

				_gfxEdControl.FocusedCell = clickedCell;

				return true;
			}
			else if (
				clickedCell is NWLContactCell &&
				lastFocusedCell is NWLContactCell &&
				selectionEvent == GfxSelectionEvent.CellMouseDown &&
				(bShift || bCtrl)
				)
			{
				INWLImplementationObject implObj = this.GetImplementationObject(false);
				if (implObj == null)
				{
					return false;
				}

				NWLContactCell clickedContactCell = clickedCell as NWLContactCell;
				NWLContactCell lastFocusedContactCell = lastFocusedCell as NWLContactCell;

				// Coils, and contacts with different parents, are not range-selected here and fall
				// back to default handling.
				if (clickedContactCell.Coil || lastFocusedContactCell.Coil || clickedContactCell.Parent != lastFocusedContactCell.Parent)
				{
					return false;
				}

				// select first selected and clicked contact, in case they were not selected before
				lastFocusedCell.Selected = true;
				clickedCell.Selected = true;

				// The current selection is turned into argument strings and then into a
				// BoxTreeRangeSelection, whose ranges describe the parts of the box tree that lie
				// between the two contacts.
				LList<string> unused = new LList<string>();
				string[] sel = this.GetSelectionAsArgument(unused, false);// get all selected cells
				BoxTreeRangeSelection range = new BoxTreeRangeSelection(new NWLCurrentSelection(sel, 0, implObj, false));

				bool firstRange = true; // first belongs last focused cell, its range is open ended to right
				if (range.Ranges != null)
				{
					foreach (BoxTreeRange br in range.Ranges)
					{
						if (br.Parent is IBoxTreeBox)
						{
							IBoxTreeBox multiBox = br.Parent as IBoxTreeBox;
							string type = multiBox.BoxType.ToUpperInvariant().Trim();
							// Because && binds tighter than ||, the first range enters only for an
							// AND or OR box with EndIndex greater than StartIndex, while every
							// later range enters whatever its box type.
							if ((type == @"AND" || type == @"OR") && (br.StartIndex >= 0 && br.EndIndex > br.StartIndex) || !firstRange)
							{
								// select all contact boxes of multi box
								IBoxTree[] inputs = multiBox.InputItemList;
								// The first range stops at its EndIndex; later ranges run from
								// StartIndex to the box's last input.
								for (int i = br.StartIndex; i <= (firstRange ? br.EndIndex : inputs.Length - 1); i++)
								{
									SelectContactsOfBoxTree(inputs[i], clickedContactCell.Parent);
								}
							}
						}
						else if (br.Parent is IBoxTreeParallel)
						{
							// A range inside a parallel branch selects every contact of that
							// branch.
							SelectContactsOfBoxTree(br.Parent, clickedContactCell.Parent);
						}
						firstRange = false;
					}
				}
				_gfxEdControl.FocusedCell = clickedCell;
				return true;
			}
			// empty line
			else if (
				clickedCell is NWLBraceConnectorCell &&
				((NWLBraceConnectorCell)clickedCell).Input &&
				clickedCell.Height == 0 &&
				((INeighborCells)clickedCell).RightCell != null
				)
			{
				// A zero-height input brace connector marks an empty line. The click moves focus
				// to the cell on its right and deselects the previously focused cell, if any.
				if (lastFocusedCell != null)
				{
					lastFocusedCell.Selected = false;
				}
				// The cell on the right becomes the focused and selected cell and also receives
				// keyboard focus.
				_gfxEdControl.FocusedCell = ((INeighborCells)clickedCell).RightCell;
				((INeighborCells)clickedCell).RightCell.Selected = true;
				((INeighborCells)clickedCell).RightCell.Focus();

				return true;
			}

			// Any other click gets default selection handling.
			return false;
		}

		#region SetEmptyOperandText

		/// <summary>
		/// Only stores the text in NWLOptions.EmptyOperand; nothing is repainted here.
		/// </summary>
		public void SetEmptyOperandText(string stText)
		{
			NWLOptions.EmptyOperand = stText;
		}
		#endregion

		/// <summary>
		/// handles Update events for this editor
		/// </summary>
		private void OnUpdateTick(object sender, EventArgs e)
		{
			// While updates are suppressed, the whole tick is skipped, tooltips included.
			if (SuppressUpdate)
				return;

			// Handle ToolTips
			if (_stToolTip != null && _iToolTipState <= 1 && IsHandleCreated)
			{
				// The tooltip appears on the second tick after it was set: state 0 becomes 1, and
				// state 1 shows it and becomes 2. Later states are ignored.
				switch (_iToolTipState)
				{
					case 0:
						// Wait AutoPopDelay.
						_iToolTipState = 1;
						break;
					case 1:
						// Set Tooltip visible.
						_iToolTipState = 2;
						_controlToolTip.Show(_stToolTip, _win32windowEdControl, _xPosToolTip, _yPosToolTip);
						break;
				}
			}

			// A pending full update runs only when all libraries are loaded and no symbol update
			// is pending. The flags are cleared before the rebuild.
			if (Adapter.AllLibrariesLoaded && State.Update && !State.UpdateSymbols)
			{
				State.Update = false;
				State.SelectionChangedWhileUpdating = false;
				UpdateEditorContent(-1, -1, NetworkOperation.Undefined);

				// A deferred selection, where -1 means none, is applied after the rebuild so that
				// it refers to the newly created cells, and is then reset.
				if (_nPositionDeferred != -1)
				{
					Select(_nPositionDeferred, _nLengthDeferred);
				}
				_nPositionDeferred = -1;
				_nLengthDeferred = -1;

				if (OnlineState.InstancePath != null)
				{
					// Monitoring is set again for the networks last known to be visible.
					_monitor.SetMonitoringArea(_nVisibleNetworkFirst, _nVisibleNetworkLast);
				}
			}

			Point ptScrollOffset = Point.Empty;

			// After a view mode change, the offset between the last and the current scroll
			// position is used to compute the visible networks below.
			if (State.ViewModeChanged)
			{
				State.ViewModeChanged = false;
				ptScrollOffset = Point.Subtract(_pLastPosition, new Size(_gfxEdControl.AutoScrollPosition));
			}

			// Any scroll since the last tick marks the viewport as changed; the position is
			// recorded on every tick.
			if (_gfxEdControl.AutoScrollPosition != _pLastPosition)
			{
				State.ViewportChanged = true;
			}
			_pLastPosition = _gfxEdControl.AutoScrollPosition;

			if (!Adapter.AllLibrariesLoaded)
			{
				// While libraries are loading, the tick waits until the load queue is empty. It
				// then clears the selection, rebuilds everything, marks the libraries as loaded,
				// applies any deferred selection and ends this tick.
				if (((ILanguageModelManager21)APEnvironment.LanguageModelMgr).PendingLibrariesInLoadQueue == 0)
				{
					_gfxEdControl.DeselectAll();
					_gfxEdControl.FocusedCell = null;
					_gfxEdControl.Update();

					State.Update = false;
					State.SelectionChangedWhileUpdating = false;
					State.UpdateSymbols = false;
					UpdateEditorContent(-1, -1, NetworkOperation.Undefined);

					Adapter.AllLibrariesLoaded = true;

					if (_nPositionDeferred != -1)
					{
						Select(_nPositionDeferred, _nLengthDeferred);
					}
					_nPositionDeferred = -1;
					_nLengthDeferred = -1;
					return;
				}
			}
			else
			{
				Adapter.AllLibrariesLoaded = true;
			}


			// This is reached without loaded libraries only while the queue is still non-empty,
			// and in LD view nothing further runs then.
			if (View == NWLDisplayMode.LD && !Adapter.AllLibrariesLoaded)
			{
				return;
			}

			if (State.UpdateToolBox)
			{
				// The toolbox items are refreshed once, and the flag is then cleared.
				_toolBoxView.InvalidateItems((IHasToolBoxItems)this);
				State.UpdateToolBox = false;
			}

			// don't perform updates if not visible
			if (!State.Visible && Common.NWLEditorInFront != this)
			{
				return;
			}
			else
			{

				// Scrolling or a pending symbol update recomputes the range of visible networks.
				// Both flags are cleared first, so an early return does not repeat the work.
				if (State.ViewportChanged || State.UpdateSymbols)
				{
					bool updateSymbols = State.UpdateSymbols;

					State.ViewportChanged = false;
					State.UpdateSymbols = false;

					int iStart, iEnd;

					GetVisibleNetworks(ptScrollOffset, out iStart, out iEnd);

					// -1 means no visible network was found, and nothing is refreshed.
					if (iStart == -1)
					{
						return;
					}

					// The range always covers at least the first visible network.
					if (iEnd < iStart)
						iEnd = iStart;
					// Monitoring is moved only when the visible range actually changed.
					if (_nVisibleNetworkFirst != iStart || _nVisibleNetworkLast != iEnd)
					{
						if (OnlineState.InstancePath != null)
						{
							_monitor.SetMonitoringArea(iStart, iEnd);
						}
						_nVisibleNetworkFirst = iStart;
						_nVisibleNetworkLast = iEnd;
					}

					INWLImplementationObject nwlImplObject = this.GetImplementationObject(false);

					// A full symbol update saves the selection position, refreshes the symbols of
					// every network (which also clears both caches), rebuilds all cells, and
					// restores the selection only if the control has focus.
					if (updateSymbols)
					{
						long lid;
						int iOffs;
						GetSelection(out lid, out iOffs);

						GeneralActionsBeforeCommand(true);
						SymbolInfoChange[] symbolInfo = UpdateSymbols(nwlImplObject, -1, -1, View);
						_gfxEdControl.DeselectAll();
						_gfxEdControl.FocusedCell = null;
						_gfxEdControl.Update();

						UpdateEditorContent(-1, -1, NetworkOperation.Undefined);

						if (OnlineState.InstancePath != null)
						{
							_monitor.SetMonitoringArea(iStart, iEnd);
							Adapter.ApplyOnlineStateForSTSnippets(_onlineState, State.Visible);
						}

						if (_gfxEdControl.Focused)
						{
							this.Select(lid, iOffs);
						}
					}
					else
					{
						// Otherwise only the visible networks are refreshed. The exclusive end is
						// iEnd + 1, capped at the network count; with iStart 3, iEnd 5 and ten
						// networks, networks 3, 4 and 5 are refreshed.
						SymbolInfoChange[] symbolInfo = UpdateSymbols(nwlImplObject, iStart, Math.Min(iEnd + 1, nwlImplObject.NetworkList.Length), View);

						int iNetworkOffset = 0;
						// Each result lines up with the network at iStart plus its offset. A new
						// layout rebuilds that network's cells, an attribute change updates only
						// its element content, and no change does nothing.
						foreach (SymbolInfoChange infoChange in symbolInfo)
						{
							switch (infoChange)
							{
								case SymbolInfoChange.NewLayoutChange:
									UpdateEditorContent(iStart + iNetworkOffset, -1, NetworkOperation.Update);
									break;
								case SymbolInfoChange.AttributeChange:
									UpdateElementContent(iStart + iNetworkOffset, -1);
									break;
							}
							iNetworkOffset++;
						}
					}

				}
			}
		}


	
		// returns, for each network, which kind of change its symbol information caused
		private SymbolInfoChange[] UpdateSymbols(INWLImplementationObject nwlImplObject, int iStart, int iEnd, NWLDisplayMode dm)
		{
			Debug.Assert(nwlImplObject != null);

			INetwork[] nws = nwlImplObject.NetworkList;
			Debug.Assert(nws != null);

			SymbolInfoChange[] infoChanges;

			// Passing -1 for both bounds means a full refresh, so both caches are cleared and
			// every network is recomputed.
			if (iStart == -1 && iEnd == -1)
			{
				_symbolInfoValid.Clear();
				_bSafetyInfoSet.Clear();
			}

			// A single -1 bound is open-ended: the start becomes 0, or the end becomes the network
			// count.
			if (iStart == -1)
			{
				iStart = 0;
			}

			if (iEnd == -1)
			{
				iEnd = nws.Length;
			}

			// One entry per network in the half-open range; for start 2 and end 5, entries 0 to 2
			// stand for networks 2, 3 and 4.
			infoChanges = new SymbolInfoChange[iEnd - iStart];
			for (int iNetwork = iStart; iNetwork < iEnd; iNetwork++)
			{
				INetwork net = nws[iNetwork];
				infoChanges[iNetwork - iStart] = this.UpdateSymbolInfoOfNetworkIfRequired(net, iNetwork, dm);
			}

			return infoChanges;
		}

		/// <summary>
		/// update the symbol information of one network (if required)
		/// </summary>
		private SymbolInfoChange UpdateSymbolInfoOfNetworkIfRequired(INetwork inw, int nNetworkNum, NWLDisplayMode dm)
		{
			INetworkWithIL netIL = inw as INetworkWithIL;

			// A network is recomputed when its id is missing from the cache or marked false. Once
			// computed, it stays valid until the content update path or a full refresh invalidates
			// it.
			bool bContained = _symbolInfoValid.ContainsKey(inw.Id);

			// update if not present
			if (!bContained || (bContained && !_symbolInfoValid[inw.Id]))
			{
				IPreCompileContext pcc = null;
				// The signature and pre-compile context are looked up again for each recomputed
				// network and passed to both the symbol setter and the safety setter.
				ISignature signature = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).FindSignature(ObjectGuid, out pcc);

				BoxTreeSymbolInfoSetter infonw = new BoxTreeSymbolInfoSetter(ProjectHandle, ObjectGuid,
					Adapter, signature, pcc, dm, IsExcludedFromBuild, _pinGroupsOfObject);

				// Pin group toggles found during the visit are reported back to
				// OnBoxPinGroupStateToggled.
				infonw.TogglePinGroupState(this.OnBoxPinGroupStateToggled);

				// For an active IL network, only the operand of each IL line receives symbol info;
				// box trees and safety info are not visited.
				if (netIL != null && netIL.ILActive)
				{
					for (int i = 0; i < netIL.ILLineCount; i++)
					{
						IOperand op = netIL.GetILLine(i).Operand;
						infonw.SetOperandInfo(op);
					}
				}
				else
				{
					// set symbol info for all trees
					for (int trees = 0; trees < inw.NetworkItemCount; trees++)
					{
						IBoxTree tree = inw.GetTree(trees);
						if (tree != null)
						{
							// The network's out-commented state is copied to the setter before
							// each tree is visited.
							infonw.OutCommented = inw.OutCommented;
							tree.Visit(infonw);
						}
					}
					try
					{
						// Safety info is cached separately and set once per network id until the
						// content update path removes the entry.
						if (!_bSafetyInfoSet.ContainsKey(inw.Id))
						{
							// set safety info for all trees
							// this is done in a separate loop to avoid the following bug:
							// if we set safety information on copies of networks only after all normal symbol info has
							// been set, it could lead to exceptions caused by SymbolInfos of contacts
							// which have not been set because the updateSymbol method returned prematurely
							for (int trees = 0; trees < inw.NetworkItemCount; trees++)
							{
								IBoxTree tree = inw.GetTree(trees);
								if (tree != null)
								{
									IBoxTreeVisitor visitor = Adapter.CreateSafetySetter(signature, pcc, inw, trees);
									tree.Visit(visitor);
								}
							}
							// The id is marked only after all trees were visited. If a visitor
							// throws, the exception is dropped and the id stays unmarked, so the
							// next recompute tries again.
							_bSafetyInfoSet[inw.Id] = true;
						}
					}
					catch
					{
					}
				}

				// set flag
				if (bContained)
				{
					_symbolInfoValid[inw.Id] = true;
				}
				else
				{
					_symbolInfoValid.Add(inw.Id, true);
				}

				// store visitor's variable state until it is reset during the next networks' update
				_pinGroupsOfObject = infonw.PinGroupsOfObject;

				// A layout change takes precedence over an attribute change when both are
				// reported.
				if (infonw.LayoutChangeRequired)
				{
					return SymbolInfoChange.NewLayoutChange;
				}
				else if (infonw.AttributeChange)
				{
					return SymbolInfoChange.AttributeChange;
				}
			}

			// Networks that are already valid in the cache also report no change.
			return SymbolInfoChange.NoChange;
		}

		internal void UpdateEditorContentCommon(int iNetwork, long lNetworkID, NetworkOperation nwop, object oldImplObj, bool bMarkEverythingAsChanged)
		{
			// for initial pagebreak calculation
			_xWindowWidth = _gfxEdControl.Right - SystemInformation.VerticalScrollBarWidth;
			// The width used for page breaks never drops below 500 pixels; for example, a control
			// whose right edge minus the scrollbar gives 420 uses 500.
			if (_xWindowWidth < 500)
			{
				_xWindowWidth = 500;	// What is the wisest default?
			}

			INWLImplementationObject nwlImplObject = this.GetImplementationObject(false);
			if (nwop != NetworkOperation.LayoutChange) // UpdateSymbols() will re-paint network if symbol information has changed, no need to do it here
			{
				// An index of -1 means the whole object, so symbols are refreshed for every
				// network.
				if (iNetwork != -1)
				{
					Debug.Assert(lNetworkID != -1);
					switch (nwop)
					{
						case NetworkOperation.LayoutChange: // See above
							break;
						case NetworkOperation.Insert:
							// An inserted network is added as invalid, and then only that network
							// is computed.
							_symbolInfoValid.Add(lNetworkID, false);
							UpdateSymbols(nwlImplObject, iNetwork, iNetwork + 1, this.View);
							break;
						case NetworkOperation.Delete:
						case NetworkOperation.Remove:
							// Deleted or removed networks drop both of their cache entries.
							_symbolInfoValid.Remove(lNetworkID);
							_bSafetyInfoSet.Remove(lNetworkID);
							break;
						case NetworkOperation.Update:
							// An updated network is invalidated in both caches and recomputed at
							// once.
							_symbolInfoValid[lNetworkID] = false;
							_bSafetyInfoSet.Remove(lNetworkID);
							UpdateSymbols(nwlImplObject, iNetwork, iNetwork + 1, this.View);
							break;
						case NetworkOperation.Undefined:
							// Undefined is rejected when a specific network is given.
							throw new ArgumentException("nwop");
					}
				}
				else
				{
					UpdateSymbols(nwlImplObject, -1, -1, this.View);
				}
			}

			// A Graphics object from the editor control is used to measure text and is disposed
			// afterwards; the network width is passed as 32768.
			using (Graphics g = _gfxEdControl.CreateGraphics())
			{
				this.UpdateEditorContent(nwlImplObject, oldImplObj, _gfxEdControl, iNetwork, nwop, _xWindowWidth, 32768, g, false, bMarkEverythingAsChanged);
			}
			// Online state for ST snippets is applied after the cells have been rebuilt.
			this.Adapter.ApplyOnlineStateForSTSnippets(_onlineState, this.State.Visible);
		}

		/// <summary>
		/// Regenerate ALL network GUI representations for the specified implementation object.
		/// </summary>
		internal void UpdateEditorContent(int iNetwork, long lNetworkID, NetworkOperation nwop)
		{
			UpdateEditorContentCommon(iNetwork, lNetworkID, nwop, null, false);
		}

		/// <summary>
		/// Builds the GUI representation of the networks of the implementation object in the given control.
		/// </summary>
		public void UpdateEditorContent(INWLImplementationObject nwlImplObject, object inwlOldImplObject, GfxEdControl gfxEdControl, int iNetwork, NetworkOperation nwop, int xWindowWidth, int xNetworkWidth, Graphics gMeasure, bool bPrint, bool bMarkEverythingAsChanged)
		{
			Debug.Assert(nwlImplObject != null);

			INetwork[] nws = nwlImplObject.NetworkList;
			Debug.Assert(nws != null);

			// The old network list, if one is given, is passed to the adapter's safety update and
			// cell creation.
			INetwork[] oldNws = null;
			if (inwlOldImplObject != null)
			{
				oldNws = ((INWLImplementationObject)inwlOldImplObject).NetworkList;
			}

			// prefix of action names
			string stActionPrefix = null;
			IEmbeddedObject embeddedObject = (IEmbeddedObject)nwlImplObject;
			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 11, 0))
			{
				stActionPrefix = embeddedObject.OwnerObject.MetaObject.Name + "__";
			}
			else if (typeof(IActionObject).IsAssignableFrom(embeddedObject.OwnerObject.GetType()))
			{
				stActionPrefix = embeddedObject.OwnerObject.MetaObject.Name;
			}

			if (Adapter.IsLocalizationActive)
			{
				stActionPrefix = Adapter.GetNeutralActionName();
			}

			// Branch helper data is cleared before painting starts.
			Common.BranchHelper.Value.Clear();
			gfxEdControl.BeginUpdate();

			// last networks were deleted: only remove the superfluous cells
			if (iNetwork != -1 && iNetwork >= nws.Length && nwop == NetworkOperation.Delete)
			{
				// For example, five cells with three networks left lose the last two cells.
				// EndUpdate is called before returning so that it pairs with BeginUpdate.
				while (gfxEdControl.Cells.Count > nws.Length)
				{
					gfxEdControl.Cells.RemoveAt(gfxEdControl.Cells.Count - 1);
				}
				gfxEdControl.EndUpdate();
				return;
			}

			// yPos accumulates network heights, and the page break index is passed from one
			// painter to the next.
			int yPos = 0;
			int nPageBreakIndex = 1;
			MetricsHelper metrics = new MetricsHelper(gMeasure, Attr.Label);
			int nStandardHeight = metrics.StandardHeight;

			Adapter.SafetySpecificUpdate(gfxEdControl, nws, oldNws, xNetworkWidth, nStandardHeight, bMarkEverythingAsChanged);

			EventsHandlerHelper eventsHandler = new EventsHandlerHelper(new EventHandler<GfxCellTextChangedEventArgs>(this.OnTextChanged), new EventHandler(this.OnCellDoubleClick));
			TextContextFactory textContextFactory = new TextContextFactory(Adapter, ProjectHandle, ObjectGuid);

			Adapter.PickBreakpoints(_onlineState);

			// When Ad.IsSafetyEditor is set, existing cells are kept and only the monitoring event
			// is reconnected. Otherwise a full rebuild clears all cells and, when not printing,
			// all monitoring and the converter table.
			if (Ad.IsSafetyEditor)
			{
				Adapter.ReconnectMonitoringEvent(false);
			}
			else if (iNetwork == -1 || nwop == NetworkOperation.Undefined || nwop == NetworkOperation.LayoutChange)
			{
				gfxEdControl.Cells.Clear();
				if (!bPrint)
				{
					_monitor.UninstallAll();
					ConverterTable.Singleton.Clear();
				}
			}

			for (int iNet = 0; iNet < nws.Length; iNet++)
			{
				INetwork net = nws[iNet];
				// The adapter receives the operation, the target index and yPos by reference; a
				// result that is not a network cell skips painting for that network.
				NWLNetworkCell netCell = Adapter.CreateNetworkCell(gfxEdControl, nws, oldNws, iNet, iNetwork, nwop, nStandardHeight, xNetworkWidth, ref yPos) as NWLNetworkCell;
				if (netCell != null)
				{
					// A bookmark at offset 0 of the network's position is shown as a mark on the
					// network cell.
					if (((IBookmarkManager)APEnvironment.BookmarkMgr).GetBookmark(ProjectHandle, ObjectGuid, PositionHelper.CombinePosition(net.Id, (short)0)) != null)
					{
						netCell.HasBookmark = true;
					}

					// Holds the number of the network being painted, and is reset to -1 after the
					// loop.
					_nCurrentlyPaintedNetwork = netCell.Number;

					NWLCurrentSelection startPointSel = null;
					// The start point selection is passed only to the painter of the network it
					// refers to, and only on screen.
					if (_ovTable != null && !bPrint)
					{
						_ovTable.Clear();
						if (_startPointSel != null && _startPointSel.IndexCurrentNetwork == iNet)
						{
							startPointSel = _startPointSel;
						}
					}

					// Line breaks follow the option for the current FBD or LD view; other views
					// get none.
					bool bNetworkLinebreaks = (_dmView == NWLDisplayMode.FBD && Options.Singleton.NetworkLinebreaksFBD) ||
						(_dmView == NWLDisplayMode.LD && Options.Singleton.NetworkLinebreaksLD);

					NetworkPainter painter = new NetworkPainter(Adapter, netCell, ProjectHandle, ObjectGuid, net, View, startPointSel,
						metrics, eventsHandler, textContextFactory, _monitor, _ovTable, _bFlowControlEnabled, xWindowWidth, bPrint, false,
						bNetworkLinebreaks, stActionPrefix, nPageBreakIndex, _pinGroupsOfObject);
					painter.OnlineState = OnlineState;
					painter.InOnlineView = _bShowOnlineView;

					// If painting fails, the network's cells are replaced by a non-editable error
					// line and an editable text cell with the exception message and stack trace,
					// so the other networks still appear.
					try
					{
						painter.Paint();
					}
					catch (Exception ex)
					{
						// show the error instead of the network
						netCell.Cells.Clear();
						// The error text starts after the network label and decoration, plus half
						// a standard height.
						int xText = metrics.NetworkLabelWidth + NWLNetworkCell.DECORATION_SIZE + metrics.StandardHeight / 2;

						NWLTextCell errorCell = new NWLTextCell();
						errorCell.Text = Strings.NWLErrNetworkPaintError;
						errorCell.Tag = NWLElementPosition.Combine(net.Id, 0L);
						errorCell.Attrs = Attr.CriticalError;
						errorCell.Editable = false;
						errorCell.Alignment = StringAlignment.Near;
						errorCell.MultiLine = true;
						errorCell.Location = new Point(xText, metrics.StandardHeight);
						errorCell.Size = new Size(xWindowWidth - xText - metrics.StandardHeight, metrics.StandardHeight * 2);
						netCell.Cells.Add(errorCell);

						NWLTextCell detailsCell = new NWLTextCell();
						detailsCell.Text = ex.Message + "\r\n" + Strings.StackTrace + "\r\n" + ex.StackTrace;
						detailsCell.Tag = NWLElementPosition.Combine(net.Id, 0L);
						detailsCell.Attrs = Attr.Inactive;
						detailsCell.Editable = true;
						detailsCell.Alignment = StringAlignment.Near;
						detailsCell.MultiLine = true;
						detailsCell.Location = new Point(xText, metrics.StandardHeight * 4);
						Size detailsSize = metrics.GetSize(detailsCell);
						detailsSize.Height = metrics.StandardHeight * 3;
						detailsCell.Size = detailsSize;
						netCell.Cells.Add(detailsCell);
					}

					// The page break index reached by this painter becomes the start for the next
					// network.
					nPageBreakIndex = painter.PageBreakIndex;

					if (!bPrint && gfxEdControl == _gfxEdControl)
					{
						AddExpandCollapseCell(netCell, net, nStandardHeight);
					}

					// A start point that could not be marked is dropped.
					if (startPointSel != null && !painter.MarkStartPointSuccessful && !bPrint)
					{
						_startPointSel = null;
					}

					if (OnlineState.InstancePath != null && !bPrint)
					{
						_monitor.InvokePending();
						Adapter.ShowBreakpoint(net);
					}

					// The next network starts below this cell.
					yPos += netCell.Height;
				}
			}

			// link the network cells for keyboard navigation
			INeighborCells upperCell = null;
			GfxCellCollection cells = _gfxEdControl.Cells;
			for (int iCell = 0; iCell < cells.Count; iCell++)
			{
				NWLNetworkCell netCell = cells[iCell] as NWLNetworkCell;
				if (netCell != null)
				{
					// The first network cell is its own upper neighbor and the last one its own
					// lower neighbor. Each cell is linked vertically to the previous one and is
					// its own left neighbor.
					if (iCell == 0)
					{
						netCell.UpperCell = netCell;
						upperCell = netCell;
					}
					if (iCell == nws.Length - 1)
					{
						netCell.LowerCell = netCell;
					}
					BoxTreePainter.SetMutualVerticalNeighborLinks(netCell, upperCell);
					netCell.LeftCell = netCell;
					upperCell = netCell;
				}
			}

			_nCurrentlyPaintedNetwork = -1;

			// When online and not printing, a full rebuild adds a two-line cell below the last
			// network for the implicit return position.
			if (!bPrint && OnlineState.InstancePath != null)
			{
				if (nwop == NetworkOperation.Undefined || nwop == NetworkOperation.LayoutChange)
				{
					// network cell for the implicit return position
					NWLNetworkCell returnCell = new NWLNetworkCell(-1L);
					returnCell.Bounds = new Rectangle(0, yPos, xNetworkWidth, nStandardHeight * 2);
					returnCell.Number = -1;
					returnCell.Attrs = Attr.Network;
					gfxEdControl.Cells.Add(returnCell);
					Adapter.ShowImplicitReturnPosition(returnCell);
					Adapter.ShowCurrentStatement();
				}
				else if (nwop == NetworkOperation.Update)
				{
					// On an update, the return cell is expected right after the networks, at index
					// nws.Length, and is moved to the new end position.
					NWLNetworkCell returnCell = gfxEdControl.Cells[nws.Length] as NWLNetworkCell;
					if (returnCell != null)
					{
						returnCell.Location = new Point(0, yPos);
					}
					Adapter.ShowCurrentStatement();
				}
			}

			// Ends the update started above, on every path that does not return early.
			gfxEdControl.EndUpdate();
		}

		public IUndoManager UndoManager
		{
			get
			{
				return _undoMgr;
			}
		}

		public IRefactoringUpdatePinsContext RefactoringContext
		{
			get
			{
				return _refactoringContext;
			}
			set
			{
				_refactoringContext = value;
			}
		}

		/// <summary>
		/// GUI client object must call this method immediately after creation.
		/// </summary>
		/// <param name="pouEditor">Object used to open IEC text editor.</param>
		/// <param name="implObjectProvider">Retrieves the corresponding implementation object.</param>
		public void Initialize(IEditor pouEditor, INWLImplementationObjectProvider implObjectProvider)
		{
			// Both arguments are required; null throws ArgumentNullException.
			if (pouEditor == null)
				throw new ArgumentNullException("pouEditor");

			if (implObjectProvider == null)
				throw new ArgumentNullException("implObjectProvider");

			_pouEditor = pouEditor;
			_implObjectProvider = implObjectProvider;
			// The monitoring helper created here is used by the update and monitoring paths, and
			// routes both variable reference events to this editor.
			_monitor = new MonitoringHelper(new OnlineVarRefEventHandler(this.OnOnlineVarRefChanged), new OnlineVarRefEventHandler(this.OnOnlineEnVarRefChanged));
		}
	}
}
