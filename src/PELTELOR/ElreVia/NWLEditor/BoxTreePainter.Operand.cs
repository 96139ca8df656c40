/*
 * Builds the display cells for one box-tree operand while the tree is painted and laid out, and
 * links them into the visitor's shared state. VisitOperand first decides whether the operand is
 * drawn as a ladder contact or as operand text with a connector pin, then places the cells
 * leftward from _CurrentLocation and adds them to _containerCell with a new Atom formation. Along
 * the way it extends or resets the online value chain in _onlinePredecessor, updates the left and
 * right neighbor cells used for navigation links, and stores the resulting bounds in _rect and the
 * formation in _formationLast. It reads many context fields (_dm, _ibt, _bInLadder,
 * _bInsideOrBrace and others) and reads and updates _sni, all set by the surrounding traversal
 * before each call.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using PELTELOR.ElreVia.Compiler;

using T = PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Internal class for traversing the NWL box tree during paint and layout.
    /// </summary>
    partial class BoxTreePainter : T.IBoxTreeVisitor4
    {
        public void VisitOperand(T.IBoxTreeOperand ibto)
        {
            // Resets the safe-feedback flag for every operand, and sets _bSafe from the declared
            // type alone; a branch lookup below can still override _bSafe.
            _bSafeFeedback = true;
            _bSafe = ibto.Operand.Type == "SAFEBOOL";
            bool bFBfallback = _adapter.GetItemSafe(ibto);

            // A non-null result means the operand expression names a branch; that operand is then
            // drawn as a connection to the branch instead of as a contact or text.
            LegacyBranchCellsInfo bc = FindByName(ibto.Operand.OperandExpr);
            StringAlignment saAlign = StringAlignment.Far;
            // Upper-cased and trimmed so that literals such as " true " compare equal to "TRUE"
            // below.
            string upper = ibto.Operand.OperandExpr.ToUpperInvariant().Trim();
            bool bIsEmpty = String.IsNullOrWhiteSpace(ibto.Operand.OperandExpr);
            // Only BOOL and SAFEBOOL operands can become contacts; the result is also stored in
            // _bBoolean for later visitor steps.
            bool bDisplayAsAContact = ibto.Operand.Type == "BOOL" || ibto.Operand.Type == "SAFEBOOL";
            _bBoolean = bDisplayAsAContact;

            T.IFlags2 fl = ibto.Flags as T.IFlags2;
            Debug.Assert(fl != null);
            bool bNegated = false;
            // Under the new semantics the negation flag is read for every operand; under the old
            // semantics it is read only on the contact path, so a text operand keeps bNegated
            // false.
            if (_bNewSemantics)
            {
                bNegated = fl.Negation2;
            }
            bool bDisplayAsContact = false;
            // Contacts exist only in LD display with straight connections. An empty boolean
            // operand becomes a contact only when it is in ladder or in an OR brace, or when it is
            // the tree's own root or the assignment's right value. A named boolean operand becomes
            // a contact only when it is not a branch name.
            if (_dm == NWLDisplayMode.LD && _bStraightConnections)
            {
                if (bIsEmpty && bDisplayAsAContact)
                {
                    if (_bInLadder || _bInsideOrBrace
                        || (_ibt is T.IBoxTreeOperand && ((T.IBoxTreeOperand)_ibt).Id == ibto.Id)
                        || ((_ibt is T.IBoxTreeAssign) && ((_ibt as T.IBoxTreeAssign).RValue is T.IBoxTreeOperand)
                                && ((_ibt as T.IBoxTreeAssign).RValue as T.IBoxTreeOperand).Id == ibto.Id))
                    {
                        bDisplayAsContact = true;
                    }
                }
                else if (bDisplayAsAContact && bc == null)
                {
                    bDisplayAsContact = true;
                }
            }
            // Set by the caller, this flag overrides the display-mode decision above and forces
            // the text form.
            if (_bPreventContact)
            {
                bDisplayAsContact = false;
            }
            // Cleared on every visit so a value left by an earlier element does not carry over.
            _bConnectedToSourceDemux = false;

            Controls.Controls.GfxCell cellNegation = null;

            Atom formation = new Atom();
            NWLContactCell ldContact = null;
            AbstractNWLConnectorCell cnConnector = null;

            if (bDisplayAsContact)
            {
                saAlign = StringAlignment.Center;
                if (!_bNewSemantics)
                {
                    bNegated = fl.Negation2;
                }
                // With a local power rail the AND chain built below starts from the rail's online
                // value instead of the previous element.
                if (_bCreateLocalPowerRail)
                {
                    _onlinePredecessor = _onlinePowerRail;
                }
                ldContact = new NWLContactCell(ibto.Id);
                AddCell(ldContact, _containerCell, formation, ibto);
                VariableTextCellContext vContext = null;
                // A variable context is only created when a context factory is present; it tells
                // the text cell whether the operand is an lvalue.
                if (_contexts != null)
                {
                    bool bLV = false;
                    T.IOperand2 op = ibto.Operand as T.IOperand2;
                    if (op != null)
                    {
                        bLV = op.IsLValue;
                    }
                    vContext = _contexts.Create(ContextType.Variable) as VariableTextCellContext;
                    vContext.IsLValue = bLV;
                }
                int oper_xoffset;
                cellNegation = CreateOperandCell(ibto.Operand, saAlign, bNegated, ldContact, null, vContext, formation, bFBfallback, 
                    out _, out NWLMonitoringTextCell monCell, out oper_xoffset);
                // The contact is at least six standard heights wide; for example, a 40-pixel text
                // with _hStd 10 gives Max(50, 60) = 60.
                int width = Math.Max(cellNegation.Width + _hStd, 6 * _hStd); // TFS 54253
                if (!Options.Singleton.FixedSizeOperand && _bAdjustYCoordinate)
                {
                    // Simplifies to Y = _rect.Bottom + text height + _hStd, moving the contact
                    // below the previous element and its label.
                    _CurrentLocation.Y += _rect.Bottom + cellNegation.Height - _CurrentLocation.Y + _hStd;
                }
                // The contact extends leftward from _CurrentLocation, so its X is the current
                // position minus its width.
                ldContact.Location = new Point(_CurrentLocation.X - width, _CurrentLocation.Y - 2 + _iMainBoxOutputConnectionOffset);
                ldContact.Width = width;
                ldContact.Height = _hLD;
                // Splitting is only allowed outside OR braces and parallel branches, and only when
                // operand splitting is enabled or this is the initial subnetwork.
                ldContact.AllowSplit = !_bInsideOrBrace && (_bAllowOperandSplitting || _bInitialSubnetwork) && !_bInParallelBranch;
                // The pending left OR brace cell links only to the next contact and is cleared
                // afterwards; the brace's own right link is set just once, by the first operand of
                // a wired OR.
                if (_inCellLeftOrBrace != null)
                {
                    ldContact.LeftCell = _inCellLeftOrBrace as Controls.Controls.GfxCell;
                    SetLeftLinksForEmbeddedCells(cellNegation.Cells, _inCellLeftOrBrace as Controls.Controls.GfxCell);
                    if (_bFirstInWiredOr)
                    {
                        _inCellLeftOrBrace.RightCell = ldContact;
                        _bFirstInWiredOr = false;
                    }
                    _inCellLeftOrBrace = null;
                }
                if (cellNegation.Cells.Count > 0)
                {
                    // Links the contact vertically to the last cell inside its text, so navigation
                    // can move between symbol and label.
                    SetMutualVerticalNeighborLinks(ldContact, cellNegation.Cells[cellNegation.Cells.Count - 1] as INeighborCells);
                }
                if (_bInitialSubnetwork && _containerCell is NWLNetworkCell && (_containerCell as NWLNetworkCell).NavigationFirstCell == null)
                {
                    (_containerCell as NWLNetworkCell).NavigationFirstCell = ldContact;
                }

                if (monCell != null)
                {
                    INWLOnlineValue onlineOperand;
                    Core.LanguageModel.IVarRef vrOp = null;
                    Core.Online.IOnlineVarRef ovrOp = null;

                    string ftsim = null;

                    // A falling-edge flag is checked before a rising-edge flag, so if both were
                    // set the name is built from "_FT".
                    if (fl.Ftrig)
                    {
                        ftsim = "_FT";
                    }
                    else if (fl.Rtrig)
                    {
                        ftsim = "_RT";
                    }
                    if (!String.IsNullOrEmpty(ftsim))
                    {
                        string compName;
                        if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
                        { // V3.5.1.0
                            if (String.IsNullOrEmpty(_stActionName))
                            {
                                compName = "_" + ftsim + ibto.Id;
                            }
                            else
                            {
                                compName = "__" + _stActionName + "_" + ftsim + ibto.Id;
                            }
                        }
                        else
                        {
                            string stActionSuffix = String.IsNullOrEmpty(_stActionName) ? String.Empty : "_" + _stActionName;
                            if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 4, 0)) // V3.4.4.0
                            {
                                ftsim = "_" + ftsim;
                            }
                            compName = ftsim + ibto.Id + stActionSuffix;
                        }
                        // The online value of an edge contact is the instance's Q output, not the
                        // operand variable itself.
                        GetOnlineVarRef(compName + ".Q", ibto.Id, out vrOp, out ovrOp);
                        onlineOperand = new NWLVarRefOnlineValue(vrOp, ovrOp);
                    }
                    else
                    {
                        onlineOperand = monCell.Online;
                    }

                    // Two-input AND of the incoming power flow and the operand value; making it
                    // the new predecessor chains contacts in series, so the next contact ANDs onto
                    // this result.
                    NWLCalculatedOnlineValue cornol = new NWLCalculatedOnlineValue(2, "AND", ibto.Id, _ovTable, _bFlowControlEnabled);
                    cornol.SetInput(0, _onlinePredecessor);
                    cornol.SetInput(1, onlineOperand);
                    ldContact.Online = cornol;
                    formation.Online = cornol;
                    _onlinePredecessor = cornol;
                }
                else
                {
                    // Without a monitoring cell only TRUE and FALSE literals get an online value,
                    // as a constant 1 or 0; any other operand breaks the chain by setting the
                    // predecessor to null.
                    if (_bInOnlineView && !_bOutCommented)
                    {
                        if (upper == "FALSE" || upper == "TRUE")
                        {
                            NWLCalculatedOnlineValue cornol = new NWLCalculatedOnlineValue(2, "AND", ibto.Id, _ovTable, false);
                            cornol.SetInput(0, _onlinePredecessor);
                            NWLConstantOnlineValue ov = new NWLConstantOnlineValue(upper == "FALSE" ? 0u : 1u);
                            ov.Valid = true;
                            ov.Type = NWLOnlineValueType.typeBool;
                            cornol.SetInput(1, ov);
                            ldContact.Online = cornol;
                            formation.Online = cornol;
                            _onlinePredecessor = cornol;
                        }
                        else
                        {
                            _onlinePredecessor = null;
                        }
                    }
                    else
                    {
                        _onlinePredecessor = null;
                    }
                }
                if (_bSafe)
                {
                    ldContact.Attrs = Attr.SafeConnector;
                }
                else
                {
                    ldContact.Attrs = Attr.Box;
                }
                // Tags the contact with a position built from the operand id so the cell can be
                // mapped back to this tree element.
                ldContact.Tag = NWLElementPosition.Combine(ibto.Id, 105553116266496L);
                ldContact.NoDropBoxes = _bNoBoxDrop;

                // Only one modifier character is shown, chosen in this priority: reset, set,
                // rising edge, falling edge, negation; for example, reset plus negation shows 'R'.
                if (fl.Reset)
                {
                    ldContact.Modifier = 'R';
                }
                else if (fl.Set2)
                {
                    ldContact.Modifier = 'S';
                }
                else if (fl.Rtrig)
                {
                    ldContact.Modifier = 'P';
                }
                else if (fl.Ftrig)
                {
                    ldContact.Modifier = 'N';
                }
                else if (fl.Negation2)
                {
                    ldContact.Modifier = '/';
                }

                // Centers the operand text horizontally over the contact and places it two pixels
                // above it.
                cellNegation.Location = new Point(ldContact.Location.X + width / 2 - cellNegation.Width / 2,
                    ldContact.Location.Y - cellNegation.Height - 2);
                _rect = Rectangle.Union(ldContact.Bounds, cellNegation.Bounds);
                // Input and output pins sit half a ladder height above the bottom of the union of
                // contact and text; they are computed before the extra _hStd is added to the
                // height.
                formation.Input = new Point(0, _rect.Height - _hLD / 2);
                formation.Output = new Point(_rect.Width, _rect.Height - _hLD / 2);
                _rect.Height += _hStd;
                // A connection cell at the left edge of the element, carrying the power rail's
                // online value, draws the local rail link.
                if (_bCreateLocalPowerRail)
                {   // TFS 66170
                    NWLConnectionCell cellRailConnection = new NWLConnectionCell();
                    cellRailConnection.Attrs = Attr.Connector;
                    cellRailConnection.Tag = "P0";
                    cellRailConnection.Location = new Point(_CurrentLocation.X - _rect.Width, _CurrentLocation.Y - 2 * _hStd2 - 2);
                    cellRailConnection.Size = new Size(3, _hStd * 3);
                    cellRailConnection.Online = _onlinePowerRail;
                    AddCell(cellRailConnection, _containerCell, formation, null);
                }

                bool bIsFirst = false;
                // In a ladder AND box the last input is treated as the first contact, matching how
                // the formula appears at contact level; elsewhere the operand counts as first only
                // when it is the tree's root.
                if (_ibt is T.IBoxTreeBox && (_ibt as T.IBoxTreeBox).BoxType.ToUpperInvariant().Trim() == "AND" && _bInLadder)
                {   // contact level, i.e. the operand is the last of the (conjunction) box's inputs; this is how a formula will look on contact level
                    T.IBoxTreeBox box = _ibt as T.IBoxTreeBox;
                    T.IBoxTreeOperand opFirst = box.InputItemList[box.InputItemList.Length - 1] as T.IBoxTreeOperand;
                    bIsFirst = opFirst != null && opFirst.Id == ibto.Id;
                }
                else
                {
                    bIsFirst = _ibt is T.IBoxTreeOperand && ((T.IBoxTreeOperand)_ibt).Id == ibto.Id;
                }
                if (bIsFirst)
                {
                    // The drop target to the right of the contact is only created when editing,
                    // not in online view or when printing.
                    if (!_bInOnlineView && !_bPrint)
                    {
                        NWLDropTargetConnectorCell connectorTarget = new NWLDropTargetConnectorCell(ibto.Id);
                        connectorTarget.Location = new Point(_CurrentLocation.X + 5,
                            _CurrentLocation.Y + 3 + _iMainBoxOutputConnectionOffset);
                        connectorTarget.Size = new Size(_metrics.StandardHeight, _metrics.StandardHeight / 2);
                        connectorTarget.Tag = NWLElementPosition.Combine(_ibt.Id, 193514046488576L);
                        connectorTarget.Accepts = Accepts.Contact | Accepts.Box | Accepts.Jump | Accepts.Return | Accepts.Branch | Accepts.Coil;
                        connectorTarget.AcceptsBranchEnd = _bAllowBranchEnd;
                        AddCell(connectorTarget, _containerCell, formation, null);
                        // The navigation last cell is only set if still empty, so the first cell
                        // assigned keeps it.
                        if (_containerCell is NWLNetworkCell && (_containerCell as NWLNetworkCell).NavigationLastCell == null)
                        {
                            (_containerCell as NWLNetworkCell).NavigationLastCell = connectorTarget;
                        }

                        // The contact and the drop target become each other's horizontal neighbors
                        // and form the element's left and right sides.
                        SetMutualHorizontalNeighborLinks(ldContact, connectorTarget);
                        _inLeftSideCell = ldContact;
                        _inRightSideCell = connectorTarget;
                    }
                    else
                    {
                        if (_containerCell is NWLNetworkCell && (_containerCell as NWLNetworkCell).NavigationLastCell == null)
                        {
                            (_containerCell as NWLNetworkCell).NavigationLastCell = ldContact;
                        }
                        _inLeftSideCell = _inRightSideCell = ldContact;
                    }
                }
                else
                {
                    _inLeftSideCell = _inRightSideCell = ldContact;
                }
            }
            else
            {
                // Text operands do not pass power flow through, so the chain restarts here and is
                // only set again by the cases below.
                _onlinePredecessor = null;
                int oper_xoffset = 0;
                if (bc != null)
                {
                    _bSafe = bc._bSafe;
                    // A zero-height connection cell at the operand's level ties this input to the
                    // named branch and takes the branch's online value.
                    NWLConnectionCell connection = new NWLConnectionCell();
                    connection.Location = new Point(_CurrentLocation.X,
                        _CurrentLocation.Y + _hStd2 - 2);
                    connection.Width = 1;
                    connection.Height = 0;
                    if (_bSafe)
                    {
                        connection.Attrs = Attr.SafeConnector;
                    }
                    else
                    {
                        connection.Attrs = Attr.Connector;
                    }
                    connection.Online = bc.Online;
                    AddCell(connection, _containerCell, formation, null);

                    // Registered on the branch so the branch knows every cell it feeds.
                    bc._listCellsTo.Add(connection);

                    // Records in _sni the index of the container's last cell and the connection's
                    // vertical level.
                    _sni._iInBranchConnectionCell = _containerCell.Cells.Count - 1;
                    _sni._yInLevel = _CurrentLocation.Y + _hStd2 - 2;

                    _onlinePredecessor = bc.Online;
                }
                else
                {
                    string moncomp = null;
                    // An empty operand is monitored through the current monitoring component
                    // instead of a variable name.
                    if (bIsEmpty)
                    {
                        moncomp = _stMonitoringComponent;
                    }

                    VariableTextCellContext vContext = null;
                    if (_contexts != null)
                    {
                        bool bLV = false;
                        T.IOperand2 op = ibto.Operand as T.IOperand2;
                        if (op != null)
                        {
                            bLV = op.IsLValue;
                        }
                        vContext = _contexts.Create(ContextType.Variable) as VariableTextCellContext;
                        vContext.IsLValue = bLV;
                    }
                    cellNegation = CreateOperandCell(ibto.Operand, saAlign, bNegated, null, moncomp, vContext, formation, bFBfallback, out _, out NWLMonitoringTextCell monCell,
                        out oper_xoffset);
                    // Empty operands use the spacer height and named ones the variable comment
                    // height; unless operand size is fixed, the text cell's x offset is added as
                    // well.
                    int line_spacer = bIsEmpty ? _hSpacer : _hVarComment;
                    line_spacer += (Options.Singleton.FixedSizeOperand ? 0 : oper_xoffset);
                    cellNegation.Location = new Point(_CurrentLocation.X - cellNegation.Width - _hStd2,
                        _CurrentLocation.Y - line_spacer);

                    // Only a boolean monitored value starts a new online chain; non-boolean values
                    // leave the predecessor null.
                    if (_onlinePredecessor == null && _bInOnlineView && !_bOutCommented)
                    {
                        if (monCell != null)
                        {
                            if (monCell.Online != null)
                            {
                                if (monCell.Online.Type == NWLOnlineValueType.typeBool)
                                {
                                    _onlinePredecessor = monCell.Online;
                                    formation.Online = monCell.Online;
                                }
                            }
                        }
                        else if (upper == "FALSE" || upper == "TRUE")
                        {   // literals have no region text cell, so we fake here
                            // The formation shows the raw literal value, while the chain receives
                            // it negated when the operand is negated.
                            NWLConstantOnlineValue ov = new NWLConstantOnlineValue(upper == "TRUE" ? 1u : 0u);
                            ov.Valid = true;
                            ov.Type = NWLOnlineValueType.typeBool;
                            formation.Online = ov;
                            if (bNegated)
                            {
                                _onlinePredecessor = new NWLNegatedOnlineValue(ov);
                            }
                            else
                            {
                                _onlinePredecessor = ov;
                            }
                        }
                    }
                }
                // Only non-empty operands get a connector pin; its drop acceptance is wide at top
                // level and limited to branches inside box layers.
                if (!bIsEmpty)
                {
                    cnConnector = new NWLOperandConnectorCell(ibto.Id, false, 0);
                    cnConnector.Location = new Point(_CurrentLocation.X - _hStd2, _CurrentLocation.Y);
                    cnConnector.Width = _iConnectorWidth;
                    cnConnector.Height = _iConnectorHeight;
                    cnConnector.Tag = NWLElementPosition.Combine(ibto.Id, 70368744177664L);
                    if (_bTopLevel)
                    {
                        cnConnector.Accepts = Accepts.Box | Accepts.Assign | Accepts.Jump | Accepts.Return | Accepts.Branch;
                    }
                    else
                    {   // inside box layers
                        cnConnector.Accepts = Accepts.Branch;
                    }
                    cnConnector.AcceptsBranch = (_bInitialSubnetwork && !_bInParallelBranch);
                    cnConnector.CanDelete = true;
                    cnConnector.Online = _onlinePredecessor;
                    cnConnector.Boolean = Common.IsBoolean(ibto.Operand);
                    // Under the new semantics the connector also shows the operand's flags, such
                    // as negation.
                    if (_bNewSemantics)
                    {
                        ApplyFlags(cnConnector, ibto.Flags);
                    }

                    Point pFormatOut = Point.Empty;
                    // The formation output is the connector's right middle, relative to the text
                    // cell's location; without a text cell it is relative to the origin, giving
                    // (connector width, half height).
                    if (cellNegation != null)
                    { // very undocumented: output connection of formation defaults to connector (if there was no negation, there definitely is no negation frame around it)
                        pFormatOut = Point.Subtract(cnConnector.Location, new Size(cellNegation.Location));
                    }
                    pFormatOut.Offset(_iConnectorWidth, _iConnectorHeight / 2);
                    formation.Output = pFormatOut;
                    // The safe style requires both the adapter's safe check and the feedback flag
                    // set at the start of this method.
                    if (_adapter.GetItemSafe(ibto) && _bSafeFeedback)
                    {
                        cnConnector.Attrs = Attr.SafeConnector;
                    }
                    else
                    {
                        cnConnector.Attrs = Attr.Connector;
                    }
                    cnConnector.Deleted = (ibto as T.IModification2).Deleted;
                    AddCell(cnConnector, _containerCell, formation, ibto);
                    _lastConnectorCell = cnConnector;

                    // The connector becomes the new right side, linked to the previous right side
                    // cell for horizontal navigation.
                    SetMutualHorizontalNeighborLinks(_inRightSideCell, cnConnector);
                    _inRightSideCell = cnConnector;

                    if (_bInitialSubnetwork && _containerCell is NWLNetworkCell && (_containerCell as NWLNetworkCell).NavigationFirstCell == null)
                    {
                        (_containerCell as NWLNetworkCell).NavigationFirstCell = cnConnector;
                    }
                }
                else
                {
                    // An empty operand has no connector, so its output falls back to a fixed
                    // connector-sized offset.
                    formation.Output = new Point(_iConnectorWidth, _iConnectorHeight / 2);
                    if (_bInitialSubnetwork && _containerCell is NWLNetworkCell && (_containerCell as NWLNetworkCell).NavigationFirstCell == null)
                    {
                        (_containerCell as NWLNetworkCell).NavigationFirstCell = _inLeftSideCell as Controls.Controls.GfxCell;
                    }
                }
                // The bounds run from the text's left edge to the current X, so they include the
                // connector area; with no text, a zero-width rectangle of one standard height is
                // used.
                if (cellNegation != null)
                {
                    _rect = cellNegation.Bounds;
                    _rect.Width = _CurrentLocation.X - _rect.Left;
                }
                else
                {
                    _rect = new Rectangle(_CurrentLocation.X - _hStd, _CurrentLocation.Y, 0, _hStd);
                }
            }

            // Stored so the caller can read this operand's pin positions and online value.
            _formationLast = formation;

            // The output level is only set while still unknown (-1), so the first element visited
            // fixes it.
            if (_sni._yOutLevel == -1)
            {   // if level is still unknown
                _sni._yOutLevel = _CurrentLocation.Y + _iConnectorHeight / 2;
            }
            // The out branch attaches to the contact or to the connector; for an empty operand
            // shown as text, cnConnector stays null.
            if (bDisplayAsContact)
            {
                _sni.CellConnectedToOutBranch = ldContact;
            }
            else
            {
                _sni.CellConnectedToOutBranch = cnConnector;
            }
        }
    }
}
