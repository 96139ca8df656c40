/*
 * Drives the network editor's view state: it rebuilds and redraws cell content, switches the
 * online state, and writes monitored values into cells as text, colour attributes and size.
 * Visibility changes start or stop the update timer and the monitoring area. It also runs
 * update-pins refactoring, lists selected networks, names conversion boxes and performs undoable
 * text replacement. The methods share the State flags, the visible-network range, _ovTable,
 * _cachedSelection and _ignoreSuspendedOnlineVariables. InvalidateEditorContent and OnUpdateTick
 * are the common path for a redraw, and the selection is captured before that path and restored
 * after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using PELTELOR.ElreVia.Objects;


using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Application;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.NWLEditor
{
    //---------------------------------------------------------------------
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged,
                             IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, ILocalizableEditor,
                             IEditor, INWLEditorView, IHasOnlineMode3, ISupportOnlineInstancePreselection
    {
        /// <summary>
        /// Marks the viewport and content for update without losing the selection. The selection is
        /// read first, because the update can rebuild cells, and it is reselected at the end. When
        /// bImmediateUpdate is false, only the flags change and the redraw is left to the next
        /// update tick.
        /// </summary>
        public void InvalidateEditorContent(bool bImmediateUpdate)
        {
            GetSelection(out long nPosition, out int nLength);

            // Setting both ends to -1 means no visible network range is known.
            _nVisibleNetworkFirst = _nVisibleNetworkLast = -1;

            State.ViewportChanged = true;

            State.Update = true;

            if (bImmediateUpdate)
            {
                // Runs the update handler directly, with null sender and arguments, instead of
                // waiting for the timer.
                OnUpdateTick(null, null);
            }

            // Reselects the range captured at the start, so the caret stays where the user left it
            // after the rebuild.
            this.Select(nPosition, nLength);
        }

        #region Properties

        /// <summary>
        /// The setter acts beyond the assignment only when the instance path changes while the view
        /// is visible. In that case it notifies the adapter, going online or offline, and forces an
        /// immediate redraw.
        /// </summary>
        public OnlineState OnlineState
        {
            get
            {
                return _onlineState;
            }
            set
            {
                // Must be computed before _onlineState is overwritten, because it compares the old
                // instance path with the new one. Despite its name it is true for any path change,
                // whether the new state is online or offline.
                var goingOnline = _onlineState.InstancePath != value.InstancePath && State.Visible;
                _onlineState = value;
                // The adapter decides from the new state whether the online view is shown, and
                // that choice selects the branch below.
                _bShowOnlineView = this.Adapter.InOnlineMode(_onlineState);

                if (goingOnline)
                {
                    // The finally block clears _ignoreSuspendedOnlineVariables even if an adapter
                    // call or the redraw throws.
                    try
                    {
                        if (_bShowOnlineView)
                        {
                            this.GeneralActionsBeforeCommand(true);
                            this.Adapter.GoingOnline();
                            // While this flag is set, IsRelevantOnlineVarRefChange drops var refs
                            // in the TempValue state. This covers the immediate redraw triggered
                            // just below.
                            this._ignoreSuspendedOnlineVariables = true;
                        }
                        else
                        {
                            this.Adapter.GoingOffline();
                        }
                        // Redraws at once, so the new online or offline content appears without
                        // waiting for the timer.
                        InvalidateEditorContent(true);
                    }
                    finally
                    {
                        this._ignoreSuspendedOnlineVariables = false;
                    }
                }
            }
        }

        #endregion

        #region Eventhandler

        /// <summary>
        /// Writes one monitoring update into the cell that _monitor maps to this var ref. The steps
        /// run in order: flow state, then the value and prepared text, then colour attributes by
        /// value, then cell size, and finally invalidation of the cell and its network. bReached
        /// links the flow step to the attribute choice and to the network's FlowReached flag.
        /// </summary>
        public void ApplyMonitorState(IOnlineVarRef onlineVarRef, ulong ulCurrentCycle)
        {
            GfxCell cell = _monitor.GetCell(onlineVarRef);
            System.Diagnostics.Debug.Assert(cell != null);

            // textCell is null for non-text cells, and monitoringTextCell is null for text cells
            // that are not monitoring cells. The later branches test one or both of them.
            NWLTextCell textCell = cell as NWLTextCell;
            NWLMonitoringTextCell monitoringTextCell = textCell as NWLMonitoringTextCell;

            IHasOnlineValue cellOnline = cell as IHasOnlineValue;

            // Records whether this var ref's own flow variable was reached; the network-level
            // check at the end can still raise it.
            bool bReached = false;
            if (_bFlowControlEnabled)
            {
                // GetMonitoringExpressions takes an array, so the single var ref is wrapped, and
                // only the first returned expression is examined.
                IOnlineVarRef[] varRefs = { onlineVarRef };
                IMonitoringExpression[] expressions = APEnvironment.OnlineMgr.GetMonitoringExpressions(varRefs);
                if ((expressions != null)
                    && (expressions.Length > 0))
                {
                    IMonitoringExpression monitoringExpression = expressions[0];
                    if (monitoringExpression.VarRef != null)
                    {
                        // Only flow var refs change FlowState here. With flow control enabled,
                        // other expressions leave the cell's previous FlowState untouched.
                        if (monitoringExpression.VarRef is IFlowVarRef && cellOnline.Online != null)
                        {
                            IFlowVarRef flowRef = monitoringExpression.VarRef as IFlowVarRef;

                            if (flowRef.Reached)
                            {
                                cellOnline.Online.FlowState = FlowControlState.FlowReached;
                                // The related contact gets the same flow state as the monitoring
                                // cell, so both are coloured alike.
                                if (monitoringTextCell != null && monitoringTextCell.RelatedContact != null)
                                {
                                    monitoringTextCell.RelatedContact.Online.FlowState = FlowControlState.FlowReached;
                                }
                                bReached = true;
                            }
                            else
                            {
                                cellOnline.Online.FlowState = FlowControlState.FlowNotReached;
                                if (monitoringTextCell != null && monitoringTextCell.RelatedContact != null)
                                {
                                    monitoringTextCell.RelatedContact.Online.FlowState = FlowControlState.FlowNotReached;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without flow control, every online-valued cell is simply marked Monitored.
                if (cellOnline.Online != null)
                {
                    cellOnline.Online.FlowState = FlowControlState.Monitored;
                }
            }
            if (textCell != null)
            {
                // The adapter sets shortened through ref when it truncates the display text; the
                // result later widens the cell.
                bool shortened = false;
                
                string display = this.Adapter.MonitorValueToDisplay(onlineVarRef, monitoringTextCell, ConverterTable.Singleton.GetConverter(onlineVarRef, _onlineState.OnlineApplication),
                                                                   ulCurrentCycle, ref shortened);
                
                // prepared holds the prepared value as text, wrapped in angle brackets. It stays
                // empty for non-monitoring cells and when nothing is prepared.
                bool preparedShortened = false;
                String prepared = string.Empty; 
                if (monitoringTextCell != null && onlineVarRef.PreparedValue != null)
                {
                    // The two unforce requests get fixed marker texts. Any other prepared value is
                    // formatted with the var ref's type and converter. For example, a prepared
                    // value of 5 gives "<5>".
                    if (onlineVarRef.PreparedValue == PreparedValues.Unforce) prepared = "<Unforce>";
                    else if (onlineVarRef.PreparedValue == PreparedValues.UnforceAndRestore) prepared = "<UnforceRestore>";
                    else
                    {
                        // preparedShortened is set to true before the call and passed by ref, so
                        // GetTextDisplay can change it.
                        preparedShortened = true;
                        prepared = "<" + Common.GetTextDisplay(onlineVarRef.PreparedValue, onlineVarRef.Expression.Type, null,
                                                   ConverterTable.Singleton.GetConverter(onlineVarRef, _onlineState.OnlineApplication),
                                                   ref preparedShortened) +
                                                ">";
                    }
                }

                // Shortened is true if either the monitored text or the prepared text was
                // shortened, and false otherwise, so an old true value is cleared.
                if (monitoringTextCell != null)
                {
                    if (shortened || preparedShortened)
                    {
                        monitoringTextCell.Shortened = true;
                    }
                    else
                    {
                        monitoringTextCell.Shortened = false;
                    }
                }

                // With an aux cell, the main text stays empty and the prepared text goes to the
                // aux cell. Otherwise the main text is an optional leading space (when forced or
                // constant), then the display, then the prepared text. Example: forced, display
                // "42" and prepared "<7>" give " 42<7>".
                String valueText = String.Empty;
                String auxValueText = String.Empty;
                if (monitoringTextCell?.AuxMonitoringCell != null)
                {
                    valueText = string.Empty;
                    auxValueText = prepared;
                }
                else
                {
                    valueText = ((onlineVarRef.Forced || monitoringTextCell?.Constant == true) ? " " : "") + display + prepared;
                    auxValueText = string.Empty;
                }

                // Boolean displays are coloured by value. The non-boolean branch further down
                // handles every other display string.
                if (display == "TRUE" || display == "FALSE")
                {
                    // This aux-cell path assigns valueText, which is always empty here, so the
                    // value is shown only through colour.
                    if (monitoringTextCell?.AuxMonitoringCell != null)
                    {
                        textCell.Text = valueText;

                        bool bInvert = false;
                        // A '/' contact modifier inverts the colours: a TRUE value is drawn White
                        // and a FALSE value is drawn with the True attribute.
                        if (monitoringTextCell.ContactModifier == '/') bInvert = true; //Not variable operator;

                        if (display == "TRUE")
                        {
                            textCell.Attrs = (bInvert) ? Attr.White : Attr.True;
                        }
                        else if (display == "FALSE")
                        {
                            textCell.Attrs = (bInvert) ? Attr.True : Attr.White;
                        }

                        monitoringTextCell.Forced = onlineVarRef.Forced;
                        monitoringTextCell.Prepared = onlineVarRef.PreparedValue;
                        monitoringTextCell.AuxMonitoringCell.Prepared = onlineVarRef.PreparedValue;

                        // add additional text-cell for prepared value

                        if (onlineVarRef.PreparedValue != null)
                        {
                            monitoringTextCell.AuxMonitoringCell.Text = auxValueText;

                            // With a prepared value, the aux cell shows it. A bool prepared value
                            // is coloured True or False, any other type gets MonitoringBox, and
                            // the cell is restored to its original size.
                            if (onlineVarRef.PreparedValue is bool)
                            {
                                if ((bool)onlineVarRef.PreparedValue) monitoringTextCell.AuxMonitoringCell.Attrs = Attr.True;
                                else monitoringTextCell.AuxMonitoringCell.Attrs = Attr.False;
                            }
                            else monitoringTextCell.AuxMonitoringCell.Attrs = Attr.MonitoringBox;

                            monitoringTextCell.AuxMonitoringCell.Size = monitoringTextCell.AuxMonitoringCell.SizeOriginal;
                        }
                        else
                        {
                            // Without a prepared value, the aux cell collapses to Size.Empty
                            // unless the variable is forced or constant; in that case it keeps its
                            // current size.
                            if (onlineVarRef.Forced || monitoringTextCell.Constant) {} // keep monitored value
                            else monitoringTextCell.AuxMonitoringCell.Size = Size.Empty;
                        }
                    }
                    else
                    {
                        // Unselectable text cells, such as EN/ENO pins, keep their label text;
                        // only Attrs change, to Active for TRUE and Operand for FALSE.
                        if (textCell is NWLUnselectableTextCell)    // e.g. EN\ENO pin
                        {
                            if (display == "TRUE")
                            {
                                textCell.Attrs = Attr.Active;
                            }
                            else
                            {
                                textCell.Attrs = Attr.Operand;
                            }
                        }
                        else
                        {
                            // With flow control, a reached cell gets TrueReached or FalseReached
                            // and an unreached cell gets Gray. Without flow control, it gets the
                            // plain True or False attribute.
                            textCell.Text = valueText;

                            if (display == "TRUE")
                            {
                                if (_bFlowControlEnabled)
                                {
                                    if (bReached)
                                    {
                                        textCell.Attrs = Attr.TrueReached;
                                    }
                                    else
                                    {
                                        textCell.Attrs = Attr.Gray;
                                    }
                                }
                                else
                                {
                                    textCell.Attrs = Attr.True;
                                }
                            }
                            else if (display == "FALSE")
                            {
                                if (_bFlowControlEnabled)
                                {
                                    if (bReached)
                                    {
                                        textCell.Attrs = Attr.FalseReached;
                                    }
                                    else
                                    {
                                        textCell.Attrs = Attr.Gray;
                                    }
                                }
                                else
                                {
                                    textCell.Attrs = Attr.False;
                                }
                            }
                            else if (display != "TRUE" && display != "FALSE" && _bFlowControlEnabled)
                            {
                                // Non-boolean values under flow control get FlowControlBox when
                                // reached and Gray otherwise. Without flow control they fall to
                                // MonitoringBox.
                                if (bReached)
                                {
                                    textCell.Attrs = Attr.FlowControlBox;
                                }
                                else
                                {
                                    textCell.Attrs = Attr.Gray;
                                }
                            }
                            else
                            {
                                textCell.Attrs = Attr.MonitoringBox;
                            }

                            // Copies the forced state and prepared value onto the monitoring cell
                            // together with the new colour.
                            monitoringTextCell.Forced = onlineVarRef.Forced;
                            monitoringTextCell.Prepared = onlineVarRef.PreparedValue;
                        }
                    }
                }
                else
                {
                    // Reached for every display that is neither TRUE nor FALSE, aux cell or not.
                    // Aux-cell text and size for this case are set after this block.
                    if (textCell is NWLUnselectableTextCell)    // e.g. EN\ENO pin
                    {
                        if (display == "TRUE")
                        {
                            textCell.Attrs = Attr.Active;
                        }
                        else
                        {
                            textCell.Attrs = Attr.Operand;
                        }
                    }
                    else
                    {
                        textCell.Text = valueText;

                        if (display == "TRUE")
                        {
                            if (_bFlowControlEnabled)
                            {
                                if (bReached)
                                {
                                    textCell.Attrs = Attr.TrueReached;
                                }
                                else
                                {
                                    textCell.Attrs = Attr.Gray;
                                }
                            }
                            else
                            {
                                textCell.Attrs = Attr.True;
                            }
                        }
                        else if (display == "FALSE")
                        {
                            if (_bFlowControlEnabled)
                            {
                                if (bReached)
                                {
                                    textCell.Attrs = Attr.FalseReached;
                                }
                                else
                                {
                                    textCell.Attrs = Attr.Gray;
                                }
                            }
                            else
                            {
                                textCell.Attrs = Attr.False;
                            }
                        }
                        else if (display != "TRUE" && display != "FALSE" && _bFlowControlEnabled)
                        {
                            // Under flow control, a non-boolean value is drawn as FlowControlBox
                            // once reached and Gray before.
                            if (bReached)
                            {
                                textCell.Attrs = Attr.FlowControlBox;
                            }
                            else
                            {
                                textCell.Attrs = Attr.Gray;
                            }
                        }
                        else
                        {
                            textCell.Attrs = Attr.MonitoringBox;
                        }

                        monitoringTextCell.Forced = onlineVarRef.Forced;
                        monitoringTextCell.Prepared = onlineVarRef.PreparedValue;
                    }
                }

                // Resizes the aux cell if there is one, otherwise the monitoring cell itself. The
                // cell grows for a prepared value, for a forced or constant variable, and for
                // shortened text.
                if (monitoringTextCell?.AuxMonitoringCell != null)
                {
                    monitoringTextCell.AuxMonitoringCell.Prepared = onlineVarRef.PreparedValue;
                    monitoringTextCell.AuxMonitoringCell.Text = auxValueText;
                    // The aux text and prepared value are set again here, so a non-boolean display
                    // with an aux cell also shows its prepared text.
                    UpdateTextCellSize(monitoringTextCell.AuxMonitoringCell,
                                       monitoringTextCell.AuxMonitoringCell.SizeOriginal,
                                       onlineVarRef.PreparedValue != null,
                                       onlineVarRef.Forced || monitoringTextCell.Constant,
                                       shortened || preparedShortened);
                }
                else if (monitoringTextCell != null)
                {
                    UpdateTextCellSize(monitoringTextCell,
                        monitoringTextCell.SizeOriginal,
                        onlineVarRef.PreparedValue != null,
                        onlineVarRef.Forced || monitoringTextCell.Constant,
                        shortened || preparedShortened);
                }
            }

            // Cell and network are invalidated so that both repaint.
            if (cell != null)
            {
                cell.Invalidate();
                NWLNetworkCell nwLNetworkCell = cell.TopLevelParent as NWLNetworkCell;

                if (nwLNetworkCell != null)
                {
                    // _ovTable is cleared when the update belongs to a different network from
                    // _nCurrentlyPaintedNetwork.
                    if (_nCurrentlyPaintedNetwork != nwLNetworkCell.Number)
                    {
                        _ovTable.Clear();
                    }


                    // If this cell was not reached, the whole network is scanned so the network
                    // flag reflects every cell. Example: contact A is reached and B is not; B's
                    // update still leaves FlowReached true because A's FlowState is FlowReached.
                    if (bReached == false && _bFlowControlEnabled)
                    {
                        bReached = this.HasFlowControlReachedCells(nwLNetworkCell);
                    }
                    nwLNetworkCell.FlowReached = bReached;
                
                    nwLNetworkCell.Invalidate();
                }
            }
        }

        #endregion

        #region Visibility

        /// <summary>
        /// State.Visible is always stored. The adapter is told about the change, and about online
        /// state for ST snippets, only when AllowUpdate with _bViewOpened permits it.
        /// </summary>
        public void OnVisibilityChanged(bool bVisible)
        {
            State.Visible = bVisible;
            if (this.Adapter.AllowUpdate(_bViewOpened))
            {
                this.Adapter.VisibilityChanged(bVisible);
                this.Adapter.ApplyOnlineStateForSTSnippets(_onlineState, State.Visible);
            }
        }

        public void EnableVisibilityChangeNotification()
        {
        }

        /// <summary>
        /// When shown, the method resets the visible range, raises the update flags, restarts the
        /// timer and runs one tick immediately. The selection is saved as a string argument array
        /// before the tick and restored after it. When hidden, it clears the monitoring area and
        /// stops the timer, so no updates run for an invisible view.
        /// </summary>
        public void ViewVisibilityChanged(bool bVisible, bool bSmallPOU)
        {
            if (bVisible)
            {
                if (!State.Update)
                {
                    State.Update = true;
                }
                _nVisibleNetworkFirst = _nVisibleNetworkLast = -1;
                State.ViewportChanged = true;
                _updateTimer.Start();

                string[] selection = GetSelectionAsArgument(new LList<string>(), false);
                OnUpdateTick(null, null);
                RestoreSelection(selection);

                // A small POU that still has no cells after the tick gets a full content rebuild
                // with no network and no position (-1, -1L).
                if (bSmallPOU && _gfxEdControl.Cells.Count == 0)
                {
                    UpdateEditorContent(-1, -1L, NetworkOperation.None);
                }
            }
            else
            {
                // (-1, -1) clears the monitored network range, so no cells are monitored while
                // hidden.
                _monitor.SetMonitoringArea(-1, -1);
                _updateTimer.Stop();
            }
        }

        #endregion

        #region Change markings

        public void MarkEverythingAsChanged()
        {
            this.Adapter.MarkEverythingAsChanged();
        }

        public void ClearChangeMarkings()
        {
            this.Adapter.ClearChangeMarkings();
        }

        #endregion

        #region UpdatePin

        /// <summary>
        /// If focus is on a non-box cell whose lower cell is a text cell inside a box, focus and
        /// selection move to the box. This makes the selection argument passed to UpdateFBParams
        /// name the box. RefactoringContext is set only for the duration of that call and is reset
        /// to null afterwards.
        /// </summary>
        public void Perform(PELTELOR.ElreVia.Refactoring.IRefactoringUpdatePinsContext context)
        {
            // get focused cell
            GfxCell cell = _gfxEdControl.FocusedCell;

            if (!(cell is NWLBoxCell) && cell is AbstractNWLBasicCell && (cell as AbstractNWLBasicCell).LowerCell is NWLTextCell)
            {
                GfxCell lowerCell = (cell as AbstractNWLBasicCell).LowerCell;

                if (lowerCell.Parent is NWLBoxCell)
                {
                    lowerCell.Parent.Focus();
                    lowerCell.Parent.Selected = true;

                    cell.Selected = false;
                }
            }

            // UpdateFBParams runs while RefactoringContext holds the caller's context.
            this.RefactoringContext = context;

            LList<string> args = new LList<string>();

            this.UpdateFBParams(GetSelectionAsArgument(args, false));

            this.RefactoringContext = null;
        }

        /// <summary>
        /// Makes sure cells exist before Perform looks at the focused cell, by running one update
        /// tick when the editor has none.
        /// </summary>
        public void PrepareOperation(PELTELOR.ElreVia.Refactoring.IRefactoringUpdatePinsContext context)
        {
            // snippet cell count is 0 != editor content not update yet
            if (_gfxEdControl.Cells.Count == 0)
            {
                OnUpdateTick(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IEditor Members
        /// <summary>
        /// Builds the array lazily on first read: it holds the item ids of top-level network cells
        /// that are selected, with id -1 skipped. While _cachedSelection is non-null, every call
        /// returns that same array instance.
        /// </summary>
        public long[] SelectedNetworks
        {
            get
            {
                if (_cachedSelection == null)
                {
                    LList<long> selections = new LList<long>();

                    // Only direct children of the editor control are checked, so networks are
                    // found only at the top level.
                    foreach (GfxCell cell in _gfxEdControl.Cells)
                    {
                        NWLNetworkCell nw = cell as NWLNetworkCell;
                        if (nw != null)
                        {
                            if (nw.Selected)
                            {
                                long id = nw.GetItemId;
                                if (id != -1)
                                {
                                    selections.Add(id);
                                }
                            }
                        }
                    }
                    _cachedSelection = selections.ToArray();
                }
                return _cachedSelection;
            }
        }
        #endregion

        #region IViewWithSelection Members
        /// <summary>
        /// Yields one zero-length range per selected network. The network id is combined with
        /// column 0, so each range points at the network's start.
        /// </summary>
        public IEnumerable<SourceRange> GetSelection()
        {
            foreach (var item in this.SelectedNetworks)
            {
                long position = PositionHelper.CombinePosition(item, 0);
                yield return new SourceRange(position, 0);
            }
        }
        public void Select(IEnumerable<SourceRange> selection)
        {
            //can't do anything; but interfaced has to be implemented
        }
        #endregion
        /// <summary>
        /// Writes a conversion function name of the form source_TO_target into arguments[0]. The
        /// source comes from the focused tree object and the target from the slot that receives it;
        /// each part becomes "???" when unknown. Example: source "INT" and target "REAL" give
        /// "INT_TO_REAL".
        /// </summary>
        internal void ProcessConversionBox(string[] arguments)
        {
            string stType = string.Empty;
            string stIOType = string.Empty;

            // Returns with arguments unchanged when there is no implementation object or no
            // current network.
            INWLImplementationObject implObjDisplay = this.GetImplementationObject(false);

            if (implObjDisplay == null)
            {
                return;
            }

            NWLCurrentSelection cs = new NWLCurrentSelection(arguments, 4, implObjDisplay, true);
            if (cs.IndexCurrentNetwork == -1)
            {
                return;
            }

            IBoxTree startTreeObj = cs.WorkObject as IBoxTree; // startTreeObj is a wrapped tree object of a Move instruction, that must be analyzed
            IBoxTree startParentObj = cs.Parent;

            // With no parent and no grandparent, the focused object stands alone. Its first output
            // type is the source, and no target can be found.
            if (startParentObj == null && cs.ParentParent == null)
            {
                if (startTreeObj != null && startTreeObj is IBoxTreeBox)
                {
                    string[] arrayInTypes;
                    string[] arrayOutTypes;
                    Common.GetBoxTypes(startTreeObj as IBoxTreeBox, ObjectGuid, out arrayInTypes, out arrayOutTypes);
                    if (arrayOutTypes != null && arrayOutTypes.Length > 0)
                    {
                        stType = arrayOutTypes[0];
                    }
                    stIOType = "???";
                }
            }
            else
            {
                // In every other case a visitor over the focused subtree works out the source
                // type.
                TypeAnalyzer lookForType = new TypeAnalyzer(cs, ProjectHandle, ObjectGuid);
                startTreeObj.Visit(lookForType);
                stType = lookForType.Type;

                // For an assignment parent, the target is the type of its first output, or empty
                // when that output is null.
                if (startParentObj is IBoxTreeAssign)
                {
                    if ((startParentObj as IBoxTreeAssign).Outputs.List[0] != null)
                    {
                        stIOType = (startParentObj as IBoxTreeAssign).Outputs.List[0].Type;
                    }
                    else
                    {
                        stIOType = string.Empty;
                    }
                }
                else if (startParentObj is IBoxTreeBox) //must be an assignment
                {
                    string[] arrayInTypes;
                    string[] arrayOutTypes;
                    Common.GetBoxTypes(startParentObj as IBoxTreeBox, ObjectGuid, out arrayInTypes, out arrayOutTypes);
                    // bGetIn is true when the focused element is a box input or in/out pin. It
                    // matters only for PositionInBox.None.
                    bool bGetIn = cs.TypeOfFocusedElement == CellType.BoxIn || cs.TypeOfFocusedElement == CellType.BoxInOut;
                    // The type arrays are indexed by IndexInParent only after a bounds check, so
                    // an index out of range leaves stIOType empty, which later becomes "???".
                    switch (cs.PositionInBox)
                    {
                        case PositionInBox.Input:
                            if (arrayInTypes != null && arrayInTypes.Length > cs.IndexInParent)
                            {
                                stIOType = arrayInTypes[cs.IndexInParent];
                            }

                            break;
                        case PositionInBox.Output:
                            if (arrayOutTypes != null && arrayOutTypes.Length > cs.IndexInParent)
                            {
                                stIOType = arrayOutTypes[cs.IndexInParent];
                            }

                            break;
                        case PositionInBox.None:
                            if (bGetIn && arrayInTypes != null && arrayInTypes.Length > cs.IndexInParent)
                            {
                                stIOType = arrayInTypes[cs.IndexInParent];
                            }

                            break;
                    }
                }
            }
            // Empty parts become "???", so the name always has the form X_TO_Y.
            if (string.IsNullOrEmpty(stType))
            {
                stType = "???";
            }
            if (string.IsNullOrEmpty(stIOType))
            {
                stIOType = "???";
            }
            arguments[0] = stType + "_TO_" + stIOType;
        }

        /// <summary>
        /// Skips clicks while the focused text cell has AutoTextPrepared set. Otherwise, if focus
        /// moved away from the auto-name cell, the cell ends editing. When its text still equals
        /// LastAutoName, the cell is refocused so DeclareAutoname acts on it, and then focus
        /// returns to the clicked cell.
        /// </summary>
        internal void OnControlClick(object sender, EventArgs e)
        {
            if (_gfxEdControl.FocusedCell is NWLTextCell && (_gfxEdControl.FocusedCell as NWLTextCell).AutoTextPrepared)
            {
                return;
            }

            GfxCell focusedCell = _gfxEdControl.FocusedCell;

            if (AutoNameTextCell != null && AutoNameTextCell != focusedCell)
            {
                AutoNameTextCell.EndEdit(false);

                if (!string.IsNullOrEmpty(LastAutoName) && !string.IsNullOrEmpty(AutoNameTextCell.Text) && LastAutoName == AutoNameTextCell.Text)
                {
                    AutoNameTextCell.Focus();
                    this.DeclareAutoname();

                    if (focusedCell != null)
                    {
                        focusedCell.Focus();
                    }
                }
            }

            // The handler unsubscribes itself after one handled click. The early return above
            // skips this, so the next click is checked again.
            _gfxEdControl.Click -= OnControlClick;
        }

        /// <summary>
        /// The arguments are not used; the repair is delegated entirely to the adapter.
        /// </summary>
        internal void Repair(string[] arguments)
        {
            this.Adapter.RepairImplementation();
        }

        /// <summary>
        /// Walks the tree depth-first and returns true at the first reached cell found. Connection,
        /// connector and brace connector cells never count. Cells that have an online value are not
        /// searched further; only containers without one are recursed into.
        /// </summary>
        internal bool HasFlowControlReachedCells(GfxCell cell)
        {
            for (int i = 0; i < cell.Cells.Count; i++)
            {
                GfxCell child = cell.Cells[i];

                if (child is IHasOnlineValue && (child as IHasOnlineValue).Online != null)
                {
                    if (!(child is NWLConnectionCell)
                        && !(child is AbstractNWLConnectorCell)
                        && !(child is NWLBraceConnectorCell)
                        && (child as IHasOnlineValue).Online.FlowState == FlowControlState.FlowReached)
                    {
                        return true;
                    }
                }
                else if (child is GfxContainerCell && this.HasFlowControlReachedCells(child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Computes the width from the current text and the font. The cell gets this width only
        /// when prepared, forced or constant, or shortened; otherwise it returns to szOriginal.
        /// Example: height 16 and measured text 40 give 56; forced adds 17 for 73; shortened then
        /// gives max(90, original width).
        /// </summary>
        private void UpdateTextCellSize(NWLTextCell textCell, Size szOriginal, bool bPrepared, bool bForcedOrConstant, bool bShortened)
        {
            // Complex monitoring cells and cells not attached to a Control keep their size,
            // because no Graphics can be created for measuring without a Control.
            if (textCell is NWLComplexMonitoringTextCell)
            {
                return;
            }
            if (textCell.Control == null)
            {
                return;
            }

            System.Diagnostics.Debug.Assert(textCell != null);
            Size sz = szOriginal;

            // The Graphics object from CreateGraphics is disposed by the using block.
            using (Graphics g = textCell.Control.CreateGraphics())
            {
                sz.Width = g.MeasureString(textCell.Text, Font).ToSize().Width;
                sz.Width += sz.Height; // one blank at the front and the end
            }

            // Forced or constant values reserve one extra line height plus one pixel, matching the
            // leading space added to the text.
            if (bForcedOrConstant)
            {
                sz.Width += sz.Height + 1;
            }

            if (bShortened)
            {
                sz.Width = Math.Max(sz.Width + sz.Height + 1, szOriginal.Width);
            }

            // Size is assigned only when it differs, so an unchanged cell is not resized on every
            // monitoring cycle.
            if (bPrepared || bForcedOrConstant || bShortened)
            {
                if (textCell.Size != sz)
                {
                    textCell.Size = sz;
                }
            }
            else
            {
                if (textCell.Size != szOriginal)
                {
                    textCell.Size = szOriginal;
                }
            }
        }

        #region Undo\Redo

        /// <summary>
        /// When a non-network item is dropped above or below a network cell, a new network is
        /// inserted at that position first. args and implObjDisplay are replaced through ref, so
        /// the caller continues with the new network's selection and implementation object.
        /// Dropping a network item or an INetwork inserts nothing here.
        /// </summary>
        private void CreateNewNetworkIfNecessary(ref LList<string> args, ref INWLImplementationObject implObjDisplay, GfxCell cell, 
            Pos dropPosition, object droppedObject)
        {
            if (cell is NWLNetworkCell)
            {
                if (dropPosition == Pos.Down || dropPosition == Pos.Up)
                {
                    if (droppedObject != NWLToolBoxItem.Network && !(droppedObject is INetwork))
                    {
                        LList<string> dummyArgs = new LList<string>();
                        // The drop position's enum name is passed as the insert command argument.
                        this.ExecuteCommand(Common.GUID_COMMANDINSERTNETWORK, new string[] { dropPosition.ToString() });
                        this.GetSelectionAsArgument(dummyArgs, false);
                        implObjDisplay = this.GetImplementationObject(false);
                        args = dummyArgs;
                    }
                }
            }
        }
        public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
        {
            // The position packs a line and a column; posCol is the character offset in the
            // element's text.
            PositionHelper.SplitPosition(nPosition, out long posLine, out short posCol);
            NWLElementPosition.GetItemId(posLine);

            GetSelection(out long nSelectionPosition, out int _);
            PositionHelper.SplitPosition(nSelectionPosition, out long nSelectionLine, out short nSelectionCol);

            String stText = null;

            Boolean bReplacementComplete = false;

            // When the selection is already on the target line and not in an ST snippet, the
            // focused element's text is used directly.
            if (nSelectionLine == posLine && !(_gfxEdControl.FocusedCell is NWLSTSnippetCell))
            {
                stText = TextOfSelectedElement;
            }
            else
            {
                GfxCell cellToReplace = null;

                for (Int32 i = 0; i < _gfxEdControl.Cells.Count; i++)
                {
                    NWLNetworkCell antecedentCell = _gfxEdControl.Cells[i] as NWLNetworkCell;
                    if (antecedentCell != null)
                    {
                        // Each network is focused before FindCell searches it for the target line.
                        antecedentCell.Focus();
                        cellToReplace = FindCell(posLine, antecedentCell);

                        if (cellToReplace is NWLSTSnippetCell)
                        {
                            // ST snippet replacements go to the adapter with the snippet's Tag as
                            // id. stText stays null in this case, so the method returns false.
                            this.Adapter.ReplaceInSTSnippets((long)cellToReplace.Tag, nPosition, nLength, stReplacement);
                            break;
                        }
                        else if (cellToReplace != null)
                        {
                            // Execution control cells are edited through their inner text cell.
                            if (cellToReplace is NWLExecutionControlCell) cellToReplace = (cellToReplace as NWLExecutionControlCell).GetTextCell();

                            stText = cellToReplace.Text;

                            // Clears the selection and focus before focusing the found cell, so
                            // the selection argument built below describes only that cell.
                            _gfxEdControl.DeselectAll();
                            _gfxEdControl.FocusedCell = null;
                            cellToReplace.Focus();
                            _gfxEdControl.Focus();
                            break;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(stText))
            {
                // Example: text "abcdef" with posCol 2, nLength 3 and replacement "XY" becomes
                // "abXYf".
                stText = stText.Remove(posCol, nLength);
                stText = stText.Insert(posCol, stReplacement);
                try
                {
                    this.GeneralActionsBeforeCommand(true);
                    
                    // The flag marks the ChangeText call as coming from a replace; the finally
                    // block clears it even if ChangeText throws.
                    State.TextChangedByReplaceCommand = true;
                    
                    LList<string> args = new LList<string>();
                    GetSelectionAsArgument(args, false);
                    // The new text is passed first, followed by the selection arguments that
                    // identify the element.
                    args.Insert(0, stText);
                    bReplacementComplete = this.ChangeText(args.ToArray(), false);
                }
                finally
                {
                    State.TextChangedByReplaceCommand = false;
                }
                // Selects the inserted text, starting at the original position with the
                // replacement's length.
                Select(nPosition, stReplacement.Length);
                return bReplacementComplete;
            }
            // Empty or missing text means nothing was replaced.
            return false;
        }
        #endregion

        /// <summary>
        /// A null var ref is never relevant. A TempValue var ref is dropped only while
        /// _ignoreSuspendedOnlineVariables is set during an online switch.
        /// </summary>
        private bool IsRelevantOnlineVarRefChange(IOnlineVarRef onlineVarRef)
        {
            if (onlineVarRef == null)
            {
                return false;
            }

            if ((onlineVarRef.State == VarRefState.TempValue)
                && _ignoreSuspendedOnlineVariables)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles a change of a box's EN variable. The value is formatted and counts as enabled
        /// only when the text is exactly "TRUE"; a non-normal state formats as "???" and counts as
        /// disabled. The enabled state then sets the colours of the parent box's labels and text
        /// cells and its online value, and the cell and network are invalidated as in
        /// ApplyMonitorState.
        /// </summary>
        private void OnOnlineEnVarRefChanged(IOnlineVarRef varEnRef)
        {
            if (IsRelevantOnlineVarRefChange(varEnRef))
            {
                GfxCell cell = _monitor.GetENCell(varEnRef);
                System.Diagnostics.Debug.Assert(cell != null);

                NWLTextCell textCell = cell as NWLTextCell;

                bool b = false;
                String s = string.Empty;

                NWLBoxCell bcell = cell.Parent as NWLBoxCell;

                if (textCell != null)
                {
                    if (varEnRef.State == VarRefState.NormalValue)
                    {
                        // testDword is only the ref flag that GetTextDisplay requires; its result
                        // is not read.
                        bool testDword = true;
                        s = Common.GetTextDisplay(varEnRef.Value, varEnRef.Expression.Type, null,
                                                  ConverterTable.Singleton.GetConverter(varEnRef,
                                                                                        _onlineState.OnlineApplication),
                                                  ref testDword);
                    }
                    else
                    {
                        s = "???";
                    }

                    b = s == "TRUE";

                    if (bcell != null)
                    {
                        foreach (GfxCell c in bcell.Cells)
                        {
                            NWLUnselectableTextCell uTxtCell = c as NWLUnselectableTextCell;
                            if (uTxtCell != null)
                            {
                                // EN and ENO labels become Active when enabled and Operand when
                                // not; the continue skips the generic text cell rule below for
                                // them.
                                if ((uTxtCell.Text == "EN") || (uTxtCell.Text == "ENO"))
                                {
                                    uTxtCell.Attrs = b ? Attr.Active : Attr.Operand;
                                    continue;
                                }
                                else
                                {
                                    // Any other label, and each other text cell, becomes Operand
                                    // when enabled and Inactive when disabled.
                                    uTxtCell.Attrs = b ? Attr.Operand : Attr.Inactive;
                                    
                                }
                            }

                            if (c is NWLTextCell)
                            {
                                (c as NWLTextCell).Attrs = b ? Attr.Operand : Attr.Inactive;
                            }
                        }

                        // The box's constant online value is set to 1 when enabled and to null
                        // when disabled.
                        if (b)
                        {
                            ((bcell.Online as NWLConstantOnlineValue).Value) = 1;
                        }
                        else
                        {
                            ((bcell.Online as NWLConstantOnlineValue).Value) = null;
                        }
                    }
                }

                if (cell != null)
                {
                    cell.Invalidate();
                    NWLNetworkCell nwLNetworkCell = cell.TopLevelParent as NWLNetworkCell;
                    if (nwLNetworkCell != null)
                    {
                        // As in ApplyMonitorState, _ovTable is cleared when the changed cell
                        // belongs to a network other than the one being painted.
                        if (_nCurrentlyPaintedNetwork != nwLNetworkCell.Number)
                        {
                            _ovTable.Clear();
                        }

                        nwLNetworkCell.Invalidate();
                    }
                }
            }
        }
    }
}
