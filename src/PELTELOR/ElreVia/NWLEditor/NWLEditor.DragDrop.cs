/*
 * Handles a drop onto the network editor canvas and turns it into editing commands or undoable
 * actions. The mouse point is converted to canvas coordinates and used to choose a target cell,
 * which is then selected and focused. The selection arguments read from that cell are used to
 * build an NWLCurrentSelection, and the target cell computes a drop position (Pos) from the
 * payload and the point. The handler then branches on the data format: a tree, a set of networks,
 * a box, a box output, a plain string, or a toolbox item or sequence statement. Each branch ends
 * in an ExecuteCommand, Adapter command, PerformAction or InsertBox call, or sets e.Effect to None
 * when the drop is refused. State.DuringDragAndDrop is true for the whole call and is cleared in
 * the finally block.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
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

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// NWL Editor component 
    /// </summary> 
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IEditorBasedFindReplace, IHasModifiableBreakpoints, ISupportsMultiSelection, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, ISupportsUpdatePins, IEditor, INWLEditorView, IHasOnlineMode3, ILocalizableEditor, ISupportOnlineInstancePreselection
    {
        #region DragDrop
        /// <summary>
        /// Drop handler for the editor canvas. Branches are tested in a fixed order of data
        /// formats, and only the first one present is handled. Several branches return early after
        /// running a command. The finally block still runs on those returns and clears the drag
        /// flag. When a branch finds no rule for the drop position, it sets e.Effect to
        /// DragDropEffects.None. Some branches leave the effect unchanged when no rule matches.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // Holds the dragged payload. It is first set from the toolbox only to detect a
            // branch-point drag, and each data-format branch below then replaces it with that
            // format's own data.
            object dragInfo = null;
            // Filled by GetSelectionAsArgument once the drop cell has been selected. Each branch
            // copies it into an array to build its NWLCurrentSelection. It is passed by ref to
            // CreateNewNetworkIfNecessary, which may replace it.
            LList<string> selectedArgument = new LList<string>();
            // Set only when the drop lands on the left or right bar of a box or parallel, or next
            // to a brace connector. A non-null value makes operand drops insert contacts.
            IBoxTree arrayBox = null;
            // The network that contains the drop cell. It is used here only to look up the element
            // that owns a brace or bar by its item id.
            INetwork currentNetwork = null;

            try
            {

                // Cleared in the finally block on every exit, including the early returns and a
                // rethrown exception.
                this.State.DuringDragAndDrop = true;

                // With a null event nothing happens, apart from setting and then clearing the drag
                // flag.
                if (e != null)
                {

                    // Canvas updates are suspended only when _guidBeginDragObj equals this
                    // editor's ObjectGuid. The string branch, the toolbox/sequence branch and the
                    // catch block each call EndUpdate.
                    if (_guidBeginDragObj == ObjectGuid)
                    {
                        _gfxEdControl.BeginUpdate();
                    }

                    // Without an implementation object there is nothing to edit, so the method
                    // returns and the finally block resets the flag.
                    INWLImplementationObject obj = GetImplementationObject(false);
                    if (obj == null)
                    {
                        return;
                    }

                    // Get the cell which is drop position. If it is not a real cell, use a contact cell. 
                    Point pNetwork = _gfxEdControl.PointToCanvas(this._gfxEdControl.PointToClient(new Point(e.X, e.Y)));
                    // The point above is built from e.X/e.Y, which are screen coordinates.
                    // PointToClient and PointToCanvas convert it to canvas coordinates, and that
                    // canvas point is used both for hit-testing and for every GetDropPosition
                    // call.
                    GfxCell dropCell = null;

                    // Every cell under the point, in the collection's own order. Both passes below
                    // take the first cell that matches, so this order decides the winner.
                    GfxCellCollection cells = _gfxEdControl.GetAllCellsAt(pNetwork);
                    bool isBranchPoint = false;
                    // Compared by reference with the branch-point toolbox item. While
                    // isBranchPoint is true, the first pass accepts only navigation connector
                    // cells.
                    dragInfo = Tools.ToolBoxItemFromDataObject(e.Data);
                    if ((dragInfo != null) && (dragInfo == NWLToolBoxItem.LDBranchPoint))
                        isBranchPoint = true;

                    // First pass. A branch-point drag picks the first navigation connector under
                    // the point. Any other drag picks the first contact cell. A branch-point drag
                    // never picks a contact in this pass.
                    foreach (GfxCell cell in cells)
                    {
                        //Exception: NavigationConnector need higher priority   
                        if ((isBranchPoint) && (cell is NWLNavigationConnectorCell))
                        {
                            dropCell = cell as AbstractNWLConnectorCell;
                            break;
                        }
                        else
                        {
                            if ((cell is NWLContactCell) && (!isBranchPoint))
                            {
                                dropCell = cell as NWLContactCell;
                                break; // return first cell (contact)
                            }
                        }
                    }

                    // Second pass, used only when the first found nothing. It takes the first cell
                    // that implements INWLDropCell and is not a navigation connector. For a
                    // branch-point drag with no connector under the point, this pass can still
                    // pick a contact.
                    if (dropCell == null)
                    {
                        // but not the parallel cell except if there are no other cells (only network cell):
                        for (int i = 0; i < cells.Count; i++)
                        {
                            GfxCell cell = cells[i];
                            if ((cell is INWLDropCell) && (!(cell is NWLNavigationConnectorCell)))
                            {
                                // Exception:  no drop possible on navigation connector: no dropCell possibly it is changed into contact
                                dropCell = cell;
                                break; // return first cell not parallel                                
                            }
                        }
                    }
                    // A drop on the non-selectable text inside a box is redirected to the box cell
                    // itself, so the box becomes the target.
                    if ((dropCell is NWLUnselectableTextCell) && (dropCell.Parent is NWLBoxCell))
                    {
                        dropCell = dropCell.Parent;
                    }
                    // This stays null when no cell was found or when the chosen cell does not
                    // implement INWLDropCell. In that case no GetDropPosition call is made and pos
                    // stays Pos.None.
                    INWLDropCell dropNWLCell = dropCell as INWLDropCell;

                    // Pos.None is the default when there is no drop cell. The bCoilAssign flag
                    // below is true when the target is a coil contact or an execution control
                    // cell. Only the tree-operand branch reads it, to allow an assignment above
                    // such a target.
                    Pos pos = Pos.None;

                    // remark: compare with code in OnDragOver()
                    bool bCoilAssign = ((dropNWLCell is NWLContactCell
                            && ((dropNWLCell as NWLContactCell).Coil == true))
                        || dropNWLCell is NWLExecutionControlCell);


                    // The selection is cleared before the drop cell is selected. As a result,
                    // GetSelectionAsArgument below sees only the drop cell, and every
                    // NWLCurrentSelection built later describes that cell.
                    _gfxEdControl.DeselectAll(); // BugFix: redraw first; it can happend that dropCell is null and drop = cancel, but not redrawed
                    if (dropCell != null)
                    {
                        dropCell.Selected = true;
                        _gfxEdControl.FocusedCell = dropCell;
                    }
                    // Focus goes first to this control and then to the canvas, so the canvas ends
                    // up with keyboard focus after the drop.
                    this.Focus();
                    _gfxEdControl.Focus();

                    if (dropCell != null)
                    {
                        // The network cell's Number is one-based and GetNetwork takes a zero-based
                        // index. For example, network cell 3 maps to GetNetwork(2).
                        NWLNetworkCell networkCell = dropCell.TopLevelParent as NWLNetworkCell;
                        // Network index = Cells index because the line length cell is not a parent of any osther cell 
                        currentNetwork = obj.GetNetwork(networkCell.Number - 1);
                        // Called only when a drop cell exists. Otherwise selectedArgument stays
                        // empty, and every NWLCurrentSelection is built from an empty argument
                        // array.
                        GetSelectionAsArgument(selectedArgument, false);
                        INeighborCells dropNeighborCell = dropCell as INeighborCells;
                        // A long Tag encodes an element position.
                        // NWLElementPosition.GetPositionType and GetItemId decode its kind and the
                        // owning item id.
                        if ((dropCell.Tag != null) && (dropCell.Tag is long))
                        {
                            // Drops on a left or right brace of a box or parallel, or next to a brace
                            // connector, target the surrounding box or parallel. That element is
                            // kept in arrayBox so operand drops there become contacts.
                            if ((NWLElementPosition.GetPositionType((long)dropCell.Tag) == NWLElementPosition.BarRight)
                                || (NWLElementPosition.GetPositionType((long)dropCell.Tag) == NWLElementPosition.BarLeft)
                                || ((dropNeighborCell != null) && ((dropNeighborCell.LeftCell is NWLBraceConnectorCell)
                                || (dropNeighborCell.RightCell is NWLBraceConnectorCell))))
                            {
                                // The element is first looked up as a box. If that fails, the same
                                // id is looked up as a parallel. Either result is stored in
                                // arrayBox.
                                long id = NWLElementPosition.GetItemId((long)dropCell.Tag);
                                arrayBox = currentNetwork.GetItemById(NWLElementPosition.GetItemId(id)) as IBoxTreeBox;
                                if (arrayBox == null)
                                {
                                    arrayBox = currentNetwork.GetItemById(NWLElementPosition.GetItemId(id)) as IBoxTreeParallel;
                                }
                            }
                        }
                    }


                    // Every top-level cell is iterated as an NWLNetworkCell, and any drop context
                    // stored on it is reset to null before the payload is processed.
                    foreach (NWLNetworkCell cc in this._gfxEdControl.Cells)
                    {
                        cc.SetDropContext(null);
                    }

                    // Payload is a tree element dragged inside the editor, under the "DragNWLTree"
                    // format.
                    if (e.Data.GetDataPresent("DragNWLTree"))
                    {
                        dragInfo = e.Data.GetData("DragNWLTree");
                        Debug.Assert(dragInfo != null);
                        if (dropNWLCell != null)
                        {
                            // The target cell decides the position from the payload and the canvas
                            // point. Without a drop cell, pos stays Pos.None.
                            pos = dropNWLCell.GetDropPosition(dragInfo, pNetwork);
                        }
                        // This can create a network and replace obj and selectedArgument through
                        // ref. For that reason the selection snapshot is taken only after this
                        // call.
                        this.CreateNewNetworkIfNecessary(ref selectedArgument, ref obj, dropCell, pos, dragInfo);
                        // end possible NW creation just before paste-command
                        if (dropCell is NWLNetworkCell)
                        {
                            // On a network cell, Up and Down are mapped to Begin. For example, a
                            // drop in the upper half of a network cell, giving Pos.Up, inserts at
                            // the start of that network.
                            if ((pos == Pos.Up) || (pos == Pos.Down))
                            {
                                pos = Pos.Begin;
                            }
                        }
                        // Copies the selection arguments into an array for NWLCurrentSelection.
                        // The selection provides WorkObject, Parent, IndexInParent,
                        // CurrentNetwork, IndexCurrentNetwork and TypeOfFocusedElement to the
                        // tests below.
                        string[] tmpBoolArray = new string[selectedArgument.Count];
                        selectedArgument.CopyTo(tmpBoolArray);
                        NWLCurrentSelection selection = new NWLCurrentSelection(tmpBoolArray, 0, obj, true);
                        // A drop target connector always receives the payload to its right,
                        // whatever GetDropPosition returned.
                        if (dropCell is NWLDropTargetConnectorCell)
                        {
                            pos = Pos.Right;
                        }

                        System.Diagnostics.Debug.Assert(dragInfo is System.ICloneable);
                        // The payload is cloned, so the dragged source object is never inserted
                        // itself. The clone's IDs are cleared so that it is not mixed up with the
                        // element it was copied from.
                        IBoxTree newTree = (dragInfo as System.ICloneable).Clone() as IBoxTree;

                        newTree.ClearID();

                        // An operand becomes an assignment in three cases: a drop right of an
                        // operand cell; a drop above an execution control whose work object is an
                        // operand while the target is a coil or execution control; or a drop at
                        // the end of a network when nothing inside it is selected.
                        if (dragInfo is IBoxTreeOperand)
                        {
                            if (((selection.TypeOfFocusedElement == (long)NWLMappedElementType.OperandCell && pos == Pos.Right))
                                || (bCoilAssign && (selection.WorkObject is IOperand && selection.TypeOfFocusedElement == (long)NWLMappedElementType.ExecutionControlCell && pos == Pos.Up))
                                || (selection.WorkObject == null && selection.TypeOfFocusedElement == (long)NWLMappedElementType.NetworkCell && pos == Pos.End))
                            {
                                IBoxTreeOperand dragBoxTreeOperand = dragInfo as IBoxTreeOperand;
                                string stDroppedAssignExpr = dragBoxTreeOperand.Operand.OperandExpr;
                                // The assignment is inserted first, and the operand's flags are
                                // then applied to the new element. Only one flag is applied:
                                // negation wins, then Rtrig (argument "2"), then Ftrig (argument
                                // "3").
                                this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "assign", stDroppedAssignExpr, pos.ToString() });  // not automatically, because also parallel possible => DnD decide
                                if (Common.IsNegated(dragBoxTreeOperand.Flags) == true)
                                {
                                    this.Adapter.ExecuteCommandNegate();
                                }
                                else if (dragBoxTreeOperand.Flags.Rtrig == true)
                                {
                                    this.Adapter.ExecuteCommandSetReset(new string[] { "2" });
                                }
                                else if (dragBoxTreeOperand.Flags.Ftrig == true)
                                {
                                    this.Adapter.ExecuteCommandSetReset(new string[] { "3" });
                                }
                                // Returns before the generic tree handling below. The finally
                                // block still clears the drag flag.
                                return;
                            }
                        }


                        // An operand dropped on a box or parallel bar, or on a drop target cell,
                        // becomes a contact. The first command argument is "1" when the operand is
                        // negated and "0" otherwise. A rising trigger then sends "2" and a falling
                        // trigger sends "3".
                        if (dragInfo is IBoxTreeOperand)
                        {
                            if ((arrayBox != null)
                                || (selection.TypeOfFocusedElement == (long)NWLMappedElementType.DropTargetCell))
                            {
                                IBoxTreeOperand dragBoxTreeOperand = dragInfo as IBoxTreeOperand;
                                this.Adapter.ExecuteCommandInsertContact(new string[] { Common.IsNegated(dragBoxTreeOperand.Flags) ? "1" : "0", dragBoxTreeOperand.Operand.OperandExpr, pos.ToString() });
                                if (dragBoxTreeOperand.Flags.Rtrig == true)
                                {
                                    this.Adapter.ExecuteCommandTrigger(new string[] { "2" });
                                }
                                else if (dragBoxTreeOperand.Flags.Ftrig == true)
                                {
                                    this.Adapter.ExecuteCommandTrigger(new string[] { "3" });
                                }
                                return;
                            }
                        }
                        // Generic tree insertion, using newTree, the cloned and ID-cleared copy.
                        // The first rule that matches wins. When none matches, the drop is
                        // refused.
                        if (dragInfo is IBoxTree)
                        {
                            // A null WorkObject means the network itself is targeted. Only
                            // Pos.Begin inserts here: the tree is appended, the network is
                            // replaced through an action, and the new tree's text element is
                            // selected. Any other position does nothing and leaves e.Effect
                            // unchanged.
                            if (selection.WorkObject == null)
                            {
                                if (pos == Pos.Begin)
                                {
                                    selection.CurrentNetwork.AppendTree(newTree);
                                    PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                                    Select(PositionHelper.CombinePosition(Common.GetElementPos(newTree, this._dmView), (short)VariableElementType.Text), -1);
                                }
                            }
                            else if (selection.WorkObject is IBoxTreeTerminator)
                            {
                                // Dropping on a terminator swaps the terminator for the new tree
                                // at the same input index of its parent. Nothing happens when the
                                // terminator has no parent.
                                if (selection.Parent != null)  // Pre-Check: tree is not terminator self
                                {
                                    selection.Parent.SetInputTree(selection.IndexInParent, newTree);
                                    PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                                    Select(PositionHelper.CombinePosition(Common.GetElementPos(newTree, this._dmView), (short)VariableElementType.Text), -1);
                                }
                            }
                            else if (this._dmView == NWLDisplayMode.LD
                                    && this.DraggedCell is NWLContactCell
                                    && dragInfo is IBoxTreeOperand
                                    && pos == Pos.Inside)
                            {
                                // In LD, dropping a dragged contact's operand inside a target
                                // builds a fresh operand from the expression and flags instead of
                                // using the clone. The network action runs even when no parent was
                                // found to receive the operand.
                                IBoxTreeOperand newContact = APEnvironment.CreateBoxTreeOperand();
                                newContact.Operand.OperandExpr = (dragInfo as IBoxTreeOperand).Operand.OperandExpr;
                                // Flags are copied from the operand's own Flags, not from the tree
                                // node's Flags that the earlier branches use.
                                this.CopyFlags(newContact.Flags, (dragInfo as IBoxTreeOperand).Operand.Flags);
                                if (selection.Parent != null)  // Pre-Check: tree is not terminator self
                                {
                                    selection.Parent.SetInputTree(selection.IndexInParent, newContact);
                                }
                                PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                            }
                            else if (_dmView == NWLDisplayMode.LD
                                && !(this.DraggedCell is NWLBoxConnectorCell)
                                && PasteIfPossible(selection, newTree, pos) == true)
                            {
                                // The condition calls PasteIfPossible only in LD mode and only
                                // when the dragged cell is not a box connector. After it returns
                                // true, the network is replaced and the new tree's text element is
                                // selected.
                                PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                                Select(PositionHelper.CombinePosition(Common.GetElementPos(newTree, this._dmView), (short)VariableElementType.Text), -1);
                            }
                            else if (this.DraggedCell is NWLBoxConnectorCell
                                    && selection.Parent is IBoxTreeBox)
                            {
                                // Moves a pin connection within a box. For an input, the old pin
                                // gets an empty operand and the target input gets the dragged tree
                                // itself, not the clone. For an output, the main output index
                                // moves to the target and the old output slot is replaced by a new
                                // empty operand.
                                NWLBoxConnectorCell dragCell = this.DraggedCell as NWLBoxConnectorCell;
                                if (dragCell.Input == true)  // drag is input
                                { // Pre-Check: drag cell is input and input itself (1)
                                    Common.ReplaceBoxInput(selection.Parent as IBoxTreeBox, dragCell.Index, APEnvironment.CreateBoxTreeOperand());
                                    Common.ReplaceBoxInput(selection.Parent as IBoxTreeBox, selection.IndexInParent, dragInfo as IBoxTree);
                                }
                                else  // drag is output
                                {  // Pre-Check: drag cell is output and input itself (3)
                                    IBoxTreeBox box = selection.Parent as IBoxTreeBox;
                                    Common.ChangeBoxMainOutputIndex(box, null, selection.IndexInParent);
                                    box.Outputs.RemoveOutputItem(dragCell.Index);
                                    box.Outputs.InsertOutputItem(dragCell.Index, APEnvironment.CreateOperand());
                                }
                                PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                            }
                            else
                            {
                                // No tree rule matched, so the drop is reported as refused.
                                e.Effect = DragDropEffects.None;
                            }
                        }
                    }
                    else if (e.Data.GetDataPresent("DragNWLNetworks"))
                    {
                        // Payload is an array of whole networks, under the "DragNWLNetworks"
                        // format.
                        dragInfo = e.Data.GetData("DragNWLNetworks");
                        Debug.Assert(dragInfo != null);
                        if (dropNWLCell != null)
                        {
                            pos = dropNWLCell.GetDropPosition(dragInfo, pNetwork);
                        }

                        if (dragInfo is INetwork[])
                        {
                            string[] tmpBoolArray = new string[selectedArgument.Count];
                            selectedArgument.CopyTo(tmpBoolArray);
                            NWLCurrentSelection selection = new NWLCurrentSelection(tmpBoolArray, 0, obj, true);

                            LList<INetwork> myNetworks = new LList<INetwork>();

                            // Null entries in the dragged array are skipped. Each remaining
                            // network is cloned and its tree and IL IDs are reset before
                            // insertion.
                            foreach (INetwork network in dragInfo as INetwork[])
                            {
                                if (network != null)
                                {
                                    Debug.Assert((network as System.ICloneable) != null); // network have to be cloneable

                                    INetwork clonedNetwork = (network as System.ICloneable).Clone() as INetwork;
                                    clonedNetwork.Id = -1;      // network will be inserted as new; don't replace the source network!
                                    // Every tree item of the clone gets its ID cleared. Slots
                                    // holding null are skipped.
                                    for (int i = 0; i < clonedNetwork.NetworkItemCount; i++)
                                    {
                                        IBoxTree item = clonedNetwork.GetTree(i);
                                        if (item != null)
                                        {
                                            item.ClearID();
                                        }
                                    }
                                    // Networks that also carry IL lines have each IL statement's
                                    // Id and its operand's Id set to -1, matching the network Id
                                    // reset above.
                                    INetworkWithIL networkWithIL = clonedNetwork as INetworkWithIL;
                                    if (networkWithIL != null)  // ILLines should be filled with Borders (reload)
                                    {
                                        for (int iLine = 0; iLine < networkWithIL.ILLineCount; iLine++)
                                        {
                                            IILStatement ilLine = networkWithIL.GetILLine(iLine);
                                            ilLine.Id = -1;
                                            ilLine.Operand.Id = -1;
                                        }
                                    }
                                    myNetworks.Add(clonedNetwork);
                                }
                            }

                            // Down inserts after the network under the cursor, and any other
                            // position inserts before it. For example, dropping below the network
                            // at index 2 inserts at index 3, and dropping above it inserts at
                            // index 2.
                            if (pos == Pos.Down)
                            {
                                PerformAction(new InsertMultipleNetworksAction(this, selection.IndexCurrentNetwork + 1, myNetworks));
                            }
                            else
                            {
                                PerformAction(new InsertMultipleNetworksAction(this, selection.IndexCurrentNetwork, myNetworks));
                            }

                            // After insertion, element 0 of the first inserted network is selected
                            // through that network's Id.
                            if (myNetworks.Count > 0)
                            {
                                if (myNetworks[0] != null)
                                {
                                    // select network comment (if first line: with delta)
                                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(myNetworks[0].Id, 0), (short)VariableElementType.Text), -1);
                                }
                            }
                        }
                    }

                    else if (e.Data.GetDataPresent("DragNWLBox"))
                    {
                        // Payload is a box, under the "DragNWLBox" format. It is cloned and its
                        // IDs are cleared before any network creation or selection snapshot.
                        dragInfo = e.Data.GetData("DragNWLBox");
                        Debug.Assert(dragInfo != null);
                        if (dropNWLCell != null)
                        {
                            pos = dropNWLCell.GetDropPosition(dragInfo, pNetwork);
                        }
                        if (dragInfo is IBoxTreeBox)
                        {
                            Debug.Assert(dragInfo is System.ICloneable); // box have to be cloneable
                            IBoxTreeBox newBox = (dragInfo as System.ICloneable).Clone() as IBoxTreeBox;
                            newBox.ClearID();
                            this.CreateNewNetworkIfNecessary(ref selectedArgument, ref obj, dropCell, pos, dragInfo);
                            // end possible NW creation just before paste-command
                            string[] tmpBoolArray = new string[selectedArgument.Count];
                            selectedArgument.CopyTo(tmpBoolArray);
                            NWLCurrentSelection selection = new NWLCurrentSelection(tmpBoolArray, 0, obj, true);

                            // Decides the box's first input. An operand there is kept unless the
                            // drop is to the left. In every other case the first input is replaced
                            // with a new operand.
                            if (newBox.InputItemList.Length > 0)
                            {
                                IBoxTree firstInput = newBox.InputItemList[0];
                                IBoxTreeOperand newOperand = APEnvironment.CreateBoxTreeOperand();
                                if ((firstInput is IBoxTreeOperand) && (pos != Pos.Left)) // keep input operand
                                {
                                    // Keeping the input operand is recorded in State only when the
                                    // object's default view mode is "Fbd".
                                    if (obj.DefaultViewMode == "Fbd")
                                    {
                                        State.KeepInputOperand = true;
                                    }
                                }
                                else
                                {
                                    // If the type provider reports the old first input as pure
                                    // ladder, the new operand becomes the BOOL literal TRUE.
                                    // Otherwise it stays a fresh empty operand. Both cases replace
                                    // input 0.
                                    INWLTypeProvider typeProvider = APEnvironment.CreateTypeProvider();
                                    if (typeProvider != null)
                                    {
                                        typeProvider.Initialize(this.ProjectHandle, this.ObjectGuid);
                                        if (typeProvider.IsPureLadder(firstInput, (NWLObject.NWLDisplayMode)this._dmView, TypeHandlingMode.RValue, true, null))
                                        {
                                            newOperand.Operand.Type = "BOOL";
                                            newOperand.Operand.OperandExpr = "TRUE";  // drop box in contact input: always TRUE, in LD not negated
                                            (newOperand.Operand as IOperand2).Boolean = true;
                                        }
                                    }
                                    Common.ReplaceBoxInput(newBox, 0, newOperand);
                                }
                            }
                            // When the box is dropped inside another box, its EN and ENO pins are
                            // made to match the target box's, as read from property or parameter.
                            if (pos == Pos.Inside)
                            {
                                IBoxTreeBox arrayBoxInside = selection.WorkObject as IBoxTreeBox;
                                // When the focus is on an input or output execution control cell,
                                // arrayBoxInside is set to null and no EN/ENO matching is done.
                                if ((selection.TypeOfFocusedElement == (long)NWLMappedElementType.InputExecutionControlCell)
                                    || (selection.TypeOfFocusedElement == (long)NWLMappedElementType.OutputExecutionControlCell))
                                // SPECIAL HACK: inside execution control only insert as wellknown box; would be in new text/new network, because LD insert for body is not possible
                                {
                                    arrayBoxInside = null;
                                }
                                if (arrayBoxInside != null)
                                {
                                    // Matching rules: EN or ENO missing on the target is removed
                                    // from the new box, and present on the target but missing on
                                    // the new box is added. For example, a target with EN and no
                                    // ENO dropped onto a box with ENO only gains EN and loses ENO.
                                    bool enX = Common.GetEnByPropertyOrParam(arrayBoxInside);
                                    bool enoX = Common.GetEnoByPropertyOrParam(arrayBoxInside);
                                    bool enN = Common.GetEnByPropertyOrParam(newBox);
                                    bool enoN = Common.GetEnoByPropertyOrParam(newBox);
                                    // changing EN (Catch "X" considering PropertyEN as well)
                                    if (enX == false && enN == true)  // remove EN from newBox
                                    {
                                        // EN is taken to be input item 0 and input parameter 0, so
                                        // both are removed at index 0. The En property is also
                                        // cleared on boxes that support it.
                                        newBox.RemoveInputItem(0);
                                        newBox.InputParams.RemoveParam(0);
                                        if (newBox is IBoxTreeBox5)
                                        {
                                            (newBox as IBoxTreeBox5).En = false;
                                        }
                                    }
                                    if (enoX == false && enoN == true)  // remove ENO from newBox
                                    {
                                        // ENO is taken to be output item 0 and output parameter 0,
                                        // so both are removed together.
                                        newBox.Outputs.RemoveOutputItem(0);
                                        newBox.OutputParams.RemoveParam(0);
                                        if (newBox is IBoxTreeBox5)
                                        {
                                            (newBox as IBoxTreeBox5).Eno = false;
                                        }
                                    }

                                    if (enX == true && enN == false) // add EN to box
                                    {
                                        // pseudo option (output to input)
                                        newBox.InsertInputItem(0, APEnvironment.CreateBoxTreeOperand());
                                        // The EN pin is added as an empty operand at input 0 with
                                        // a BOOL parameter named "EN".
                                        newBox.InputParams.InsertParam(0, "EN", "BOOL");
                                        if (newBox is IBoxTreeBox5)
                                        {
                                            (newBox as IBoxTreeBox5).En = true;
                                        }
                                    }
                                    if (enoX == true && enoN == false) // add ENO to box
                                    {
                                        IOperand[] outputs = newBox.Outputs.List;
                                        // Each null output slot is replaced by a new operand
                                        // through remove and insert at the same index. Afterwards
                                        // a null entry is inserted at output 0 with a BOOL
                                        // parameter named "ENO".
                                        for (int j = 0; j < outputs.Length; j++) // replace instead of delete/insert
                                        {
                                            if (outputs[j] == null)
                                            {
                                                newBox.Outputs.RemoveOutputItem(j);
                                                newBox.Outputs.InsertOutputItem(j, APEnvironment.CreateOperand());
                                            }
                                        }
                                        newBox.Outputs.InsertOutputItem(0, null);

                                        newBox.OutputParams.InsertParam(0, "ENO", "BOOL");
                                        if (newBox is IBoxTreeBox5)
                                        {
                                            (newBox as IBoxTreeBox5).Eno = true;
                                        }
                                    }
                                }
                            }
                            // The actual insertion is done by the InsertBox command, which
                            // receives the prepared box, the selection and the drop position.
                            InsertBox insertBoxCommand = new InsertBox(this);
                            insertBoxCommand.ByDrop(newBox, selection, pos);
                        }
                    }
                    else if (e.Data.GetDataPresent("DragNWLOutput"))
                    {
                        // Payload is an output operand, under the "DragNWLOutput" format.
                        dragInfo = e.Data.GetData("DragNWLOutput");
                        Debug.Assert(dragInfo != null);
                        if (dropNWLCell != null)
                        {
                            pos = dropNWLCell.GetDropPosition(dragInfo, pNetwork);
                        }
                        // Network creation happens before the selection snapshot, as in the tree
                        // branch.
                        this.CreateNewNetworkIfNecessary(ref selectedArgument, ref obj, dropCell, pos, dragInfo);
                        // end possible NW creation just before paste-command                            

                        if (dragInfo is PELTELOR.ElreVia.NWLObject.IOperand)
                        {  // Output from var-tree box
                            string[] tmpBoolArray = new string[selectedArgument.Count];
                            selectedArgument.CopyTo(tmpBoolArray);
                            NWLCurrentSelection selection = new NWLCurrentSelection(tmpBoolArray, 0, obj, true);

                            IOperand dragOperand = dragInfo as IOperand;
                            // The flags must be IFlags2, because Return, Jump, Set2 and Negation2
                            // are read from them below. The assert is the only check.
                            IFlags2 dragOperandFlags = dragOperand.Flags as IFlags2;
                            Debug.Assert(dragOperandFlags != null);

                            string stDroppedAssignExpr = dragOperand.OperandExpr;
                            // An output element (return, jump, set, reset or assignment) is
                            // inserted for: a drop at the end of an empty-selection network cell;
                            // a drop right of an operand cell; a drop on a drop target cell; or
                            // any Up or Down drop.
                            if (
                                ((selection.WorkObject == null && dropNWLCell is NWLNetworkCell && pos == Pos.End)
                                  || (selection.TypeOfFocusedElement == (long)NWLMappedElementType.OperandCell && pos == Pos.Right))
                                 || (selection.TypeOfFocusedElement == (long)NWLMappedElementType.DropTargetCell || pos == Pos.Down || pos == Pos.Up))
                            {
                                // On a network cell, Up and Down become Begin, as in the tree
                                // branch.
                                if (dropCell is NWLNetworkCell)
                                {
                                    if ((pos == Pos.Down) || (pos == Pos.Up))
                                    {
                                        pos = Pos.Begin;
                                    }
                                }

                                // Flag precedence is Return, then Jump, then Reset, then Set2. A
                                // plain assignLD is used otherwise, followed by a negate when
                                // Negation2 is set.
                                if (dragOperandFlags.Return == true)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTRETURN, new string[] { "return", stDroppedAssignExpr, pos.ToString() });
                                }
                                else if (dragOperandFlags.Jump == true)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTJUMP, new string[] { "jump", stDroppedAssignExpr, pos.ToString() });
                                }
                                else if (dragOperandFlags.Reset == true)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "resetLD", stDroppedAssignExpr, pos.ToString() });
                                }
                                else if (dragOperandFlags.Set2 == true)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "setLD", stDroppedAssignExpr, pos.ToString() });
                                }
                                else  // normal LD
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "assignLD", stDroppedAssignExpr, pos.ToString() });  // not automatically, because also parallel possible => DnD decide
                                    if (dragOperandFlags.Negation2 == true)
                                    {
                                        this.Adapter.ExecuteCommandNegate();
                                    }
                                }
                            }
                            else if (selection.WorkObject == null && dropNWLCell is NWLNetworkCell && pos == Pos.Begin)
                            {
                                // At the start of a network the output becomes a plain contact
                                // with negation argument "0". Reset then sends trigger "3", Set2
                                // sends "2", and otherwise negation is applied by a separate
                                // command.
                                this.Adapter.ExecuteCommandInsertContact(new string[] { "0", stDroppedAssignExpr, pos.ToString() });
                                if (dragOperandFlags.Reset == true)
                                {
                                    this.Adapter.ExecuteCommandTrigger(new string[] { "3" });

                                }
                                else if (dragOperandFlags.Set2 == true)
                                {
                                    this.Adapter.ExecuteCommandTrigger(new string[] { "2" });
                                }
                                else if (dragOperandFlags.Negation2 == true)
                                {
                                    this.Adapter.ExecuteCommandNegate();
                                }
                            }
                            else
                            {
                                // Dropping on a coil or an execution control cell replaces that
                                // output with an output element, using the same flag precedence as
                                // above.
                                if (selection.WorkObject is PELTELOR.ElreVia.NWLObject.IOperand
                                    && (dropNWLCell is NWLContactCell || dropNWLCell is NWLExecutionControlCell))
                                {
                                    Debug.Assert((dropCell is NWLContactCell && (dropCell as NWLContactCell).Coil == true)
                                        || dropCell is NWLExecutionControlCell);  // coil or ret/jmp row end possible target
                                    if (dragOperandFlags.Return == true)
                                    {
                                        ExecuteCommand(Common.GUID_COMMANDINSERTRETURN, new string[] { "return", stDroppedAssignExpr, pos.ToString() });
                                    }
                                    else if (dragOperandFlags.Jump == true)
                                    {
                                        ExecuteCommand(Common.GUID_COMMANDINSERTJUMP, new string[] { "jump", stDroppedAssignExpr, pos.ToString() });
                                    }
                                    else if (dragOperandFlags.Reset == true)
                                    {
                                        ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "resetLD", stDroppedAssignExpr, pos.ToString() });
                                    }
                                    else if (dragOperandFlags.Set2 == true)
                                    {
                                        ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "setLD", stDroppedAssignExpr, pos.ToString() });
                                    }
                                    else   // normal LD
                                    {
                                        this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "assignLD", stDroppedAssignExpr, pos.ToString() });
                                        if (dragOperandFlags.Negation2 == true)
                                        {
                                            this.Adapter.ExecuteCommandNegate();
                                        }
                                    }
                                }
                                else if (dragInfo is PELTELOR.ElreVia.NWLObject.IOperand
                                        && arrayBox != null)
                                {
                                    // Dropped on a box or parallel bar, the output becomes a
                                    // contact, with the same reset/set/negate handling.
                                    this.Adapter.ExecuteCommandInsertContact(new string[] { "0", stDroppedAssignExpr, pos.ToString() });
                                    if (dragOperandFlags.Reset == true)
                                    {
                                        this.Adapter.ExecuteCommandTrigger(new string[] { "3" });
                                    }
                                    else if (dragOperandFlags.Set2 == true)
                                    {
                                        this.Adapter.ExecuteCommandTrigger(new string[] { "2" });

                                    }
                                    else if (dragOperandFlags.Negation2 == true)
                                    {
                                        this.Adapter.ExecuteCommandNegate();
                                    }
                                }
                                else if (selection.WorkObject is PELTELOR.ElreVia.NWLObject.IBoxTreeOperand)
                                {
                                    // On a contact operand, Left and Right insert a series
                                    // contact, and any other position inserts a parallel contact.
                                    // The trigger and negation follow the same flag mapping.
                                    string[] cmdArgs = new string[] { "0", stDroppedAssignExpr, pos.ToString() };
                                    if (pos == Pos.Left || pos == Pos.Right)
                                    {
                                        this.Adapter.ExecuteCommandInsertContact(cmdArgs);
                                    }
                                    else
                                    {
                                        this.Adapter.ExecuteCommandInsertContactParallel(cmdArgs);
                                    }
                                    if (dragOperandFlags.Reset == true)
                                    {
                                        this.Adapter.ExecuteCommandTrigger(new string[] { "3" });
                                    }
                                    else if (dragOperandFlags.Set2 == true)
                                    {
                                        this.Adapter.ExecuteCommandTrigger(new string[] { "2" });
                                    }
                                    else if (dragOperandFlags.Negation2 == true)
                                    {
                                        this.Adapter.ExecuteCommandNegate();
                                    }
                                }
                                else if (selection.WorkObject is PELTELOR.ElreVia.NWLObject.IBoxTreeAssign) // assign its not selectable and may not be target
                                {
                                    // On an assignment, only a drop on its operand cell is
                                    // handled. Left inserts a contact before it. Right inserts an
                                    // output element. Other positions do nothing and leave
                                    // e.Effect unchanged.
                                    if (selection.TypeOfFocusedElement == (long)NWLMappedElementType.OperandCell)
                                    {
                                        if (pos == Pos.Left) // put behind; cannot be at end, because assign will be output
                                        {
                                            this.Adapter.ExecuteCommandInsertContact(new string[] { "0", stDroppedAssignExpr, pos.ToString() });
                                            if (dragOperandFlags.Reset == true)
                                            {
                                                this.Adapter.ExecuteCommandTrigger(new string[] { "3" });
                                            }
                                            else if (dragOperandFlags.Set2 == true)
                                            {
                                                this.Adapter.ExecuteCommandTrigger(new string[] { "2" });
                                            }
                                            else if (dragOperandFlags.Negation2 == true)
                                            {
                                                this.Adapter.ExecuteCommandNegate();
                                            }

                                        }
                                        else if (pos == Pos.Right)
                                        {
                                            if (dragOperandFlags.Return == true)
                                            {
                                                ExecuteCommand(Common.GUID_COMMANDINSERTRETURN, new string[] { "return", stDroppedAssignExpr, pos.ToString() });
                                            }
                                            else if (dragOperandFlags.Jump == true)
                                            {
                                                ExecuteCommand(Common.GUID_COMMANDINSERTJUMP, new string[] { "jump", stDroppedAssignExpr, pos.ToString() });
                                            }
                                            else if (dragOperandFlags.Reset == true)
                                            {
                                                ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "resetLD", stDroppedAssignExpr, pos.ToString() });
                                            }
                                            else if (dragOperandFlags.Set2 == true)
                                            {
                                                ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "setLD", stDroppedAssignExpr, pos.ToString() });
                                            }
                                            else // no reset, no set
                                            {
                                                this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "assignLD", stDroppedAssignExpr, pos.ToString() });  // not automatically, because also parallel possible => DnD decide
                                                if (dragOperandFlags.Negation2 == true)
                                                {
                                                    this.Adapter.ExecuteCommandNegate();
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No output rule matched, so the drop is refused.
                                    e.Effect = DragDropEffects.None;
                                }
                            }
                        }
                    }

                    else if (e.Data.GetDataPresent("System.String"))
                    {
                        // Plain text payload, under the "System.String" format.
                        dragInfo = e.Data.GetData("System.String");
                        if (dragInfo is String)
                        {
                            string[] tmpBoolArray = new string[selectedArgument.Count];
                            selectedArgument.CopyTo(tmpBoolArray);
                            NWLCurrentSelection selection = new NWLCurrentSelection(tmpBoolArray, 0, obj, true);

                            if (dropNWLCell != null)
                            {
                                pos = dropNWLCell.GetDropPosition(dragInfo, pNetwork);
                            }

                            // Only the first line of the trimmed text is used. For example,
                            // "xValue\r\nmore text" becomes "xValue". An empty or whitespace-only
                            // string does nothing.
                            string stDragInfo = (dragInfo as String).Trim();
                            if (!String.IsNullOrEmpty(stDragInfo))
                            {
                                // cut compiler message optional
                                int iStringEx = stDragInfo.IndexOf("\r\n");
                                if (iStringEx != -1)
                                    stDragInfo = stDragInfo.Substring(0, iStringEx);

                                // Set before processing and not changed afterwards, so every text
                                // drop reports no effect whatever happens below.
                                e.Effect = DragDropEffects.None;

                                // This branch ends the canvas update here, before any command
                                // runs, and does not call EndUpdate again.
                                this._gfxEdControl.EndUpdate();
                                IType drgType;
                                // Resolves the text to an expression and its type. When either is
                                // missing, or when the drop cell is a text cell, the expression
                                // parser path below is used instead.
                                string stDrgExpr = Common.GetVariableToDeclare(this.ProjectHandle, this.ObjectGuid, stDragInfo, out drgType);
                                if (!String.IsNullOrEmpty(stDrgExpr) && drgType != null && (!(dropCell is NWLTextCell)))
                                {
                                    // can be variable (plc prog) or function call (method) => check type
                                    if (drgType.Class == TypeClass.Userdef)
                                    {
                                        // A user-defined type inserts a box for the expression at
                                        // the start of a network, inside a box or contact operand,
                                        // or left of an operand cell. Other positions do nothing.
                                        if ((selection.WorkObject == null && pos == Pos.Begin)
                                            || (selection.WorkObject is IBoxTreeBox && pos == Pos.Inside)
                                            || (selection.WorkObject is IBoxTreeOperand && pos == Pos.Inside)
                                            || ((selection.TypeOfFocusedElement == (long)NWLMappedElementType.OperandCell) && (pos == Pos.Left)))  // start NW, inside box, inside contact operand or left contact operand
                                        {
                                            this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { drgType.ToString(), stDrgExpr, "-1", pos.ToString() });

                                        }
                                    }
                                    else if (drgType.Class == TypeClass.Bool)
                                    {
                                        // A BOOL variable becomes an assignment when dropped right
                                        // of an operand cell or above an assignment's operand.
                                        // Otherwise it becomes a contact: in series for Left,
                                        // Right or Inside, and parallel for the other positions.
                                        if ((selection.TypeOfFocusedElement == (long)NWLMappedElementType.OperandCell && pos == Pos.Right)  // right of operand
                                            || (selection.WorkObject is IOperand && selection.Parent is IBoxTreeAssign && pos == Pos.Up)) // above Assign
                                        {
                                            ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "assign", stDrgExpr, pos.ToString() });
                                        }
                                        else
                                        {
                                            string[] cmdArgs = new string[] { "0", stDrgExpr, pos.ToString() };
                                            if (pos == Pos.Left || pos == Pos.Right || pos == Pos.Inside)
                                            {
                                                this.Adapter.ExecuteCommandInsertContact(cmdArgs);
                                            }
                                            else
                                            {
                                                this.Adapter.ExecuteCommandInsertContactParallel(cmdArgs);
                                            }
                                        }
                                    }
                                    else if ((selection.TypeOfFocusedElement == (long)NWLMappedElementType.NetworkCell) && (pos == Pos.Begin))
                                    {
                                        // Any other type is accepted only at the start of a
                                        // network, where it becomes a contact.
                                        this.Adapter.ExecuteCommandInsertContact(new string[] { "0", stDrgExpr, pos.ToString() });
                                    }
                                }
                                else
                                {
                                    // The text is parsed as an expression. Only a variable,
                                    // component access or index access is accepted, and it renames
                                    // the focused element.
                                    IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(stDragInfo, false, false, false, false);
                                    IParser2 parserExpr = APEnvironment.LanguageModelMgr.CreateParser(scanner) as IParser2;
                                    if (parserExpr != null)
                                    {
                                        IExpression exp = parserExpr.ParseExpression();
                                        if (exp != null && (exp is IVariableExpression || exp is ICompoAccessExpression || exp is IIndexAccessExpression))
                                        {
                                            LList<string> tmpSelectedArgument = new LList<string>();
                                            GetSelectionAsArgument(tmpSelectedArgument, false);
                                            // The expression text is put first, ahead of the
                                            // current selection arguments, for ChangeText. When
                                            // the drop cell carries a position Tag, its text
                                            // element is selected again afterwards.
                                            tmpSelectedArgument.Insert(0, exp.ToString());
                                            this.ChangeText(tmpSelectedArgument.ToArray(), false);
                                            if ((dropCell != null) && (dropCell.Tag != null) && (dropCell.Tag is long))
                                            {
                                                Select(PositionHelper.CombinePosition(NWLElementPosition.Combine((long)dropCell.Tag, 0), (short)VariableElementType.Text), -1);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }

                    else
                    {
                        // Neither of the editor's own formats nor text matched, so the payload is
                        // read as a toolbox item.
                        dragInfo = Tools.ToolBoxItemFromDataObject(e.Data);
                        if (dropNWLCell != null)
                        {
                            pos = dropNWLCell.GetDropPosition(dragInfo, pNetwork);
                        }

                        // A network may be created here before any command runs.
                        CreateNewNetworkIfNecessary(ref selectedArgument, ref obj, dropCell, pos, dragInfo);

                        string pe = pos.ToString();

                        // order is important; first try the blackbox
                        if (dragInfo != null)
                        {
                            // The standard-specific command handler gets the first chance. The
                            // chain below runs only when it returns false.
                            if (!Tools.Singleton.MaybeExecuteStandardSpecificCommand(this, dragInfo, pe))
                            {

                                if (dragInfo == NWLToolBoxItem.Network)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTNETWORK, new string[] { pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Input)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTINPUT, new string[] { });
                                }
                                else if (dragInfo == NWLToolBoxItem.And2)
                                {
                                    // For the And2, And3, Or2, Or3, Add2 and Add3 items,
                                    // DoNotConsiderAdditionalInputs is set before the box is
                                    // inserted. The flag is cleared after the chain. In each of
                                    // these items, the third argument matches the number in the
                                    // item name.
                                    State.DoNotConsiderAdditionalInputs = true;
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "AND", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.And3)
                                {
                                    State.DoNotConsiderAdditionalInputs = true;
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "AND", "", "3", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Or2)
                                {
                                    State.DoNotConsiderAdditionalInputs = true;
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "OR", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Or3)
                                {
                                    State.DoNotConsiderAdditionalInputs = true;
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "OR", "", "3", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Xor2)
                                {
                                    // Arguments are the box name, an empty second argument and the
                                    // input count. Xor2 does not set
                                    // DoNotConsiderAdditionalInputs.
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "XOR", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Add2)
                                {
                                    State.DoNotConsiderAdditionalInputs = true;
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "ADD", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Add3)
                                {
                                    State.DoNotConsiderAdditionalInputs = true;
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "ADD", "", "3", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Sub)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SUB", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Mul)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "MUL", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Div)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "DIV", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Eq)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "EQ", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Ne)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "NE", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Lt)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "LT", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Le)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "LE", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Gt)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "GT", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Ge)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "GE", "", "2", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Rtrig)
                                {
                                    // These boxes pass "???" as the second argument and "-1" as
                                    // the third, unlike the operator boxes above, which pass an
                                    // empty string and an explicit count.
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "R_TRIG", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Ftrig)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "F_TRIG", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Rs)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "RS", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Sr)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SR", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Ton)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "TON", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Tof)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "TOF", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.LDCtu || dragInfo == NWLToolBoxItem.Ctu)
                                {
                                    // The LD and non-LD counter items insert the same box. The
                                    // same applies to the LD and non-LD move items below.
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "CTU", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.LDCtd || dragInfo == NWLToolBoxItem.Ctd)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "CTD", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.LDMove || dragInfo == NWLToolBoxItem.Move)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "MOVE", "", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Sel)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SEL", "", "3", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Mux)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "MUX", "", "3", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Not)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "NOT", "", "1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Limit)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "LIMIT", "", "3", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Assignment)
                                {
                                    // Assignment, coil, set coil, reset coil, jump and return
                                    // items insert their element with an empty expression, which
                                    // the user fills in later.
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "assign", "", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Coil)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "assignLD", "", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.CoilSet)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "setLD", "", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.CoilReset)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTASSIGN, new string[] { "resetLD", "", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Jump)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTJUMP, new string[] { "jump", "", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.Return)
                                {
                                    this.ExecuteCommand(Common.GUID_COMMANDINSERTRETURN, new string[] { "return", "", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_Antivalent)
                                {
                                    // Each SF_ item inserts a box of the same name, with the same
                                    // "???" and "-1" arguments as the timer and counter boxes.
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_Antivalent", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_EDM)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_EDM", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_EmergencyStop)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_EmergencyStop", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_EnableSwitch)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_EnableSwitch", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_Equivalent)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_Equivalent", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_ESPE)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_ESPE", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_GuardLocking)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_GuardLocking", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_GuardMonitoring)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_GuardMonitoring", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_ModeSelector)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_ModeSelector", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_MutingPar)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_MutingPar", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_MutingPar_2Sensor)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_MutingPar_2Sensor", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_MutingSeq)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_MutingSeq", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_OutControl)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_OutControl", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_SafetyRequest)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_SafetyRequest", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_TestableSafetySensor)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_TestableSafetySensor", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_TwoHandControlTypeII)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_TwoHandControlTypeII", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_TwoHandControlTypeIII)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_TwoHandControlTypeIII", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_RS)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_RS", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_SR)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_SR", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_CTD)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_CTD", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_CTUD)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_CTUD", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_CTU)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_CTU", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_TOF)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_TOF", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_TON)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_TON", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_TP)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_TP", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_F_TRIG)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_F_TRIG", "???", "-1", pe });
                                }
                                else if (dragInfo == NWLToolBoxItem.SF_R_TRIG)
                                {
                                    ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] { "SF_R_TRIG", "???", "-1", pe });
                                }
                                else
                                {
                                    // An item with no rule is refused.
                                    e.Effect = DragDropEffects.None;
                                }
                            }
                            // Cleared after the chain, including when the standard-specific
                            // handler took the drop, so later insertions start with the flag off.
                            State.DoNotConsiderAdditionalInputs = false;
                        }

                        else
                        {
                            // With no toolbox item, the payload may be a sequence statement. It is
                            // wrapped in a new network that is inserted at the current network's
                            // index.
                            ISequenceStatement flowStm = GetDragInfo(e.Data) as ISequenceStatement;
                            if (flowStm != null)
                            {
                                e.Effect = DragDropEffects.Copy;

                                // if no network, no move/copy because its useless
                                if (obj != null)
                                {

                                    string[] tmpBoolArray = new string[selectedArgument.Count];
                                    selectedArgument.CopyTo(tmpBoolArray);
                                    // Unlike the other branches, this selection is built with
                                    // false as its last argument.
                                    NWLCurrentSelection selection = new NWLCurrentSelection(tmpBoolArray, 0, obj, false);

                                    INetwork newNetwork = APEnvironment.CreateNetwork();
                                    // The statement is bound to the object GUID of _pouEditor, not
                                    // to this editor's ObjectGuid.
                                    newNetwork.SetStatement(flowStm, _pouEditor.ObjectGuid);
                                    this.PerformAction(new InsertNetworkAction(this, selection.IndexCurrentNetwork, newNetwork));
                                    this.Focus();
                                }
                            }
                            else
                            {
                                e.Effect = DragDropEffects.None;
                            }
                        }
                        // Ends the canvas update for the toolbox and sequence-statement branch.
                        // The other drop formats do not reach this call.
                        this._gfxEdControl.EndUpdate();
                    }

                }


            }
            catch (Exception ex)
            {
                // Ends any pending canvas update before the exception propagates to the caller.
                this._gfxEdControl.EndUpdate(); // do not allow unmatched begin/end update!
                throw ex;
            }
            finally
            {
                // Runs on every exit path, including the early returns and the rethrown exception.
                State.DuringDragAndDrop = false;
            }
        }
        #endregion
    }
}
