/*
 * Inserts an assignment, jump, return, set or reset output into the selected network of the NWL
 * editor, driven by a string argument array from a command. In graphical views it builds an assign
 * box tree holding one output operand and splices it in according to the focused element: an empty
 * network, a whole network or tree, an existing assign, a parallel branch or a box input. The
 * edited network is then handed to PerformAction as a ReplaceNetworkAction, and the new operand is
 * selected. In the IL view it instead inserts a single JMP, RET or ST line through
 * InsertILLinesAction, and only when the network has IL active.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Editor for NWL
    /// </summary>
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx,IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins
    {
        #region Handling of commands

        #region Insert

        /// <summary>
        /// Inserts an assignment in the active network
        /// </summary>
        /// <param name="arguments"></param>
        internal void InsertAssign(string[] arguments)
        {
            // arguments[0] is the command keyword, arguments[1] an optional left-hand expression
            // and arguments[2] a position; the selection is read from index 3 onward. Any keyword
            // other than the ones tested here and at the LD check gives a plain assignment with no
            // flags.
            bool jump = arguments[0] == "jump";
            bool rtrn = arguments[0] == "return";
            bool set = arguments[0] == "set" || arguments[0] == "setLD";
            bool reset = arguments[0] == "reset" || arguments[0] == "resetLD";
            // A null or empty second argument leaves left empty, so OperandExpr is only set from
            // it when text was given.
            string left = "";
            if (!string.IsNullOrEmpty(arguments[1]))
                left = arguments[1];
            // With inside, the new output replaces the focused operand of an existing assign
            // instead of being inserted beside it.
            bool inside = Common.ToPosition(arguments[2]) == Pos.Inside;

            // Without an implementation object the command does nothing.
            INWLImplementationObject imo = GetImplementationObject(false);
            if (imo != null)
            {
                NWLCurrentSelection currentSelection = new NWLCurrentSelection(arguments, 3, imo, true);
                // An index of -1 means no network is selected, and nothing is inserted.
                if (currentSelection.IndexCurrentNetwork != -1)
                {
                    if (this.View != NWLDisplayMode.IL)
                    {
                        NWLSelectableElements elem = (NWLSelectableElements)currentSelection.TypeOfFocusedElement;

                        IBoxTreeAssign tr = APEnvironment.CreateBoxTreeAssign();
                        IOperand op = APEnvironment.CreateOperand();

                        string type;
                        // The LD variants give the operand type BOOL and mark it Boolean; the
                        // other keywords leave the type empty.
                        if (arguments[0] == "assignLD" | arguments[0] == "setLD" | arguments[0] == "resetLD")
                        {
                            type = "BOOL"; ((IOperand2)op).Boolean = true;
                        }
                        else
                        {
                            type = ""; ((IOperand2)op).Boolean = false;
                        }
                        // This is the sub-position combined with the operand id when selecting the
                        // new operand at the end; a return output uses a different one than the
                        // other kinds.
                        long id = 0;
                        if (rtrn) id = 0x300000000000L;

                        // The assert only checks in debug builds; if Flags were not IFlags2, the
                        // next line would throw a NullReferenceException.
                        IFlags2 fl = (op.Flags as IFlags2); 
                        Debug.Assert(fl != null);
                        fl.Jump = jump; fl.Return = rtrn;

                        // Reset is tested before set here, while the operand rebuilt for an
                        // existing assign tests set first.
                        if (reset) fl.Reset = true; else if (set) fl.Set2 = true;
                        op.Type = type;
                        if (!string.IsNullOrEmpty(left))
                            op.OperandExpr = left;
                        // The new assign starts with this single output; its RValue is filled in
                        // by whichever branch below applies.
                        tr.Outputs.AppendOutputItem(op);

                        // This branch handles the top level: an empty network, focus on the
                        // network itself or on a whole tree, or a focused element with no parent.
                        if (currentSelection.CurrentNetwork.NetworkItemCount == 0
                            || elem == NWLSelectableElements.NetworkElement
                            || elem == NWLSelectableElements.BoxTreeElement
                            || currentSelection.Parent == null)
                        {
                            if (currentSelection.CurrentNetwork.NetworkItemCount == 0)
                            { // network was empty!
                                // In the LD view an empty network gets a terminator as
                                // right-hand side; the other graphical views get an empty operand,
                                // Boolean only when the view is LD.
                                if (this._dmView == NWLDisplayMode.LD)
                                {
                                    var junk = APEnvironment.CreateBoxTreeTerminator();
                                    junk.SetInputTree(0, null);
                                    tr.RValue = junk;
                                }
                                else
                                {
                                    IBoxTreeOperand trop = APEnvironment.CreateBoxTreeOperand();
                                    trop.Operand.Type = type;
                                    if (trop.Operand is IOperand2) ((IOperand2)trop.Operand).Boolean = this.View == NWLDisplayMode.LD;
                                    tr.RValue = trop;
                                }
                                // In an empty network the new assign becomes the network's only
                                // tree.
                                currentSelection.CurrentNetwork.AppendTree(tr);
                            }
                            else
                            {
                                // The focused tree becomes the right-hand side of the new assign,
                                // which then takes its place at the same network index.
                                if (elem == NWLSelectableElements.BoxTreeElement)
                                {
                                    IBoxTree trtr = currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem);
                                    tr.RValue = trtr; currentSelection.CurrentNetwork.SetTree(currentSelection.IndexNetworkItem, tr);
                                }
                                else
                                {
                                    // When the network itself is focused and the tree at
                                    // IndexNetworkItem is already an assign, only another output
                                    // is added; otherwise that tree is wrapped like a focused
                                    // tree.
                                    if (currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem) is IBoxTreeAssign)
                                    {
                                        IBoxTreeAssign tra = (currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem) as IBoxTreeAssign);
                                        tra.Outputs.AppendOutputItem(op);
                                    }
                                    else
                                    {
                                        tr.RValue = currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem);
                                        currentSelection.CurrentNetwork.SetTree(currentSelection.IndexNetworkItem, tr);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Nested focus: an assign gets an extra output, and so does the parent
                            // assign when its input connector is focused.
                            if (currentSelection.WorkObject is IBoxTreeAssign)
                            {
                                (currentSelection.WorkObject as IBoxTreeAssign).Outputs.AppendOutputItem(op);
                            }
                            else if (currentSelection.Parent is IBoxTreeAssign && elem == NWLSelectableElements.BoxTreeInputConnectorElement)
                            {
                                (currentSelection.Parent as IBoxTreeAssign).Outputs.AppendOutputItem(op);
                            }
                            else if (currentSelection.Parent is IBoxTreeParallel)
                            {  // new tree between parallel and last tree
                                tr.RValue = currentSelection.CurrentNetwork.GetTree(currentSelection.IndexNetworkItem);
                                currentSelection.CurrentNetwork.SetTree(currentSelection.IndexNetworkItem, tr);
                            }
                            else
                            {
                                // Inside a box, the focused subtree becomes the right-hand side of
                                // the new assign, and the assign is put into the box input at
                                // IndexInParent.
                                IBoxTreeBox trtb = (currentSelection.Parent as IBoxTreeBox);
                                if (trtb != null && currentSelection.WorkObject is IBoxTree)
                                {
                                    tr.RValue = currentSelection.WorkObject as IBoxTree;
                                    Common.ReplaceBoxInput(trtb, currentSelection.IndexInParent, tr);
                                }

                                IBoxTreeAssign tra = (currentSelection.Parent as IBoxTreeAssign);
                                if (tra != null)
                                {
                                    // For a focused output operand, a fresh operand replaces op,
                                    // so the one built above is dropped, and it takes the type of
                                    // the assign's first output.
                                    if (currentSelection.WorkObject is IOperand)
                                    {
                                        op = APEnvironment.CreateOperand();
                                        fl = (op.Flags as IFlags2);
                                        fl.Jump = jump; fl.Return = rtrn;
                                        if (set) fl.Set2 = true; else if (reset) fl.Reset = true;
                                        if ((tra.Outputs != null) && (tra.Outputs.List != null) && (tra.Outputs.List.Length > 0))
                                            op.Type = tra.Outputs.List[0].Type;
                                        if (!string.IsNullOrEmpty(left))
                                            op.OperandExpr = left;
                                        else
                                            if (inside && currentSelection.WorkObject is IOperand)
                                            op.OperandExpr = (currentSelection.WorkObject as IOperand).OperandExpr;
                                        // With inside, the focused output is removed first and the
                                        // new one is inserted at the same index, replacing it;
                                        // otherwise the existing output shifts one place.
                                        if (inside && currentSelection.IndexInParent <= tra.Outputs.List.Count())
                                            tra.Outputs.RemoveOutputItem(currentSelection.IndexInParent);
                                        tra.Outputs.InsertOutputItem(currentSelection.IndexInParent, op);
                                    }
                                    else
                                    {
                                        // For any other focused element, the new assign wraps it
                                        // and becomes the existing assign's right-hand side,
                                        // chaining the two assignments.
                                        tr.RValue = currentSelection.WorkObject as IBoxTree;
                                        tra.RValue = tr;
                                    }
                                }
                            }
                        }
                        // All branches above edited CurrentNetwork in place; this action hands the
                        // edited network to PerformAction at its index.
                        PerformAction(new ReplaceNetworkAction(this, currentSelection.IndexCurrentNetwork, currentSelection.CurrentNetwork));
                        // select input-field of newly created operand
                        if (!string.IsNullOrEmpty(left)) Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(op.Id, 0x600000000000L), 0), -1);
                        else Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(op.Id, id), 0), op.OperandExpr.Length);
                    }
                    else 
                    {
                        // In the IL view nothing is inserted unless the network has IL active.
                        INetworkWithIL inwwil = currentSelection.CurrentNetwork as INetworkWithIL;
                        if (inwwil != null && inwwil.ILActive)
                        {
                            int index = currentSelection.IndexInParent;
                            // A missing or out-of-range index appends at the end; for a network
                            // with 4 IL lines and index 7, index becomes 4 and the line follows
                            // the last one.
                            if (index == -1 || index >= inwwil.ILLineCount) index = inwwil.ILLineCount;
                            LList<IILStatement> st = new LList<IILStatement>();
                            IILStatement line = APEnvironment.CreateILStatement();
                            // The line starts with Id -1; SelectILLine reads line.Id after
                            // PerformAction has run.
                            line.Id = -1;
                            line.Operand = APEnvironment.CreateOperand();
                            line.PostFix = ""; line.PreFix = "";
                            // Set, reset and plain assignments all become ST lines; only jump and
                            // return pick another operator.
                            if (jump) line.Operator = "JMP";
                            else if (rtrn) line.Operator = "RET"; else line.Operator = "ST";
                            st.Add(line);
                            PerformAction(new InsertILLinesAction(this, currentSelection.IndexCurrentNetwork, index, st));
                            SelectILLine(currentSelection.IndexCurrentNetwork, line.Id, true);
                        }
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
