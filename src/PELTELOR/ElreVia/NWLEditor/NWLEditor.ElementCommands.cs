/*
 * Editing commands for the network chart, each driven by a string argument array. Most commands
 * read the selection through NWLCurrentSelection, starting at an argument offset that skips any
 * leading command-specific values. They change the item tree or its flags in place, then pass the
 * whole current network to PerformAction as a ReplaceNetworkAction, or pass a new network as an
 * InsertNetworkAction. Afterwards they restore the old selection or select a new position. That
 * position is built with NWLElementPosition.Combine from an item Id and a sub-element code, then
 * wrapped by PositionHelper.CombinePosition. The display mode in _dmView (IL, FBD, otherwise LD)
 * and the Options.Singleton defaults decide what content a new network gets and what is selected
 * afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Linq;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Controls;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Forms;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Compiler;
using PELTELOR.ElreVia.ComponentModel;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.External;
using PELTELOR.ElreVia.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.OptionStorage;
using PELTELOR.ElreVia.OptionStorageWin;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.OnlineWin;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.TransitionEditor;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ActionEditor;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LanguageModelUtilities;

using TempCompare.utilities;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Online;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.UndoManager;
using PELTELOR.ElreVia.ObjectsWin;
using PELTELOR.ElreVia.NWLEditor;

using RT = PELTELOR.ElreVia.Core.ResourceTools;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// New definition of editors: no longer derived from EditorControl
    /// This is the implementation of the new NWLEditor.
    /// </summary>
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged,
        IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, INWLEditorView, IHasOnlineMode3, ILocalizableEditor, ISupportOnlineInstancePreselection
    {
        #region Chart interface

        /// <summary>
        /// Removes input nInputToRemove from the box and returns the combined position to select
        /// next. Worked case: a box with inputs 0, 1 and 2 loses input 2. Then childs has length 2,
        /// 2 &lt; 2 fails, so childs[1] is chosen. Removing input 0 from the same box selects
        /// childs[0], which was input 1 before. When no input is left, the box itself is targeted
        /// with sub-element code 0x600000000000L.
        /// </summary>
        private long RemoveBoxInput(IBoxTreeBox ibtb, int nInputToRemove)
        {
            Debug.Assert(ibtb != null);
            long lID = -1;  // LD case: nothing else should remain
            ibtb.RemoveInputItem(nInputToRemove); ;
            // Read after the removal, so the indices already reflect the shorter input list.
            IBoxTree[] childs = ibtb.InputItemList;
            if ((nInputToRemove < childs.Length) || (childs.Length > 0))
            {
                IBoxTree ibt2Select;
                if (nInputToRemove < childs.Length)
                    ibt2Select = childs[nInputToRemove];
                else
                    ibt2Select = childs[childs.Length - 1];
                // Default sub-element code for the chosen input; replaced below only for boolean
                // operands in LD view.
                long lSelectTarget = 0x100000000000L;
                if (_dmView == NWLDisplayMode.LD)
                {
                    IBoxTreeOperand ibto = ibt2Select as IBoxTreeOperand;
                    if (ibto != null)
                    {
                        // Only operands typed BOOL or SAFEBOOL get the other code; any other type,
                        // or a non-operand input, keeps 0x100000000000L.
                        if (ibto.Operand.Type == "BOOL" || ibto.Operand.Type == "SAFEBOOL")
                            lSelectTarget = 0x600000000000L;
                    }
                }
                lID = NWLElementPosition.Combine(ibt2Select.Id, lSelectTarget);
            }
            else // LD case: select negation after remove
                lID = NWLElementPosition.Combine(ibtb.Id, 0x600000000000L);
            // The parameter list is trimmed after the item list, and only when it still has an
            // entry at that index. A box with fewer parameter names than inputs therefore loses no
            // name.
            if (ibtb.InputParams.Names.Length > nInputToRemove)
                ibtb.InputParams.RemoveParam(nInputToRemove);
            return lID;
        }

        /// <summary>
        /// arguments[0] holds the insert position, and the selection is read from index 1 onward.
        /// The new network is placed after the current one for Pos.Down and before it otherwise;
        /// its content and the element selected afterwards depend on the view mode and the option
        /// settings.
        /// </summary>
        internal void InsertNetwork(string[] arguments)
        {
            INWLImplementationObject impl = GetImplementationObject(false);
            if (impl != null)
            {
                NWLCurrentSelection cs = new NWLCurrentSelection(arguments, 1, impl, false);
                INetwork newTree = APEnvironment.CreateNetwork();

                // When the created network does not support INetworkWithIL, it is inserted empty
                // and toSelect stays null, so no selection is made.
                INetworkWithIL wil = newTree as INetworkWithIL;
                Pos nInsertAt = Common.ToPosition(arguments[0]);
                INWLItem toSelect = null;
                // Sub-element code combined with toSelect.Id for the final selection; 0 unless an
                // empty box is selected.
                long lSubElSelect = 0;
                if (wil != null)
                {
                    // Both representations are marked valid up front, whichever view fills the
                    // network.
                    wil.ILValid = wil.FBDValid = true;
                    if (_dmView == NWLDisplayMode.IL)
                    {
                        wil.ILActive = true;
                        IILStatement ILStatement = null;
                        IILStatement ILStatement2 = null;
                        
                        // IL content: an LD/ST pair, a single CAL, or one empty line. Any unknown
                        // option value falls back to the empty line.
                        switch (Options.Singleton.DefaultILNetworkContent)
                        {
                            case (int)ILNetworkContentValues.LD_ST:
                                ILStatement = APEnvironment.CreateILStatement();
                                ILStatement.Operator = "LD";
                                ILStatement.Id = -1;
                                ILStatement.Operand = APEnvironment.CreateOperand();
                                ILStatement.PostFix = "";
                                ILStatement.PreFix = "";
                                ILStatement2 = APEnvironment.CreateILStatement();
                                ILStatement2.Operator = "ST";
                                ILStatement2.Id = -1;
                                ILStatement2.Operand = APEnvironment.CreateOperand();
                                ILStatement2.PostFix = "";
                                ILStatement2.PreFix = "";
                                // ActivateIL runs before the statements are appended, in each IL
                                // branch.
                                wil.ActivateIL(this.ObjectGuid);
                                wil.AppendILLine(ILStatement);
                                wil.AppendILLine(ILStatement2);
                                                              
                                // With the Line option the whole network is selected; otherwise
                                // the operand of the first statement (LD here) gets the focus.
                                if(Options.Singleton.AfterInsertionSelectIL==(int)AfterInsertionSelectIL.Line)
                                    toSelect = newTree;
                                else
                                    toSelect = ILStatement.Operand;
                                            
                                break;
                            case (int)ILNetworkContentValues.CAL:
                                ILStatement = APEnvironment.CreateILStatement();
                                ILStatement.Operator = "CAL";
                                ILStatement.Id = -1;
                                ILStatement.Operand = APEnvironment.CreateOperand();
                                ILStatement.Operand.OperandExpr = "";
                                ILStatement.PostFix = "";
                                ILStatement.PreFix = "";
                                wil.ActivateIL(this.ObjectGuid);
                                wil.AppendILLine(ILStatement);
                                                                                          
                                if(Options.Singleton.AfterInsertionSelectIL==(int)AfterInsertionSelectIL.Line)
                                    toSelect = newTree;
                                else
                                    toSelect = ILStatement.Operand;                                
                                break;
                            // For an empty line the statement itself is selected rather than its
                            // operand, because it has no operator to edit the operand of.
                            case (int)ILNetworkContentValues.EmptyLine:
                            default:
                                ILStatement=APEnvironment.CreateILStatement();
                                ILStatement.Operator = "";
                                ILStatement.Id = -1;
                                ILStatement.Operand = APEnvironment.CreateOperand();
                                ILStatement.Operand.OperandExpr = "";
                                ILStatement.PostFix = "";
                                ILStatement.PreFix = "";
                                wil.ActivateIL(this.ObjectGuid);
                                wil.AppendILLine(ILStatement);
                                
                                if(Options.Singleton.AfterInsertionSelectIL==(int)AfterInsertionSelectIL.Line)
                                    toSelect = newTree;
                                else
                                    toSelect = ILStatement;                                           
                                break;
                        }

                    }
                    else if (_dmView == NWLDisplayMode.FBD)
                    {
                        // FBD content: an assignment, an empty box, or nothing. Unknown values
                        // select the bare network.
                        switch (Options.Singleton.DefaultFBDNetworkContent)
                        {
                            // The assignment links one new input operand, as input tree 0, to a
                            // new output operand on the assign item.
                            case (int)FBDNetworkContentValues.Assignment:
                                IBoxTreeOperand iboInput = APEnvironment.CreateBoxTreeOperand();
                                IBoxTreeAssign ibAssign = APEnvironment.CreateBoxTreeAssign();
                                IOperand ioOutput = APEnvironment.CreateOperand();
                                ibAssign.Outputs.AppendOutputItem(ioOutput);
                                ibAssign.SetInputTree(0, iboInput);
                                newTree.AppendTree(ibAssign);
                                                                                                
                                if(Options.Singleton.AfterInsertionSelectFBD==(int)AfterInsertionSelectFBD.Network)
                                    toSelect = newTree;
                                else
                                    toSelect = iboInput.Operand;                                
                                break;
                            case (int)FBDNetworkContentValues.EmptyBox:
                                IBoxTreeBox ibBox = APEnvironment.CreateBoxTreeBox();
                                // Box type and instance both start as the placeholder text "???",
                                // and two empty input operands are attached.
                                ibBox.BoxType = "???";
                                ibBox.Instance.OperandExpr = "???";
                                IBoxTreeOperand iboInputBox1 = APEnvironment.CreateBoxTreeOperand();
                                IBoxTreeOperand iboInputBox2 = APEnvironment.CreateBoxTreeOperand();
                                ibBox.AppendInputItem(iboInputBox1);
                                ibBox.AppendInputItem(iboInputBox2);
                                newTree.AppendTree(ibBox);

                                if (Options.Singleton.AfterInsertionSelectFBD == (int)AfterInsertionSelectFBD.Network)
                                    toSelect = newTree;
                                else
                                {
                                    toSelect = ibBox;
                                    // Selecting the box uses sub-element code 0x600000000000L
                                    // instead of 0.
                                    lSubElSelect = 0x600000000000L;
                                }
                                break;
                            case (int)FBDNetworkContentValues.EmptyLine:
                            default:
                                toSelect=newTree;
                                break;
                        }
                    }
                    else
                    {
                        // LD content mirrors the FBD choices, except that both operands of the
                        // assignment are typed BOOL. Where the operand supports IOperand2, it is
                        // also flagged Boolean.
                        switch (Options.Singleton.DefaultLDNetworkContent)
                        {
                            case (int)LDNetworkContentValues.Assignment:
                                IBoxTreeOperand iboInput = APEnvironment.CreateBoxTreeOperand();
                                iboInput.Operand.Type = "BOOL";
                                if (iboInput.Operand is IOperand2)
                                    (iboInput.Operand as IOperand2).Boolean = true;
                                
                                IBoxTreeAssign ibAssign = APEnvironment.CreateBoxTreeAssign();
                                IOperand ioOutput = APEnvironment.CreateOperand();
                                ioOutput.Type = "BOOL";
                                if (ioOutput is IOperand2)
                                    (ioOutput as IOperand2).Boolean = true;
                                ibAssign.Outputs.AppendOutputItem(ioOutput);
                                ibAssign.SetInputTree(0, iboInput);
                                newTree.AppendTree(ibAssign);
                                
                                if(Options.Singleton.AfterInsertionSelectLD==(int)AfterInsertionSelectLD.Network)
                                    toSelect = newTree;
                                else
                                    toSelect = iboInput.Operand;
                                break;
                            case (int)LDNetworkContentValues.EmptyBox:
                                IBoxTreeBox ibBox = APEnvironment.CreateBoxTreeBox();
                                ibBox.BoxType = "???";
                                ibBox.Instance.OperandExpr = "???";
                                IBoxTreeOperand iboInputBox1 = APEnvironment.CreateBoxTreeOperand();
                                IBoxTreeOperand iboInputBox2 = APEnvironment.CreateBoxTreeOperand();
                                ibBox.AppendInputItem(iboInputBox1);
                                ibBox.AppendInputItem(iboInputBox2);
                                newTree.AppendTree(ibBox);

                                if (Options.Singleton.AfterInsertionSelectLD == (int)AfterInsertionSelectLD.Network)
                                    toSelect = newTree;
                                else
                                {
                                    toSelect = ibBox;
                                    lSubElSelect = 0x600000000000L;
                                }

                                break;
                            case (int)LDNetworkContentValues.EmptyLine:
                            default:
                                toSelect=newTree;
                                break;
                        }

                    }

                }
                // Index arithmetic: with current network index 3, Down inserts at 4, after it; any
                // other position inserts at 3, pushing the current network down.
                if (nInsertAt == Pos.Down)
                    PerformAction(new InsertNetworkAction(this, cs.IndexCurrentNetwork + 1, newTree));
                else
                    PerformAction(new InsertNetworkAction(this, cs.IndexCurrentNetwork, newTree));
                // The caret offset is 0, so the selected element starts with the cursor at its
                // beginning.
                if (toSelect != null)
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(toSelect.Id, lSubElSelect), 0), 0);
            }
        }
        /// <summary>
        /// Switches the first selected item between exclusive and parallel mode. A null argument
        /// array, no current network or a first item that is not IBoxTreeParallel leaves everything
        /// unchanged.
        /// </summary>
        internal void ToggleParallelMode(string[] arguments)
        {
            if (arguments == null)
                return ;
            INWLImplementationObject impl = GetImplementationObject(false);
            if (impl != null)
            {
                NWLCurrentSelection cs = new NWLCurrentSelection(arguments, 0, impl, false);
                if (cs.IndexCurrentNetwork == -1)
                    return ;

                IBoxTreeParallel ibtp = cs.SelectedItems[0] as IBoxTreeParallel;

                if (ibtp != null)
                {
                    // Only Exclusive becomes Parallel; every other mode value becomes Exclusive.
                    if (ibtp.Mode == OperationMode.Exclusive)
                        ibtp.Mode = OperationMode.Parallel;
                    else
                        ibtp.Mode = OperationMode.Exclusive;
                    // The mutated current network is handed back as a replacement; the selection
                    // is not restored here.
                    PerformAction(new ReplaceNetworkAction(this, cs.IndexCurrentNetwork, cs.CurrentNetwork));
                }
            }  
        }
        
        /// <summary>
        /// Set the ZoomFactor of the zoom button on the underlying control
        /// </summary>
        /// <param name="fZoomFactor">the new zoom factor</param>
        public void SetZoomFactor(float fZoomFactor)
        {
            // Forwards the value to the graphic editor control; the control's setter interprets
            // it.
            _gfxEdControl.ZoomFactor = fZoomFactor;
        }

        /// <summary>
        /// Sets the visibility status of the zoom button on the underlying control
        /// </summary>
        /// <param name="bEnabled">true for visible, false for invisible</param>
        public void SetZoomButtonVisible(bool bEnabled)
        {
            // Forwards the visibility flag to the graphic editor control.
            _gfxEdControl.ZoomButtonVisible = bEnabled;
        }

        /// <summary>
        /// Adds one input pin to a box. Which path runs depends on whether the box itself is
        /// focused or one of its inputs is. A box already at MaxInputPinCount is left unchanged.
        /// </summary>
        internal void InsertInput(string[] arguments)
        {
            INWLImplementationObject impl = GetImplementationObject(false);
            if (impl != null)
            {
                NWLCurrentSelection cs = new NWLCurrentSelection(arguments, 0, impl, true);
                // True only when the focused element carries sub-element code 0x600000000000L;
                // this picks the append path below.
                bool isSubElem = cs.TypeOfFocusedElement == 0x600000000000L;

                bool bNetworkModified = false;
                if (cs.IndexCurrentNetwork == -1 || cs.WorkObject == null)
                    return ;

                IBoxTreeOperand iboInput = APEnvironment.CreateBoxTreeOperand();
                IBoxTreeBox2 ibBox = cs.WorkObject as IBoxTreeBox2;
                // Name and type of the box's last parameter, taken before any pin is added. They
                // are copied onto the new pin, so an extensible input list grows with matching
                // entries.
                Tuple<string, string> lastParam = null;
                // The index is the input count minus one, so with inputs 0 to 2 the copy comes
                // from parameter 2.
                if (Adapter.ContainsExtensibleInputs(ibBox))
                    lastParam = new Tuple<string, string>(ibBox.InputParams.Names[ibBox.InputItemList.Count() - 1], ibBox.InputParams.Types[ibBox.InputItemList.Count() - 1]);
                    
                // Append path: the work object is the box itself and still has room, so the new
                // input goes at the end.
                if ((ibBox != null) && (isSubElem) && (ibBox.MaxInputPinCount > ibBox.InputItemList.Length))
                {
                    ibBox.AppendInputItem(iboInput);
                    // Only IBoxTreeBox6 boxes get the copied parameter and the extensible flag on
                    // the new pin. That flag is read, changed and written back through
                    // SetInputFlag so it is stored.
                    if (lastParam != null && ibBox is IBoxTreeBox6)
                    {
                        ibBox.InputParams.AppendParam(lastParam.Item1, lastParam.Item2);
                        int newParamIndex = ibBox.InputItemList.Count() - 1;

                        IFlags2 flags = ((IBoxTreeBox6)ibBox).InputFlags[newParamIndex];
                        Adapter.SetFlagExtensible(flags, true);
                        ((IBoxTreeBox6)ibBox).SetInputFlag(newParamIndex, flags);
                    }
                    bNetworkModified = true;
                }
                else    // follower item
                {
                    // Insert path: an input is focused, so its parent box receives the new pin at
                    // the focused input's index. This places the new pin before the focused one,
                    // and the copied parameter goes to the same index.
                    ibBox = cs.Parent as IBoxTreeBox2;
                    if ((ibBox != null) && (ibBox.MaxInputPinCount > ibBox.InputItemList.Length))
                    {
                        ibBox.InsertInputItem(cs.IndexInParent, iboInput);
                        if (lastParam != null)
                            ibBox.InputParams.InsertParam(cs.IndexInParent, lastParam.Item1, lastParam.Item2);
                        bNetworkModified = true;
                    }
                }
                if (bNetworkModified)
                {
                    PerformAction(new ReplaceNetworkAction(this, cs.IndexCurrentNetwork, cs.CurrentNetwork));
                    // Selects the new operand with the caret placed after its expression text,
                    // using that text's length as the offset.
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(iboInput.Operand.Id, 0), 0), iboInput.Operand.OperandExpr.Length);
                }
            }
        }

        /// <summary>
        /// Negates the condition
        /// </summary>
        internal void Negate(string[] arguments)
        {
            // Turns negation on or off for the selected element and clears any rising or falling
            // edge trigger on the same flags. The flags affected depend on the selection type and
            // on Common.NewSemantics.
            INWLImplementationObject impl = GetImplementationObject(false);
            if (impl != null)
            {
                NWLCurrentSelection cs = new NWLCurrentSelection(arguments, 0, impl, true);
                if (cs.IndexCurrentNetwork == -1 || cs.WorkObject == null)
                    return ;
                // A directly selected operand takes precedence over the semantics switch.
                if (cs.WorkObject is IOperand)
                {
                    IOperand iop = cs.WorkObject as IOperand;
                    iop.Flags.Rtrig = false;
                    iop.Flags.Ftrig = false;
                    (iop.Flags as IFlags2).Negation2 = !Common.IsNegated(iop.Flags);
                }
                else if (Common.NewSemantics)
                {
                    // Under the newer semantics the focused sub-element code picks the flags:
                    // 0x200000000000L on a box uses the box's own flags, while 0x400000000000L or
                    // 0x600000000000L on a box-tree operand uses the operand's flags.
                    if (cs.WorkObject is IBoxTreeBox && cs.TypeOfFocusedElement == 0x200000000000L)
                    {
                        IBoxTreeBox ibbo = cs.WorkObject as IBoxTreeBox;
                        ibbo.Flags.Rtrig = false;
                        ibbo.Flags.Ftrig = false;
                        (ibbo.Flags as IFlags2).Negation2 = !Common.IsNegated(ibbo.Flags);
                    }
                    else if (cs.WorkObject is IBoxTreeOperand
                        && (cs.TypeOfFocusedElement == 0x400000000000L || cs.TypeOfFocusedElement == 0x600000000000L))
                    {
                        IBoxTreeOperand ibto = cs.WorkObject as IBoxTreeOperand;
                        ibto.Flags.Rtrig = false;
                        ibto.Flags.Ftrig = false;
                        (ibto.Flags as IFlags2).Negation2 = !Common.IsNegated(ibto.Flags);
                    }
                    else if (cs.Parent is IBoxTreeBox6)
                    {
                        // Otherwise the focus is taken to be on a pin of the parent box. Its input
                        // flags are read by index, changed and written back with SetInputFlag, so
                        // the change persists on the box.
                        IBoxTreeBox6 ibtb6 = cs.Parent as IBoxTreeBox6;
                        int nInput = cs.IndexInParent;
                        // An index past the flag array is ignored silently.
                        if (nInput < ibtb6.InputFlags.Length)
                        {
                            IFlags2 flags = ibtb6.InputFlags[nInput];
                            flags.Rtrig = false;
                            flags.Ftrig = false;
                            flags.Negation2 = !Common.IsNegated(flags);
                            ibtb6.SetInputFlag(nInput, flags);
                        }
                    }
                    else if (cs.Parent is IBoxTreeAssign)
                    {
                        // For an assignment parent only negation is flipped; its trigger bits are
                        // left as they are.
                        IBoxTreeAssign ibta3 = cs.Parent as IBoxTreeAssign;
                        (ibta3.Flags as IFlags2).Negation2 = !Common.IsNegated(ibta3.Flags);
                    }
                }
                else
                {
                    // Older semantics flip Negation2 directly instead of deriving the new value
                    // through Common.IsNegated.
                    IBoxTree ibt = cs.WorkObject as IBoxTree;
                    if (ibt != null)
                    {
                        ibt.Flags.Rtrig = false;
                        ibt.Flags.Ftrig = false;
                        (ibt.Flags as IFlags2).Negation2 = !(ibt.Flags as IFlags2).Negation2;
                    }
                }
                // Runs whenever the selection was valid, whichever branch above matched, and
                // records an undoable replacement of the current network.
                PerformAction(new ReplaceNetworkAction(this, cs.IndexCurrentNetwork, cs.CurrentNetwork));
                RestoreSelection(arguments);
            }

        }

        /// <summary>
        /// Sets the trigger mode
        /// </summary>
        internal void Trigger(string[] arguments)
        {
            // arguments[0] is the trigger mode, read before the implementation object is checked,
            // and the selection starts at index 1. Modes: 0 clears both edges, 1 cycles none,
            // rising, falling, none, 2 forces rising and 3 forces falling.
            INWLImplementationObject impl = GetImplementationObject(false);
            int nTrig = Convert.ToInt32(arguments[0]);
            if (impl != null)
            {
                NWLCurrentSelection cs = new NWLCurrentSelection(arguments, 1, impl, true);
                if (cs.IndexCurrentNetwork == -1 || cs.WorkObject == null)
                    return ;
                IFlags2 flags = null;
                IBoxTreeBox6 box = null;
                // Set when the flags come from a pin (sub-element code 0x100000000000L or
                // 0x500000000000L) rather than from the work object itself.
                bool bFocusOnPin = false;
                if (Common.NewSemantics)
                {
                    if (cs.TypeOfFocusedElement == 0x100000000000L || cs.TypeOfFocusedElement == 0x500000000000L)
                    {
                        bFocusOnPin = true;
                        if (cs.TypeOfFocusedElement == 0x100000000000L)
                        {
                            // selection is subelement: find the correct flag in parent
                            box = cs.Parent as IBoxTreeBox6;
                            if (box != null)
                            {
                                int nInput = cs.IndexInParent;
                                // Box input flags are looked up only for an index within the input
                                // list; otherwise flags stays null.
                                if (nInput < box.InputItemList.Length)
                                    flags = box.InputFlags[nInput];
                            }
                        }
                        else
                        {
                            // With code 0x500000000000L the assignment parent's flags are used,
                            // and only when they implement IFlags2.
                            if (cs.TypeOfFocusedElement == 0x500000000000L
                                && cs.Parent is IBoxTreeAssign
                                && cs.Parent.Flags is IFlags2)
                                flags = (IFlags2)cs.Parent.Flags;
                        }
                    }
                }
                // Fallback when no pin matched, or under the older semantics: the work object's
                // own flags.
                if (!bFocusOnPin)
                {
                    IBoxTree ibt = cs.WorkObject as IBoxTree;
                    if (ibt != null)
                        flags = ibt.Flags as IFlags2;
                }
                Debug.Assert(flags != null);

                // Each mode that changes something clears Reset as well as setting the edge bits.
                switch (nTrig)
                {
                    case 0: // no trigger
                        // Returning early when the state already matches means no network
                        // replacement and no undo entry is recorded.
                        if (!flags.Rtrig && !flags.Ftrig)   // no action needed
                            return;
                        flags.Reset = false;
                        flags.Rtrig = false;
                        flags.Ftrig = false;
                        break;
                    case 1: // toggle trigger
                        flags.Reset = false;
                        // Cycle trace: rising becomes falling, falling becomes none, and none (or
                        // both bits clear) becomes rising.
                        if (flags.Rtrig)
                        {
                            flags.Rtrig = false;
                            flags.Ftrig = true;
                        }
                        else if (flags.Ftrig)
                        {
                            flags.Rtrig = false;
                            flags.Ftrig = false;
                        }
                        else
                        {
                            flags.Rtrig = true;
                            flags.Ftrig = false;
                        }
                        break;
                    // Returns early only if exactly rising is set; if both bits are set, the flags
                    // are rewritten to rising only.
                    case 2: // rising edge
                        if (flags.Rtrig && !flags.Ftrig)    // no action needed
                            return;
                        flags.Reset = false;
                        flags.Rtrig = true;
                        flags.Ftrig = false;
                        break;
                    case 3: // falling edge
                        if (!flags.Rtrig && flags.Ftrig)    // no action needed
                            return;
                        flags.Reset = false;
                        flags.Rtrig = false;
                        flags.Ftrig = true;
                        break;
                    // Unknown mode codes leave everything unchanged.
                    default:
                        return;
                }
                // Box input flags are set through SetInputFlag so the change is stored on the box.
                // The other flag sources were changed in place.
                if (box != null)
                {
                    // call set method for input trigger to store change persistantly
                    box.SetInputFlag(cs.IndexInParent, flags);
                }
                PerformAction(new ReplaceNetworkAction(this, cs.IndexCurrentNetwork, cs.CurrentNetwork));
                // Offset 1 skips the mode argument when the previous selection is restored.
                RestoreSelection(1, arguments);
            }
        }

        /// <summary>
        /// Sets the reset mode
        /// </summary>
        internal void SetReset(string[] arguments)
        {
            INWLImplementationObject impl = GetImplementationObject(false);
            // arguments[0] is the reset mode and the selection starts at index 1. Only operands
            // are handled; any other work object returns with no change.
            int nReset = Convert.ToInt32(arguments[0]);
            if (impl != null)
            {
                NWLCurrentSelection cs = new NWLCurrentSelection(arguments, 1, impl, true);
                if (cs.IndexCurrentNetwork == -1 || cs.WorkObject == null)
                    return ;
                IOperand iop = cs.WorkObject as IOperand;
                if (iop != null)
                {
                    IFlags2 flags = iop.Flags as IFlags2;
                    Debug.Assert(flags != null);
                    switch (nReset)
                    {
                        // Mode 0 clears Reset, Set2 and both edge triggers, and records nothing if
                        // all four were already clear.
                        case 0: // no reset
                            if (!flags.Reset && !flags.Set2 && !flags.Rtrig && !flags.Ftrig)   // no action needed
                                return;
                            flags.Reset = false;
                            flags.Set2 = false;
                            flags.Rtrig = false;
                            flags.Ftrig = false;
                            break;
                        // If Set2 is already on, turning Reset on replaces it; from Reset,
                        // Reset is cleared; from neither, Set2 is set.
                        case 1: // toggle reset
                            // Edge triggers are always cleared first in the toggle mode.
                            flags.Rtrig = false;
                            flags.Ftrig = false;
                            if (flags.Set2)
                                flags.Reset = true;
                            else if (flags.Reset)
                                flags.Reset = false;
                            else
                                flags.Set2 = true;
                            break;
                        // Set2 and Reset share one set flag that the negation tells apart, so
                        // turning one on turns the other off.
                        case 2: // set
                            // Set mode returns early only when Set2 is on and no edge trigger is
                            // set; otherwise it sets Set2 and clears both triggers.
                            if (flags.Set2 && !flags.Rtrig && !flags.Ftrig)   // no action needed
                                return;
                            flags.Set2 = true;
                            flags.Rtrig = false;
                            flags.Ftrig = false;
                            break;
                        // Reset mode likewise returns early only when Reset is on with no edge
                        // trigger.
                        case 3: // reset
                            if (flags.Reset && !flags.Rtrig && !flags.Ftrig)   // no action needed
                                return;
                            flags.Reset = true;
                            flags.Rtrig = false;
                            flags.Ftrig = false;
                            break;
                        default:
                            return;
                    }
                    // The network replacement is recorded only for an operand whose flags actually
                    // changed. The selection is then restored from argument index 1.
                    PerformAction(new ReplaceNetworkAction(this, cs.IndexCurrentNetwork, cs.CurrentNetwork));
                    RestoreSelection(1, arguments);
                }
            }
        }
        #endregion

    }

}
