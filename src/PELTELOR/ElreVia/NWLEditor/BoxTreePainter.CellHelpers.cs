/*
 * Helper members of the box-tree painter that build and wire up the graphic cells of a diagram.
 * New cells go through AddCell, which puts them in a container, optionally wraps them in a
 * Particle for a formation, and records NWL cells in _table by item Id. In online view, monitoring
 * text cells are created for operands and boxes by resolving variable references through
 * _onlineState and suspending their online monitoring. DryCreateOperandCell stacks comment, symbol
 * comment, address and operand rows in one container, links them vertically, and leaves the last
 * row in _inLeftSideCell and _inRightSideCell. Static helpers chain neighbour links between
 * connector cells of expanded pin groups.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal partial class BoxTreePainter : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
    {
        /// <summary>
        /// Linear search of _legacyBranchCellsInfo comparing _stName with ordinal, case-sensitive
        /// string equality; the first match wins when names repeat, and null is returned when
        /// nothing matches or the list is empty.
        /// </summary>
        private LegacyBranchCellsInfo FindByName(String st)
        {
            for (int i = 0; i < _legacyBranchCellsInfo.Count; i++)
            {
                if (_legacyBranchCellsInfo[i]._stName == st)
                {
                    return _legacyBranchCellsInfo[i];
                }
            }
            return null;
        }


        public Rectangle Bounds
        {
            get { return _rect; }
        }


        private string GetBoxComponent(IBoxTreeBox ibtb, string parameter)
        {
            string st = null;
            if (ibtb.CallType == Operator.Property)
            {
                st = this._adapter.GetNeutralString(ibtb, ibtb.BoxType) + "." + parameter;
            }
            else if (ibtb.CallType == Operator.StandardCall || ibtb.CallType == Operator.MethodCall)
            {
                // An instance expression that is null, empty or only whitespace falls back to the
                // "THIS." prefix.
                if (ibtb.Instance.OperandExpr == null || ibtb.Instance.OperandExpr.Trim().Length == 0)
                {
                    st = "THIS." + parameter;
                }
                else
                {
                    st = this._adapter.GetNeutralString(ibtb.Instance, ibtb.Instance.OperandExpr) + "." + parameter;
                }
            }
            return st;
        }


        /// <summary>
        /// The cell always joins container.Cells; it is wrapped for parentFormation only when one
        /// is given, and it goes into _table only when an item is passed and the cell is an
        /// AbstractNWLCell.
        /// </summary>
        private void AddCell(GfxCell cell, GfxCell container, IFormation parentFormation, INWLItem nwlItem = null)
        {
            container.Cells.Add(cell);
            if (parentFormation != null)
            {
                parentFormation.AddElement(new Particle(cell));
            }
            if (nwlItem != null && cell is AbstractNWLCell)
            {
                // Each item Id may be registered once; the assert flags a second registration in
                // debug builds before Add runs.
                Debug.Assert(!this._table.ContainsKey(nwlItem.Id));
                this._table.Add(nwlItem.Id, cell as AbstractNWLCell);
            }
        }


        #region Monitoring Methods

        /// <summary>
        /// Resolves the box type string at the box Id to a variable reference and adds a hidden
        /// monitoring cell for it to _containerCell. A null box or an unresolved reference or
        /// online reference returns without adding anything. The cell is added without a formation
        /// or item, so it takes no layout slot and is not entered in _table.
        /// </summary>
        internal void AddAuxilaryMonitoringCell(IBoxTreeBox ibtb)
        {            
            if (ibtb == null) return;

            IVarRef varRef = Common.GetVarRef(
                _onlineState, _adapter.GetNeutralString(ibtb,ibtb.BoxType), ibtb.Id, _nProjectHandle, _guidObject, false);
            if (varRef != null)
            {
                IOnlineVarRef exp = Common.GetOnlineVarRef(varRef);
                if (exp != null)
                {
                    exp.SuspendMonitoring();

                    NWLMonitoringTextCell monCell =
                        new NWLMonitoringTextCell(new NWLVarRefOnlineValue(varRef, exp));

                    // Empty bounds and LocalVisible false keep the cell out of layout and drawing,
                    // yet it is still registered with _monitor on the next line.
                    monCell.Bounds = Rectangle.Empty;
                    monCell.LocalVisible = false;                    

                    monCell.Register(_monitor);
                    AddCell(monCell, _containerCell, null, null);
                }
            }            
        }


        public IFormation Formation
        {
            get { return _formationLast; }
        }

        /// <summary>
        /// Resolves an operand to its variable reference and, where allowed, its online reference
        /// with monitoring suspended. varRef may be set while onlineVarRef stays null: external
        /// references whose type class is not Program, and methods that are neither property nor
        /// action, stop before the online lookup, so callers must test both outputs.
        /// </summary>
        internal void GetOnlineVarRef(string stOperand, long lPosition, out IVarRef varRef, out IOnlineVarRef onlineVarRef)
        {
            onlineVarRef = null;
            varRef = Common.GetVarRef(_onlineState,
                stOperand, lPosition, _nProjectHandle, _guidObject, false);
            if (varRef != null)
            {
                if (varRef.GetFlag(VarRefFlag.External) &&
                    varRef.WatchExpression.Type.Class != TypeClass.Program)
                {
                    return;
                }

                if (varRef.GetFlag(VarRefFlag.Method) &&
                    !varRef.GetFlag(VarRefFlag.Property) &&
                    !varRef.GetFlag(VarRefFlag.Action))
                {
                    return;
                }

                onlineVarRef = Common.GetOnlineVarRef(varRef);
                if (onlineVarRef != null)
                {
                    onlineVarRef.SuspendMonitoring();
                }
            }
        }


        /// <summary>
        /// Returns null unless the painter is in online view, not out-commented and not printing.
        /// Contacts and coils with a literal TRUE or FALSE get a constant cell without any
        /// reference lookup; everything else is looked up as a variable, and a failed lookup or a
        /// filtered reference returns null.
        /// </summary>
        private NWLMonitoringTextCell GetMonitoringTextCell(string stOperand, bool bNegation, bool bContactOrCoil, long lPosition)
        {
            NWLMonitoringTextCell c = null;
            if (this._bInOnlineView && !this._bOutCommented && !this._bPrint)
            {
                // Trim and upper-casing make " true " and "True" count as the literal; stOperand
                // must therefore be non-null.
                bool bConstantTrue = stOperand.Trim().ToUpperInvariant() == "TRUE";
                bool bConstantFalse = stOperand.Trim().ToUpperInvariant() == "FALSE";
                // Literal TRUE or FALSE only counts as a constant for contacts and coils; in other
                // places it is resolved like any operand.
                bool bConstant = bContactOrCoil && (bConstantTrue | bConstantFalse);
                bool bReachedOnly = false;
                IVarRef varRef = null;
                if (!bConstant)
                {
                    varRef = Common.GetVarRef(this._onlineState, stOperand, lPosition, this._nProjectHandle, _guidObject, false);
                }
                if (varRef != null)
                {
                    // External references with a non-Program type are rejected, except when flow
                    // control is enabled and the reference carries FlowExternal; those pass and
                    // are flagged ReachedOnly below.
                    if (varRef.GetFlag(VarRefFlag.External) && (varRef.WatchExpression.Type.Class != TypeClass.Program))
                    {
                        if (!(this._bFlowControlEnabled && varRef.GetFlag(VarRefFlag.FlowExternal)))
                        {
                            return null;
                        }
                    }
                    if (this._bFlowControlEnabled && varRef.GetFlag(VarRefFlag.FlowExternal))
                    {
                        bReachedOnly = true;
                    }
                    // Methods are only monitored when they are also a property or an action.
                    if (varRef.GetFlag(VarRefFlag.Method) && (!varRef.GetFlag(VarRefFlag.Property) && !varRef.GetFlag(VarRefFlag.Action)))
                    {
                        return null;
                    }
                    IOnlineVarRef onlineVarRef = null;
                    onlineVarRef = Common.GetOnlineVarRef(varRef);
                    if (onlineVarRef != null)
                    {
                        onlineVarRef.SuspendMonitoring();
                        INWLOnlineValue online = new NWLVarRefOnlineValue(varRef, onlineVarRef);
                        if (bNegation)
                        {
                            // Negation wraps the value rather than changing the reference, so the
                            // same reference can show either polarity.
                            online = new NWLNegatedOnlineValue(online);
                        }
                        c = new NWLMonitoringTextCell(online);
                        if (varRef is IFlowVarRef)
                        {
                            c.Attrs = Attr.FlowControlBox;
                        }
                        else
                        {
                            c.Attrs = Attr.MonitoringBox;
                        }
                        c.Editable = false;
                        // The cell text is filled with '0' repeated maxNumberOfChars times so the
                        // measured size reserves room for the widest value; for 5 the text is
                        // "00000" and the size is that of five digits.
                        int maxNumberOfChars = this.GetMaxNumberOfChars(onlineVarRef.Expression.Type, onlineVarRef, varRef, this._onlineState.OnlineApplication);
                        // References flagged Direct mark the cell as Constant.
                        if (varRef.GetFlag(VarRefFlag.Direct))
                        {
                            c.Constant = true;
                        }
                        c.Text = new string('0', maxNumberOfChars);
                        c.SizeOriginal = this._metrics.GetSize(c);
                        c.Size = c.SizeOriginal;
                        // Contacts and coils also get an auxiliary cell sized from the placeholder
                        // "<?????>", attached to the main cell.
                        if (bContactOrCoil)
                        {
                            NWLAuxMonitoringTextCell auxCell = new NWLAuxMonitoringTextCell(c) {
                                Attrs = Attr.MonitoringBox,
                                Text = "<?????>"
                            };
                            auxCell.Size = this._metrics.GetSize(auxCell);
                            auxCell.SizeOriginal = auxCell.Size;
                            c.AuxMonitoringCell = auxCell;
                        }
                        c.Online = online;
                        c.ReachedOnly = bReachedOnly;
                    }
                }
                else if (bConstant)
                {
                    // The constant value is 1 for TRUE and 0 for FALSE, wrapped in a negation when
                    // requested, matching the colour choice below.
                    INWLOnlineValue constantValue = new NWLConstantOnlineValue(bConstantTrue ? ((uint)1) : ((uint)0));
                    if (bNegation)
                    {
                        constantValue = new NWLNegatedOnlineValue(constantValue);
                    }
                    c = new NWLMonitoringTextCell(constantValue);
                    // The attribute follows the effective value: TRUE gives True, negated TRUE
                    // gives White, negated FALSE gives True, and plain FALSE gives White.
                    if (stOperand.Trim().ToUpperInvariant() == "TRUE")
                    {
                        if (bNegation)
                        {
                            c.Attrs = Attr.White;
                        }
                        else
                        {
                            c.Attrs = Attr.True;
                        }
                    }
                    else if (bNegation)
                    {
                        c.Attrs = Attr.True;
                    }
                    else
                    {
                        c.Attrs = Attr.White;
                    }
                    // A single blank sets the size, so the constant cell is just a coloured marker
                    // of one character.
                    c.Text = " ";
                    c.SizeOriginal = this._metrics.GetSize(c);
                    c.Size = c.SizeOriginal;
                }
            }
            return c;
        }

        #endregion



        #region Set Neighbor Links Methods


        /// <summary>
        /// Chains the connector cells of input pins into one vertical list and those of output pins
        /// into another, across all expanded groups in order. Collapsed groups are skipped, so with
        /// expanded A (a1, a2), collapsed B and expanded C (c1), the input links are a1–a2 and
        /// a2–c1.
        /// </summary>
        internal static void SetVerticalNeighborLinksForBoxConnectors(BoxPinGroups boxPinGroups)
        {
            NWLBoxConnectorCell lastInputPinConnectorCell = null;
            NWLBoxConnectorCell lastOutputPinConnectorCell = null;

            foreach (var pinGroup in boxPinGroups.AllPinGroups)
            {
                if (pinGroup.State != GroupState.Expanded)
                    continue;
                InputPin[] arrayInputPin = pinGroup.InputPins;
                OutputPin[] arrayOutputPin = pinGroup.OutputPins;

                foreach (InputPin pin in arrayInputPin)
                {
                    // For the first pin the previous cell is still null, so no link is made and
                    // the pin starts the chain.
                    SetMutualVerticalNeighborLinks(pin.ConnectorCell, lastInputPinConnectorCell);
                    lastInputPinConnectorCell = pin.ConnectorCell;
                }
                foreach (OutputPin pin in arrayOutputPin)
                {
                    SetMutualVerticalNeighborLinks(pin.ConnectorCell, lastOutputPinConnectorCell);
                    lastOutputPinConnectorCell = pin.ConnectorCell;
                }
            }
        }


        /// <summary>
        /// Sets both directions only when both cells exist; a neighbour that is not a GfxCell is
        /// stored as null through the as cast.
        /// </summary>
        internal static void SetMutualVerticalNeighborLinks(INeighborCells lowerNeighbor, INeighborCells upperNeighbor)
        {
            if (lowerNeighbor != null && upperNeighbor != null)
            {
                lowerNeighbor.UpperCell = upperNeighbor as GfxCell;
                upperNeighbor.LowerCell = lowerNeighbor as GfxCell;
            }
        }


        /// <summary>
        /// Same two-way rule as the vertical helper: nothing changes when either side is null.
        /// </summary>
        internal static void SetMutualHorizontalNeighborLinks(INeighborCells leftNeighbor, INeighborCells rightNeighbor)
        {
            if (leftNeighbor != null && rightNeighbor != null)
            {
                leftNeighbor.RightCell = rightNeighbor as GfxCell;
                rightNeighbor.LeftCell = leftNeighbor as GfxCell;
            }
        }


        /// <summary>
        /// Points the left link of every neighbour-aware cell in the collection at targetCell; the
        /// link is one-way, targetCell is not changed, and cells without INeighborCells are
        /// skipped.
        /// </summary>
        internal void SetLeftLinksForEmbeddedCells(GfxCellCollection cells, GfxCell targetCell)
        {
            foreach (GfxCell c in cells)
            {
                if (c is INeighborCells)
                {
                    (c as INeighborCells).LeftCell = targetCell;
                }
            }
        }

        #endregion



        public bool HasClosedBranch
        {
            get { return _bThereIsClosedBranch; }
        }


        public bool AllowBranchEnd
        {
            get { return _bAllowBranchEnd; }
            set { _bAllowBranchEnd = value; }
        }


        #region SFC operand methods        

        /// <summary>
        /// Builds a container of up to four stacked rows for one operand: operand comment, symbol
        /// comment, address and operand text, each starting at the bottom of the previous shown
        /// row. Returns null for a null operand. nDeltaAutoSizeHeight gets the total height by
        /// which comment rows exceed _hStd. Return and jump operands get no symbol comment, address
        /// or operand row.
        /// </summary>
        private GfxCell DryCreateOperandCell(IOperand operand, StringAlignment align, out int nDeltaAutoSizeHeight)
        {
            nDeltaAutoSizeHeight = 0;
            if (operand == null)
            {
                return null;
            }

            IOperand5 op5 = operand as IOperand5;
            bool bEmpty = String.IsNullOrWhiteSpace(operand.OperandExpr);

            GfxCell ownCellCollection = new GfxContainerCell(Attr.OperandContainer);
            ownCellCollection.Width = ownCellCollection.Height = 0;
            // The container and every row Tag combine the operand Id with a different constant, so
            // each row carries its own position tag.
            ownCellCollection.Tag = NWLElementPosition.Combine(operand.Id, 0xC00000000000L);
            int nMaxWidth = 0;
            int nBottomMost = 0;

            INeighborCells inNeighborLast = null;

            bool bOpcoDisp, bSymcoDisp, bSymaDisp;
            bOpcoDisp = Options.Singleton.ShowOperandComment;
            // Symbol comment and address are never shown for return or jump operands, whatever the
            // options say.
            bSymcoDisp = Options.Singleton.ShowSymbolComment && !operand.Flags.Return && !operand.Flags.Jump;
            bSymaDisp = Options.Singleton.ShowSymbolAddress && !operand.Flags.Return && !operand.Flags.Jump;


            NWLTextCell ocCell = null;
            NWLTextCell opCell = null;
            NWLTextCell scCell = null;
            NWLTextCell saCell = null;

            int nYBaseOpco = 0;
            int nYBaseSymco = 0;
            int nYBaseSyma = 0;
            int nYBaseOper = 0;

            int nOperWidth = 0;
            Size oSz = _metrics.GetSize(operand.OperandExpr, Attr.Operand);
            // Row width: with no fixed width (-1) it is the measured operand width but at least
            // DEFAULT_COMMENT_WIDTH; otherwise the fixed width is used unchanged.
            if (_iFixedOperandWidth == -1)
            {
                if (oSz.Width < DEFAULT_COMMENT_WIDTH)
                {
                    nOperWidth = DEFAULT_COMMENT_WIDTH;
                }
                else
                {
                    nOperWidth = oSz.Width;
                }
            }
            else
            {
                nOperWidth = _iFixedOperandWidth;
            }


            // Each Y base starts where the previous one ended, so a hidden row passes the base
            // down unchanged.
            nYBaseSymco = nYBaseOpco;
            if (bOpcoDisp)
            {
                // The raw comment is measured before wrapping; only a comment at least as wide as
                // the row is measured with nOperWidth as the limit.
                int nWidth = _metrics.GetSize(operand.Comment, Attr.Comment).Width;
                string st1 = _adapter.BuildCommentString(
                    operand.Comment, _iFixedOperandWidth, Options.Singleton.OperandCommentHeight);
                ocCell = new NWLTextCell();
                AddCell(ocCell, ownCellCollection, null);
                ocCell.Location = new Point(0, nYBaseOpco);
                ocCell.Text = st1;
                ocCell.Attrs = Attr.Comment;
                ocCell.Tag = NWLElementPosition.Combine(operand.Id, 0x700000000000L);
                ocCell.Editable = (!_bInOnlineView && !_bReadOnly);
                ocCell.TextChanged += _ehHelper.TextChangedHandler;

                if (nWidth < nOperWidth)
                {
                    ocCell.Size = _metrics.GetSize(ocCell);
                }
                else
                {
                    ocCell.Size = _metrics.GetSize(ocCell, nOperWidth);
                }
                // A zero-height comment still gets the standard height, so the row keeps its
                // place.
                if (ocCell.Height == 0)
                {
                    ocCell.Height = _hStd;
                }
                ocCell.Width = nOperWidth;
                ocCell.Alignment = align;
                nYBaseSymco += ocCell.Size.Height;
                // Only growth beyond one standard line is reported; with _hStd 16 and a 48-pixel
                // comment, 32 is added.
                if (ocCell.Size.Height > _hStd)
                {
                    nDeltaAutoSizeHeight = nDeltaAutoSizeHeight + (ocCell.Size.Height - _hStd);
                }
                nMaxWidth = Math.Max(nMaxWidth, ocCell.Width);
                // The first shown row gets no upper link and becomes the upper neighbour of the
                // next row.
                inNeighborLast = ocCell;
            }

            nYBaseSyma = nYBaseSymco;
            if (bSymcoDisp)
            {
                // IOperand5 supplies TheSymbolComment, otherwise SymbolComment is used.
                string st1 = op5 != null ? op5.TheSymbolComment : operand.SymbolComment;
                int nWidth = _metrics.GetSize(st1, Attr.SymbolComment).Width;
                st1 = _adapter.BuildCommentString(
                    st1, _iFixedOperandWidth, Options.Singleton.SymbolCommentHeight);
                scCell = new NWLTextCell();
                AddCell(scCell, ownCellCollection, null);
                scCell.Location = new Point(0, nYBaseSymco);
                scCell.Text = st1;
                scCell.Tag = NWLElementPosition.Combine(operand.Id, 0x800000000000L);
                scCell.Attrs = Attr.SymbolComment;
                scCell.Editable = false;

                // With a fixed width the natural size is taken, and the width is then overwritten
                // with nOperWidth in both cases.
                if (_iFixedOperandWidth == -1)
                {
                    if (nWidth < nOperWidth)
                    {
                        scCell.Size = _metrics.GetSize(scCell);
                    }
                    else
                    {
                        scCell.Size = _metrics.GetSize(scCell, nOperWidth);
                    }
                }
                else
                {
                    scCell.Size = _metrics.GetSize(scCell);
                }

                if (scCell.Height == 0)
                {
                    scCell.Height = _hStd;
                }
                scCell.Width = nOperWidth;
                scCell.Alignment = align;
                nYBaseSyma += scCell.Size.Height;
                if (scCell.Size.Height > _hStd)
                {
                    nDeltaAutoSizeHeight = nDeltaAutoSizeHeight + (scCell.Size.Height - _hStd);
                }
                if (nMaxWidth < scCell.Width)
                {
                    nMaxWidth = scCell.Width;
                }
                SetMutualVerticalNeighborLinks(scCell, inNeighborLast);
                inNeighborLast = scCell;
            }

            nYBaseOper = nYBaseSyma;
            if (bSymaDisp)
            {
                // The address row is created only when an address is non-empty, preferring
                // TheAddress of IOperand5.
                if ((op5 != null && op5.TheAddress != null && op5.TheAddress.Length > 0) || (operand.Address != null && operand.Address.Length > 0))
                {
                    saCell = new NWLTextCell();
                    AddCell(saCell, ownCellCollection, null);
                    saCell.Location = new Point(0, nYBaseSyma);
                    saCell.Text = (op5 != null ? op5.TheAddress : operand.Address);
                    saCell.Tag = NWLElementPosition.Combine(operand.Id, 0x900000000000L);
                    saCell.Attrs = Attr.Address;
                    saCell.Editable = false;
                    saCell.Size = _metrics.GetSize(saCell);
                    // Addresses get at least four standard heights of width (64 for _hStd 16); a
                    // fixed operand width overrides this.
                    if (saCell.Width < 4 * _hStd)
                    {
                        saCell.Width = 4 * _hStd;
                    }
                    if (_iFixedOperandWidth != -1)
                    {
                        saCell.Width = _iFixedOperandWidth;
                        saCell.Alignment = align;
                    }
                    if (nMaxWidth < saCell.Width)
                    {
                        nMaxWidth = saCell.Width;
                    }
                    SetMutualVerticalNeighborLinks(saCell, inNeighborLast);
                    inNeighborLast = saCell;
                }
                // The operand row moves down one standard line whenever address display is on,
                // even when no address cell was made.
                nYBaseOper += _hStd;
            }

            // Return and jump operands end the container at the operand base without an operand
            // row.
            if (operand.Flags.Return || operand.Flags.Jump)
            {
                nBottomMost = nYBaseOper;
            }
            else
            {
                // Don't add the cell of an empty operand in online view
                opCell = new NWLTextCell();
                // The operand cell is always created, positioned, measured and linked, but it
                // joins the container only when it has text or the view is not online; Editable is
                // set only in that case.
                if (!String.IsNullOrEmpty(operand.OperandExpr) || !_bInOnlineView)
                {
                    AddCell(opCell, ownCellCollection, null);
                    opCell.Editable = (!_bInOnlineView && !_bReadOnly);

                }
                opCell.Location = new Point(0, nYBaseOper);
                string stOperandForDisplay = _adapter.GetNeutralString(operand, operand.OperandExpr);
                Size oSize = _metrics.GetSize(operand.OperandExpr, Attr.Operand);
                // The shown text is the neutral string, localized when a localization manager is
                // present.
                opCell.Text = APEnvironment.LocalizationManagerOrNull != null ?
                    APEnvironment.LocalizationManagerOrNull.GetLocalizedExpression(stOperandForDisplay) : stOperandForDisplay;
                { long opid = 0;
                    opCell.Tag = NWLElementPosition.Combine(operand.Id, opid);
                }
                opCell.Attrs = Attr.Operand;
                string stOp = operand.OperandExpr.ToUpperInvariant().Trim();
                // TRUE and FALSE get the boolean literal style, with a separate style in the
                // safety editor.
                if (stOp == "FALSE" || stOp == "TRUE")
                {
                    if (Ad.IsSafetyEditor)
                    {
                        opCell.Attrs = Attr.SafeBooleanLiteral;
                    }
                    else
                    {
                        opCell.Attrs = Attr.BooleanLiteral;
                    }
                }
                // Empty operands are highlighted only while editing, not online or printing.
                if (bEmpty && !_bInOnlineView && !_bPrint)
                {
                    opCell.Highlight = true;
                }
                opCell.Size = _metrics.GetSize(opCell);

                // Computed before the fixed width is applied: right-aligned, fixed width, and
                // natural width below it; used further down.
                bool b_Fix_AdjustOperandSizePart_1 = (align == StringAlignment.Far && _iFixedOperandWidth != -1 && opCell.Width < _iFixedOperandWidth);

                if (_iFixedOperandWidth != -1)
                {
                    opCell.Width = _iFixedOperandWidth;
                    opCell.Alignment = align;

                    // Set back hight
                    if (opCell.Text == "")
                    {
                        // An empty operand with a fixed width gets a height of _hStd minus 3.
                        opCell.Height = _hStd - 3;
                    }
                }
                // Cells narrower than _hStd become _hStd by _hStd minus 3 offline; online only the
                // height changes.
                if (opCell.Width < _hStd)
                {
                    if (!_bInOnlineView)
                    {
                        opCell.Size = new Size(_hStd, _hStd - 3);
                    }
                    else
                    {
                        opCell.Size = new Size(opCell.Size.Width, _hStd - 3);
                    }
                }

                SetMutualVerticalNeighborLinks(opCell, inNeighborLast);
                inNeighborLast = opCell;
                int nWidth = opCell.Width;
                // A highlighted cell counts 3 pixels wider when computing the container width.
                if (opCell.Highlight)
                {
                    nWidth += 3;
                }
                nMaxWidth = Math.Max(nMaxWidth, nWidth);
                // If all texts have a width < 5, set the width of
                // the operand comment cell to the width of the
                // operand
                if (ocCell != null && ocCell.Width < 5)
                {
                    ocCell.Width = nMaxWidth;
                    ocCell.Height = opCell.Height;
                }

                // With a fixed width of 80, the cell ends at 77 and, right-aligned, is placed 77
                // from the container's right edge.
                if (b_Fix_AdjustOperandSizePart_1)
                {
                    //Previous change of the height of opCell should not to be damaged. Thus, reverse the change of the width
                    opCell.Width = opCell.Width - 3;
                }
                // Far alignment puts each row at nMaxWidth minus its width, centre at half of that
                // difference; for nMaxWidth 100 and width 60 this is x 40 or x 20, while near
                // alignment keeps x 0.
                if (align == StringAlignment.Far)
                {
                    if (ocCell != null)
                    {
                        ocCell.Location = new Point(nMaxWidth - ocCell.Width, ocCell.Top);
                    }
                    if (scCell != null)
                    {
                        scCell.Location = new Point(nMaxWidth - scCell.Width, scCell.Top);
                    }
                    if (saCell != null)
                    {
                        saCell.Location = new Point(nMaxWidth - saCell.Width, saCell.Top);
                    }
                    opCell.Location = new Point(nMaxWidth - opCell.Width, opCell.Top);
                }
                else if (align == StringAlignment.Center)
                {
                    if (ocCell != null)
                    {
                        ocCell.Location = new Point((nMaxWidth - ocCell.Width) / 2, ocCell.Top);
                    }
                    if (scCell != null)
                    {
                        scCell.Location = new Point((nMaxWidth - scCell.Width) / 2, scCell.Top);
                    }
                    if (saCell != null)
                    {
                        saCell.Location = new Point((nMaxWidth - saCell.Width) / 2, saCell.Top);
                    }
                    opCell.Location = new Point((nMaxWidth - opCell.Width) / 2, opCell.Top);
                }
                // The container height ends at the bottom of the operand row.
                nBottomMost = opCell.Bounds.Bottom;
            }

            ownCellCollection.Height = nBottomMost;
            ownCellCollection.Width = nMaxWidth;

            // Both side cells become the last row created (the operand row when present), or null
            // when no row was created.
            _inLeftSideCell = _inRightSideCell = inNeighborLast;
            return ownCellCollection;
        }


        /// <summary>
        /// Produces the display strings for an operand without building cells: the operand comment
        /// when enabled, the symbol comment only for IOperand5 operands that are neither return nor
        /// jump, and the operand text via BuildOperandString.
        /// </summary>
        private void GetOperandStrings(PELTELOR.ElreVia.NWLObject.IOperand operand,
            out string stOperandComment, out string stSymbolComment, out string stOperand)
        {
            stOperandComment = stSymbolComment = String.Empty;

            stOperand = operand.OperandExpr;

            if (Options.Singleton.ShowOperandComment)
            {
                stOperandComment = _adapter.BuildCommentString(
                    operand.Comment, _iFixedOperandWidth, Options.Singleton.OperandCommentHeight);
            }
            if (Options.Singleton.ShowSymbolComment && !operand.Flags.Return && !operand.Flags.Jump && operand is IOperand5)
            {
                string st1 = ((IOperand5)operand).TheSymbolComment;
                stSymbolComment = _adapter.BuildCommentString(
                    st1, _iFixedOperandWidth, Options.Singleton.SymbolCommentHeight);
            }

            // Without a fixed width the operand width limit is -1; otherwise the OperandWidth
            // option is passed, not _iFixedOperandWidth.
            stOperand = _adapter.BuildOperandString(operand.OperandExpr,
                (_iFixedOperandWidth == -1) ? -1 : Options.Singleton.OperandWidth,
                Options.Singleton.OperandHeight);
        }


        #endregion
    }
}
