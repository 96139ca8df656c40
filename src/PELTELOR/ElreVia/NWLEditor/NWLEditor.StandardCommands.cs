/*
 * Runs the editor's cut, copy, delete, paste, undo and redo commands from one method that branches
 * on the command GUID. Each editing branch reads the focus into an NWLCurrentSelection and changes
 * the network tree in place. It then passes the changed network to PerformAction as a replace,
 * insert or remove action, and finally calls Select so focus lands on an element that still
 * exists. Cut is Copy followed by Delete, each reading the selection on its own. Copy writes
 * networks, IL statements, trees, in-line trees or operands to the clipboard under separate
 * formats. Paste probes those formats in a fixed order and resets or clears ids before it inserts
 * anything.
 */
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.DbObjects;
using PELTELOR.ElreVia.Core.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.MessagesPresentation;
using PELTELOR.ElreVia.Core.Messaging;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.UndoRedo;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Ed.IECProgram;
using PELTELOR.ElreVia.External;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Printing;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.References;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messaging.Data;

namespace PELTELOR.ElreVia.NWLEditor
{
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, INWLEditorView, IHasOnlineMode3, ILocalizableEditor, ISupportOnlineInstancePreselection
    {
        #region ======= ExecuteStandardCommand =======
        /// <summary>
        /// Cut recurses into Copy and Delete and returns before any selection is read, so each of
        /// those calls builds its own selection state. A GUID that matches no branch still runs the
        /// implementation lookup and, unless it is Copy, GeneralActionsBeforeCommand, then does
        /// nothing else.
        /// </summary>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Common.GUID_EDITCUT)
            {
                // Copy must come first: the clipboard has to receive the focused elements before
                // Delete removes them from the network and moves the focus elsewhere.
                ExecuteStandardCommand(Common.GUID_EDITCOPY);
                ExecuteStandardCommand(Common.GUID_EDITDELETE);
                return;
            }
            #region ======= context preselection =======
            // Copy is the only command that passes false here; every other command passes true,
            // including undo, redo and paste. When no implementation object is returned, the
            // command ends silently, with no action and no selection change.
            var impl = GetImplementationObject(commandGuid != Common.GUID_EDITCOPY);
            if (impl == null)
                return;
            // Copy leaves the network unchanged, so the pre-command actions run only for commands
            // that can modify it.
            if (commandGuid != Common.GUID_EDITCOPY)
                GeneralActionsBeforeCommand();
            // The selection is flattened into string arguments, which NWLCurrentSelection parses
            // in every branch below. The multi-box delete loop rebuilds these arguments with false
            // as the second argument instead of the true used here.
            string[] param = GetSelectionAsArgument(new LList<string>(), true);

            #endregion

            #region = Delete =
            if (commandGuid == Common.GUID_EDITDELETE)
            {
                // Delete and Paste build the selection with true as the last argument, while Copy
                // uses false. Without a current network there is nothing to delete, so the command
                // returns here, before the try block and its finally are entered.
                NWLCurrentSelection selectionState = new NWLCurrentSelection(param, 0, impl, true);
                // Holds the combined element position to focus after a deletion. The value -1
                // means no explicit target, and the Select calls then fall back to the replacement
                // tree, the parent tree or the network header position.
                long currentNetworkId = -1;
                if (selectionState.CurrentNetwork == null)
                    return;
                // Captured before any change, so the finally block can still focus this network if
                // a selection state rebuilt inside the multi-box loop reports no current network.
                long focusedNetworkId = selectionState.CurrentNetwork.Id;
                try
                {
                    // In the safety editor a focused box (e.g. SF_EmergencyStop) is removed as a whole network item
                    // and the network itself is selected afterwards.
                    if (Ad.IsSafetyEditor && selectionState.TypeOfFocusedElement == NWLElementPosition.Box)
                    {
                        // The item index comes from the selection's top-level position, so any
                        // nested position inside the box is ignored. The whole item is removed and
                        // the network is then recorded as replaced, giving a single replace
                        // action.
                        selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                        PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                        Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selectionState.CurrentNetwork.Id, 0), 0), -1);
                        return;
                    }
                    // Title, comment and label cells have no work object. Deleting there only
                    // clears the focused cell's text; this branch calls PerformAction nowhere, and
                    // it then focuses the network header position built from the network id and
                    // element 0.
                    if (selectionState.WorkObject == null && (selectionState.TypeOfFocusedElement == NWLElementPosition.NetworkTitle
                       || selectionState.TypeOfFocusedElement == NWLElementPosition.Comment
                       || selectionState.TypeOfFocusedElement == NWLElementPosition.NetworkLabel))
                    {
                        if (_gfxEdControl.FocusedCell != null)
                            _gfxEdControl.FocusedCell.Text = "";
                        Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selectionState.CurrentNetwork.Id, 0), 0), -1);
                        return;
                    }
                    // A demultiplexer is removed as a complete top-level network item. The network
                    // is normalized before ReplaceNetworkAction is constructed, so the action
                    // receives the network in its normalized form.
                    if (selectionState.WorkObject is IBoxTreeDemux)
                    {
                        selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                        NormalizeNetwork(selectionState.CurrentNetwork);
                        PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                        // GetTopLevelTreeAfterDelete receives the index the removed item had. A
                        // null result sends the focus to the network header; otherwise the focus
                        // goes to the returned tree's element position.
                        IBoxTree parent = GetTopLevelTreeAfterDelete(selectionState.CurrentNetwork, selectionState.IndexNetworkItem);
                        if (parent != null)
                            Select(PositionHelper.CombinePosition(Common.GetElementPos(parent, _dmView), 0), -1);
                        else
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selectionState.CurrentNetwork.Id, 0), 0), -1);
                        return;
                    }
                    // With the operand-out connector focused, the whole top-level item is deleted.
                    // Focus then goes to the output connector of the tree that
                    // GetTopLevelTreeAfterDelete returns, not to that tree's box position.
                    if (selectionState.TypeOfFocusedElement == NWLElementPosition.OperandOutConnector)
                    {
                        selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                        NormalizeNetwork(selectionState.CurrentNetwork);
                        PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                        IBoxTree parent = GetTopLevelTreeAfterDelete(selectionState.CurrentNetwork, selectionState.IndexNetworkItem);
                        if (parent != null)
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(parent.Id, NWLElementPosition.OperandOutConnector), 0), -1);
                        else
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selectionState.CurrentNetwork.Id, 0), 0), -1);
                        return;
                    }
                    // No work object together with a valid network index means the network header
                    // is focused. Every network whose id appears among the selected items is
                    // removed, which covers a selection of several headers.
                    if ((selectionState.WorkObject == null) && (selectionState.IndexCurrentNetwork != -1))
                    {
                        #region = delete selected network(s) in networkheader =
                        INetwork[] nwList = impl.NetworkList;
                        int index = -1;
                        LList<int> indexList = new LList<int>();
                        // The scan runs over the networks in list order, so index becomes the
                        // lowest matching network index and indexList is built in ascending order.
                        // The inner loop walks the selection backwards, but it only compares ids,
                        // so that order does not affect the result.
                        for (int i = 0; i < nwList.Length; i++)
                        {
                            INetwork nw = nwList[i];
                            for (int j = selectionState.SelectedItems.Length - 1; j >= 0; j--)
                            {
                                if (nw.Id == selectionState.SelectedItems[j].Id)
                                {
                                    // The stored range start point refers to a network that is
                                    // about to be removed, so it is dropped.
                                    if (_startPointSel != null && _startPointSel.CurrentNetwork.Id == nw.Id)
                                        _startPointSel = null;
                                    
                                    if (index == -1) index = i;
                                    indexList.Add(i);
                                }
                            }
                        }
                        // If no selected id matched any network, nothing is removed, but the focus
                        // target still falls back to the current network index.
                        if (index == -1) index = selectionState.IndexCurrentNetwork;
                        // All matched networks go through one RemoveMultipleNetworksAction rather
                        // than one action per network. An empty list creates no action at all.
                        if (indexList.Count > 0)
                            PerformAction(new RemoveMultipleNetworksAction(this, indexList));
                        
                        // The implementation object is read again after the removal so that the
                        // count below reflects only the networks that remain.
                        impl = GetImplementationObject(true);
                        int nwlCount = impl.NetworkList.Length;
                        // Clamps the focus index to the remaining networks. With 5 networks and
                        // indices 3 and 4 removed, index 3 is not below the new count of 3 and
                        // becomes 2, the new last network. If every network is removed, the count
                        // is 0, index becomes -1 and nothing is selected.
                        if (index >= nwlCount)
                            index = nwlCount - 1;
                        long nextNetworkId = -1;
                        if (index >= 0)
                            nextNetworkId = impl.GetNetwork(index).Id;

                        if (nextNetworkId != -1)
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(nextNetworkId, 0), 0), -1);
                        #endregion
                        return;
                    }
                    // When the network is shown as IL lines, delete removes the selected IL
                    // statements instead of any graphical element. This branch does not return, so
                    // the finally block still runs afterwards.
                    if (selectionState.WorkObject != null && selectionState.CurrentNetwork is INetworkWithIL && ((INetworkWithIL)selectionState.CurrentNetwork).ILActive)
                    {
                        #region = delete IL Statement(s) =
                        INetworkWithIL currentNWIL = selectionState.CurrentNetwork as INetworkWithIL;
                        int[] selectedIndices = GetILStatementSelection(currentNWIL);
                        if (selectedIndices.Length != 0)
                        {
                            int firstIndex = selectionState.IndexInParent;
                            // Removing from the highest index down leaves the lower indices still
                            // in the array pointing at the same lines, provided the selected
                            // indices are in ascending order.
                            for (int idx = selectedIndices.Length - 1; idx >= 0; idx--)
                            {
                                if (selectedIndices[idx] < firstIndex)
                                    firstIndex--;
                                currentNWIL.RemoveILLine(selectedIndices[idx]);
                            }
                            PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                            // Focus stays in the IL view on the line at firstIndex if that line
                            // still exists. Otherwise the last line is chosen, but only when more
                            // than one line remains.
                            if (currentNWIL.ILLineCount > firstIndex)
                                SelectILLine(selectionState.IndexCurrentNetwork, currentNWIL.GetILLine(firstIndex).Id, true);
                            else
                                if(currentNWIL.ILLineCount > 1)
                                    SelectILLine(selectionState.IndexCurrentNetwork, currentNWIL.GetILLine(currentNWIL.ILLineCount - 1).Id, true);
                        }
                        #endregion
                    }
                    else if (selectionState.IndexCurrentNetwork != -1)
                    {
                        #region = - delete selected box tree range -
                        // BoxTreeRangeSelection describes the selection as ranges, each with a
                        // parent and a start and end index. Only a single range whose parent is an
                        // AND or OR box is handled in this block.
                        BoxTreeRangeSelection sel_range = new BoxTreeRangeSelection(selectionState);
                        if (sel_range.Ranges?.Count == 1)
                        {
                            BoxTreeRange r = sel_range.Ranges[0];
                            IBoxTreeBox bOperandRange = r.Parent as IBoxTreeBox;
                            if (bOperandRange != null)
                            {
                                string sType = bOperandRange.BoxType.ToUpperInvariant().Trim();

                                // EndIndex > StartIndex requires at least two selected inputs; a
                                // single input falls through to the element deletion below. Inputs
                                // are removed from EndIndex down to StartIndex, for example 3, 2,
                                // 1, so each removal leaves the lower indices still to be removed
                                // unchanged.
                                if (sType == "AND" || sType == "OR")
                                {
                                    if (r.StartIndex >= 0 && r.EndIndex > r.StartIndex)
                                    {
                                        for (int i = r.EndIndex; i >= r.StartIndex; i--)
                                            bOperandRange.RemoveInputItem(i);
                                        // When NormalizeBoxTree returns null for the shortened
                                        // tree, the whole network item is removed before the
                                        // network is normalized and recorded as replaced. No
                                        // Select follows in this path, so the finally block sets
                                        // the focus when no cell is selected.
                                        if (NormalizeBoxTree(selectionState.CurrentNetwork.GetTree(selectionState.IndexNetworkItem)) == null)
                                            selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                                        NormalizeNetwork(selectionState.CurrentNetwork);
                                        PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                                        return;
                                    }
                                }
                            }
                        }
                        #endregion

                        #region = - delete element -
                        if (selectionState.WorkObject is IOperand)
                        {
                            if (selectionState.TypeOfFocusedElement == NWLElementPosition.Comment || selectionState.TypeOfFocusedElement == NWLElementPosition.Text)
                            {
                                // Only an editable text cell is cleared; a read-only cell is left
                                // as it is. In both cases the command ends without a network
                                // action.
                                if (_gfxEdControl.FocusedCell is NWLTextCell && (_gfxEdControl.FocusedCell as NWLTextCell).Editable)
                                {
                                    // The syntax chunks describe the old text; painting them over the empty text fails.
                                    (_gfxEdControl.FocusedCell as NWLTextCell).Chunks = null;
                                    _gfxEdControl.FocusedCell.Text = "";
                                }
                                return;
                            }
                            IOperand workOperand = selectionState.WorkObject as IOperand;
                            #region = - assign -
                            // Outputs are scanned from last to first, so removing output i never
                            // shifts an output that is still to be examined. Each inner break ends
                            // the search for that one output, and the outer loop then continues
                            // with the next lower output.
                            IBoxTreeAssign boxAssign = selectionState.Parent as IBoxTreeAssign;
                            if (boxAssign != null)
                            {
                                for (int i = boxAssign.Outputs.List.Length - 1; i >= 0; i--)
                                {
                                    IOperand ok = boxAssign.Outputs.List[i];
                                    for (int j = 0; j < selectionState.SelectedItems.Length; j++)
                                    {
                                        if (selectionState.SelectedItems[j].Id == ok.Id)
                                        {
                                            // With more than one output, only the matching output
                                            // is removed. Example with outputs [a, b, c]: deleting
                                            // b (i = 1) leaves [a, c], and focus moves to c at
                                            // index 1. Deleting c (i = 2) leaves [a, b]; index 2
                                            // is past the end, so focus goes to the new last
                                            // output b. LD focuses the Box position, other views
                                            // focus OperandOut.
                                            if (boxAssign.Outputs.List.Length > 1)
                                            {
                                                boxAssign.Outputs.RemoveOutputItem(i);
                                                if (i < boxAssign.Outputs.List.Length)
                                                {
                                                    currentNetworkId = NWLElementPosition.Combine(boxAssign.Outputs.List[i].Id, _dmView == NWLDisplayMode.LD ? NWLElementPosition.Box : NWLElementPosition.OperandOut);
                                                    break;
                                                }
                                                currentNetworkId = NWLElementPosition.Combine(boxAssign.Outputs.List[boxAssign.Outputs.List.Length - 1].Id, _dmView == NWLDisplayMode.LD ? NWLElementPosition.Box : NWLElementPosition.OperandOut);
                                                break;
                                            }
                                            // Deleting the last remaining output removes the
                                            // assignment itself. Its right-hand tree takes its
                                            // place in the grandparent, or at the top level it is
                                            // inserted before the assignment. That insertion
                                            // pushes the assignment to IndexNetworkItem + 1, where
                                            // it is then removed.
                                            if (selectionState.ParentParent != null)
                                            {
                                                selectionState.ParentParent.SetInputTree(selectionState.IndexInParentParent, boxAssign.RValue);
                                                currentNetworkId = Common.GetVisibleElementOfTree(ProjectHandle, ObjectGuid, _dmView, selectionState.ParentParent, -1, true, true, false);
                                            }
                                            else
                                            {
                                                selectionState.CurrentNetwork.InsertTree(selectionState.IndexNetworkItem, boxAssign.RValue);
                                                selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem + 1);
                                                currentNetworkId = Common.GetVisibleElementOfTree(ProjectHandle, ObjectGuid, _dmView, boxAssign.RValue, -1, true, true, false);
                                            }
                                            break;
                                        }
                                    }
                                }
                                NormalizeNetwork(selectionState.CurrentNetwork);
                                PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                                if (currentNetworkId != -1)
                                    Select(PositionHelper.CombinePosition(currentNetworkId, 0), -1);
                                return;
                            }

                            #endregion
                            #region = - assign operator/function parameter/input in box -
                            IBoxTreeBox boxOperand = selectionState.Parent as IBoxTreeBox;
                            if (boxOperand != null)
                            {
                                // With the operand text focused, the operand stays in place, but
                                // its expression, comment, symbol comment and address are blanked.
                                // IOperand5 operands are cleared through TheSymbolComment and
                                // TheAddress, all others through SymbolComment and Address.
                                if (selectionState.TypeOfFocusedElement == NWLElementPosition.Text)
                                {
                                    workOperand.OperandExpr = String.Empty;
                                    IOperand5 op5 = workOperand as IOperand5;
                                    if (op5 != null)
                                    {
                                        string tmp;
                                        op5.TheSymbolComment = op5.Comment = tmp = String.Empty;
                                        op5.TheAddress = tmp;
                                    }
                                    else
                                    {
                                        string tmp;
                                        workOperand.SymbolComment = workOperand.Comment = tmp = String.Empty;
                                        workOperand.Address = tmp;
                                    }
                                    PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(workOperand.Id, 0), 0), -1);
                                    return;
                                }
                                // Otherwise the output operand at IndexInParent is removed,
                                // together with the output parameter name at the same index when
                                // the box has one. In LD view the tree is then normalized before
                                // the network is.
                                if (boxOperand.Outputs.List.Length > selectionState.IndexInParent)
                                {
                                    boxOperand.Outputs.RemoveOutputItem(selectionState.IndexInParent);
                                    if (boxOperand.OutputParams.Names.Length > selectionState.IndexInParent)
                                        boxOperand.OutputParams.RemoveParam(selectionState.IndexInParent);
                                    if (_dmView == NWLDisplayMode.LD)
                                        NormalizeBoxTree(selectionState.CurrentNetwork.GetTree(selectionState.IndexNetworkItem));
                                    NormalizeNetwork(selectionState.CurrentNetwork);
                                    PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));

                                    int nextpos;
                                    // Choosing the focus after the removal: with outputs [o0, o1,
                                    // o2], deleting o1 leaves [o0, o2] and nextpos 1 selects o2.
                                    // Deleting o2 also gives nextpos 1, the new last output. A
                                    // nextpos of 0 (deleting o0) or -1 (no output left) focuses
                                    // the box itself through GetElementPos.
                                    if (selectionState.IndexInParent < boxOperand.Outputs.List.Length)
                                        nextpos = selectionState.IndexInParent;
                                    else
                                        nextpos = boxOperand.Outputs.List.Length - 1;

                                    if (nextpos > 0 && boxOperand.Outputs.List[nextpos] != null)
                                        currentNetworkId = NWLElementPosition.Combine(boxOperand.Outputs.List[nextpos].Id, NWLElementPosition.OperandOut);
                                    else
                                        currentNetworkId = Common.GetElementPos(boxOperand, _dmView);
                                    Select(PositionHelper.CombinePosition(currentNetworkId, 0), -1);
                                    return;
                                }
                            }
                            #endregion
                        }
                        #endregion

                        //split and delete
                        if (selectionState.WorkObject is IBoxTreeBox)
                        {
                            // Collects the item ids of every selected box cell, with the focused
                            // cell's id inserted first so the loop starts with the focused box.
                            // The work object's own id is appended if no selected cell reported
                            // it.
                            IList<long> selectedItems = new LList<long>();
                            if (_gfxEdControl.SelectedCells.Count > 0)
                            {
                                foreach (GfxCell c in _gfxEdControl.SelectedCells)
                                {
                                    if (c is NWLBoxCell)
                                    {
                                        long id = ((NWLBoxCell)c).GetItemId;
                                        if (c.Focused)
                                            selectedItems.Insert(0, id);
                                        else
                                            selectedItems.Add(id);
                                    }
                                }
                            }
                            long currentItemId = ((IBoxTreeBox)selectionState.WorkObject).Id;
                            if (!selectedItems.Contains(currentItemId))
                                selectedItems.Add(currentItemId);
                            
                            // as only selected boxes must be deleted it is necessary to determine the selection again after the last action
                            _gfxEdControl.BeginUpdate();
                            // The compound action groups every box removal made by this loop. It
                            // is ended in the finally block, so early returns and exceptions
                            // caught below still close it, together with EndUpdate on the
                            // graphical control.
                            _undoMgr?.BeginCompoundAction("Multipe Box Deletion");
                            try
                            {
                                for (int indx = 0; indx < selectedItems.Count; indx++)
                                {
                                    // For the second and later boxes, the implementation and the
                                    // selection are rebuilt from the editor state. The Select call
                                    // at the end of the previous iteration moved the focus to this
                                    // box, so the rebuilt selection describes it.
                                    if (indx > 0)
                                    {
                                        impl = GetImplementationObject(true);
                                        selectionState = new NWLCurrentSelection(GetSelectionAsArgument(new LList<string>(), false), 0, impl, true);
                                    }
                                    // A selected id that no longer resolves to a box in the
                                    // current network is skipped. The loop still moves the focus
                                    // on to the next id.
                                    IBoxTreeBox currentBox = selectionState.CurrentNetwork.GetItemById(selectedItems[indx]) as IBoxTreeBox;
                                    if (currentBox != null)
                                    {
                                        // With a text cell focused, only its text is cleared. The
                                        // return leaves the loop, and the finally block still ends
                                        // the compound action and the update.
                                        if (selectionState.TypeOfFocusedElement == NWLElementPosition.Text)
                                        {
                                            _gfxEdControl.FocusedCell.Text = "";
                                            return;
                                        }
                                        // mainInp is the index of the box's main input as reported
                                        // by the Adapter. The branches below use that input to
                                        // fill the place the box leaves behind.
                                        int mainInp = Adapter.MainInput(currentBox);
                                        IBoxTree improvedInsert = null;
                                        // No parent means the box is the whole network item at
                                        // IndexNetworkItem.
                                        if (selectionState.Parent == null)
                                        {
                                            if (currentBox.InputItemList.Length > mainInp && selectionState.TypeOfFocusedElement == NWLElementPosition.Box)
                                            {// delete first input (without splitting)
                                                // SmartDelete returns the number of input/output
                                                // pairs to turn into separate assignments. Example:
                                                // a box at item 3 with a result of 2 gets
                                                // assignments inp[0] to outp[0] and inp[1] to
                                                // outp[1] inserted at 4 and 5. The box at 3 is then
                                                // removed, so the assignments move to 3 and 4. Pairs
                                                // with a null input or a null output are skipped.
                                                int nrToMove = Adapter.SmartDelete(currentBox);
                                                if (nrToMove > 0 && selectionState.IndexNetworkItem < selectionState.CurrentNetwork.NetworkItemCount - 1)
                                                {
                                                    IBoxTree[] inp = currentBox.InputItemList;
                                                    IOperand[] outp = currentBox.Outputs.List;
                                                    for (int i = 0; i < nrToMove && i < inp.Length && i < outp.Length; i++)
                                                    {
                                                        if (inp[i] != null && outp[i] != null)
                                                        {
                                                            IBoxTreeAssign newOutAss = APEnvironment.CreateBoxTreeAssign();
                                                            IOperand nOper = APEnvironment.CreateOperand();

                                                            newOutAss.RValue = inp[i];
                                                            newOutAss.Outputs.AppendOutputItem(outp[i]);
                                                            selectionState.CurrentNetwork.InsertTree(
                                                               selectionState.IndexNetworkItem + i + 1, newOutAss);
                                                        }
                                                    }
                                                    selectionState.CurrentNetwork.RemoveNetworkItem(
                                                                            selectionState.IndexNetworkItem);
                                                }
                                                else if (currentBox.InputItemList[mainInp] is IBoxTreeOperand &&
                                                         string.IsNullOrEmpty(((IBoxTreeOperand)currentBox.InputItemList[mainInp]).Operand.OperandExpr))
                                                {
                                                    // A main input that is an operand with no expression
                                                    // holds no content, so the whole item is removed.
                                                    // Otherwise the item is replaced by its main input,
                                                    // taken from MainInputIndex when the box is an
                                                    // IBoxTreeBox7 with that index set.
                                                    selectionState.CurrentNetwork.RemoveNetworkItem(
                                                            selectionState.IndexNetworkItem);
                                                }
                                                else
                                                    selectionState.CurrentNetwork.SetTree(selectionState.IndexNetworkItem,
                                                               currentBox is IBoxTreeBox7 && ((IBoxTreeBox7)currentBox).MainInputIndex != null
                                                                  ? currentBox.InputItemList[((IBoxTreeBox7)currentBox).MainInputIndex.Value]
                                                                  : currentBox.InputItemList[mainInp]);
                                            }
                                            else if(selectionState.TypeOfFocusedElement == NWLElementPosition.Box)
                                            {
                                                // The box is focused but has no input at mainInp, so
                                                // there is nothing to move into its place and the
                                                // item is removed.
                                                selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                                            }
                                            else
                                            {
                                                // Another part of the box is focused. The first null
                                                // output and its parameter name are removed. If the
                                                // box has no outputs at all, the item is removed. If
                                                // every output is non-null, nothing changes.
                                                IOperand[] outp = currentBox.Outputs.List;
                                                if (outp.Length > 0)
                                                {
                                                    for (int i = 0; i < outp.Length; i++)
                                                    {
                                                        if (outp[i] == null)
                                                        {
                                                            currentBox.Outputs.RemoveOutputItem(i);
                                                            if (currentBox.OutputParams.Names.Length > i)
                                                                currentBox.OutputParams.RemoveParam(i);
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                    selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                                            }
                                            // The tree now found at the position of the removed
                                            // item becomes the focus target. A null result makes
                                            // the focus fall back to the network header.
                                            improvedInsert = GetTopLevelTreeAfterDelete(selectionState.CurrentNetwork, selectionState.IndexNetworkItem);
                                        }
                                        else
                                        {
                                            // Inside a parallel branch, the removal is handed to
                                            // RemoveElementInParallelBranch. The return skips the
                                            // normalize, PerformAction and Select steps that
                                            // follow, but the finally block still runs.
                                            if (selectionState.Parent is IBoxTreeParallel && selectionState.IndexInParent >= 0)
                                            {
                                                RemoveElementInParallelBranch(selectionState);
                                                return;
                                            }
                                            // A nested box with a main input and box focus is
                                            // replaced in its parent by that main input. When the
                                            // main input is an operand and State.KeepInputOperand
                                            // is set, a new empty operand is used instead. In both
                                            // cases improvedInsert still refers to the original
                                            // main input.
                                            if (currentBox.InputItemList.Length > mainInp && selectionState.TypeOfFocusedElement == NWLElementPosition.Box)
                                            {
                                                if (currentBox.InputItemList[mainInp] is IBoxTreeOperand && State.KeepInputOperand)
                                                    selectionState.Parent.SetInputTree(selectionState.IndexInParent, APEnvironment.CreateBoxTreeOperand());
                                                else
                                                    selectionState.Parent.SetInputTree(selectionState.IndexInParent, currentBox.InputItemList[mainInp]);
                                                improvedInsert = currentBox.InputItemList[mainInp];
                                                // Only a box parent gets its inputs checked for an
                                                // empty pin after the replacement.
                                                if (selectionState.Parent is IBoxTreeBox)
                                                    CheckInputsForEmptyPin((IBoxTreeBox)selectionState.Parent);
                                                currentNetworkId = Common.GetVisibleElementOfTree(ProjectHandle, ObjectGuid, _dmView, currentBox.InputItemList[mainInp], -1, true, true, false);
                                            }
                                            else if (!Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(currentBox.Id))
                                            {
                                                IBoxTreeOperand newOperand = APEnvironment.CreateBoxTreeOperand();
                                                newOperand.Operand.OperandExpr = "???";
                                                improvedInsert = newOperand;
                                                selectionState.Parent.SetInputTree(selectionState.IndexInParent, newOperand);
                                            }
                                            else// remove branch
                                            {
                                                // Otherwise the box belongs to a branch. Its slot in
                                                // the parent gets a new empty operand, and the
                                                // network items collected as sources for this item
                                                // are removed. Sorting and then reversing the
                                                // indices, for example [5, 2, 7] into [7, 5, 2],
                                                // keeps every remaining index valid while items are
                                                // removed.
                                                BranchExplorer b = new BranchExplorer(selectionState.CurrentNetwork);
                                                LDictionary<int, BranchInformation> dict = b.Branches;
                                                LList<int> indices = new LList<int>();
                                                if (dict != null)
                                                    SubnetworksHelper.CollectSources(dict, selectionState.IndexNetworkItem, indices);
                                                IBoxTreeOperand newOperand = APEnvironment.CreateBoxTreeOperand();
                                                improvedInsert = newOperand;
                                                selectionState.Parent.SetInputTree(selectionState.IndexInParent, newOperand);
                                                indices.Sort();
                                                indices.Reverse();
                                                foreach (int i in indices)
                                                    selectionState.CurrentNetwork.RemoveNetworkItem(i);
                                            }
                                        }
                                        // NormalizeBoxTree runs only in LD view and only if
                                        // IndexNetworkItem still names an existing item, since the
                                        // removals above can shorten the network.
                                        if (_dmView == NWLDisplayMode.LD && selectionState.IndexNetworkItem != -1 && selectionState.IndexNetworkItem < selectionState.CurrentNetwork.NetworkItemCount)
                                            NormalizeBoxTree(selectionState.CurrentNetwork.GetTree(selectionState.IndexNetworkItem));
                                        NormalizeNetwork(selectionState.CurrentNetwork);
                                        PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                                        // A currentNetworkId set by the main-input replacement
                                        // takes precedence over the element position of
                                        // improvedInsert. When there is no replacement tree, the
                                        // network header is focused.
                                        if (improvedInsert != null)
                                        {
                                            if (currentNetworkId != -1)
                                                Select(currentNetworkId, -1);
                                            else
                                                Select(PositionHelper.CombinePosition(Common.GetElementPos(improvedInsert, _dmView), 0), -1);
                                        }
                                        else
                                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selectionState.CurrentNetwork.Id, 0), 0), -1);
                                    }
                                    // Moves the editor focus to the next selected box so that the
                                    // selection rebuilt at the start of the next iteration
                                    // describes it. This call passes 1 as the second argument,
                                    // where the other Select calls pass -1.
                                    if(indx < selectedItems.Count-1)
                                    {
                                        long nextObjectId = selectedItems[indx + 1];
                                        Select(NWLElementPosition.Combine(nextObjectId, NWLElementPosition.Box), 1);
                                    }
                                }
                            }
                            catch
                            {}
                            finally
                            {
                                _undoMgr?.EndCompoundAction();
                                _gfxEdControl.EndUpdate();
                            }
                        }
                        else if (selectionState.WorkObject is IBoxTreeAssign)
                        {
                            // A top-level assignment is removed as a whole item. A nested
                            // assignment is replaced in its parent by its right-hand tree, so the
                            // value it computed keeps feeding the parent.
                            IBoxTreeAssign asgnbox = selectionState.WorkObject as IBoxTreeAssign;
                            IBoxTree parent = null;
                            if (selectionState.Parent == null && selectionState.IndexNetworkItem != -1)
                            {
                                selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                                parent = GetTopLevelTreeAfterDelete(selectionState.CurrentNetwork, selectionState.IndexNetworkItem);
                            }
                            else if (selectionState.Parent != null)
                            {
                                selectionState.Parent.SetInputTree(selectionState.IndexInParent, asgnbox.RValue);
                                parent = asgnbox.RValue;
                            }
                            if (_dmView == NWLDisplayMode.LD && selectionState.IndexNetworkItem != -1 && selectionState.IndexNetworkItem < selectionState.CurrentNetwork.NetworkItemCount)
                                NormalizeBoxTree(selectionState.CurrentNetwork.GetTree(selectionState.IndexNetworkItem));
                            NormalizeNetwork(selectionState.CurrentNetwork);
                            PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                            if (parent != null)
                                Select(PositionHelper.CombinePosition(Common.GetElementPos(parent, _dmView), 0), -1);
                            else
                                Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selectionState.CurrentNetwork.Id, 0), 0), -1);
                        }
                        else if (selectionState.WorkObject is IBoxTreeOperand)
                        {
                            IBoxTreeOperand oper = selectionState.WorkObject as IBoxTreeOperand;
                            // minPins adds one input that the deletion must not take from the box.
                            // It becomes 1 when Common.GetEnByPropertyOrParam returns true for the
                            // parent box.
                            int minPins = 0;
                            if (selectionState.Parent != null)
                            {
                                switch (selectionState.Parent)
                                {
                                    case IBoxTreeBox2 parentBox:
                                    {
                                        string parentType = parentBox.BoxType.ToUpperInvariant().Trim();
                                        if (Common.GetEnByPropertyOrParam(parentBox))
                                            minPins = 1;
                                        // An operand at input 0 of such a box, or a box-focused
                                        // operand under a box that is not AND or OR, is swapped
                                        // for a terminator instead of having its pin removed. The
                                        // parent's input count stays the same.
                                        if ((selectionState.IndexInParent == 0 && minPins == 1)
                                            || (selectionState.TypeOfFocusedElement == NWLElementPosition.Box && parentType != "AND" && parentType != "OR"))
                                        {
                                            IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator();
                                            terminator.SetInputTree(0, null);
                                            parentBox.SetInputTree(selectionState.IndexInParent, terminator);
                                            PerformAction(
                                                new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork,
                                                    selectionState.CurrentNetwork));
                                            Select(PositionHelper.CombinePosition(
                                                    NWLElementPosition.Combine(terminator.Id, 0), 0),
                                                -1);
                                        }
                                        else if (selectionState.TypeOfFocusedElement == NWLElementPosition.Text)
                                        {
                                            // With the text focused, the operand's expression,
                                            // comment, symbol comment and address are cleared in
                                            // the same way as for box outputs above.
                                            // Adapter.SetItemSafe is then called with false before
                                            // the replace action.
                                            oper.Operand.OperandExpr = String.Empty;
                                            IOperand5 op5 = oper.Operand as IOperand5;
                                            if (op5 != null)
                                            {
                                                string tmp;
                                                op5.TheSymbolComment =
                                                    oper.Operand.Comment = tmp = String.Empty;
                                                op5.TheAddress = tmp;
                                            }
                                            else
                                            {
                                                string tmp;
                                                oper.Operand.SymbolComment =
                                                    oper.Operand.Comment = tmp = String.Empty;
                                                oper.Operand.Address = tmp;
                                            }

                                            Adapter.SetItemSafe(oper, false);
                                            PerformAction(
                                                new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork,
                                                    selectionState.CurrentNetwork));
                                            Select(PositionHelper.CombinePosition(
                                                    NWLElementPosition.Combine(oper.Operand.Id, 0), 0),
                                                -1);
                                        }
                                        else if (oper != null &&
                                                 parentBox.InputItemList.Length > parentBox.MinInputPinCount + minPins)
                                        {
                                            // delete box input item
                                            long op = RemoveBoxInput(parentBox, selectionState.IndexInParent);
                                            // An input pin is removed only while the box keeps
                                            // more than MinInputPinCount + minPins inputs. With a
                                            // minimum of 2 and minPins 1, a box with 4 inputs
                                            // loses one, but a box with 3 does not. RemoveBoxInput
                                            // returns the position that receives the focus.
                                            if (_dmView == NWLDisplayMode.LD && selectionState.IndexNetworkItem != -1)
                                                NormalizeBoxTree(
                                                    selectionState.CurrentNetwork.GetTree(selectionState.IndexNetworkItem));
                                            NormalizeNetwork(selectionState.CurrentNetwork);
                                            PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork,
                                                selectionState.CurrentNetwork));
                                            Select(PositionHelper.CombinePosition(op, 0), -1);
                                        }
                                        else if (oper != null && parentBox.InputItemList.Length == 2 &&
                                                 (parentType == "AND" || parentType == "OR"))
                                        {
                                            // An AND or OR with exactly two inputs collapses into
                                            // its other input: 1 - IndexInParent turns 0 into 1
                                            // and 1 into 0. The remaining input takes the box's
                                            // place in the grandparent, or becomes the network
                                            // item itself.
                                            int otherInputIndex = 1 - selectionState.IndexInParent;
                                            IBoxTree remain = parentBox.InputItemList[otherInputIndex];
                                            if (selectionState.ParentParent != null)
                                            {
                                                if (selectionState.ParentParent is IBoxTreeParallel)
                                                {
                                                    // A parallel grandparent with index -1 receives the
                                                    // remaining input as input 0; any other index is set
                                                    // through Set.
                                                    int idxI = selectionState.IndexInParentParent;
                                                    if (idxI == -1)
                                                        (selectionState.ParentParent as IBoxTreeParallel).SetInputTree(0, remain);
                                                    else
                                                        (selectionState.ParentParent as IBoxTreeParallel).Set(idxI, remain);
                                                }
                                                else
                                                    selectionState.ParentParent.SetInputTree(selectionState.IndexInParentParent, remain);
                                            }
                                            else
                                                selectionState.CurrentNetwork.SetTree(selectionState.IndexNetworkItem, remain);

                                            if (_dmView == NWLDisplayMode.LD && selectionState.IndexNetworkItem != -1)
                                                NormalizeBoxTree(
                                                    selectionState.CurrentNetwork.GetTree(selectionState.IndexNetworkItem));
                                            NormalizeNetwork(selectionState.CurrentNetwork);
                                            PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork,
                                                selectionState.CurrentNetwork));
                                            Select(PositionHelper.CombinePosition(
                                                    Common.GetElementPos(remain, _dmView), 0), -1);
                                        }

                                        break;
                                    }
                                    case IBoxTreeAssign _:
                                    {
                                        // Under an assignment, a non-text delete replaces the
                                        // right-hand side with a terminator. A text-focused delete
                                        // does nothing in this case.
                                        if (!(selectionState.TypeOfFocusedElement == NWLElementPosition.Text))
                                        {
                                            IBoxTreeAssign ba = selectionState.Parent as IBoxTreeAssign;
                                            IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator();
                                            terminator.SetInputTree(0, null);
                                            ba.SetInputTree(0, terminator);
                                            PerformAction(
                                                new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork,
                                                    selectionState.CurrentNetwork));
                                            Select(PositionHelper.CombinePosition(
                                                    Common.GetElementPos(terminator, _dmView), 0), -1);
                                        }

                                        break;
                                    }
                                    case IBoxTreeDemux _:
                                    {
                                        // An operand feeding a demultiplexer is replaced by a
                                        // terminator in the same input slot, and the focus moves
                                        // to that terminator.
                                        IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator();
                                        terminator.SetInputTree(0, null);
                                        selectionState.Parent.SetInputTree(selectionState.IndexInParent, terminator);
                                        PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork,
                                            selectionState.CurrentNetwork));
                                        Select(
                                            PositionHelper.CombinePosition(
                                                NWLElementPosition.Combine(terminator.Id, 0), 0), -1);
                                        break;
                                    }

                                    // Operands inside a parallel branch are removed by
                                    // RemoveElementInParallelBranch, which receives the whole
                                    // selection state.
                                    case IBoxTreeParallel _:
                                         RemoveElementInParallelBranch(selectionState);
                                         break;
                                }
                            }
                            else
                            {
                                // A top-level operand is a whole network item. It is removed like
                                // a demultiplexer, with the focus on the tree returned by
                                // GetTopLevelTreeAfterDelete or on the network header.
                                selectionState.CurrentNetwork.RemoveNetworkItem(selectionState.IndexNetworkItem);
                                NormalizeNetwork(selectionState.CurrentNetwork);
                                PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork,
                                    selectionState.CurrentNetwork));
                                IBoxTree parent = GetTopLevelTreeAfterDelete(selectionState.CurrentNetwork,
                                    selectionState.IndexNetworkItem);
                                if (parent != null)
                                    Select(PositionHelper.CombinePosition(Common.GetElementPos(parent, _dmView), 0), -1);
                                else
                                    Select(
                                        PositionHelper.CombinePosition(
                                            NWLElementPosition.Combine(selectionState.CurrentNetwork.Id, 0), 0),
                                        -1);
                            }
                        }
                        else if (selectionState.WorkObject is IBoxTreeTerminator)
                        {
                            // currentNetwork_ stays -1 when the parent is not a box, or when
                            // IndexInParent lies beyond its inputs. Select is then still called
                            // with the position built from -1.
                            long currentNetwork_ = -1;
                            IBoxTreeBox tb = selectionState.Parent as IBoxTreeBox;
                            if (tb != null)
                            {
                                // With the network title focused, the terminator's input is
                                // removed from the parent box. Otherwise an empty operand replaces
                                // the terminator, with Boolean cleared on IOperand2 operands, and
                                // the parent box is focused.
                                if (selectionState.TypeOfFocusedElement == NWLElementPosition.NetworkTitle)
                                {
                                    currentNetwork_ = (RemoveBoxInput(selectionState.Parent as IBoxTreeBox, selectionState.IndexInParent));
                                    if (_dmView == NWLDisplayMode.LD && selectionState.IndexNetworkItem != -1)
                                        NormalizeBoxTree(selectionState.CurrentNetwork.GetTree(selectionState.IndexNetworkItem));
                                }
                                else
                                {//insert new operand instead of previous terminator
                                    IBoxTreeOperand newOperand = APEnvironment.CreateBoxTreeOperand();
                                    newOperand.Operand.OperandExpr = "";
                                    if (newOperand.Operand is IOperand2)
                                        ((IOperand2)newOperand.Operand).Boolean = false;

                                    if (selectionState.IndexInParent < tb.InputItemList.Length)
                                    {
                                        tb.SetInputTree(selectionState.IndexInParent, newOperand);
                                        currentNetwork_ = tb.Id;
                                    }
                                }
                            }
                            NormalizeNetwork(selectionState.CurrentNetwork);
                            PerformAction(new ReplaceNetworkAction(this, selectionState.IndexCurrentNetwork, selectionState.CurrentNetwork));
                            Select(PositionHelper.CombinePosition(currentNetwork_, 0), -1);
                        }
                    }
                }
                finally
                {
                    // Runs after every delete path, including the early returns. When no cell
                    // remains selected, the current network is focused, or the network saved in
                    // focusedNetworkId if the rebuilt selection has no current network.
                    if (_gfxEdControl.SelectedCells.Count == 0)
                        Select(PositionHelper.CombinePosition(((selectionState.CurrentNetwork == null)) ? focusedNetworkId : selectionState.CurrentNetwork.Id, 0), -1);
                }
            }
            #endregion

            #region = Copy =
            else if (commandGuid == Common.GUID_EDITCOPY)
            {
                // The type provider is initialized for this project and object, and RangeCreator
                // below is the only code in this branch that uses it.
                var typeProvider = APEnvironment.CreateTypeProvider();
                typeProvider.Initialize(ProjectHandle, ObjectGuid);

                // A focused text cell copies only its text (an IL line is copied as statements
                // below); empty text leaves the clipboard as it was.
                if (_gfxEdControl.FocusedCell is NWLTextCell && !(_gfxEdControl.FocusedCell is NWLILTextCell))
                {
                    // NWLILTextCell is excluded by the type test above, so IL lines reach the
                    // statement copy further down.
                    string tmpTxt = ((NWLTextCell)_gfxEdControl.FocusedCell).Text;
                    if (!string.IsNullOrEmpty(tmpTxt))
                        Clipboard.SetText(tmpTxt);
                    return;
                }
                
                // when switching views via LD/IL-Command on an empty network we don't have a focused element
                NWLCurrentSelection s = new NWLCurrentSelection(param, 0, impl, false);
                // Copy builds its selection with false as the last argument, unlike Delete and
                // Paste. Without a current network, nothing is copied and the clipboard is left
                // unchanged.
                if (s.CurrentNetwork == null)
                    return;
                if (s.WorkObject == null)
                {// copy selected network(s) in networkheader
                    // Selected network headers are copied into a new implementation object owned
                    // by the object being read. Networks are appended in network-list order,
                    // whatever the selection order, and stored under the network-list format,
                    // which Paste checks before the other structured formats.
                    INWLImplementationObject toCopy = (INWLImplementationObject)Adapter.CreateNWLImplementationObject();
                    toCopy.OwnerObject = GetObjectToRead().Object;
                    foreach (INetwork nw in impl.NetworkList)
                    {
                        for (int i = s.SelectedItems.Length - 1; i >= 0; i--)
                        {
                            if (nw.Id == s.SelectedItems[i].Id)
                                toCopy.AppendNetwork(nw);
                        }
                    }
                    PutObjectToClipboard(toCopy, Adapter.ClipboardNetworkList);
                }
                else
                {
                    // A focused operand-out connector copies the entire top-level tree of its
                    // network item rather than the single element.
                    if (s.TypeOfFocusedElement == NWLElementPosition.OperandOutConnector)
                        PutObjectToClipboard(s.CurrentNetwork.GetTree(s.IndexNetworkItem), Adapter.ClipboardTree);
                    else if (s.WorkObject != null && s.CurrentNetwork is INetworkWithIL && ((INetworkWithIL)s.CurrentNetwork).ILActive)
                    {
                        INetworkWithIL currentNWIL = s.CurrentNetwork as INetworkWithIL;
                        int[] selectedIndices = GetILStatementSelection(currentNWIL);
                        if (selectedIndices.Length != 0)
                        {
                            // The selected IL statements are appended to a new network in
                            // selection order and stored under the "NWL_ILStatements" format,
                            // which the IL branch of Paste reads back.
                            INetworkWithIL statementsCopy = APEnvironment.CreateNetwork() as INetworkWithIL;
                            for (int idx = 0; idx < selectedIndices.Length; idx++)
                                statementsCopy.AppendILLine(currentNWIL.GetILLine(selectedIndices[idx]));
                            PutObjectToClipboard(statementsCopy, "NWL_ILStatements");
                        }
                    }
                    else if (s.WorkObject != null)
                    {
                        // RangeCreator derives a tree range and a network range from the
                        // selection. With more than one selected item, the tree range is used,
                        // unwrapped from a demultiplexer to its input.
                        RangeCreator range = new RangeCreator(s, Adapter, typeProvider, _dmView);
                        if(s.SelectedItems.Length > 1 && range.TreeRange != null)
                        {
                            var demux = range.TreeRange;
                            if (demux is IBoxTreeDemux)
                                demux = ((IBoxTreeDemux)demux).Input;
                            // When no tree remains after unwrapping, a newly created operand is
                            // placed on the clipboard in the operand format and the copy ends.
                            if (demux == null)
                            {
                                IOperand local = APEnvironment.CreateOperand();
                                PutObjectToClipboard(local, Adapter.ClipboardOperand);
                                return;
                            }
                            var sel_range = new BoxTreeRangeSelection(s);
                            if (sel_range.Ranges?.Count == 1)
                            {
                                // If only operands are selected within one range of an AND or OR
                                // box, the copy is a new box of the same type and call type
                                // holding inputs StartIndex through EndIndex. For example, inputs
                                // 1 to 3 of a four-input AND become a three-input AND. The
                                // instance expression is set to null.
                                if (s.SelectedItems.All(p => p is IBoxTreeOperand))
                                {// only operands are selected
                                    // create a new box tree
                                    BoxTreeRange r = sel_range.Ranges[0];
                                    IBoxTreeBox source = r.Parent as IBoxTreeBox;
                                    if (source != null)
                                    {
                                        string sType = source.BoxType.ToUpperInvariant().Trim();
                                        if (sType == "AND" || sType == "OR")
                                        {
                                            if (r.StartIndex >= 0 && r.EndIndex > r.StartIndex)
                                            {
                                                IBoxTreeBox copyBox = APEnvironment.CreateBoxTreeBox();
                                                // initialize box
                                                copyBox.BoxType = sType;
                                                copyBox.CallType = source.CallType;
                                                copyBox.Instance.OperandExpr = null;
                                                // insert selected operands
                                                var arr = source.InputItemList;
                                                for (int i = r.StartIndex; i <= r.EndIndex; i++)
                                                    copyBox.AppendInputItem(arr[i]);
                                                // put the new tree to the clipboard
                                                PutObjectToClipboard(copyBox, Adapter.ClipboardTree);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            // Any other multi-selection, or a selection without a network range,
                            // copies the unwrapped tree range in the tree format and stops.
                            if(range.NetworkRange == null || s.SelectedItems.Length > 1)
                            {
                                if (demux != null)
                                    PutObjectToClipboard(demux, Adapter.ClipboardTree);
                                return;
                            }
                        }
                        new BoxTreeDemuxRemover(s);
                        BoxTreeRangeSelection sel_range_ = new BoxTreeRangeSelection(s);
                        // Performs the same AND/OR partial-box copy as above for selections that
                        // reach this point, so a single range of two or more inputs is copied as a
                        // new box.
                        if (sel_range_.Ranges?.Count == 1)
                        {
                            BoxTreeRange r = sel_range_.Ranges[0];
                            IBoxTreeBox source = r.Parent as IBoxTreeBox;
                            if (source != null)
                            {
                                string sType = source.BoxType.ToUpperInvariant().Trim();
                                if (sType == "AND" || sType == "OR")
                                {
                                    if (r.StartIndex >= 0 && r.EndIndex > r.StartIndex)
                                    {
                                        IBoxTreeBox copyBox = APEnvironment.CreateBoxTreeBox();
                                        // initialize box
                                        copyBox.BoxType = sType;
                                        copyBox.CallType = source.CallType;
                                        copyBox.Instance.OperandExpr = null;
                                        // insert selected operands
                                        var arr = source.InputItemList;
                                        for (int i = r.StartIndex; i <= r.EndIndex; i++)
                                            copyBox.AppendInputItem(arr[i]);
                                        // put the new tree to the clipboard
                                        PutObjectToClipboard(copyBox, Adapter.ClipboardTree);
                                        return;
                                    }
                                }
                            }
                        }
                        // A focused box is stored in the in-line format, which Paste places
                        // between a tree and the element it feeds. When the box is the right-hand
                        // side of a top-level assignment, the assignment is copied so its outputs
                        // are included. Other trees use the tree format, and operands use the
                        // operand format.
                        if (s.WorkObject is IBoxTree)
                        {
                            // node can we inserted inline
                            if (s.WorkObject is IBoxTreeBox && s.TypeOfFocusedElement == NWLElementPosition.Box)
                            {
                                if(s.Parent != null && s.Parent is IBoxTreeAssign && s.ParentParent == null)
                                    PutObjectToClipboard(s.Parent, Adapter.ClipboardTreeInLine);
                                else
                                    PutObjectToClipboard(s.WorkObject, Adapter.ClipboardTreeInLine);
                            }
                            else
                                PutObjectToClipboard(s.WorkObject, Adapter.ClipboardTree);
                        }
                        else if (s.WorkObject is IOperand)
                            PutObjectToClipboard(s.WorkObject, Adapter.ClipboardOperand);
                    }
                    
                }
            }
            #endregion

            #region = Paste =
            else if (commandGuid == Common.GUID_EDITPASTE)
            {
                // Paste checks the clipboard in a fixed order: text, network list, single network,
                // IL statements, tree, in-line tree, operand. Each structured format that matches
                // ends the command. The text branch has no return, so the structured formats are
                // still checked after text has been pasted.
                var selection = new NWLCurrentSelection(param, 0, impl, true);
                if (Clipboard.ContainsText())
                {//insert all selected operands into title/comment
                    string newtext = Clipboard.GetText();
                    // Text goes through ChangeTextAction into the header title, comment or label,
                    // or into an operand's expression or comment. Any other focus ignores the
                    // text.
                    if (selection.WorkObject == null)
                    {
                        if (selection.TypeOfFocusedElement == NWLElementPosition.NetworkTitle)
                        {
                            PerformAction(new ChangeTextAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork.Id, NWLTextType.Title, newtext));
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selection.CurrentNetwork.Id, NWLElementPosition.NetworkTitle), 0), -1);
                        }
                        else if (selection.TypeOfFocusedElement == NWLElementPosition.Comment)
                        {
                            PerformAction(new ChangeTextAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork.Id, NWLTextType.NetworkComment, newtext));
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selection.CurrentNetwork.Id, NWLElementPosition.Comment), 0), -1);
                        }
                        else if (selection.TypeOfFocusedElement == NWLElementPosition.NetworkLabel)
                        {
                            PerformAction(new ChangeTextAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork.Id, NWLTextType.Label, newtext));
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(selection.CurrentNetwork.Id, NWLElementPosition.NetworkLabel), 0), -1);
                        }
                    }
                    else if (selection.WorkObject is IOperand)
                    {
                        IOperand op = selection.WorkObject as IOperand;
                        if (selection.TypeOfFocusedElement == NWLElementPosition.Text)
                        {
                            PerformAction(new ChangeTextAction(this, selection.IndexCurrentNetwork, op.Id, NWLTextType.Operand, newtext));
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(op.Id, 0), 0), -1);
                        }
                        else if (selection.TypeOfFocusedElement == NWLElementPosition.Comment)
                        {
                            PerformAction(new ChangeTextAction(this, selection.IndexCurrentNetwork, op.Id, NWLTextType.OperandComment, newtext));
                            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(op.Id, NWLElementPosition.Comment), 0), -1);
                        }
                    }
                }
                // A new modification with Changed and Inserted set to false drives a tree
                // modification processor. The Adapter runs that processor over each pasted
                // top-level tree before its ids are cleared.
                var toPasteML = GetObjectFromClipboard(Adapter.ClipboardNetworkList) as INWLImplementationObject;
                IModification2 modification = new Modification();
                modification.Changed = modification.Inserted = false;
                var processor = Adapter.CreateTreeModificationProcessor(modification, null);
                if (toPasteML != null)
                {
                    LList<INetwork> insertedNetworks = new LList<INetwork>();
                    int nwindx = 0;
                    INetwork nwP;
                    // GetNetwork is called with rising indices until it returns null. Network ids,
                    // and each IL statement's id and operand id, are set to -1, and every tree is
                    // processed and has ClearID called, so no pasted item keeps the id it had when
                    // copied.
                    while ((nwP = toPasteML.GetNetwork(nwindx)) != null)
                    {
                        if (nwP != null)
                        {
                            nwP.Id = -1;
                            for (int i = 0; i < nwP.NetworkItemCount; i++)
                            {
                                IBoxTree itemP = nwP.GetTree(i);
                                if (itemP != null)
                                {
                                    Adapter.AcceptModificationProcessor(itemP, processor);
                                    itemP.ClearID();
                                }
                            }
                            if (nwP is INetworkWithIL il)
                            {
                                for (int i = 0; i < il.ILLineCount; i++)
                                {
                                    var stt = il.GetILLine(i);
                                    stt.Id = -1;
                                    stt.Operand.Id = -1;
                                }
                            }
                            insertedNetworks.Add(nwP);
                        }
                        ++nwindx;
                    }
                    // All pasted networks are inserted through one action at the current network
                    // index. Focus then goes to the first pasted network, using the id that
                    // network holds after the action.
                    PerformAction(new InsertMultipleNetworksAction(this, selection.IndexCurrentNetwork, insertedNetworks));
                    var fst = toPasteML.GetNetwork(0);
                    if (fst != null)
                        Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(fst.Id, 0), 0), -1);
                    return;
                }
                // A single network in the network format gets the same id reset and tree
                // processing, and is inserted with InsertNetworkAction at the current network
                // index.
                var toPasteNw = GetObjectFromClipboard(Adapter.ClipboardNetwork) as INetwork;
                if (toPasteNw != null)
                {
                    toPasteNw.Id = -1;
                    for (int i = 0; i < toPasteNw.NetworkItemCount; i++)
                    {
                        IBoxTree itemP = toPasteNw.GetTree(i);
                        if (itemP != null)
                        {
                            Adapter.AcceptModificationProcessor(itemP, processor);
                            itemP.ClearID();
                        }
                    }
                    if (toPasteNw is INetworkWithIL il)
                    {
                        for (int i = 0; i < il.ILLineCount; i++)
                        {
                            var stt = il.GetILLine(i);
                            stt.Id = -1;
                            stt.Operand.Id = -1;
                        }
                    }
                    PerformAction(new InsertNetworkAction(this, selection.IndexCurrentNetwork, toPasteNw));
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(toPasteNw.Id, 0), 0), -1);
                    return;
                }

                // All remaining formats are pasted into an existing network, so a missing current
                // network ends the command here.
                if (selection.CurrentNetwork == null)
                    return;
                var toPasteStt = GetObjectFromClipboard("NWL_ILStatements") as INetworkWithIL;
                var currentIL = selection.CurrentNetwork as INetworkWithIL;
                if (toPasteStt != null && currentIL != null && currentIL.ILActive)
                {
                    int pos = selection.IndexInParent;
                    // IL statements are inserted before the focused line; a position of -1 or past
                    // the line count appends them. Example: with 4 lines and IndexInParent -1, pos
                    // is 4 and three statements land at 4, 5 and 6, in their clipboard order.
                    if (pos == -1 || pos > currentIL.ILLineCount)
                        pos = currentIL.ILLineCount;
                    for (int i = 0; i < toPasteStt.ILLineCount; i++)
                    {
                        var stt = toPasteStt.GetILLine(i);
                        if (stt != null)
                        {
                            stt.Id = -1;
                            stt.Operand.Id = -1;
                            currentIL.InsertILLine(pos + i, stt);
                        }
                    }
                    PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, currentIL));
                    // Focus goes to the first pasted line, which sits at pos after the insertion.
                    SelectILLine(selection.IndexCurrentNetwork, currentIL.GetILLine(pos).Id, true);
                    return;
                }

                // A tree from the clipboard has ClearID applied before any of the placement
                // branches below runs, as the network formats have above.
                var toPasteTree = GetObjectFromClipboard(Adapter.ClipboardTree) as IBoxTree;
                if (toPasteTree != null)
                {
                    toPasteTree.ClearID();
                    // On an output connector in LD view, PasteIfPossible attaches the tree on the
                    // right. When it reports failure, or outside LD view, the command goes on to
                    // the normalize, replace and select steps at the end without placing the tree
                    // itself.
                    if (selection.TypeOfFocusedElement == NWLElementPosition.OperandOutConnector)
                    {
                        if(_dmView == NWLDisplayMode.LD)
                            if (PasteIfPossible(selection, toPasteTree, Pos.Right))
                                return;
                    }
                    else if (selection.WorkObject == null)
                    {
                        // A parallel tree pasted onto the network header gets a "???" operand of
                        // type BOOL as input 0. AppendOrSetTree then places it in the network.
                        if(toPasteTree is IBoxTreeParallel)
                        {//parallel division must have a terminator as the first input
                            var terminator = APEnvironment.CreateBoxTreeOperand();
                            terminator.Operand.OperandExpr = "???";
                            terminator.Operand.Type = "BOOL";
                            toPasteTree.SetInputTree(0, terminator);
                        }
                        Adapter.AppendOrSetTree(selection, toPasteTree);
                    }
                    else
                    {
                        // In LD view, a successful placement on the left ends the command here
                        // with its own normalize, replace and select steps.
                        if (_dmView == NWLDisplayMode.LD)
                            if (PasteIfPossible(selection, toPasteTree, Pos.Left))
                            {
                                NormalizeNetwork(selection.CurrentNetwork);
                                PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                                Select(PositionHelper.CombinePosition(Common.GetElementPos(toPasteTree, _dmView), 0), -1);
                                return;
                            }

                        // On a top-level item in LD view, an operand pasted onto an operand
                        // becomes an AND of the pasted and the existing operand. That AND, or the
                        // pasted tree itself when PasteIfPossible with Pos.None fails, is inserted
                        // at IndexNetworkItem. The insertion pushes the old item to
                        // IndexNetworkItem + 1, where it is removed, so the new tree replaces it.
                        if (selection.Parent == null)
                        {
                            if (_dmView == NWLDisplayMode.LD && toPasteTree is IBoxTreeOperand && selection.WorkObject is IBoxTreeOperand)
                            {
                                IBoxTreeBox boxTree = APEnvironment.CreateBoxTreeBox();
                                boxTree.BoxType = "AND";
                                boxTree.CallType = Operator.And;
                                boxTree.AppendInputItem(toPasteTree);
                                boxTree.AppendInputItem((IBoxTree)selection.WorkObject);
                                selection.CurrentNetwork.InsertTree(
                                    selection.IndexNetworkItem,
                                    boxTree);
                                selection.CurrentNetwork.RemoveNetworkItem(selection.IndexNetworkItem + 1);
                            }
                            else if (!PasteIfPossible(selection, toPasteTree, Pos.None))
                            {
                                selection.CurrentNetwork.InsertTree(
                                    selection.IndexNetworkItem, toPasteTree);
                                selection.CurrentNetwork.RemoveNetworkItem(selection.IndexNetworkItem + 1);
                            }
                        }
                        else
                        {
                            // Under an assignment, the right-hand side is replaced by the pasted
                            // tree. In LD view, an operand pasted onto an operand is combined with
                            // it in an AND instead.
                            IBoxTreeAssign asgn = selection.Parent as IBoxTreeAssign;
                            if (asgn != null)
                            {
                                if (_dmView == NWLDisplayMode.LD)
                                    if (toPasteTree is IBoxTreeOperand && selection.WorkObject is IBoxTreeOperand)
                                    {
                                        IBoxTreeBox boxTree = APEnvironment.CreateBoxTreeBox();
                                        boxTree.BoxType = "AND";
                                        boxTree.CallType = Operator.And;
                                        boxTree.AppendInputItem(toPasteTree);
                                        boxTree.AppendInputItem((IBoxTree)selection.WorkObject);
                                        asgn.RValue = boxTree;
                                    }
                                    else
                                        asgn.RValue = toPasteTree;
                                else
                                    asgn.RValue = toPasteTree;
                            }
                            else
                            {
                                IBoxTreeBox2 box_ = selection.Parent as IBoxTreeBox2;
                                IBoxTreeDemux demux = selection.Parent as IBoxTreeDemux;
                                // The tree is inserted before the focused input, and the displaced
                                // input at IndexInParent + 1 is removed only when the count now
                                // exceeds MaxInputPinCount. A box with spare pins therefore gains
                                // an input, and a full box has its input replaced. Example:
                                // MaxInputPinCount 2 with 2 inputs becomes 3 after the insert, 2 <
                                // 3, so the old input is removed.
                                if (box_ != null)
                                {
                                    box_.InsertInputItem(selection.IndexInParent, toPasteTree);
                                    if (box_.MaxInputPinCount < box_.InputItemList.Length)
                                        box_.RemoveInputItem(selection.IndexInParent + 1);
                                }
                                else if (_dmView == NWLDisplayMode.LD && toPasteTree is IBoxTreeOperand && selection.WorkObject is IBoxTreeOperand && demux != null)
                                {
                                    IBoxTreeBox boxTree = APEnvironment.CreateBoxTreeBox();
                                    boxTree.BoxType = "AND";
                                    boxTree.CallType = Operator.And;
                                    boxTree.Instance.OperandExpr = null;
                                    boxTree.AppendInputItem((IBoxTree)(selection.WorkObject as IBoxTreeOperand));
                                    boxTree.AppendInputItem(toPasteTree);
                                    demux.SetInputTree(0, boxTree);
                                }
                                else
                                    return;
                            }
                        }
                    }
                    // Common end of the tree placements: the network is normalized and recorded as
                    // replaced, and the focus goes to the pasted tree's element position.
                    NormalizeNetwork(selection.CurrentNetwork);
                    PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                    Select(PositionHelper.CombinePosition(Common.GetElementPos(toPasteTree, _dmView), 0), -1);
                    return;
                }
                var toPasteTreeInLine = GetObjectFromClipboard(Adapter.ClipboardTreeInLine) as IBoxTree;
                if (toPasteTreeInLine != null)
                {
                    long netId = 0;
                    // The box to insert is the clipboard box itself or, for a copied assignment
                    // pasted into a non-empty network, the assignment's right-hand box. In the
                    // second case only that box is used, and the assignment around it is not
                    // pasted.
                    IBoxTreeBox property = toPasteTreeInLine as IBoxTreeBox;
                    IBoxTreeAssign assignToPast = toPasteTreeInLine as IBoxTreeAssign;
                    if (property == null && assignToPast != null && selection.CurrentNetwork.NetworkItemCount != 0)
                        property = assignToPast.RValue as IBoxTreeBox;
                    if (property != null)
                    {
                        //main ops. may contains another src ops.
                        int idxMain = Adapter.MainInput(property);
                        // A main input that is not an operand is replaced by an empty operand, so
                        // the copied source chain is not pasted along. The main input slot may
                        // then receive the element found at the paste position.
                        if (property.InputItemList.Length > idxMain && !(property.InputItemList[idxMain] is IBoxTreeOperand))
                            property.SetInputTree(idxMain, APEnvironment.CreateBoxTreeOperand());
                        property.ClearID();
                        // On the network header, the box is appended. On a top-level item, the
                        // existing item becomes the box's main input and the box then replaces the
                        // item.
                        if (selection.WorkObject == null)
                            Adapter.AppendOrSetTree(selection, property);
                        else if (selection.Parent == null)
                        {
                            if (property.InputItemList.Length > idxMain)
                                property.SetInputTree(idxMain, selection.CurrentNetwork.GetTree(selection.IndexNetworkItem));
                            Adapter.ReplaceOrSetTree(selection, selection.IndexNetworkItem, property);
                        }
                        else
                        {
                            // Under an assignment, the box goes between the assignment and its old
                            // right-hand side, which becomes the box's main input.
                            IBoxTreeAssign asgn = selection.Parent as IBoxTreeAssign;
                            if (asgn != null)
                            {
                                IBoxTree rightv = asgn.RValue;
                                asgn.RValue = property;
                                if (property.InputItemList.Length > idxMain)
                                    property.SetInputTree(idxMain, rightv);
                            }
                            else
                            {
                                IBoxTreeBox box = selection.Parent as IBoxTreeBox;
                                if (box != null)
                                {
                                    // Under a box, the pasted box takes the input slot, and the
                                    // previous input moves into its main input unless that input
                                    // is an operand whose expression is empty or contains '?'.
                                    // Example: an input "x" becomes the main input, while a "???"
                                    // placeholder is discarded.
                                    IBoxTree op = box.InputItemList[selection.IndexInParent];
                                    box.SetInputTree(selection.IndexInParent, property);
                                    if (property.InputItemList.Length > idxMain && (!op.IsOperand() || !string.IsNullOrEmpty(((IBoxTreeOperand)op).Operand.OperandExpr) && !((IBoxTreeOperand)op).Operand.OperandExpr.Contains("?")))
                                        property.SetInputTree(idxMain, op);
                                }
                                else
                                    return;
                            }
                        }
                        netId = property.Id;
                    }
                    else if (assignToPast != null && assignToPast.RValue is IBoxTreeBox && selection.CurrentNetwork.NetworkItemCount == 0)
                    {
                        assignToPast.ClearID();
                        IBoxTreeBox property_ = assignToPast.RValue as IBoxTreeBox;
                        if (!(property_.InputItemList[0] is IBoxTreeOperand))
                            property_.SetInputTree(0, APEnvironment.CreateBoxTreeOperand());
                        selection.CurrentNetwork.AppendTree(assignToPast);
                        netId = property_.Id;
                    }
                    CheckInputsForEmptyPin(property);
                    NormalizeNetwork(selection.CurrentNetwork);
                    PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                    // The focus goes to the Box element of the pasted box, identified through
                    // netId.
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(netId, NWLElementPosition.Box), 0), -1);
                    return;
                }
                var toPasteOperand = GetObjectFromClipboard(Adapter.ClipboardOperand) as IOperand;
                // An operand paste needs a parent and an operand work object. The pasted operand's
                // id is set to -1 before it is placed anywhere.
                if (toPasteOperand != null && selection.Parent != null && selection.WorkObject is IOperand)
                {
                    if (toPasteOperand != null)
                    {
                        toPasteOperand.Id = -1;
                        // Under an assignment, the operand is inserted as an extra output at the
                        // focused index, and the existing outputs stay.
                        IBoxTreeAssign asgn = selection.Parent as IBoxTreeAssign;
                        if (asgn != null)
                            // cannot determe if there already exist a operator with same refenrence id
                            asgn.Outputs.InsertOutputItem(selection.IndexInParent, toPasteOperand);
                        else
                        {
                            IBoxTreeBox boxOp = selection.Parent as IBoxTreeBox;
                            IOperand5 toPaste5 = toPasteOperand as IOperand5;
                            if (boxOp != null)
                            {
                                // Placement inside a box depends on which part of the box is
                                // focused: an input, an output or the instance.
                                switch (selection.PositionInBox)
                                {
                                    case PositionInBox.Input:
                                        Debug.Assert((selection.IndexInParent < boxOp.InputItemList.Length));
                                        // An input receives a new box-tree operand that copies
                                        // address, symbol comment, comment, expression and flags
                                        // from the pasted operand, rather than the pasted object
                                        // itself.
                                        IBoxTreeOperand op = APEnvironment.CreateBoxTreeOperand();
                                        IOperand5 op5 = op.Operand as IOperand5;
                                        if(op5 != null && toPaste5 != null)
                                        {
                                            op5.TheAddress = toPaste5.TheAddress;
                                            op5.TheSymbolComment = toPaste5.TheSymbolComment;
                                        }
                                        else
                                        {
                                            op.Operand.Address = toPasteOperand.Address;
                                            op.Operand.SymbolComment = toPasteOperand.SymbolComment;
                                        }
                                        op.Operand.Comment = toPasteOperand.Comment;
                                        op.Operand.OperandExpr = toPasteOperand.OperandExpr;
                                        CopyFlags(op.Operand.Flags, toPasteOperand.Flags);
                                        boxOp.SetInputTree(selection.IndexInParent, op);
                                        break;
                                    // An output is replaced: the pasted operand is inserted at the
                                    // focused index, which pushes the old output to the next
                                    // index, where it is removed.
                                    case PositionInBox.Output:
                                        boxOp.Outputs.InsertOutputItem(selection.IndexInParent, toPasteOperand);
                                        boxOp.Outputs.RemoveOutputItem(selection.IndexInParent + 1);
                                        break;
                                    case PositionInBox.Instance:
                                        // The instance object stays in place and takes over the
                                        // pasted values. Address and symbol comment are set
                                        // through the plain properties even after the IOperand5
                                        // values have been copied.
                                        IOperand5 oop5 = boxOp.Instance as IOperand5;
                                        if (oop5 != null && toPaste5 != null)
                                        {
                                            oop5.TheAddress = toPaste5.TheAddress;
                                            oop5.TheSymbolComment = toPaste5.TheSymbolComment;
                                        }
                                        boxOp.Instance.Address = toPasteOperand.Address;
                                        boxOp.Instance.SymbolComment = toPasteOperand.SymbolComment;
                                        boxOp.Instance.Comment = toPasteOperand.Comment;
                                        CopyFlags(boxOp.Instance.Flags, toPasteOperand.Flags);
                                        boxOp.Instance.OperandExpr = toPasteOperand.OperandExpr;
                                        break;
                                }
                            }
                            else
                                return;
                        }
                        PerformAction(new ReplaceNetworkAction(this, selection.IndexCurrentNetwork, selection.CurrentNetwork));
                        // The focus goes to the OperandOut element of the pasted operand,
                        // identified by its id.
                        Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(toPasteOperand.Id,NWLElementPosition.OperandOut), 0), -1);
                        return;
                    }
                }
                else if (toPasteOperand != null 
                         && View == NWLDisplayMode.LD 
                         && toPasteOperand is IOperand2 operandForPasteAssign 
                         && operandForPasteAssign.Boolean)
                {
                    // This branch runs in LD view for a Boolean operand that did not match the
                    // placement above. A new assignment is inserted through InsertAssign, with the
                    // second batch argument replaced by the operand's expression when more than
                    // two arguments exist.
                    string[] paras = new InsertLDAssignmentCommand().CreateBatchArguments();
                    if (paras != null && paras.Length > 2)
                        paras[1] = toPasteOperand.OperandExpr;
                    InsertAssign(paras);
                }
            }
            #endregion

            #region = Undo =
            else if (commandGuid == Common.GUID_EDITUNDO)
            {
                // Undo runs only when the undo manager exists and reports CanUndo. The step runs
                // between BeginUpdate and EndUpdate on the graphical control, and the language
                // model is then marked as needing an update.
                if (_undoMgr?.CanUndo ?? false)
                {
                    _gfxEdControl.BeginUpdate();
                    _undoMgr?.Undo();
                    MessageIndicationController.SetUpdateLanguageModelRequired();
                    _gfxEdControl.EndUpdate();
                }
            }
            #endregion

            #region = Redo =
            else if (commandGuid == Common.GUID_EDITREDO)
            {
                // Redo follows the same pattern as undo, guarded by CanRedo and wrapped in the
                // same update calls and language model notification.
                if (_undoMgr?.CanRedo ?? false)
                {
                    _gfxEdControl.BeginUpdate();
                    _undoMgr?.Redo();
                    MessageIndicationController.SetUpdateLanguageModelRequired();
                    _gfxEdControl.EndUpdate();
                }
            }
            #endregion
        }
        #endregion
    }
}
