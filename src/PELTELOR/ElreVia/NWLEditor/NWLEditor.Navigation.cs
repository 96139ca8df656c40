/*
 * Provides the network editor's structural commands and its keyboard navigation. Box commands find
 * their target from the selection arguments through NWLCurrentSelection and change the box tree in
 * place. They then record the changed network with ReplaceNetworkAction so it can be undone.
 * Commands that touch several networks or boxes wrap this in one compound undo action, which they
 * undo again when an exception escapes. Navigation and collapse work on the top-level cells of
 * _gfxEdControl, while collapsed network ids are kept in a separate set so the state survives a
 * rebuild of the cells. A parallel branch is built over two calls: the first stores a start point
 * in _startPointSel and the second inserts the branch.
 */
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Drawing;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.NWLEditor
{
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, IEditor, INWLEditorView, IEditorView, IHasOnlineMode3, ILocalizableEditor, ISupportOnlineInstancePreselection
    {
        /// <summary>
        /// this function removes unused inputs and ouputs from function blocks, maintaining 
        /// the correct number of the param arrays
        /// </summary>
        /// <param name="arguments"></param>
        // ReSharper disable once UnusedMember.Local
        internal void RemoveUnusedFBParams(string[] arguments)
        {
            INWLImplementationObject imple = GetImplementationObject(false);
            if (imple != null)
            {
                // The selection is read from index 0 of arguments. Only a box found there is
                // processed; any other selection leaves the network unchanged.
                NWLCurrentSelection selPos = new NWLCurrentSelection(arguments, 0, imple, true);
                if (selPos.WorkObject is IBoxTreeBox2)
                {
                    IBoxTreeBox2 box = (IBoxTreeBox2)selPos.WorkObject;

                    // list is a snapshot taken before any removal. Removing items shrinks
                    // box.Outputs.List, so the loop guard reads the live length while indexing the
                    // snapshot.
                    IOperand[] list = box.Outputs.List;
                    bool bEN = Common.GetEnByPropertyOrParam(box);
                    bool bENO = Common.GetEnoByPropertyOrParam(box);
                    // Inputs below this index are never removed: the box's minimum pin count plus
                    // one slot when EN is present. Example: MinInputPinCount 2 with EN gives 3, so
                    // only inputs at index 3 and above can be removed.
                    int iFirstMandatoryInputIndex = box.MinInputPinCount;
                    int iFirstMandatoryOutputIndex = 0;

                    if (bEN) //reserve one position for the en input
                        iFirstMandatoryInputIndex++;

                    // all boxes except array assignment and conditional expressions have at least one intern output
                    if (box.CallType != Operator.ArrayAssignment && box.CallType != Operator.ArrayTerm && box.CallType != Operator.Condition)
                    {
                        // This is the number of outputs that must survive the cleanup: one for the
                        // box's own output, or two when ENO is present. Array assignments, array
                        // terms and conditions keep a minimum of 0.
                        iFirstMandatoryOutputIndex = 1;

                        if (bENO) //reserve one position for the eno output
                            iFirstMandatoryOutputIndex++;

                    }

                    // Walks from the last output backwards so that a removal does not shift the
                    // indices still to be visited. Any empty output can go, not only those above
                    // the minimum; the loop stops once the live count drops to the minimum.
                    // Example: 4 outputs with ENO (minimum 2), where outputs 3 and 2 are empty.
                    // Both are removed, the count reaches 2 and the loop ends.
                    for (int j = list.Length - 1; j >= 0 && box.Outputs.List.Length > iFirstMandatoryOutputIndex; j--) //note that box.Outputs.List.Length can change during the loop
                    {
                        // An output counts as unused when its expression is blank or is the
                        // placeholder ???.
                        if (list[j] != null)
                            if (list[j].OperandExpr.Trim().Length == 0 || list[j].OperandExpr == "???")
                            {
                                // The output parameter at the same index is removed together with
                                // the item, so names and items stay aligned. The length check
                                // skips this when the parameter list is shorter than the item
                                // list.
                                box.Outputs.RemoveOutputItem(j);
                                if (box.OutputParams.Names.Length > j)
                                    box.OutputParams.RemoveParam(j);
                            }
                    }

                    IBoxTree[] inputs = box.InputItemList;
                    // Uses the same backward walk for inputs, but it is bounded below by
                    // iFirstMandatoryInputIndex, so mandatory and EN inputs are always kept.
                    for (int j = inputs.Length - 1; j >= iFirstMandatoryInputIndex && box.InputItemList.Length > iFirstMandatoryInputIndex; j--) //note that box.InputItemList.Length can change during the loop
                    {
                        // Only operand inputs are checked; a nested box or other tree at an input
                        // is left in place.
                        if (inputs[j] is IBoxTreeOperand)
                        {
                            if (((IBoxTreeOperand)inputs[j]).Operand.OperandExpr.Trim().Length == 0 || ((IBoxTreeOperand)inputs[j]).Operand.OperandExpr == "???")
                            {
                                // An empty input whose parameter type ends with [REF] keeps both
                                // its item and its parameter. Otherwise the parameter is dropped
                                // first. The item is dropped even when no parameter exists at that
                                // index.
                                bool removeInputItem = true;
                                if (box.InputParams.Names.Length > j)
                                {
                                    if (box.InputParams.Types[j].EndsWith("[REF]"))
                                        removeInputItem = false;
                                    else
                                        box.InputParams.RemoveParam(j);
                                }
                                if (removeInputItem)
                                    box.RemoveInputItem(j);
                            }
                        }
                    }

                    // if the last output of an array assignment is not used we can also remove the array assignment because no longer needed
                    IBoxTree test = selPos.CurrentNetwork.GetTree(selPos.IndexNetworkItem);
                    // When the network item is an assignment fed directly by this box, with a
                    // single output that is ??? and is neither a jump nor a return, the assignment
                    // is replaced by the bare box.
                    if (test is IBoxTreeAssign)
                    {
                        IBoxTreeAssign assign = test as IBoxTreeAssign;
                        if (assign.RValue.Id == box.Id && assign.Outputs.List.Length == 1)
                        {
                            IOperand output = assign.Outputs.List[0];
                            if (output.Flags.Jump == false && output.Flags.Return == false && output.OperandExpr == "???")
                                selPos.CurrentNetwork.SetTree(selPos.IndexNetworkItem, box);
                        }
                    }

                    // for a pure assignment box without ENO, the main output is removed
                    test = selPos.CurrentNetwork.GetTree(selPos.IndexNetworkItem);
                    // The tree is re-read because the previous step may have replaced it. The main
                    // output is removed only when all of these hold: the box is now the network
                    // item itself, it is not a recursive or supervisor call, its box type maps to
                    // no operator, and it has no ENO.
                    if (test is IBoxTreeBox && test.Id == box.Id &&
                         box.CallType != Operator.RecursiveCall &&
                         box.CallType != Operator.SupervisorCall &&
                         Common.GetOperator(box.BoxType) == Operator.Invalid && !bENO)
                    {
                        // A null index means the box has no main output, and nothing is removed.
                        int? index = Common.GetBoxMainOutputIndex(box);
                        if (index != null)
                        {
                            box.Outputs.RemoveOutputItem((int)index);
                            if (box.OutputParams.Names.Length > (int)index)
                                box.OutputParams.RemoveParam((int)index);
                        }
                    }

                    // All changes above were made on selPos.CurrentNetwork. This records that
                    // network as one undoable replacement, and then the selection is moved to a
                    // position built from the box id.
                    this.PerformAction(new ReplaceNetworkAction(this, selPos.IndexCurrentNetwork, selPos.CurrentNetwork));
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(box.Id, 0x600000000000L), (short)0), -1);
                }
            }
        }

        /// <summary>
        /// Switches the mapping between BoxTreeBox and BoxTreeOperand
        /// </summary>
        /// <param name="arguments"></param>
        // ReSharper disable once UnusedMember.Local
        internal void SetOutput(string[] arguments)
        {
            INWLImplementationObject imple = GetImplementationObject(false);
            if (imple != null)
            {
                NWLCurrentSelection selPos = new NWLCurrentSelection(arguments, 0, imple, true);
                // Returns without change when no network or no object is selected.
                if (selPos.IndexCurrentNetwork == -1 || selPos.WorkObject == null)
                    return; // No valid selection, do not swap anything

                // Only an operand that sits directly inside a box is accepted. Its IndexInParent
                // tells ChangeBoxMainOutputIndex which output becomes the main one.
                if ((selPos.WorkObject as IOperand) != null)
                {
                    if (selPos.Parent as IBoxTreeBox != null)
                    {
                        Common.ChangeBoxMainOutputIndex(selPos.Parent as IBoxTreeBox, (selPos.WorkObject as IOperand), selPos.IndexInParent);

                        // The modified network is recorded as an undoable replacement, and the
                        // previous selection is restored from the same arguments.
                        this.PerformAction(new ReplaceNetworkAction(this, selPos.IndexCurrentNetwork, selPos.CurrentNetwork));
                        this.RestoreSelection(arguments);
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes the selected <see cref="INetwork"/>s within <see cref="INWLImplementationObject"/>
        /// and replaces them as one compound undo action.
        /// </summary>
        /// <param name="arguments"></param>
        // ReSharper disable once UnusedMember.Local
        internal void NormalizeNetworks(string[] arguments)
        {
            {
                INWLImplementationObject imple = GetImplementationObject(false);
                NWLCurrentSelection selPos = new NWLCurrentSelection(arguments, 0, imple, false);
                // Runs only for a network-level selection, meaning a network index is set but no
                // object inside a network is selected.
                if (selPos.WorkObject == null && selPos.IndexCurrentNetwork != -1)
                {
                    // The position i in this list is the index that ReplaceNetworkAction receives,
                    // so each replacement lands at the network's own slot.
                    INetwork[] networks = imple.NetworkList;
                    bool succeeded = false;
                    try
                    {
                        // The compound action makes all replaced networks undo as one step.
                        if (_undoMgr != null) _undoMgr.BeginCompoundAction(String.Empty);
                        for (int i = 0; i < networks.Length; ++i)
                        {
                            INetwork net = networks[i];
                            INetwork newNet = null;

                            // Each network is compared by id against every selected item. On a
                            // match, a clone is normalized and swapped in, so the original object
                            // is not changed by NormalizeNetwork.
                            for (int j = 0; j < selPos.SelectedItems.Length; j++)
                            {
                                if (selPos.SelectedItems[j] is INetwork &&
                                    net.Id == selPos.SelectedItems[j].Id)
                                {

                                    ICloneable cloneable = net as ICloneable;
                                    if (cloneable != null)
                                        newNet = cloneable.Clone() as INetwork;
                                    NormalizeNetwork(newNet);
                                    PerformAction(new ReplaceNetworkAction(this, i, newNet));
                                }
                            }
                        }
                        // This is reached only when no exception escaped. Otherwise the finally
                        // block closes the compound action and undoes it, which rolls back the
                        // networks already replaced.
                        succeeded = true;
                    }
                    finally
                    {
                        if (_undoMgr != null) _undoMgr.EndCompoundAction();
                        if (!succeeded)
                            this._undoMgr?.Undo();
                    }


                    // The selection is rebuilt from the original arguments after all replacements.
                    RestoreSelection(arguments);
                }
            }
        }
        /// <summary>
        /// Updates the parameters of every box shown in the editor, as UpdateFBParams does for one
        /// box, in one compound undo action. The selection in the arguments is restored afterwards.
        /// </summary>
        internal void UpdateAllParams(string[] arguments)
        {
            // The selection arguments of all boxes are collected first, because every update
            // rebuilds the cells.
            LList<string[]> boxArguments = new LList<string[]>();
            // Each box cell with a long tag inside a top-level cell with a long tag yields one
            // argument array. It holds the top-level tag, the box tag joined with Pos.None, an
            // empty string, and the box string again. UpdateFBParams receives this array.
            foreach (NWLBoxCell boxCell in Common.CollectCells<NWLBoxCell>(_gfxEdControl.Cells))
            {
                if (boxCell.Tag is long && boxCell.TopLevelParent.Tag is long)
                {
                    string stBox = ((long)boxCell.Tag).ToString() + "," + Pos.None.ToString();
                    boxArguments.Add(new string[] { ((long)boxCell.TopLevelParent.Tag).ToString(), stBox, string.Empty, stBox });
                }
            }

            bool succeeded = false;
            try
            {
                // Uses the same compound-undo pattern as NormalizeNetworks: all box updates undo
                // as one step, and a failure undoes the updates already done.
                if (_undoMgr != null) _undoMgr.BeginCompoundAction(String.Empty);
                foreach (string[] boxArgument in boxArguments)
                {
                    UpdateFBParams(boxArgument);
                }
                succeeded = true;
            }
            finally
            {
                if (_undoMgr != null) _undoMgr.EndCompoundAction();
                if (!succeeded)
                    this._undoMgr?.Undo();
            }

            // The incoming arguments, not the per-box ones, decide the final selection.
            RestoreSelection(arguments);
        }

        /// <summary>
        /// True if a network is shown expanded (its expand/collapse cell is open).
        /// </summary>
        internal bool HasNetworkExpanded
        {
            get
            {
                // Returns true at the first open cell. With no expand/collapse cells, both this
                // and HasNetworkCollapsed are false.
                foreach (NWLNetworkExpandCollapsedCell cell in Common.CollectCells<NWLNetworkExpandCollapsedCell>(_gfxEdControl.Cells))
                {
                    if (cell.IsOpen)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True if a network is shown collapsed (its expand/collapse cell is closed).
        /// </summary>
        internal bool HasNetworkCollapsed
        {
            get
            {
                // Returns true at the first closed cell found among the collected expand/collapse
                // cells.
                foreach (NWLNetworkExpandCollapsedCell cell in Common.CollectCells<NWLNetworkExpandCollapsedCell>(_gfxEdControl.Cells))
                {
                    if (!cell.IsOpen)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Collapses (bCollapse true) or expands all networks by setting their expand/collapse cells.
        /// </summary>
        internal void ExpandCollapseAllNetworkCommand(bool bCollapse)
        {
            // Updates both the visible cell and the id set, because AddExpandCollapseCell takes a
            // network's state from _collapsedNetworks.
            foreach (NWLNetworkExpandCollapsedCell cell in Common.CollectCells<NWLNetworkExpandCollapsedCell>(_gfxEdControl.Cells))
            {
                cell.IsOpen = !bCollapse;
                SetNetworkCollapsed(cell.Network.Id, bCollapse);
            }
            // Flags an update and then runs the update handler directly, instead of only setting
            // the flag.
            State.Update = true;
            OnUpdateTick(null, null);
        }

        /// <summary>
        /// Ids of the networks shown collapsed; the cells are rebuilt on every update, so the state
        /// is kept here.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<long> _collapsedNetworks = new System.Collections.Generic.HashSet<long>();

        /// <summary>
        /// Because _collapsedNetworks is a HashSet, collapsing a network twice is a no-op, and
        /// expanding an id that is not in the set does nothing.
        /// </summary>
        private void SetNetworkCollapsed(long lNetworkId, bool bCollapse)
        {
            if (bCollapse)
                _collapsedNetworks.Add(lNetworkId);
            else
                _collapsedNetworks.Remove(lNetworkId);
        }

        /// <summary>
        /// Adds the network's expand/collapse cell below its number. A collapsed network keeps only
        /// its header (title, comment, label) and shrinks to it; a click on the cell toggles.
        /// </summary>
        private void AddExpandCollapseCell(NWLNetworkCell netCell, INetwork net, int nStandardHeight)
        {
            // A network counts as open unless its id is in _collapsedNetworks, so an id never
            // collapsed is shown expanded.
            bool bOpen = !_collapsedNetworks.Contains(net.Id);
            if (!bOpen)
            {
                long[] header = { NWLElementPosition.Combine(net.Id, NWLElementPosition.NetworkTitle),
                    NWLElementPosition.Combine(net.Id, NWLElementPosition.Comment),
                    NWLElementPosition.Combine(net.Id, NWLElementPosition.NetworkLabel) };
                // The height starts at twice the standard row height and grows to 2 pixels below
                // the lowest header cell. Example: a standard height of 20 and a comment cell
                // ending at 55 give 57.
                int nBottom = 2 * nStandardHeight;
                // The loop runs backwards so that RemoveAt does not skip the next cell. Every
                // child whose tag is not one of the three header positions is dropped.
                for (int i = netCell.Cells.Count - 1; i >= 0; i--)
                {
                    GfxCell cell = netCell.Cells[i];
                    if (cell.Tag is long && Array.IndexOf(header, (long)cell.Tag) >= 0)
                        nBottom = Math.Max(nBottom, cell.Bounds.Bottom + 2);
                    else
                        netCell.Cells.RemoveAt(i);
                }
                netCell.Height = nBottom;
            }
            NWLNetworkExpandCollapsedCell expandCell = new NWLNetworkExpandCollapsedCell(net, bOpen);
            // The cell is placed at x 2, one standard row plus 2 pixels down, with a size of 15 by
            // 15, whether the network is open or collapsed.
            expandCell.Bounds = new Rectangle(2, nStandardHeight + 2, 15, 15);
            // The handler stores the cell's IsOpen value at click time as the collapse state,
            // where not open means collapsed. It then flags an update.
            expandCell.Click += (sender, e) =>
            {
                SetNetworkCollapsed(net.Id, !expandCell.IsOpen);
                State.Update = true;
            };
            netCell.Cells.Add(expandCell);
        }

        /// <summary>
        /// Finds the first and last top-level cell whose absolute bounds meet the visible canvas
        /// area shifted by pScrollOffset. The scan stops at the first miss after a hit. When no
        /// cell is visible, both outputs stay -1.
        /// </summary>
        private void GetVisibleNetworks(Point pScrollOffset, out int iStart, out int iEnd)
        {
            iStart = -1;
            iEnd = -1;
            GfxCellCollection colCells = _gfxEdControl.Cells;
            Rectangle visRect = _gfxEdControl.RectangleToCanvas(_gfxEdControl.ClientRectangle);
            visRect.Offset(pScrollOffset);

            for (int i = 0; i < colCells.Count; i++)
            {
                if (colCells[i].AbsoluteBounds.IntersectsWith(visRect))
                {
                    if (iStart == -1)
                        iStart = i;
                    iEnd = i;
                }
                else if (iStart != -1)
                    break;
            }
        }
        internal void BeginOfDocument()
        {
            // Setting AutoScrollPosition takes positive offsets. Afterwards, the first top-level
            // cell is selected and focused if one exists.
            _gfxEdControl.AutoScrollPosition = new Point(0, 0); //scroll to upper left position
            _gfxEdControl.DeselectAll();
            // select the first network
            if (_gfxEdControl.Cells.Count != 0)
            {
                _gfxEdControl.Cells[0].Selected = true;
                _gfxEdControl.Cells[0].Focus();
            }
        }
        internal void EndOfDocument()
        {
            // Scrolls to the full scroll height; WinForms clamps this value to the largest
            // reachable position.
            _gfxEdControl.AutoScrollPosition = new Point(0, _gfxEdControl.AutoScrollMinSize.Height); //scroll to lowest position
            _gfxEdControl.DeselectAll();
            // select the last network
            int iNetwCount = _gfxEdControl.Cells.Count;
            if (iNetwCount != 0)
            {
                _gfxEdControl.Cells[iNetwCount - 1].Selected = true;
                _gfxEdControl.Cells[iNetwCount - 1].Focus();
            }
        }

        internal void PageUp()
        {
            // One page is the client height minus two horizontal scroll bar heights. Example: a
            // client height of 500 and a scroll bar height of 17 give 466.
            int iClientWindowHeight = _gfxEdControl.ClientSize.Height - 2 * SystemInformation.HorizontalScrollBarHeight;
            // AutoScrollPosition reads back as a negative value, hence Math.Abs. Example: at
            // offset 1000 with a 466 page, the target is 534. At offset 300 the target is -166, so
            // the first branch scrolls to 0 instead.
            int iScrollPosY = Math.Abs(_gfxEdControl.AutoScrollPosition.Y) - iClientWindowHeight;
            int iNetwCount = _gfxEdControl.Cells.Count;

            _gfxEdControl.DeselectAll();

            if (iScrollPosY <= 0)
            {
                _gfxEdControl.AutoScrollPosition = new Point(0, 0); //scroll to upper left position
                if (iNetwCount != 0)
                {
                    _gfxEdControl.Cells[0].Selected = true;
                    _gfxEdControl.Cells[0].Focus();
                }
            }
            else
            {
                _gfxEdControl.AutoScrollPosition = new Point(0, iScrollPosY);
                GfxCellCollection colCells = _gfxEdControl.Cells;
                for (int i = 0; i < iNetwCount; i++)
                {
                    // Picks the first cell that either covers the whole new page (it starts above
                    // the new top and ends below the page bottom) or starts below the new top.
                    // Because && binds tighter than ||, these are the two alternatives. If no cell
                    // matches, nothing stays selected.
                    if (colCells[i].AbsoluteBounds.Top < iScrollPosY && colCells[i].AbsoluteBounds.Bottom > iScrollPosY + iClientWindowHeight || colCells[i].AbsoluteBounds.Top > iScrollPosY)
                    {
                        _gfxEdControl.Cells[i].Selected = true;
                        _gfxEdControl.Cells[i].Focus();
                        break; //get out of "for"
                    }
                }
            }

        }
        internal void PageDown()
        {
            int iClientWindowHeight = _gfxEdControl.ClientSize.Height - 2 * SystemInformation.HorizontalScrollBarHeight;
            // The target is one page below the current offset. If the bottom of the page at that
            // target would reach the total scroll height, the end branch is taken. Example: offset
            // 0, a 466 page and a height of 900 give a target of 466. Since 466 + 466 = 932 ≥ 900,
            // the editor jumps to the end and selects the last cell.
            int iScrollPosY = Math.Abs(_gfxEdControl.AutoScrollPosition.Y) + iClientWindowHeight;
            int iNetwCount = _gfxEdControl.Cells.Count;

            _gfxEdControl.DeselectAll();

            if (iScrollPosY + iClientWindowHeight >= _gfxEdControl.AutoScrollMinSize.Height)
            {
                iScrollPosY = _gfxEdControl.AutoScrollMinSize.Height;
                _gfxEdControl.AutoScrollPosition = new Point(0, iScrollPosY); //scroll to lowest position
                if (iNetwCount != 0)
                {
                    _gfxEdControl.Cells[iNetwCount - 1].Selected = true;
                    _gfxEdControl.Cells[iNetwCount - 1].Focus();
                }
            }
            else
            {
                _gfxEdControl.AutoScrollPosition = new Point(0, iScrollPosY);
                GfxCellCollection colCells = _gfxEdControl.Cells;
                for (int i = 0; i < iNetwCount; i++)
                {
                    // Uses the same cell choice as PageUp, applied to the new page.
                    if (colCells[i].AbsoluteBounds.Top < iScrollPosY && colCells[i].AbsoluteBounds.Bottom > iScrollPosY + iClientWindowHeight || colCells[i].AbsoluteBounds.Top > iScrollPosY)
                    {
                        _gfxEdControl.Cells[i].Selected = true;
                        _gfxEdControl.Cells[i].Focus();
                        break; //get out of "for"
                    }

                }
            }
        }


        /// <summary>
        /// Ctrl+Return and the movement keys first run GeneralActionsBeforeCommand(true); paging,
        /// Home, End and Escape do not. A key with no branch here is marked as not handled.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && e.Control)
            {
                GeneralActionsBeforeCommand(true);
                this.Focus();
                // Ctrl+Return inserts an IL line below through the adapter's IL insertion command.
                Adapter.ExecuteCommandInsertILLine(new string[] { Pos.Down.ToString(), null });
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down)
            {
                GeneralActionsBeforeCommand(true);
                MoveDown();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Up)
            {
                GeneralActionsBeforeCommand(true);
                MoveUp();
                e.Handled = true;
            }
            else if ((e.KeyCode == Keys.Tab && !e.Shift) || e.KeyCode == Keys.Right)
            {
                // Tab without Shift acts like the Right arrow key.
                GeneralActionsBeforeCommand(true);
                MoveRight();
                e.Handled = true;
            }
            else if ((e.KeyCode == Keys.Tab && e.Shift) || e.KeyCode == Keys.Left)
            {
                // Shift+Tab acts like the Left arrow key.
                GeneralActionsBeforeCommand(true);
                MoveLeft();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Prior && !e.Shift && !e.Control)
            {
                // Page Up and Page Down act only when neither Shift nor Control is held.
                PageUp();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Next && !e.Shift && !e.Control)
            {
                PageDown();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Home)
            {
                // Home alone jumps to the first navigation cell of the focused cell's network, and
                // Ctrl+Home goes to the start of the document. Combinations with Shift do nothing
                // here.
                if (!e.Shift && !e.Control)
                {
                    // Scroll to left
                    if (FocusedCell != null && FocusedCell.TopLevelParent is NWLNetworkCell)
                    {
                        MoveToCell(((NWLNetworkCell)FocusedCell.TopLevelParent).NavigationFirstCell);
                    }
                }
                else if (!e.Shift && e.Control)
                {
                    // Scroll to begin
                    BeginOfDocument();
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.End)
            {
                // End alone jumps to the last navigation cell of the focused network, and Ctrl+End
                // goes to the end of the document.
                if (!e.Shift && !e.Control)
                {
                    // Scroll to right
                    if (FocusedCell != null && FocusedCell.TopLevelParent is NWLNetworkCell)
                    {
                        MoveToCell(((NWLNetworkCell)FocusedCell.TopLevelParent).NavigationLastCell);
                    }
                }
                else if (!e.Shift && e.Control)
                {
                    // Scroll to end
                    EndOfDocument();
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // When a branch start point is pending, Escape cancels it and redraws only that
                // network; otherwise the whole editor content is refreshed. Without an
                // implementation object, the key is not marked as handled.
                INWLImplementationObject imple = GetImplementationObject(false);
                if (imple != null)
                {
                    if (_startPointSel != null)
                    {
                        int iNetworkIndex = _startPointSel.IndexCurrentNetwork;
                        _startPointSel = null;
                        UpdateNetwork(imple, iNetworkIndex);
                    }
                    else
                    {
                        UpdateEditorContent(-1, -1L, NetworkOperation.Undefined);
                    }
                    e.Handled = true;
                }
            }
            else
                e.Handled = false;
        }
        /// <summary>
        /// Used by the InsertAlternativeBranch Command
        /// </summary>
        /// <returns></returns>
        public NWLCurrentSelection BranchStartPoint
        {
            // Null while no branch start point is pending.
            get { return _startPointSel; }
        }
        
        /// <summary>
        /// Inserts a branch in two steps. The first valid call stores the selection, read from
        /// index 1 of arguments, as the start point and redraws its network. The next call inserts
        /// a parallel branch with Pos.Down from that start point to the new selection and returns
        /// the result of InsertParallelBranch. A return of -1 means nothing was inserted in this
        /// call.
        /// </summary>
        internal long SetBranchPoint(string[] arguments)
        {
            INWLImplementationObject imple = this.GetImplementationObject(false);
            if (imple != null)
            {
                NWLCurrentSelection selPos = new NWLCurrentSelection(arguments, 1, imple, true);
                if (selPos.IndexCurrentNetwork != -1 && selPos.WorkObject != null)
                {
                    if (_startPointSel == null)
                    {
                        _startPointSel = selPos;
                        UpdateNetwork(imple, selPos.IndexCurrentNetwork);
                    }
                    else
                    {
                        return InsertParallelBranch(_startPointSel, selPos, Pos.Down,false);
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Is called when the user has already set the parallel branch start point and decides to stop the branch insertion
        /// instead of setting an end point
        /// </summary>
        public void FinishBranchInsertion()
        {
            //Simulate a left click because the user wants to end the branch creation  and go back to normal behaviour
            LList<string> list = new LList<string>();
            // Pos.Down goes first so that the selection follows from index 1, where SetBranchPoint
            // reads it.
            list.Add(Pos.Down.ToString());
            string[] selection = GetSelectionAsArgument(list, false);
            // The current selection serves as the end point. A result of -1 leaves the update flag
            // and the selection untouched.
            long iSelected = SetBranchPoint(selection);

            if (iSelected != -1)
            {
                this.State.Update = true;
                Select(iSelected, -1);
            }
        }
        #region Autodeclare & Insert_IL
        public string LastAutoName
        {
            get
            {
                return _stLastAutoName;
            }
            set
            {
                // Setting an empty or null name also drops AutoNameTextCell.
                _stLastAutoName = value;
                if (String.IsNullOrEmpty(_stLastAutoName))
                {
                    AutoNameTextCell = null;//if text from last Autodeclare is invalid, delete the text in the textcell
                }
            }
        }
        internal NWLTextCell AutoNameTextCell
        {
            get;
            set;
        }
        #region Autodeclare

        public void DeclareAutoname()
        {
            // The arguments are the contents of list with LastAutoName placed at index 0. Index 0
            // is the slot later overwritten before ChangeText is called.
            LList<string> list=new LList<string>();
            GetSelectionAsArgument(list,false);
            list.Insert(0, LastAutoName);

            string[] arguments = list.ToArray();
            IAutoDeclare[] vars = HandleAutoDeclare(arguments,LastAutoName);
           // Exactly one declared variable counts as success. The text is changed only when that
           // variable's final name differs from the typed one.
           if (vars != null && vars.Length == 1)
           {
               if (vars[0].Name != LastAutoName)//var name changed during autodeclare
               {
                   arguments[0] = vars[0].Name;
                   ChangeText(arguments, true);
               }
           }
            else//autodeclare did not work
           {
               // On failure, a typed name is replaced by the placeholder ???. With no typed name,
               // ChangeText still runs with the name as it was.
               if (!String.IsNullOrEmpty(LastAutoName))
               {
                   arguments[0] = "???";
               }
               ChangeText(arguments, true);
           }
            // Resetting through the property also clears AutoNameTextCell.
            LastAutoName = string.Empty;
        } 
        #endregion
          #region Insert_IL
        internal void InsertILLine(string[] arguments)
        {
            // Acts only in IL display mode. arguments[0] holds the position, and the selection
            // starts at index 1.
            if (_dmView != NWLDisplayMode.IL)
                return;

            bool bBelow = Common.ToPosition(arguments[0]) == Pos.Down;

            INWLImplementationObject imple = GetImplementationObject(false);
            if (imple != null)
            {
                NWLCurrentSelection selPos = new NWLCurrentSelection(arguments, 1, imple, false);
                if (selPos.CurrentNetwork != null)
                {
                    INetworkWithIL network = selPos.CurrentNetwork as INetworkWithIL;
                    if (network != null && network.ILActive)
                    {
                        int iIndex = selPos.IndexInParent; // index für die neue Anweisung
                        // an der richtigen Stelle einfügen ( "Über" oder "unter" )
                        if (iIndex == -1 || iIndex > network.ILLineCount)
                            iIndex = network.ILLineCount; // am Ende
                        else if (bBelow)
                            iIndex++; // unter dem selektierten Element, ansonsten: darüber

                        LList<IILStatement> list = new LList<IILStatement>();
                        // A blank statement with Id -1 is inserted through an undoable action and
                        // is then selected by its statement.Id.
                        IILStatement statement = APEnvironment.CreateILStatement();
                        statement.Id = -1;
                        statement.Operand = (IOperand)APEnvironment.CreateOperand();
                        statement.Operand.OperandExpr = "";
                        statement.PostFix = "";
                        statement.PreFix = "";
                        statement.Operator = "";
                        list.Add(statement);
                        PerformAction(new InsertILLinesAction(this, selPos.IndexCurrentNetwork, iIndex, list));
                        SelectILLine(selPos.IndexCurrentNetwork, statement.Id, true);
                    }
                }
            }
        }

        internal void DeleteILLine(string[] arguments)
        {
            INWLImplementationObject imple = GetImplementationObject(false);
            if (imple != null)
            {
                NWLCurrentSelection selPos = new NWLCurrentSelection(arguments, 0, imple, false);
                if (selPos.CurrentNetwork != null)
                {
                    INetworkWithIL network = selPos.CurrentNetwork as INetworkWithIL;
                    if (network != null && network.ILActive)
                    {
                        // When no line is selected, the last line is deleted; an empty IL list
                        // gives -1 and the method returns. After removal, the line now at the same
                        // index is selected, or else the last line when more than one remains.
                        // Example: deleting index 4 of 5 lines leaves 4, so index 3 is selected.
                        int iIndex = selPos.IndexInParent;
                        if (iIndex == -1)
                            iIndex = network.ILLineCount - 1;

                        if (iIndex == -1)
                            return;
                        // löschen
                        PerformAction(new RemoveILLinesAction(this, selPos.IndexCurrentNetwork, iIndex, 1));
                        // wichtig: den Knoten_ID holen!
                        if (network.ILLineCount > iIndex)
                            SelectILLine(selPos.IndexCurrentNetwork, network.GetILLine(iIndex).Id, true);
                        else
                            if (network.ILLineCount > 1)
                            SelectILLine(selPos.IndexCurrentNetwork, network.GetILLine(network.ILLineCount - 1).Id, true);
                    }
                }
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Reduces the combined position id to an item id and finds the first IL line whose own id
        /// or operand id matches it. When nothing matches, illine is null and iIndex is -1.
        /// </summary>
        private void FindILLineById(INetworkWithIL inwil, long id, ref IILStatement illine, ref int iIndex)
        {
            illine = null;
            iIndex = -1;
            long iPS = NWLElementPosition.GetItemId(id);
            for (int i = 0; i < inwil.ILLineCount; ++i)
            {
                IILStatement illn = inwil.GetILLine(i);
                if (iPS == illn.Id || (illn.Operand != null && iPS == illn.Operand.Id))
                {
                    illine = illn;
                    iIndex = i;
                    break;
                }
            }
        }
        /// <summary>
        /// Asks the language model manager about the object, identified by its project handle and
        /// object guid.
        /// </summary>
        private static bool _IsExcludedFromBuild(IMetaObject metaObject)
        {
            return APEnvironment.LanguageModelMgr.IsExcludedFromBuild(metaObject.ProjectHandle, metaObject.ObjectGuid);
        }
        internal bool IsExcludedFromBuild
        {
            get
            {
                // Returns false when there is no object to read.
                IMetaObject mo = GetObjectToRead();
                return mo != null && _IsExcludedFromBuild(mo);
            }
        }

        /// <summary>
        /// Prefers IChangeForceValueService2, which takes the compiled type and the application
        /// guid. Otherwise the base interface gets the type as text, and the application is not
        /// passed.
        /// </summary>
        private static bool ChangeForceValueServiceInvoke(IChangeForceValueService cfs, string stExpression, ICompiledType cType, string stCurrentValue, ref object oPreparedValue, bool bForced, Guid application)
        {
            var classical = cfs as IChangeForceValueService2;
            if (classical != null)
                return classical.Invoke(stExpression, cType, stCurrentValue, ref oPreparedValue, bForced, application);
            return cfs.Invoke(stExpression, cType.ToString(), stCurrentValue, ref oPreparedValue, bForced);
        }
    }
}
