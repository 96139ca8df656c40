/*
 * Implements the network editor's reactions to events from its graphic control: rebuilding a
 * network, closing an open cell edit before commands, re-laying out on resize, hover highlighting
 * and tooltips, drag and drop, key shortcuts on contacts, coils, text and connector cells, and
 * option, view, zoom and paint notifications. Mouse move and DragAndDrop work as a pair. Mouse
 * move tracks the hovered cell in _cellLastHover and starts a drag once the pointer leaves
 * _dragLimitRect. DragAndDrop then packs the selection into a DataObject and, on a Move, deletes
 * the source inside one undo compound action. Selection is moved around as serialized arguments
 * (GetSelectionAsArgument / RestoreSelection) or as position and length, and the cached _curSel is
 * dropped on every selection change.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Help;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Help.Forms;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Online;
using PELTELOR.ElreVia.UndoManager;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.LibraryManagement;
using PELTELOR.ElreVia.Core.Report;

namespace PELTELOR.ElreVia.NWLEditor
{
	public partial class NWLEditor
	{
		#region update

		/// <summary>
		/// Update network with index nNetwork of the implementation object implObjDisplay
		/// </summary>
		/// <remarks>
		/// Expected to be called only from dialog. 
		/// This is called without update of editor controls before and after the update of the control,
		/// so GfxEdControl.PreserveStyleByLocation must be true.
		/// Also IsInEditMode-property must be false, for same reason.
		/// </remarks>
		/// <param name="implObjDisplay"></param>
		/// <param name="nNetwork"></param>
		internal void UpdateNetwork(INWLImplementationObject implObjDisplay, int nNetwork)
		{
			// The selection is captured as position and length before the network is regenerated
			// and reapplied afterwards, so it survives the rebuild of that network's cells.
			long curPos;
			int nLen;
			GetSelection(out curPos, out nLen);

			// The Graphics object is created from the editor control, passed into the content
			// update and disposed as soon as the update returns.
			using (Graphics g = _gfxEdControl.CreateGraphics())
			{
				// Only network nNetwork is regenerated with ResetAndNew, laid out to the current
				// window width stored in _xWindowWidth.
				UpdateEditorContent(implObjDisplay, null, _gfxEdControl, nNetwork, NetworkOperation.ResetAndNew, _xWindowWidth, 32768, g, false, false);
			}

			Select(curPos, nLen);
		}

		#endregion "update"

		#region IEditor Implementation

		/// <summary>
		/// Gets the online help keyword for this editor
		/// </summary>
		public string GetOnlineHelpKeyword()
		{
			// Delegates to the adapter; the editor itself holds no help keyword.
			return Adapter.GetOnlineHelpKeyword();				
		}

		public string GetOnlineHelpUrl()
		{
			return Adapter.GetOnlineHelpUrl();
		}

		/// <summary>
		/// !EditCell to be changed if command is not Get, Set or Sub command, 
		/// because no edit operation can evaluate undo.
		/// </summary>
		public void GeneralActionsBeforeCommand(bool bEndEdit = true)
		{
			// The flag telling whether an edit was ended is discarded by this overload.
			bool dummy;
			GeneralActionsBeforeCommand(out dummy, bEndEdit);
		}

		public void GeneralActionsBeforeCommand(out bool endEditPerformed, bool bEndEdit = true)
		{
			// Stays false unless one of the EndEdit branches below runs. With bEndEdit false, the
			// method only removes the tooltip.
			endEditPerformed = false;

			if (_gfxEdControl != null)
			{
				NWLTextCell tmp = _gfxEdControl.FocusedCell as NWLTextCell;

				// The tooltip is removed whenever the control exists, even if no text cell has
				// focus.
				RemoveToolTip();

				if (tmp != null)
				{
					if (tmp.AutoTextPrepared)
					{
						// A prepared auto text is completed with EndEdit(true), but not while the
						// language model is being updated.
						if (!MessageIndicationController.DuringUpdateLanguageModel && bEndEdit)
						{
							endEditPerformed = true;
							tmp.EndEdit(true);							// complete auto text
						}
					}
					else if (tmp is NWLSTSnippetCell && tmp.IsInEditMode && !State.DuringResize && bEndEdit)
					{
						// The ST snippet branch, unlike the other two, does not check
						// DuringUpdateLanguageModel, so an ST cell in edit mode is closed even
						// during a language model update.
						endEditPerformed = true;
						tmp.EndEdit(false);									// resize of ST cell
					}
					else if (!MessageIndicationController.DuringUpdateLanguageModel && bEndEdit)
					{
						// Any other focused text cell is closed without completing auto text,
						// again skipped during a language model update.
						endEditPerformed = true;
						tmp.EndEdit(false);
					}					
				}
			}
		}
		#endregion

		#region resize control

		/// <summary>
		/// OnSizeChanged
		/// </summary>
		private void OnSizeChanged(object sender, EventArgs e)
		{
			// Nothing happens until the handle exists and the view is visible and opened;
			// _bViewOpened is set in OnFrameViewOpened when the editor's own view opens.
			if (IsHandleCreated && State.Visible && _bViewOpened)
			{
				INWLImplementationObject implObject = GetImplementationObject(false);

				if (implObject != null)
				{
					// Only LD, and FBD with network line breaks enabled, lay out networks by
					// width, so only these need a re-layout on resize.
					if (implObject.DefaultViewMode == "Ld" 
						|| (implObject.DefaultViewMode == "Fbd" && Options.Singleton.NetworkLinebreaksFBD))
					{
						// The usable width is the control's right edge minus the vertical scroll
						// bar, with a floor of 500. For example, Right = 420 with a 17-pixel
						// scroll bar gives 403, which is raised to 500.
						int width = _gfxEdControl.Right - SystemInformation.VerticalScrollBarWidth;

						if (width < 500)
						{
							width = 500;
						}

						// Re-layout only happens when the width really changed. The selection is
						// serialized before the Resize update and restored after it, because the
						// update rebuilds the cells.
						if (_xWindowWidth != width)
						{
							string[] selection = GetSelectionAsArgument(new LList<string>(), false);

							// DuringResize stays set across the edit close and the update, and is
							// cleared below whether or not the width changed.
							State.DuringResize = true;
							GeneralActionsBeforeCommand();
							UpdateEditorContent(-1, -1, NetworkOperation.Resize);
							RestoreSelection(selection);
							State.Update = false;
							State.SelectionChangedWhileUpdating = false;

							// A position deferred by OnOptionChanged is applied after the
							// re-layout, then both deferred fields go back to the unset marker -1.
							if (_nPositionDeferred != -1)
							{
								Select(_nPositionDeferred, _nLengthDeferred);
							}

							_nPositionDeferred = -1;		// -1: for resize of msg window
							_nLengthDeferred = -1;
							// Setting both visible network bounds to -1 makes them differ from any
							// real network range on the next comparison.
							_nVisibleNetworkFirst = -1;		// force UpdateTickPattern Update !!!
							_nVisibleNetworkLast = -1;
						}

						State.DuringResize = false;
					}
				}

				// The viewport flag and the online state of ST snippets are refreshed on every
				// qualifying size change, even when no re-layout was needed.
				State.ViewportChanged = true;

				Adapter.ApplyOnlineStateForSTSnippets(_onlineState, State.Visible);
			}
		}
		#endregion

		#region mouse event implementation

		private IPreCompileContext GetPrecompileContext()
		{
			// Stays Guid.Empty if no ancestor is an application, and is then passed as is to the
			// language model manager.
			Guid appObject = Guid.Empty;
			Guid baseObject = Editor.ObjectGuid;

			// Walks up the parent chain from the edited object. It stops at the first stub whose
			// object type implements IApplicationObject, or when the parent guid becomes empty.
			while (baseObject != System.Guid.Empty)			// find the application
			{
                IMetaObjectStub parent = APEnvironment.ObjectMgr.GetMetaObjectStub(Editor.ProjectHandle, baseObject);

				Debug.Assert(parent != null);

				if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(parent.ObjectType))
				{
					appObject = baseObject;
					break;
				}

				baseObject = parent.ParentObjectGuid;
			}

			return APEnvironment.LanguageModelMgr.GetPrecompileContext(appObject);
		}

		/// <summary>
		/// OnControlMouseMove
		/// </summary>
		[SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Too risky without any tests")]
		private void OnControlMouseMove(object sender, MouseEventArgs e)
		{
			// Canvas coordinates are used for CanBeginDrag, while _dragLimitRect is tested with
			// the raw control coordinates e.X and e.Y.
			Point location = _gfxEdControl.PointToCanvas(new Point(e.X, e.Y));
			GfxCell newHover = _gfxEdControl.HoveredCell;

			// A drag starts only with the left button held over a selected draggable cell that
			// accepts the point, and only once the pointer leaves _dragLimitRect. An empty
			// rectangle, which OnControlMouseUp sets, disables dragging.
			if (e.Button == MouseButtons.Left && newHover != null 
				&& newHover.Selected
				&& newHover is INWLDragCell 
				&& (newHover as INWLDragCell).CanBeginDrag(location) 
				&& _dragLimitRect != Rectangle.Empty)
			{
				if (!_dragLimitRect.Contains(e.X, e.Y))
				{
                    DragAndDrop(newHover);
				}
			}

			// Network cells count as no hover, so the network background is never highlighted and
			// never gets a tooltip.
			if (newHover is NWLNetworkCell)
			{
				newHover = null;
			}

			// Highlighting and tooltip text are only recomputed when the hovered cell changes;
			// otherwise the existing tooltip just follows the pointer at the end of the method.
			if (newHover != _cellLastHover)
			{		
				if (_cellLastHover != null)
				{
					RemoveToolTip();
					_cellLastHover.Invalidate();
					_cellLastHover = null;
				}
	
				if (newHover != null)
				{	
					_cellLastHover = newHover;
					newHover.Invalidate();
					// Update repaints the new hover cell at once instead of waiting for the next
					// paint cycle.
					_cellLastHover.Update();	// update immediately
					RemoveToolTip();
				}

				// The first matching cell kind decides the tooltip. Most tooltips appear 22 pixels
				// below the pointer; the box connector hint appears at the pointer itself.
				if (_cellLastHover != null)
				{
					if (_cellLastHover is NWLUnselectableTextCell && _cellLastHover.Tag is string)
					{
						// If no parameter tooltip can be built, the cell falls back to "Text :
						// Tag". For example, Text "IN1" with Tag "INT" gives "IN1 : INT".
						string txt = BuildToolTipForParameter(_cellLastHover as NWLUnselectableTextCell);

						if (string.IsNullOrEmpty(txt) && !string.IsNullOrEmpty(_cellLastHover.Text))
						{
							txt = _cellLastHover.Text + " : " + ((string)_cellLastHover.Tag);
						}

						ShowToolTip(txt, e.X, e.Y + 22);
					}
					else if (_cellLastHover is NWLInformationCell)
					{
						ShowToolTip(_cellLastHover.Text, e.X, e.Y + 22);
					}
					else if (_cellLastHover is AbstractNWLConnectorCell
						&& (_cellLastHover as AbstractNWLConnectorCell).StartPoint)
					{
						ShowToolTip(Strings.HintStartPointDefined, e.X, e.Y + 22);
					}
					else if (_cellLastHover is AbstractNWLConnectorCell
						&& (_cellLastHover as AbstractNWLConnectorCell).PossibleEndPoint)
					{
						ShowToolTip(Strings.HintSelectEndBranchPosition, e.X, e.Y + 22);
					}
					else if (_cellLastHover is NWLDropTargetConnectorCell)
					{
						ShowToolTip(Strings.HintHelpCell, e.X, e.Y + 22);
					}
					else if (_cellLastHover is NWLBoxConnectorCell && OnlineState.InstancePath == null)
					{
						// The wiring hint for box connectors is only shown while no instance path
						// is set.
						ShowToolTip(Strings.HintDnDWiring, e.X, e.Y);
					}
					else if (_cellLastHover is IHasOnlineValue) // online mode
					{
						if (_cellLastHover is NWLMonitoringTextCell && (_cellLastHover as NWLMonitoringTextCell).Shortened)
						{
							// For shortened monitoring values, the tooltip shows the full online
							// value. Any exception is swallowed, so the only effect is that no
							// tooltip appears.
							try
							{
								NWLVarRefOnlineValue monValue = (_cellLastHover as IHasOnlineValue).Online as NWLVarRefOnlineValue;

								if (monValue != null)
								{
                                    IOnlineVarRef ovr = monValue.OnlineVarRef;

                                    if (ovr != null && ovr.Expression != null)
                                    {
                                        string tooltip = BuildOnlineTooltip(monValue, ovr);
                                        ShowToolTip(tooltip, e.X, e.Y + 22);
                                    }
								}
							}
							catch 
							{
							}
						}
						else if (_cellLastHover is NWLMonitoringTextCell && (_cellLastHover as NWLMonitoringTextCell).ReachedOnly)
						{
							// no tooltip
						}
                        else if (_cellLastHover is NWLMonitoringTextCell && !string.IsNullOrEmpty((_cellLastHover as NWLMonitoringTextCell).HintText))
                        {
                            ShowToolTip((_cellLastHover as NWLMonitoringTextCell).HintText, e.X, e.Y + 22);
                        }
						else
						{
							try
							{
								// Other online cells show symbol info for their watch expression.
								// A negated value uses the expression of its original value.
								NWLVarRefOnlineValue monValue = (_cellLastHover as IHasOnlineValue).Online as NWLVarRefOnlineValue;

								if (monValue != null)
								{
									ShowToolTip(BuildSymbolInfoTooltip(monValue.VarRef.WatchExpression.ToString()), e.X, e.Y + 22);
								}
								else if ((_cellLastHover as IHasOnlineValue).Online is NWLNegatedOnlineValue)
								{
									NWLNegatedOnlineValue negMonValue = (_cellLastHover as IHasOnlineValue).Online as NWLNegatedOnlineValue;
									ShowToolTip(BuildSymbolInfoTooltip(negMonValue.OriginalValue.VarRef.WatchExpression.ToString()), e.X, e.Y + 22);
								}
							}
							catch 
							{
							}
						}
					}
					else if (_cellLastHover is IHasRelatedMonitoringCell && (_cellLastHover as IHasRelatedMonitoringCell).MonitoringCell != null)
					{
						// A cell with a related monitoring cell shows symbol info. It uses the
						// watch expression when that is a variable expression, otherwise the
						// cell's own text if it is a text cell.
						if ((_cellLastHover as IHasRelatedMonitoringCell).MonitoringCell != null 
							&& ((_cellLastHover as IHasRelatedMonitoringCell).MonitoringCell as IHasOnlineValue).Online != null)
						{
							NWLVarRefOnlineValue monValue = ((_cellLastHover as IHasRelatedMonitoringCell).MonitoringCell as IHasOnlineValue).Online as NWLVarRefOnlineValue;

							if (monValue != null && monValue.VarRef.WatchExpression is IVariableExpression)
							{
								ShowToolTip(BuildSymbolInfoTooltip(monValue.VarRef.WatchExpression.ToString()), e.X, e.Y + 22);
							}
							else if (_cellLastHover is NWLTextCell)
							{
								ShowToolTip(BuildSymbolInfoTooltip((_cellLastHover as NWLTextCell).Text), e.X, e.Y + 22);
							}
						}
					}
					else if ((_cellLastHover.Tag is long) && (_cellLastHover.TopLevelParent is NWLNetworkCell))
					{
						// A long Tag is an element position inside a network; without an
						// implementation object, the tooltip is removed and handling stops.
						INWLImplementationObject impObj = GetImplementationObject(false);

						if (impObj == null)
						{
							RemoveToolTip();
							return;
						}

						NWLNetworkCell networkCell = newHover.TopLevelParent as NWLNetworkCell;

						// Network cell numbers are 1-based, while GetNetwork takes a 0-based
						// index.
						INetwork network = impObj.GetNetwork(networkCell.Number - 1);

						if (network != null)
						{
							// The item id is extracted from the position; a box tree operand is
							// unwrapped to its operand so that symbol info can be shown for it.
							INWLItem item = network.GetItemById(NWLElementPosition.GetItemId((long)_cellLastHover.Tag));

							IOperand op = item as IOperand;

							if (op == null && item is IBoxTreeOperand)
							{
								// common operand
								op = (item as IBoxTreeOperand).Operand;
							}

							string toolTipText = string.Empty;

							if (item != null)
							{
								// Messages are searched first by item id, then by the full
								// position in the Tag, then, for ST snippet cells, by every
								// affected position. Found messages are shown one per line and end
								// the method, so they take precedence over symbol info.
								IEnumerable<MessageIndication> attachedMsgs = MessageIndicationController.GetMessageIndications(
									mi => (mi.ItemId == item.Id));

								if (attachedMsgs.Any() == false)
								{
									attachedMsgs = MessageIndicationController.GetMessageIndications(
										mi => mi.ItemId == ((long)_cellLastHover.Tag));
								}

								// try find message indication with OP links
								if (attachedMsgs.Any() == false
									&& (newHover is NWLSTSnippetCell))
								{
									IList<long> affectedPositions = Common.CellAffectedPositions(newHover as NWLSTSnippetCell);

									if (affectedPositions != null)
									{
										attachedMsgs = MessageIndicationController.GetMessageIndications(q => affectedPositions.Contains(q.ItemId));
									}
								}

								if (attachedMsgs.Any())
								{
									StringBuilder errorDescription = new StringBuilder();

									foreach (MessageIndication msg in attachedMsgs)
									{
										errorDescription.AppendLine(msg.Text);
									}

									ShowToolTip(errorDescription.ToString(), e.X, e.Y + 22);
									return;
								}
							}

							// Operands with an expression get symbol info, except jumps and
							// returns. With s_bShowCellRects set, the hovered cell's bounds are
							// appended.
							if (op != null && (!string.IsNullOrEmpty(op.OperandExpr))
								&& !op.Flags.Jump
								&& !op.Flags.Return)
							{
								toolTipText = BuildSymbolInfoTooltip(op.OperandExpr);

								if (s_bShowCellRects)
								{
									string strRect = "bounds = {left=";

									strRect += newHover.Left.ToString() + ", top=";
									strRect += newHover.Top.ToString() + ", right=";
									strRect += newHover.Right.ToString() + ", bottom=";
									strRect += newHover.Bottom.ToString() + "}";

									toolTipText += "\r\n\r\n" + strRect;
								}

								ShowToolTip(toolTipText, e.X, e.Y + 22);
							}
							else if (s_bShowCellRects && !(newHover is NWLNetworkCell))
							{
								string strRect = "bounds = {left=";

								strRect += newHover.Left.ToString() + ", top=";
								strRect += newHover.Top.ToString() + ", right=";
								strRect += newHover.Right.ToString() + ", bottom=";
								strRect += newHover.Bottom.ToString() + "}";
							
								ShowToolTip(strRect, e.X, e.Y + 22);
							}
							else if (item is IBoxTreeTerminator)
							{
								// A box tree terminator shows the fixed text "TRUE".
								ShowToolTip("TRUE", e.X, e.Y + 22);
							}
							else
							{
								RemoveToolTip();
							}
						}
					}
					else if (_cellLastHover is NWLMonitoringTextCell)
					{
						NWLMonitoringTextCell monCell = _cellLastHover as NWLMonitoringTextCell;

						// IL accumulator cells show the accumulator label followed by the online
						// variable reference.
						if (monCell.ILAccu && monCell.Online != null && monCell.Online.VarRef != null)
						{
							string tipIL = Strings.Accu + @":" + "\r\n";

							tipIL += monCell.Online.VarRef.ToString();

							ShowToolTip(tipIL, e.X, e.Y + 22);
						}
					}
				}
				else
				{
					// Moving onto no cell at all removes the tooltip.
					RemoveToolTip();
				}
			}
			else if (_cellLastHover != null)
			{
				// Same cell as before: the tooltip only moves with the pointer.
				NewToolTipPos(e.X, e.Y + 22);
			}
		}

		/// <summary>
		/// DragAndDrop
		/// </summary>
        private void DragAndDrop(GfxCell cell)
		{
			INWLImplementationObject impObj = GetImplementationObject(false);

			if (impObj == null)
			{
				return;
			}

			// The source object guid and the dragged cell are kept in fields while the drag runs
			// and are cleared in the finally block below.
			_guidBeginDragObj = this.ObjectGuid;

			this.DraggedCell = cell;

			// The selection at drag start is serialized so it can be reinstated later to delete
			// the source after a Move.
			string[] argsSelection = GetSelectionAsArgument(new LList<string>(), false);
			
			NWLCurrentSelection selection = new NWLCurrentSelection(argsSelection, 0, impObj, false);

			IDataObject d = null;

            bool hasBeginDragTextCell = (cell is NWLTextCell);

            if (selection.CurrentNetwork != null)
			{
				if (selection.WorkObject != null)
				{
					// A multi-item selection that did not start on a text cell is dragged only
					// when RangeCreator yields a tree range and no network range; otherwise d
					// stays null and no drag happens.
					if (selection.SelectedItems.Length > 1 && !hasBeginDragTextCell)
					{
						INWLTypeProvider typeProvider = APEnvironment.CreateTypeProvider();

                        if (typeProvider != null)
                        {
                            typeProvider.Initialize(this.ProjectHandle, this.ObjectGuid);
                        }
						
						RangeCreator rangeCreator = new RangeCreator(selection, this.Adapter, typeProvider, _dmView);
						
						if (rangeCreator.NetworkRange == null && rangeCreator.TreeRange != null)
						{
							d = new DataObject("DragNWLTree", rangeCreator.TreeRange);
						}
					}
					else if (d == null)
					{
						if (selection.WorkObject is IBoxTree)
						{							
							// A box grabbed at its body is dragged as "DragNWLBox" and
							// also carries editor selection data. Any other tree element is
							// dragged as a plain tree.
							if (selection.WorkObject is IBoxTreeBox && selection.TypeOfFocusedElement == NWLElementPosition.Box)
							{
								d = new DataObject("DragNWLBox", selection.WorkObject);
								d.SetData("AP_EditorSelectionData", CreateEditorSelectionDataObjectString());
							}
							else
							{
								d = new DataObject("DragNWLTree", selection.WorkObject);
							}
						}
						else if (selection.WorkObject is IOperand)
						{
                            // Text cells drag immediately and return early, so they skip the undo
                            // compound action and the source deletion below.
                            if (cell is NWLTextCell)
                            {
                                // special handling for text cells with symbol text because add watch is not allowed only with input assistance

                                if (OnlineState.OnlineApplication != System.Guid.Empty)
                                {
                                    IPreCompileContext context = GetPrecompileContext();

                                    ISignature signature;

                                    if (context != null)
                                    {
                                        // Online, a text that resolves to a variable is dragged as
                                        // "InstancePath.Text". For example, instance path
                                        // "App.PLC_PRG" and text "x" give "App.PLC_PRG.x".
                                        if (Common.FindVariableByExpressionText(ObjectGuid, context, cell.Text, out signature) != null)
                                        {
                                            string expression = String.Format("{0}.{1}", OnlineState.InstancePath, cell.Text);

                                            d = new DataObject("AP_EditorExpressionData", expression);

                                            _gfxEdControl.DoDragDrop(d, DragDropEffects.All);

                                            return;
                                        }
                                    }

                                    // other editors will not allow a drop, so we do not drag.
                                }
                                else
                                {
                                    // Offline, the text cell is dragged as editor selection data.
                                    d = new DataObject("AP_EditorSelectionData", CreateEditorSelectionDataObjectString());

                                    _gfxEdControl.DoDragDrop(d, DragDropEffects.All);

                                    return;
                                }
                            }
                            else if (selection.Parent is IBoxTreeAssign && selection.TypeOfFocusedElement == NWLElementPosition.Box)
							{
								// An operand selected at box position under an assignment is
								// dragged as an output.
								d = new DataObject("DragNWLOutput", selection.WorkObject);
							}
						}
					}
				}
				else
				{
					// Without a work object, the selection is a set of networks. Each network
					// whose id matches a selected item is appended to a new implementation object,
					// in NetworkList order.
					INWLImplementationObject nwlImpObj = (INWLImplementationObject)Adapter.CreateNWLImplementationObject();

					foreach (INetwork network in impObj.NetworkList)
					{
						for (int i = selection.SelectedItems.Length - 1; i >= 0; i--)
						{
							if (network.Id == selection.SelectedItems[i].Id)
							{
								Adapter.AppendNetworkWithoutUpdate(nwlImpObj, network);
							}
						}
					}

					d = new DataObject("DragNWLNetworks", nwlImpObj.NetworkList);
				}
			}

			if (d != null)
			{
				try
				{
					if (_undoMgr != null)
					{
						// The compound action groups the drop and the deletion of the source into
						// one undo step.
						_undoMgr.BeginCompoundAction(string.Empty);
					}

					// On a Move, the source is deleted unless a box connector was dragged. The
					// order is: save the post-drop selection, restore the original selection,
					// delete it, then restore the post-drop selection.
					if (_gfxEdControl.DoDragDrop(d, DragDropEffects.All) == DragDropEffects.Move && !(DraggedCell is NWLBoxConnectorCell))
					{
						// move: delete node(s)
						string[] argsSelectionAfterMove = GetSelectionAsArgument(new LList<string>(), false);

						RestoreSelection(argsSelection);

						ExecuteStandardCommand(Common.GUID_EDITDELETE);

						RestoreSelection(argsSelectionAfterMove);
					}
				}
				catch
				{
					// ARGH! The clipboard stuff is VERY errorprone...
				}
				finally
				{
					// The finally block always closes the compound action, ends the control update
					// and clears the drag state, even when the drag throws.
					if (_undoMgr != null)
					{
						_undoMgr.EndCompoundAction();
					}

					_gfxEdControl.EndUpdate();

					this.DraggedCell = null;

					State.KeepInputOperand = false;
				}
			}
		}

		/// <summary>
		/// CreateEditorSelectionDataObject
		/// </summary>
		private string CreateEditorSelectionDataObjectString()
		{
			long curPos;
			int nLen;

			GetSelection(out curPos, out nLen);

			// Produces six fields separated by semicolons. For example, position 42 and length 3
			// with no instance path give "<handle>;<object guid>;42;3;<application guid>;(null)".
			return String.Format(
				"{0};{1};{2};{3};{4};{5}", 
				ProjectHandle, 
				ObjectGuid, 
				curPos, 
				nLen,
				_onlineState.OnlineApplication,
				_onlineState.InstancePath ?? "(null)");
		}
		
		#endregion

		#region common event handler
		private void OnLeaveFocus(object sender, EventArgs e)
		{
			// BeginInvoke postpones closing the edit until the current focus message has been
			// processed.
			BeginInvoke(new Action<bool>(GeneralActionsBeforeCommand), true);
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			// Both cached selections are dropped, so NWLCurrentSelection returns null until it is
			// computed again.
			_curSel = null;
			_cachedSelection = null;
		}

		private void OnControlMouseUp(object sender, MouseEventArgs e)
		{
			// Clearing the limit makes OnControlMouseMove refuse to start a drag until the
			// rectangle is set again.
			this._dragLimitRect = Rectangle.Empty;
		}

		private void OnGfxEdControlClick(object sender, System.EventArgs e)
		{
			this._gfxEdControl.Focus();
			// Clearing ActiveControl leaves no child control active, so the graphic control itself
			// holds focus.
			this._gfxEdControl.ActiveControl = null;
		}

		/// <summary>
		/// Invalidate control, directly before WM_PAINT,
		/// so that only one WM_PAINT message is sent after changing the compiler version
		/// </summary>
		private void OnCompilerVersionChanged(object sender, CompilerVersionChangedEventArgs args)
		{
			// The FBD and IL valid flags of every network that has an IL form are cleared, and
			// then the whole content is invalidated once.
			INWLImplementationObject implObj = GetImplementationObject(false);

			if (implObj != null)
			{
				foreach (INetwork network in implObj.NetworkList)
				{
					INetworkWithIL networkWithIL = network as INetworkWithIL;

					if (networkWithIL != null)
					{
						networkWithIL.FBDValid = false;
						networkWithIL.ILValid = false;
					}
				}
			}

			InvalidateEditorContent(true);     
		}

		/// <summary>
		/// OnKeyPress
		/// </summary>
		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			// On contacts and coils, '/' negates. On coils, r, s and space pass "3", "2" and "0"
			// to SetReset; on contacts, p, n and space pass "2", "3" and "0" to Trigger. Each open
			// edit is closed first.
			if (_gfxEdControl.FocusedCell is NWLContactCell)
			{
				NWLContactCell cell = _gfxEdControl.FocusedCell as NWLContactCell;

				if (e.KeyChar == '/')
				{
					GeneralActionsBeforeCommand();
					((IAdapterCommands)Adapter).ExecuteCommandNegate(new string[2]);
				}
				else if (cell.Coil)
				{
					if (e.KeyChar == 'r' || e.KeyChar == 'R')
					{
						GeneralActionsBeforeCommand();
						((IAdapterCommands)Adapter).ExecuteCommandSetReset(new string[] { "3", null});
					}
					else if (e.KeyChar == 's' || e.KeyChar == 'S')
					{
						GeneralActionsBeforeCommand();
						((IAdapterCommands)Adapter).ExecuteCommandSetReset(new string[] { "2", null });
					}
					else if (e.KeyChar == ' ')
					{						
						GeneralActionsBeforeCommand();
						((IAdapterCommands)Adapter).ExecuteCommandSetReset(new string[] { "0", null });
					}
				} 
				else if (!cell.Coil)
				{
					if (e.KeyChar == 'P' || e.KeyChar == 'p')
					{
						GeneralActionsBeforeCommand();
						((IAdapterCommands)Adapter).ExecuteCommandTrigger(new string[] { "2", null });
					}
					else if (e.KeyChar == 'N' || e.KeyChar == 'n')
					{
						GeneralActionsBeforeCommand();
						((IAdapterCommands)Adapter).ExecuteCommandTrigger(new string[] { "3", null });
					}
					else if (e.KeyChar == ' ')
					{
						GeneralActionsBeforeCommand();
						((IAdapterCommands)Adapter).ExecuteCommandTrigger(new string[] { "0", null });
					}
				}
			}
			else if (_gfxEdControl.FocusedCell is NWLTextCell)
			{
                NWLTextCell textCell = _gfxEdControl.FocusedCell as NWLTextCell;
                
                // ST snippet cells only react to Enter here; other keys return without being
                // marked handled. IL text cells swallow every key.
                if (textCell is NWLSTSnippetCell && e.KeyChar != '\r')
                {
                    return;
                }

                if ((textCell is NWLILTextCell))
                {
                    e.Handled = true;
                    return;
                }

                if (textCell.Editable)
                {
                    GeneralActionsBeforeCommand();

                    // Enter or space opens the editor on the cell. A letter, digit, punctuation or
                    // symbol opens it with that character as the first input. Every key is marked
                    // handled for editable cells.
                    if (e.KeyChar == '\r' || e.KeyChar == ' ')         // RETURN, SPACE
                    {
                        _gfxEdControl.FocusedCell = textCell;
                        _gfxEdControl.FocusedCell.Selected = true;

                        textCell.Focus();
                        textCell.BeginEdit();
                    }
                    else if (char.IsLetterOrDigit(e.KeyChar) || char.IsPunctuation(e.KeyChar) || char.IsSymbol(e.KeyChar))
                    {
                        textCell.BeginEdit(e.KeyChar);
                    }

                    e.Handled = true;
                }
			}
			else if (_gfxEdControl.FocusedCell is AbstractNWLConnectorCell && e.KeyChar == ' ')           // SPACE
			{
				e.Handled = true;

				// Once a start point is chosen, space on a connector that is not a possible end
				// point is ignored.
				if (_startPointSel != null &&        // end point defined
					!(_gfxEdControl.FocusedCell as AbstractNWLConnectorCell).PossibleEndPoint)
				{
					return;
				}

				// Pos.Down is passed ahead of the serialized selection to set the branch point.
				LList<string> argsInsertConnector = new LList<string>(); 
				argsInsertConnector.Add(Pos.Down.ToString());
				string[] argsSelection = GetSelectionAsArgument(argsInsertConnector, false);	
				SetBranchPoint(argsSelection);
			}
		}

		private void OnZoomFactorChanged(object sender, EventArgs e)
		{
			float zoomFactor = _gfxEdControl.ZoomFactor;
			// The zoom factor is stored per object guid whenever it changes.
			OptionsEditorView.SetZoomFactor(ObjectGuid, zoomFactor);
		}

        private void OnOptionChanged(object sender, OptionEventArgs e)
        {
			// Only these option keys cause a rebuild; online options count only while online. The
			// selection is stored in the deferred fields, and OnSizeChanged reapplies them after a
			// re-layout.
			if (e.OptionKey != null && IsHandleCreated && State.Visible)
            {
                if (e.OptionKey.Name == Options.IEC_TEXTEDIT_SUB_KEY ||
                    (e.OptionKey.Name == OnlineOptionsHelper.SUB_KEY && this.IsOnline) ||    // only for online mode
               		e.OptionKey.Name == Options.NWL_SUB_KEY ||
               		e.OptionKey.Name == Options.SAFEFBD_SUB_KEY)
                {
					GetSelection(out _nPositionDeferred, out _nLengthDeferred);

                    GeneralActionsBeforeCommand();                      // Close cell with changed IEC variable
					
					Attr.Update();						// After changes to the options, return to last selection

					InvalidateEditorContent(true);
				}
			}
		}

		/// <summary>
		/// OnFrameViewOpened
		/// </summary>
		private void OnFrameViewOpened(object sender, ViewEventArgs e)
		{
			if (e == null)
			{
				throw new System.ArgumentNullException("e");
			}
			if (e.View == null)
			{
				throw new System.ArgumentException("e.View is null.");
			}

			// Only the first toolbox view that opens is kept; OnFrameViewClosed releases it.
			if (e.View is IToolBoxView && _toolBoxView == null)
			{
				this._toolBoxView = (e.View as IToolBoxView);
			}

			if (e.View == _pouEditor)
			{
				// Opening the editor's own view marks it visible and enables resize handling.
				_bViewOpened = State.Visible = true;
			}
		}

		/// <summary>
		/// OnFrameViewClosed
		/// </summary>
		private void OnFrameViewClosed(object sender, ViewEventArgs e)
		{
			if (e == null)
			{
				throw new System.ArgumentNullException("e");
			}
			if (e.View == null)
			{
				throw new System.ArgumentException("e.View is null.");
			}

			if (e.View == _toolBoxView)
			{			
				_toolBoxView = null;					
			}			
		}

		/// <summary>
		/// OnPaintOverlay
		/// </summary>
		private void OnPaintOverlay(object sender, PaintEventArgs e)
		{
			// In LD view, when not all libraries are loaded, the overlay covers the
			// control with an information text.
			if (this.View == NWLDisplayMode.LD && !Adapter.AllLibrariesLoaded) // we do not have any IEC nwl variables to show
			{
				// In LD view, when not all libraries are loaded, the control's bounds are painted
				// white and the info text is drawn over them.
				e.Graphics.FillRectangle(Brushes.White, this.Control.Bounds);
				e.Graphics.DrawString(Strings.NWLNotAllTypesLoadedInfoText, this.Font, Brushes.Blue, new Point(10, 7));
			}
		}

		private void OnScroll(object sender, ScrollEventArgs e)
		{
			// Only large scroll steps call OnUpdateTick directly; the other scroll types are left
			// to the normal update.
			if (e.Type == ScrollEventType.LargeDecrement || e.Type == ScrollEventType.LargeIncrement)
			{
				// workaround to force viewport update. strange that scroll does not invalidate the scrolled control
				OnUpdateTick(null, null);
			}
		}

		#endregion

		public NWLCurrentSelection NWLCurrentSelection
		{
			// Returns the cached selection, which is null after any selection change until it is
			// computed again.
			get { return _curSel; }
		}
	}
}
