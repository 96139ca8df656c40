/*
 * Lays out one group of input and output pins of a box for a ladder or function block network
 * drawing, placing the group's connector cells, pin name cells and connection lines and visiting
 * the subtree that feeds each input pin. For an expanded group, the output pins are placed first,
 * then every input tree is visited to the left of the box, then acceptance rules, deletability and
 * boolean marks are set, and finally the cluster receives its input formations and relative
 * connection points. All layout runs through painter fields shared with the visitor methods,
 * chiefly _CurrentLocation, _formationLast, _rect, _onlinePredecessor and _sni, so each subtree
 * visit reads and overwrites them in turn. For every group, the group frame (named group cell or
 * primary inputs height) is sized last, from the height the inputs used.
 */
using System;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;
using Diagnostics = System.Diagnostics;

namespace PELTELOR.ElreVia.NWLEditor
{
    #region Vorhanden:
    partial class BoxTreePainter
    {
        /// <summary>
        /// Paints pinGroup of box ibtb. Results leave through painter fields rather than a return
        /// value: _rect receives the extent of the painted inputs to the left of pBoxLocation,
        /// _onlinePredecessor and _bBoolean describe the main output for whatever is painted next,
        /// and _inRightSideCell and _inLeftSideCell carry the neighbor cells onward. cluster is
        /// filled with the input formations, their connection points and the output point.
        /// pxVerticalGroupOffset is the group's vertical offset inside the box.
        /// </summary>
        private void PaintPinGroup(IPinGroup pinGroup, IBoxTreeBox ibtb, bool bEn, bool bEno, bool bIsOperatorBox, NWLBoxCell boxCell, NWLMonitoringTextCell boxOutputMonitoringCell, Cluster cluster, Atom atomBox, Formation clusterStrings, GfxCell cellInstance, bool bTopLevel, NWLTextCell textBoxType, INWLOnlineValue onlinePredecessor, bool bPaintBoxSafe, int pxOverallOutputsWidth, int pxVerticalGroupOffset, System.Drawing.Point pBoxLocation)
        {
            #region Initialisierung
            InputPin[] inputPins = pinGroup.InputPins;
            OutputPin[] outputPins = pinGroup.OutputPins;
            IBoxTree[] boxInputItems = ibtb.InputItemList;
            // The start point is kept so it can be restored at the end, after the input painting
            // has moved _CurrentLocation left and down.
            Point ptBoxLoc     = _CurrentLocation;

            // Each input visit sets _bUsingStraightConnections for itself, so the caller's value
            // is saved here and restored once all inputs are painted.
            bool orgUseStraight = _bUsingStraightConnections;
            NWLPinGroupCell pinGroupCell = null;
            // Pin name cells are placed relative to compositeBoxCell: the box cell for an unnamed
            // group, or the group's own cell for a named group.
            GfxCell compositeBoxCell = boxCell;
            // Grows by one standard height when a group name row is painted, so pins of a named
            // group start below their title.
            int pxCurrentVerticalGroupOffset = pxVerticalGroupOffset;
            #endregion

            #region Paint PinGroup name
            // Only a named group that is not the primary group gets a title row. The title sits 2
            // px in from the box's left edge and is 4 px narrower than the box, leaving 2 px at
            // each side for the border.
            if (!(pinGroup is PrimaryPinGroup) && pinGroup is NamedPinGroup)
            {
                NamedPinGroup ipg = pinGroup as NamedPinGroup;
                pinGroupCell = ipg.PinGroupCell;
                compositeBoxCell = pinGroupCell;
                ipg.PinGroupCell.GroupNameTextCell.Location = new Point(2, 0);
                ipg.PinGroupCell.GroupNameTextCell.Width = boxCell.Width - 4;
                AddCell(ipg.PinGroupCell.GroupNameTextCell, pinGroupCell, null, null);
                pxCurrentVerticalGroupOffset += _hStd;
            }
            #endregion

            // leftFeedbackWidth keeps the widest visited input item and pty the height used by
            // input items relative to the group; both stay 0 for a collapsed group, which then
            // gets only its frame sized at the end.
            int leftFeedbackWidth = 0, pty = 0;

            #region Paint InputPins and their input item trees, and btw OutputPins

            // Everything up to the end of the input item painting runs only for an expanded group.
            if (pinGroup.State == GroupState.Expanded)
            {
                // newCellDin2 becomes the connector of the main output pin and connectionAll the
                // output line drawn from it; both stay null when no pin is the main output. okPin
                // receives the box output monitor if one is created.
                AbstractNWLConnectorCell newCellDin2  = null;
                NWLConnectionCell        connectionAll = null;
                NWLVarRefOnlineValue     okPin        = null;
                _bBoolean = false;
                int         yLineOutPin = 0;
                // Input visits overwrite _bMayBeConnectedToParallelBranch, so the value on entry
                // is kept and used to decide the flag for each input.
                bool bOldMayBeConnectedToParallelBranch = _bMayBeConnectedToParallelBranch;

                // These three arrays are indexed by input pin: the connection line leaving each
                // input item, its formation, and its connection point. They are filled by the
                // input loops and read when the cluster is built.
                NWLConnectionCell[] tblOutgoingConnectorCells = new NWLConnectionCell[inputPins.Length];
                IFormation[] boxInputItemFormations = new IFormation[inputPins.Length];
                Point[] tblPartLines = new Point[inputPins.Length];
                // Set to true when the box has no input pins or every input tree is an operand
                // with an empty OperandExpr. The first pin whose tree is not an operand, or whose
                // operand is filled in, clears it and ends the loop; inputs [empty, "x"] give true
                // after the first pin and false at the second.
                bool bNegatedInputItemBoxInputOnly = false;
                // check if this box has its inputs only connected with empty operands
                if (inputPins.Length > 0)
                {
                    bNegatedInputItemBoxInputOnly = true;
                    foreach (InputPin pin in inputPins)
                    {
                        IBoxTree boxTree = pin.InputTree;
                        if ((boxTree is IBoxTreeOperand) == false || (String.IsNullOrEmpty((boxTree as IBoxTreeOperand).Operand.OperandExpr) == false))
                        {
                            bNegatedInputItemBoxInputOnly = false;
                            break;
                        }
                        else
                        {
                            bNegatedInputItemBoxInputOnly = true;
                        }
                    }
                }
                else
                {
                    bNegatedInputItemBoxInputOnly = true;
                }
                // When all inputs are empty operands, one standard height is reserved as left
                // margin for the negation; otherwise the margin is removed.
                if (bNegatedInputItemBoxInputOnly)
                {
                    // one separator cell height for the negation
                    _sni._margins.X = _metrics.StandardHeight;
                }
                else
                {
                    _sni._margins.X = 0;
                }

                // Output pins are stacked downward from here; the Y is restored after the loop so
                // the input items start on the same row as the first output.
                int yFirstOutputPin = _CurrentLocation.Y;

                // Render output pins and output of box
                for (int i = 0; i < outputPins.Length; i++)
                {
                    OutputPin pin = outputPins[i];
                    NWLBoxConnectorCell cell = pin.ConnectorCell;
                    AbstractNWLTextCell descCell = pin.NameCell;
                    GfxCell outCell = pin.OutputCell;
                    IOperand varItem = pin.OutputOperand;
                    // The first output stays on the start row. A later output moves down by the
                    // height of its own output cell, or by _hText when it has none, and every
                    // output also adds 3 * _hSpacer at the end of the loop; a second output with a
                    // 20 px cell is placed 20 + 3 * _hSpacer below the first.
                    int outHeight = 0;
                    if (outCell != null)
                    {
                        outHeight = outCell.Height;
                    }
                    else if (i > 0)
                    {
                        // to avoid overlapping of comments and output description
                        outHeight = _hText;
                    }

                    if (i > 0)
                    {
                        _CurrentLocation.Y += outHeight;
                    }

                    bool bIsOperatorSafeBool = (pin.Type == "SAFEBOOL");
                    cell.Location = new Point(_CurrentLocation.X, _CurrentLocation.Y + pxCurrentVerticalGroupOffset);

                    // yOutput is the vertical center of the connector; the main output line and
                    // cluster.Output are drawn at this height.
                    int yOutput = (cell.Top + cell.Bottom) / 2;

                    // Description
                    if (descCell != null)
                    {
                        AddCell(descCell, compositeBoxCell, null, null);
                        // The ENO name is placed flush with the box's right edge, other names 2 px
                        // inward. The position is relative to compositeBoxCell, so the box top and
                        // the group offset are taken off the connector's Y.
                        int nOffset = pin.Eno
                            ? 0
                            : 2; // 2 pixels for box border display
                        descCell.Location = new Point(
                            boxCell.Width - descCell.Size.Width - nOffset,
                            cell.Location.Y - boxCell.Top - pxCurrentVerticalGroupOffset);
                    }

                    // Neg, Set, Rs, Sr
                    if (_bNewSemantics && pin.MainOutputPin)
                    {
                        // With the new semantics, only the main output shows the box-level flags:
                        // negation always, and trigger flags through ApplyFlags only when an Ftrig
                        // or Rtrig flag is set.
                        cell.Negation = Common.IsNegated(ibtb.Flags);
                        if (ibtb.Flags.Ftrig || ibtb.Flags.Rtrig)
                        {
                            ApplyFlags(cell, ibtb.Flags);
                        }
                    }

                    // output operand
                    if (varItem != null)
                    {
                        // An output with its own operand accepts only operands and takes the
                        // deletion markers and negation and set flags from that operand; its
                        // negation replaces the box negation set just above.
                        cell.DeletedBefore = (varItem as IModification2).DeletedBefore;
                        cell.DeletedAfter = (varItem as IModification2).DeletedAfter;
                        if (outCell == null)
                        {
                            // Without an output cell a zero-height connection cell is added
                            // instead. If FindByName finds an entry for the operand expression,
                            // that entry records this cell as _cellFrom and whether the pin is
                            // SAFEBOOL, so the matching reference can be connected to it.
                            LegacyBranchCellsInfo varDecl = FindByName(varItem.OperandExpr);
                            NWLConnectionCell connCell = new NWLConnectionCell();
                            connCell.Location = new Point(
                                _CurrentLocation.X + _iConnectorWidth,
                                _CurrentLocation.Y + ((i * _hVarComment) - _hStd2 - 2));
                            connCell.Height = 0;
                            if (bIsOperatorSafeBool)
                            {
                                connCell.Attrs = Attr.SafeConnector;
                            }
                            else
                            {
                                connCell.Attrs = Attr.Connector;
                            }
                            AddCell(connCell, _containerCell, atomBox, null);
                            if (varDecl != null)
                            {
                                varDecl._bSafe     = bIsOperatorSafeBool;
                                varDecl._cellFrom  = connCell;
                            }
                        }
                        cell.Negation = varItem.Flags.Negation;
                        cell.Set      = varItem.Flags.Set;
                        cell.Accepts = Accepts.Operand;
                    }
                    else
                    {
                        // An unconnected output accepts contacts and boxes. When _dm is LD, a
                        // boolean connector or a MOVE box also accepts a coil and any other output
                        // an assignment; when _dm is FBD it accepts an assignment. Jumps and
                        // returns are accepted only outside an OR brace.
                        cell.Accepts = Accepts.Contact | Accepts.Box;
                        if (_dm == NWLDisplayMode.LD)
                        {
                            if (pin.ConnectorCell.Boolean == true || ibtb.BoxType.Equals("MOVE", StringComparison.OrdinalIgnoreCase))
                            {
                                cell.Accepts |= Accepts.Coil;
                            }
                            else
                            {
                                cell.Accepts |= Accepts.Assign;
                            }
                        }
                        else if (_dm == NWLDisplayMode.FBD)
                        {
                            cell.Accepts |= Accepts.Assign;
                        }
                        if (!_bInsideOrBrace)
                        {
                            cell.Accepts |= Accepts.Jump | Accepts.Return;
                        }

                        cell.AllowSetOutput = false;
                        // The deleted state of an unconnected output follows the box itself.
                        cell.Deleted = (ibtb as IModification).Deleted;
                    }
                    // The connector is added both to the container, where it is drawn, and to the
                    // box, which keeps its list of connectors.
                    AddCell(cell, _containerCell, atomBox, null);
                    boxCell.AddConnector(cell);
                    (_containerCell as NWLNetworkCell).HiddenInsertion = Pos.None;

                    // Only the main output gets the horizontal output line. It starts at the
                    // current X on the connector's center row and spans pxOverallOutputsWidth,
                    // with its vertical line at the far end. cluster.Output is the right end of
                    // that line: the connector's right edge plus the outputs width, less one
                    // connector width.
                    if (pin.MainOutputPin)
                    {
                        // vertical output chain of current box
                        NWLConnectionCell connection = new NWLConnectionCell();
                        connectionAll = connection;
                        connection.Bounds = new Rectangle(
                            _CurrentLocation.X,
                            yOutput,
                            pxOverallOutputsWidth,
                            0);

                        // yLineOutPin keeps the main connector's top within the group; it later
                        // becomes _iMainBoxOutputConnectionOffset.
                        yLineOutPin = cell.Top + pxCurrentVerticalGroupOffset;
                        connection.VerticalLinePos = pxOverallOutputsWidth;
                        connection.Attrs = Attr.Connector;
                        AddCell(connection, _containerCell, atomBox, null);
                        newCellDin2 = cell;
                        cluster.Output = new Point(
                            cell.Right + pxOverallOutputsWidth - _iConnectorWidth,
                            yOutput);
                    }
                    if (outCell != null)
                    {
                        // The output cell starts right of the connector, and its bottom lines up
                        // with the connector's bottom: y = connector Y + _iConnectorHeight -
                        // outHeight.
                        outCell.Location = new Point(
                            _CurrentLocation.X + _iConnectorWidth,
                            cell.Location.Y + _iConnectorHeight - outHeight);
                    }
                    _CurrentLocation.Y += 3 * _hSpacer;

                    // Share data fields, important to support special nwleditor functions
                    if (i == 0 && pinGroup is PrimaryPinGroup)
                    {
                        boxCell.RightCell = cell;
                        if (cellInstance != null && cellInstance.Cells.Count > 0 && cellInstance.Cells[cellInstance.Cells.Count - 1] is INeighborCells)
                        {
                            (cellInstance.Cells[cellInstance.Cells.Count - 1] as INeighborCells).RightCell = cell;
                        }
                        (textBoxType as INeighborCells).RightCell = cell;
                    }
                    cell.LeftCell = boxCell;
                } // end, output pin rendering
                _CurrentLocation.Y = yFirstOutputPin; // next item to render starts at the first output pin

                // With no outputs, a top-level box makes the network insert at its end and becomes
                // both the first and the last navigation cell; a nested box puts its cluster
                // output at the outputs width right of the current point.
                if (outputPins.Length == 0)
                {
                    if (_bTopLevel)
                    {
                        (_containerCell as NWLNetworkCell).HiddenInsertion = Pos.End;
                        (_containerCell as NWLNetworkCell).NavigationFirstCell = (_containerCell as NWLNetworkCell).NavigationLastCell = boxCell;
                    }
                    else
                    {
                        cluster.Output = new Point(
                            _CurrentLocation.X + pxOverallOutputsWidth,
                            _CurrentLocation.Y + pxCurrentVerticalGroupOffset);
                    }
                }

                // -1 marks an unset out level; the first main output found stores its connector
                // center and becomes the cell connected to the outgoing branch.
                if (_sni._yOutLevel == -1 && newCellDin2 != null)
                {
                    _sni._yOutLevel = newCellDin2.Location.Y + _iConnectorHeight / 2;
                    _sni.CellConnectedToOutBranch = newCellDin2;
                }

                // Input pin names are added here, with their hints as Tag; their positions are set
                // in the input loops once the connector rows are known.
                for (int i = 0; i < inputPins.Length; i++)
                { // render input pin names
                    InputPin pin = inputPins[i];
                    AbstractNWLTextCell descCell = pin.NameCell;
                    if (descCell != null)
                    {
                        descCell.Tag = pin.Hint;
                        AddCell(descCell, compositeBoxCell, null, null);
                    }
                }

                #region Paint input items
                int ptx;
                // Subtrees visited from here are painted as nested items, not as the top level.
                _bTopLevel = false;
                leftFeedbackWidth = 0;
                pty = 0; ptx = 0;
                int additionalHeightBoxInputItems = 0, inputItemsWidth = 0, inputsIndent = 0;
                INeighborCells formerInputLeftSide = null;
                // A box deleted after its inputs gets a deleted connector marker at the current
                // point.
                if ((ibtb as IModification).DeletedAfter)
                { // marker after inputs of a box
                    AbstractNWLConnectorCell connector = new NWLCommonConnectorCell();
                    connector.Location = new Point(_CurrentLocation.X, _CurrentLocation.Y);
                    connector.Width = _iConnectorHeight;
                    connector.Height = _iConnectorHeight;
                    connector.Attrs = Attr.Connector;
                    connector.Deleted = true;
                    AddCell(connector, _containerCell, atomBox, null);
                }
                // Input items are painted to the left of the box, so X moves back by the box width
                // and one connector width.
                _CurrentLocation.X -= boxCell.Width + _iConnectorWidth;
                // The box output value is shown from the main output only for signed integer online
                // values, and only for an operator box or a jump call without ENO.
                if (boxOutputMonitoringCell != null && boxOutputMonitoringCell.Online != null
                    && boxOutputMonitoringCell.Online.Type == NWLOnlineValueType.typeSigned
                    && newCellDin2 != null)
                {
                    // okPin stays null when none of these cases applies; it is passed on to
                    // SetOnlineValues.
                    if (bIsOperatorBox)
                    {
                        okPin = SetBoxOutputMonitor(ibtb, newCellDin2);
                    }
                    else if (ibtb.CallType == Operator.Jump && bEno == false && outputPins.Length >= 1)
                    {
                        okPin = SetBoxOutputMonitor(ibtb, newCellDin2);
                    }
                }
                // Set to false when the box has EN and any non-EN pin is fed by a box or an
                // assignment; such a box is then painted with the part-line layout below.
                bool bUseDescCell = true;
                if (bEn)
                {
                    foreach (InputPin pin in inputPins)
                    {
                        if (pin.En == false)
                        {
                            if (pin.InputTree is IBoxTreeBox
                                || pin.InputTree is IBoxTreeAssign)
                            {
                                bUseDescCell = false;
                                break;
                            }
                        }
                    }
                }
                // offset of current point
                Point ptPointZeroBoxInput = _CurrentLocation;
                // Input items start below the group offset, which covers a named group's title
                // row.
                _CurrentLocation.Y += pxCurrentVerticalGroupOffset;

                // --- (Part) Lines for Feedback ---
                #region Broken (part) lines painting of feedback
                if (_bStraightConnections && !bEn || !bUseDescCell)
                {
                    // Part-line layout, used when straight connections are on and the box has no
                    // EN, or when bUseDescCell is false. Each input tree is visited in order, and
                    // ptx keeps the bottom of the previous input's formation so the next one can
                    // be pushed below it.
                    for (int i = 0; i < inputPins.Length; i++)
                    {
                        InputPin pin = inputPins[i];
                        IBoxTree tree = pin.InputTree;
                        NWLBoxConnectorCell ccell = pin.ConnectorCell;

                        LegacyBranchCellsInfo varDecl = null;
                        bool isTerminator = false, isVarAssign = false, isBranch = false,
                            bGetPowerRailRef = false, bIsEmptyOperand = false;

                        // The kind of tree decides, together with the power rail reference found
                        // below, whether a local power rail is drawn for this input.
                        if (tree is IBoxTreeTerminator)
                        {
                            isTerminator = true;
                        }
                        else if (tree is IBoxTreeAssign)
                        {
                            isVarAssign = true;
                        }
                        else if (tree is IBoxTreeParallel)
                        {
                            isBranch = true;
                        }

                        // For an operand: emptiness, its entry from FindByName, and a power rail
                        // reference when _dm is LD and the operand is a filled BOOL or SAFEBOOL.
                        // An empty operand on a named pin sets the monitoring component from that
                        // pin.
                        if (tree.IsOperand())
                        {
                            IOperand operand = (tree as IBoxTreeOperand).Operand;
                            bIsEmptyOperand  = string.IsNullOrEmpty(operand.OperandExpr);
                            varDecl          = FindByName(operand.OperandExpr);
                            bGetPowerRailRef = (_dm == NWLDisplayMode.LD)
                                && (operand.Type == "BOOL" || operand.Type == "SAFEBOOL")
                                && !bIsEmptyOperand;
                            if (bIsEmptyOperand && String.IsNullOrEmpty(pin.Name) == false)
                            {
                                _stMonitoringComponent = GetBoxComponent(ibtb, pin.Name);
                            }
                        }
                        // A local power rail is drawn only for those kinds of input, and only
                        // outside the initial subnetwork, outside a parallel branch and when the
                        // pin is not connected to a branch; the flag is reset after the visit.
                        _bCreateLocalPowerRail = (bGetPowerRailRef || isVarAssign || isTerminator || isBranch)
                            && !_bInitialSubnetwork && !pin.ConnectedToBranch && !_bInParallelBranch;

                        // Only the first pin of the primary group may connect to a parallel
                        // branch; inside a parallel branch, the other pins may not take a contact.
                        _bMayBeConnectedToParallelBranch = (bOldMayBeConnectedToParallelBranch || _bInParallelBranch) && i == 0 && pinGroup is PrimaryPinGroup;
                        _bPreventContact = _bInParallelBranch && (_bMayBeConnectedToParallelBranch == false);

                        // The input counts as safe when its pin type is safe or when an operator
                        // box is painted safe. bW1 keeps that value because the visit can change
                        // _bSafeFeedback; it is written back after the visit.
                        bool bIsInputPinSafe = Common.IsSafeType(pin.Type);
                        _bSafeFeedback = bIsInputPinSafe || (bIsOperatorBox && bPaintBoxSafe);
                        bool bW1 = _bSafeFeedback;
                        // An empty operand is painted _hStd2 further right.
                        if (bIsEmptyOperand)
                            _CurrentLocation.X += _hStd2;

                        // The visit paints the input subtree at _CurrentLocation and leaves its
                        // result in _formationLast and its extent in _rect; the output offset and
                        // the online predecessor are reset first so each input starts from the
                        // same state.
                        _iMainBoxOutputConnectionOffset = 0;
                        _onlinePredecessor = onlinePredecessor;
                        _bUsingStraightConnections = true;
                        _bInLadder = false;
                        // The Y coordinate is adjusted only for a first input that is an operand,
                        // and not when _dm is LD; the flag is cleared straight after the visit.
                        _bAdjustYCoordinate = tree is IBoxTreeOperand && i == 0 && _dm != NWLDisplayMode.LD;
                        tree.Visit(this);
                        _bAdjustYCoordinate = false;

                        // Adjust y coordinate of next item, if it overlaps the previous one
                        Rectangle r = _formationLast.BoundingBox;
                        // A Neutrino's box is placed at the current Y instead of its own.
                        if (_formationLast is Neutrino)
                            r.Location = new Point(r.X, _CurrentLocation.Y);
                        // When this input's top lies above the bottom of the previous one, it is
                        // moved down by the difference: previous bottom 120 and top 100 give h =
                        // 20, so the formation and the current Y go down 20, and the in level too
                        // when connected to a source demux. The first input is never moved.
                        int h = ptx - r.Top;
                        if (h > 0 && i > 0)
                        {
                            _formationLast.Move(0, h);
                            _CurrentLocation.Y += h;
                            r.Offset(0, h);
                            if (_bConnectedToSourceDemux)
                            {
                                _sni._yInLevel += h;
                            }
                        }
                        // The row is at least _hFormationSpacer high, and a row taller than twice
                        // the spacer gets one more spacer: with a spacer of 8, a height of 5
                        // becomes 8, and 20 becomes 28.
                        r.Height = Math.Max(r.Height, _hFormationSpacer);
                        if (r.Height > _hFormationSpacer * 2)
                        {
                            r.Height += _hFormationSpacer;
                        }
                        ptx = r.Bottom;

                        // The demux state reached by this visit is stored for the box id, so later
                        // inputs and the end of this method can read it back.
                        Common.BranchHelper.Value.SetConnectedToSourceDemuxMayBeIndirect(ibtb.Id, _bConnectedToSourceDemux);
                        // Each input starts again from the same X, next to the box.
                        _CurrentLocation.X = ptPointZeroBoxInput.X;

                        _bPreventContact = false;
                        _bSafeFeedback = bW1; bW1 = true;
                        bool bIsInnerItemSafe = _adapter.GetItemSafe(tree);  // engine value determines whether the tree is safe or not, its not checked in ibtb subtree
                        _bCreateLocalPowerRail = false;

                        // When _dm is FBD an operand formation is marked as skippable and also
                        // added to atomBox.
                        if (tree.IsOperand() && _dm == NWLDisplayMode.FBD)
                        {
                            _formationLast.CanBeSkipped = true;
                            boxInputItemFormations[i] = _formationLast;
                            atomBox.AddElement(_formationLast);
                        }
                        else
                        {
                            boxInputItemFormations[i] = _formationLast;
                        }

                        // A type containing "[REF]" marks a reference connector, and exactly
                        // "BOOL" a boolean one.
                        if (pin.Type.IndexOf("[REF]") >= 0)
                        {
                            ccell.Reference = true;
                        }
                        if (pin.Type == "BOOL")
                        {
                            ccell.Boolean = true;
                        }

                        // Eingangsverbinder
                        int ypin;
                        // The connector is centered on the formation's output point; for a
                        // Neutrino, the current Y is used.
                        if (!(_formationLast is Neutrino))
                        {
                            ypin = ((AbstractFormation)_formationLast).OutputAbsolute.Y - _iConnectorHeight / 2;
                        }
                        else
                        {
                            ypin = _CurrentLocation.Y;
                        }

                        ccell.Location = new Point(_CurrentLocation.X, ypin);

                        ccell.Width  = _iConnectorWidth;

                        ccell.Height = _iConnectorHeight;

                        // for catching the online clicks and fitting it in (being one pin off)
                        ccell.Tag = NWLElementPosition.Combine(tree.Id, 0x100000000000L);
                        ccell.Online = _onlinePredecessor;
                        ccell.AllowInputBefore = CanInsertInput(ibtb, i);
                        ccell.Attrs  = Attr.Connector;
                        ccell.DeletedBefore = (tree as IModification2).DeletedBefore;
                        ccell.DeletedAfter = (tree as IModification2).DeletedAfter;

                        // With the new semantics the pin's own input flags are shown; otherwise
                        // the tree's negation and trigger flags are, except for an input taking a
                        // power rail reference.
                        if (_bNewSemantics)
                        {
                            ApplyFlags(ccell, pin.InputFlag);
                        }
                        else if (bGetPowerRailRef == false)
                        {
                            ccell.Negation = (tree.Flags as IFlags2).Negation2;
                            ccell.Rtrig = tree.Flags.Rtrig;
                            ccell.Ftrig = tree.Flags.Ftrig;
                        }

                        SetMutualHorizontalNeighborLinks(_inRightSideCell, ccell);

                        // The first input becomes the left neighbor of the box cell, of the type
                        // text cell and of the last instance cell. formerInputLeftSide keeps the
                        // left cell found by that first visit for the painter fields at the end.
                        if (i == 0)
                        {
                            boxCell.LeftCell = inputPins[0].ConnectorCell;
                            if (cellInstance != null && cellInstance.Cells.Count > 0 && cellInstance.Cells[cellInstance.Cells.Count - 1] is INeighborCells)
                            {
                                (cellInstance.Cells[cellInstance.Cells.Count - 1] as INeighborCells).LeftCell = inputPins[0].ConnectorCell;
                            }
                            (textBoxType as INeighborCells).LeftCell = inputPins[0].ConnectorCell;
                            formerInputLeftSide = _inLeftSideCell;
                        }
                        ccell.RightCell = boxCell;

                        // ----- Connection Cell -----
                        NWLConnectionCell connection = new NWLConnectionCell();
                        // A zero-size connection sits on the connector's center row; it becomes
                        // this input's outgoing line for the cluster.
                        connection.Location = new Point(_CurrentLocation.X, (ccell.Bounds.Top + ccell.Bounds.Bottom) / 2);
                        connection.Width = connection.Height = 0;
                        connection.VerticalLinePos = 0;

                        connection.Attrs = _bSafe ? Attr.SafeConnector : Attr.Connector;
                        connection.Online = _onlinePredecessor;
                        AddCell(connection, _containerCell, null, null);
                        tblOutgoingConnectorCells[i] = connection;
                        AddCell(ccell, _containerCell, atomBox, null);
                        boxCell.AddConnector(ccell);

                        if (pin.ConnectedToBranch)
                        {
                            // The connection was added just before ccell, so Count - 2 steps back
                            // past ccell to it; that index and the connector are kept for an
                            // incoming branch.
                            _sni._iInBranchConnectionCell = _containerCell.Cells.Count - 2;
                            _sni.CellConnectedToInBranch = ccell;
                        }
                        // Connector and line are marked safe when the engine reports the input
                        // tree safe.
                        if (bIsInnerItemSafe && bW1)
                        {
                            ccell.Attrs = Attr.SafeConnector;
                            connection.Attrs = Attr.SafeConnector;
                        }
                        // A safe pin fed by a tree the engine does not report safe has its name
                        // shown as incorrect, unless the tree is an operand holding the empty
                        // operand placeholder.
                        if (bIsInputPinSafe)
                        {
                            if (!bIsInnerItemSafe)  // what the engine sums up about the pin
                            {
                                if ((tree.IsOperand() && (tree as IBoxTreeOperand).Operand.OperandExpr != NWLOptions.EmptyOperand)
                                    || !tree.IsOperand())
                                {
                                    pin.NameCell.Attrs = Attr.SafeOperandIncorrect;
                                }
                            }
                        }

                        // input label of box
                        pin.NameCell.Location = new Point(1, ccell.Top - boxCell.Top - pxCurrentVerticalGroupOffset);

                        // ----- normal line next to the (Part) lines -----
                        if (!(tree.IsOperand() || pin.ConnectedToBranch || isTerminator))
                        {
                            // For an input that is not an operand, not connected to a branch and
                            // not a terminator, the next input starts below this item's box. An OR
                            // box in a default LD view moves it up by _hVarComment + _hStd, or
                            // down when FixedSizeOperand is set and the box is not the last group;
                            // pty is kept relative to the group by taking the group offset off.
                            int hOperandAjust = 0;
                            if (_implObj.DefaultViewMode.ToLower() == "ld" && tree is IBoxTreeBox && (tree as IBoxTreeBox).BoxType == "OR")
                            {
                                hOperandAjust += _hVarComment + _hStd;
                            }
                            BoxPinGroups boxPinGroups;
                            bool isLastPinGroupOfTree = false;
                            // The group is the last of the box when its index in AllPinGroups
                            // equals the count minus one; it is not the last when no entry for the
                            // box id is found. Only the last group, outside a parallel branch,
                            // adds the _hStep gap.
                            if (_pinGroupsOfObject != null && _pinGroupsOfObject.TryGetValue(ibtb.Id, out boxPinGroups))
                            {
                                isLastPinGroupOfTree = boxPinGroups.AllPinGroups.ToList().IndexOf(pinGroup)
                                    == boxPinGroups.AllPinGroups.Count() - 1;
                            }
                            if (_bInParallelBranch == false
                                && isLastPinGroupOfTree)
                            { // new lines only for inner ibtb parameters or box inputitems
                                r = _formationLast.BoundingBox;
                                pty = r.Bottom + _hStep - hOperandAjust - pxVerticalGroupOffset;
                                _CurrentLocation.Y = r.Bottom + _hStep - hOperandAjust;
                            }
                            else
                            {
                                r = _formationLast.BoundingBox;
                                pty = r.Bottom + ((Options.Singleton.FixedSizeOperand) ? hOperandAjust : 0) - pxVerticalGroupOffset;
                                _CurrentLocation.Y = r.Bottom + ((Options.Singleton.FixedSizeOperand) ? hOperandAjust : 0);
                            }
                        }

                        // The widest input item decides how far the painted area reaches to the
                        // left.
                        if (leftFeedbackWidth < _rect.Width)
                        {
                            leftFeedbackWidth = _rect.Width;
                        }
                    }
                    // The demux state collected over all inputs of the box is read back into the
                    // painter field.
                    _bConnectedToSourceDemux = Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(ibtb.Id);
                } // ----- end, part lines -----
                #endregion
                else
                {
                    #region Normal lines
                    // Normal-line layout, in two passes. The first pass sets up every input
                    // connector and paints operand inputs without an entry from FindByName next to
                    // the box; the second pass paints every other input further left and joins it
                    // to its pin with a bent line.
                    for (int i = 0; i < inputPins.Length; i++)
                    {
                        InputPin pin = inputPins[i];
                        IBoxTree tree = pin.InputTree;
                        NWLBoxConnectorCell ccell = pin.ConnectorCell;
                        if (pin.Type.IndexOf("[REF]") >= 0)
                        {
                            ccell.Reference = true;
                        }
                        ccell.Width = _iConnectorWidth;
                        ccell.Height = _iConnectorHeight;
                        // for catching the online clicks and fitting it in (being one pin off)
                        ccell.Tag = NWLElementPosition.Combine(tree.Id, 0x100000000000L);
                        // These settings are applied to every input, whichever pass paints its
                        // item.
                        ccell.Attrs = Attr.Connector;
                        ccell.AllowInputBefore = CanInsertInput(ibtb, i);
                        ccell.DeletedBefore = (tree as IModification2).DeletedBefore;
                        ccell.DeletedAfter = (tree as IModification2).DeletedAfter;
                        if (_bNewSemantics)
                        {
                            ApplyFlags(ccell, pin.InputFlag);
                        }
                        else
                        {
                            IFlags2 flags = tree.Flags as IFlags2;
                            Diagnostics.Debug.Assert(flags != null);
                            // In the old semantics, an operand input in LD without EN also records
                            // whether the operand is boolean; all cases copy negation and trigger
                            // flags from the tree.
                            if (_dm != NWLDisplayMode.LD || bEn || !tree.IsOperand())
                            {
                                ccell.Negation = flags.Negation2;
                                ccell.Rtrig = tree.Flags.Rtrig;
                                ccell.Ftrig = tree.Flags.Ftrig;
                            }
                            else
                            {
                                IOperand operand = (tree as IBoxTreeOperand).Operand;
                                ccell.Boolean = Common.IsBoolean(operand);
                                ccell.Negation = flags.Negation2;
                                ccell.Rtrig = tree.Flags.Rtrig;
                                ccell.Ftrig = tree.Flags.Ftrig;
                            }
                        }
                        if (bEn && pin.En == false)
                        {
                            ccell.Accepts = Accepts.Operand;
                        }
                        AddCell(ccell, _containerCell, atomBox, null);
                        boxCell.AddConnector(ccell);

                        LegacyBranchCellsInfo varDecl = null;
                        if (tree.IsOperand())
                        {
                            varDecl = FindByName((tree as IBoxTreeOperand).Operand.OperandExpr);
                        }

                        // An operand without an entry from FindByName is painted in this first
                        // pass, right next to its pin.
                        if (tree.IsOperand() && varDecl == null)
                        {
                            if ((tree as IModification).DeletedAfter)
                            {
                                AbstractNWLConnectorCell connector = new NWLCommonConnectorCell();
                                connector.Location = new Point(_CurrentLocation.X - _iConnectorHeight, _CurrentLocation.Y);
                                connector.Width = _iConnectorHeight;
                                connector.Height = _iConnectorHeight;
                                connector.Attrs = Attr.Connector;
                                connector.Deleted = true;
                                AddCell(connector, _containerCell, atomBox, null);
                                _CurrentLocation.X -= _iConnectorHeight;
                            }
                            bool bIsInputPinSafe = Common.IsSafeType(pin.Type);
                            _bSafeFeedback = bIsInputPinSafe || (bIsOperatorBox && bPaintBoxSafe);
                            bool bW1 = _bSafeFeedback;
                            bool bIsEmptyOperand = false;
                            // An empty operand is painted one connector width further right, and
                            // the pin's connector is moved back by the same amount below; a named
                            // pin also sets the monitoring component, which is cleared after the
                            // visit.
                            if (string.IsNullOrEmpty((tree as IBoxTreeOperand).Operand.OperandExpr))
                            {
                                _CurrentLocation.X += _iConnectorWidth;

                                if (String.IsNullOrEmpty(inputPins[i].Name) == false)
                                {
                                    _stMonitoringComponent = GetBoxComponent(ibtb, inputPins[i].Name);
                                }
                                bIsEmptyOperand = true;
                            }
                            _onlinePredecessor = onlinePredecessor;
                            _bMayBeConnectedToParallelBranch = bOldMayBeConnectedToParallelBranch && i == 0 && pinGroup is PrimaryPinGroup;
                            bool bOldStraightConnections = _bStraightConnections;
                            // Non-EN pins are visited without straight connections; the previous
                            // setting is restored after the visit.
                            if (pin.En == false)
                            {
                                _bStraightConnections = false;
                            }
                            _bInLadder = false;
                            _bUsingStraightConnections = false;
                            _bAdjustYCoordinate = tree is IBoxTreeOperand && i == 0 && _dm != NWLDisplayMode.LD;
                            tree.Visit(this);
                            _bAdjustYCoordinate = false;
                            // Every input after the first is moved down by its own height: a
                            // formation 30 px high goes 30 px lower, together with the current Y.
                            if (i > 0)
                            {
                                Rectangle r = _formationLast.BoundingBox;
                                int h = r.Height;
                                _formationLast.Move(0, h);
                                _CurrentLocation.Y += h;
                            }
                            Rectangle r1 = _formationLast.BoundingBox;
                            ptx = r1.Bottom;
                            // The connector is placed on the current row; for an empty operand its
                            // X goes back one connector width to match the item's earlier shift.
                            ccell.Location = new Point(bIsEmptyOperand ? _CurrentLocation.X - _iConnectorWidth : _CurrentLocation.X, _CurrentLocation.Y);
                            Common.BranchHelper.Value.SetConnectedToSourceDemuxMayBeIndirect(ibtb.Id, _bConnectedToSourceDemux);
                            _stMonitoringComponent = null;
                            _bStraightConnections = bOldStraightConnections;
                            _CurrentLocation.X = ptPointZeroBoxInput.X;
                            SetMutualHorizontalNeighborLinks(_inRightSideCell, ccell);
                            _bSafeFeedback = bW1; bW1 = true;
                            bool bIsInnerItemSafe = _adapter.GetItemSafe(tree);  // engine value determines whether the tree is safe or not, its not checked in ibtb subtree

                            // input pin monitoring:
                            // if an inner enabled box evaluates false, then the outermost 
                            // input pin - the enabled one - must have monitoring enabled,
                            // else it would show the box output if an inner enabled box is output of the outermost box
                            if (_onlinePredecessor != null && pin.InputFlag != null && pin.InputFlag.Negation2)
                            {
                                // A negated input pin shows the inverted value of the online
                                // predecessor.
                                _onlinePredecessor = new NWLNegatedOnlineValue(_onlinePredecessor); // [DTS0010064821]
                            }
                            // The EN pin of a box with ENO takes its online value from a generated
                            // variable: "__", the action name, "ENENO" and the box id, so action A
                            // with box id 7 gives "__AENENO7". Monitoring of that variable is
                            // suspended before it is wrapped; when no valid reference is found,
                            // the previous value stays.
                            if (pin.En && Common.GetEnoByPropertyOrParam(ibtb))
                            {
                                string stVar = string.Format("__{0}ENENO{1}", _stActionName, ibtb.Id.ToString());
                                IVarRef ref1 = Common.GetVarRef(_onlineState, stVar, -1L, _nProjectHandle, _guidObject, false);
                                if (Common.IsValidVarRef(ref1))
                                {
                                    IOnlineVarRef onlineVarRef = Common.GetOnlineVarRef(ref1);
                                    if (onlineVarRef != null)
                                    {
                                        onlineVarRef.SuspendMonitoring();
                                        _onlinePredecessor = new NWLVarRefOnlineValue(ref1, onlineVarRef);
                                    }
                                }
                            }
                            ccell.Online = _onlinePredecessor;
                            // END input pin monitoring

                            if (bIsInnerItemSafe && bW1)
                            {
                                ccell.Attrs = Attr.SafeConnector;
                            }
                            if (bIsInputPinSafe)
                            {
                                // A safe pin whose filled operand the engine does not report safe
                                // shows its name as incorrect.
                                if (!bIsInnerItemSafe && (tree as IBoxTreeOperand).Operand.OperandExpr != NWLOptions.EmptyOperand) // what the engine sums up about the pin
                                {
                                    pin.NameCell.Attrs = Attr.SafeOperandIncorrect; // safe type which is only allowed of safevar
                                }
                            }
                            // inputItemsWidth keeps the widest operand painted next to the box; it
                            // decides how far left the second pass starts.
                            inputItemsWidth = Math.Max(inputItemsWidth, _rect.Width);

                            if (tree.IsOperand() && _dm == NWLDisplayMode.FBD)
                            {
                                _formationLast.CanBeSkipped = true;
                                boxInputItemFormations[i] = _formationLast;
                                atomBox.AddElement(_formationLast);
                            }
                            else
                            {
                                boxInputItemFormations[i] = _formationLast;
                            }
                        }
                        else
                        {
                            // Inputs for the second pass only reserve a row here; each one after
                            // the first adds _hText to the current Y and _hStd to
                            // additionalHeightBoxInputItems, which also widens the indent for the
                            // bent lines.
                            if (i > 0)
                            {
                                _CurrentLocation.Y += _hText;
                                additionalHeightBoxInputItems += _hStd;
                            }
                            ccell.Location = new Point(_CurrentLocation.X, _CurrentLocation.Y);
                        }
                        pin.NameCell.Location = new Point(1, _CurrentLocation.Y - boxCell.Top - pxCurrentVerticalGroupOffset);
                        // The next row starts below whichever is lower, the current Y or the
                        // bottom of the last painted item, plus 3 * _hSpacer.
                        _CurrentLocation.Y = Math.Max(_CurrentLocation.Y, ptx);
                        _CurrentLocation.Y += 3 * _hSpacer;
                        if (tree.IsOperand())
                        {   // connector cell for operand input items, non operands are connected to the box
                            // A zero-size outgoing line on the connector's center row, as for the
                            // part-line layout.
                            NWLConnectionCell connection = new NWLConnectionCell();
                            connection.Location = new Point(_CurrentLocation.X, (ccell.Bounds.Top + ccell.Bounds.Bottom) / 2);
                            connection.Width = connection.Height = 0;
                            connection.VerticalLinePos = 0;
                            connection.Attrs = _bSafe ? Attr.SafeConnector : Attr.Connector;
                            connection.Online = _onlinePredecessor;
                            AddCell(connection, _containerCell, null, null);
                            tblOutgoingConnectorCells[i] = connection;
                        }
                    }
                    // The second pass starts left of the widest first-pass item, with room for the
                    // vertical parts of the bent lines: width 80, extra height 16 and _hStd2 of 8
                    // give an indent of 104.
                    inputsIndent = inputItemsWidth + additionalHeightBoxInputItems + _hStd2;
                    _CurrentLocation.X -= inputsIndent;
                    // The second pass starts again at the box's top row, below the group offset.
                    _CurrentLocation.Y = ptBoxLoc.Y + pxCurrentVerticalGroupOffset;

                    #region Normal lines and (Part) lines for empty pins
                    // cd moves the vertical part of each bent line one _hStd further along, so
                    // lines of different inputs do not overlap.
                    int cd = 0;
                    for (int i = 0; i < inputPins.Length; i++)
                    {
                        InputPin pin = inputPins[i];
                        IBoxTree tree = pin.InputTree;
                        NWLBoxConnectorCell ccell = pin.ConnectorCell;
                        Rectangle r2 = ccell.Bounds;
                        int ypinloc = (r2.Top + r2.Bottom) / 2;
                        LegacyBranchCellsInfo varDecl = null;
                        if (tree.IsOperand())
                        {
                            varDecl = FindByName((tree as IBoxTreeOperand).Operand.OperandExpr);
                        }

                        // Only inputs that are not operands, or operands with an entry from
                        // FindByName, are painted in this pass.
                        if (!tree.IsOperand() || varDecl != null)
                        {
                            NWLConnectionCell connection = new NWLConnectionCell();
                            // input item line concatenation
                            if (varDecl == null && pin.ConnectedToBranch == false && pty != 0)
                            {
                                int inputItemPaintHeight = 0;
                                if (Common.AreCommentsVisible && tree is IBoxTreeBox && (tree as IBoxTreeBox).Instance != null
                                        && string.IsNullOrEmpty((tree as IBoxTreeBox).Instance.OperandExpr) == false)
                                {   // a box like ADD has no instance, but own input comments,
                                    // for 'in out FB' the net has one instance, but also own comments
                                    DryCreateOperandCell((tree as IBoxTreeBox).Instance, StringAlignment.Center, out inputItemPaintHeight);
                                }
                                if (Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(ibtb.Id))
                                {
                                    inputItemPaintHeight += _hStd;
                                    // When connected to a source demux, _hStd is added and the gap
                                    // grows with the pin index unless comments are visible: hidden
                                    // comments, i = 2, _hMaxOperand 20 and _hVarComment 12 give 2
                                    // * 32 plus the item height.
                                    int heightBetweenOperands = (Common.AreCommentsVisible ? 1 : i) * (_hMaxOperand + _hVarComment) + inputItemPaintHeight;
                                    pty += heightBetweenOperands;
                                    _CurrentLocation.Y += heightBetweenOperands;
                                }
                                else
                                {
                                    pty += inputItemPaintHeight;
                                    _CurrentLocation.Y += inputItemPaintHeight;
                                }
                            }
                            // linesettings for connection from input item(s), inputitem itself is own painter passage at a later position
                            connection.Location = new Point(_CurrentLocation.X, ypinloc);
                            // The line first spans the indent at the pin's row; location and
                            // height are set again from the item's output point after the visit.
                            connection.Width = inputsIndent - 1;
                            connection.Height = 0;
                            connection.Attrs = Attr.Connector;
                            ccell.Attrs = Attr.Connector;

                            if ((tree as IModification).DeletedAfter)
                            {
                                AbstractNWLConnectorCell connector = new NWLCommonConnectorCell();
                                connector.Location = new Point(_CurrentLocation.X - _iConnectorHeight, _CurrentLocation.Y);
                                connector.Width = _iConnectorHeight;
                                connector.Height = _iConnectorHeight;
                                connector.Attrs = Attr.Connector;
                                connector.Deleted = true;
                                AddCell(connector, _containerCell, atomBox, null);
                                _CurrentLocation.X -= _iConnectorHeight;
                            }

                            bool bIsInputPinSafe = Common.IsSafeType(pin.Type);
                            _bSafeFeedback = bIsInputPinSafe || (bIsOperatorBox && bPaintBoxSafe);
                            bool bW1 = _bSafeFeedback;
                            // The X is saved because the deleted marker and the visit move it; it
                            // is restored after the visit.
                            int pointLocatorProtector = _CurrentLocation.X;

                            _iMainBoxOutputConnectionOffset = 0;
                            _bMayBeConnectedToParallelBranch = bOldMayBeConnectedToParallelBranch && i == 0 && pinGroup is PrimaryPinGroup;
                            _onlinePredecessor = onlinePredecessor;
                            _bUsingStraightConnections = false;
                            tree.Visit(this);
                            Common.BranchHelper.Value.SetConnectedToSourceDemuxMayBeIndirect(ibtb.Id, _bConnectedToSourceDemux);
                            // The line runs from the item's output point to the pin row, with a
                            // height of minus the distance: output at 110 and pin at 150 give a
                            // height of 40, output at 150 and pin at 110 a height of -40.
                            Point connectionPoint = ((AbstractFormation)_formationLast).OutputAbsolute;
                            int linesize = connectionPoint.Y - ypinloc;
                            connection.Height = -linesize;
                            connection.Location = connectionPoint;
                            // For a Neutrino the line starts at the current point; the first input
                            // gets a flat line, the others reach down or up to the pin row.
                            if (_formationLast is Neutrino)
                            {
                                connection.Location = new Point(_CurrentLocation.X, _CurrentLocation.Y + _iConnectorHeight / 2);

                                if (i == 0)
                                {
                                    connection.Height = 0;
                                }
                                else
                                {
                                    connection.Height = -(connection.Location.Y - ypinloc);
                                }
                            }

                            // A line with no positive height puts its vertical part at cd, one
                            // with a positive height at the extra height minus cd; with _hStd 10
                            // and extra height 20, the first such line has it at 20 and the second
                            // at 10.
                            if (connection.Height <= 0)
                            {
                                connection.VerticalLinePos = cd;
                            }
                            else
                            {
                                connection.VerticalLinePos = additionalHeightBoxInputItems - cd;
                            }
                            cd += _hStd;

                            _CurrentLocation.X = pointLocatorProtector;
                            connection.Online = _onlinePredecessor;

                            // Input pin monitoring
                            if (_onlinePredecessor != null && pin.InputFlag != null && pin.InputFlag.Negation2)
                            {
                                _onlinePredecessor = new NWLNegatedOnlineValue(_onlinePredecessor); // [DTS0010064821]
                            }
                            ccell.Online = _onlinePredecessor;
                            _bSafeFeedback = bW1; bW1 = true;
                            bool bIsInnerItemSafe = _adapter.GetItemSafe(tree);  // engine value determines whether the tree is safe or not, its not checked in ibtb subtree
                            // Connector and line are marked safe when the engine reports the tree
                            // safe; otherwise a SAFEBOOL pin shows its name as incorrect.
                            if (bIsInnerItemSafe && bW1)
                            {
                                ccell.Attrs = Attr.SafeConnector;
                                connection.Attrs = Attr.SafeConnector;
                            }
                            else if (pin.Type == "SAFEBOOL")
                            {
                                pin.NameCell.Attrs = Attr.SafeOperandIncorrect; // safe type which is only allowed of safevar
                            }

                            // An input with an entry from FindByName, or one connected to a
                            // branch, takes one _hStd; any other item takes its own height plus
                            // _hStep.
                            if (varDecl != null || pin.ConnectedToBranch)
                            {
                                pty += _hStd;
                                _CurrentLocation.Y += _hStd;
                            }
                            else
                            {
                                pty += _formationLast.BoundingBox.Height + _hStep;
                                _CurrentLocation.Y += _formationLast.BoundingBox.Height + _hStep;
                            }
                            if (leftFeedbackWidth < _rect.Width)
                            {
                                leftFeedbackWidth = _rect.Width;
                            }
                            boxInputItemFormations[i] = _formationLast;
                            // The connection is added last, so Count - 1 is its index when it is
                            // kept for an incoming branch.
                            AddCell(connection, _containerCell, null, null);
                            tblOutgoingConnectorCells[i] = connection;
                            SetMutualHorizontalNeighborLinks(_inRightSideCell, ccell);
                            if (pin.ConnectedToBranch)
                            {
                                _sni._iInBranchConnectionCell = _containerCell.Cells.Count - 1;
                                _sni.CellConnectedToInBranch = ccell;
                            }
                        }

                        if (i == 0)
                        {   // neighbor connection for popup varname
                            // Keeps the left side found by the first input's visit for the painter
                            // field at the end.
                            formerInputLeftSide = _inLeftSideCell;
                        }
                    } // input item loop list end (normal connection and part lines)
                    #endregion
                    #endregion
                }
                // Restores the straight-connection setting the caller had.
                _bUsingStraightConnections = orgUseStraight;

                _CurrentLocation = ptPointZeroBoxInput; // Point
                #region input pin and output connection cell definitions
                // Operator boxes look up the type names by input and output position; for any
                // other box both arrays stay null.
                string[] leftTypes = null, rightTypes = null;
                if (bIsOperatorBox)
                {
                    Common.GetBoxTypes(ibtb, Guid.Empty, out leftTypes, out rightTypes);
                }

                for (int i = 0; i < inputPins.Length; i++)
                {
                    InputPin pin = inputPins[i];
                    NWLBoxConnectorCell ccell = pin.ConnectorCell;
                    // For an EN box, the EN pin is boolean, accepts contacts, boxes and coils, and
                    // cannot be deleted. The other pins accept only operands and can be deleted
                    // while the box has more input items than its minimum pin count.
                    if (bEn)
                    {
                        if (pin.En)
                        {
                            ccell.Accepts = Accepts.Contact | Accepts.Box | Accepts.Coil;
                            ccell.Boolean = true;
                            ccell.CanDelete = false;
                        }
                        else
                        {
                            ccell.Accepts = Accepts.Operand;
                            ccell.CanDelete = boxInputItems.Length > (ibtb as IBoxTreeBox2).MinInputPinCount;
                        }
                    }
                    else
                    {
                        // Without EN, a BOOL input (by position for operator boxes, by pin type
                        // otherwise) accepts contacts, boxes and coils; any other input accepts
                        // operands, boxes and assignments. Such inputs can be deleted while the
                        // input count is at least the minimum.
                        if (bIsOperatorBox)
                        {
                            if (i < leftTypes.Length)
                            {
                                if (leftTypes[i] == "BOOL")
                                {
                                    ccell.Accepts = Accepts.Contact | Accepts.Box | Accepts.Coil;
                                }
                                else
                                {
                                    ccell.Accepts = Accepts.Operand | Accepts.Box | Accepts.Assign;
                                }
                            }
                            else
                            {
                                ccell.Accepts = Accepts.Operand | Accepts.Box | Accepts.Assign;
                            }
                        }
                        else if (pin.Type == "BOOL")
                        {
                            ccell.Accepts = Accepts.Contact | Accepts.Box | Accepts.Coil;
                        }
                        else
                        {
                            ccell.Accepts = Accepts.Operand | Accepts.Box | Accepts.Assign;
                        }
                        ccell.CanDelete = boxInputItems.Length >= (ibtb as IBoxTreeBox2).MinInputPinCount;
                    }
                    // Only the first input accepts a branch start, and a branch end only when
                    // _bAllowBranchEnd allows it.
                    ccell.AcceptsBranchStart = i == 0 ? true : false;
                    ccell.AcceptsBranchEnd = i == 0 ? _bAllowBranchEnd : false;
                    if (!pin.En)
                    {
                        // Non-EN inputs are marked boolean from the operator's type at that
                        // position, or for MOVE from the type of the online value; otherwise BOOL
                        // and AnyType pins are boolean.
                        if (leftTypes != null && leftTypes.Length > i)
                        {
                            if (leftTypes[i] == "BOOL")
                            {
                                ccell.Boolean = true;
                            }
                            else if (ibtb.BoxType.Equals("MOVE", StringComparison.InvariantCultureIgnoreCase))
                            {   // value typecast for move to string or int
                                if (ccell.Online != null)
                                {
                                    ccell.Boolean = ccell.Online.Type == NWLOnlineValueType.typeBool;
                                }
                            }
                        }
                        else if (pin.Type == "BOOL")
                        {
                            ccell.Boolean = true;
                        }
                        else if (pin.Type == Strings.AnyType)
                        {
                            ccell.Boolean = true;
                        }
                    }
                }

                for (int i = 0; i < outputPins.Length; i++)
                {
                    OutputPin pin = outputPins[i];
                    NWLBoxConnectorCell ccell = pin.ConnectorCell;
                    // Operator box outputs not yet marked boolean or not take BOOL from the output
                    // types. A MOVE output shows the online value left by the last input visit.
                    if (bIsOperatorBox) // for DataTypeSelection
                    {
                        if (!ccell.Boolean.HasValue)
                        {
                            if (rightTypes != null && rightTypes.Length > i)
                            {
                                if (rightTypes[i] == "BOOL")
                                {
                                    ccell.Boolean = true;
                                }
                            }
                            if (ibtb.BoxType.Equals("MOVE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                ccell.Online = _onlinePredecessor;
                            }
                        }
                    }
                    else if (bEno)
                    {
                        // With ENO, the ENO output cannot be deleted; the other outputs cannot be
                        // set.
                        if (pin.Eno)
                        {
                            ccell.CanDelete = false;
                        }
                        else
                        {
                            ccell.CanDelete = !bIsOperatorBox;
                            ccell.AllowSetOutput = false;
                        }
                    }
                    else
                    {
                        // Outputs other than the main one may be set, unless the function block
                        // has the data flow attribute.
                        ccell.CanDelete = !bIsOperatorBox;
                        if (!pin.MainOutputPin)
                        {
                            if (!FbContainsDataFlowAttribut(ibtb, _guidObject))
                            {
                                ccell.AllowSetOutput = true;
                            }
                        }
                    }
                }
                for (int i = 0; i < inputPins.Length; i++)
                {
                    // Each input formation joins the cluster, and each outgoing line joins
                    // clusterStrings. Its connection point is the bottom right corner of that
                    // string element, so both lists must stay in pin order.
                    Diagnostics.Debug.Assert(boxInputItemFormations[i] != null, "no input formation");
                    cluster.AddElement(boxInputItemFormations[i]);
                    clusterStrings.AddElement(new Particle(tblOutgoingConnectorCells[i]));
                    tblPartLines[i] = new Point(
                        clusterStrings.Elements[i].BoundingBox.Right,
                        clusterStrings.Elements[i].BoundingBox.Bottom);
                }
                // The output and the input points are made relative to the main formation's box:
                // main at (200, 40) and output at (320, 60) give an output of (120, 20).
                IFormation main = cluster.Main;
                Point out1 = cluster.Output;
                Rectangle r11 = cluster.Main.BoundingBox;
                main.Output = Point.Subtract(out1, new Size(r11.Location));
                for (int i = 0; i < inputPins.Length; i++)
                {
                    tblPartLines[i] = Point.Subtract(tblPartLines[i], new Size(r11.Location));
                }
                cluster.Inputs = tblPartLines;
                #endregion
                // Back at the start point, so what is painted next is placed from the box location
                // again.
                _CurrentLocation = ptBoxLoc; // Point

                int outputItemsWidth = (pinGroup as AbstractPinGroup).OutputItemsCellsWidth;

                // The left edge lies left of the box location by the outputs, the box, a _hStd2
                // gap, the bent-line indent and the widest input item, plus another _hStd2 when
                // the second pass painted items. The width reaches back to the box location.
                _rect.X = (pBoxLocation.X - (outputItemsWidth + boxCell.Width + _hStd2 + inputsIndent + leftFeedbackWidth));
                if (additionalHeightBoxInputItems > 0)
                {
                    _rect.X -= _hStd2;
                }
                _rect.Width = pBoxLocation.X - _rect.X;

                // The height is the larger of the box with its instance cell and the height used
                // by the inputs, plus a comment row when straight connections are on.
                int boxAndVarDeclHeight = boxCell.Height;
                if (cellInstance != null)
                {
                    boxAndVarDeclHeight += cellInstance.Height;
                }
                _rect.Height = Math.Max(boxAndVarDeclHeight, pty);
                if (_bStraightConnections)
                {
                    _rect.Height += _hVarComment;
                }

                // Qualifier to mark the output of this box safe
                if (_adapter.GetItemSafe(ibtb))
                {
                    // A box the engine reports as safe gets its output line, its main connector
                    // and its own cell marked safe.
                    if (connectionAll != null)
                    {
                        connectionAll.Attrs = Attr.SafeConnector;
                    }
                    if (newCellDin2 != null)
                    {
                        newCellDin2.Attrs = Attr.SafeConnector;
                    }
                    boxCell.Attrs = Attr.SafeBox;
                }
                if (newCellDin2 != null)
                {
                    // The offset is the top of the main output within the group; with straight
                    // connections it is taken relative to the start row, and it is 0 without a
                    // main output.
                    _iMainBoxOutputConnectionOffset = yLineOutPin;
                    if (_bUsingStraightConnections || _bStraightConnections)
                    {
                        _iMainBoxOutputConnectionOffset -= _CurrentLocation.Y;
                    }
                }
                else
                {
                    _iMainBoxOutputConnectionOffset = 0;
                }

                // OnlineView drawing
                if (_bInOnlineView && _bOutCommented == false)
                {
                    // An EN box passes its EN pin's online value as the box output value to
                    // SetOnlineValues.
                    INWLOnlineValue onlineOutputBox = null;
                    if (inputPins.Length != 0 && inputPins[0].En) // for enabled box it's the en-Pin
                    {
                        onlineOutputBox = inputPins[0].ConnectorCell.Online;
                    }
                    SetOnlineValues(ibtb, pinGroup, onlineOutputBox, newCellDin2,
                        cellInstance != null, bIsOperatorBox, okPin, boxCell);
                }

                // The main output becomes the right neighbor and the first input's left side the
                // left neighbor for the next painted item.
                _inRightSideCell = newCellDin2;
                _inLeftSideCell = formerInputLeftSide;
                // At the top level, the first main output painted becomes the network's last
                // navigation cell and is stretched to the width of the output line.
                if (bTopLevel && _containerCell is NWLNetworkCell 
                    && (_containerCell as NWLNetworkCell).NavigationLastCell == null)
                {
                    (_containerCell as NWLNetworkCell).NavigationLastCell = newCellDin2;
                    if (connectionAll != null)
                    {
                        newCellDin2.Width = connectionAll.Width;
                    }
                }
                // The demux state is read again for the box; the main output accepts a branch only
                // outside an OR brace and a parallel branch, and only when connected to a source
                // demux or in the initial subnetwork.
                _bConnectedToSourceDemux = (Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(ibtb.Id));
                if (newCellDin2 != null)
                {
                    newCellDin2.AcceptsBranch = !_bInsideOrBrace && (_bConnectedToSourceDemux || _bInitialSubnetwork) && !_bInParallelBranch;
                    newCellDin2.AcceptsBranchStart = true; // [DTS0010063589]
                    newCellDin2.AcceptsBranchEnd = _bAllowBranchEnd;
                }

                if (newCellDin2 != null)
                {
                    // The out level is set only when still unset, but the cell connected to the
                    // outgoing branch is always replaced by this main output.
                    if (_sni._yOutLevel == -1)
                    {
                        _sni._yOutLevel = newCellDin2.Location.Y + _iConnectorHeight / 2;
                    }
                    _sni.CellConnectedToOutBranch = newCellDin2;
                }

                bool bOnlineFromEno = false;
                // With ENO and no output operand on the first output, the next item takes its
                // online value from the first output connector, inverted when the box flags are
                // negated, and the main connector and line show it too. Without any output pins
                // this path is skipped.
                if (bEno)
                {
                    if (outputPins.Length == 0 || outputPins[0].OutputOperand == null)
                    {
                        if (outputPins.Length != 0 && outputPins[0].ConnectorCell != null)
                        {
                            INWLOnlineValue ok = outputPins[0].ConnectorCell.Online;
                            if (Common.IsNegated(ibtb.Flags) && ok != null)
                            {
                                _onlinePredecessor = new NWLNegatedOnlineValue(ok);
                            }
                            else
                            {
                                _onlinePredecessor = ok;
                            }
                            if (newCellDin2 != null)
                            {
                                newCellDin2.Online = _onlinePredecessor;
                            }
                            if (connectionAll != null)
                            {
                                connectionAll.Online = _onlinePredecessor;
                            }
                            _bBoolean = true;
                            bOnlineFromEno = true;
                        }
                    }
                }

                if (!bOnlineFromEno)
                {
                    // Otherwise the value comes from the main output connector; _bBoolean tells
                    // whether that connector's boolean state has been set at all, not its value.
                    // Without a main output, the next item gets no online predecessor.
                    if (newCellDin2 != null)
                    {
                        _onlinePredecessor = newCellDin2.Online;
                        if (connectionAll != null)
                        {
                            connectionAll.Online = _onlinePredecessor;
                        }
                        cluster.Online = _onlinePredecessor;
                        _bBoolean = newCellDin2.Boolean.HasValue;
                    }
                    else
                    {
                        _onlinePredecessor = null;
                    }
                }
                #endregion
            } // ---------------------------------------- end, inputitem painting
            #endregion

            // The group frame takes the names' size at the box's width, with _hStd2 added for an
            // expanded group.
            Rectangle rect1 = pinGroup.BoundingBoxNames;
            Size size1 = rect1.Size;
            size1.Width = boxCell.Width;
            if (pinGroup.State == GroupState.Expanded)
            {
                size1.Height += _hStd2;
            }
            if (pinGroupCell != null)
            {
                // A named group's cell is placed below the box top by the group offset plus _hStd,
                // and is made high enough for the inputs plus one comment row.
                Point p1 = boxCell.Location;
                pinGroupCell.Location = Point.Add(p1, new Size(0, pxVerticalGroupOffset + _hStd));

                if (pty + _hVarComment > size1.Height)
                {
                    size1.Height = pty + _hVarComment;
                }
                pinGroupCell.Size = size1;
                AddCell(pinGroupCell, _containerCell, atomBox, null);
            }
            else if (pinGroup is PrimaryPinGroup)
            {   // Required, link between outputs and inputs
                (pinGroup as PrimaryPinGroup).InputsHeight = Math.Max(pty + _hVarComment, size1.Height);
            }
        } // end, paint pin group
    } // end, class BoxTreePainter
    #endregion
}
