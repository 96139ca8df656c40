/*
 * Pastes a clipboard box tree into a network's logic tree beside or in front of the current
 * selection, and offers two helpers for IL selections and for finding a tree after a delete.
 * LadderPaste reads the tree from the clipboard, clears its IDs, builds an NWLCurrentSelection and
 * hands both to PasteIfPossible. PasteIfPossible picks a case by the kind of parent, the focused
 * element and the view mode. Then it either wraps the pasted tree and the selected elements in a
 * new AND or OR box, or wires the selected element into the main input of a box inside the pasted
 * tree. Most successful cases follow the same order: change the tree, call NormalizeBoxTree,
 * record a ReplaceNetworkAction through PerformAction, then select the pasted element.
 * GetILStatementSelection maps selected graphic cells to IL line indices, and
 * GetTopLevelTreeAfterDelete finds the nearest network item that still holds a tree.
 */
using System;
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
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasToolBoxItems, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, IEditor, INWLEditorView, IEditorView, IView, IHasOnlineMode3, IHasOnlineMode2, IHasOnlineMode, ILocalizableEditor, ISupportOnlineInstancePreselection
    {
        /// <summary>
        /// Combined with the pasted tree's Id through NWLElementPosition.Combine to build the
        /// position that the range-based paste branches select once the paste is done.
        /// </summary>
        private const long ForeignBoxInsertPositionFlag = 105553116266496L;
        /// <summary>
        /// Compared with the selection's TypeOfFocusedElement to pick the paste case for a focused,
        /// parentless box near the end of PasteIfPossible.
        /// </summary>
        private const long TransitionTrueElementType = 35184372088832L;

        /// <summary>
        /// Inserts a box at the given position relative to the current selection.
        /// Where needed the box is combined with the existing element by a new AND or OR box.
        /// </summary>
        /// <param name="nwlcursel">The current selection in the network.</param>
        /// <param name="ibt">The box tree to insert.</param>
        /// <param name="pos">The side of the selection at which the box is inserted.</param>
        /// <returns>True if the box could be inserted false else (this may be the case if the box is not connected to an 1-bit input). </returns>
        private Boolean PasteIfPossible(NWLCurrentSelection nwlcursel, IBoxTree ibt, Pos pos)
        {
            // Groups the selection into ranges of a parent's inputs; only exactly one range takes
            // this branch, and a null Ranges list, no range or several ranges go to the else
            // branch, since a null count never equals 1.
            BoxTreeRangeSelection ranges = new BoxTreeRangeSelection(nwlcursel);
            if (ranges.Ranges?.Count == 1)
            {
                // The range names the parent element and the inclusive StartIndex to EndIndex span
                // of its inputs that is selected.
                BoxTreeRange range = ranges.Ranges[0];

                // Box parents are handled here and assignment parents further below; a range under
                // any other parent type falls through to the final return false.
                if (range.Parent is IBoxTreeBox)
                {
                    IBoxTreeBox Parent = range.Parent as IBoxTreeBox;

                    // Uppercasing and trimming makes the AND/OR test ignore case and surrounding
                    // spaces, so " and " counts as AND.
                    string type = Parent.BoxType.ToUpperInvariant().Trim();

                    INWLTypeProvider typeProvider = APEnvironment.CreateTypeProvider();
                    // Stays true when no type provider can be created, so the pure ladder paths
                    // are then taken.
                    bool isPureLadder = true;
                    if (typeProvider != null)
                    {
                        // The provider is initialized with this project and object before
                        // IsPureLadder is asked about the pasted tree in the current display mode.
                        typeProvider.Initialize(ProjectHandle, ObjectGuid);
                        isPureLadder = typeProvider.IsPureLadder(ibt, (NWLObject.NWLDisplayMode)_dmView);
                    }

                    // Inside an existing AND or OR box, the selected inputs are first moved into
                    // their own box of the same type, so the pasted tree is combined with them as
                    // one group.
                    if (type == "AND" || type == "OR")
                    {
                        String parallel;
                        Operator parallelCallType;
                        // Up or Down combines with an OR box, Left or Right with an AND box; the
                        // same rule is repeated in each branch below.
                        if (pos == Pos.Up || pos == Pos.Down)
                        {
                            parallel = "OR";
                            parallelCallType = Operator.Or;
                        }
                        else
                        {
                            parallel = "AND";
                            parallelCallType = Operator.And;
                        }

                        if (isPureLadder)
                        {
                            IBoxTreeBox serial = APEnvironment.CreateBoxTreeBox();
                            serial.BoxType = Parent.BoxType;
                            serial.CallType = Parent.CallType;
                            serial.Instance.OperandExpr = null;

                            IBoxTree[] inputItems = Parent.InputItemList;
                            // Each pass removes at StartIndex, so the later inputs move down into
                            // that slot and the whole range is taken out in order; for inputs
                            // [a,b,c,d] and range 1..2 the parent ends as [a,d].
                            for (int i = range.StartIndex; i <= range.EndIndex; i++)
                            {
                                serial.AppendInputItem(inputItems[i]);
                                Parent.RemoveInputItem(range.StartIndex);
                            }

                            IBoxTreeBox newbox = APEnvironment.CreateBoxTreeBox();
                            newbox.BoxType = parallel;
                            newbox.CallType = parallelCallType;
                            newbox.Instance.OperandExpr = null;
                            // Left or Up puts the pasted tree as the first input, ahead of the
                            // grouped selection; Right or Down puts it second.
                            if (pos == Pos.Left || pos == Pos.Up)
                            {
                                newbox.AppendInputItem(ibt);
                                newbox.AppendInputItem(serial);
                            }
                            else
                            {
                                newbox.AppendInputItem(serial);
                                newbox.AppendInputItem(ibt);
                            }
                            // The combining box fills the slot the range left, so the parent's
                            // other inputs keep their order: [a,d] becomes [a,X,d].
                            Parent.InsertInputItem(range.StartIndex, newbox);
                        }
                        else
                        {
                            // In a view that is not pure ladder, the selection is grouped the same
                            // way but then fed into the pasted tree instead of being placed beside
                            // it, so pos has no effect in this branch.
                            IBoxTreeBox newSerialBox = APEnvironment.CreateBoxTreeBox();
                            newSerialBox.BoxType = Parent.BoxType;
                            newSerialBox.CallType = Parent.CallType;
                            newSerialBox.Instance.OperandExpr = null;

                            IBoxTree[] inputItems = Parent.InputItemList;
                            for (int i = range.StartIndex; i <= range.EndIndex; i++)
                            {
                                newSerialBox.AppendInputItem(inputItems[i]);
                                Parent.RemoveInputItem(range.StartIndex);
                            }

                            // Finds a box inside the pasted tree; the grouped selection goes in at
                            // that box's main input index as reported by Adapter.MainInput, and
                            // when no box is found the pasted tree is inserted without it.
                            UpperLeftBoxExplorer uleOfBoxToInsert = new UpperLeftBoxExplorer(ibt);
                            if (uleOfBoxToInsert.Result != null)
                            {
                                int indexOfMainInput = this.Adapter.MainInput(uleOfBoxToInsert.Result);
                                uleOfBoxToInsert.Result.InsertInputItem(indexOfMainInput, newSerialBox);
                            }

                            // The pasted tree itself takes the slot the removed range left in the
                            // parent.
                            Parent.InsertInputItem(range.StartIndex, ibt);
                        }
                        // The network item's tree is normalized before the ReplaceNetworkAction is
                        // built, so the action gets the final shape, and the selection is moved
                        // only after the action has run.
                        NormalizeBoxTree(nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem), false);
                        PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                        // The new selection is the pasted tree's Id combined with
                        // ForeignBoxInsertPositionFlag, with sub-position 0, so the pasted element
                        // ends up selected.
                        long lngPosAsLong = NWLElementPosition.Combine(ibt.Id, ForeignBoxInsertPositionFlag);
                        Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), 0);
                        return true;
                    }
                    else
                    {
                        String parallel; Operator parallelCallType;
                        if (pos == Pos.Up || pos == Pos.Down)
                        {
                            parallel = "OR";
                            parallelCallType = Operator.Or;
                        }
                        else
                        {
                            parallel = "AND";
                            parallelCallType = Operator.And;
                        }

                        // A pasted parallel tree, or any paste outside a pure ladder view, takes
                        // over the selected input as its own input instead of being put next to it
                        // in a new AND or OR box.
                        if (!isPureLadder || ibt as IBoxTreeParallel is IBoxTreeParallel)
                        {
                            // Only StartIndex is used; if it lies past the parent's inputs nothing
                            // is changed and control reaches the final return false.
                            if (Parent.InputItemList.Length > range.StartIndex)
                            {
                                IBoxTree inputBox = Parent.InputItemList[range.StartIndex];

                                // nicht in einen <modifier>-Operanden einfügen, BOOL-Operand verlangt
                                IBoxTreeOperand inputOperand = inputBox as IBoxTreeOperand;
                                // An operand input whose type is not BOOL, compared ignoring case,
                                // refuses the paste; this is the false result the summary
                                // describes.
                                if (inputOperand != null && string.Compare(inputOperand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    return false;
                                }

                                // A parallel tree receives the displaced input as its input 0.
                                if (ibt as IBoxTreeParallel is IBoxTreeParallel)
                                {
                                    ibt.SetInputTree(0, inputBox);
                                }
                                else
                                {
                                    // behandle Statements und Operands als "box with 1 input"
                                    UpperLeftBoxExplorer uleExplorer = new UpperLeftBoxExplorer(ibt);
                                    // The found box's inputs are rebuilt with the displaced input
                                    // at the main input slot; without such a box the pasted tree
                                    // is used unchanged.
                                    if (uleExplorer.Result != null)
                                    {
                                        // alte inputs einsammeln
                                        int indexOfOldMainInput = this.Adapter.MainInput(uleExplorer.Result);
                                        IBoxTree[] oldInputs = uleExplorer.Result.InputItemList;
                                        // Removing at index 0 once per old input empties the box;
                                        // the rebuild loop below reads the inputs back from
                                        // oldInputs.
                                        for (int i = 0; i < oldInputs.Length; i++)
                                        {
                                            uleExplorer.Result.RemoveInputItem(0);
                                        }

                                        // neuen input einsetzen
                                        for (int i = 0; i < oldInputs.Length; i++)
                                        {
                                            // At the main index the displaced input goes in first,
                                            // and the old item there is kept after it only if it
                                            // is not an operand, or is an operand whose expression
                                            // is neither empty nor "???"; inputs [p, ???, q] with
                                            // main index 1 become [p, inputBox, q].
                                            if (i == indexOfOldMainInput)
                                            {
                                                uleExplorer.Result.AppendInputItem(inputBox);

                                                IBoxTreeOperand oldBox = oldInputs[i] as IBoxTreeOperand;
                                                // && binds tighter than ||, so this reads: oldBox is
                                                // null, or (expression not empty and not "???").
                                                if (oldBox == null || !string.IsNullOrEmpty(oldBox.Operand.OperandExpr) && oldBox.Operand.OperandExpr != "???")
                                                {
                                                    uleExplorer.Result.AppendInputItem(oldInputs[i]);
                                                }
                                            }
                                            else if (i == indexOfOldMainInput && oldInputs[i] is IBoxTreeOperand &&
                                                     string.IsNullOrEmpty(((IBoxTreeOperand)oldInputs[i]).Operand.OperandExpr.Trim()))
                                            {
                                                // wenn anstelle der IBoxTreeOperand der Editor anzeigt, dann leer löschen
                                            }
                                            else
                                            {
                                                uleExplorer.Result.AppendInputItem(oldInputs[i]);
                                            }
                                        }
                                    }
                                }
                                // The pasted tree replaces the parent's input at StartIndex, where
                                // inputBox stood before.
                                Common.ReplaceBoxInput(Parent, range.StartIndex, ibt);
                                NormalizeBoxTree(nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem), false);
                                PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                                long lngPosAsLong = NWLElementPosition.Combine(ibt.Id, ForeignBoxInsertPositionFlag);
                                Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), 0);
                                // ist erledigt
                                return true;
                            }
                        }
                        else
                        {
                            // Pure ladder view, non-parallel tree, parent box that is not AND or
                            // OR: the input at StartIndex and the pasted tree become the two
                            // inputs of a new AND or OR box.
                            IBoxTreeBox newbox = APEnvironment.CreateBoxTreeBox();
                            newbox.BoxType = parallel;
                            newbox.CallType = parallelCallType;
                            newbox.Instance.OperandExpr = null;

                            if (Parent.InputItemList.Length > range.StartIndex)
                            {
                                IBoxTree inputBox = Parent.InputItemList[range.StartIndex];

                                // nicht in einen <modifier>-Operanden einfügen, BOOL-Operand verlangt
                                IBoxTreeOperand inputOperand = inputBox as IBoxTreeOperand;
                                // Same BOOL rule as above: a non-BOOL operand input refuses the
                                // paste before anything in the tree has been changed.
                                if (inputOperand != null && string.Compare(inputOperand.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    return false;
                                }

                                // The order follows pos: Left or Up puts the pasted tree first.
                                if (pos == Pos.Left || pos == Pos.Up)
                                {
                                    newbox.AppendInputItem(ibt);
                                    newbox.AppendInputItem(inputBox);
                                }
                                else
                                {
                                    newbox.AppendInputItem(inputBox);
                                    newbox.AppendInputItem(ibt);
                                }

                                // The combining box replaces the input at StartIndex, so the
                                // parent's input count stays the same.
                                Common.ReplaceBoxInput(Parent, range.StartIndex, newbox);
                                NormalizeBoxTree(nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem), false);
                                PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                                long lngPosAsLong = NWLElementPosition.Combine(ibt.Id, ForeignBoxInsertPositionFlag);
                                Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), 0);

                                return true;
                            }
                        }
                    }
                }
                else if (range.Parent is IBoxTreeAssign)
                {
                    // Under an assignment only an operand right-hand side is handled, and the
                    // range indices are not used; any other right-hand side falls through to
                    // return false.
                    IBoxTreeAssign Parent = range.Parent as IBoxTreeAssign;
                    if (Parent.RValue is IBoxTreeOperand)
                    {
                        IBoxTreeOperand RightOp = Parent.RValue as IBoxTreeOperand;

                        String parallel; Operator parallelCallType;
                        if (pos == Pos.Up || pos == Pos.Down)
                        {
                            parallel = "OR";
                            parallelCallType = Operator.Or;
                        }
                        else
                        {
                            parallel = "AND";
                            parallelCallType = Operator.And;
                        }

                        // The operand right-hand side and the pasted tree become the two inputs of
                        // a new AND or OR box, ordered by pos.
                        IBoxTreeBox newbox = APEnvironment.CreateBoxTreeBox();
                        newbox.BoxType = parallel;
                        newbox.CallType = parallelCallType;
                        newbox.Instance.OperandExpr = null;
                        if (pos == Pos.Left || pos == Pos.Up)
                        {
                            newbox.AppendInputItem(ibt);
                            newbox.AppendInputItem(RightOp);
                        }
                        else
                        {
                            newbox.AppendInputItem(RightOp);
                            newbox.AppendInputItem(ibt);
                        }
                        // The combining box becomes the assignment's new right-hand side.
                        Parent.RValue = newbox;

                        NormalizeBoxTree(nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem), false);
                        PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                        long lngPosAsLong = NWLElementPosition.Combine(ibt.Id, ForeignBoxInsertPositionFlag);
                        Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), 0);
                        return true;
                    }
                }
            }
            else
            {
                // With no single range and a parallel parent, the focused work object and the
                // pasted tree are combined in a new AND or OR box that takes the focused slot.
                if (nwlcursel.Parent is IBoxTreeParallel)
                {
                    /// Die Vorgabe ist ein freier Anschluß eines parallelen Blocks
                    IBoxTreeParallel Parent = nwlcursel.Parent as IBoxTreeParallel;

                    IBoxTreeBox newbox = APEnvironment.CreateBoxTreeBox();
                    newbox.BoxType = (pos == Pos.Up || pos == Pos.Down) ? "OR" : "AND";
                    newbox.CallType = (pos == Pos.Up || pos == Pos.Down) ? Operator.Or : Operator.And;
                    newbox.Instance.OperandExpr = null;
                    if (pos == Pos.Left || pos == Pos.Up)
                    {
                        newbox.AppendInputItem(ibt);
                        newbox.AppendInputItem((IBoxTree)nwlcursel.WorkObject);
                    }
                    else
                    {
                        newbox.AppendInputItem((IBoxTree)nwlcursel.WorkObject);
                        newbox.AppendInputItem(ibt);
                    }
                    // An IndexInParent of -1 is handled by setting input tree 0 of the parallel
                    // tree itself; any other index is replaced through Set.
                    if (nwlcursel.IndexInParent == -1)
                    {
                        ((IBoxTree)Parent).SetInputTree(0, newbox);
                    }
                    else
                    {
                        Parent.Set(nwlcursel.IndexInParent, newbox);
                    }
                    // This path does not call Select, so the selection is not moved to the pasted
                    // element.
                    NormalizeBoxTree(nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem), false);
                    PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                    return true;
                }
                else if (ibt is IBoxTreeOperand && _dmView == NWLDisplayMode.IL)
                {
                    // In IL view an operand paste is handled here only when the network item and
                    // the work object are both operands or both boxes; any other pairing falls
                    // through to the assignment case below.
                    if ((nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem) is IBoxTreeOperand &&
                        nwlcursel.WorkObject is IBoxTreeOperand) ||
                        (nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem) is IBoxTreeBox &&
                        nwlcursel.WorkObject is IBoxTreeBox))
                    {
                        /// Die Vorgabe ist ein Step,
                        /// oder ein freier Anschluß einer Box(z.B. eine Funktion),
                        /// und das einzufügende Eleement ist vom Typ <operand>
                        IBoxTreeBox newbox = APEnvironment.CreateBoxTreeBox();

                        String boxname; Operator operatorType;
                        if (pos == Pos.Up || pos == Pos.Down)
                        {
                            boxname = "OR";
                            operatorType = Operator.Or;
                        }
                        else
                        {
                            boxname = "AND";
                            operatorType = Operator.And;
                        }

                        newbox.BoxType = boxname;
                        newbox.CallType = operatorType;
                        if (pos == Pos.Left || pos == Pos.Up)
                        {
                            newbox.AppendInputItem(ibt);
                            newbox.AppendInputItem((IBoxTree)nwlcursel.WorkObject);
                        }
                        else
                        {
                            newbox.AppendInputItem((IBoxTree)nwlcursel.WorkObject);
                            newbox.AppendInputItem(ibt);
                        }

                        // Under a demux parent the new box replaces the focused input; otherwise
                        // it replaces the whole network item.
                        if (nwlcursel.Parent is IBoxTreeDemux)
                        {
                            (nwlcursel.Parent as IBoxTreeDemux).SetInputTree(nwlcursel.IndexInParent, newbox);
                        }
                        else
                        {
                            // The item is inserted before the old one and the old item, now one
                            // slot further on, is removed: items [A,B] at index 1 become [A,N,B]
                            // and then [A,N].
                            nwlcursel.CurrentNetwork.InsertTree(nwlcursel.IndexNetworkItem, newbox);
                            nwlcursel.CurrentNetwork.RemoveNetworkItem(nwlcursel.IndexNetworkItem + 1);
                        }
                        PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                        // From here on the selection uses Common.GetElementPos for the pasted tree
                        // and -1 as Select's second argument, unlike the flag and 0 used in the
                        // range branches.
                        long lngPosAsLong = Common.GetElementPos(ibt, _dmView);
                        Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), -1);

                        return true;
                    }
                }

                // When the network item is an assignment with a right-hand side, the pasted tree
                // is chained in front of it: the old right-hand side feeds the main input of the
                // pasted tree's upper-left box and the pasted tree becomes the new right-hand
                // side.
                IBoxTreeAssign assign = nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem) as IBoxTreeAssign;
                if (assign != null)
                {
                    IBoxTree rvalue = assign.RValue;
                    if (rvalue != null)
                    {
                        IBoxTree addValueAfterParent = null;
                        UpperLeftBoxExplorer uleExplorer = new UpperLeftBoxExplorer(ibt);

                        if (uleExplorer.Result != null)
                        {
                            int indexOfMainInput = this.Adapter.MainInput(uleExplorer.Result);

                            addValueAfterParent = ibt;

                            // alte inputs einsammeln
                            IBoxTree[] oldInputs = uleExplorer.Result.InputItemList;
                            // Empties the box so the loop below can rebuild its inputs from
                            // oldInputs in the original order.
                            for (int i = 0; i < oldInputs.Length; i++)
                            {
                                uleExplorer.Result.RemoveInputItem(0);
                            }

                            // neuen input einsetzen
                            for (int i = 0; i < oldInputs.Length; i++)
                            {
                                // At the main index the old right-hand side goes in; in IL view an
                                // operand already there is kept by ANDing the two into a new box,
                                // while in other views the old main input is dropped.
                                if (i == indexOfMainInput)
                                {
                                    if (_dmView == NWLDisplayMode.IL && (oldInputs[i] is IBoxTreeOperand))
                                    {
                                        IBoxTreeBox box = APEnvironment.CreateBoxTreeBox();
                                        box.BoxType = "AND";
                                        box.CallType = Operator.And;
                                        box.Instance.OperandExpr = null;
                                        box.AppendInputItem(rvalue);
                                        box.AppendInputItem(oldInputs[i]);

                                        uleExplorer.Result.AppendInputItem(box);
                                    }
                                    else
                                    {
                                        uleExplorer.Result.AppendInputItem(rvalue);
                                    }
                                }
                                else if (i == indexOfMainInput && oldInputs[i] is IBoxTreeOperand &&
                                         string.IsNullOrEmpty(((IBoxTreeOperand)oldInputs[i]).Operand.OperandExpr.Trim()))
                                {
                                    // wenn anstelle der IBoxTreeOperand der Editor anzeigt, dann leer löschen
                                }
                                else
                                {
                                    uleExplorer.Result.AppendInputItem(oldInputs[i]);
                                }
                            }
                        }
                        else
                        {
                            // Without a box in the pasted tree, the old right-hand side and the
                            // pasted tree are ANDed, the right-hand side first whatever pos is.
                            IBoxTreeBox box = APEnvironment.CreateBoxTreeBox();
                            box.BoxType = "AND";
                            box.CallType = Operator.And;
                            box.Instance.OperandExpr = null;
                            box.AppendInputItem(rvalue);
                            box.AppendInputItem(ibt);
                            addValueAfterParent = box;
                        }
                        // Holds either the pasted tree with the old right-hand side wired in, or
                        // the new AND box.
                        assign.RValue = addValueAfterParent;
                        NormalizeBoxTree(nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem), false);
                        PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                        long lngPosAsLong = Common.GetElementPos(ibt, _dmView);
                        Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), -1);

                        return true;
                    }
                }

                // A focused box with no parent whose element type equals
                // TransitionTrueElementType: the box becomes the first input of the pasted tree's
                // upper-left box, or is ANDed with the pasted tree when no such box exists.
                if ((nwlcursel.WorkObject is IBoxTreeBox) && nwlcursel.TypeOfFocusedElement == TransitionTrueElementType && nwlcursel.Parent == null)
                {
                    IBoxTreeBox workObject = (nwlcursel.WorkObject as IBoxTreeBox);
                    // newRoot starts as a fresh AND box and is kept only when the pasted tree has
                    // no upper-left box; otherwise it is replaced by the pasted tree.
                    IBoxTree newRoot = APEnvironment.CreateBoxTreeBox();
                    ((IBoxTreeBox)newRoot).BoxType = "AND";
                    ((IBoxTreeBox)newRoot).CallType = Operator.And;

                    /// Vorgabe: empty transition
                    UpperLeftBoxExplorer expl = new UpperLeftBoxExplorer(ibt);

                    if (expl.Result != null)
                    {
                        // Saves the existing inputs while the box is emptied so they can follow
                        // the work object: inputs [p,q] become [work, p, q].
                        LList<IBoxTree> existingChildren = new LList<IBoxTree>();
                        IBoxTree[] oldInputs = expl.Result.InputItemList;
                        for (int i = 0; i < oldInputs.Length; i++)
                        {
                            existingChildren.Add(oldInputs[i]);
                            expl.Result.RemoveInputItem(0);
                        }
                        expl.Result.AppendInputItem(workObject);
                        existingChildren.ForEach(p =>
                        {
                            expl.Result.AppendInputItem(p);
                        });
                        newRoot = ibt;
                    }
                    else
                    {
                        ((IBoxTreeBox)newRoot).AppendInputItem(workObject);
                        ((IBoxTreeBox)newRoot).AppendInputItem(ibt);
                    }
                    // Inserting at the item index and then removing index + 1 replaces the old
                    // network item with the new root.
                    nwlcursel.CurrentNetwork.InsertTree(nwlcursel.IndexNetworkItem, newRoot);
                    nwlcursel.CurrentNetwork.RemoveNetworkItem(nwlcursel.IndexNetworkItem + 1);
                    PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                    long lngPosAsLong = Common.GetElementPos(ibt, _dmView);
                    Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), -1);

                    return true;
                }
                // A focused demux goes into the upper-left box of the pasted tree at its
                // MainInputIndex, or index 0 when that box is not an IBoxTreeBox8, and the old
                // inputs are shifted around it.
                if (nwlcursel.WorkObject is IBoxTreeDemux)
                {
                    IBoxTree newDemuxParent = null;
                    UpperLeftBoxExplorer expl = new UpperLeftBoxExplorer(ibt);
                    // This needs the pasted tree itself to be an IBoxTreeBox; otherwise the demux
                    // and the pasted tree are ANDed in a new box.
                    if (expl.Result != null && ibt is IBoxTreeBox)
                    {
                        int index = (expl.Result as IBoxTreeBox8)?.MainInputIndex ?? 0;
                        newDemuxParent = ibt;
                        IBoxTree[] oldInputs = expl.Result.InputItemList;
                        for (int i = 0; i < oldInputs.Length; i++)
                        {
                            expl.Result.RemoveInputItem(0);
                        }
                        // Runs one step past the old count to make room for the demux: items
                        // before index keep their place, and later steps read oldInputs[i - 1]. An
                        // empty operand that sat at the main slot is skipped, so [p, e, q] with
                        // index 1 becomes [p, demux, q].
                        for (int i = 0; i < (oldInputs.Length + 1); i++)
                        {
                            if (i == index)
                            {
                                expl.Result.AppendInputItem(nwlcursel.WorkObject as IBoxTree);
                            }
                            else if (i - 1 == index && oldInputs[i - 1] is IBoxTreeOperand &&
                                    string.IsNullOrEmpty(((IBoxTreeOperand)oldInputs[i - 1]).Operand.OperandExpr.Trim()))
                            {
                                // wenn anstelle der IBoxTreeOperand der Editor anzeigt, dann leer löschen
                            }
                            else
                            {
                                expl.Result.AppendInputItem(oldInputs[i < index ? i : i - 1]);
                            }
                        }
                    }
                    else
                    {
                        IBoxTreeBox newbox = APEnvironment.CreateBoxTreeBox();
                        newbox.BoxType = "AND";
                        newbox.CallType = Operator.And;
                        newbox.Instance.OperandExpr = null;
                        newbox.AppendInputItem(nwlcursel.WorkObject as IBoxTree);
                        newbox.AppendInputItem(ibt);
                        newDemuxParent = newbox;
                    }
                    // SetTree replaces the item in place, where the earlier branches insert a new
                    // item and remove the old one.
                    nwlcursel.CurrentNetwork.SetTree(nwlcursel.IndexNetworkItem, newDemuxParent);
                    PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                    long lngPosAsLong = Common.GetElementPos(ibt, _dmView);
                    Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), -1);

                    return true;
                }
                // The remaining parentless case: a parallel tree takes the first selected item as
                // its input 0, and any other tree gets the network item wired into its upper-left
                // box's main input before Adapter.ReplaceOrSetTree is called.
                if (nwlcursel.Parent == null)
                {
                    if (ibt as IBoxTreeParallel != null)
                    {
                        ibt.SetInputTree(0, nwlcursel.SelectedItems[0] as IBoxTree);
                    }
                    else
                    {
                        UpperLeftBoxExplorer expl = new UpperLeftBoxExplorer(ibt);
                        if (expl.Result != null)
                        {
                            int index = (expl.Result as IBoxTreeBox8)?.MainInputIndex ?? 0;
                            // The item now at the main input, or null when the box has fewer
                            // inputs than that index.
                            var tree = expl.Result.InputItemList.Length > index ? expl.Result.InputItemList[index] : null;
                            if (expl.Result.InputItemList.Length > index)
                            {
                                var io = tree as IBoxTreeOperand;
                                // A BOOL operand at the main input, compared with exact case here,
                                // is ANDed with the work object in a new box in that slot, and the
                                // pasted tree becomes the network item; this path records its own
                                // action and returns true.
                                if (io != null && io.Operand.Type == "BOOL")
                                {
                                    IBoxTreeBox bx = APEnvironment.CreateBoxTreeBox();
                                    bx.BoxType = "AND";
                                    bx.CallType = Operator.And;
                                    bx.Instance.OperandExpr = null;
                                    bx.AppendInputItem(nwlcursel.WorkObject as IBoxTree);
                                    bx.AppendInputItem(io);
                                    ((IBoxTree)expl.Result).SetInputTree(index, bx);
                                    nwlcursel.CurrentNetwork.SetTree(nwlcursel.IndexNetworkItem, ibt);
                                    PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
                                    long lngPosAsLong = Common.GetElementPos(ibt, _dmView);
                                    Select(PositionHelper.CombinePosition(lngPosAsLong, (short)0), -1);
                                    return true;
                                }
                                ((IBoxTree)expl.Result).SetInputTree(index, nwlcursel.CurrentNetwork.GetTree(nwlcursel.IndexNetworkItem));
                            }
                            // If the replaced main input was an operand, it is appended again at
                            // the end of the box's inputs; a null tree fails this test.
                            if (tree is IBoxTreeOperand)
                            {
                                expl.Result.AppendInputItem(tree);
                            }
                        }
                    }
                    // The adapter puts the pasted tree at the network item, using the selection
                    // for context.
                    Adapter.ReplaceOrSetTree(nwlcursel, nwlcursel.IndexNetworkItem, ibt);
                }
                // This path returns false, whether or not the block above ran.
                return false;
            }
            // Reached when the single range has a parent or a shape that none of the branches
            // above handles.
            return false;
        }

        internal bool LadderPaste(string[] arguments, Pos Position)
        {
            // Only clipboard content in the adapter's ClipboardTree format that turns out to be an
            // IBoxTree is pasted; anything else returns false at once.
            IBoxTree boxtree = GetObjectFromClipboard(Adapter.ClipboardTree) as IBoxTree;
            if (boxtree != null)
            {
                // Clears the IDs the tree carried on the clipboard before it is inserted into the
                // network.
                boxtree.ClearID();
                INWLImplementationObject impl = GetImplementationObject(false);
                // Builds the selection from the argument strings against the current
                // implementation object, which PasteIfPossible then reads for its parent, ranges
                // and focused element.
                NWLCurrentSelection nwlcursel = new NWLCurrentSelection(arguments, 0, impl, true);

                return PasteIfPossible(nwlcursel, boxtree, Position);
            }
            return false;
        }

        /// <summary>
        /// Finds the graphic cell of the given network, then returns in ascending order the index
        /// of each IL line whose statement Id or operand Id matches a selected cell inside it.
        /// </summary>
        private int[] GetILStatementSelection(INetworkWithIL inwil)
        {
            LList<int> selection = new LList<int>();

            GfxCellCollection cells = _gfxEdControl.Cells;

            GfxCellCollection networkCells = null;
            // Network cells are tagged with the network's Id combined with 0; this is the tag
            // searched for.
            long netid = NWLElementPosition.Combine(inwil.Id, 0);
            for (int t = 0; t < cells.Count; t++)
            {
                NWLNetworkCell cell = cells[t] as NWLNetworkCell;
                if (cell != null)
                {
                    // The tag must be a boxed long before it is compared, so cells with other tag
                    // types are skipped.
                    if (cell.Tag is long && (long)cell.Tag == netid)
                    {
                        networkCells = cell.Cells;
                        break;
                    }
                }
            }

            for (int i = 0; i < inwil.ILLineCount; i++)
            {
                IILStatement iwli = inwil.GetILLine(i);
                for (int j = 0; j < networkCells.Count; j++)
                {
                    if (networkCells[j].Selected)
                    {
                        // Only the item id part of the cell's position tag is compared, so a cell
                        // matches a line through either its statement or its operand.
                        long id = NWLElementPosition.GetItemId((long)networkCells[j].Tag);
                        if (iwli.Id == id || (iwli.Operand != null && iwli.Operand.Id == id))
                        {
                            selection.Add(i);
                            break;
                        }
                    }
                }
            }
            return selection.ToArray();
        }

        private IBoxTree GetTopLevelTreeAfterDelete(INetwork inw, int iStartIndex)
        {
            // Searches forward from iStartIndex for the first item that holds a tree, and falls
            // back to searching backward from the last item; with items [A, null, null] and start
            // 1, the forward scan runs off the end and the backward scan returns A.
            int i = iStartIndex;
            while (i < inw.NetworkItemCount && inw.GetTree(i) == null)
            {
                i++;
            }
            if (i >= inw.NetworkItemCount)
            {
                i = inw.NetworkItemCount - 1;
                while (i >= 0 && inw.GetTree(i) == null)
                {
                    i--;
                }
            }
            if (i >= 0)
            {
                return inw.GetTree(i);
            }

            // Reached when every item is null or the network has no items.
            return null;
        }
    }
}
