/*
 * Lays out one assignment from right to left. Its output operands are stacked top to bottom left
 * of _CurrentLocation, an input connector goes left of them, and the right-hand value is then
 * visited to paint further left. A first pass over the outputs creates each one as a plain
 * connector, a coil, a jump or return control cell, or a zero-height branch placeholder, while
 * tracking row positions and the widest row. A second pass aligns all outputs to that width. After
 * the RValue visit, which reads and writes shared painter state such as _CurrentLocation,
 * _onlinePredecessor, _iMainBoxOutputConnectionOffset and _bSafe, the method hands online values
 * to the new cells, applies the reported vertical offset, and sets safety and deletion markers. It
 * then records the execution-order geometry in _formationLast.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Help;

namespace PELTELOR.ElreVia.NWLEditor
{
    partial class BoxTreePainter
    {
        #region IBoxTreeVisitor3 Members

        /// <summary>
        /// On entry _CurrentLocation.X is the right edge and Y the top of the row, and every cell
        /// here is placed leftward from it. Whether this is a top-level assignment is read from
        /// _bTopLevel and copied into bMakeFeedbackLinkNavigatable before the field is cleared.
        /// </summary>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            _bSafeFeedback = true; // allow the output connector to be safe (if its target is safe)

            // Outputs are handled in list order, so index 0 is the topmost and gets special
            // vertical placement at top level.
            IOperand[] a_ioOutputs = ibta.Outputs.List;
            int iOutputCount = a_ioOutputs.Length;
            // Widest output row seen so far, including the connector allowances. The second pass
            // right-aligns every output to it, and it also fixes the X of the input and out
            // connectors.
            int iMaxWidth = 0;

            if (!_bTopLevel) _ = _hVarComment;
            // backup the incoming connection cell, which will be reused at the end (there should be exactly _one_ creation for every 
            // passed instance of IBoxTree, so we have already created this cell)
            AbstractNWLConnectorCell inConnection = new NWLMainConnectorCell(((INWLItem)ibta).Id);

            // Remember the cells representing the outputs
            GfxCell[] a_gfxPinOut = new GfxCell[iOutputCount];

            // Per-output cells, indexed like a_ioOutputs. For each output only the slots matching
            // its kind (plain connector, coil, or jump/return) are filled and the rest stay null,
            // which the later loops test before touching them.
            AbstractNWLConnectorCell[] a_mainOutput = new AbstractNWLConnectorCell[iOutputCount];
            NWLContactCell[] a_coil = new NWLContactCell[iOutputCount];
            NWLTextCell[] a_ctOut = new NWLTextCell[iOutputCount];
            NWLExecutionControlCell[] a_trigger = new NWLExecutionControlCell[iOutputCount];
            NWLMonitoringTextCell[] a_monitoring = new NWLMonitoringTextCell[iOutputCount];

            // Deletion marker cells are created in the first pass before their final X is known;
            // once iMaxWidth is fixed they are moved to X - iMaxWidth.
            LList<AbstractNWLConnectorCell> deletedCellsBefore = null;

            // find the output(s) holding the result of the RValue
            // set topmost interim value
            LegacyBranchCellsInfo item = null;   // was a label
            LegacyBranchCellsInfo onlinePredecessorCarrier = null;   // was a label
            int branchCreatingOutput = 0; // the first (non-meta) output represents the result of the RValue unless it's a contact or only meta outputs exist

            bool isNegated = false;

            CellSet cellSet = null;

            // Input connector width: in LD it is 2 * _iConnectorWidth + 1 (8 gives 17), otherwise
            // _iConnectorWidth. A deletion before the assignment or after the RValue replaces it
            // with _iConnectorHeight.
            int iIntraBranchHeight = _dm == NWLDisplayMode.LD ? _iConnectorWidth + _iConnectorWidth + 1 : _iConnectorWidth;
            // change height of leftmost cell if a deletion has taken place
            if ((ibta as IModification).DeletedBefore || (ibta.RValue as IModification).DeletedAfter) iIntraBranchHeight = _iConnectorHeight;

            // iLastLowestPoint is the Y the vertical out connector must reach, the midline of the
            // lowest output so far. iNextCellYOrigin is where the next output row starts; nested
            // assignments start one _hStd lower.
            int iLastLowestPoint = _CurrentLocation.Y;
            int iNextCellYOrigin = _CurrentLocation.Y;
            if (!_bTopLevel) iNextCellYOrigin += _hStd;
            bool bSafeFeedback = _bSafeFeedback;
            // Captured before _bTopLevel is cleared further down, so the code after the RValue
            // visit can still tell a top-level assignment from a nested one.
            bool bMakeFeedbackLinkNavigatable = _bTopLevel;

            Network network = null;
            Atom modAtom = null;
            FormationAND modFormation = null;
            INeighborCells lastNeighborForThisCell = null;

            // A top-level assignment produces a Network whose destination is modAtom; a nested one
            // produces a FormationAND built from the previous formation and modAtom. modAtom is
            // passed to AddCell with the cells that belong to it, and its BoundingBox is read
            // later.
            if (_bTopLevel)
            {
                network = new Network();
                modAtom = new Atom();
                network.Destination = modAtom;
            }
            else
            {
                modFormation = new FormationAND();
                modAtom = new Atom();   // used for polymorphism
            }

            // Create the outputs (the first of them) as cells (or as the coil cells they represent)
            for (int i = 0; i < iOutputCount; ++i)
            {
                IOperand op = a_ioOutputs[i];

                // A non-null result means this output names a branch (a writing variable). That
                // keeps the branch-creating output from being painted as a coil.
                item = FindByName(op.OperandExpr);

                 // An output becomes a coil only in LD, only for BOOL or SAFEBOOL, and only when
                 // it is neither a jump nor a return nor the branch-creating output. At this point
                 // branchCreatingOutput still holds its value from earlier iterations, which is 0
                 // at first.
                 bool bOutputAsCoil =
                    _dm == NWLDisplayMode.LD &&
                    (op.Type == "BOOL" || op.Type == "SAFEBOOL") &&
                    (item == null || branchCreatingOutput != i) &&
                    !op.Flags.Jump &&
                    !op.Flags.Return;

                // The extra flags (Negation2, Set2, Reset, Rtrig, Ftrig) come from the IFlags2
                // view; the assert requires every output's flags to offer it.
                IFlags2 flags2 = op.Flags as IFlags2;
                System.Diagnostics.Debug.Assert(flags2 != null);
                isNegated = flags2.Negation2;
                StringAlignment a_contactAlignment = StringAlignment.Near;

                NWLContactCell contact = null;

                // Cleared for each output, so the neighbor links made for this output start with
                // no left or right side cell.
                _inLeftSideCell = _inRightSideCell = null;
                if (bOutputAsCoil)
                {
                   // don't create a dedicated connector for the first element
                   a_contactAlignment = StringAlignment.Center;
                   contact = new NWLContactCell(((INWLItem)op).Id);
                }

                // Only the topmost output of a top-level LD assignment that is a coil, jump or
                // return opens a CellSet for right alignment. Its iStartIndex is the container's
                // cell count before this output's cells are added, and its iEndIndex is set after
                // the connectors.
                if (_dm == NWLDisplayMode.LD && i == 0 && _bTopLevel)
                {
                    if (bOutputAsCoil || op.Flags.Jump || op.Flags.Return)
                    {
                        cellSet = new CellSet();
                        cellSet.Online = null;
                        _sni.Alignments.Right.Add(cellSet);

                        cellSet.iStartIndex = _containerCell.Cells.Count;
                        // marking the place where the linkbox (and its connection cell) will be inserted/positioned later
                        cellSet.yConnect = _CurrentLocation.Y + _hStd2 - 2;
                    }
                }

                if (op != null)
                {
                    item = FindByName(op.OperandExpr);
                    if (item != null)     // "branch output" is a writing variable, insert placeholder-like cell
                    {
                        branchCreatingOutput = i;   // also applies if this is the last output
                        // The placeholder has no height, so only its Location matters. With a row
                        // origin of 0 and _iConnectorHeight 9 it sits at Y 4 for the topmost
                        // top-level output and at Y 9 otherwise.
                        NWLConnectionCell snippet = new NWLConnectionCell();
                        snippet.Height = 0; // just a placeholder, has no depth

                        if (i == 0 && _bTopLevel)
                            snippet.Location = new Point(0, iNextCellYOrigin + _iConnectorHeight / 2);
                        else
                            snippet.Location = new Point(0, iNextCellYOrigin + _iConnectorHeight);

                        snippet.Attrs = Attr.Connector;

                        // For the zero-height placeholder Bottom equals Top, so both trackers move
                        // to it, and the next row starts one connector height lower.
                        iLastLowestPoint = iNextCellYOrigin = snippet.Bottom;
                        iNextCellYOrigin += _iConnectorHeight;

                        a_gfxPinOut[i] = snippet;
                        AddCell(snippet, _containerCell, null, null);

                        // set the output connection cell inside the starting point (must be on this level, s.a.)
                        item._cellFrom = snippet;
                        // Kept so that after the RValue is painted, its safety (_bSafe) and any
                        // vertical offset can be applied to the branch's start cell.
                        onlinePredecessorCarrier = item;    // legacy

                        item = null;
                    }
                    else
                    {
                        IModification2 imod2 = op as IModification2;
                        // An output deleted before gets a square deleted marker at the current row
                        // origin, and the row origin then moves below the marker plus 8 units.
                        if (imod2.DeletedBefore)
                        {
                            AbstractNWLConnectorCell deletedStartingCell = new NWLCommonConnectorCell();
                            deletedStartingCell.Location = new Point(_CurrentLocation.X, iNextCellYOrigin);
                            deletedStartingCell.Width = _iConnectorHeight;
                            deletedStartingCell.Height = _iConnectorHeight;
                            deletedStartingCell.Attrs = Attr.Connector;
                            deletedStartingCell.Deleted = true;
                            AddCell(deletedStartingCell, _containerCell, null, null);

                            // position incoming connector
                            iLastLowestPoint = iNextCellYOrigin = deletedStartingCell.Bottom;
                            iNextCellYOrigin += 8;
                            if (deletedCellsBefore == null) deletedCellsBefore = new LList<AbstractNWLConnectorCell>();
                            deletedCellsBefore.Add(deletedStartingCell);
                        }

                        VariableTextCellContext cm = null;
                        // A variable context is created only when a context factory exists. It
                        // records whether the output operand is an lvalue, which stays false when
                        // the operand does not expose IOperand2.
                        if (_contexts != null)
                        {
                            bool isLValue = false;
                            IOperand2 op2 = op as IOperand2;
                            if (op2 != null) isLValue = op2.IsLValue;
                            cm = _contexts.Create(ContextType.Variable) as VariableTextCellContext;
                            cm.IsLValue = isLValue;
                        }
                        // The output cell's safety is taken from the assignment. An RValue that is
                        // the NWLOptions.EmptyOperand operand also counts as safe.
                        bool itemSafe = _adapter.GetItemSafe(ibta);
                        if (!itemSafe && ibta.RValue.IsOperand() && ((IBoxTreeOperand)ibta.RValue).Operand.OperandExpr == NWLOptions.EmptyOperand)
                            itemSafe = true;

                        int iBoxBottomY;
                        // CreateOperandCell builds the operand's graphics cell, which receives the
                        // coil contact when there is one. It returns the text cell, the monitoring
                        // cell and the box bottom through out parameters.
                        a_gfxPinOut[i] = CreateOperandCell(
                            op, a_contactAlignment, isNegated, contact, null, cm, modAtom, itemSafe, out a_ctOut[i], out a_monitoring[i], out iBoxBottomY);
                        // link the output cells with the incoming connection
                        SetLeftLinksForEmbeddedCells(a_gfxPinOut[i].Cells, inConnection);

                        // Jump and return outputs are painted as an execution control cell below
                        // the operand cell. A return shows fixed text, while a jump shows an
                        // editable label.
                        if (op.Flags.Return || op.Flags.Jump)
                        {
                            a_trigger[i] = new NWLExecutionControlCell(((INWLItem)op).Id, op.Flags.Return);
                            a_trigger[i].Tag = NWLElementPosition.Combine(((INWLItem)op).Id, (long)PathCode.BoxOutput);
                            // The trigger is drawn with the safe look only when both the output
                            // and the RValue are safe.
                            if(_adapter.GetItemSafe(op) && _adapter.GetItemSafe(ibta.RValue))
                                a_trigger[i].Attrs = Attr.SafeConnector;
                            else
                                a_trigger[i].Attrs = Attr.Box;

                            a_trigger[i].Negation = isNegated;
                            a_trigger[i].VerticalSpace = _hStd / 4;
                            a_trigger[i].TriangleSize = new Size(_iConnectorWidth - 2, _iConnectorHeight - 1);
                            // Only the first modification state that applies is shown, checked in
                            // the order Added, Inserted, Deleted, Changed, Accepted, DeletedAfter,
                            // DeletedBefore.
                            if (imod2.Added)
                                a_trigger[i].Added = true;
                            else if (imod2.Inserted)
                                a_trigger[i].Inserted = true;
                            else if (imod2.Deleted)
                                a_trigger[i].Deleted = true;
                            else if (imod2.Changed)
                                a_trigger[i].Changed = true;
                            else if (imod2.Accepted)
                                a_trigger[i].Accepted = true;
                            else if (imod2.DeletedAfter)
                                a_trigger[i].DeletedAfter = true;
                            else if (imod2.DeletedBefore)
                                a_trigger[i].DeletedBefore = true;

                            AddCell(a_trigger[i], _containerCell, modAtom, op);

                            Size sizOut;

                            if (op.Flags.Return)
                            {
                                a_trigger[i].Text = "RETURN";
                            }
                            else
                            {
                                // For a jump, the label is the control cell's own text cell. It is
                                // set up as a single-line operand that is editable unless in
                                // online view or read-only, and its text changes go to the shared
                                // handler.
                                NWLTextCell tc = a_trigger[i].GetTextCell();
                                System.Diagnostics.Debug.Assert(tc!=null);


                                tc.Tag = NWLElementPosition.Combine(((INWLItem)op).Id, (long)PathCode.Operand);
                                tc.Editable = !_bInOnlineView && !_bReadOnly;
                                tc.MultiLine = false;
                                tc.Attrs = Attr.Operand;
                                tc.Alignment = System.Drawing.StringAlignment.Near;
                                SetMutualHorizontalNeighborLinks(a_trigger[i], tc);
                                LabelTextCellContext ctx = null;
                                if (_contexts != null)
                                {
                                    ctx = _contexts.Create(ContextType.Label) as LabelTextCellContext;
                                    tc.SetContext(ctx);
                                }
                                Size tmp;
                                if (string.IsNullOrEmpty(op.OperandExpr.Trim()))    // workaround for a bug in NWLTextCell: don't have two empty lines
                                {
                                    // A blank target is measured with the text "0" so the cell
                                    // still gets a one-line size, and the real text is put back
                                    // afterwards.
                                    tc.Text = "0";
                                    tmp = _metrics.GetSize(tc);
                                    tc.Text = op.OperandExpr; // empty target
                                }
                                else
                                {
                                    tc.Text = op.OperandExpr; // new target (or empty target, see above)
                                    tmp = _metrics.GetSize(tc);
                                }
                                tc.TextChanged += _ehHelper.TextChangedHandler;
                                tc.Width = tmp.Width;
                                tc.Height = tmp.Height;
                                // The label sits right of the triangle at x = triangle width + 3,
                                // plus one more triangle width when negated. With _iConnectorWidth
                                // 8 the triangle is 6 wide, giving x 9, or 15 when negated; y is
                                // VerticalSpace - 1.
                                tc.Location = new Point(a_trigger[i].TriangleSize.Width + 3 + (isNegated ? a_trigger[i].TriangleSize.Width : 0), a_trigger[i].VerticalSpace - 1);
                            }


                            sizOut = a_trigger[i].GetPreferredSize(_metrics.Graphics);
                            // The cell width adds two triangle widths to the preferred size, so a
                            // preferred width of 40 with a triangle of 6 gives 52.
                            a_trigger[i].Width = sizOut.Width + 2 * a_trigger[i].TriangleSize.Width;
                            a_trigger[i].Height = sizOut.Height;

                            // For the topmost top-level output, the operand cell and the trigger
                            // are stacked upward from the connector row. With origin 0,
                            // _iConnectorHeight 9, operand height 14 and trigger height 20, the
                            // operand goes to Y -24, the trigger to Y -8, and the trigger bottom
                            // is 12.
                            if (i == 0 && _bTopLevel)    // the first (topmost cell; loop executed in ascending order)
                                a_gfxPinOut[i].Location = new Point(0, iNextCellYOrigin + _iConnectorHeight - a_gfxPinOut[i].Height - a_trigger[i].Height + 1);
                            else
                                a_gfxPinOut[i].Location = new Point(0, iNextCellYOrigin);

                            iNextCellYOrigin = a_gfxPinOut[i].Bottom + 2; // the additional 2 units are needed for negation/declination bar
                            a_trigger[i].Location = new Point(0, iNextCellYOrigin);

                            // The out connector reaches a little above the trigger's bottom: with
                            // bottom 12 and _iConnectorHeight 9 this is 12 - 4 - 4 = 4. The next
                            // row then starts 8 below the trigger.
                            iLastLowestPoint = a_trigger[i].Bottom - ((_iConnectorHeight - 1) / 2) - 4;
                            iNextCellYOrigin = a_trigger[i].Bottom;
                            iNextCellYOrigin += 8;

                            // leave space for the execution control cell
                            int addOffset = _iConnectorWidth;
                            // Width allowance beside the cells is one connector width, plus two
                            // more for a jump or three more for a return. With a width of 8 that
                            // gives 24 or 32.
                            if (op.Flags.Jump) addOffset += 2 * _iConnectorWidth;
                            else if (op.Flags.Return) addOffset += 3 * _iConnectorWidth;

                            iMaxWidth = System.Math.Max(iMaxWidth, a_gfxPinOut[i].Width + addOffset);
                            iMaxWidth = System.Math.Max(iMaxWidth, a_trigger[i].Width + addOffset);

                            ((INeighborCells)a_trigger[i]).LeftCell = inConnection;

                            if (lastNeighborForThisCell == null) lastNeighborForThisCell = a_trigger[i];
                            SetMutualVerticalNeighborLinks(a_trigger[i], _inLeftSideCell);
                            // NavigationLastCell is set only for the first output of a top-level
                            // assignment in a network cell, and only if nothing set it earlier.
                            if (i == 0 & bMakeFeedbackLinkNavigatable && _containerCell is NWLNetworkCell && ((NWLNetworkCell)_containerCell).NavigationLastCell == null)
                            {
                                // It may leave the network multiple times, but only the first matters for navigation.
                                ((NWLNetworkCell)_containerCell).NavigationLastCell = a_trigger[0];
                            }
                        }
                        else
                        {
                            // A plain output gets a connector cell that accepts assignments, jumps
                            // and returns. It carries the output's negation and set flags and its
                            // deleted-before/after states, and it can be deleted.
                            if (!bOutputAsCoil)
                            {
                                // create a simple connector box
                                a_mainOutput[i] = new NWLOperandConnectorCell(((INWLItem)op).Id, true, i);
                                a_mainOutput[i].Width = _iConnectorWidth;
                                a_mainOutput[i].Height = _iConnectorHeight;
                                if(_adapter.GetItemSafe(op) && _adapter.GetItemSafe(ibta.RValue))
                                    a_mainOutput[i].Attrs = Attr.SafeConnector;
                                else
                                     a_mainOutput[i].Attrs = Attr.Connector;
                                a_mainOutput[i].Tag = NWLElementPosition.Combine(((INWLItem)op).Id, (long)PathCode.MainOutput);
                                a_mainOutput[i].Negation = flags2.Negation;
                                a_mainOutput[i].Set = flags2.Set;
                                a_mainOutput[i].Accepts = Accepts.Assign | Accepts.Jump| Accepts.Return;
                                a_mainOutput[i].CanDelete = true;
                                a_mainOutput[i].DeletedBefore = (op as IModification2).DeletedBefore;
                                a_mainOutput[i].DeletedAfter = (op as IModification2).DeletedAfter;

                                int gfxCellHeight = a_ctOut[i] == null ? 0 : a_ctOut[i].Height;
                                // connCellHeight is the operand cell's height minus its text
                                // cell's height (0 when there is no text cell). For the topmost
                                // top-level output the connector sits at the row origin and the
                                // operand cell is raised by connCellHeight. Otherwise the operand
                                // cell starts at the origin and the connector sits connCellHeight
                                // below it; heights 30 and 20 give an offset of 10.
                                int connCellHeight = a_gfxPinOut[i].Height - gfxCellHeight;
                                if (i == 0 && _bTopLevel)    // the first (topmost) cell cannot walk with accumulating verticalOffsets
                                {
                                    a_gfxPinOut[i].Location = new Point(0, iNextCellYOrigin - connCellHeight);
                                    a_mainOutput[i].Location = new Point(0, iNextCellYOrigin);
                                }
                                else
                                {
                                    a_gfxPinOut[i].Location = new Point(0, iNextCellYOrigin);
                                    a_mainOutput[i].Location = new Point(0, iNextCellYOrigin + connCellHeight);
                                }
                                // The out connector must reach this connector's midline.
                                iLastLowestPoint = a_mainOutput[i].Top + (_iConnectorHeight / 2);
                                if (item != null && _dm == NWLDisplayMode.LD)  // mark if online value can be accessed there
                                    a_mainOutput[i].Online = _onlinePredecessor;

                                AddCell(a_mainOutput[i], _containerCell, modAtom, op);

                                // The next row starts below the operand cell plus _hSpacer. The
                                // width allowance is one connector width, or two at top level.
                                iNextCellYOrigin = a_gfxPinOut[i].Bottom + _hSpacer;

                                int addOffset = _iConnectorWidth;
                                if (_bTopLevel) addOffset += _iConnectorWidth;
                                iMaxWidth = System.Math.Max(iMaxWidth, a_gfxPinOut[i].Width + addOffset);

                                ((INeighborCells)a_mainOutput[i]).LeftCell = inConnection;

                                if (lastNeighborForThisCell == null) lastNeighborForThisCell = a_mainOutput[i];

                                // Navigation ends at the last embedded cell of the topmost operand
                                // cell, falling back to its connector and then to the input
                                // connector.
                                if (i == 0 & bMakeFeedbackLinkNavigatable && _containerCell is NWLNetworkCell && ((NWLNetworkCell)_containerCell).NavigationLastCell == null)
                                {
                                    // It may leave the network multiple times, but only the first matters for navigation.
                                    if (a_gfxPinOut[0].Cells.Count > 0)
                                        ((NWLNetworkCell)_containerCell).NavigationLastCell = a_gfxPinOut[0].Cells[a_gfxPinOut[0].Cells.Count - 1];
                                    else if (a_mainOutput[0] != null)
                                        ((NWLNetworkCell)_containerCell).NavigationLastCell = a_mainOutput[0];
                                    else
                                        ((NWLNetworkCell)_containerCell).NavigationLastCell = inConnection;
                                }
                            }
                            else
                            {
                                // The coil sits 2 units below its operand text. For the topmost
                                // top-level output the text is raised so the coil is centred on
                                // the connector row: origin 0, _iConnectorHeight 9 and _hStd 16
                                // put the coil top at -4 and its centre at 4.
                                Debug.Assert(contact != null);

                                // position it with regard to the last incoming connector (also inConnection), then recalculate
                                if (i == 0 && _bTopLevel)
                                    a_gfxPinOut[i].Location = new Point(0, iNextCellYOrigin + _iConnectorHeight / 2 - _hStd / 2 - a_gfxPinOut[i].Height - 2);
                                else
                                    a_gfxPinOut[i].Location = new Point(0, iNextCellYOrigin - 2);

                                iNextCellYOrigin = a_gfxPinOut[i].Bottom + 2;
                                // create a coil
                                a_coil[i] = contact;
                                a_coil[i].Coil = true;
                                // The coil is at least 6 * _hStd wide (96 for _hStd 16) or the
                                // text width plus 4, whichever is larger; the second pass widens
                                // every coil to iMaxWidth anyway.
                                a_coil[i].Width = System.Math.Max(6 * _hStd, a_gfxPinOut[i].Width + 4);
                                a_coil[i].Height = _hStd;
                                a_coil[i].Attrs = Attr.Box;
                                a_coil[i].Tag = NWLElementPosition.Combine(((INWLItem)op).Id, (long)PathCode.BoxOutput);
                                // Only one modifier letter is shown. The first flag that is set
                                // wins, checked in the order Reset, Set2, Rtrig, Ftrig, Negation2.
                                if (flags2.Reset)
                                    a_coil[i].Modifier = 'R';
                                else if (flags2.Set2)
                                    a_coil[i].Modifier = 'S';
                                else if (flags2.Rtrig)
                                    a_coil[i].Modifier = 'P';
                                else if (flags2.Ftrig)
                                    a_coil[i].Modifier = 'N';
                                else if (flags2.Negation2)
                                    a_coil[i].Modifier = '/';
                                AddCell(a_coil[i], _containerCell, modAtom, op);

                                a_coil[i].Location = new Point(0, iNextCellYOrigin);
                                // The out connector reaches the coil's midline, and the next row
                                // starts 8 below the coil.
                                iLastLowestPoint = a_coil[i].Top + (a_coil[i].Height) / 2;
                                iMaxWidth = System.Math.Max(iMaxWidth, a_coil[i].Width);
                                iNextCellYOrigin = a_coil[i].Bottom;
                                iNextCellYOrigin += 8;


                                if (lastNeighborForThisCell == null) lastNeighborForThisCell = a_coil[i];
                                ((INeighborCells)a_coil[i]).LeftCell = inConnection;
                                SetMutualVerticalNeighborLinks(a_coil[i], _inLeftSideCell);
                                if (i == 0 & bMakeFeedbackLinkNavigatable && _containerCell is NWLNetworkCell && ((NWLNetworkCell)_containerCell).NavigationLastCell == null)
                                {
                                    // It may leave the network multiple times, but only the first matters for navigation.
                                    ((NWLNetworkCell)_containerCell).NavigationLastCell = a_coil[0];
                                }
                            }
                        }

                        // An output deleted after gets a square marker centred vertically on the
                        // current row origin. The trackers move to the marker's middle, about the
                        // same Y, and the next row then starts 8 lower.
                        if ((op as IModification).DeletedAfter)
                        {
                            AbstractNWLConnectorCell deletedTerminatorCell = new NWLCommonConnectorCell();
                            deletedTerminatorCell.Location = new Point(_CurrentLocation.X, iNextCellYOrigin - _iConnectorHeight / 2);
                            deletedTerminatorCell.Width = _iConnectorHeight;
                            deletedTerminatorCell.Height = _iConnectorHeight;
                            deletedTerminatorCell.Attrs = Attr.Connector;
                            deletedTerminatorCell.Deleted = true;
                            AddCell(deletedTerminatorCell, _containerCell, null, null);

                            iLastLowestPoint = iNextCellYOrigin = deletedTerminatorCell.Top + deletedTerminatorCell.Height / 2;
                            iNextCellYOrigin += 8;

                            if (deletedCellsBefore == null) deletedCellsBefore = new LList<AbstractNWLConnectorCell>();
                            deletedCellsBefore.Add(deletedTerminatorCell);
                        }
                    }
                }
            }

            // do the second iteration outside the other loop because we might need information on the backout connector
            for (int i = 0; i < iOutputCount; ++i)
            {
                // Second pass: with iMaxWidth now final, each output is placed so its left edge
                // lies at _CurrentLocation.X - iMaxWidth.
                IOperand op = a_ioOutputs[i];

                item = null;    // find out if the output is a branch. if so, no cells need to be added
                // Jump and return outputs are never treated as branches in this pass.
                if (!op.Flags.Jump && !op.Flags.Return)
                    item = FindByName(op.OperandExpr);

                // Repeats the coil test of the first pass, but with the final
                // branchCreatingOutput.
                if (_dm == NWLDisplayMode.LD &&
                    (op.Type == "BOOL" || op.Type == "SAFEBOOL") &&
                    !(item != null && branchCreatingOutput == i) &&
                    !op.Flags.Jump &&
                    !op.Flags.Return)
                {
                    // use all of the available width, but _extend to the left_
                    a_coil[i].Width = iMaxWidth;
                    // Coils are widened to iMaxWidth and their text is centred over them. X 500,
                    // iMaxWidth 124 and a text width of 60 give coil X 376 and text X 408.
                    a_coil[i].Location = new Point(_CurrentLocation.X - iMaxWidth, a_coil[i].Location.Y);
                    a_gfxPinOut[i].Location = new Point(_CurrentLocation.X - iMaxWidth + a_coil[i].Width/2 - a_gfxPinOut[i].Width/2, a_gfxPinOut[i].Location.Y);
                }
                else if (op.Flags.Return || op.Flags.Jump)
                {
                    // (if jump: move the jump label into position)
                    a_trigger[i].Location = new Point(_CurrentLocation.X - iMaxWidth, a_trigger[i].Location.Y);
                    // The operand text above a trigger is indented by 2.
                    if (a_gfxPinOut[i] != null)
                        a_gfxPinOut[i].Location = new Point(_CurrentLocation.X - iMaxWidth + 2, a_gfxPinOut[i].Location.Y);
                }
                else if (item != null && branchCreatingOutput == i)
                {
                    // A branch placeholder spans the full output width.
                    a_gfxPinOut[i].Location = new Point(_CurrentLocation.X - iMaxWidth, a_gfxPinOut[i].Location.Y);
                    a_gfxPinOut[i].Width = iMaxWidth;
                }
                else
                {
                    // move the connector into place
                    if (a_mainOutput[i] != null)
                        a_mainOutput[i].Location = new Point(_CurrentLocation.X - iMaxWidth, a_mainOutput[i].Location.Y);

                    // move the gridded connection into place alongside the widened connector
                    if (a_gfxPinOut[i] != null)
                        a_gfxPinOut[i].Location = new Point(_CurrentLocation.X - iMaxWidth + _iConnectorWidth, a_gfxPinOut[i].Location.Y);
                }
            }

            // if necessary, expand the bbox of the execution order	
            Rectangle val = modAtom.BoundingBox;
            // At top level only, the subnetwork's margin width becomes the amount by which the
            // outputs are wider than modAtom's box. For example, 124 against 100 gives 24, and the
            // value is never negative.
            if (_bTopLevel)
                _sni._margins.Width = System.Math.Max(0, iMaxWidth - val.Width);

            // the deleted-before connector has to be shifted by iMaxWidth because
            // the depending cell walked by iMaxWidth
            if (deletedCellsBefore != null)
            {
                // Deletion markers share the outputs' left edge.
                foreach (AbstractNWLConnectorCell cCell in deletedCellsBefore)
                    cCell.Location = new Point(_CurrentLocation.X - iMaxWidth, cCell.Location.Y);
            }

            // The input connector sits directly left of the outputs, is iIntraBranchHeight wide,
            // and lies on the row's top Y.
            inConnection.Width = iIntraBranchHeight;
            inConnection.Location = new Point(_CurrentLocation.X - iMaxWidth - iIntraBranchHeight, _CurrentLocation.Y);
            inConnection.Height = _iConnectorHeight;
            inConnection.Tag = NWLElementPosition.Combine(((INWLItem)ibta).Id, (long)PathCode.Input);
            inConnection.Attrs = Attr.Connector;

            // The RValue's extended flags, used for the legacy negation below and again after the
            // RValue visit.
            IFlags2 flags3 = ((IBoxTree)ibta.RValue).Flags as IFlags2;
            System.Diagnostics.Debug.Assert(flags3 != null);

            // With new semantics, negation and edge triggers come from the assignment's own flags.
            // Otherwise they come from the RValue's flags, except for a plain operand RValue in
            // LD, which gets none here.
            if (_bNewSemantics)
            {
                inConnection.Negation = Common.IsNegated(((IBoxTree)ibta).Flags);
                inConnection.Rtrig = ((IBoxTree)ibta).Flags.Rtrig;
                inConnection.Ftrig = ((IBoxTree)ibta).Flags.Ftrig;
            }
            else
            {
                // simplified painting for the rest of the mode.
                if (!(ibta.RValue is IBoxTreeOperand) || _dm != NWLDisplayMode.LD)
                {
                    inConnection.Negation = flags3.Negation2;
                    inConnection.Rtrig = ibta.RValue.Flags.Rtrig;
                    inConnection.Ftrig = ibta.RValue.Flags.Ftrig;
                }
            }



            // The input connector is added only now that its geometry is final. It is then linked
            // horizontally with the first output cell recorded in lastNeighborForThisCell.
            AddCell(inConnection, _containerCell, modAtom, ibta);

            SetMutualHorizontalNeighborLinks(inConnection, lastNeighborForThisCell);
            // A demultiplexer RValue without an input registers this connector as the cell its
            // in-branch connects to.
            if (ibta.RValue is IBoxTreeDemux && ((IBoxTreeDemux)ibta.RValue).Input == null)
            {
                _sni.CellConnectedToInBranch = inConnection;
            }

            // Allow contacts to be inserted here
            if (_bTopLevel)
            {
                // Top-level connectors add contacts, boxes, assignments, jumps, returns and
                // branches to what they accept, and only a top-level connector in the initial
                // subnetwork accepts parallel contacts. Nested connectors accept only boxes and
                // assignments.
                inConnection.Accepts |= (Accepts.Contact | Accepts.Box | Accepts.Assign | Accepts.Jump | Accepts.Return | Accepts.Branch);
            }
            else
            {
                inConnection.Accepts = (Accepts.Box | Accepts.Assign);
            }

            // Do not allow startpoints to be connected to parallel contact/alternative box cells
            ((NWLMainConnectorCell)inConnection).AcceptsParallelContact = _bTopLevel && _bInitialSubnetwork;
            // if this BOX is a start point then do not allow branch end cells to be inserted
            if (_startPoint != null
                && _startPoint.Parent is IBoxTreeAssign
                && ((INWLItem)_startPoint.Parent).Id == ((INWLItem)ibta).Id)
            {
                // Branch ends are refused when the start point's parent is this same assignment,
                // matched by Id; otherwise _bAllowBranchEnd decides.
                inConnection.AcceptsBranchEnd = false;
            }
            else
            {
                inConnection.AcceptsBranchEnd = _bAllowBranchEnd;
            }



            // backup the backout connector, which will again be reused near the end
            NWLConnectionCell outConnection = new NWLConnectionCell();
            // The out connector is a vertical line at the outputs' left edge, running from the
            // connector row's midline down to iLastLowestPoint. Y 0, _iConnectorHeight 9 and
            // iLastLowestPoint 60 give a height of 56, and zero outputs give a height of 0.
            outConnection.Location = new Point(_CurrentLocation.X - iMaxWidth, _CurrentLocation.Y + _iConnectorHeight / 2);
            outConnection.Width = 1;
            outConnection.Height = iOutputCount > 0 ? iLastLowestPoint - _CurrentLocation.Y - _iConnectorHeight / 2 : 0;
            outConnection.VerticalLinePos = 0;
            outConnection.Attrs = Attr.Connector;
            outConnection.Tag = "C0";
            AddCell(outConnection, _containerCell, modAtom, null);
            NWLConnectionCell outConnectionStraight2 = null;
            // Nested assignments also get a horizontal line, iMaxWidth wide, across the output
            // area at the connector midline. Its two ends later define modAtom's input and output.
            if (!_bTopLevel)
            {
                outConnectionStraight2 = new NWLConnectionCell();
                outConnectionStraight2.Location = new Point(_CurrentLocation.X - iMaxWidth, _CurrentLocation.Y + _iConnectorHeight / 2);
                outConnectionStraight2.Height = 0;
                outConnectionStraight2.Width = iMaxWidth;
                outConnectionStraight2.VerticalLinePos = 0;
                outConnectionStraight2.Attrs = Attr.Connector;
                AddCell(outConnectionStraight2, _containerCell, modAtom, null);
            }



            // iHorizontalOutputOffset is the total width this assignment uses right of its RValue.
            // horizOutCorrection is the height its outputs use below the row top, plus
            // _hVarComment.
            int iHorizontalOutputOffset = iMaxWidth + iIntraBranchHeight;
            int horizOutCorrection = iNextCellYOrigin - _CurrentLocation.Y + _hVarComment;
            NWLConnectionCell max_line = null;
            // In LD, a one-wide, zero-height connector marks the input connector's left edge at
            // the midline, and a top-level CellSet takes it as its connection cell.
            if (_dm == NWLDisplayMode.LD)
            {
                max_line = new NWLConnectionCell();
                max_line.Location = new Point(inConnection.Left, inConnection.Top + _iConnectorHeight / 2);
                max_line.Width = 1;
                max_line.Height = 0;
                max_line.Attrs = Attr.Connector;
                AddCell(max_line, _containerCell, modAtom, null);
            }


            // The CellSet closes its cell index range here and records the rectangle covered by
            // the outputs and the input connector.
            if (cellSet != null)
            {
                cellSet.ConnectionCell = max_line;

                cellSet.iEndIndex = _containerCell.Cells.Count;
                cellSet.r.Location = new Point(inConnection.Left, _CurrentLocation.Y);
                cellSet.r.Width = iHorizontalOutputOffset;
                cellSet.r.Height = horizOutCorrection;
            }


            // Save original values for right side position
            _bTopLevel = false;
            // _CurrentLocation is saved and moved left by iHorizontalOutputOffset so the RValue
            // paints left of the input connector. _bTopLevel, cleared just above, is not restored,
            // so the RValue takes the nested paths.
            Point savedCurLoc = _CurrentLocation;

            _CurrentLocation.X -= iHorizontalOutputOffset;

            // Both are reset before the visit, so afterwards they hold only what the RValue
            // reports: the vertical shift of its main output connection and its safety.
            _iMainBoxOutputConnectionOffset = 0;
            _bSafe = false;

            _inLeftSideCell = _inRightSideCell = null;

            // While the RValue is visited, feedback safety follows the assignment's safety.
            _bSafeFeedback = _adapter.GetItemSafe(ibta);    // allow the other cells to be safe, too

            // True only during the visit, and only for an operand RValue outside LD.
            _bSingleAssignment = ibta.RValue is IBoxTreeOperand && _dm != NWLDisplayMode.LD;
            ibta.RValue.Visit(this);
            _bSingleAssignment = false;

            // Restore original values
            _CurrentLocation = savedCurLoc;

            // Legacy semantics: a negated RValue inverts the online value seen by the outputs,
            // unless the RValue is an operand the type provider reports as pure ladder.
            if (!_bNewSemantics)
            {
                bool tl = ibta.RValue is IBoxTreeOperand && _typeProvider.IsPureLadder(ibta.RValue, (NWLObject.NWLDisplayMode)_dm, TypeHandlingMode.Boolean, true, _stLegacyBranches);
                if (flags3.Negation2 && _onlinePredecessor != null && !tl)
                {
                    NWLNegatedOnlineValue negOnline = new NWLNegatedOnlineValue(_onlinePredecessor);
                    _onlinePredecessor = negOnline;
                }
            }

            // The painted area grows by this assignment's width and becomes at least as tall as
            // its outputs plus one _hStd.
            _rect.Width += iHorizontalOutputOffset;     // space for the connector cells
            _rect.Height = System.Math.Max(_rect.Height, horizOutCorrection + _hStd);

            // The input-side connectors take the online value before the new-semantics negation
            // below, while the outputs take it after.
            outConnection.Online = _onlinePredecessor;
            inConnection.Online = _onlinePredecessor;
            if (outConnectionStraight2 != null) outConnectionStraight2.Online = _onlinePredecessor;
            if (max_line != null) max_line.Online = _onlinePredecessor;

            SetMutualHorizontalNeighborLinks(_inRightSideCell, inConnection);
            // For a nested assignment, the input connector becomes the right-side cell left for
            // the caller.
            if (!bMakeFeedbackLinkNavigatable) _inRightSideCell = inConnection;

            if (_bBoolean)
                inConnection.Boolean = true;

            // New semantics: a negated assignment wraps the online value, so the outputs assigned
            // below see the inverted value.
            if (_bNewSemantics && Common.IsNegated(((IBoxTree)ibta).Flags) && _onlinePredecessor != null)
                _onlinePredecessor = new NWLNegatedOnlineValue(_onlinePredecessor);

            for (int i = 0; i < iOutputCount; ++i)
            {
                if (a_coil[i] != null)
                {
                    // With flow control enabled, a coil shows its own monitoring cell's value when
                    // it has one.
                    if (_bFlowControlEnabled && a_monitoring[i] != null)
                        a_coil[i].Online = a_monitoring[i].Online;
                    else
                        a_coil[i].Online = _onlinePredecessor;
                }

                if (a_mainOutput[i] != null)
                {
                    a_mainOutput[i].Online = _onlinePredecessor;
                    if (_bBoolean)
                        a_mainOutput[i].Boolean = true;
                }

                if (a_trigger[i] != null)
                {
                    a_trigger[i].Online = _onlinePredecessor;
                }

            }

            if (_dm == NWLDisplayMode.LD)
            {
                for (int i = 0; i < iOutputCount; ++i)
                {
                    IOperand op = a_ioOutputs[i];
                    item = null;    // find out if the output is a branch
                    if (!op.Flags.Jump && !op.Flags.Return)
                        item = FindByName(op.OperandExpr);
                }

            }


            if (cellSet != null)
            {
                // The alignment point follows the RValue's vertical shift and carries the final
                // online value.
                cellSet.yConnect += _iMainBoxOutputConnectionOffset;
                cellSet.Online = _onlinePredecessor;
            }

            // The branch start inherits the RValue's safety, and a safe RValue also switches its
            // placeholder to the safe look.
            if (onlinePredecessorCarrier != null)
            {
                onlinePredecessorCarrier._bSafe = _bSafe;
                if (_bSafe)
                    onlinePredecessorCarrier._cellFrom.Attrs = Attr.SafeConnector;
            }

            NWLConnectionCell backlink_h = null;
            // only apply this operation _after_ subordinated rvalues are positioned
            if (_iMainBoxOutputConnectionOffset != 0)
            {
                // With straight connections, the input and out connectors, every output-side cell,
                // the max line and the branch placeholder all shift by the RValue's offset.
                if (_bStraightConnections)
                {
                    inConnection.Location = new Point(inConnection.Location.X, inConnection.Location.Y + _iMainBoxOutputConnectionOffset);
                    outConnection.Location = new Point(outConnection.Location.X, outConnection.Location.Y + _iMainBoxOutputConnectionOffset);

                    for (int i = 0; i < iOutputCount; ++i)
                    {
                        // move the output connectors accordingly
                        if (a_gfxPinOut[i] != null)
                            a_gfxPinOut[i].Location = new Point(a_gfxPinOut[i].Location.X, a_gfxPinOut[i].Location.Y + _iMainBoxOutputConnectionOffset);

                        // ditto for connector cells
                        if (a_mainOutput[i] != null)
                            a_mainOutput[i].Location = new Point(a_mainOutput[i].Location.X, a_mainOutput[i].Location.Y + _iMainBoxOutputConnectionOffset);
                        if (a_coil[i] != null)
                            a_coil[i].Location = new Point(a_coil[i].Location.X, a_coil[i].Location.Y + _iMainBoxOutputConnectionOffset);
                        if (a_trigger[i] != null)
                            a_trigger[i].Location = new Point(a_trigger[i].Location.X, a_trigger[i].Location.Y + _iMainBoxOutputConnectionOffset);

                    }

                    if (max_line != null)
                        max_line.Location = new Point(max_line.Location.X, max_line.Location.Y + _iMainBoxOutputConnectionOffset);
                    if (onlinePredecessorCarrier != null) onlinePredecessorCarrier._cellFrom.Location = new Point(onlinePredecessorCarrier._cellFrom.Location.X, onlinePredecessorCarrier._cellFrom.Location.Y + _iMainBoxOutputConnectionOffset);

                }
                else
                {
                    // Create backlink for outConnection (and outConnectionStraight2)
                    if (bMakeFeedbackLinkNavigatable)
                    {
                        // Without straight connections, a top-level assignment gets a vertical
                        // backlink left of the outputs that spans the offset. _hStd 16 and an
                        // offset of 40 give Y 46 and height -40, reaching back to Y 6.
                        backlink_h = new NWLConnectionCell();
                        backlink_h.Location = new Point(_CurrentLocation.X - iMaxWidth - _iConnectorWidth, (_hStd - 4) / 2 + _iMainBoxOutputConnectionOffset);
                        backlink_h.Height = -_iMainBoxOutputConnectionOffset;
                        backlink_h.Width = 0;
                        backlink_h.VerticalLinePos = 0;
                        if (_adapter.GetItemSafe(ibta))  // IBoxTreeAssign
                            backlink_h.Attrs = Attr.SafeConnector;
                        else
                            backlink_h.Attrs = Attr.Connector;
                        backlink_h.Online = _onlinePredecessor;

                        AddCell(backlink_h, _containerCell, null, null);
                    }
                }
            }

            // When the assignment is safe, the input connector is always drawn safe. A top-level
            // out connector is drawn safe too, while a nested one is drawn safe only when at least
            // one non-return output is safe.
            if (_adapter.GetItemSafe(ibta))  // IBoxTreeAssign
            {
                if (!bMakeFeedbackLinkNavigatable)
                {
                    bool feedbackSafety = false;
                    for (int count = 0; count < a_ioOutputs.Length; count++)
                    {
                        IOperand output = a_ioOutputs[count];
                        if (!output.Flags.Return)
                            feedbackSafety = feedbackSafety || _adapter.GetItemSafe(output);
                    }
                    if (feedbackSafety)
                        outConnection.Attrs = Attr.SafeConnector;
                }
                else
                    outConnection.Attrs = Attr.SafeConnector;


                inConnection.Attrs = Attr.SafeConnector;
                // if the feedback uses loop breakers, don't propagate the safety.
                if (outConnectionStraight2 != null & bSafeFeedback) outConnectionStraight2.Attrs = Attr.SafeConnector;
            }

            // A deletion after the RValue marks the input connector itself as deleted. A deletion
            // before the assignment adds a square marker at the connector's location.
            if ((ibta.RValue as IModification).DeletedAfter)
            {
                inConnection.Deleted = true;
            }

            if ((ibta as IModification).DeletedBefore)
            {
                AbstractNWLConnectorCell deletedStartingCell = new NWLCommonConnectorCell();
                deletedStartingCell.Location = inConnection.Location;
                deletedStartingCell.Width = _iConnectorHeight;
                deletedStartingCell.Height = _iConnectorHeight;
                deletedStartingCell.Attrs = Attr.Connector;
                deletedStartingCell.Deleted = true;
                AddCell(deletedStartingCell, _containerCell, modAtom, null);
            }

            // Top level: the Network links the previous formation to modAtom, places the
            // destination's input at the out connector relative to modAtom's box, and becomes
            // _formationLast.
            if (bMakeFeedbackLinkNavigatable)
            {
                network.Source = _formationLast;
                network.Destination.Input = Point.Subtract(outConnection.Location, new Size(network.Destination.BoundingBox.Location));
                _formationLast = network;
            }
            else
            {
                // Nested: the FormationAND holds the previous formation and modAtom, and modAtom's
                // input and output are the two ends of outConnectionStraight2, taken relative to
                // modAtom's box.
                modFormation.AddElement(_formationLast);
                modFormation.AddElement(modAtom);
                // artificial! both should definitely span the same space
                modAtom.Output = Point.Subtract(Point.Add(outConnectionStraight2.Location, new Size(outConnectionStraight2.Width, outConnectionStraight2.Height)), new Size(modAtom.BoundingBox.Location));
                modAtom.Input = Point.Subtract(outConnectionStraight2.Location, new Size(modAtom.BoundingBox.Location));
                // input is modAtom's offset inside the formation; an atom box at (50,10) in a
                // formation box at (20,0) gives (30,10), which is added to the atom's points.
                Point input = Point.Subtract(modAtom.BoundingBox.Location, new Size(modFormation.BoundingBox.Location));
                modFormation.Output = Point.Add(input, new Size(modAtom.Output));
                modFormation.Input = Point.Add(input, new Size(modAtom.Input));
                _formationLast = modFormation;
            }


        }

        #endregion
    }
}
