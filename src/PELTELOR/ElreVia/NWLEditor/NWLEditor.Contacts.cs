/*
 * Inserts a BOOL contact operand into the box tree of the selected network, either in series (an
 * "AND" box) or in parallel (an "OR" box), and adds a default label to a network. InsertContact
 * reads a negation flag, operand text and a position from the first three arguments, builds the
 * selection from the rest, and adjusts the position for certain focused elements. It then either
 * splits a range selection, hands a multi-range parallel insert to InsertParallelBranch, or
 * replaces or wraps the selected element. Each path that changes the tree normalizes it, commits
 * it through PerformAction with a ReplaceNetworkAction, selects the new operand and returns its
 * Id. InsertLabel commits a ChangeTextAction the same way and then selects the new label text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ProjectLocalization;

namespace PELTELOR.ElreVia.NWLEditor
{
    public partial class NWLEditor : UserControl,
        IHasToolBoxItems2,
        IHasToolBoxItems,
        IHasBookmarks,
        IPrintableEx,
        IHasModifiableBreakpoints,
        INotifyOnVisibilityChanged,
        IHasAssociatedOnlineHelpTopic,
        IEditorBasedFindReplace,
        ISupportsMultiSelection,
        ISupportsUpdatePins,
        IEditor,
        INWLEditorView,
        IEditorView,
        IView,
        IHasOnlineMode3,
        IHasOnlineMode2,
        IHasOnlineMode,
        ILocalizableEditor,
        ISupportOnlineInstancePreselection
    {
        #region Private Methods
        #region Commands

        #region Insert
        /// <summary>
        /// Returns the Id of the new operand box, or -1 when there is no implementation object or
        /// the selection has no current network. arguments[0] is the negation flag, arguments[1]
        /// the operand text, arguments[2] the position, and entries from index 3 on are read by
        /// NWLCurrentSelection. bParallel picks an OR branch over an AND series for every combining
        /// box built below, except the AND box used around a selected parallel object.
        /// </summary>
        internal Int64 InsertContact(string[] arguments, Boolean bParallel)
        {
            String branchType;
            Operator callType;

            // Only the text "1" sets the negation flag. A null entry converts to 0, and
            // non-numeric text makes Convert.ToInt32 throw before anything is changed.
            Boolean bNegated = Convert.ToInt32(arguments[0]) == 1;
            // A null operand becomes the empty string, so an operand that is missing and one that
            // is blank take the same paths later.
            string operand = string.IsNullOrEmpty(arguments[1]) ? string.Empty : arguments[1];
            Pos pos = Common.ToPosition(arguments[2]);

            // When set, the new operand takes the place of the focused contact instead of being
            // combined with it, and the range-selection handling below is skipped.
            Boolean addOne = false;

            // The text "OR"/"AND" becomes BoxType and the Operator becomes CallType of each
            // combining box, so the two must stay in step.
            if (bParallel)
            {
                branchType = "OR";
                callType = Operator.Or;
            }
            else
            {
                branchType = "AND";
                callType = Operator.And;
            }

            INWLImplementationObject implObject = GetImplementationObject(false);

            if (implObject != null)
            {
                // Selection data is parsed from argument index 3 on. An IndexCurrentNetwork of -1
                // means no network was resolved, so the method returns before changing anything.
                NWLCurrentSelection currentSelection = new NWLCurrentSelection(arguments, 3, implObject, true);
                if (currentSelection.IndexCurrentNetwork == -1)
                {
                    return -1;
                }
                // This operand box is the element inserted by every path, and its Id is the return
                // value.
                IBoxTreeOperand operandBoxTree = APEnvironment.CreateBoxTreeOperand();
                operandBoxTree.Operand.Type = "BOOL";

                //untersuche ob die Einfügungsmarke vor dem letzten Element (Contact) ist
                addOne = (pos == Pos.Inside && _gfxEdControl.FocusedCell != null && _gfxEdControl.FocusedCell is NWLContactCell);

                // The Boolean flag is set only when the operand supports IOperand2, and it is true
                // only in the LD view.
                if (operandBoxTree.Operand is IOperand2)
                {
                    (operandBoxTree.Operand as IOperand2).Boolean = (this.View == NWLDisplayMode.LD);
                }

                ((operandBoxTree.Flags as IFlags2).Negation2) = bNegated;

                // Explicit operand text wins. Otherwise, when the caret is inside a focused
                // contact that is being replaced, the old expression is copied, so swapping a
                // contact keeps its variable. For example, replacing a contact on "xStart" with no
                // text given gives the new contact "xStart" as well.
                if (!String.IsNullOrEmpty(operand))
                {
                    operandBoxTree.Operand.OperandExpr = operand;
                }
                else if (addOne && currentSelection.WorkObject is IBoxTreeOperand)
                {
                    operandBoxTree.Operand.OperandExpr = (currentSelection.WorkObject as IBoxTreeOperand).Operand.OperandExpr;
                }

                // Only the first matching case in this chain applies. Each case turns the
                // requested position into Right for a particular mix of work-object type,
                // focused-element type code, parent and position. For example, Left on a demux
                // becomes Right, and so does Left on a box whose parent is an assign.
                if (currentSelection.WorkObject is IBoxTreeDemux && pos == Pos.Left)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.TypeOfFocusedElement == 0x0000B00000000000)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.WorkObject is IBoxTreeBox && currentSelection.TypeOfFocusedElement == 0x0000200000000000)
                {
                    // For a box with this focused-element code, only Left and Inside are moved to
                    // Right. Down and Right stay as they were.
                    if (pos == Pos.Left || pos == Pos.Inside)
                    {
                        pos = Pos.Right;
                    }
                }
                else if ((currentSelection.WorkObject is IBoxTreeOperand || currentSelection.WorkObject is IBoxTreeBox)
                    && currentSelection.TypeOfFocusedElement == 0x0000100000000000)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.WorkObject is IBoxTreeBox
                        && currentSelection.Parent is IBoxTreeAssign && pos == Pos.Left)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.WorkObject is IBoxTreeDemux && currentSelection.TypeOfFocusedElement ==
                        0x0000700000000000 && pos == Pos.Inside)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.TypeOfFocusedElement == 0x0000900000000000)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.WorkObject is IBoxTreeTerminator
                    && (currentSelection.WorkObject as IBoxTreeTerminator).Input == null)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.WorkObject is IBoxTreeParallel
                  && currentSelection.TypeOfFocusedElement == 0x0000500000000000)
                {
                    pos = Pos.Right;
                }
                else if (currentSelection.WorkObject is IBoxTreeOperand &&
                    currentSelection.TypeOfFocusedElement == 0x0000500000000000)
                {
                    pos = Pos.Right;
                }

                // The range path runs only when ranges exist, the work object is not a parallel
                // object, and no in-place replacement is pending.
                BoxTreeRangeSelection brangeSelection = new BoxTreeRangeSelection(currentSelection);
                IBoxTreeParallel parallelObjectOld = currentSelection.WorkObject as IBoxTreeParallel;
                if (brangeSelection.Ranges != null && parallelObjectOld == null && !addOne)
                {
                    IBoxTreeBox boxParent = null;
                    // With a single range, the parent box is the range's parent, or the RValue of
                    // that parent when the parent is an assign.
                    if (brangeSelection.Ranges.Count == 1)
                    {
                        //only one element is selected
                        BoxTreeRange childRange = brangeSelection.Ranges[0];
                        if (childRange.Parent is IBoxTreeAssign)
                        {
                            boxParent = (childRange.Parent as IBoxTreeAssign).RValue as IBoxTreeBox;
                        }
                        else
                        {
                            boxParent = childRange.Parent as IBoxTreeBox;
                        }
                        if (boxParent != null)
                        {
                            // The box type is compared upper-cased and trimmed here, so "and "
                            // matches "AND".
                            string boxTypeNew = boxParent.BoxType.ToUpperInvariant().Trim();

                            // Ordinary stays false unless the box implements IBoxTreeBox4, so an
                            // AND/OR box without that interface is always split below.
                            bool ordinary = false;
                            if (boxParent is IBoxTreeBox4)
                            {
                                ordinary = (boxParent as IBoxTreeBox4).Ordinary;
                            }
                            // The selected inputs of a non-ordinary AND/OR box are moved into a
                            // new box of the same type and call type. That group is then combined
                            // with the new operand and put back at the range's start.
                            if (ordinary == false && (boxTypeNew == "AND" || boxTypeNew == "OR"))
                            {
                                // if only some elements of a Box with Type <And> or <Or> are selected, extract the Selection
                                IBoxTreeBox newAndBox = APEnvironment.CreateBoxTreeBox();
                                newAndBox.BoxType = boxTypeNew;
                                newAndBox.CallType = boxParent.CallType;
                                newAndBox.Instance.OperandExpr = null;
                                IBoxTree[] inputItemList = boxParent.InputItemList;
                                IBoxTreeBox6 boxParent6 = boxParent as IBoxTreeBox6;
                                IBoxTreeBox6 newAndBox6 = newAndBox as IBoxTreeBox6;
                                // Items are read from inputItemList by i, while the flag copy and
                                // the removal both use StartIndex on every pass. For a range 2..4,
                                // items 2, 3 and 4 are appended, and the removal at index 2
                                // happens three times.
                                for (int i = childRange.StartIndex; i <= childRange.EndIndex; i++)
                                {
                                    newAndBox.AppendInputItem(inputItemList[i]);
                                    if (boxParent6 != null && newAndBox6 != null)
                                    {
                                        // The target is the flag of the input just appended to the
                                        // new box, and the source is the parent's flag at
                                        // StartIndex. It runs only when both boxes implement
                                        // IBoxTreeBox6.
                                        CopyFlags(newAndBox6.InputFlags[newAndBox6.InputFlags.Length - 1], boxParent6.InputFlags[childRange.StartIndex]);
                                    }
                                    boxParent.RemoveInputItem(childRange.StartIndex);
                                }
                                // For Right or Down the new operand goes after the extracted
                                // group. For any other position it goes before.
                                IBoxTreeBox newOrAndBox = APEnvironment.CreateBoxTreeBox();
                                newOrAndBox.BoxType = branchType;
                                newOrAndBox.CallType = callType;
                                newOrAndBox.Instance.OperandExpr = null;
                                if (pos == Pos.Right || pos == Pos.Down)
                                {
                                    newOrAndBox.AppendInputItem(newAndBox);
                                    newOrAndBox.AppendInputItem(operandBoxTree);
                                }
                                else
                                {
                                    newOrAndBox.AppendInputItem(operandBoxTree);
                                    newOrAndBox.AppendInputItem(newAndBox);
                                }
                                // The combined box takes the position of the removed group. The
                                // network tree is then normalized before the change is committed
                                // and the new operand is selected.
                                boxParent.InsertInputItem(childRange.StartIndex, newOrAndBox);
                                NormalizeBoxTree(
                                    currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem), false);
                                PerformAction(new ReplaceNetworkAction(this, currentSelection.IndexCurrentNetwork
                                    , currentSelection.CurrentNetwork));
                                // With operand text given, the operand box's position, combined
                                // with this code, is selected with length -1. Otherwise the
                                // operand's expression is selected over its full length. The same
                                // selection is made in every committing path.
                                if (!String.IsNullOrEmpty(operand))
                                {
                                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(operandBoxTree.Id,
                                        0x0000600000000000), 0), -1);
                                }
                                else
                                {
                                    Select(PositionHelper.CombinePosition(
                                        NWLElementPosition.Combine(operandBoxTree.Operand.Id, 0), 0), operandBoxTree.Operand.OperandExpr.Length);
                                }
                                return operandBoxTree.Id;
                            }
                            // For a parallel insert on a focused element with this code, the whole
                            // parent box is wrapped, not just part of its inputs. This is reached
                            // only when the box was not split above.
                            if (bParallel && currentSelection.TypeOfFocusedElement == 0x0000500000000000)
                            {
                                IBoxTree parentTree = null;
                                // The explorer finds the tree that contains boxParent, because the
                                // wrapping box must replace boxParent there at input 0.
                                INWLElementExplorer expl = APEnvironment.CreateElementExplorer();
                                expl.Find(boxParent.Id, currentSelection.CurrentNetwork);
                                parentTree = expl.Parent as IBoxTree;
                                if (parentTree != null)
                                {
                                    IBoxTreeBox newOrBox = APEnvironment.CreateBoxTreeBox();
                                    newOrBox.BoxType = branchType;
                                    newOrBox.CallType = callType;
                                    newOrBox.Instance.OperandExpr = null;
                                    // Here only Down places the new operand after the box. Right
                                    // and every other position put it first, unlike the split case
                                    // above.
                                    if (pos == Pos.Down)
                                    {
                                        newOrBox.AppendInputItem(boxParent);
                                        newOrBox.AppendInputItem(operandBoxTree);
                                    }
                                    else
                                    {
                                        newOrBox.AppendInputItem(operandBoxTree);
                                        newOrBox.AppendInputItem(boxParent);
                                    }
                                    parentTree.SetInputTree(0, newOrBox);
                                    NormalizeBoxTree(
                                        currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem), false);
                                    PerformAction(new ReplaceNetworkAction(this, currentSelection.IndexCurrentNetwork,
                                        currentSelection.CurrentNetwork));
                                    if (!String.IsNullOrEmpty(operand))
                                    {
                                        Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(operandBoxTree.Id,
                                            0x0000600000000000), 0), -1);
                                    }
                                    else
                                    {
                                        Select(PositionHelper.CombinePosition(
                                            NWLElementPosition.Combine(operandBoxTree.Operand.Id, 0), 0), operandBoxTree.Operand.OperandExpr.Length);
                                    }
                                    return operandBoxTree.Id;
                                }
                            }
                        }
                    }
                    else if (bParallel) // only if ranges.Count > 1
                    {
                        //more elements are selected
                        IBoxTree parentLeft = brangeSelection.Ranges.Last().Parent;
                        // For several ranges, parentLeft and rightIndex come from the last range,
                        // while parentRight and leftIndex come from the first range (its
                        // EndIndex). Together they mark the two ends that the parallel branch must
                        // span.
                        IBoxTree parentRight = brangeSelection.Ranges.First().Parent;

                        int rightIndex = brangeSelection.Ranges.Last().StartIndex;
                        int leftIndex = brangeSelection.Ranges.First().EndIndex;

                        IBoxTree ObjectOne = null;
                        IBoxTree ObjectTwo = null;

                        bool bElementBox = false;
                        bool bElementBoxTwo = false;

                        INWLElementExplorer expl;

                        // ObjectOne is the element at rightIndex of a box, the RValue of an
                        // assign, or is resolved through a parallel object.
                        if (parentLeft is IBoxTreeBox)
                        {
                            Debug.Assert((parentLeft as IBoxTreeBox).InputItemList.Length > rightIndex);
                            ObjectOne = (parentLeft as IBoxTreeBox).InputItemList[rightIndex];
                        }
                        else if (parentLeft is IBoxTreeAssign)
                        {
                            ObjectOne = (parentLeft as IBoxTreeAssign).RValue;
                        }
                        else if (parentLeft is IBoxTreeParallel)
                        {
                            // On a parallel object, index -1 means its Input. Otherwise the
                            // parallel object itself is used, unless its input is a box of type
                            // exactly "AND" (case-sensitive here). In that case the last item of
                            // that box is used and bElementBox is set.
                            if (rightIndex == -1)
                            {
                                ObjectOne = (parentLeft as IBoxTreeParallel).Input;
                            }
                            else
                            {
                                ObjectOne = parentLeft;
                                IBoxTreeParallel tmp = parentLeft as IBoxTreeParallel;
                                if (tmp.Input is IBoxTreeBox)
                                {
                                    IBoxTreeBox tmp2 = tmp.Input as IBoxTreeBox;
                                    if (tmp2.BoxType == "AND")
                                    {
                                        ObjectOne = tmp2.InputItemList.Last();
                                        bElementBox = true;
                                    }
                                }
                            }
                        }

                        // The parent and grandparent of parentRight are needed for the regrouping
                        // test below.
                        expl = APEnvironment.CreateElementExplorer();
                        expl.Find(parentRight.Id, currentSelection.CurrentNetwork);


                        // When the first range ends on the last item of a box, and that box sits
                        // inside the same parallel object that is parentLeft, with rightIndex -1
                        // and a grandparent present, the right end moves up to the grandparent so
                        // that the whole group is spanned.
                        if (parentRight is IBoxTreeBox && expl.Parent is IBoxTreeParallel &&
                            (parentRight as IBoxTreeBox).InputItemList.Length - 1 == leftIndex &&
                            expl.Parent.Id == parentLeft.Id && rightIndex == -1 && expl.ParentParent != null)
                        {
                            // if child is in a IBoxTreeParallel right and left is the second item, group together
                            INWLItem parentParent = expl.ParentParent;
                            if (parentParent is IBoxTreeBox)
                            {
                                parentRight = parentParent as IBoxTreeBox;
                                // In a box grandparent, the index becomes the position of the
                                // parallel object. In an assign grandparent it is 0.
                                leftIndex = expl.IndexInParentParent;
                            }
                            else if (parentParent is IBoxTreeAssign)
                            {
                                parentRight = parentParent as IBoxTreeAssign;
                                leftIndex = 0;

                            }
                        }

                        // If an item follows leftIndex, ObjectTwo is that next item and
                        // bElementBoxTwo is set. For a box with 3 inputs, leftIndex 1 becomes 2,
                        // while leftIndex 2 stays at 2.
                        if (parentRight is IBoxTreeBox)
                        {
                            Debug.Assert((parentRight as IBoxTreeBox).InputItemList.Length > leftIndex);
                            if ((parentRight as IBoxTreeBox).InputItemList.Length > leftIndex + 1)
                            {
                                leftIndex = leftIndex + 1;
                                bElementBoxTwo = true;
                            }
                            ObjectTwo = (parentRight as IBoxTreeBox).InputItemList[leftIndex];
                        }
                        else if (parentRight is IBoxTreeAssign)
                        {
                            ObjectTwo = (parentRight as IBoxTreeAssign).RValue;
                        }
                        else if (parentRight is IBoxTreeParallel)
                        {
                            ObjectTwo = parentRight;
                            bElementBoxTwo = true;
                        }
                        // When both ends resolve, two copies of the arguments are made with
                        // entries 4 and 6 rewritten, each is parsed into its own selection, and
                        // InsertParallelBranch does the insert and supplies the return value.
                        // Otherwise control falls through to the general path below.
                        if ((ObjectOne != null) && (ObjectTwo != null))
                        {
                            string[] firstRangeArgs = new string[arguments.Length];
                            string[] secondRangeArgs = new string[arguments.Length];

                            arguments.CopyTo(firstRangeArgs, 0);
                            arguments.CopyTo(secondRangeArgs, 0);
                            // The suffix names the side of each end element. ObjectOne takes
                            // ",Right" when bElementBox is set and ",Left" otherwise, and
                            // ObjectTwo takes the reverse. An element with Id 17 and bElementBox
                            // false gives "17,Left".
                            firstRangeArgs[4] = firstRangeArgs[6] = ObjectOne.Id + (bElementBox ? ",Right" : ",Left");
                            secondRangeArgs[4] = secondRangeArgs[6] = ObjectTwo.Id + (bElementBoxTwo ? ",Left" : ",Right");

                            NWLCurrentSelection csCurrentSelectionfirst = new NWLCurrentSelection(firstRangeArgs, 3, implObject, true);
                            NWLCurrentSelection tmpcs01 = new NWLCurrentSelection(secondRangeArgs, 3, implObject, true);

                            return InsertParallelBranch(csCurrentSelectionfirst, tmpcs01, pos, bNegated);
                        }
                    }
                }

                // A selected bare operand is not itself a box tree, so the operand box that holds
                // it is looked up through the parent, the assign's RValue, or the network item.
                IBoxTree replacedObject = currentSelection.WorkObject as IBoxTree;

                if (replacedObject == null && currentSelection.WorkObject is IOperand)
                {
                    IBoxTreeOperand nOpBoxTree = null;
                    if (currentSelection.Parent is IBoxTreeBox)
                    {
                        IBoxTree[] inputTrees = ((IBoxTreeBox)currentSelection.Parent).InputItemList;
                        // The index is checked against the parent's input count before it is used,
                        // so an index of -1 or one that is too large leaves nOpBoxTree null.
                        if (currentSelection.IndexInParent >= 0 && currentSelection.IndexInParent < inputTrees.Length)
                        {
                            nOpBoxTree = inputTrees[currentSelection.IndexInParent] as IBoxTreeOperand;
                        }
                    }
                    else if (currentSelection.Parent is IBoxTreeAssign
                        && currentSelection.IndexInParent == 0)
                    {
                        nOpBoxTree = ((IBoxTreeAssign)currentSelection.Parent).RValue as IBoxTreeOperand;
                    }
                    else if (currentSelection.Parent == null)
                    {
                        nOpBoxTree = currentSelection.CurrentNetwork.GetTree(
                            currentSelection.IndexNetworkItem) as IBoxTreeOperand;
                    }
                    // The found box is accepted only if it holds the very same operand object; ==
                    // on these interface types compares references.
                    if (nOpBoxTree != null && nOpBoxTree.Operand == currentSelection.WorkObject)
                    {
                        replacedObject = nOpBoxTree;
                    }
                }

                // With nothing selected, the operand becomes its own network item when the network
                // is empty or its last item is null. Otherwise the last item, or the RValue if
                // that item is an assign, is combined with the new operand, which goes after it.
                if (currentSelection.WorkObject == null)
                {
                    if (currentSelection.CurrentNetwork.NetworkItemCount == 0 
                        || currentSelection.CurrentNetwork.GetTree(currentSelection.CurrentNetwork.NetworkItemCount - 1) == null)
                    {
                        currentSelection.CurrentNetwork.AppendTree(operandBoxTree);
                    }
                    else
                    {
                        IBoxTreeBox lBox = APEnvironment.CreateBoxTreeBox();
                        lBox.BoxType = branchType;
                        lBox.CallType = callType;
                        lBox.Instance.OperandExpr = null;
                        int index = currentSelection.CurrentNetwork.NetworkItemCount - 1;
                        IBoxTreeAssign assignTree = currentSelection.CurrentNetwork.GetTree(index) as IBoxTreeAssign;
                        if (assignTree != null)
                        {
                            lBox.AppendInputItem(assignTree.RValue);
                            lBox.AppendInputItem(operandBoxTree);
                            assignTree.RValue = lBox;
                        }
                        else
                        {
                            lBox.AppendInputItem(currentSelection.CurrentNetwork.GetTree(
                                index));
                            lBox.AppendInputItem(operandBoxTree);
                            currentSelection.CurrentNetwork.SetTree(
                                index, lBox);
                        }
                    }
                }
                else if (replacedObject != null)
                {
                    // These casts classify the parent for the in-place replacement branch below.
                    IBoxTreeBox rparent = currentSelection.Parent as IBoxTreeBox;
                    IBoxTreeDemux rparentd = currentSelection.Parent as IBoxTreeDemux;
                    IBoxTreeParallel rparentl = currentSelection.Parent as IBoxTreeParallel;
                    // With a selected parallel object, focused code 0x0000800000000000 fills only
                    // an empty input. If the input is already set, nothing is inserted, but the
                    // network is still committed.
                    if (parallelObjectOld != null)
                    {
                        INeighborCells activeCellNC = _gfxEdControl.FocusedCell as INeighborCells;
                        if (currentSelection.TypeOfFocusedElement == 0x0000800000000000)
                        {
                            if (parallelObjectOld.Input == null)
                            {
                                parallelObjectOld.SetInputTree(0, operandBoxTree);
                            }
                        }
                        else if (currentSelection.TypeOfFocusedElement == 0x0000500000000000 ||
                            (activeCellNC != null && (activeCellNC.LeftCell is NWLBraceConnectorCell
                            || activeCellNC.RightCell is NWLBraceConnectorCell)))
                        {
                            // IF Parallel Object is selected two connect without a (...)
                            IBoxTreeBox newTree = APEnvironment.CreateBoxTreeBox();
                            // The wrapper is always AND, whatever bParallel is: the new operand is
                            // put in series after the selected parallel object.
                            newTree.BoxType = "AND";
                            newTree.CallType = Operator.And;
                            newTree.Instance.OperandExpr = null;
                            newTree.AppendInputItem(parallelObjectOld);
                            newTree.AppendInputItem(operandBoxTree);
                            if (currentSelection.Parent != null)
                            {
                                currentSelection.Parent.SetInputTree(0, newTree);
                            }
                            else
                            {
                                currentSelection.CurrentNetwork.SetTree(currentSelection.IndexNetworkItem, newTree);
                            }
                        }
                    }
                    else if (addOne)
                    {
                        // In-place replacement checks the parent in this order: assign, demux, box
                        // (through Common.ReplaceBoxInput), parallel object, and finally a
                        // top-level network item at IndexInParent.
                        if (rparent == null && currentSelection.Parent is IBoxTreeAssign)
                        {
                            (currentSelection.Parent as IBoxTreeAssign).RValue = operandBoxTree;
                        }
                        else if (rparent == null && rparentd != null)
                        {
                            currentSelection.Parent.SetInputTree(0, operandBoxTree);
                        }
                        else if (rparent != null)
                        {
                            Common.ReplaceBoxInput(rparent, currentSelection.IndexInParent, operandBoxTree);
                        }
                        else if (rparentl != null)
                        {
                            // Index -1 on a parallel parent means its input, which is set with
                            // SetInputTree(-1). Other indices go through Set.
                            if (currentSelection.IndexInParent == -1)
                            {
                                rparentl.SetInputTree(-1, operandBoxTree);
                            }
                            else
                            {
                                rparentl.Set(currentSelection.IndexInParent, operandBoxTree);
                            }
                        }
                        else
                        {
                            currentSelection.CurrentNetwork.SetTree(currentSelection.IndexInParent, operandBoxTree);
                        }
                    }
                    else if ((currentSelection.Parent is IBoxTreeBox) && ((IBoxTreeBox)currentSelection.Parent).BoxType.ToUpperInvariant().Trim() == branchType)
                    {
                        // When the parent box already has the wanted AND/OR type, the operand is
                        // inserted directly as a sibling, with no new box. Right puts it after the
                        // selection and every other position puts it before.
                        if (pos == Pos.Right)
                        {
                            (currentSelection.Parent as IBoxTreeBox).InsertInputItem(
                                currentSelection.IndexInParent + 1, operandBoxTree);
                        }
                        else
                        {
                            (currentSelection.Parent as IBoxTreeBox).InsertInputItem(
                                currentSelection.IndexInParent, operandBoxTree);
                        }
                    }
                    else if (currentSelection.Parent is IBoxTreeDemux)
                    {
                        // A terminator under a demux is replaced outright. Any other element is
                        // wrapped with the new operand in a combining box at input 0.
                        if (currentSelection.WorkObject is IBoxTreeTerminator)
                        {
                            currentSelection.Parent.SetInputTree(0, operandBoxTree);
                        }
                        else
                        {
                            IBoxTreeBox lBox = APEnvironment.CreateBoxTreeBox();
                            lBox.BoxType = branchType;
                            lBox.CallType = callType;
                            lBox.Instance.OperandExpr = null;
                            if (pos == Pos.Right || pos == Pos.Down)
                            {
                                lBox.AppendInputItem(replacedObject);
                                lBox.AppendInputItem(operandBoxTree);
                            }
                            else
                            {
                                lBox.AppendInputItem(operandBoxTree);
                                lBox.AppendInputItem(replacedObject);
                            }
                            currentSelection.Parent.SetInputTree(0, lBox);
                        }
                    }
                    else if (replacedObject is IBoxTreeAssign)
                    {
                        // For a selected assign, its RValue is wrapped, and the new operand always
                        // goes after it whatever the position.
                        IBoxTreeBox lBox = APEnvironment.CreateBoxTreeBox();
                        lBox.BoxType = branchType;
                        lBox.CallType = callType;
                        lBox.Instance.OperandExpr = null;
                        lBox.AppendInputItem(((IBoxTreeAssign)replacedObject).RValue);
                        lBox.AppendInputItem(operandBoxTree);
                        ((IBoxTreeAssign)replacedObject).RValue = lBox;
                    }
                    else if ((currentSelection.Parent is IBoxTreeBox) && (replacedObject is IBoxTreeOperand) &&
                        String.IsNullOrEmpty((replacedObject as IBoxTreeOperand).Operand.OperandExpr))
                    {
                        // An operand with an empty expression inside a box is replaced instead of
                        // being combined with.
                        Common.ReplaceBoxInput(currentSelection.Parent as IBoxTreeBox, currentSelection.IndexInParent, operandBoxTree);
                    }
                    else if (replacedObject is IBoxTreeTerminator)
                    {
                        // A terminator is replaced at its index in the parent.
                        currentSelection.Parent.SetInputTree(currentSelection.IndexInParent, operandBoxTree);
                    }
                    else if (replacedObject is IBoxTreeParallel && currentSelection.TypeOfFocusedElement == 0x0000800000000000)
                    {
                        (replacedObject as IBoxTreeParallel).SetInputTree(0, operandBoxTree);
                    }
                    else
                    {
                        // General case: the selection and the new operand are wrapped in a
                        // combining box, in the same order rule as above, and the box is put back
                        // where the selection was.
                        IBoxTreeBox lBox = APEnvironment.CreateBoxTreeBox();
                        lBox.BoxType = branchType;
                        lBox.CallType = callType;
                        lBox.Instance.OperandExpr = null;
                        if (pos == Pos.Right || pos == Pos.Down)
                        {
                            lBox.AppendInputItem(replacedObject);
                            lBox.AppendInputItem(operandBoxTree);
                        }
                        else
                        {
                            lBox.AppendInputItem(operandBoxTree);
                            lBox.AppendInputItem(replacedObject);
                        }

                        // Inserting at IndexNetworkItem and then removing the item at
                        // IndexNetworkItem + 1 (the old tree, now shifted) replaces the top-level
                        // tree with lBox.
                        if (currentSelection.Parent == null)
                        {
                            // Contact op in network header?
                            currentSelection.CurrentNetwork.InsertTree(currentSelection.IndexNetworkItem, lBox);
                            // added code to remove offset (so the network header is untouched)
                            currentSelection.CurrentNetwork.RemoveNetworkItem(currentSelection.IndexNetworkItem + 1);
                        }
                        else if (currentSelection.Parent is IBoxTreeBox)
                        {
                            Common.ReplaceBoxInput(currentSelection.Parent as IBoxTreeBox, currentSelection.IndexInParent, lBox);
                        }
                        else if (currentSelection.Parent is IBoxTreeParallel)
                        {
                            rparentl = currentSelection.Parent as IBoxTreeParallel;
                            int rIindex = currentSelection.IndexInParent;
                            // Index -1 on a parallel parent means its input, which is set here at
                            // index 0. Other indices go through Set.
                            if (rIindex == -1)
                            {
                                rparentl.SetInputTree(0, lBox);
                            }
                            else
                            {
                                rparentl.Set(rIindex, lBox);
                            }
                        }
                        else
                        {
                            // Of the remaining parent kinds, only an assign receives lBox.
                            IBoxTreeAssign assignTreeParent = currentSelection.Parent as IBoxTreeAssign;
                            if (assignTreeParent != null)
                            {
                                assignTreeParent.RValue = lBox;
                            }
                        }
                    }

                }

                // Normalization runs only when a network item index is known. The commit and the
                // selection follow in every case.
                if (currentSelection.IndexNetworkItem != -1)
                {
                    NormalizeBoxTree(
                        currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem), false);
                }

                PerformAction(new ReplaceNetworkAction(this, currentSelection.IndexCurrentNetwork
                    , currentSelection.CurrentNetwork));
                if (!String.IsNullOrEmpty(operand))
                {
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(operandBoxTree.Id,
                        0x0000600000000000), 0), -1);
                }
                else
                {
                    Select(PositionHelper.CombinePosition(
                        NWLElementPosition.Combine(operandBoxTree.Operand.Id, 0), 0), operandBoxTree.Operand.OperandExpr.Length);
                }

                // The Id of the inserted operand box is returned even when a parallel object's
                // input was already set and nothing was inserted.
                return operandBoxTree.Id;
            }

            // Reached only when no implementation object exists, and nothing is changed.
            return -1;
        }
        #endregion
        /// <summary>
        /// Selection data starts at argument index 0 here. A label is added only when the network
        /// exists and has no label, so an existing label is never overwritten. The text "Label" is
        /// committed through ChangeTextAction, and then the label position is selected with length
        /// 5, the length of "Label", so typing replaces the default text.
        /// </summary>
        internal void InsertLabel(String[] arguments)
        {
            INWLImplementationObject implObject = GetImplementationObject(false);
            if (implObject != null)
            {
                NWLCurrentSelection currentSelection = new NWLCurrentSelection(arguments, 0, implObject, true);
                if (currentSelection.CurrentNetwork != null
                    && currentSelection.CurrentNetwork.Label.Length == 0)
                {
                    PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork,
                        currentSelection.CurrentNetwork.Id, NWLTextType.Label, "Label"));
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(currentSelection.CurrentNetwork.Id,
                               0x0000200000000000), 0), 5);
                }
            }
        }
        #endregion
        #endregion

    }
}
