/*
 * Builds a function box and splices it into the box tree of the selected network in a graphical
 * network editor, or turns it into IL lines when the editor shows IL. ByArguments parses a
 * command-argument array and ByDrop takes an already built box. Both fill the shared Context and
 * CurSel, then call Box(), which creates and pins a new box when none was dropped and adds EN/ENO.
 * Box(IBoxTreeBox) then chooses an insertion strategy from the selected work object, its parent's
 * type and Context flags, and commits the changed network through a ReplaceNetworkAction. Finish
 * selects the result afterwards. Every helper reads Context and CurSel, so both must be set before
 * Box runs.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.NWLEditor.EditorCommon;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor {
    public partial class InsertBox {

        /// <summary>
        /// Stored by ByArguments so that Box can run ByArguments again after normalizing a contact
        /// network, and so that STBox can rebuild the selection and read the snippet text. ByDrop
        /// does not touch it.
        /// </summary>
        string[] _arguments;

        protected NWLEditor Editor { get; }

        protected IAdapter Adapter { get; }

        /// <summary>
        /// Replaced by ByArguments, ByDrop and STBox. Every insertion helper reads the network,
        /// item index, work object, parent and slot index from it.
        /// </summary>
        public NWLCurrentSelection CurSel { get; private set; }

        /// <summary>
        /// Read once at construction and refreshed in Box after the NoDropBoxes normalization. Box
        /// and STBox return -1 while it is null.
        /// </summary>
        protected INWLImplementationObject ImplObjDisplay { get; private set; }

        /// <summary>
        /// One Context per InsertBox instance, reused across calls. ByArguments resets most flags,
        /// but ByDrop sets only UnknownBox, InsertEnEnoCommand, DragDropOperation, Position,
        /// BoxType and DropBox, so other fields keep their earlier values.
        /// </summary>
        protected Context Context { get; private set; }

        #region Interface
        /// <summary>
        /// Asks the editor for its implementation object with false. Code paths that create split
        /// points ask again with true and skip that work when the answer is null.
        /// </summary>
        public InsertBox(NWLEditor nwlEditor) {
            Editor = nwlEditor;
            Adapter = nwlEditor.Adapter;
            ImplObjDisplay = Editor.GetImplementationObject(false);
            Context = new Context();
        }

        /// <summary>
        /// Argument layout: [0] box type, [1] instance name, [2] input count parsed as an integer,
        /// [3] either "eneno" or a position token, and [4] a comma-separated value ending in the
        /// position when [3] is "eneno". Selection data starts at index 4, 5 or 6 as computed
        /// below. A non-numeric [2] makes Convert.ToInt32 throw, and fewer than four elements throw
        /// on indexing.
        /// </summary>
        public long ByArguments(string[] arguments) {
            _arguments = arguments;
            Context.BoxType = arguments[0].Trim();
            // Only names for which Common.GetOperator returns nonzero are upper-cased; function
            // block and other names keep their case.
            if (Common.GetOperator(Context.BoxType) != 0)
                Context.BoxType = Context.BoxType.ToUpperInvariant();
            Context.InstanceName = arguments[1];
            Context.NumOfInputs = Convert.ToInt32(arguments[2]);
            Context.Position = Pos.None;
            Context.InsertEnEnoCommand = arguments[3] == "eneno";
            if (!Context.InsertEnEnoCommand)
                Context.Position = Common.ToPosition(arguments[3]);
            else {
                try {
                    int index = 4;
                    // Takes the text after the last comma, so "x,y,z" yields "z". With no comma
                    // LastIndexOf gives -1 and the whole string is used. Any exception, such as a
                    // missing fifth argument, is swallowed and Position stays Pos.None.
                    string strPos = arguments[index].Substring(arguments[index].LastIndexOf(",") + 1);
                    Context.Position = Common.ToPosition(strPos);
                }
                catch { }
            }
            // A type and instance both given as "???" request an untyped CAL box, which
            // PrepareEmptyBox builds.
            Context.EmptyBoxCommand = Context.BoxType == "???" && Context.InstanceName == "???";
            // The input count doubles as a command code: -2 marks a parameter update, which
            // disables the CAL-specific wiring in IntegrateIntoParent and
            // IntegrateIntoBoxByInsert, and -3 (below) forces an execute box.
            Context.UpdateParamsCommand = Context.NumOfInputs == -2;
            // These flags are recomputed later by AddEnEno, PrepareBoxUnknownSignature and the
            // signature analysis, so they are cleared first to keep a previous call from leaking
            // into this one.
            Context.ReplaceOperation = false;
            Context.HasEn = false;
            Context.HasEno = false;
            Context.SignatureEn = false;
            Context.SignatureEno = false;
            Context.OperatorBox = false;
            Context.UnknownBox = false;
            Context.DragDropOperation = false;

            // Execute boxes are recognized only when the type matches EXECUTEBOX_TYPE ignoring
            // case and the focused cell is an ST snippet cell; otherwise the name is handled like
            // any other box.
            Context.ExecuteBox = 
                Context.BoxType.Equals(Common.EXECUTEBOX_TYPE, StringComparison.InvariantCultureIgnoreCase)
                && Editor.GfxEdControl.FocusedCell is NWLSTSnippetCell;

            int arg;
            // Selection data starts after the positional arguments: 4 normally, and 5 for an
            // execute box or the "eneno" form. An input count of -3 adds one more, so "eneno" with
            // -3 starts at 6. STBox later rebuilds CurSel with its own start index.
            arg = Context.ExecuteBox || Context.InsertEnEnoCommand ? 5 : 4;
            if (Context.NumOfInputs == -3) {
                arg++;
                Context.ExecuteBox = true;
            }
            CurSel = new NWLCurrentSelection(arguments, arg, ImplObjDisplay, true);
            // A selected box becomes the replacement candidate. Box(IBoxTreeBox) may still clear
            // it depending on the focused element type.
            Context.BoxToReplace = CurSel.WorkObject as IBoxTreeBox;
            // CurrentTree is the root tree of the selected network item. It is only updated when
            // something is selected or the network has items; otherwise the earlier value stays.
            if (CurSel.WorkObject != null || (CurSel.CurrentNetwork != null && CurSel.CurrentNetwork.NetworkItemCount != 0))
                Context.CurrentTree = CurSel.CurrentNetwork.GetTree(CurSel.IndexNetworkItem);

            return Box();
        }

        /// <summary>
        /// Inserts a box built elsewhere. Setting DropBox makes Box skip box creation, signature
        /// processing and EN/ENO preparation.
        /// </summary>
        public long ByDrop(IBoxTreeBox ibtbToInsert, NWLCurrentSelection nwlCurSel, Pos dropPosition) {
            CurSel = nwlCurSel;
            Context.UnknownBox = false;
            Context.InsertEnEnoCommand = false;
            Context.DragDropOperation = true;
            Context.Position = dropPosition;
            Context.BoxType = ibtbToInsert.BoxType;
            Context.DropBox = ibtbToInsert;

            Context.BoxToReplace = CurSel.WorkObject as IBoxTreeBox;
            // Unlike ByArguments, CurrentNetwork is dereferenced here without a null check, so the
            // caller must pass a selection with a network.
            if (CurSel.WorkObject != null || CurSel.CurrentNetwork.NetworkItemCount != 0)
                Context.CurrentTree = CurSel.CurrentNetwork.GetTree(CurSel.IndexNetworkItem);

            return Box();
        }
        #endregion Interface

        /// <summary>
        /// Returns -1 when there is no implementation object or no selected network, 0 after an IL
        /// insertion, and otherwise the id that Box(IBoxTreeBox) or STBox returns.
        /// </summary>
        private long Box() {
            if (ImplObjDisplay == null)
                return -1;
            if (CurSel.IndexCurrentNetwork == -1)
                return -1;

            // Contact cells flagged NoDropBoxes cannot take a box directly. The network item is
            // parallelized and normalized first and committed, then ByArguments runs again with
            // the stored arguments so that the selection is recomputed on the rewritten tree. The
            // compound action keeps the restructure and the insert as one undo step.
            NWLContactCell contactCell = Editor.FocusedCell as NWLContactCell;
            if (contactCell != null && contactCell.NoDropBoxes) {
                Editor.UndoManager.BeginCompoundAction(string.Empty);
                APEnvironment.ParallelizationService.Parallelize(CurSel.CurrentNetwork.GetTree(CurSel.IndexNetworkItem));
                Editor.NormalizeBoxTree(CurSel.CurrentNetwork.GetTree(CurSel.IndexNetworkItem), false);
                Editor.PerformAction(new ReplaceNetworkAction(Editor, CurSel.IndexCurrentNetwork, CurSel.CurrentNetwork));
                // A non-null refreshed implementation object replaces the one captured at
                // construction before the re-entry reads it.
                var ip = Editor.GetImplementationObject(false);
                if (ip != null)
                    ImplObjDisplay = ip;
                long tmpId = ByArguments(_arguments);
                Editor.UndoManager.EndCompoundAction();
                return tmpId;
            }

            // Execute boxes take a separate path that builds its own box and selection.
            if (Context.ExecuteBox)
                return STBox();

            // For a dropped box the cast yields the dropped instance itself, and no EN/ENO or
            // signature work happens.
            var ibtbToInsert = Context.DropBox as IBoxTreeBox2;
            if (Context.DropBox == null) {
                ibtbToInsert = InitNewBox();
                if (Context.EmptyBoxCommand)
                    PrepareEmptyBox(ibtbToInsert);
                else {
                    // With a known signature the analyzer fills pins and Context flags. Otherwise
                    // the pin count comes from the arguments or the operator's minimum.
                    SignatureAnalyzer sa = new SignatureAnalyzer(Editor.ProjectHandle, Editor.ObjectGuid, Context.BoxType, Editor.IsExcludedFromBuild);
                    if (sa.Signature != null) {
                        sa.ProcessAll(ibtbToInsert, Editor, Context);
                    } else {
                        PrepareBoxUnknownSignature(ibtbToInsert);
                    }
                }
                // EN/ENO is added after the ordinary pins because it inserts at input and output
                // index 0, ahead of the pins already created.
                AddEnEno(ibtbToInsert);
            }

            // In IL view no tree is modified, lines are inserted instead, and Finish is not
            // called, so no box selection or auto-naming happens.
            if (Editor.View == NWLDisplayMode.IL) {
                IL(ibtbToInsert);
                return 0;
            }

            long idFirstInserted = Box(ibtbToInsert);
            Finish(ibtbToInsert);

            return idFirstInserted;
        }

        /// <summary>
        /// Wires ibtbToInsert into the selected network and commits it with one
        /// ReplaceNetworkAction, returning the box id. STBox also calls this after building a
        /// snippet box.
        /// </summary>
        public long Box(IBoxTreeBox ibtbToInsert) {
            // NoInputs requires both no input parameter names and no input items; NoOutputs looks
            // only at output parameter names. Both feed ProcessNetworkCut and many wiring choices
            // below.
            Context.NoInputs = (ibtbToInsert.InputParams.Names.Length == 0 && ibtbToInsert.InputItemList.Length == 0);
            Context.NoOutputs = ibtbToInsert.OutputParams.Names.Length == 0;
            (ibtbToInsert?.Instance as IOperand4).IsInstance = true;
            // Clamps DefaultInput to at least 0 (for example -1 becomes 0), since it is used as an
            // input index.
            Context.DefaultInput = Math.Max(Context.DefaultInput, 0);
            // A box with neither inputs nor outputs cannot be chained, so it replaces the whole
            // network.
            if (Context.NoInputs && Context.NoOutputs) {
                // Carries over the replaced box's instance expression when the new box still has
                // the "???" placeholder and the old one is non-blank.
                if (ibtbToInsert.Instance?.OperandExpr == "???" && Context.BoxToReplace?.Instance?.OperandExpr?.Trim().Length > 0) {
                    ibtbToInsert.Instance.OperandExpr = Context.BoxToReplace.Instance.OperandExpr;
                }
                // Removes items from index 0 until none are left, then inserts the new box as the
                // only item.
                while (CurSel.CurrentNetwork.NetworkItemCount > 0)
                    CurSel.CurrentNetwork.RemoveNetworkItem(0);
                AutoPrepareInstance(ibtbToInsert);
                CurSel.CurrentNetwork.InsertTree(0, ibtbToInsert);
                Editor.PerformAction(new ReplaceNetworkAction(Editor, CurSel.IndexCurrentNetwork, CurSel.CurrentNetwork));
                return ibtbToInsert.Id;
            }
            // Replacement applies only when a contact or element type 0 is focused. For any other
            // focused element the candidate is dropped and the box is inserted instead.
            if (Context.BoxToReplace != null && CurSel.TypeOfFocusedElement != (long)NWLElementType.Contact && CurSel.TypeOfFocusedElement != 0)
                Context.BoxToReplace = null;

            // No work object, or a focused empty cell, means there is nothing to wire around, so
            // the empty-network logic is used.
            if (CurSel.WorkObject == null || CurSel.TypeOfFocusedElement == (long)NWLElementType.EmptyCell)
                InsertIntoEmptyNetwork(ibtbToInsert);
            else
                InsertIntoExistingNetwork(ibtbToInsert);
            Editor.CheckInputsForEmptyPin(ibtbToInsert);
            // Auto-naming runs after wiring and before the commit. It sets Editor.LastAutoName,
            // which Finish reads to decide whether to open the instance name for editing.
            AutoPrepareInstance(ibtbToInsert);
            Editor.PerformAction(new ReplaceNetworkAction(Editor, CurSel.IndexCurrentNetwork, CurSel.CurrentNetwork));
            return ibtbToInsert.Id;
        }
        #region Insert Network/Box
        /// <summary>
        /// Dispatch order matters: the first matching branch wins. An assignment work object is
        /// checked first, and BoxLosesMainOutput is checked before the plain demux, terminator and
        /// parent cases. Finishing always runs at the end.
        /// </summary>
        private void InsertIntoExistingNetwork(IBoxTreeBox ibtbToInsert) {
            if (Context.BoxToReplace != null) {
                // Only the constructor's effect on the boxes and Context matters here; the
                // instance is not kept.
                new ReplaceBox(ibtbToInsert, Context.BoxToReplace, Editor, Context);
            }

            LList<int> subnetworksToRemove = new LList<int>();
            // Collects indices of subnetworks that the new box would cut off. They are removed
            // later in Finishing, after the wiring.
            ProcessNetworkCut(CurSel, ibtbToInsert, subnetworksToRemove, Context.BoxLosesMainOutput);

            // May put a fresh terminator into input 0 before the dispatch below, which can still
            // overwrite it.
            if(CurSel.InParallelBranch) {
                SelectionInParallelBranch(ibtbToInsert);
            }
            
            if (CurSel.WorkObject is IBoxTreeAssign)
                WorkObjectIsAssignment(ibtbToInsert);
            else if (CurSel.WorkObject is IBoxTreeBox && CurSel.Parent is IBoxTreeDemux && !Context.ReplaceOperation) {
                BetweenBoxAndDemux(ibtbToInsert);
            }
            else if (CurSel.WorkObject is IBoxTreeDemux && CurSel.Parent is IBoxTreeAssign) {
                BetweenBranchAndAssignment(ibtbToInsert);
            }
            else if (CurSel.WorkObject is IBoxTreeDemux && CurSel.Parent is IBoxTreeBox && !Context.ReplaceOperation) {
                BetweenDemuxAndBox(ibtbToInsert);
            }
            else if (Context.BoxLosesMainOutput) {
                // The whole network item is replaced, so the previous tree at this index is
                // dropped from the network.
                CurSel.CurrentNetwork.RemoveNetworkItem(CurSel.IndexNetworkItem);
                CurSel.CurrentNetwork.InsertTree(CurSel.IndexNetworkItem, ibtbToInsert);
            }
            else if (CurSel.WorkObject is IBoxTreeDemux)
                WorkObjectIsDemux(ibtbToInsert);
            else if (CurSel.WorkObject is IBoxTreeTerminator)
                WorkObjectIsTerminator(ibtbToInsert);
            else
                IfParent(CurSel.Parent, ibtbToInsert);
            Finishing(ibtbToInsert, subnetworksToRemove);
        }

        private void SelectionInParallelBranch(IBoxTreeBox ibtbToInsert) {
            // && binds tighter than ||, so this is either a terminator in slot 0 of a box parent,
            // or an operand selected with the box placed to the left.
            if(CurSel.Parent is IBoxTreeBox && CurSel.IndexInParent == 0 && CurSel.WorkObject is IBoxTreeTerminator
                || CurSel.WorkObject is IBoxTreeOperand && Context.Position == Pos.Left) { 
                ibtbToInsert.SetInputTree(0, APEnvironment.CreateBoxTreeTerminator());
            }
        }

        private void Finishing(IBoxTreeBox ibtbToInsert, LList<int> subnetworksToRemove) {
            // Sorting and reversing gives descending order, for example [2,5,3] becomes [5,3,2],
            // so removing an item never shifts the indices still to be removed.
            subnetworksToRemove.Sort();
            subnetworksToRemove.Reverse();
            // A box without outputs cannot feed anything, so it becomes the root of the selected
            // item.
            if (Context.NoOutputs) {
                CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
            }
            // Subnetworks are removed and branch inputs cleared only when a replaced box was
            // connected, possibly indirectly, to a source demux.
            if (Context.BoxToReplace != null && Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(Context.BoxToReplace.Id)) {
                if (Context.NoInputs) {
                    // A new box without inputs leaves the branch without a source. The slot
                    // BranchParentFinder reports in CurrentTree gets a fresh empty operand; when
                    // it reports no parent nothing changes.
                    BranchParentFinder branchParentFinder = new BranchParentFinder();
                    Context.CurrentTree.Visit(branchParentFinder);
                    IBoxTree branchParent = branchParentFinder.Parent;
                    if (branchParent != null) {
                        IBoxTreeOperand op = APEnvironment.CreateBoxTreeOperand();
                        branchParent.SetInputTree(branchParentFinder.IndexInParent, op);
                    }
                }
                foreach (int index in subnetworksToRemove) 
                    CurSel.CurrentNetwork.RemoveNetworkItem(index);
            }
        }

        /// <summary>
        /// The terminator's slot in its parent takes the new box. With no parent the tree is left
        /// as it is.
        /// </summary>
        private void WorkObjectIsTerminator(IBoxTreeBox ibtbToInsert) {
            if (CurSel.Parent != null) {
                CurSel.Parent.SetInputTree(CurSel.IndexInParent, ibtbToInsert);
            }
        }

        /// <summary>
        /// When the box has inputs, the demux is wired into the input GetIndicesToConnect picks,
        /// and the box takes the demux's place. That happens as the item root when there is no
        /// parent and as input 0 of a demux parent; other parent types get no change here.
        /// </summary>
        private void WorkObjectIsDemux(IBoxTreeBox ibtbToInsert) {
            IBoxTreeDemux adt = CurSel.WorkObject as IBoxTreeDemux;
            if (ibtbToInsert.InputItemList.Length != 0) {
                int inputindex, mainoutputindex;
                Common.GetIndicesToConnect(ibtbToInsert, null, Editor.ProjectHandle, Editor.ObjectGuid, Editor.GetImplementationObject(false), out inputindex, out mainoutputindex);
                Common.ReplaceBoxInput(ibtbToInsert, inputindex, adt);
                if (CurSel.Parent == null) {
                    CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                }
                else if (CurSel.Parent is IBoxTreeDemux) {
                    (CurSel.Parent as IBoxTreeDemux).SetInputTree(0, ibtbToInsert);
                }
            }
            else {
                // A box without inputs simply takes the demux's place, and the demux drops out of
                // the tree.
                if (CurSel.Parent == null) {
                    CurSel.CurrentNetwork.SetTree((int)CurSel.IndexNetworkItem, ibtbToInsert);
                }
                else {
                    CurSel.Parent.SetInputTree(CurSel.IndexInParent, ibtbToInsert);
                }
            }
        }

        /// <summary>
        /// When the box has inputs, the demux feeds it and the box takes the demux's slot in the
        /// parent box. Without inputs, the box is placed wherever BranchParentFinder locates the
        /// branch in CurrentTree, and nothing happens when no branch parent is found.
        /// </summary>
        private void BetweenDemuxAndBox(IBoxTreeBox ibtbToInsert){
            IBoxTreeDemux adt = CurSel.WorkObject as IBoxTreeDemux;
            if (ibtbToInsert.InputItemList.Length != 0) {
                IBoxTreeBox bt = CurSel.Parent as IBoxTreeBox;
                int inputindex, mainoutputindex;
                Common.GetIndicesToConnect(ibtbToInsert, null, Editor.ProjectHandle, Editor.ObjectGuid, Editor.GetImplementationObject(false), out inputindex, out mainoutputindex);
                Common.ReplaceBoxInput(ibtbToInsert, inputindex, adt);
                bt.SetInputTree(CurSel.IndexInParent, ibtbToInsert);
            }
            else {
                BranchParentFinder branchParentFinder = new BranchParentFinder();
                Context.CurrentTree.Visit(branchParentFinder);
                IBoxTree branchParent = branchParentFinder.Parent;
                if (branchParent != null) {
                    branchParent.SetInputTree(branchParentFinder.IndexInParent, ibtbToInsert);
                }
            }
        }

        /// <summary>
        /// The box always becomes the assignment's right value. The demux is wired into it only
        /// when the box has inputs, otherwise the demux is dropped from that path.
        /// </summary>
        private void BetweenBranchAndAssignment(IBoxTreeBox ibtbToInsert) {
            IBoxTreeDemux adt = CurSel.WorkObject as IBoxTreeDemux;
            IBoxTreeAssign ast = CurSel.Parent as IBoxTreeAssign;
            if (!Context.NoInputs) {
                int inputindex, mainoutputindex;
                Common.GetIndicesToConnect(ibtbToInsert, null, Editor.ProjectHandle, Editor.ObjectGuid, Editor.GetImplementationObject(false), out inputindex, out mainoutputindex);
                Common.ReplaceBoxInput(ibtbToInsert, inputindex, adt);
            }
            ast.RValue = ibtbToInsert;
        }

        private void BetweenBoxAndDemux(IBoxTreeBox ibtbToInsert) {
            IBoxTreeBox ibtb = CurSel.WorkObject as IBoxTreeBox;
            IBoxTreeDemux adt = CurSel.Parent as IBoxTreeDemux;

            // The former box is rewired only when the new box has at least one input. With none,
            // the new box alone takes the demux input.
            if (ibtbToInsert.InputItemList.Length > 0) {
                int inputindex, mainoutputindex;
                Common.GetIndicesToConnect(ibtbToInsert, null, Editor.ProjectHandle, Editor.ObjectGuid, Editor.GetImplementationObject(false), out inputindex, out mainoutputindex);
                Common.ReplaceBoxInput(ibtbToInsert, inputindex, ibtb);
            }
            adt.SetInputTree(CurSel.IndexInParent, ibtbToInsert);
        }

        /// <summary>
        /// Three parent cases. A box parent gives its slot to the new box, and the slot's old
        /// content moves to new input 0. An assignment parent nests the work assignment into input
        /// 0, only when the box has inputs. No parent puts the old right value at DefaultInput.
        /// </summary>
        private void WorkObjectIsAssignment(IBoxTreeBox ibtbToInsert){
            IBoxTreeAssign ast = CurSel.WorkObject as IBoxTreeAssign;
            if (CurSel.Parent is IBoxTreeBox) {
                IBoxTreeBox ibtb = CurSel.Parent as IBoxTreeBox;
                IBoxTree tt = ibtb.InputItemList[CurSel.IndexInParent];
                ibtb.SetInputTree(CurSel.IndexInParent, ibtbToInsert);
                if (ibtbToInsert.InputItemList.Length != 0) {
                    ibtbToInsert.SetInputTree(0, tt);
                }
            }
            else if (CurSel.Parent is IBoxTreeAssign) {
                IBoxTreeAssign ast2 = CurSel.Parent as IBoxTreeAssign;
                if (ibtbToInsert.InputItemList.Length != 0) {
                    ibtbToInsert.SetInputTree(0, ast);
                    ast2.SetInputTree(0, ibtbToInsert);
                }
            }
            else {
                // Insert then trim keeps the pin count. With inputs [a,b], DefaultInput 0 and
                // right value r, the insert gives [r,a,b] and removing index 1 gives [r,b].
                ibtbToInsert.InsertInputItem(Context.DefaultInput, ast.RValue);
                if (ibtbToInsert.InputItemList.Length > Context.DefaultInput + 1) {
                    ibtbToInsert.RemoveInputItem(Context.DefaultInput + 1);
                }
                ast.RValue = ibtbToInsert;
            }
        }

        /// <summary>
        /// A selected box is displaced from demux input 0 by the new box, while a selected operand
        /// is kept as the new box's input 0. For other work object types only the demux is
        /// re-stored as the item root.
        /// </summary>
        private void IntegrateIntoParent(IBoxTreeDemux ibtdm, IBoxTreeBox ibtbToInsert) {
            if (CurSel.WorkObject is IBoxTreeBox) {
                ibtdm.SetInputTree(0, ibtbToInsert);
            }
            else if (CurSel.WorkObject is IBoxTreeOperand) {
                IBoxTreeOperand o = CurSel.WorkObject as IBoxTreeOperand;
                ibtbToInsert.SetInputTree(0, o);
                ibtdm.SetInputTree(0, ibtbToInsert);
            }
            CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtdm);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first that applies returns: "SF_" pairs in slot 0
        /// become split-point branches, a contact inside an AND is split around the box, a left
        /// position wraps in an AND, a CAL box goes between boxes, and otherwise the default slot
        /// takeover happens.
        /// </summary>
        private void IntegrateIntoParent(IBoxTreeBox ibtb, IBoxTreeBox ibtbToInsert) {
            int nSmart = SmartAppend(ibtb, ibtbToInsert);
            // SmartAppend returns 2 or 0, so this is taken only for two "SF_" boxes in slot 0.
            // When no modifiable implementation object is available, the checks below run instead.
            if (nSmart > 1 && CurSel.IndexInParent == 0) {
                INWLImplementationObject implObjModify = Editor.GetImplementationObject(true);
                if(implObjModify != null) {
                    LegacyBranchIntoParentBox(ibtb, ibtbToInsert, nSmart, implObjModify);
                    return;
                }
            }

            if (CurSel.WorkObject is IBoxTreeOperand && CurSel.TypeOfFocusedElement == (long)NWLElementType.Contact && Context.BoxToReplace == null && ((IBoxTreeBox)ibtb).BoxType.ToUpperInvariant().Trim() == "AND") {
                FocusedElementIsContact(ibtb, ibtbToInsert);
                return;
            }
            if (Context.Position == Pos.Left && !(Editor.FocusedCell is NWLBoxConnectorCell)) {
                DragAndDropBeforFirstContact(ibtb, ibtbToInsert);
                return;
            }
            // A CAL box dropped onto a slot that already holds a box is wired between the two
            // boxes by pin attributes, unless parameters are being updated or a box is being
            // replaced.
            if (!Context.UpdateParamsCommand && ibtbToInsert.CallType == Operator.Call 	// CAL
                && ibtb.InputItemList[CurSel.IndexInParent] is IBoxTreeBox && Context.BoxToReplace == null) {
                InsertBetweenBoxes(ibtb, ibtbToInsert);
                return;
            }
            // The new box's DefaultInput takes the slot's old content when inserting,
            // KeepInputOperand is off and the box has that many inputs. For example DefaultInput 1
            // needs at least two inputs. The new box then takes the slot in every case.
            if (Context.BoxToReplace == null && !Editor.State.KeepInputOperand && ibtbToInsert.InputItemList.Length > Context.DefaultInput) {
                Common.ReplaceBoxInput(ibtbToInsert, Context.DefaultInput, ibtb.InputItemList[CurSel.IndexInParent]);
            }
            Common.ReplaceBoxInput(ibtb, CurSel.IndexInParent, ibtbToInsert);
            Editor.CheckInputsForEmptyPin(ibtbToInsert);
        }

        /// <summary>
        /// A contact selected anywhere but on the right and not being replaced produces a bracket
        /// AND with the new box first and the old right value second. Otherwise the box becomes the
        /// right value, connected to the previous right value first when inserting.
        /// </summary>
        private void IntegrateIntoParent(IBoxTreeAssign ibta, IBoxTreeBox ibtbToInsert) {
            if (CurSel.WorkObject is IBoxTreeOperand 
                && CurSel.TypeOfFocusedElement == (long)NWLElementType.Contact 
                && Context.Position != Pos.Right 
                && Context.BoxToReplace == null) {
                IBoxTreeBox ibtbAnd = APEnvironment.CreateBoxTreeBox();
                ibtbAnd.BoxType = "AND";
                ibtbAnd.CallType = Operator.Bracketor;  // |
                ibtbAnd.Instance.OperandExpr = null;

                ibtbAnd.AppendInputItem(ibtbToInsert);
                ibtbAnd.AppendInputItem(ibta.RValue);

                ibta.RValue = ibtbAnd;
            }
            else {
                if (Context.BoxToReplace == null) {
                    IBoxTreeBox iboxTreeBox = ibta.RValue as IBoxTreeBox;
                    if(iboxTreeBox != null) {
                        AdaptBoxConnectionsByAttributeAndType(iboxTreeBox, ibtbToInsert, false);
                    }
                    else {
                        if (!Context.NoInputs) {
                            ibtbToInsert.InsertInputItem(0, ibta.RValue);
                        }
                        // Keeps the pin count after the insert at 0. For example [r,x,y] with
                        // DefaultInput 0 loses index 1 and becomes [r,y]. When NoInputs skipped
                        // the insert, the trim still removes that index whenever the list is long
                        // enough.
                        if (ibtbToInsert.InputItemList.Length > 1 + Context.DefaultInput) {
                            ibtbToInsert.RemoveInputItem(1 + Context.DefaultInput);
                        }
                    }
                }
                ibta.RValue = ibtbToInsert;
            }
        }

        /// <summary>
        /// When inserting, IntegrateIntoParallel may fill the slot first and report through
        /// bLeftOfOperand that it placed an AND wrapper. When replacing, only the steps after it
        /// run.
        /// </summary>
        private void IntegrateIntoParent(IBoxTreeParallel ibtp, IBoxTreeBox ibtbToInsert) {
            bool bLeftOfOperand = false;
            if (Context.BoxToReplace == null) {
                IntegrateIntoParallel(ibtp, ibtbToInsert, ref bLeftOfOperand);
            }
            if (CurSel.IndexInParent != -1) {
                // Unless a left-of-operand wrapper was reported, the slot ends up holding the new
                // box itself.
                if (!bLeftOfOperand) {
                    ibtp.Set(CurSel.IndexInParent, ibtbToInsert);
                }
            }
            else if (CurSel.WorkObject is IBoxTreeOperand) {
                if (Context.Position == Pos.Left) {
                    IBoxTreeBox ibtbSmallAnd = APEnvironment.CreateBoxTreeBox();
                    ibtbSmallAnd.BoxType = "AND";
                    ibtbSmallAnd.CallType = Operator.Bracketor;     // |
                    ibtbSmallAnd.Instance.OperandExpr = null;
                    ibtbSmallAnd.AppendInputItem(ibtbToInsert);
                    // A box without outputs cannot feed the AND chain, so the operand is left out
                    // and the AND holds only the new box.
                    if (!Context.NoOutputs) {
                        ibtbSmallAnd.AppendInputItem((CurSel.WorkObject as IBoxTreeOperand));
                    }
                    ibtp.SetInputTree(0, ibtbSmallAnd);
                }
                else {
                    if (!Context.NoInputs) {
                        ibtbToInsert.SetInputTree(0, CurSel.WorkObject as IBoxTreeOperand);
                    }
                    ibtp.SetInputTree(0, ibtbToInsert);
                }
            }
            else {
                ibtp.SetInputTree(0, ibtbToInsert);
            }
        }

        /// <summary>
        /// No parent means the selection is the item root. With no work object the item is removed
        /// and the box inserted at the same index, or appended when the index lies past the
        /// remaining count. A left-of-operand placement ANDs the box with the whole current tree.
        /// </summary>
        private void IntegrateIntoParent(IBoxTreeBox ibtbToInsert) {
            if (CurSel.WorkObject == null) {
                CurSel.CurrentNetwork.RemoveNetworkItem(CurSel.IndexNetworkItem);
                if (CurSel.IndexNetworkItem > CurSel.CurrentNetwork.NetworkItemCount) {
                    CurSel.CurrentNetwork.AppendTree(ibtbToInsert);
                }
                else {
                    CurSel.CurrentNetwork.InsertTree(CurSel.IndexNetworkItem, ibtbToInsert);
                }
            }
            else if (CurSel.WorkObject is IBoxTreeOperand && Context.Position == Pos.Left) {
                IBoxTreeBox ibtb = APEnvironment.CreateBoxTreeBox();
                ibtb.BoxType = "AND";
                ibtb.CallType = Operator.Bracketor;     // |
                ibtb.Instance.OperandExpr = null;
                ibtb.AppendInputItem(ibtbToInsert);
                ibtb.AppendInputItem(Context.CurrentTree);
                CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtb);
            }
            else if (Context.BoxToReplace == null) {
                IntegrateIntoBoxByInsert(ibtbToInsert);
            }
            else {
                IntegrateIntoBoxByReplace(ibtbToInsert);
            }
        }
        
        /// <summary>
        /// The box in the parent's slot is first wired into the new box, moving its main output if
        /// needed. For a CAL parent whose signature carries the AE data flow attribute, the new box
        /// is wired into the parent by pin attribute and the parent's last reference to the old box
        /// becomes an empty operand. Otherwise the new box takes the slot. The item root is then
        /// re-stored.
        /// </summary>
        private void InsertBetweenBoxes(IBoxTreeBox ibtb, IBoxTreeBox ibtbToInsert) {
            AdaptBoxConnectionsByAttributeAndType(ibtb.InputItemList[CurSel.IndexInParent] as IBoxTreeBox, ibtbToInsert, true);
            var inputBox = ibtb;
            var connectorBox = ibtb.InputItemList[CurSel.IndexInParent] as IBoxTreeBox;
            if(inputBox.CallType == Operator.Call && Common.SignatureContainsDataFlowAttribute(inputBox, Editor.ProjectHandle, Editor.ObjectGuid, VarFlag.AE)) {
                AdaptBoxConnectionsByAttributeAndType(ibtbToInsert, inputBox, false);
                // i-- > 0 walks indices from Length-1 down to 0, so the last matching reference is
                // the one replaced.
                for (int i = inputBox.InputItemList.Length; i-- > 0; ) {
                    if(inputBox.InputItemList[i] == connectorBox) {
                        Common.ReplaceBoxInput(inputBox, i, APEnvironment.CreateBoxTreeOperand());
                        break;
                    }
                }
            } 
            else
                Common.ReplaceBoxInput(ibtb, CurSel.IndexInParent, ibtbToInsert);

            CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, Context.CurrentTree);
        }
       
        /// <summary>
        /// Placing a box to the left of the first contact ANDs the new box ahead of the slot's old
        /// content. When replacing, nothing is done here.
        /// </summary>
        private void DragAndDropBeforFirstContact(IBoxTreeBox ibtb, IBoxTreeBox ibtbToInsert) {
            if (Context.BoxToReplace == null) {
                IBoxTreeBox ibtbSmallAnd = APEnvironment.CreateBoxTreeBox();
                ibtbSmallAnd.BoxType = "AND";
                ibtbSmallAnd.CallType = Operator.Bracketor;    // |
                ibtbSmallAnd.Instance.OperandExpr = null;
                ibtbSmallAnd.AppendInputItem(ibtbToInsert);
                ibtbSmallAnd.AppendInputItem(ibtb.InputItemList[CurSel.IndexInParent]);
                Common.ReplaceBoxInput(ibtb, CurSel.IndexInParent, ibtbSmallAnd);
            }
        }
        
        /// <summary>
        /// Splits an AND parent at the focused contact. The inputs before it, and the contact
        /// itself when placing right, move into a new AND that becomes input 0 of the new box. For
        /// example, parent AND [a,b,c] with slot 1 and position right moves a and b, leaves [c],
        /// gives the box input AND(a,b) and puts the box at index 0, giving [box,c].
        /// </summary>
        private void FocusedElementIsContact(IBoxTreeBox ibtb, IBoxTreeBox ibtbToInsert) {
            IBoxTreeBox ibtbSmallAnd = APEnvironment.CreateBoxTreeBox();
            int itemOffset = 0;
            if (Context.Position == Pos.Right) {
                itemOffset = 1;
            }
            ibtbSmallAnd.BoxType = "AND";
            ibtbSmallAnd.CallType = Operator.Bracketor;  // |
            ibtbSmallAnd.Instance.OperandExpr = null;
            IBoxTree[] tts = ibtb.InputItemList;
            // Reads the items from tts, captured before the loop, while removing index 0 of the
            // parent on each pass.
            for (int i = 0; i < CurSel.IndexInParent + itemOffset; i++) {
                ibtbSmallAnd.AppendInputItem(tts[i]);
                ibtb.RemoveInputItem(0);
            }

            if (ibtbSmallAnd.InputItemList.Length != 0) {
                ibtbToInsert.InsertInputItem(0, ibtbSmallAnd);
                if (ibtbToInsert.InputItemList.Length > 1) {
                    ibtbToInsert.RemoveInputItem(1);
                }
            }

            // When every parent input moved, the parent is empty and the box is appended.
            // Otherwise it goes in front of the remaining inputs.
            if (CurSel.IndexInParent + itemOffset >= tts.Length) {
                ibtb.AppendInputItem(ibtbToInsert);
            } 
            else {
                ibtb.InsertInputItem(0, ibtbToInsert);
            }
            
            // Normalization may return a different root object, and only then is the network item
            // updated.
            IBoxTree t = Editor.NormalizeBoxTree(Context.CurrentTree, false);
            if (t != Context.CurrentTree) {
                CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, t);
            }
        }

        /// <summary>
        /// For each of the first nSmart pins, bounded by both input counts, the parent's input
        /// moves to the new box, the new box's output i gets a generated split-point name, a split
        /// point with that name is inserted at item index + i, and the parent input is replaced by
        /// an operand reading it. The new box then becomes its own item at the selected index,
        /// ahead of the parent.
        /// </summary>
        private void LegacyBranchIntoParentBox(IBoxTreeBox ibtb, IBoxTreeBox ibtbToInsert, int nSmart, INWLImplementationObject implObjWork) {
            IBoxTree[] tts = ibtb.InputItemList;
            for (int i = 0; i < nSmart && i < tts.Length && i < ibtbToInsert.InputItemList.Length; i++) {
                ibtbToInsert.SetInputTree(i, tts[i]);
                IOperand op = LegacyBranchGenerateSplitPoint(ibtbToInsert, i, implObjWork);
                CurSel.CurrentNetwork.InsertSplitPoint(CurSel.IndexNetworkItem + i, op);
                var ot = APEnvironment.CreateBoxTreeOperand();
                ot.Operand.OperandExpr = op.OperandExpr;
                ibtb.SetInputTree(i, ot);
            }
            CurSel.CurrentNetwork.InsertTree(CurSel.IndexNetworkItem, ibtbToInsert);
        }

        /// <summary>
        /// The counter is formatted as "_B" plus at least four digits, for example 7 becomes
        /// "_B0007" and 12345 becomes "_B12345". Output i of the box is replaced by an operand with
        /// that name, and a second operand with the same text is created and returned for the
        /// network's split point.
        /// </summary>
        private IOperand LegacyBranchGenerateSplitPoint(IBoxTreeBox ibtb, int i, INWLImplementationObject implObjModify) {
            System.Diagnostics.Debug.Assert(implObjModify != null);
            int iCount = 0;
            // Every pin takes the next counter value, so each split point gets its own name.
            if (i == 0) {
                iCount = implObjModify.GetNextBranchCounter();
            }
            else {
                iCount = implObjModify.GetNextBranchCounter();
            }
            string s = iCount.ToString("_B0000");
            IOperand op = APEnvironment.CreateOperand();
            op.OperandExpr = s;
            ibtb.Outputs.RemoveOutputItem(i);
            ibtb.Outputs.InsertOutputItem(i, op);
            op = APEnvironment.CreateOperand();
            op.OperandExpr = s;
            return op;
        }

        /// <summary>
        /// Acts only when there is a work object in a real slot of the parallel. A box with both
        /// inputs and outputs either wraps a left-of-operand placement in an AND, setting
        /// bLeftOfOperand, or takes the work object as input 0. A box missing inputs or outputs is
        /// ANDed with an operand work object, and otherwise takes the slot alone.
        /// </summary>
        private void IntegrateIntoParallel(IBoxTreeParallel ibtp, IBoxTreeBox ibtbToInsert, ref bool bLeftOfOperand) {
            if (CurSel.WorkObject != null && CurSel.IndexInParent != -1) {
                if (!Context.NoInputs && !Context.NoOutputs) {
                    if (CurSel.WorkObject is IBoxTreeOperand && Context.Position == Pos.Left) {
                        IBoxTreeBox ibtbSmallAnd = CreateBoxAndIntegrateOperand(ibtbToInsert, Context.Position);
                        ibtp.Set(CurSel.IndexInParent, ibtbSmallAnd);
                        bLeftOfOperand = true;
                    }
                    else {
                        ibtbToInsert.SetInputTree(0, CurSel.WorkObject as IBoxTree);
                        ibtp.Set(CurSel.IndexInParent, ibtbToInsert);
                    }
                }
                else if (CurSel.WorkObject is IBoxTreeOperand) {
                    IBoxTreeBox ibtbSmallAnd = CreateBoxAndIntegrateOperand(ibtbToInsert, Context.Position);
                    ibtp.Set(CurSel.IndexInParent, ibtbSmallAnd);
                }
                else {
                    ibtp.Set(CurSel.IndexInParent, ibtbToInsert);
                }
            }
        }

        /// <summary>
        /// Builds a bracket AND. Left placement gives [new box, operand]; any other position gives
        /// [operand, new box], leaving out the operand when the box has no inputs.
        /// </summary>
        private IBoxTreeBox CreateBoxAndIntegrateOperand(IBoxTreeBox ibtbToInsert, Pos position) {
            IBoxTreeBox ibtbSmallAnd = APEnvironment.CreateBoxTreeBox();
            ibtbSmallAnd.BoxType = "AND";
            ibtbSmallAnd.CallType = Operator.Bracketor;     // |
            ibtbSmallAnd.Instance.OperandExpr = null;
            if (position == Pos.Left) {
                ibtbSmallAnd.AppendInputItem(ibtbToInsert);
                ibtbSmallAnd.AppendInputItem((CurSel.WorkObject as IBoxTreeOperand));
            }
            else {
                if (!Context.NoInputs) {
                    ibtbSmallAnd.AppendInputItem((CurSel.WorkObject as IBoxTreeOperand));
                }
                ibtbSmallAnd.AppendInputItem(ibtbToInsert);
            }
            return ibtbSmallAnd;
        }
        
        /// <summary>
        /// For a new root with inputs, a CAL box connects to a box root by pin attributes, and
        /// anything else takes the old root at DefaultInput; the new box then becomes the item
        /// root. A box without inputs replaces the selection in its parent, or the item root when
        /// there is no parent.
        /// </summary>
        private void IntegrateIntoBoxByInsert(IBoxTreeBox ibtbToInsert) {
            if (ibtbToInsert.InputItemList.Length != 0) {
                if (!Context.UpdateParamsCommand && ibtbToInsert.CallType == Operator.Call	// CAL
                    && Context.CurrentTree is IBoxTreeBox) {
                    IBoxTreeBox connectedBox = Context.CurrentTree as IBoxTreeBox;
                    AdaptBoxConnectionsByAttributeAndType(connectedBox, ibtbToInsert, true);
                    CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                }
                else {
                    Common.ReplaceBoxInput(ibtbToInsert, Context.DefaultInput, Context.CurrentTree);
                    CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                }
            }
            else {
                if (CurSel.Parent == null) {
                    CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                }
                else {
                    CurSel.Parent.SetInputTree(CurSel.IndexInParent, ibtbToInsert);
                }
            }
        }

        private void IntegrateIntoBoxByReplace(IBoxTreeBox ibtbToInsert) {
            if (ibtbToInsert.InputItemList.Length != 0) {
                // Only a CAL box on a root that exposes a main input index whose item is a box
                // gets that input box wired in. In every case with inputs the new box becomes the
                // item root, replacing the former tree.
                if (!Context.UpdateParamsCommand && ibtbToInsert.CallType == Operator.Call)	{ // CAL
                    if (Context.CurrentTree is IBoxTreeBox7) {
                        IBoxTreeBox7 ibtb7 = Context.CurrentTree as IBoxTreeBox7;
                        if (ibtb7.MainInputIndex != null) {
                            IBoxTreeBox ibtbMain = (IBoxTreeBox)(ibtb7.InputItemList[ibtb7.MainInputIndex.Value] as IBoxTreeBox);
                            if (ibtbMain != null) {
                                AdaptBoxConnectionsByAttributeAndType(ibtbMain, ibtbToInsert, true);
                                CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                            }
                            else
                                CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                        }
                        else
                            CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                    }
                    else
                        CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                }
                else
                    CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
            }
            else {
                if (CurSel.Parent == null) {
                    CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                }
                else {
                    CurSel.Parent.SetInputTree(CurSel.IndexInParent, ibtbToInsert);
                }
            }
        }

        /// <summary>
        /// Dispatch goes by the parent's runtime type in this order, so an object implementing
        /// several of these interfaces takes the first match. Parents of any other type get no
        /// integration.
        /// </summary>
        private void IfParent(IBoxTree parent, IBoxTreeBox ibtbToInsert) {
            if (parent is IBoxTreeDemux) {
                IntegrateIntoParent(parent as IBoxTreeDemux, ibtbToInsert);
            }
            else if (parent is IBoxTreeBox) {
                IntegrateIntoParent(parent as IBoxTreeBox, ibtbToInsert);
            }
            else if (parent is IBoxTreeAssign) {
                IntegrateIntoParent(parent as IBoxTreeAssign, ibtbToInsert);
            }
            else if (parent is IBoxTreeParallel) {
                IntegrateIntoParent(parent as IBoxTreeParallel, ibtbToInsert);
            }
            else if (parent == null) {
                IntegrateIntoParent(ibtbToInsert);
            }
        }
        #endregion Insert Network/Box

        #region IL

        /// <summary>
        /// Adds IL lines at the selected line index, or at the end when that index is -1 or past
        /// the last line. For example index 7 in a three-line network becomes 3. Nothing happens
        /// unless the network is IL-capable with IL active.
        /// </summary>
        internal void IL(IBoxTreeBox ibtbToInsert) {
            if (CurSel.CurrentNetwork == null) {
                return;
            }

            INetworkWithIL ilnetwork = CurSel.CurrentNetwork as INetworkWithIL;
            if (ilnetwork == null || ilnetwork.ILActive == false) {
                return;
            }

            int iIndex = (int)CurSel.IndexInParent;
            if (iIndex == -1 || iIndex >= ilnetwork.ILLineCount) {
                iIndex = ilnetwork.ILLineCount;
            }

            LList<IILStatement> ilLines = new LList<IILStatement>();
            // Call types produce a parameterized CAL block. Every other type produces one operator
            // line, and each input beyond the first gives a "???" operand. Three inputs give two
            // lines, [Type ???] and [ ???]; one input gives a single line with an empty operand.
            switch (ibtbToInsert.CallType) {
                case Operator.CallIfAssign:		// CAL_IfAssign, used by older IEC V2.3 versions
                case Operator.Call:			// CAL
                case Operator.CallReference:       // CALREF
                    InsertILCall(ibtbToInsert, ilLines);
                    break;
                default:
                    IILStatement item = APEnvironment.CreateILStatement();
                    item.Id = -1;
                    item.Operand = APEnvironment.CreateOperand();
                    item.Operand.OperandExpr = "";
                    item.PostFix = "";
                    item.PreFix = "";
                    item.Operator = ibtbToInsert.BoxType;
                    ilLines.Add(item);
                    IBoxTree[] tts = ibtbToInsert.InputItemList;
                    for (int i = 1; i < tts.Length; ++i) {
                        if (i == 1) {
                            item.Operand.OperandExpr = "???";
                        }
                        else {
                            item = (IILStatement)APEnvironment.CreateILStatement();
                            item.Id = -1;
                            item.Operator = "";
                            item.Operand = APEnvironment.CreateOperand();
                            item.Operand.OperandExpr = "???";
                            item.PostFix = "";
                            item.PreFix = "";
                            ilLines.Add(item);
                        }
                    }
                    break;
            }

            Editor.PerformAction(new InsertILLinesAction(Editor, CurSel.IndexCurrentNetwork, iIndex, ilLines));
            // Selects the first inserted line by the Id it carries after the insert action has
            // run.
            Editor.SelectILLine(CurSel.IndexCurrentNetwork, ilLines[0].Id, true);
        }

        /// <summary>
        /// The CAL line names the instance, or the box type when the instance expression is null.
        /// Each parameter gets its own line, with ":=" for inputs and "=&gt;" for outputs. A line
        /// is added only when the next one is created, so the last line is still open after the
        /// loops and gets the closing parenthesis. Inputs IN1, IN2 and output Q give four lines,
        /// the last ending in ")".
        /// </summary>
        private void InsertILCall(IBoxTreeBox ibtbToInsert, LList<IILStatement> ilLines) {
            IILStatement item = APEnvironment.CreateILStatement();
            item.Id = -1;
            item.Operand = APEnvironment.CreateOperand();
            if (ibtbToInsert.Instance.OperandExpr != null)
                item.Operand.OperandExpr = ibtbToInsert.Instance.OperandExpr;
            else
                item.Operand.OperandExpr = ibtbToInsert.BoxType;
            item.PostFix = "(";
            item.PreFix = "";
            item.Operator = "CAL";
            // input params
            string[] asParam = ibtbToInsert.InputParams.Names;
            for (int i = 0; i < asParam.Length; ++i) {
                ilLines.Add(item);
                item = APEnvironment.CreateILStatement();
                item.Id = -1;
                item.Operand = APEnvironment.CreateOperand();
                item.Operator = asParam[i];
                item.PostFix = ",";
                item.PreFix = ":=";
            }

            asParam = ibtbToInsert.OutputParams.Names;
            for (int i = 0; i < asParam.Length; ++i) {
                ilLines.Add(item);
                item = APEnvironment.CreateILStatement();
                item.Id = -1;
                item.Operand = APEnvironment.CreateOperand();
                item.Operator = asParam[i];
                item.PostFix = ",";
                item.PreFix = "=>";
            }

            // With no parameters the open item is still the CAL line, so its "(" becomes "()".
            // Otherwise the last parameter's "," becomes ")".
            if (item.PostFix == "(") {
                item.PostFix = "()";
            }
            else {
                item.PostFix = ")";
            }

            ilLines.Add(item);
        }

        #endregion IL

        #region ST-Box
        /// <summary>
        /// The snippet text sits just before the selection data: with "eneno" the text is at [5]
        /// and the selection at [6], otherwise [4] and [5]. CurSel is rebuilt here, so the
        /// selection computed by ByArguments is discarded. The box is prepared like an
        /// unknown-signature box, but because it provides a snippet it is not marked unknown.
        /// </summary>
        internal long STBox() {
            if (ImplObjDisplay == null) {
                return -1;
            }

            CurSel = new NWLCurrentSelection(_arguments, Context.InsertEnEnoCommand ? 6 : 5, ImplObjDisplay, true);
            if (CurSel.IndexCurrentNetwork == -1) {
                return -1;
            }
            IBoxTreeBox2 ibtbToInsert = InitNewBox();
            if(Adapter.IsIBoxTreeBox8(ibtbToInsert)) {
                Adapter.SetProvidesSTSnippet(ibtbToInsert, true);
            }
            PrepareBoxUnknownSignature(ibtbToInsert);
            AddEnEno(ibtbToInsert);

            if (Adapter.ProvidesSTSnippet(ibtbToInsert)) {
                // A snippet is created only when the box has none, and it shares the owner
                // object's unique id generator for its text document.
                if (((IBoxTreeBox7)ibtbToInsert).STSnippet == null) {
                    ((IBoxTreeBox7)ibtbToInsert).STSnippet = APEnvironment.CreateSTSnippet();
                    ((IBoxTreeBox7)ibtbToInsert).STSnippet.Initialize();
                    ((IBoxTreeBox7)ibtbToInsert).STSnippet.Snippet.TextDocument.SetUniqueIdGenerator(ImplObjDisplay.OwnerObject.UniqueIdGenerator);
                }
                // When outputs already exist, a null output is inserted at index 0, shifting the
                // existing outputs by one.
                if (ibtbToInsert.Outputs.List.Any()) {
                    ibtbToInsert.Outputs.InsertOutputItem(0, null);
                }

                ((IBoxTreeBox7)ibtbToInsert).STSnippet.Snippet.TextDocument.Text = _arguments[Context.InsertEnEnoCommand ? 5 : 4];
            }

            long idFirstInserted = Box(ibtbToInsert);
            Finish(ibtbToInsert);
            return idFirstInserted;
        }


        #endregion ST-Box

        /// <summary>
        /// MOVE always gets EN and ENO. In LD view, operator boxes get both, except the comparisons
        /// NE, EQ, GE, GT, LE and LT, which get EN only; for example GT gives EN true and ENO
        /// false. Every other case gets neither.
        /// </summary>
        private void CheckEnEno(string stBoxType, bool bOperatorBox, ref bool bDoAddEn, ref bool bDoAddEno) {
            if (stBoxType == "MOVE") {
                bDoAddEn = bDoAddEno = true;
            }
            else if (Editor.View == NWLDisplayMode.LD && bOperatorBox) {
                if (stBoxType == "NE" || stBoxType == "EQ" || stBoxType == "GE" || stBoxType == "GT" || stBoxType == "LE"
                    || stBoxType == "LT") {
                    bDoAddEn = true;
                    bDoAddEno = false;
                }
                else {
                    bDoAddEn = bDoAddEno = true;
                }
            } 
            else {
                bDoAddEn = bDoAddEno = false;
            }
        }

        /// <summary>
        /// GetIndicesToConnect chooses which input of boxToBeInserted receives inputBox and which
        /// output of inputBox is the main one. With bAdaptMainOutput, inputBox's main output is
        /// moved when its current index differs. The connection is skipped when inputBox is already
        /// an input, to avoid wiring it twice.
        /// </summary>
        private void AdaptBoxConnectionsByAttributeAndType(IBoxTreeBox inputBox, IBoxTreeBox boxToBeInserted, bool bAdaptMainOutput) {
            int inputindex, mainoutputindex;
            Common.GetIndicesToConnect(boxToBeInserted, inputBox, Editor.ProjectHandle, Editor.ObjectGuid, Editor.GetImplementationObject(false),
                out inputindex, out mainoutputindex);
            if (bAdaptMainOutput) {
                int? oldmainoutputindex = Common.GetBoxMainOutputIndex(inputBox);
                if (oldmainoutputindex != null && oldmainoutputindex.Value != mainoutputindex) {
                    IOperand topra = APEnvironment.CreateOperand();
                    Common.ChangeBoxMainOutputIndex(inputBox, topra, mainoutputindex);
                }
            }

            if (!boxToBeInserted.InputItemList.Contains(inputBox)) {
                Common.ReplaceBoxInput(boxToBeInserted, inputindex, inputBox);
            }
        }

        /// <summary>
        /// Only boxes missing inputs or outputs, or losing their main output, cut a branch. Missing
        /// outputs or a lost main output collect the destination subnetworks, and missing inputs
        /// collect the source subnetworks; both can apply. A null branch dictionary collects
        /// nothing.
        /// </summary>
        internal void ProcessNetworkCut(NWLCurrentSelection nwlcursel, IBoxTreeBox ibtb, LList<int> nSubnetworksToRemove, bool bBoxLosesMainOutput) {
            if (!Context.NoInputs && !Context.NoOutputs && !bBoxLosesMainOutput) {
                return;
            }

            int startNetwork = nwlcursel.IndexNetworkItem;

            BranchExplorer be = new BranchExplorer(nwlcursel.CurrentNetwork);
            LDictionary<int, BranchInformation> dict = be.Branches;
            if (dict != null) {
                if (Context.NoOutputs || bBoxLosesMainOutput) {
                    SubnetworksHelper.CollectDestinations(dict, startNetwork, nSubnetworksToRemove);
                }

                if (Context.NoInputs) {
                    SubnetworksHelper.CollectSources(dict, startNetwork, nSubnetworksToRemove);
                }
            }
        }

        /// <summary>
        /// Combines element id and position type into one position, adds the character offset, and
        /// selects nLength characters from there.
        /// </summary>
        internal void Select(long id, long posType, short nOffset, int nLength) {
            long pos = NWLElementPosition.Combine(id, posType);
            pos = PositionHelper.CombinePosition(pos, nOffset);
            Editor.Select(pos, nLength);
        }

        /// <summary>
        /// Returns 2 only when both boxes are non-null and both types are longer than three
        /// characters and start with "SF_", case-sensitively; otherwise 0. "SF_A" with "SF_B" gives
        /// 2, while "SF_" alone gives 0 because of the length check. Callers treat a result above 1
        /// as a pin count.
        /// </summary>
        internal int SmartAppend(IBoxTreeBox ibtbFirst, IBoxTreeBox ibtbSecond) {
            if (ibtbFirst != null && ibtbFirst.BoxType.Length > 3 && ibtbFirst.BoxType.Substring(0, 3) == "SF_" &&
                ibtbSecond != null && ibtbSecond.BoxType.Length > 3 && ibtbSecond.BoxType.Substring(0, 3) == "SF_") {
                return 2;
            }
            return 0;
        }

        private void AutoPrepareInstance(IBoxTreeBox ibtbToInsert) {
            // Naming applies only to a typed box whose instance still holds the "???" placeholder,
            // with FB auto-naming enabled and the object included in the build. Without a service
            // provider nothing changes.
            if (ibtbToInsert.Instance != null && ibtbToInsert.Instance.OperandExpr == "???" && ibtbToInsert.BoxType != "???" && SmartCodingOptionsHelper.EnableFBAutoName && !Editor.IsExcludedFromBuild) {

                AutoDeclare.IAutoNameServiceProvider anp = APEnvironment.TryCreateAutoNameServiceProvider();
                if (anp != null) {
                    string newName = anp.AutoNameSerice.GetNameProposal(Editor.ProjectHandle, Editor.ObjectGuid, ibtbToInsert.BoxType);
                    ibtbToInsert.Instance.OperandExpr = newName;
                    Editor.LastAutoName = newName;
                }
            }
        }

        #region Box-Preparation

        /// <summary>
        /// An input count below zero gives two inputs, so both -1 and -2 give 2, while 0 gives
        /// none. The EmptyFBPins option makes the pins start with an empty expression. One main
        /// output with an unnamed BOOL parameter is added.
        /// </summary>
        private void PrepareEmptyBox(IBoxTreeBox ibtbToInsert) {
            ibtbToInsert.CallType = Operator.Call;  // CAL
            int numberOfInputs = Context.NumOfInputs; 
            if (numberOfInputs < 0)
                numberOfInputs = 2;
            for (int i = 0; i < numberOfInputs; i++) {
                IBoxTreeOperand op = APEnvironment.CreateBoxTreeOperand();
                if(Options.Singleton.EmptyFBPins) {
                    op.Operand.OperandExpr = string.Empty;
                }
                ibtbToInsert.AppendInputItem(op);
            }
            ibtbToInsert.AddMainOutput();
            ibtbToInsert.OutputParams.AppendParam("", "BOOL");
        }

        /// <summary>
        /// An empty or null instance name leaves the instance expression as the new box was
        /// created. A focused empty cell forces Position to Right, which later placement code
        /// reads.
        /// </summary>
        private IBoxTreeBox2 InitNewBox() {
            IBoxTreeBox2 ibtbToInsert = APEnvironment.CreateBoxTreeBox();
            ibtbToInsert.BoxType = Context.BoxType;
            if (!string.IsNullOrEmpty(Context.InstanceName)) {
                ibtbToInsert.Instance.OperandExpr = Context.InstanceName;
            }
            if (CurSel.TypeOfFocusedElement == (long)NWLElementType.EmptyCell) {
                Context.Position = Pos.Right;
            }
            return ibtbToInsert;
        }

        private void AddEnEno(IBoxTreeBox ibtbToInsert) {
            // Focus on an operator box's input, operator, left power rail or an empty cell means
            // in-place editing rather than replacement. In any other case the replaced box's EN
            // carries over unless the signature already supplies EN, and ENO carries over only
            // together with EN.
            if (Context.BoxToReplace != null) {
                if (CurSel.TypeOfFocusedElement == (long)NWLElementType.OperatorBoxInput 
                    || CurSel.TypeOfFocusedElement == (long)NWLElementType.OperatorBoxOperator 
                    || CurSel.TypeOfFocusedElement == (long)NWLElementType.OperatorBoxLeftPower 
                    || CurSel.TypeOfFocusedElement == (long)NWLElementType.EmptyCell) {
                    Context.ReplaceOperation = false;
                }
                else {
                    Context.ReplaceOperation = true;
                    Context.HasEn = Common.GetEnByPropertyOrParam(Context.BoxToReplace) && !Context.SignatureEn;
                    Context.HasEno = Context.HasEn && Common.GetEnoByPropertyOrParam(Context.BoxToReplace) && !Context.SignatureEno;
                }
            }

            bool bDoAddEn = false;
            bool bDoAddEno = false;

            // The "eneno" command forces both pins. A replaced "???" box inside a parallel is
            // treated like a fresh insert. Other replacements keep the carried flags, and
            // everything else uses the CheckEnEno rules.
            if (Context.InsertEnEnoCommand) {
                bDoAddEn = bDoAddEno = true;
            }
            else if (Context.ReplaceOperation && CurSel.Parent is IBoxTreeParallel && Context.BoxToReplace.BoxType.Equals("???", StringComparison.InvariantCultureIgnoreCase)) {
                CheckEnEno(Context.BoxType, Context.OperatorBox, ref bDoAddEn, ref bDoAddEno);
            }
            else if (Context.ReplaceOperation) {
                bDoAddEn = Context.HasEn;
                bDoAddEno = Context.HasEno;
            }
            else {
                CheckEnEno(Context.BoxType, Context.OperatorBox, ref bDoAddEn, ref bDoAddEno);
            }

            PrepareEnEnoOutputs(ibtbToInsert, bDoAddEn, bDoAddEno);

            ((ibtbToInsert as IBoxTreeBox5).En) = bDoAddEn;
            ((ibtbToInsert as IBoxTreeBox5).Eno) = bDoAddEno;
        }

        /// <summary>
        /// A standard function block with ENO gets one extra output. Other operators get one output
        /// param per signature type returned by GetBoxTypes, starting at index 1 when the box
        /// already reports ENO, and an output that is appended for ENO or inserted as null at index
        /// 0 otherwise. EN is then added as a boolean operand at input 0, and ENO as a null output
        /// and ENO parameter at index 0.
        /// </summary>
        private void PrepareEnEnoOutputsOperators(IBoxTreeBox ibtbToInsert, bool bDoAddEn, bool bDoAddEno) {
            if (ibtbToInsert.CallType == Operator.StdFunctionBlock && bDoAddEno) {     // memory-operators, NDS, POS
                ibtbToInsert.Outputs.AppendOutputItem(APEnvironment.CreateOperand());
            }
            else {
                string[] prototypes, signatures;
                Common.GetBoxTypes(ibtbToInsert, Guid.Empty, out prototypes, out signatures);
                if (bDoAddEno) {
                    ibtbToInsert.Outputs.AppendOutputItem(APEnvironment.CreateOperand());
                }
                else {
                    ibtbToInsert.Outputs.InsertOutputItem(0, null);
                }
                for (int i = Common.GetEnoByPropertyOrParam(ibtbToInsert) ? 1 : 0; i < signatures.Length; i++) {
                    ibtbToInsert.OutputParams.AppendParam("", signatures[i]);
                }
            }

            if (bDoAddEn) {
                IBoxTreeOperand ot = APEnvironment.CreateBoxTreeOperand();
                if (ot.Operand is IOperand2) {
                    (ot.Operand as IOperand2).Boolean = true;
                }
                ibtbToInsert.InsertInputItem(0, ot);
                ibtbToInsert.InputParams.InsertParam(0, "EN", "BOOL");
            }

            if (bDoAddEno) {
                ibtbToInsert.Outputs.InsertOutputItem(0, null);
                ibtbToInsert.OutputParams.InsertParam(0, "ENO", "BOOL");
            }
        }

        /// <summary>
        /// For non-operator boxes, EN is inserted as a plain operand at input 0. For ENO, an output
        /// is inserted at index 1 when output parameters exist; otherwise it is appended, as a
        /// fresh operand when replacing and as null when not. The ENO parameter always goes to
        /// index 0.
        /// </summary>
        private void PrepareEnEnoOutputs(IBoxTreeBox ibtbToInsert, bool bDoAddEn, bool bDoAddEno) {
            if (Context.OperatorBox) {
                PrepareEnEnoOutputsOperators(ibtbToInsert, bDoAddEn, bDoAddEno);
            } 
            else {
                if (bDoAddEn) {
                    ibtbToInsert.InsertInputItem(0, APEnvironment.CreateBoxTreeOperand());
                    ibtbToInsert.InputParams.InsertParam(0, "EN", "BOOL");
                }
                if (bDoAddEno) {
                    if (ibtbToInsert.OutputParams.Names.Length != 0)
                        ibtbToInsert.Outputs.InsertOutputItem(1, APEnvironment.CreateOperand());
                    else
                        ibtbToInsert.Outputs.AppendOutputItem(Context.ReplaceOperation ? APEnvironment.CreateOperand() : null);
                    ibtbToInsert.OutputParams.InsertParam(0, "ENO", "BOOL");
                }
            }
        }

        private void PrepareBoxUnknownSignature(IBoxTreeBox2 ibtbToInsert) {
            // The assignment inside the condition stores the operator in CallType before the test.
            // Operators set OperatorBox, snippet providers are explicitly not unknown, and
            // anything else is an unknown box.
            if ((ibtbToInsert.CallType = Common.GetOperator(Context.BoxType)) != Operator.NOP) {
                Context.OperatorBox = true;
            }
            else if (Adapter.ProvidesSTSnippet(ibtbToInsert)) {
                Context.UnknownBox = false;
            } else {
                Context.UnknownBox = true;
            }

            ibtbToInsert.Instance.OperandExpr = null;

            int iNumberOfInputs = Context.NumOfInputs;
            // An unknown box replacing another copies that box's input count and its outputs. A
            // known operator or snippet box with a negative requested count uses its minimum pin
            // count instead. An unknown box that replaces nothing keeps the requested count, and a
            // negative one creates no inputs.
            if (Context.UnknownBox) {
                if (Context.BoxToReplace != null) {
                    iNumberOfInputs = Context.BoxToReplace.InputItemList.Length;
                    ReplaceBoxByUnknownBox(ibtbToInsert);
                }
            }
            else {
                // box with unknown prototype
                if (iNumberOfInputs < 0)
                    iNumberOfInputs = ibtbToInsert.MinInputPinCount;
            }

            var bt = Context.BoxToReplace;
            if (bt == null)
                bt = ibtbToInsert as IBoxTreeBox;
            // Skips one input when the reference box has EN and the new box is unknown, because
            // AddEnEno inserts EN later. A replaced box with three inputs including EN thus yields
            // two operands here and three after EN is added.
            int startIndex = Common.GetEnByPropertyOrParam(bt) && Context.UnknownBox ? 1 : 0;
            for (int i = startIndex; i < iNumberOfInputs; i++) {
                IBoxTreeOperand op = APEnvironment.CreateBoxTreeOperand();
                ibtbToInsert.AppendInputItem(op);
            }
        }

        private void ReplaceBoxByUnknownBox(IBoxTreeBox ibtbToInsert) {
            // Skips output 0 when the replaced box has ENO, so only ordinary outputs are copied.
            // Each gets a parameter typed SafetyTypes.stBOOL when Ad.IsSafetyEditor is true, and
            // untyped otherwise.
            int startIndex = Common.GetEnoByPropertyOrParam(Context.BoxToReplace) ? 1 : 0;
            for (int i = startIndex; i < Context.BoxToReplace.Outputs.List.Length; i++) {
                IOperand op = Context.BoxToReplace.Outputs.List[i];
                ibtbToInsert.Outputs.AppendOutputItem(op);
                ibtbToInsert.OutputParams.AppendParam("", Ad.IsSafetyEditor ? SafetyTypes.stBOOL : string.Empty);
            }
        }

        #endregion Box-Preparation

        private void Finish(IBoxTreeBox ibtbToInsert) {
            if (string.IsNullOrEmpty(Editor.LastAutoName)) {
                if(Context.EmptyBoxCommand) {
                    Select(ibtbToInsert.Instance.Id, 0, 0, 3);
                }
                else {
                    Select(ibtbToInsert.Id, (long)NWLElementType.Contact, 0, 0);
                }
            }
            else if (ibtbToInsert.Instance != null) {
                Select(ibtbToInsert.Instance.Id, 0, 0, 3);
                NWLTextCell textCell = Editor.GfxEdControl.FocusedCell as NWLTextCell;
                if (textCell != null && textCell.Text == Editor.LastAutoName) {
                    textCell.AutoTextPrepared = true;
                    textCell.BeginEdit();
                    Editor.AutoNameTextCell = textCell;
                    if (Editor.GfxEdControl.FocusedCell != null && Editor.GfxEdControl.FocusedCell == textCell) {
                        Editor.GfxEdControl.Click += Editor.OnControlClick;
                    }
                }
            }
        }

        /// <summary>
        /// A network without items just gets the box appended. A focused empty cell feeds the
        /// current root into input 0 and makes the box the root. Two "SF_" boxes become split-point
        /// branches when a modifiable implementation object exists. Otherwise the current root goes
        /// into DefaultInput and the box replaces it.
        /// </summary>
        private void InsertIntoEmptyNetwork(IBoxTreeBox ibtbToInsert) {
            if(CurSel.CurrentNetwork.NetworkItemCount == 0) {
                CurSel.CurrentNetwork.AppendTree(ibtbToInsert);
                return;
            }
            if(CurSel.TypeOfFocusedElement == (long)NWLElementType.EmptyCell) {
                if(ibtbToInsert.InputItemList.Length != 0) {
                    Common.ReplaceBoxInput(ibtbToInsert, 0, Context.CurrentTree);
                }
                CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
                return;
            }

            INWLImplementationObject implObjModify;
            // The new box is the first argument here, and the current root must itself be a box
            // for SmartAppend to return 2.
            int nSmart = SmartAppend(ibtbToInsert, Context.CurrentTree as IBoxTreeBox);
            if (nSmart > 1) {
                if((implObjModify = Editor.GetImplementationObject(true)) != null) {
                    IBoxTreeBox ibtbCurrentTreeBox = (Context.CurrentTree as IBoxTreeBox);
                    // Each of the two pins names output i of the current root box, appends a
                    // matching split point, and sets the new box's input i operand to read that
                    // name. The box is then appended as its own item, leaving the current root in
                    // place.
                    for (int i = 0; i < nSmart; i++) {
                        IOperand op = LegacyBranchGenerateSplitPoint(ibtbCurrentTreeBox, i, implObjModify);
                        CurSel.CurrentNetwork.AppendSplitPoint(op);
                        (ibtbToInsert.InputItemList[i] as IBoxTreeOperand).Operand.OperandExpr = op.OperandExpr;
                    }
                    CurSel.CurrentNetwork.AppendTree(ibtbToInsert);
                    return;
                }
            }

            if (ibtbToInsert.InputItemList.Length != 0) {
                Common.ReplaceBoxInput(ibtbToInsert, Context.DefaultInput, Context.CurrentTree);
            }
            CurSel.CurrentNetwork.SetTree(CurSel.IndexNetworkItem, ibtbToInsert);
        }
    }
}
