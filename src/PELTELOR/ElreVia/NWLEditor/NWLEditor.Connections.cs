/*
 * Edits the networks of the graphical editor in response to commands that arrive as argument
 * arrays. The commands insert demux elements, insert a parallel branch between two selected
 * points, and connect or disconnect operands through named split points. Each command resolves its
 * arguments into an NWLCurrentSelection and changes that selection's network object in place. It
 * then hands the whole network to PerformAction inside a ReplaceNetworkAction and moves focus with
 * Select or RestoreSelection. Demux variable ids and new split point names both come from
 * GetNextBranchCounter, so the elements created by one call share one number.
 */
#region Using directives

using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.Utilities;

using System.Diagnostics;
using System;
using System.Windows.Forms;
using Ol = PELTELOR.ElreVia.OnlineUI;

#endregion


namespace PELTELOR.ElreVia.NWLEditor
{
    public partial class NWLEditor :
        UserControl,
        PELTELOR.ElreVia.ToolBox.IHasToolBoxItems2,
        PELTELOR.ElreVia.ToolBox.IHasToolBoxItems,
        PELTELOR.ElreVia.Bookmarks.IHasBookmarks,
        PELTELOR.ElreVia.Core.Printing.IPrintableEx,
        Breakpoints.IHasModifiableBreakpoints,
        INotifyOnVisibilityChanged,
        IHasAssociatedOnlineHelpTopic,
        Core.Objects.IEditorBasedFindReplace,
        Core.Views.ISupportsMultiSelection,
        ISupportsUpdatePins,
	    Core.Objects.IEditor, INWLEditorView,
        Core.Views.IEditorView, Core.Views.IView,
        Ol.IHasOnlineMode3, Ol.IHasOnlineMode2, Ol.IHasOnlineMode,
	    ILocalizableEditor,
	    Ol.ISupportOnlineInstancePreselection
    {
        #region Network Manipulation



        #region InsertDemux

        /// <summary>
        /// arguments[0] holds the insert position, and the selection is read from arguments
        /// starting at index 1. The method returns without any change when the selection, its work
        /// object or the writable implementation object cannot be resolved.
        /// </summary>
        internal void InsertDemux(string[] arguments)
        {
            // The object fetched with false is only used to build the selection. The one fetched
            // with true below supplies the branch counter.
            INWLImplementationObject io = GetImplementationObject(false);
            Pos pos = Common.ToPosition(arguments[0]);

            if (io != null)
            {
                IBoxTreeDemux created = null;
                NWLCurrentSelection sel2 = new NWLCurrentSelection(
                    arguments, 1, io, true);

                // -1 means the arguments did not resolve to a network, so nothing is changed or
                // recorded.
                if (sel2.IndexCurrentNetwork == -1)
                {
                    return;
                }

                if (sel2.WorkObject == null)
                {
                    return;
                }

                IBoxTree focusedTree = sel2.WorkObject as IBoxTree;
                INWLItem focusedItem = sel2.WorkObject as INWLItem;
                // Parent and grandparent are captured before any edit. The branches below use them
                // with IndexInParent and IndexInParentParent to splice demux elements into the
                // existing tree.
                IBoxTree parent = sel2.Parent;
                IBoxTree parentParent = sel2.ParentParent;

                INWLImplementationObject ioW = GetImplementationObject(true);
                if (ioW == null)
                {
                    return;
                }

                // A focused element that is not a tree gets no demux and no action.
                if (focusedTree == null)
                {
                    return;
                }

                // When the focus is already on a demux, one more demux with the same VarId is
                // added as its own network item and no new counter is taken. Example: focused item
                // at index 2 of 3 items with Down gives 3, which is not less than 3, so the demux
                // is appended.
                if (focusedTree is IBoxTreeDemux)
                {
                    int currvar = (focusedTree as IBoxTreeDemux).VarId;

                    IBoxTreeDemux demuxbox = APEnvironment.CreateBoxTreeDemux();
                    demuxbox.VarId = currvar;
                    demuxbox.SetInputTree(0, null);
                    created = demuxbox;

                    if (pos == Pos.Up)
                    {
                        // Up inserts at the focused index, which pushes the focused item one row
                        // down.
                        sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem, demuxbox);
                    }
                    else if (pos == Pos.Down)
                    {
                        if (sel2.IndexNetworkItem + 1 < sel2.CurrentNetwork.NetworkItemCount)
                        {
                            sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem + 1, demuxbox);
                        }
                        else
                        {
                            sel2.CurrentNetwork.AppendTree(demuxbox);
                        }
                    }
                }
                else
                {
                    // The three demuxes share the VarId taken next. demuxbox1 is placed at the
                    // focused network item or at the top, demuxbox2 takes the focused element's
                    // place inside the tree, and demuxbox3 is appended with an empty input.
                    IBoxTreeDemux demuxbox1 = APEnvironment.CreateBoxTreeDemux();
                    IBoxTreeDemux demuxbox2 = APEnvironment.CreateBoxTreeDemux();
                    IBoxTreeDemux demuxbox3 = APEnvironment.CreateBoxTreeDemux();

                    int varnum = ioW.GetNextBranchCounter();

                    // This holds the focused network item as GetTree returns it before the edits
                    // below. Branches that replace that slot with demuxbox1 re-insert clone right
                    // after it, or append it when the slot was the last item.
                    IBoxTree clone = sel2.CurrentNetwork.GetTree(sel2.IndexNetworkItem);

                    // A single range whose parent is a non-ordinary AND box is handled first. The
                    // three excluded focus types fall through to the general cases further down.
                    BoxTreeRangeSelection rangeSelection = new BoxTreeRangeSelection(sel2);

                    if (rangeSelection.Ranges != null
                        && rangeSelection.Ranges.Count == 1
                        && sel2.TypeOfFocusedElement != 70368744177664L
                        && sel2.TypeOfFocusedElement != 35184372088832L
                        && sel2.TypeOfFocusedElement != 158329674399744L)
                    {
                        BoxTreeRange range = rangeSelection.Ranges[0];
                        IBoxTreeBox box = range.Parent as IBoxTreeBox;

                        // Focus on the left connector of the first input of a non-ordinary AND
                        // box. The demux becomes that box's first input, a terminator-fed
                        // demuxbox1 goes to the top of the network, and demuxbox3 goes to the end.
                        if (box != null && _gfxEdControl.FocusedCell is NWLNavigationConnectorCell
                            && (_gfxEdControl.FocusedCell as NWLNavigationConnectorCell).Position == Pos.Left
                            && range.EndIndex == 0 && box.BoxType.ToUpperInvariant().Trim() == "AND"
                            && (box as IBoxTreeBox4).Ordinary == false)
                        {
                            demuxbox1.VarId = varnum;

                            IBoxTreeTerminator term = APEnvironment.CreateBoxTreeTerminator();
                            term.SetInputTree(0, null);
                            demuxbox1.SetInputTree(0, term);

                            demuxbox2.VarId = varnum;
                            box.InsertInputItem(0, demuxbox2);

                            demuxbox3.VarId = varnum;
                            demuxbox3.SetInputTree(0, null);
                            // demuxbox3 is appended before demuxbox1 is inserted at 0. The append
                            // does not depend on indices, and the insert shifts every item one row
                            // down.
                            sel2.CurrentNetwork.AppendTree(demuxbox3);

                            sel2.CurrentNetwork.InsertTree(0, demuxbox1);


                            created = parent != null ? demuxbox3 : demuxbox2;

                            // This path records its own action and focus and returns, so the
                            // common tail at the end of the method is not reached twice.
                            PerformAction(new ReplaceNetworkAction(this, sel2.IndexCurrentNetwork,
                                SortSubnetworks(sel2.CurrentNetwork)));

                            if (created != null)
                            {
                                // The created demux's id is combined with the same element-part
                                // value that every demux focus in this method uses.
                                Select(PositionHelper.CombinePosition(
                                NWLElementPosition.Combine(created.Id, 123145302310912L), 0), 0);
                            }

                            return;
                        }
                        else if (box != null && box.BoxType.ToUpperInvariant().Trim() == "AND"
                            && (box as IBoxTreeBox4).Ordinary == false)
                        {
                            // The new AND box with call type OP_OR collects the inputs that lie
                            // before the cut, and box keeps the rest.
                            IBoxTreeBox subbox = APEnvironment.CreateBoxTreeBox();
                            subbox.BoxType = "AND";
                            subbox.CallType = Operator.OP_OR;
                            subbox.Instance.OperandExpr = null;


                            IBoxTree[] inputs = box.InputItemList;
                            int index = range.EndIndex;

                            // Focus on a contact, or on a right-side connector, moves the cut one
                            // input further. Example: EndIndex 1 with a contact focused gives
                            // index 2, so inputs 0 and 1 move into subbox.
                            if ((_gfxEdControl.FocusedCell) is NWLContactCell)
                            {
                                ++index;
                            }
                            else if ((_gfxEdControl.FocusedCell) is NWLNavigationConnectorCell
                                && (_gfxEdControl.FocusedCell as NWLNavigationConnectorCell).Position ==
                                Pos.Right)
                            {
                                ++index;
                            }

                            // Each pass appends inputs[i] from the array read before the loop and
                            // removes box's current first input, so the first index inputs move
                            // over in their original order.
                            for (int i = 0; i < index; ++i)
                            {
                                subbox.AppendInputItem(inputs[i]);
                                box.RemoveInputItem(0);

                            }

                            demuxbox1.VarId = varnum;
                            demuxbox1.SetInputTree(0, subbox);
                            // demuxbox1, fed by subbox, replaces the focused network item.
                            sel2.CurrentNetwork.SetTree(sel2.IndexNetworkItem, demuxbox1);

                            demuxbox2.VarId = varnum;
                            demuxbox2.SetInputTree(0, null);

                            // demuxbox2 becomes box's new first input, so box now reads the demux
                            // in front of its remaining inputs.
                            box.InsertInputItem(0, demuxbox2);

                            // With a grandparent, box is hung back into it and clone is
                            // re-inserted after the focused row. Without one, box becomes a
                            // network item of its own at the end.
                            if (parentParent != null)
                            {
                                parentParent.SetInputTree(sel2.IndexInParentParent, box);
                                if (sel2.IndexNetworkItem + 1 < sel2.CurrentNetwork.NetworkItemCount)
                                {
                                    sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem + 1, clone);
                                }
                                else
                                {
                                    sel2.CurrentNetwork.AppendTree(clone);
                                }

                            }
                            else
                            {
                                sel2.CurrentNetwork.AppendTree(box);
                            }

                            demuxbox3.VarId = varnum;
                            demuxbox3.SetInputTree(0, null);
                            sel2.CurrentNetwork.AppendTree(demuxbox3);

                            created = parentParent != null ? demuxbox3 : demuxbox2;

                            // Both the rewritten focused row and clone are normalized before the
                            // network is sorted and recorded.
                            NormalizeBoxTree(sel2.CurrentNetwork.GetTree(
                                sel2.IndexNetworkItem), false);
                            NormalizeBoxTree(clone, false);

                            PerformAction(new ReplaceNetworkAction(this, sel2.IndexCurrentNetwork,
                                SortSubnetworks(sel2.CurrentNetwork)));

                            if (created != null)
                            {
                                Select(PositionHelper.CombinePosition(
                                    NWLElementPosition.Combine(created.Id, 123145302310912L), 0), 0);
                            }

                            return;
                        }
                    }

                    // Connector focus outside the AND-range case. A terminator-fed demuxbox1 is
                    // put at the top of the network, and demuxbox2 feeds the focused element.
                    if (_gfxEdControl.FocusedCell is NWLNavigationConnectorCell)
                    {
                        demuxbox1.VarId = varnum;
                        IBoxTreeTerminator term = APEnvironment.CreateBoxTreeTerminator();
                        term.SetInputTree(0, null);
                        demuxbox1.SetInputTree(0, term);

                        demuxbox2.VarId = varnum;

                        // An operand has no input to take the demux. It is wrapped in a new AND
                        // box with OP_OR whose inputs are demuxbox2 and then the operand. That box
                        // replaces the operand in its parent, or replaces the whole network item.
                        if (focusedTree is IBoxTreeOperand)
                        {
                            IBoxTreeBox subbox = APEnvironment.CreateBoxTreeBox();
                            subbox.BoxType = "AND";
                            subbox.CallType = Operator.OP_OR;
                            subbox.Instance.OperandExpr = null;

                            subbox.AppendInputItem(demuxbox2);
                            subbox.AppendInputItem(focusedTree);

                            if (parent != null)
                            {
                                parent.SetInputTree(sel2.IndexInParent, subbox);
                            }
                            else
                            {
                                // Insert-then-remove replaces the item. The old item now sits at
                                // IndexNetworkItem + 1 after the insert.
                                sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem, subbox);
                                sel2.CurrentNetwork.RemoveNetworkItem(sel2.IndexNetworkItem + 1);
                            }

                        }
                        else
                        {
                            // Any other tree takes demuxbox2 as its input 0.
                            focusedTree.SetInputTree(0, demuxbox2);
                        }

                        demuxbox3.VarId = varnum;
                        demuxbox3.SetInputTree(0, null);
                        sel2.CurrentNetwork.AppendTree(demuxbox3);

                        // Inserting at 0 shifts every item index by one, so it is done after all
                        // index-based edits in this branch.
                        sel2.CurrentNetwork.InsertTree(0, demuxbox1);

                        created = parent != null ? demuxbox3 : demuxbox2;
                    }
                    else if (focusedTree is IBoxTreeBox || focusedTree.IsOperand() || focusedTree is IBoxTreeParallel)
                    {

                        // Boxes, operands and parallels: demuxbox1 takes over the focused network
                        // item's slot and receives a subtree as input in each of the three
                        // placements below.
                        demuxbox1.VarId = varnum;
                        sel2.CurrentNetwork.SetTree(sel2.IndexNetworkItem, demuxbox1);

                        demuxbox2.VarId = varnum;
                        demuxbox2.SetInputTree(0, null);

                        // With a parent and no brace focus, demuxbox2 replaces the focused element
                        // in its parent. demuxbox1 takes the focused element, and clone keeps the
                        // rest of the row below.
                        if (parent != null && !(_gfxEdControl.FocusedCell is NWLBraceConnectorCell))
                        {
                            parent.SetInputTree(sel2.IndexInParent, demuxbox2);

                            demuxbox1.SetInputTree(0, focusedTree);

                            if (sel2.IndexNetworkItem + 1 < sel2.CurrentNetwork.NetworkItemCount)
                            {
                                sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem + 1, clone);
                            }
                            else
                            {
                                sel2.CurrentNetwork.AppendTree(clone);
                            }

                        }
                        else if (parentParent != null && sel2.IndexInParent > 0 &&
                                _gfxEdControl.FocusedCell is NWLBraceConnectorCell)
                        {
                            // Brace focus with a grandparent and a non-first position. The whole
                            // parent moves under demuxbox1, and demuxbox2 takes the parent's slot
                            // in the grandparent.
                            parentParent.SetInputTree(sel2.IndexInParentParent, demuxbox2);

                            demuxbox1.SetInputTree(0, parent);

                            if (sel2.IndexNetworkItem + 1 < sel2.CurrentNetwork.NetworkItemCount)
                            {
                                sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem + 1, clone);
                            }
                            else
                            {
                                sel2.CurrentNetwork.AppendTree(clone);
                            }
                        }
                        else
                        {
                            // Without a usable parent, demuxbox1 wraps the focused element and
                            // demuxbox2 becomes a separate network item at the end.
                            demuxbox1.SetInputTree(0, focusedTree);

                            sel2.CurrentNetwork.AppendTree(demuxbox2);
                        }

                        demuxbox3.VarId = varnum;
                        demuxbox3.SetInputTree(0, null);
                        sel2.CurrentNetwork.AppendTree(demuxbox3);

                        // Only the row now headed by demuxbox1 is normalized here. clone is
                        // re-inserted as it stands.
                        NormalizeBoxTree(sel2.CurrentNetwork.GetTree(
                               sel2.IndexNetworkItem), false);

                        created = parent != null ? demuxbox3 : demuxbox2;
                    }
                    else if (focusedTree is IBoxTreeAssign)
                    {
                        // For an assignment, demuxbox1 takes the right-hand value and replaces the
                        // row. clone keeps the assignment with demuxbox2 as its right-hand value,
                        // and Debug.Assert checks the type only in debug builds.
                        demuxbox1.VarId = varnum;
                        demuxbox1.SetInputTree(0, (focusedTree as IBoxTreeAssign).RValue);
                        sel2.CurrentNetwork.SetTree(sel2.IndexNetworkItem, demuxbox1);

                        demuxbox2.VarId = varnum;
                        demuxbox2.SetInputTree(0, null);
                        Debug.Assert(clone is IBoxTreeAssign);
                        (clone as IBoxTreeAssign).RValue = demuxbox2;

                        if (sel2.IndexNetworkItem + 1 < sel2.CurrentNetwork.NetworkItemCount)
                        {
                            sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem + 1, clone);
                        }
                        else
                        {
                            sel2.CurrentNetwork.AppendTree(clone);
                        }

                        demuxbox3.VarId = varnum;
                        demuxbox3.SetInputTree(0, null);
                        sel2.CurrentNetwork.AppendTree(demuxbox3);

                        // The assignment case always focuses demuxbox3, whether or not a parent
                        // exists.
                        created = demuxbox3;
                    }
                    else if (focusedTree is IBoxTreeTerminator)
                    {
                        // A terminator is moved under demuxbox1, which takes over its row.
                        // demuxbox2 then stands in for it in the parent, or becomes its own item.
                        demuxbox1.VarId = varnum;
                        demuxbox1.SetInputTree(0, focusedTree);

                        sel2.CurrentNetwork.SetTree(sel2.IndexNetworkItem, demuxbox1);

                        demuxbox2.VarId = varnum;
                        demuxbox2.SetInputTree(0, null);

                        if (parent != null)
                        {
                            parent.SetInputTree(sel2.IndexInParent, demuxbox2);

                            if (sel2.IndexNetworkItem + 1 < sel2.CurrentNetwork.NetworkItemCount)
                            {
                                sel2.CurrentNetwork.InsertTree(sel2.IndexNetworkItem + 1, clone);
                            }
                            else
                            {
                                sel2.CurrentNetwork.AppendTree(clone);
                            }
                        }
                        else
                        {
                            sel2.CurrentNetwork.AppendTree(demuxbox2);
                        }

                        demuxbox3.VarId = varnum;
                        demuxbox3.SetInputTree(0, null);
                        sel2.CurrentNetwork.AppendTree(demuxbox3);

                        created = parent != null ? demuxbox3 : demuxbox2;
                    }
                }

                // Common tail: subnetworks are sorted before the network is recorded as one
                // undoable replacement, and focus then moves to the created demux.
                PerformAction(new ReplaceNetworkAction(this, sel2.IndexCurrentNetwork,
                    SortSubnetworks(sel2.CurrentNetwork)));

                if (created != null)
                {
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(
                        created.Id, 123145302310912L), 0), 0);
                }
            }
        }

        #endregion

        #region InsertParallelBranch

        /// <summary>
        /// Inserts a Parallel branch between two given boxes.
        /// </summary>
        /// <param name="selStart">Start Point.</param>
        /// <param name="selEnd">End Point.</param>
        /// <param name="position">At which position the branch should be inserted.</param>
        /// <returns>The position of the new element if successful, else -1.</returns>
        internal long InsertParallelBranch(NWLCurrentSelection selStart, NWLCurrentSelection selEnd,
            Pos position, bool bNegated)
        {
            Debug.Assert(selStart != null);
            Debug.Assert(selEnd != null);

            // The type provider is bound to the current project and object before the cutter and
            // the wiring check use it.
            INWLTypeProvider tpr = APEnvironment.CreateTypeProvider();
            tpr.Initialize(ProjectHandle, ObjectGuid);

            IBoxTree leftTree = null, middleTreeHead = null, middleTreeTail = null,
                rightTreeHead = null, rightTreeTail = null;

            // Start and end on the same tree element at the same position leave nothing to
            // enclose, so the method returns -1 without changes.
            if (selStart.WorkObject is IBoxTree && selEnd.WorkObject is IBoxTree &&
                (selStart.WorkObject as IBoxTree).Id == (selEnd.WorkObject as IBoxTree).Id
                && selStart.PositionOfFocusedElement == selEnd.PositionOfFocusedElement)
            {
                return -1;
            }

            //cut away out of network.
            TreeCutter cut = new TreeCutter(selStart, selEnd, tpr, _dmView);

            // The cutter walks the end selection's network item and splits it into a left part, a
            // middle part and a right part, each with head and tail. RightHeadConnectionIndex
            // tells which input of the right head held the middle part.
            selEnd.CurrentNetwork.GetTree(selEnd.IndexNetworkItem).Visit(cut);
            leftTree = cut.LeftTree;
            middleTreeHead = cut.MiddleTreeHead;
            middleTreeTail = cut.MiddleTreeTail;
            rightTreeHead = cut.RightTreeHead;
            rightTreeTail = cut.RightTreeTail;

            // When the right head is a wired box, an empty input is inserted at the connection
            // index, moving later inputs up by one. If the index lies past the last input, the
            // empty input is appended instead.
            if (rightTreeHead is IBoxTreeBox && tpr.Wired(rightTreeHead as IBoxTreeBox,
                (NWLObject.NWLDisplayMode)_dmView, TypeHandlingMode.LEGACY, true, null))
            {
                IBoxTreeBox bt = rightTreeHead as IBoxTreeBox;
                if (cut.RightHeadConnectionIndex < bt.InputItemList.Length)
                {
                    bt.InsertInputItem(cut.RightHeadConnectionIndex, null);
                }
                else
                {
                    bt.AppendInputItem(null);
                }
            }

            // Both ends must lie in the same network item and the cut must be valid. Otherwise -1
            // is returned and no action is recorded.
            if (selStart.IndexCurrentNetwork == selEnd.IndexCurrentNetwork &&
                selStart.IndexNetworkItem == selEnd.IndexNetworkItem && !cut.InvalidOperation)
            {
                //make new tree
                IBoxTreeParallel parallel = APEnvironment.CreateBoxTreeParallel();
                // The parallel in AND mode takes the left part as input 0. Its two branches are
                // the new contact and the middle part.
                parallel.Mode = OperationMode.AND;
                parallel.SetInputTree(0, leftTree);

                IBoxTreeOperand element = APEnvironment.CreateBoxTreeOperand();
                // The new contact is a BOOL placeholder operand "???". Its Boolean flag is set
                // only when the view is LD, and its negation follows bNegated.
                element.Operand.OperandExpr = "???";
                element.Operand.Type = "BOOL";

                if (element.Operand is IOperand2)
                {
                    (element.Operand as IOperand2).Boolean = View == NWLDisplayMode.LD;
                }

                (element.Flags as IFlags2).Negation2 = bNegated;

                // Up puts the new contact first, above the enclosed middle part. Other positions
                // put it second.
                if (position == Pos.Up)
                {
                    parallel.Append(element);
                    parallel.Append(middleTreeTail);
                }
                else
                {
                    parallel.Append(middleTreeTail);
                    parallel.Append(element);
                }
                // The parallel is placed where the middle part was cut out: inside the enclosing
                // parallel branch when there is one, otherwise under the right head, otherwise as
                // the whole network item.
                if (cut.CurrentParallelBranch != null)
                {
                    if (rightTreeTail != null)
                    {
                        rightTreeHead.SetInputTree(cut.RightHeadConnectionIndex, parallel);
                        cut.CurrentParallelBranch.Set(cut.TreeIndexOfCurrentParallelBranch, rightTreeTail);
                    }
                    else
                    {
                        cut.CurrentParallelBranch.Set(cut.TreeIndexOfCurrentParallelBranch, parallel);
                    }
                }
                else if (rightTreeHead != null)
                {
                    rightTreeHead.SetInputTree(cut.RightHeadConnectionIndex, parallel);
                    selEnd.CurrentNetwork.SetTree(selEnd.IndexNetworkItem, rightTreeTail);
                }
                else
                {
                    selEnd.CurrentNetwork.SetTree(selEnd.IndexNetworkItem, parallel);
                }

                // The edited network is checked with side-effecting checks off. On failure the
                // user gets a message, the start point is cleared and -1 is returned before
                // anything is recorded.
                INWLChecker check = APEnvironment.CreateGeneralNWLChecker();
                check.Initialize(CheckingOptions.NO_SIDEEFFECTING);
                if (!check.Check(selEnd.CurrentNetwork))
                {
                    ((IEngine)APEnvironment.Engine).MessageService.Information(Strings.NWLErrOperationFailed);
                    _startPointSel = null;
                    return -1;
                }

                // The normalized tree is written back into the item before the network is
                // recorded.
                IBoxTree normalizedTree = NormalizeBoxTree(selEnd.CurrentNetwork.GetTree(selEnd.IndexNetworkItem), false);

                selEnd.CurrentNetwork.SetTree(selEnd.IndexNetworkItem, normalizedTree);

                // Clearing the stored start point ends the two-step selection whether or not the
                // check succeeded.
                _startPointSel = null;

                PerformAction(new ReplaceNetworkAction(this, selEnd.IndexCurrentNetwork, selEnd.CurrentNetwork));

                // The returned focus position is built from the new contact's id. It is both
                // selected and returned to the caller.
                long newFocusPos = PositionHelper.CombinePosition(
                    NWLElementPosition.Combine(element.Id, 105553116266496L), 0);

                Select(newFocusPos, -1);

                return newFocusPos;
            }

            return -1;

        }

        #endregion

        #region Disconnection

        #region Disconnect

        /// <summary>
        /// Clears the connection of each selected operand that refers to a split point of the
        /// current network, then records the network and restores the previous selection.
        /// </summary>
        internal void Disconnect(string[] arguments)
        {
            INWLImplementationObject io = GetImplementationObject(false);
            if (io != null)
            {
                NWLCurrentSelection sel2 = new NWLCurrentSelection(
                    arguments, 0, io, true);

                if (sel2.IndexCurrentNetwork == -1)
                {
                    return;
                }

                for (int i = 0; i < sel2.SelectedItems.Length; ++i)
                {
                    // Only two selected-item types are considered. The operand may be selected
                    // directly or through its box tree operand.
                    if (sel2.TypeOfSelectedItems[i] == 17592186044416L ||
                        sel2.TypeOfSelectedItems[i] == 35184372088832L)
                    {
                        INWLItem item = sel2.SelectedItems[i];

                        IOperand operand = item as IOperand;
                        if (operand == null)
                        {
                            IBoxTreeOperand bOperand = item as IBoxTreeOperand;
                            if (bOperand != null)
                            {
                                operand = bOperand.Operand;
                            }
                        }

                        if (operand != null)
                        {
                            // Split points of all items are scanned, and the first one with the
                            // same expression ends the search. Example: operand "_B0003" with a
                            // split point "_B0003" becomes "???".
                            for (int j = 0; j < sel2.CurrentNetwork.NetworkItemCount; ++j)
                            {
                                IOperand split = sel2.CurrentNetwork.GetSplitPoint(j);

                                if (split != null)
                                {
                                    if (split.OperandExpr == operand.OperandExpr)
                                    {
                                        operand.OperandExpr = "???";

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Normalization runs after all operands are reset so the recorded network is
                // already tidied. RestoreSelection reuses the unchanged arguments.
                NormalizeNetwork(sel2.CurrentNetwork);

                PerformAction(new ReplaceNetworkAction(this,
                    sel2.IndexCurrentNetwork, sel2.CurrentNetwork));

                RestoreSelection(arguments);
            }
        }

        #endregion

        #region Connect

        /// <summary>
        /// Links one source to selected target operands through a named split point. The selection
        /// is read without the flag used by Disconnect and is rebuilt later around the source.
        /// </summary>
        internal void Connect(string[] arguments)
        {
            INWLImplementationObject io = GetImplementationObject(false);
            if (io != null)
            {
                NWLCurrentSelection sel2 = new NWLCurrentSelection(
                    arguments, 0, io, false);

                if (sel2.IndexCurrentNetwork == -1)
                {
                    return;
                }

                INWLItem selectedItem = null;
                int IndexNetItem = -1;
                int countOperands = 0;
                int index = -1;

                #region Make up what the user wants to do

                // The first type with a plain IOperand marks the source, and the second type
                // counts it as a target. Box tree operands always count as targets. A box is a
                // source only when it is itself a top-level network item, and then IndexNetItem
                // records that row. When several sources match, the last one wins.
                for (int i = 0; i < sel2.SelectedItems.Length; ++i)
                {
                    long type = sel2.TypeOfSelectedItems[i];
                    if (type == 17592186044416L ||
                        type == 35184372088832L)
                    {
                        INWLItem item = sel2.SelectedItems[i];

                        if (item is IOperand)
                        {
                            if (type == 17592186044416L)
                            {
                                selectedItem = item;
                                index = i;
                            }
                            else
                            {
                                countOperands++;
                            }
                        }
                        else
                        {
                            IBoxTreeOperand bOperand = item as IBoxTreeOperand;
                            if (bOperand != null && bOperand.Operand != null)
                            {
                                countOperands++;
                            }
                            else
                            {
                                IBoxTreeBox bBox = item as IBoxTreeBox;

                                if (bBox != null)
                                {
                                    for (int j = 0; j < sel2.CurrentNetwork.NetworkItemCount; ++j)
                                    {
                                        if (bBox == sel2.CurrentNetwork.GetTree(j))
                                        {
                                            IndexNetItem = j;
                                            selectedItem = item;
                                            index = i;

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // At least one source and one target are needed. Otherwise an error is shown and
                // nothing changes.
                if (selectedItem == null || countOperands == 0)
                {
                    (APEnvironment.Engine as IEngine).Frame.MessageService.Error(
                        Strings.NWLCmdErrConnect);

                    return;
                }

                // The selection is rebuilt so it focuses the source alone: the source's entry of
                // the selected elements (argument 3) is copied into slot 1 of a copy of the arguments.
                string[] tmp = new String[arguments.Length];
                arguments.CopyTo(tmp, 0);
                // Splitting with RemoveEmptyEntries ignores repeated spaces. Example: arguments[3]
                // "a  b c" with index 1 gives "b". This relies on the order of SelectedItems
                // matching these tokens.
                tmp[1] = arguments[3].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[index];

                sel2 = new NWLCurrentSelection(tmp, 0, io, true);

                IOperand newXref = null;

                // A box source feeds the link through an output operand. Each empty output slot is
                // replaced by a new operand, by inserting at i and removing the old entry at i +
                // 1, and newXref ends up as the last one created. If no slot is empty, newXref
                // stays null and the method returns.
                IBoxTreeBox box = sel2.WorkObject as IBoxTreeBox;
                if (box != null)
                {
                    IOperand[] outputs = box.Outputs.List;
                    if (outputs.Length != 0)
                    {
                        for (int i = 0; i < outputs.Length; ++i)
                        {
                            if (outputs[i] == null)
                            {
                                newXref = APEnvironment.CreateOperand();

                                box.Outputs.InsertOutputItem(i, newXref);
                                box.Outputs.RemoveOutputItem(i + 1);
                            }
                        }
                    }
                    else
                    {
                        // A box without outputs is wrapped in a new assignment whose single output
                        // is the new operand. That assignment replaces the box's row at
                        // IndexNetItem.
                        newXref = APEnvironment.CreateOperand();
                        IBoxTreeAssign ba = APEnvironment.CreateBoxTreeAssign();
                        ba.RValue = box;
                        ba.Outputs.AppendOutputItem(newXref);

                        sel2.CurrentNetwork.SetTree(IndexNetItem, ba);
                    }
                }
                else
                {
                    // An operand source is used directly as the link point.
                    newXref = sel2.WorkObject as IOperand;
                    if (newXref == null)
                        return;
                }

                if (newXref == null)
                {
                    return;
                }

                String name = null;

                // A split point after the source row that already carries the source's expression
                // is reused, so no second name is created.
                for (int i = sel2.IndexNetworkItem + 1; i < sel2.CurrentNetwork.NetworkItemCount; ++i)
                {
                    IOperand split = sel2.CurrentNetwork.GetSplitPoint(i);

                    if (split != null)
                    {
                        if (split.OperandExpr == newXref.OperandExpr)
                        {
                            name = split.OperandExpr;

                            break;
                        }
                    }
                }

                #endregion

                #region Insert splitpoint

                INWLImplementationObject ioW = GetImplementationObject(true);
                if (ioW == null)
                {
                    return;
                }

                if (name == null)
                {
                    // A new name is built from the counter: 12 gives "_B0012", since the
                    // underscore and B are literal and 0000 pads to four digits.
                    int cntr = ioW.GetNextBranchCounter();

                    name = cntr.ToString("_B0000");

                    int idxOfInsert = sel2.IndexNetworkItem + 1;

                    // The new split point goes before the first later row that already has a split
                    // point, or after the last row when none does.
                    for (; idxOfInsert < sel2.CurrentNetwork.NetworkItemCount; ++idxOfInsert)
                    {
                        if (sel2.CurrentNetwork.GetSplitPoint(idxOfInsert) != null)
                        {
                            break;
                        }
                    }

                    IOperand operand = APEnvironment.CreateOperand();
                    operand.OperandExpr = name;

                    sel2.CurrentNetwork.InsertSplitPoint(idxOfInsert, operand);

                    newXref.OperandExpr = name;
                }

                // Every selected item gets the name, including the source operand when it is
                // selected. Box tree operands are renamed through their inner operand.
                for (int i = 0; i < sel2.SelectedItems.Length; ++i)
                {
                    INWLItem item = sel2.SelectedItems[i];

                    IOperand operand = item as IOperand;
                    if (operand != null)
                    {
                        operand.OperandExpr = name;
                    }
                    else
                    {
                        IBoxTreeOperand bOperand = item as IBoxTreeOperand;
                        if (bOperand != null && bOperand.Operand != null)
                        {
                            bOperand.Operand.OperandExpr = name;
                        }
                    }
                }

                // Branches are sorted before normalization. The network is then recorded once and
                // the original selection is restored.
                SortBranches(sel2.CurrentNetwork);
                NormalizeNetwork(sel2.CurrentNetwork);

                #endregion

                PerformAction(new ReplaceNetworkAction(this,
                    sel2.IndexCurrentNetwork, sel2.CurrentNetwork));

                RestoreSelection(arguments);
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
