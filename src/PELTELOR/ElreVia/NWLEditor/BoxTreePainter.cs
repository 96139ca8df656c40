/*
 * Lays out a network as graphic cells inside a container cell. DrawILNetwork walks the network's
 * IL lines, measures the widest operator and operand text, then adds one row per line: an operator
 * cell, an operand cell and, depending on online state and options, monitoring, address,
 * symbol-comment and operand-comment cells, moving a shared point right across each row and down
 * after it. Of the two constructors, only the first assigns _inwil, which DrawILNetwork reads; the
 * second fills the box-tree, branch, online and type-provider state instead. Online cells get
 * placeholder text and are registered with the monitoring helper. GetComplexMonitoringTextCell
 * sizes a monitoring box from GetMaxNumberOfChars, the widest text a value's type can show in its
 * display mode.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.OnlineUI;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Profiling;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal partial class BoxTreePainter : IBoxTreeVisitor4
    {
        #region members
        /// <summary>
        /// Source of the IL lines that DrawILNetwork reads by index up to ILLineCount.
        /// </summary>
        private INetworkWithIL _inwil;
        /// <summary>
        /// Turns an operand into the neutral string used to look up its monitoring value in
        /// DrawILNetwork.
        /// </summary>
        private IAdapter _adapter;

        #region layout related
        private System.Drawing.Point _CurrentLocation;
        /// <summary>
        /// Every cell this painter creates is added to this cell's Cells collection, so it owns the
        /// drawn result.
        /// </summary>
        private GfxCell _containerCell;
        private IBoxTree _ibt;
        private INWLImplementationObject _implObj;
        /// <summary>
        /// Supplies the base heights and measures text sizes; every width and height below is
        /// derived from it.
        /// </summary>
        private MetricsHelper _metrics;

        private int _hText;
        /// <summary>
        /// Base row height that the connector sizes, the label width and the IL row height (_hStd -
        /// 2) are derived from.
        /// </summary>
        private int _hStd;

        /// <summary>
        /// Half of _hStd, using integer division (21 gives 10).
        /// </summary>
        private int _hStd2;
        private int _hVarComment;
        private int _hFlowComment;
        private int _hMaxOperand;

        private int _hSpacer;
        /// <summary>
        /// Vertical step of one row in the second constructor: variable comment height plus maximum
        /// operand height plus the one-unit spacer.
        /// </summary>
        private int _hStep;
        private int _hFormationSpacer;

        /// <summary>
        /// Ladder row height; it equals _hStd, and _hStepLD adds it on top of the _hStep parts.
        /// </summary>
        private int _hLD;
        private int _hStepLD;
        /// <summary>
        /// Four standard heights wide; the second constructor also bases both default comment
        /// widths on it.
        /// </summary>
        private int _iNetworkLabelWidth;
        /// <summary>
        /// The initializer value stays in force only for the first constructor; the second
        /// constructor replaces it with _iNetworkLabelWidth, which a readonly field allows inside a
        /// constructor.
        /// </summary>
        private readonly int DEFAULT_LEGACY_COMMENT_WIDTH = 75;
        /// <summary>
        /// Second constructor sets it to 2.08 times the legacy width, truncated: with _hStd 20 the
        /// legacy width is 80 and this becomes 166.
        /// </summary>
        private readonly int DEFAULT_COMMENT_WIDTH = 150;

        private Rectangle _rect;
        private bool _bTopLevel;
        private Font _font;

        private EventsHandlerHelper _ehHelper;
        private int _iMainBoxOutputConnectionOffset;
        /// <summary>
        /// True when the option asks for straight connections or the display mode is LD.
        /// </summary>
        private bool _bStraightConnections;
        private bool _bUsingStraightConnections;
        /// <summary>
        /// _stLegacyBranches holds the same entries' names, copied in order by the second
        /// constructor; both stay null when no info is passed.
        /// </summary>
        private LList<LegacyBranchCellsInfo> _legacyBranchCellsInfo;
        private string[] _stLegacyBranches;
        private NWLDisplayMode _dm;
        /// <summary>
        /// Provides the online application; the first constructor derives _bInOnlineView from it,
        /// the second takes that flag as an argument instead.
        /// </summary>
        private OnlineState _onlineState;
        private bool _bInOnlineView;
        private bool _bFlowControlEnabled;
        private MonitoringHelper _monitor;
        /// <summary>
        /// -1 means operands are not given a fixed width; a positive value is set only when the
        /// FixedSizeOperand option is on.
        /// </summary>
        private int _iFixedOperandWidth;
        private bool _bInLadder;
        private bool _bNoBoxDrop;
        private bool _bFirstAnd;
        /// <summary>
        /// May be null; the IL cells get a text context only when a factory is present.
        /// </summary>
        private TextContextFactory _contexts;
        #endregion

        #region start paint variables
        // info for this paint
        private string _stActionName;
        /// <summary>
        /// The second constructor starts _onlinePredecessor with the same value as the power rail.
        /// </summary>
        private INWLOnlineValue _onlinePowerRail;
        private INWLOnlineValue _onlinePredecessor;
        private string _stMonitoringComponent;
        private int _iConnectorHeight;
        private int _iConnectorWidth;
        private LDictionary<int, BranchInformation> _branches;
        private SubNetworkInfo _sni;
        private bool _bCreateLocalPowerRail;
        private bool _bConnectedToSourceDemux;
        private bool _bInitialSubnetwork;
        #endregion

        private bool _bOutCommented;
        private bool _bInsideOrBrace;
        private bool _bAllowOperandSplitting;

        private bool _bPrint;
        private bool _bReadOnly;

        #region info about paint preceding current cell
        private IFormation _formationLast;
        private AbstractNWLConnectorCell _lastConnectorCell;
        private INeighborCells _inLeftSideCell;
        private INeighborCells _inRightSideCell;
        private INeighborCells _inCellLeftOrBrace;
        #endregion
        private bool _bFirstInWiredOr;

        /// <summary>
        /// Kept as given by both constructors.
        /// </summary>
        private OnlineValuesTable _ovTable;

        private bool _bBoolean;

        private bool _bNewSemantics;
        private Hashtable _table;
        private bool _bInParallelBranch;
        private bool _bPreventContact;
        private bool _bMayBeConnectedToParallelBranch;
        private bool _bThereIsClosedBranch;
        private INWLTypeProvider _typeProvider;
        private NWLCurrentSelection _startPoint;
        private bool _bAllowBranchEnd;

        /// <summary>
        /// -1 until the second constructor sets it; together with _guidObject it is passed to
        /// Common.GetVarRef when resolving an operand online.
        /// </summary>
        private int _nProjectHandle = -1;
        private Guid _guidObject;

        /// <summary>
        /// Pin groups keyed by a long id, taken as given by the second constructor.
        /// </summary>
        private LDictionary<long, BoxPinGroups> _pinGroupsOfObject;

        private bool _bSafe;
        private bool _bSafeFeedback = true;

        private bool _bAdjustYCoordinate;

        private bool _bSingleAssignment;

        /// <summary>
        /// Stays false unless the OEM customization has an "AlwaysSingleBranchLines" entry under
        /// "NWL", whose boolean value then decides.
        /// </summary>
        private bool _bAlwaysSingleBranchLine;
        

        #endregion

        #region construktors
        /// <summary>
        /// Prepares the painter for IL drawing: it stores the network, container and helpers, and
        /// derives row and connector sizes from the metrics; the box-tree fields are left at their
        /// defaults.
        /// </summary>
        public BoxTreePainter(GfxCell gfxBox, INetworkWithIL inwil, MetricsHelper metrics, EventsHandlerHelper ehHelper,
            OnlineState onlineState, bool bFlowControlEnabled, MonitoringHelper monitor, OnlineValuesTable ovTable, 
            TextContextFactory contexts, string stActionName, bool bPrint, bool bReadOnly, bool bOutCommented, IAdapter adapter)
        {
            _containerCell = gfxBox;
            _inwil = inwil;
            _adapter = adapter;
            _metrics = metrics;
            // Reads the metric heights once, so later layout uses these copies rather than asking
            // the metrics again.
            _hStd = metrics.StandardHeight;
            _hVarComment = metrics.VariableOperandHeight;
            _hFlowComment = metrics.OtherOperandHeight;
            _hStd2 = metrics.StandardHeight/2;
            // Rounds to an odd size: _hStd 20 gives 20 + (19 % 2) - 4 = 17, _hStd 21 gives 21 + 0
            // - 4 = 17; the width works the same way, so _hStd2 10 gives 11.
            _iConnectorHeight = _hStd + ((_hStd - 1) % 2) - 4;
            _iConnectorWidth = _hStd2 + ((_hStd2 - 1) % 2);
            // With _hStd 20 the label is 80 wide.
            _iNetworkLabelWidth = 4 * _hStd;
            _rect.X = 0; _rect.Y = 0; _rect.Width = 0; _rect.Height = 0;
            _bTopLevel=true;
            _font = Attr.FontNetwork;
            _ehHelper = ehHelper;
            _onlineState = onlineState;
            _bFlowControlEnabled = bFlowControlEnabled;
            // Online view is assumed whenever an online application other than Guid.Empty is set.
            _bInOnlineView = (_onlineState.OnlineApplication != Guid.Empty);
            _monitor = monitor;
            _ovTable= ovTable;
            _contexts = contexts;
            _iFixedOperandWidth = -1;
            // Here the fixed width is computed from half a standard height per character:
            // OperandWidth 10 with _hStd 20 gives 10 * 20 / 2 = 100.
            if(Options.Singleton.FixedSizeOperand)
            {
                _iFixedOperandWidth = (Options.Singleton.OperandWidth * _hStd)/2;
            }
            _bInLadder = false;
            _bNoBoxDrop = false;
            _bFirstAnd = true;
            _stActionName = stActionName;
            _bPrint = bPrint;
            _bReadOnly = bReadOnly;
            _bOutCommented = bOutCommented;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Builds one row of cells per IL line, starting near p, and sizes comment cells so the row
        /// can reach xWindowWidth. It makes two passes: the first only measures the longest texts
        /// so every row uses the same column widths, the second creates and places the cells. The
        /// point p is a local copy, so the caller's point is not moved.
        /// </summary>
        public void DrawILNetwork(Point p, int xWindowWidth)
        {
            // Indents all rows by 6; xStart keeps that column so each row restarts there.
            p.X += 6;
            int xStart = p.X;
            // Moves up by one comment height and one standard height, but never above y = 2: from
            // y 50 with heights 15 and 20 this gives 15, from y 20 it clamps to 2.
            p.Y -= _hVarComment + _hStd;
            p.Y = Math.Max(p.Y, 2);
            int hLine = _hStd - 2;
            int nMaxLeftWidth = 0;
            int nMaxRightWidth= 0;

            // First pass: the left column fits the longest operand expression plus postfix, the
            // right column the longest operator; lines with a null operator do not count toward
            // the right column.
            for(int i=0; i<_inwil.ILLineCount; i++)
            {
                IILStatement stmt = _inwil.GetILLine(i);
                nMaxLeftWidth =Math.Max(nMaxLeftWidth , (stmt.Operand.OperandExpr + stmt.PostFix).Length);
                if (stmt.Operator != null)
                    nMaxRightWidth = Math.Max( nMaxRightWidth , stmt.Operator.Length);
            }
            // Three characters of slack are added to each maximum before measuring.
            nMaxLeftWidth += 3;
            nMaxRightWidth += 3;
            // Widths are measured on strings of zeros of that length in each column's attributes,
            // so the result does not depend on which characters the texts hold.
            Size szLeftExample = _metrics.GetSize(new String('0', nMaxLeftWidth), Attr.Operand);
            Size szRightExample = _metrics.GetSize(new String('0', nMaxRightWidth), Attr.Operator);
            int nFLowCUWidth = 100;
            // Each column is at least 120 wide: a 15-zero string measuring 100 gives max(120, 104)
            // = 120, one measuring 130 gives 134.
            int nLeftSideWidth = Math.Max(120, szLeftExample.Width + 4);
            int nRightSideWidth = Math.Max(120, szRightExample.Width + 4);

            Debug.Assert(_inwil != null);
            for(int i=0; i<_inwil.ILLineCount; i++)
            {

                IILStatement stmt = _inwil.GetILLine(i);
                p.X= xStart;
                int xLeftSideWidth = nLeftSideWidth;
                int xRightSideWidth = nRightSideWidth;
                // The flow-control result column appears only when online, not out-commented and
                // with flow control on.
                if (_bInOnlineView && !_bOutCommented && _bFlowControlEnabled)
                {
                    int j = i;
                    //look up the set of snippet lines for a flow control node, i.e. either i (one line) or some lines ahead (set of lines)
                    int jLookAhead = -1;
                    // Finds the next line after i that has a real operator; the snippet is then
                    // taken from the line just before it, so a line without its own operator
                    // shares the snippet of its group's last line. If no later line has an
                    // operator, i itself is used.
                    for (int line = i+1; line < _inwil.ILLineCount; line++)
                    {
                        if (!string.IsNullOrWhiteSpace(_inwil.GetILLine(line).Operator))
                        {
                            jLookAhead = line;
                            break;
                        }
                    }
                    //jLookAhead has the set of snippet lines containing the set of snippet lines for a flow control node
                    if (jLookAhead > -1 && jLookAhead-1 >= 0)
                        j = jLookAhead - 1;
                    // An empty snippet, also what a failed lookup returns, simply leaves id at -1.
                    string lineSnippet = GetILLineSnippet(j);
                    long id = -1;
                    // Reads a numeric id from a snippet of the form "{p 42}...": the closing brace
                    // is at index 5, so Substring(3, 2) gives "42". A brace at or before index 3
                    // leaves id at -1.
                    if (lineSnippet.StartsWith("{p "))
                    {
                        int endIndex = lineSnippet.IndexOf("}");
                        if (endIndex > 3)
                            id = Int64.Parse(lineSnippet.Substring(3, endIndex - 3));
                    }
                    //output of TRUE/FALSE box
                    NWLMonitoringTextCell textFlowControlResult = GetMonitoringTextCell(lineSnippet, false, false, id);
                    // GetMonitoringTextCell may return null; the cell is then skipped but the
                    // column space below is still reserved.
                    if (textFlowControlResult != null)
                    {
                        textFlowControlResult.Attrs = Attr.FlowControlBox;
                        textFlowControlResult.Editable = false;
                        _containerCell.Cells.Add(textFlowControlResult);
                        textFlowControlResult.Size = new Size(nFLowCUWidth, hLine - 2);
                        textFlowControlResult.Location = new System.Drawing.Point(p.X, p.Y );
                        // Placeholder text shown until monitoring supplies a value.
                        textFlowControlResult.Text = "?????";
                        textFlowControlResult.ILAccu = true;
                        textFlowControlResult.Register(_monitor);
                    }
                    // Advances even when no cell was made, so later columns stay aligned across
                    // rows.
                    p.X += (nFLowCUWidth + 2);
                }



                // Operator column, sized with the right-side width although it is placed first in
                // the row.
                NWLILTextCell cellOperator = new NWLILTextCell();
                ILOperatorTextCellContext ilOperatorContext = null;
                if (_contexts != null)
                {
                    ilOperatorContext = _contexts.Create(ContextType.ILOperator) as ILOperatorTextCellContext;
                    cellOperator.SetContext(ilOperatorContext);
                }
                cellOperator.Text = stmt.Operator + stmt.PreFix;
                // The tag combines the statement's id with sub-position 0; the operand cell uses
                // the operand's id the same way.
                cellOperator.Tag = NWLElementPosition.Combine((stmt as INWLItem).Id, 0);
                cellOperator.IsILLine = true;
                cellOperator.LineNum = i;
                // Assignment-style prefixes ":=" and "=>" are right-aligned and styled as
                // operands; every other operator is left-aligned with operator styling.
                if(stmt.PreFix == ":=" || stmt.PreFix == "=>")
                {
                    cellOperator.Alignment = StringAlignment.Far;
                    cellOperator.Attrs = (_bInOnlineView ? Attr.OnlineILOperand : Attr.Operand);
                }
                else
                {
                    cellOperator.Attrs = (_bInOnlineView ? Attr.OnlineILOperator : Attr.Operator);
                    cellOperator.Alignment = StringAlignment.Near;
                }
                // An id of -1 overrides the chosen style with the error attributes.
                if ((stmt as INWLItem).Id == -1)
                {
                    cellOperator.Attrs = Attr.Error;
                }
                // Cells are editable only offline and when not read-only, and edits report through
                // the shared TextChangedHandler.
                cellOperator.Editable = (!_bInOnlineView && !_bReadOnly);
                cellOperator.TextChanged += _ehHelper.TextChangedHandler;
                cellOperator.Location = p;
                // Only one modification mark is set, checked in order Added, Deleted, Changed,
                // Accepted, so a statement flagged both added and changed shows as added.
                if ((stmt as IModification).Added)
                {
                    cellOperator.Added = true;
                }
                else if ((stmt as IModification).Deleted)
                {
                    cellOperator.Deleted = true;
                }
                else if ((stmt as IModification).Changed)
                {
                    cellOperator.Changed = true;
                }
                else if ((stmt as IModification).Accepted)
                {
                    cellOperator.Accepted = true;
                }

                _containerCell.Cells.Add(cellOperator);
                // The size is set after the cell joins the container, and the next column starts
                // at its width plus a 2 gap.
                cellOperator.Size = new Size(xRightSideWidth, hLine);
                p.X += (cellOperator.Width+2);

                // Operand column: text is operand expression plus postfix, matching what the first
                // pass measured.
                NWLILTextCell cellOperand = new NWLILTextCell();
                ILOperandTextCellContext ilOperandContext = null;
                if (_contexts != null)
                {
                    ilOperandContext = _contexts.Create(ContextType.ILOperand) as ILOperandTextCellContext;
                    cellOperand.SetContext(ilOperandContext);
                }
                cellOperand.Text = stmt.Operand.OperandExpr + stmt.PostFix;
                // Error styling comes from the operand's own id, independent of the statement's id
                // checked for the operator.
                cellOperand.Tag = NWLElementPosition.Combine((stmt.Operand as INWLItem).Id, 0);
                cellOperand.IsILLine = true;
                cellOperand.LineNum = i;
                if ((stmt.Operand as INWLItem).Id == -1)
                {
                    cellOperand.Attrs = Attr.Error;
                }
                else
                {
                    cellOperand.Attrs = (_bInOnlineView ? Attr.OnlineILOperand : Attr.ILOperand);
                }
                cellOperand.Editable = (!_bInOnlineView && !_bReadOnly);
                cellOperand.TextChanged += _ehHelper.TextChangedHandler;
                cellOperand.Alignment = StringAlignment.Near;
                cellOperand.Location = p;
                _containerCell.Cells.Add(cellOperand);
                if ((stmt.Operand as IModification).Added)
                {
                    cellOperand.Added = true;
                }
                else if ((stmt.Operand as IModification).Deleted)
                {
                    cellOperand.Deleted = true;
                }
                else if ((stmt.Operand as IModification).Changed)
                {
                    cellOperand.Changed = true;
                }
                else if ((stmt.Operand as IModification).Accepted)
                {
                    cellOperand.Accepted = true;
                }
                cellOperand.Size = new Size(xLeftSideWidth, hLine);
                p.X += (cellOperand.Width + 2);

                // Per-operand monitoring value; unlike the flow-control column this one appears
                // whether or not flow control is on, and only its style depends on it.
                if (_bInOnlineView && !_bOutCommented)
                {
                    // The operand is first turned into its neutral string by the adapter, and the
                    // operand's id is passed along.
                    NWLMonitoringTextCell textValue = GetMonitoringTextCell(_adapter.GetNeutralString(stmt.Operand, stmt.Operand.OperandExpr), false, false, (stmt.Operand as INWLItem).Id);
                    if (textValue != null)
                    {
                        textValue.Attrs = _bFlowControlEnabled ? Attr.FlowControlBox : Attr.MonitoringBox;
                        textValue.Editable = false;
                        _containerCell.Cells.Add(textValue);
                        textValue.Size = new Size(nFLowCUWidth, hLine - 2);
                        textValue.Location = new System.Drawing.Point(p.X, p.Y );
                        textValue.Text = "?????";
                        textValue.Register(_monitor);
                    }
                    // As with the flow-control column, the width is reserved even when no
                    // monitoring cell was returned.
                    p.X += (nFLowCUWidth + 2);
                }

                // Address column, fixed at 60 wide and never editable; IOperand5 operands supply
                // TheAddress, others their Address.
                if (Options.Singleton.ShowSymbolAddress)
                {
                    NWLTextCell cellAddress = new NWLILTextCell();
                    cellAddress.Text = (stmt.Operand is IOperand5) ? (stmt.Operand as IOperand5).TheAddress : stmt.Operand.Address;
                    // The address, symbol comment and operand comment cells all carry the
                    // operand's id, each combined with a different sub-position value so they can
                    // be told apart.
                    cellAddress.Tag = NWLElementPosition.Combine((stmt.Operand as INWLItem).Id, 0x900000000000L);
                    cellAddress.IsILLine = true;
                    cellAddress.Attrs = Attr.ILComment;
                    cellAddress.Editable = false;
                    cellAddress.Alignment = StringAlignment.Near;
                    cellAddress.Location = p;
                    _containerCell.Cells.Add(cellAddress);
                    cellAddress.Size = new Size(60, hLine);
                    p.X += (cellAddress.Width + 2);
                }

                // rest of the line
                int xWidth = xWindowWidth - p.X;
                // When both comment columns are shown they split what is left of the window:
                // window 1000 and p.X 600 leave 400, giving (400 - 2) / 2 = 199 each.
                if( Options.Singleton.ShowSymbolComment && Options.Singleton.ShowOperandComment)
                {
                    xWidth = (xWidth - 2)/2;
                }
                // A lone comment column takes the whole remaining width, which can be zero or
                // negative if the earlier columns already reach the window edge.
                if( Options.Singleton.ShowSymbolComment)
                {
                    NWLTextCell cellSymbolComment = new NWLILTextCell();
                    cellSymbolComment.Text = (stmt.Operand is IOperand5) ? (stmt.Operand as IOperand5).TheSymbolComment : stmt.Operand.SymbolComment;
                    cellSymbolComment.Tag = NWLElementPosition.Combine((stmt.Operand as INWLItem).Id, 0x800000000000L);
                    cellSymbolComment.IsILLine = true;
                    cellSymbolComment.Attrs = Attr.ILComment;
                    cellSymbolComment.Editable = false;
                    cellSymbolComment.Alignment = StringAlignment.Near;
                    cellSymbolComment.Location = p;
                    _containerCell.Cells.Add(cellSymbolComment);
                    cellSymbolComment.Size = new Size(xWidth, hLine);
                    p.X += (cellSymbolComment.Width + 2);
                }
                // The operand comment, unlike the symbol comment, is editable under the same
                // offline and read-only rule as the IL cells.
                if(Options.Singleton.ShowOperandComment)
                {
                    NWLTextCell cellComment = new NWLILTextCell();
                    TextCellContext context = null;
                    if (_contexts != null)
                    {
                        context = _contexts.Create(ContextType.Empty);
                        cellComment.SetContext(context);
                    }
                    cellComment.Text = stmt.Operand.Comment;
                    cellComment.Tag = NWLElementPosition.Combine((stmt.Operand as INWLItem).Id, 0x700000000000L);
                    cellComment.IsILLine = true;
                    cellComment.Attrs = Attr.ILComment;
                    cellComment.Editable = (!_bInOnlineView && !_bReadOnly);
                    cellComment.TextChanged += _ehHelper.TextChangedHandler;
                    cellComment.Alignment = StringAlignment.Near;
                    cellComment.Location = p;
                    _containerCell.Cells.Add(cellComment);
                    cellComment.Size = new Size(xWidth, hLine);
                    p.X += (cellComment.Width + 2);
                }
                // Next row starts one IL row height plus a 2 gap lower.
                p.Y += (hLine + 2);


            }
        }

        /// <summary>
        /// Returns the IL snippet text for one line of _inwil, or an empty string when the helper
        /// cannot be created or fails.
        /// </summary>
        private string GetILLineSnippet(int iLineNum)
        {
            string snippet = String.Empty;
            try
            {

                ISnippet6 isnippet = APEnvironment.CreateSnippetHelper();
                Debug.Assert(isnippet != null);


                // The helper is created as ISnippet6 but called through ISnippet5; any exception,
                // including a failed cast, is swallowed by the catch below and leaves the empty
                // string.
                snippet = (isnippet as ISnippet5).GetSnippetIL(_inwil, iLineNum, false, true, false);
            }
            catch
            {
                // nop
            }
            // Callers only test the result with StartsWith, so an empty string means no id.
            return snippet;
        }
        #region construktors for non-graphical paint (for regressiontest)
        /// <summary>
        /// Sets up full painting state for a box tree: layout heights, legacy branches, online and
        /// monitoring state, branches, selection and pin groups, plus a type provider bound to the
        /// project and object. It does not set _inwil.
        /// </summary>
        public BoxTreePainter(IAdapter adapter, GfxCell gfxBox, int nProjectHandle, Guid guidObject, INWLImplementationObject implObj, IBoxTree ibt, MetricsHelper metrics, EventsHandlerHelper ehHelper, LList<LegacyBranchCellsInfo> legacyBranchCellsInfo,
          NWLDisplayMode dm, OnlineState onlineState, bool bInOnlineView, bool bFlowControlEnabled, MonitoringHelper monitor, OnlineValuesTable ovTable, TextContextFactory contexts, 
          string stActionName, INWLOnlineValue onlinePowerRail, LDictionary<int, BranchInformation> branches, SubNetworkInfo sni,
          Hashtable table, NWLCurrentSelection startPoint, bool bAllowBranchEnd, bool bInitialSubnetwork, bool bPrint, bool bReadOnly, bool bOutCommented, LDictionary<long, BoxPinGroups> pinGroupsOfObject)
        {
            _adapter = adapter;
            _containerCell = gfxBox;

            _ibt = ibt;
            _implObj = implObj;
            _guidObject = guidObject;
            _nProjectHandle = nProjectHandle;
            _metrics = metrics;
            _hText = metrics.TextHeight;
            _hStd = metrics.StandardHeight;
            _hStd2 = metrics.StandardHeight / 2;
            _hVarComment = metrics.VariableOperandHeight;
            _hFlowComment = metrics.OtherOperandHeight;
            _hMaxOperand = metrics.MaxOperandHeight;
            // With a one-unit spacer, _hStep is comment plus maximum operand height plus 1, and
            // the formation spacer is _hStd + 1.
            _hSpacer = 1;
            _hStep = _hVarComment + _hMaxOperand + _hSpacer;
            _hFormationSpacer = _hStd + _hSpacer;

            // The ladder step adds one more standard height: comment 15, operand 40, _hStd 20 give
            // _hStep 56 and _hStepLD 76.
            _hLD = _hStd;
            _hStepLD = _hVarComment + _hMaxOperand + _hLD + _hSpacer;

            // Same odd-rounding of connector sizes as in the first constructor.
            _iConnectorHeight = _hStd + ((_hStd - 1) % 2) - 4;
            _iConnectorWidth = _hStd2 + ((_hStd2 - 1) % 2);
            _iNetworkLabelWidth = 4 * _hStd;
            // Replaces both readonly defaults so comment widths scale with the standard height
            // instead of the initializer values.
            DEFAULT_LEGACY_COMMENT_WIDTH = _iNetworkLabelWidth;
            DEFAULT_COMMENT_WIDTH = (int)(DEFAULT_LEGACY_COMMENT_WIDTH * 2.08);
            _rect = Rectangle.Empty;
            _bTopLevel = true;
            _font = Attr.FontNetwork;
            _ehHelper = ehHelper;
            // The LD display mode always uses straight connections, whatever the option
            // says.
            _bStraightConnections = Options.Singleton.DisplayStraightConnections ||
                dm == NWLDisplayMode.LD;
            _legacyBranchCellsInfo = legacyBranchCellsInfo;
            // Without legacy branch info _stLegacyBranches stays null rather than empty.
            if (legacyBranchCellsInfo != null)
            {
                _stLegacyBranches = new string[_legacyBranchCellsInfo.Count];
                for (int i = 0; i < _legacyBranchCellsInfo.Count; i++)
                {
                    _stLegacyBranches[i] = _legacyBranchCellsInfo[i]._stName;
                }
            }
            _dm = dm;
            _onlineState = onlineState;
            _bInOnlineView = bInOnlineView;
            _bFlowControlEnabled = bFlowControlEnabled;
            _monitor = monitor;
            _ovTable = ovTable;
            _contexts = contexts;
            _iFixedOperandWidth = -1;
            // With fixed operands the width here ends up as the measured width of OperandWidth
            // zeros in operand attributes, not the half-height formula of the first constructor.
            if (Options.Singleton.FixedSizeOperand)
            {
                Size szOperand = _metrics.GetSize(new String('0', Options.Singleton.OperandWidth), Attr.Operand);
                _iFixedOperandWidth = (Options.Singleton.OperandWidth * _hStd) / 2;
                _iFixedOperandWidth = szOperand.Width;
            }
            _bInLadder = false;
            _bNoBoxDrop = false;
            _bFirstAnd = true;
            _stActionName = stActionName;
            _onlinePowerRail = onlinePowerRail;
            // Predecessor and power rail start as the same online value.
            _onlinePredecessor = onlinePowerRail;
            _branches = branches;
            _sni = sni;
            _table = table;
            _startPoint = startPoint;
            _bAllowBranchEnd = bAllowBranchEnd;
            _bInitialSubnetwork = bInitialSubnetwork;
            _bPrint = bPrint;
            _bReadOnly = bReadOnly;
            _bOutCommented = bOutCommented;
            // _bNewSemantics is only ever set to true here; otherwise it keeps its default false.
            if (Common.NewSemantics)
            {
                _bNewSemantics = true;
            }
            // The type provider is initialized with the same project handle and object guid stored
            // above.
            _typeProvider = APEnvironment.CreateTypeProvider();
            _typeProvider.Initialize(nProjectHandle, guidObject);

            _pinGroupsOfObject = pinGroupsOfObject;

            // The OEM value is read only when the key exists, so a missing entry keeps the field
            // false.
            if (APEnvironment.Engine.OEMCustomization.HasValue("NWL", "AlwaysSingleBranchLines"))
                _bAlwaysSingleBranchLine = APEnvironment.Engine.OEMCustomization.GetBoolValue("NWL", "AlwaysSingleBranchLines");

        }

        /// <summary>
        /// Returns how many characters the widest value of ctype can need in the active display
        /// mode, plus 2 for the parentheses of a forced value. Classes not listed give 0 before
        /// that addition.
        /// </summary>
        private int GetMaxNumberOfChars(ICompiledType ctype, IOnlineVarRef onlineVarRef, IVarRef varRef, Guid onlineApplication)
        {
            int iMaxNumberOfChars = 0;

            TypeClass iClass = ctype.Class;
            // A REFERENCE_TO is sized by the type it refers to.
            if (iClass == TypeClass.REFERENCE_TO)
            {
                iClass = ctype.DeRefType.Class;
            }

            // The global display mode applies only when there is neither an online variable
            // reference nor an online application; otherwise the per-variable mode is asked for.
            DisplayMode displayMode = DisplayMode.decimal_signed;
            if (onlineVarRef == null && onlineApplication == Guid.Empty)
            {
                displayMode = ConverterTable.Singleton.GetGlobalDisplayMode();
            }
            else
            {
                displayMode = ConverterTable.Singleton.GetDisplayMode(onlineVarRef, onlineApplication);
            }

            switch (iClass)
            {
                // Each case counts the length of a sample of the longest text: BOOL reserves
                // "FALSE " (6), a DINT in hex "16#FFFFFFFF" (11), in decimal "-2147483647" (11);
                // binary and hex come from the mode, any other mode falls to the decimal width.
                case TypeClass.BOOL:
                case TypeClass.BIT:
                    iMaxNumberOfChars = ("FALSE ").Length;
                    break;
                case TypeClass.BYTE:
                case TypeClass.USINT:
                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#11111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("255").Length;
                            break;
                    }
                    break;
                case TypeClass.DATE:
                    iMaxNumberOfChars = ("D#2004-08-13").Length;
                    break;
                case TypeClass.DATE_AND_TIME:
                    iMaxNumberOfChars = ("DT#2004-08-13-10:34:57.999").Length;
                    break;
                case TypeClass.DWORD:
                case TypeClass.DINT:
                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#11111111111111111111111111111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FFFFFFFF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("-2147483647").Length;
                            break;
                    }
                    break;
                // Strings and, with two quotes and a space added, CHAR/WCHAR use the configured
                // monitoring string length instead of a type bound.
                case TypeClass.STRING:
                    iMaxNumberOfChars = Options.Singleton.MonitoringStringLength;
                    break;
                case TypeClass.INT:
                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#1111111111111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FFFF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("-32767").Length;
                            break;
                    }
                    break;
                case TypeClass.LWORD:
                case TypeClass.LINT:

                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#1111111111111111111111111111111111111111111111111111111111111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FFFFFFFFFFFFFFFF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("-18446744073709551615").Length;
                            break;
                    }
                    break;
                case TypeClass.REAL:
                case TypeClass.LREAL:
                    // Floats get the configured precision plus 8 characters for sign, point,
                    // exponent and space: precision 6 gives 14.
                    iMaxNumberOfChars = Options.Singleton.MonitoringFloatPrecision + ("-.E-308 ").Length;
                    break;
                case TypeClass.POINTER:
                case TypeClass.REFERENCE:
                    // Pointers and references reserve "16#" plus two hex digits per byte of the
                    // application's pointer size, e.g. 8 bytes give 3 + 16 = 19; without an
                    // application guid the 64-bit width 19 is used.
                    if (varRef.ApplicationGuid != Guid.Empty)
                    {
                        iMaxNumberOfChars = ("16#").Length + (((ILanguageModelManager25)APEnvironment.LanguageModelMgr).CalculatePointerSize(varRef.ApplicationGuid) * 2);
                    }
                    else
                    {
                        iMaxNumberOfChars = ("16#FFFFFFFFFFFFFFFF").Length;
                    }
                    break;
                case TypeClass.METHOD_REFERENCE:
                    iMaxNumberOfChars = ("16#FFFFFFFF").Length;
                    break;
                case TypeClass.SINT:
                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#11111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("-127").Length;
                            break;
                    }
                    break;
                case TypeClass.CHAR:
                case TypeClass.WCHAR:
                    iMaxNumberOfChars = (Options.Singleton.MonitoringStringLength + ("'' ").Length);
                    break;
                case TypeClass.TIME:
                    iMaxNumberOfChars = ("T#4h60m60s999ms").Length;
                    break;
                case TypeClass.LTIME:
                    iMaxNumberOfChars = ("LTIME#1000d15h23m12s34ms2us44ns").Length;
                    break;
                case TypeClass.TIME_OF_DAY:
                    iMaxNumberOfChars = ("TOD#23:59:59.999").Length;
                    break;
                case TypeClass.UDINT:
                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#11111111111111111111111111111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FFFFFFFF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("4294967295").Length;
                            break;
                    }
                    break;
                case TypeClass.WORD:
                case TypeClass.UINT:
                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#1111111111111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FFFF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("65535").Length;
                            break;
                    }
                    break;
                case TypeClass.ULINT:
                    switch (displayMode)
                    {
                        case DisplayMode.binary:
                            iMaxNumberOfChars = ("2#1111111111111111111111111111111111111111111111111111111111111111").Length;
                            break;
                        case DisplayMode.hex:
                            iMaxNumberOfChars = ("16#FFFFFFFFFFFFFFFF").Length;
                            break;
                        case DisplayMode.decimal_signed:
                        default:
                            iMaxNumberOfChars = ("18446744073709551615").Length;
                            break;
                    }
                    break;
            }

            // Forcing is checked on both references: a forced DINT in hex gives 11 + 2 = 13.
            if (((onlineVarRef != null) && onlineVarRef.Forced) ||
                ((varRef != null) && varRef.GetFlag(VarRefFlag.Forced)))
            {
                iMaxNumberOfChars += 2; // '(' + ')'
            }

            return iMaxNumberOfChars;
        }

        /// <summary>
        /// Builds a monitoring text cell for an operand at lPosition, or returns null when not
        /// online, when flow control is on, when no variable reference is found, or when the
        /// reference is flagged as not worth showing. The cell's width covers
        /// nNumberOfRemainingChars plus the type's widest value.
        /// </summary>
        private NWLComplexMonitoringTextCell GetComplexMonitoringTextCell(string stOperand, long lPosition, int nNumberOfRemainingChars)
        {
            NWLComplexMonitoringTextCell textCell = null;
            // Complex monitoring cells are made only in plain online view; with flow control
            // enabled the method returns null at once.
            if (_bInOnlineView && !_bFlowControlEnabled)
            {
                IVarRef varRef = Common.GetVarRef(_onlineState, stOperand, lPosition, _nProjectHandle, _guidObject,false);
                if (varRef != null)
                {
                    // Under the outer check flow control is off, so a watch expression of
                    // non-pointer type always returns null here.
                    if (varRef.GetFlag(VarRefFlag.Watch_expression) && varRef.WatchExpression.Type.Class != TypeClass.POINTER)
                    {
                        if(!_bFlowControlEnabled || !varRef.GetFlag(VarRefFlag.ValueInvalid_Module))
                            return null;
                    }
                    // A disabled reference with no value is skipped unless it is disabled because
                    // its instance or its symbols are missing.
                    if (varRef.GetFlag(VarRefFlag.Disabled_No_Value))
                    {
                        if (!varRef.GetFlag(VarRefFlag.Disabled_Instance_Missing) && !varRef.GetFlag(VarRefFlag.Disabled_Symbols_Missing))
                            return null;
                    }
                    // A null online reference also leaves the result null.
                    IOnlineVarRef onlineVarRef = Common.GetOnlineVarRef(varRef);
                    if (onlineVarRef != null)
                    {
                        // Monitoring is suspended on the online reference before it is wrapped in
                        // the online value the cell shows.
                        onlineVarRef.SuspendMonitoring();
                        INWLOnlineValue onlineValue = new NWLVarRefOnlineValue(varRef, onlineVarRef);

                        textCell = new NWLComplexMonitoringTextCell(onlineValue);
                        textCell.Attrs = Attr.MonitoringBox;
                        textCell.Editable = false;

                        int iNumberOfChars = 1;

                        // Width in characters: remaining chars plus the type's widest value plus
                        // 4, e.g. 5 + 11 (DINT decimal) + 4 = 20.
                        iNumberOfChars = nNumberOfRemainingChars + GetMaxNumberOfChars(onlineVarRef.Expression.Type, onlineVarRef, varRef, _onlineState.OnlineApplication) + 4;

                        // A forced variable marks the cell as constant.
                        if (varRef.GetFlag(VarRefFlag.Forced))
                        {
                            textCell.Constant = true;
                        }

                        // The text is a string of zeros of that length, so measuring it gives the
                        // width the widest value needs.
                        textCell.Text = new String('0', iNumberOfChars);

                        // The measured size is kept as SizeOriginal and applied as the current
                        // size, both using operand attributes.
                        textCell.SizeOriginal = _metrics.GetSize(textCell.Text, Attr.Operand);
                        textCell.Size = textCell.SizeOriginal;

                        textCell.Online = onlineValue;
                    }
                }
            }
            return textCell;
        }
        #endregion
            #endregion
        }
    }
