/*
 * Builds the on-screen or printed cell layout of one network. Paint drives every step. It first
 * stacks the header text cells (title, comment, label) and sets the pen position _p below them. It
 * then either hands IL networks to a BoxTreePainter, or measures operand heights, paints every
 * subnetwork tree with a BoxTreePainter and positions the subnetworks along their branches.
 * Afterwards it sets the network height, adds the LD power rail and, when printing, pads and
 * shifts cells at page boundaries. In LD mode it also adds navigation connectors and marks the
 * start point and the possible end points. All steps share _networkCell.Cells, the per-subnetwork
 * index ranges kept in _snis, and the id-to-cell map _table that the tree painters fill and the
 * later steps read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using PELTELOR.ElreVia;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Document;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Network painter.
	/// </summary>
	class NetworkPainter
	{

    #region Types

    /// <summary>
    /// Holds one end of a page-break mark inside a comment text: the x position of the label, the
    /// text cell that receives it, and its direction. PageBreaks collects these in pairs and later
    /// turns both ends of a pair into labels that carry the same number.
    /// </summary>
    class TmpTextBreak
    {
      internal int X { get; private set; }
      internal NWLTextCell Cell { get; private set; }
      internal Boolean LeftToRight { get; private set; }

      internal TmpTextBreak(int nX, NWLTextCell cell, bool bLeftToRight)
      {
        X = nX;
        Cell = cell;
        LeftToRight = bLeftToRight;
      }
    }

    #endregion // Types

    #region Private attributes

    private IAdapter _adapter;
    private OnlineState _onlineState;
    private bool _bInOnlineMode;
    private MetricsHelper _metrics;
    private EventsHandlerHelper _ehHelper;
    private TextContextFactory _contexts;
    private MonitoringHelper _monitor;
    /// <summary>
    /// Container that receives every cell created here. Its Cells collection is the shared output
    /// of all steps, and its Width, Height, ReadOnly and HiddenInsertion are set along the way.
    /// </summary>
    private NWLNetworkCell _networkCell;
    private INetwork _inw;
    private NWLDisplayMode _dmGlobalMode;
    /// <summary>
    /// Pen position for the tree area. DrawNetworkHeader places it below the header, and
    /// SetOperandHeight moves it down by the operand comment height and, in LD, right by one
    /// standard height. DrawILNetwork and LayoutAllSubnetworks start from it.
    /// </summary>
    private Point _p;
    /// <summary>
    /// Set only in Paint, for online non-print LD or FBD networks that are not IL and not commented
    /// out. It is passed to every BoxTreePainter and to the power rail cell.
    /// </summary>
    private INWLOnlineValue _onlinePowerRail;
    private int _nProjectHandle;
    private Guid _guidObject;
    private bool _bFlowControlEnabled;
    /// <summary>
    /// Available width. PageBreaks uses it as the page width, LayoutSubnetwork as the right edge
    /// for right-aligned cell sets, and ProcessCluster to derive its wrap limit.
    /// </summary>
    private int _xWindowWidth;
    /// <summary>
    /// Standard row height from the metrics. It is the base unit for margins, gaps, connector sizes
    /// and the thresholds used throughout.
    /// </summary>
    private int _hStd;
    /// <summary>
    /// Operand area heights computed by SetOperandHeight and copied into the metrics before each
    /// tree is painted. Variable operands also count symbol comment and address rows; flow operands
    /// count only the operand comment.
    /// </summary>
    private int _hVarComment;
    private int _hFlowComment;
    private int _hMaxOperand;
    private string _stActionName;
    private bool _bPrint;
    private bool _bReadOnly;
    private bool _bLineBreaksEnabled;
    private int _yTreeTop;
    /// <summary>
    /// Maps a branch index to its source and destination subnetworks. It stays null when neither
    /// the branch explorer nor the legacy explorer reports branches, and LayoutAllSubnetworks then
    /// stacks the subnetworks plainly.
    /// </summary>
    private LDictionary<int, BranchInformation> _branches;
    /// <summary>
    /// One entry per network item index. Entries stay null where GetTree returned null, so the
    /// loops that read them check for null.
    /// </summary>
    private SubNetworkInfo[] _snis;
    /// <summary>
    /// Set by LayoutSubnetwork per subnetwork index, so that LayoutAllSubnetworks can stack the
    /// subnetworks that were not reached through branches below the rest.
    /// </summary>
    private bool[] _subnetworkLayouted;
    /// <summary>
    /// Running layout cursor for subnetworks. LayoutDestinations saves and restores the x value,
    /// and leaves the y value one standard height below the lowest destination it placed.
    /// </summary>
    private int _xOffset;
    private int _yOffset;
    /// <summary>
    /// Branch connector sizes derived once in the constructor from the standard height.
    /// </summary>
    private int _iConnectorHeight;
    private int _iConnectorWidth;
    /// <summary>
    /// Output-side cell of the subnetwork placed last. LayoutDestinations links the first branch
    /// connector of the following branch to it horizontally.
    /// </summary>
    private GfxCell _cellLastSubnetwork;
    private OnlineValuesTable _ovTable;
    /// <summary>
    /// Id-to-cell map filled by every BoxTreePainter. NavigationsCellCreator and DrawStartPoint
    /// look cells up in it by item id.
    /// </summary>
    private Hashtable _table;
    private NWLCurrentSelection _startPoint;
    private bool _bStartPointMarked;
    /// <summary>
    /// Pin groups per box, keyed by box id. It may be null, and NavigationsCellCreator then builds
    /// one main pin group per box.
    /// </summary>
    private LDictionary<long, BoxPinGroups> _pinGroupsOfObject;

    /// <summary>
    /// Compared with a box's CallType in DrawBoxedNetwork. On a match, with flow control enabled
    /// and no monitoring cell yet, an auxiliary monitoring cell is added.
    /// </summary>
    private const PELTELOR.ElreVia.Core.LanguageModel.Operator FLOW_CONTROL_CALLTYPE = (PELTELOR.ElreVia.Core.LanguageModel.Operator)60;

    #endregion // Private attributes

		#region Constructor(s)

		/// <summary>
		/// Stores the painting context. Nothing is drawn until Paint is called. The page-break
		/// index passed in is the first label number and can be read back through PageBreakIndex
		/// afterwards.
		/// </summary>
		public NetworkPainter(
      IAdapter adapter,
      NWLNetworkCell boxNetwork, 
      int         nProjectHandle,
      Guid        guidObject,
			INetwork    inw, 
      NWLDisplayMode dmGlobalMode,
			NWLCurrentSelection startPoint, 
      MetricsHelper       metrics, 
      EventsHandlerHelper ehHelper, 
      TextContextFactory  context, 
			MonitoringHelper    monitor,
      OnlineValuesTable   ovTable,
      bool        bFlowControlEnabled,
      int         xWindowWidth,
			bool        bPrint,
			bool        bReadOnly,
      bool        bLineBreaksEnabled,
			string      stActionName,
			int         nPageBreakIndex,
      LDictionary<long, BoxPinGroups> pinGroupsOfObject
      )
		{
			_adapter      = adapter;
			_networkCell  = boxNetwork;
			_nProjectHandle = nProjectHandle;
			_guidObject   = guidObject;
			_inw          = inw;
			_dmGlobalMode = dmGlobalMode;
			_metrics      = metrics;
			_ehHelper     = ehHelper;
			_contexts     = context;
			_monitor      = monitor;
      _ovTable      = ovTable;
			_xWindowWidth = xWindowWidth;
      _bFlowControlEnabled = bFlowControlEnabled;
			_bPrint       = bPrint;
			_bReadOnly    = bReadOnly;
			_bLineBreaksEnabled = bLineBreaksEnabled;
			_hStd         = metrics.StandardHeight;
      _stActionName = stActionName;

			int wStd      = _hStd / 2;
			// Adding (n - 1) % 2 turns an even size into the next odd one. With _hStd 20: height
			// 20 + 1 - 4 = 17, and wStd 10 gives width 10 + 1 = 11. With _hStd 21 the height is
			// also 21 + 0 - 4 = 17.
			_iConnectorHeight = _hStd + (_hStd - 1) % 2 - 4;
			_iConnectorWidth  = wStd + (wStd - 1) % 2;

			_nPageBreakIndex = nPageBreakIndex;

			// Clears the network cell's neighbour and navigation links, so that only links set
			// during this paint exist when Paint falls back to NavigationFirstCell.
			_networkCell.RightCell = _networkCell.LeftCell = null;
			_networkCell.NavigationFirstCell = _networkCell.NavigationLastCell = null;

			_table = new Hashtable();

			_startPoint = startPoint;
			_bStartPointMarked = false;
      _pinGroupsOfObject = pinGroupsOfObject;
		}

		#endregion // Constructor(s)

		#region Public attributes

    /// <summary>
    /// Passed to every BoxTreePainter. It has to be set before Paint.
    /// </summary>
    public OnlineState OnlineState 
    {
      get { return _onlineState; }
      set { _onlineState = value; }
    }

    /// <summary>
    /// When true, header cells are not editable, navigation cells are skipped, no corruption
    /// warning cell is shown and online values are attached. It has to be set before Paint.
    /// </summary>
    public bool InOnlineView
    {
      get { return _bInOnlineMode; }
      set { _bInOnlineMode = value; }
    }

    public MetricsHelper Metrics
    {
      get { return _metrics; }
      set { _metrics = value; }
    }
    
    public NWLCurrentSelection StartPoint
    {
      get { return _startPoint; }
    }

	  #endregion // Public attributes

		#region Private helper methods

    /// <summary>
    /// Runs only when printing with fit method 0 and cut avoidance on, for non-IL networks. It
    /// visits page boundaries x = W, 2W, and so on. At each one it pads comment text that straddles
    /// x with spaces, computes one shift amount, and moves everything crossing or beyond x right by
    /// it. Zero-height connection cells are inserted to fill each gap. The loop ends at the first
    /// boundary that no narrow cell reaches. Afterwards connectors at oversized boxes are bridged
    /// and, if enabled, numbered page-break labels are added.
    /// </summary>
    private void PageBreaks()
    {
      GfxCellCollection cells = _networkCell.Cells;
      // Boxes at least W - 5 * _hStd wide that begin within the page ending at x. They are never
      // split or moved, and connectors touching their right edge are bridged at the end instead of
      // shifted.
      LList<NWLBoxCell> boxes = new LList<NWLBoxCell>();
      LList<AbstractNWLConnectorCell> startCells = new LList<AbstractNWLConnectorCell>();
      LList<NWLConnectionCell> endCells = new LList<NWLConnectionCell>();

      string stPageBreak = "         ";
      float fCharWidth;
      using (Font baseFont = new Font(Options.Singleton.Font, Options.Singleton.FontSize))
      {
        fCharWidth = _metrics.Graphics.MeasureString(stPageBreak, baseFont).Width;
      }
      int nCharCount = stPageBreak.Length;

      // Pairs of text-break marks waiting for a number. They are emptied when the labels are
      // created at the end.
      LList <Tuple<TmpTextBreak, TmpTextBreak>> labels = new LList<Tuple<TmpTextBreak, TmpTextBreak>>();
      // Number of no-delimiter breaks already inserted per text cell Tag. Later inserts into the
      // same cell use it to correct the character index for the spaces already added.
      LDictionary<object, int> textCounts = new LDictionary<object, int>();

      // There is no loop condition. The only exit is the break below, taken when nothing reaches
      // past the current boundary.
      for (int x = _xWindowWidth; ; x += _xWindowWidth)
      {
        int iMaxTextOffset = 0;
        int iMinOffsetEnLargmentTextBox = 0;
        bool bPageBreakIsNeeded = false;

        //splitting objects end here
        for (int i = 0; i < cells.Count; i++)
        {
          GfxCell cell = cells[i];
          if (cell is NWLTextCell)
            continue; //was processed in another loop
          // With W 800 and _hStd 20 the threshold is 700. Cells that wide count as unsplittable,
          // and only their trailing comment text can demand a break.
          if (cell.Width >= _xWindowWidth - 5 * _hStd)
          {
            if (cell is NWLBoxCell)
            {
              if (cell.Left < x)
                if (x - cell.Left < _xWindowWidth)
                  boxes.Add(cell as NWLBoxCell);
            }
            else if (cell is GfxContainerCell && cell.Cells.Count > 0)
            {
              //get comment 
              NWLTextCell ctextCell = cell.Cells[cell.Cells.Count - 1] as NWLTextCell;
              // In a wide container only the last child is inspected, and only when it is a text
              // cell that starts before x and ends after it.
              if (ctextCell != null)
                if (ctextCell.AbsoluteBounds.Left < x)
                  if (ctextCell.AbsoluteBounds.Right > x)
                    bPageBreakIsNeeded = true;
            }
          }
          else if (cell.Right > x)
          {
            // Any narrow cell ending past x keeps the loop going, even one lying wholly on a later
            // page. For non-connection cells that start before x, the distance to x is kept as the
            // minimum shift. Example: a cell from 760 to 840 with x at 800 needs 40.
            bPageBreakIsNeeded = true;
            if (!(cell is NWLConnectionCell) && x - cell.Left > iMinOffsetEnLargmentTextBox)
              iMinOffsetEnLargmentTextBox = x - cell.Left;
          }
        }

        if (!bPageBreakIsNeeded)
        {
          break;
        }

        // Marks cells already moved or widened in this pass, so the final shift loop does not move
        // them a second time.
        bool[] toMove = new bool[cells.Count];
        for (int i = 0; i < cells.Count; i++)
          toMove[i] = false;

        // Pads each container's trailing comment text that straddles x, so the text after the
        // boundary is pushed onto the next page.
        for (int i = 0; i < cells.Count; i++)
        {
          GfxCell cell = cells[i];
          int iOffset = 0;
          if (cell is NWLTextCell)
            continue; //was processed in another loop
          if (!(cell is GfxContainerCell && cell.Cells.Count > 0))
            continue;
          NWLTextCell textCell = cell.Cells[cell.Cells.Count - 1] as NWLTextCell;
          if (textCell != null)
          {
            if (textCell.AbsoluteBounds.Left >= x)
              continue;
            if (textCell.AbsoluteBounds.Right <= x)
              continue;
            bPageBreakIsNeeded = true;
            int nCharTextIndex = 0;
            // The change handler is detached before the text is padded, so the inserted spaces do
            // not go through it.
            textCell.TextChanged -= _ehHelper.TextChangedHandler;

            int iCharIndexOfPageBreak = GetPageBreakCharIndex(x, textCell);
            // Searches backward from the break index over that many characters, which covers
            // indices 1 to the break index. A delimiter at index 0 is never found.
            int nLastIndexOfToken = textCell.Text.LastIndexOfAny(Common.TokenDelimiters, iCharIndexOfPageBreak, iCharIndexOfPageBreak);

            // A delimiter before the break: the following word is pushed past the boundary by
            // inserting spaces right after the delimiter.
            if (nLastIndexOfToken > 0 && nLastIndexOfToken < iCharIndexOfPageBreak)
            {
              // Example: delimiter at 10 and break index 14 give 1 + 3 spaces from the loop plus 3
              // more, so 7 spaces in all.
              stPageBreak = CreateStringBreakTextByDelimiter(textCell, x, nLastIndexOfToken, " ", iCharIndexOfPageBreak);
              nCharTextIndex = nLastIndexOfToken + 1;
              if (nCharTextIndex < 0 || nCharTextIndex >= textCell.Text.Length)
                continue;
              textCell.Text= textCell.Text.Insert(nLastIndexOfToken + 1, stPageBreak);
              // The padding's effect is the growth of the cell's preferred width over its current
              // width.
              iOffset = textCell.GetPreferredSize(_metrics.Graphics).Width - textCell.AbsoluteBounds.Width;

              // page break marks
              if (Options.Singleton.PrintMarkConnections)
              {
                // The left mark sits after the measured text up to the delimiter plus a fixed
                // distance, and the right mark just before the boundary.
                using (Font font = new Font(Options.Singleton.Font, Options.Singleton.FontSize))
                {
                  SizeF textSize = _metrics.Graphics.MeasureString(textCell.Text.Substring(0, nLastIndexOfToken), font);
                  TmpTextBreak tmpTextBreak1 = new TmpTextBreak(textCell.AbsoluteBounds.Left + (int)textSize.Width + 76, textCell, true);
                  TmpTextBreak tmpTextBreak2 = new TmpTextBreak(x - 15, textCell, false);
                  labels.Add(new Tuple<TmpTextBreak, TmpTextBreak>
                    (tmpTextBreak1, tmpTextBreak2));
                }
              }
            }
            else // no item to wrap to; break at maximum allowed length
            {
              // No usable delimiter: a fixed run of spaces is inserted near the break character
              // instead.
              stPageBreak = CreateStringBreakTextByPage(textCell, x, "         ", out iCharIndexOfPageBreak);
              int nCharIndex;
              int charCountOfText;
              if (textCounts.TryGetValue(textCell.Tag, out charCountOfText))
              {
                // Later breaks in the same cell subtract the number of earlier ones. Example with
                // break index 40: the second break inserts at 40 - 1 - 4 = 35 and the third at 40
                // - 2 - 4 = 34.
                nCharIndex = iCharIndexOfPageBreak - charCountOfText - stPageBreak.Length / 2;
                if (nCharIndex < 0 || nCharIndex >= textCell.Text.Length)
                  continue;
                charCountOfText++;
                textCell.Text = textCell.Text.Insert(nCharIndex, stPageBreak);
                textCounts[textCell.Tag] = charCountOfText;
              }
              else
              {
                // First break in this cell: with a break index of 40, the run goes in at 40 - 1 -
                // 4 = 35, so it starts a few characters before the boundary.
                nCharIndex = iCharIndexOfPageBreak - 1 - stPageBreak.Length / 2;
                if (nCharIndex < 0 || nCharIndex >= textCell.Text.Length)
                  continue;
                textCell.Text = textCell.Text.Insert(nCharIndex, "         ");
                textCounts[textCell.Tag] = 1;
              }
              iOffset = textCell.GetPreferredSize(_metrics.Graphics).Width - textCell.AbsoluteBounds.Width;

              // page break marks
              if (Options.Singleton.PrintMarkConnections)
              {
                TmpTextBreak tmpTextBreak1 = new TmpTextBreak(x, textCell, true);
                TmpTextBreak tmpTextBreak2 = new TmpTextBreak(x, textCell, false);
                labels.Add(new Tuple<TmpTextBreak, TmpTextBreak>(tmpTextBreak1, tmpTextBreak2));
              }
            }

            // The text cell, its container, the network cell and its control all grow by the same
            // amount. The container is marked so the shift loop leaves it in place.
            if (iOffset > 0)
            {
              iMaxTextOffset = Math.Max(iOffset, iMaxTextOffset);
              textCell.Width += iOffset;
              cell.Width += iOffset;
              _networkCell.Width += iOffset;
              _networkCell.Control.Width += iOffset;
              toMove[i] = true;
            }
          }
        }

        // Shift = distance needed by the widest straddling cell plus the larger of the largest
        // text growth and 4.5 standard heights. With _hStd 20, a needed 40 and no text growth give
        // 40 + 90 = 130; a text growth of 120 gives 160.
        if (iMaxTextOffset > 0 && iMaxTextOffset > (int)(4.5f * _hStd))
        {
          iMinOffsetEnLargmentTextBox += iMaxTextOffset;
        }
        else
          iMinOffsetEnLargmentTextBox += (int)(4.5f * _hStd);

        // Cells created during a pass are appended only after its loops, so indices into cells and
        // toMove stay aligned while iterating.
        LList<NWLConnectionCell> listInserted = new LList<NWLConnectionCell>();
        for (int i = 0; i < cells.Count; i++)
        {
          AbstractNWLConnectorCell con = cells[i] as AbstractNWLConnectorCell;
          if (con == null)
            continue;

          // A connector counts as attached to an oversized box when its mid-height lies strictly
          // inside the box and its left edge is within 2 pixels of the box's right edge.
          int y = (con.Top + con.Bottom) / 2;
          bool isolated = true;
          NWLBoxCell prev = null;
          for (int j = 0; j < boxes.Count; j++)
          {
            prev = boxes[j];
            if ((prev.Top < y) && (prev.Bottom > y) && (Math.Abs(con.Left - prev.Right) <= 2))
            {
              isolated = false;
              if (!con.NonMovable)
              {
                // Such connectors are marked non-movable and recorded once. Their partner is the
                // connection cell whose top or bottom lies at the same y and whose left edge is
                // within 2 pixels of the connector's right end. The partner may stay null.
                con.NonMovable = true;
                NWLConnectionCell midCon = null;
                for (int k = 0; k < cells.Count; k++)
                {
                  GfxCell c = cells[k];
                  if (c is NWLConnectionCell)
                    if (c.Top == y || c.Bottom == y)
                      if (Math.Abs(c.Left - con.Right) <= 2)
                      {
                        midCon = (NWLConnectionCell)c;
                        break;
                      }
                }
                startCells.Add(con);
                endCells.Add(midCon);
              }
            }
          }

          // A connector that crosses x gets a zero-height filler from its old left edge and is
          // moved right. One wholly beyond x is only moved.
          if (isolated)
          {
            if (con.Right > x)
            {
              if (con.Left < x)
              {
                NWLConnectionCell cellEndPage = new NWLConnectionCell();
                cellEndPage.Height = 0; cellEndPage.Width = iMinOffsetEnLargmentTextBox;
                cellEndPage.Location = new Point(con.Left, y);
                cellEndPage.Attrs = con.Attrs;
                listInserted.Add(cellEndPage);
              }
              con.Location = new Point(con.Left + iMinOffsetEnLargmentTextBox, con.Top);
            }
            else
            {
              // A connector left of x moves only when it leads into a box or container that
              // straddles x and is narrower than the oversized threshold.
              GfxCell prevcell = null;
              //boxes
              for (int j = 0; j < cells.Count; j++)
              {
                GfxCell c = cells[j];
                if (c is NWLBoxCell || c is GfxContainerCell)
                  if (c.Top < y && c.Bottom > y)
                    if (Math.Abs(con.Right - c.Left) <= 2)
                    {
                      prevcell = c;
                      break;
                    }
              }

              if (prevcell != null)
                if (prevcell.Left < x && prevcell.Right > x)
                  if (prevcell.Width < _xWindowWidth - 5 * _hStd)
                  {
                    NWLConnectionCell cellEndPage = new NWLConnectionCell();
                    cellEndPage.Height = 0; cellEndPage.Width = iMinOffsetEnLargmentTextBox;
                    cellEndPage.Location = new Point(con.Left, y);
                    cellEndPage.Attrs = con.Attrs;
                    listInserted.Add(cellEndPage);
                    con.Location = new Point(con.Left + iMinOffsetEnLargmentTextBox, con.Top);
                  }
            }
          }
        }

        // Final shift for the boundary. Connectors and text cells were handled above. Contacts and
        // connection cells that straddle x get special treatment, and every other cell ending past
        // x moves right.
        for (int i = 0; i < cells.Count; i++)
        {
          GfxCell cell = cells[i];
          if (cell is NWLBoxCell && cell.Left < x && cell.Width >= _xWindowWidth - 5 * _hStd)  // we don't need to split boxes that size exceeds the window
            continue;
          if (cell is AbstractNWLConnectorCell || cell is NWLTextCell)
            continue;
          if (cell.Right <= x)
            continue;
          // A contact straddling x leaves a filler line at its mid-height and moves right. So does
          // the first container lying within its horizontal span whose bottom is within 5 pixels
          // of the contact's top; that container is placed at the contact's new left edge.
          if (cell is NWLContactCell && cell.Left < x)
          {
            NWLConnectionCell cellEndPage = new NWLConnectionCell();
            cellEndPage.Height = 0; cellEndPage.Width = iMinOffsetEnLargmentTextBox;
            cellEndPage.Location = new Point(cell.Left, (cell.Top + cell.Bottom) / 2);
            cellEndPage.Attrs = Attr.Label;
            listInserted.Add(cellEndPage);
            for (int k = 0; k < cells.Count; k++)
              if (cells[k] is GfxContainerCell)
                if (cells[k].Left >= cell.Left && cells[k].Right <= cell.Right)
                  if (Math.Abs(cells[k].Bottom - cell.Top) <= 5)
                  {
                    cells[k].Location = new Point(cell.Left + iMinOffsetEnLargmentTextBox, cells[k].Top);
                    toMove[k] = true;
                    break;
                  }

            cell.Location = new Point(cell.Left + iMinOffsetEnLargmentTextBox, cell.Top);
          }
          else if (cell is NWLConnectionCell && cell.Left < x)
          {
            // A straddling connection cell is widened instead of moved. Its vertical line moves
            // with the shift only when the line lies past x.
            cell.Width = cell.Width + iMinOffsetEnLargmentTextBox;
            if (cell.Left + ((NWLConnectionCell)cell).VerticalLinePos > x)
              ((NWLConnectionCell)cell).VerticalLinePos += iMinOffsetEnLargmentTextBox;
          }
          else
          {
            if (!toMove[i])      // never move those cells twice
            {
              cell.Location = new Point(cell.Left + iMinOffsetEnLargmentTextBox, cell.Top);
            }
          }
        }

        for (int i = 0; i < listInserted.Count; i++)
          cells.Add(listInserted[i]);
      }

      // After all pages: a zero-height line labelled as such is drawn from each recorded connector
      // to its partner connection. Connectors without a partner get no line.
      LList<NWLConnectionCell> listLineperList = new LList<NWLConnectionCell>();
      for (int i = 0; i < startCells.Count; i++)
      {
        AbstractNWLConnectorCell startCell = startCells[i];
        NWLConnectionCell endCell = endCells[i];

        int y = (startCell.Top + startCell.Bottom) / 2;
        if (endCell != null)
        {
          NWLConnectionCell cellEndPage = new NWLConnectionCell();
          cellEndPage.Height = 0; cellEndPage.Width = endCell.Left - startCell.Right;
          cellEndPage.Location = new Point(startCell.Right, y);
          cellEndPage.Attrs = Attr.Label;
          listLineperList.Add(cellEndPage);
        }
      }
      for (int i = 0; i < listLineperList.Count; i++)
        cells.Add(listLineperList[i]);

      // Each connection crossing a boundary gets a three-digit label, for example 7 becomes "007".
      // Before that, waiting text-mark pairs whose first mark lies at or before the labelled
      // position are numbered first, so the numbers grow from left to right.
      if (Options.Singleton.PrintMarkConnections)
      {
        GfxCellCollection gfxCellCollection = _networkCell.Cells;

        for (int i = 0; i < gfxCellCollection.Count; i++)
        {
          GfxCell gfxCell = gfxCellCollection[i];

          if (gfxCell is NWLConnectionCell)
          {
            // The crossing test starts 2 * _hStd before each page edge, and the label itself is
            // placed at the page edge.
            int PageBreakLeft = _xWindowWidth - 2 * _hStd;
            while (PageBreakLeft < gfxCell.Right)
            {
              if (gfxCell.Left < PageBreakLeft && gfxCell.Right > PageBreakLeft
                 && (gfxCell is NWLConnectionCell))
              {
                int iCrossingLeftPageBreak = PageBreakLeft + 2 * _hStd;
                if (labels.Count > 0)
                {
                  int m = labels.Count;
                  // Iterates from the end, so removing a pair does not shift the pairs still to be
                  // visited.
                  while (m-- > 0)
                  {
                    Tuple<TmpTextBreak, TmpTextBreak> textBreakPair = labels[m];
                    if (textBreakPair.Item1.X <= iCrossingLeftPageBreak)
                    {
                      textBreakPair.Item1.Cell.AddPageBreakLabel(new PageBreakLabel(_nPageBreakIndex.ToString("D3"), textBreakPair.Item1.X, textBreakPair.Item1.LeftToRight));
                      textBreakPair.Item2.Cell.AddPageBreakLabel(new PageBreakLabel(_nPageBreakIndex.ToString("D3"), textBreakPair.Item2.X, textBreakPair.Item2.LeftToRight));
                      labels.Remove(textBreakPair);
                      _nPageBreakIndex++;
                    }
                  }
                }
                ((NWLConnectionCell)gfxCell).AddPageBreakLabel(new PageBreakLabel(_nPageBreakIndex.ToString("D3"), PageBreakLeft + 2 * _hStd, false));
                _nPageBreakIndex++;
              }
              PageBreakLeft += _xWindowWidth;
            }
          }
        }
        if (labels.Count > 0)
        {
          // Pairs that no connection passed are numbered last, ordered by their first mark's x.
          foreach (Tuple<TmpTextBreak, TmpTextBreak> textBreakPair in labels.OrderBy(p => p.Item1.X))
          {
            textBreakPair.Item1.Cell.AddPageBreakLabel(new PageBreakLabel(_nPageBreakIndex.ToString("D3"), textBreakPair.Item1.X, textBreakPair.Item1.LeftToRight));
            textBreakPair.Item2.Cell.AddPageBreakLabel(new PageBreakLabel(_nPageBreakIndex.ToString("D3"), textBreakPair.Item2.X, textBreakPair.Item2.LeftToRight));
            _nPageBreakIndex++;
          }
          labels.Clear();
        }
      }
    }

    /// <summary>
    /// Moves connection cells, then other connector cells, then containers and text cells to the
    /// end of the collection, in that order. Cells of none of these types keep their relative order
    /// at the front.
    /// </summary>
    private void BringOperatorsToFront()
    {
      GfxCellCollection cells = _networkCell.Cells;

      LList<GfxCell> list = cells.Where(p => p is NWLConnectionCell).ToLList();
      list.AddRange(cells.Where(p => p is AbstractNWLConnectorCell));
      list.AddRange(cells.Where(p => p is GfxContainerCell || p is NWLTextCell));

      for (int i = 0; i < list.Count; i++)
      {
        // The list was built before any removal, so each cell is found again by reference. A cell
        // that is missing is skipped.
        int x = cells.IndexOf(list[i]);
        if (x > -1)
        {
          cells.RemoveAt(x);
          cells.Add(list[i]);
        }
      }
    }

		/// <summary>
		/// Creates the optional title and comment cells and the label cell, stacked downward from y
		/// = 1 in the column right of the network label area. It sets _networkHeaderBounds to their
		/// union and places _p below the header. Each cell links back to the network cell, and the
		/// first one becomes the network's RightCell.
		/// </summary>
		private void DrawNetworkHeader()
		{
			_hVarComment    = _metrics.StandardHeight;
			_hFlowComment   = _metrics.StandardHeight;
      _networkHeaderBounds = Rectangle.Empty;

			// Column start = label width + decoration + half a standard height. The width is what
			// remains of the window minus one standard height.
			int x  = _metrics.NetworkLabelWidth + NWLNetworkCell.DECORATION_SIZE + _hStd / 2;
			int cx = _xWindowWidth - x - _hStd;
      if (cx == 0)
      {
        cx = 1; // Interaction with TextCell: Size(Nw width, 0) can only be set when _iLineCount becomes 0...
      }

			int     nextY     = 1; // For ...Cells this is the yTop-coordinate
			GfxCell lastCell  = null;

			if (Options.Singleton.ShowNetworkTitle)
			{
				NWLTextCell cell = new NWLTextCell();

        TextCellContext context = null;
				if (_contexts != null)
				{
					context = _contexts.Create(ContextType.Empty);
          cell.SetContext(context);
				}

				if (_inw.Title != null)
				{
					cell.Text = _inw.Title;
				}
				else
				{
					cell.Text = ""; 
				}

				// The tag combines the network id with the element kind. Edits reported through
				// TextChangedHandler are tied to the network and element by this tag.
				cell.Tag       = NWLElementPosition.Combine(_inw.Id, NWLElementPosition.NetworkTitle);
				cell.Attrs     = Attr.Title;
				// Header texts are editable only offline and when the painter is not read-only.
				cell.Editable  = !_bInOnlineMode && !_bReadOnly;
        cell.TextChanged += _ehHelper.TextChangedHandler;
				cell.Alignment = StringAlignment.Near;
				cell.MultiLine = true;
				cell.Location  = new Point(x, nextY);
				_networkCell.Cells.Add(cell);

				cell.LeftCell  = _networkCell;
				cell.RightCell = cell;

				if (lastCell == null)
				{
					_networkCell.RightCell = cell;
				}

				lastCell = cell;

				string[] astLines = cell.Text.Split(new string[] {"\r\n"}, StringSplitOptions.None);
				Rectangle r       = new Rectangle(x, 0, cx, 0);
				foreach (string line in astLines)
				{
					r.Offset(0, r.Height);
					Size s    = _metrics.GetSize(line, Attr.Title);
					int  iNum = (int)(s.Width / (double)(cx)) + 1;
					r.Height  = iNum * (_hStd - 1);  
				}

			  if (r.Height == 0)
			  {
			    r.Height += _hStd;
			  }

      	cell.Size  = new Size(cx, r.Bottom);
				// The title keeps a one-pixel gap to the next cell; the comment does not.
				nextY     += r.Bottom + 1;

        _networkHeaderBounds = _networkHeaderBounds.IsEmpty ? cell.Bounds : Rectangle.Union(_networkHeaderBounds, cell.Bounds);
			}
 
			if (Options.Singleton.ShowNetworkComment)
			{
				NWLTextCell cell = new NWLTextCell();

        TextCellContext context = null;
				if (_contexts != null)
				{
					context = _contexts.Create(ContextType.Empty);
          cell.SetContext(context);
				}

				if (_inw.Comment != null)
				{
					// Unlike the title, the comment is trimmed before display.
					cell.Text = _inw.Comment.Trim();
				}
				else
				{
					cell.Text = ""; 
				}

				cell.Tag       = NWLElementPosition.Combine(_inw.Id, NWLElementPosition.Comment);
				cell.Attrs     = Attr.Comment;
				cell.Editable  = !_bInOnlineMode && !_bReadOnly; 
        cell.TextChanged += _ehHelper.TextChangedHandler;
				cell.Alignment = StringAlignment.Near;
				cell.MultiLine = true;
				cell.Location  = new Point(x, nextY);
				_networkCell.Cells.Add(cell);

				cell.LeftCell  = _networkCell;
				cell.RightCell = cell;

				if (lastCell == null)
				{
					_networkCell.RightCell = cell;
				}

				// Vertical links let keyboard navigation move between the stacked header cells.
				BoxTreePainter.SetMutualVerticalNeighborLinks(cell,  lastCell as INeighborCells);
				lastCell  = cell;

				string[] astLines = cell.Text.Split(new string[] {"\r\n"}, StringSplitOptions.None);
				Rectangle r       = new Rectangle(x, 0, cx, 0);
				foreach (string line in astLines)
				{
					r.Offset(0, r.Height);
					Size s    = _metrics.GetSize(line, Attr.Comment);
					int  iNum = (int)(s.Width / (double)(cx)) + 1;
					r.Height  = iNum * (_hStd - 1);  
				}

			  if (r.Height == 0)
			  {
			    r.Height += _hStd;
			  }

      	cell.Size  = new Size(cx, r.Bottom);
				nextY     += r.Bottom; 

        _networkHeaderBounds = _networkHeaderBounds.IsEmpty ? cell.Bounds : Rectangle.Union(_networkHeaderBounds, cell.Bounds);
			}
 
			const int OPERATOR_HEIGHT = 1;
			
			int operatorWidth = 1;

			// The label sits one connector width lower. Its text gets a trailing colon unless it
			// ends with a closing brace after trimming, so "Start" shows as "Start:".
			if (string.IsNullOrEmpty(_inw.Label) == false)
			{ 
				nextY += _iConnectorWidth + 0;

				NWLTextCell cell = new NWLTextCell();

        LabelTextCellContext context = null;
				if (_contexts != null)
				{
          context = _contexts.Create(ContextType.Label) as LabelTextCellContext;
          // Label cells are shown without a help button.
          context._bNoHelpButton = true;
          cell.SetContext(context);
				}

				if (_inw.Label.Trim().EndsWith("}"))
				{
					cell.Text = _inw.Label;
				}
				else
				{
					cell.Text  = _inw.Label + ":";
				}
				
				cell.Tag       = NWLElementPosition.Combine(_inw.Id, NWLElementPosition.NetworkLabel);
				cell.Attrs     = Attr.Label;
				cell.Editable  = !_bInOnlineMode && !_bReadOnly;   
        cell.TextChanged += _ehHelper.TextChangedHandler;
				cell.Alignment = StringAlignment.Near;
				cell.Location  = new Point(x, nextY);
				_networkCell.Cells.Add(cell);

				cell.LeftCell  = _networkCell;
				cell.RightCell = cell;

				if (lastCell == null)
				{
					_networkCell.RightCell = cell;
				}

				BoxTreePainter.SetMutualVerticalNeighborLinks(cell, lastCell as INeighborCells);
				lastCell = cell;

				cell.Size   = _metrics.GetSize(cell);
  			operatorWidth += OPERATOR_HEIGHT;

        _networkHeaderBounds = _networkHeaderBounds.IsEmpty ? cell.Bounds : Rectangle.Union(_networkHeaderBounds, cell.Bounds);
			}

			// With no label, _p.Y = nextY + _hStd. A label raises the multiplier to 2. Example:
			// nextY 60 and _hStd 20 give 80 without a label.
			_p = new Point(_metrics.NetworkLabelWidth + NWLNetworkCell.DECORATION_SIZE, nextY + operatorWidth * _hStd);
		}

    /// <summary>
    /// Computes the operand comment heights and the operand height from the options, then moves _p
    /// below the comment area. In LD it also moves _p right to leave room for the power rail. It
    /// has to run after DrawNetworkHeader and before DrawBoxedNetwork, which copies these heights
    /// into the metrics.
    /// </summary>
    private void SetOperandHeight()
    {
      _hVarComment   = 0;
      _hFlowComment  = 0;

      if (Options.Singleton.ShowOperandComment) 
      {
        // Fixed-size operands reserve the measured height of the configured number of blank lines.
        // Otherwise each shown item takes one standard height.
        if (Options.Singleton.FixedSizeOperand) 
        {
          NWLTextCell cell = new NWLTextCell();
          string[] lines = new string[Options.Singleton.OperandCommentHeight];
          for (int j = 0; j < Options.Singleton.OperandCommentHeight; j++)
            lines[j] = " ";
          Size size = _metrics.GetSize(String.Join("\r\n", lines), Attr.Comment);
          _hVarComment  += size.Height;
          _hFlowComment += size.Height;
        }
        else
        {
          _hVarComment  += _hStd;
          _hFlowComment += _hStd;
        }
      }

      if (Options.Singleton.ShowSymbolComment) 
      {
        if (Options.Singleton.FixedSizeOperand) 
        {
          NWLTextCell cell = new NWLTextCell();

          string[] lines = new string[Options.Singleton.SymbolCommentHeight];
          for (int j = 0; j < Options.Singleton.SymbolCommentHeight; j++)
            lines[j] = " ";
          Size size = _metrics.GetSize(String.Join("\r\n", lines), Attr.Comment);
          _hVarComment += size.Height;
        }
        else
        {
          _hVarComment  += _hStd;
        }
      }

      // The symbol address row counts only toward variable operands.
      if (Options.Singleton.ShowSymbolAddress) 
      {
        _hVarComment  += _hStd;
      }
        
      // The operand itself is never lower than one standard height.
      if (Options.Singleton.FixedSizeOperand) 
      {
        NWLTextCell cell = new NWLTextCell();
        string[] lines = new string[Options.Singleton.OperandHeight];
        for (int j = 0; j < Options.Singleton.OperandHeight; j++)
          lines[j] = " ";
        Size size = _metrics.GetSize(String.Join("\r\n", lines), Attr.Operand);
        _hMaxOperand = Math.Max(size.Height, _hStd);
      }
      else
      {
        _hMaxOperand = _hStd;
      }

      // Example with operand and symbol comments not fixed, address shown and _hStd 20:
      // _hVarComment is 60, so _p.Y grows by 80.
      _p.Y += _hVarComment + _hStd;	// Offset for following operator ...

      _yTreeTop = _p.Y;

      if (_dmGlobalMode == NWLDisplayMode.LD)
      {
        // LD leaves room for the power rail on the left.
        _p.Offset(_hStd, 0);	// left margin (power rail)
      }
    }

		/// <summary>
		/// Paints every subnetwork tree with its own BoxTreePainter. For each it records in _snis
		/// the cell index range, branch indices and formation. It also checks the structure for
		/// legacy branches, trees standing alone inside branches and fragmented branches. On any of
		/// these it shows one warning cell and makes the network read-only, when offline.
		/// </summary>
		private void DrawBoxedNetwork(BranchExplorer branchExplorer)
		{
			_branches         = branchExplorer.Branches;
			var initialSubnw  = 0;

			if (_branches != null)
			{
				initialSubnw = branchExplorer.InitialSubnetwork;
			}

			// Floating subnetworks in a network with more than one item make it read-only at once.
			if (branchExplorer.FloatingSubnetworks != null && _inw.NetworkItemCount > 1)
			{
				_networkCell.ReadOnly = true;
			}

			var nbw          = _inw.NetworkItemCount;
			_snis            = new SubNetworkInfo[nbw];
			bool broken      = false;
      bool standaloneTreeInBranch = false;

      // A standalone tree inside a branch is any item after a floating subnetwork that is the
      // source of an input or output branch.
      if (_branches != null) 
      { 
        int[] floaters = branchExplorer.FloatingSubnetworks; 
        if (floaters != null)
				{
          foreach (int floater in floaters)
          {
            for (int i = floater + 1; i < nbw; i++)
            { 
              if (Common.GetInputBranchBySource(_branches, i) != null || Common.GetOutputBranchBySource(_branches, i) != null) 
              {
                standaloneTreeInBranch = true;
              }
            }
          }
        }
      }

			// One entry per item that has a split point. A non-empty list later produces the
			// legacy-branch warning, which takes precedence over the other two warnings.
			LList<LegacyBranchCellsInfo> branchInfosThatMustBeIgnored = new LList<LegacyBranchCellsInfo>();

			for (int index = 0; index < _inw.NetworkItemCount; index++)
			{
				IOperand output = _inw.GetSplitPoint(index);

				if (output != null)
				{
					LegacyBranchCellsInfo stbInfo = new LegacyBranchCellsInfo();
					stbInfo._stName = output.OperandExpr;

          // In online LD mode legacy branch entries carry a constant online value of 0.
          if (_bInOnlineMode && _dmGlobalMode == NWLDisplayMode.LD)
          {
            stbInfo.Online = new NWLConstantOnlineValue(0);
          }
          else
          {
            stbInfo.Online = null;
          }

					branchInfosThatMustBeIgnored.Add(stbInfo);
				}
			}

			// Legacy branch information is converted into _branches only when the branch explorer
			// reported none.
			LegacyBranchExplorer branchExplorer2 = new LegacyBranchExplorer(_inw);
			if (branchExplorer2.BranchInfo != null && _branches == null)
			{
				_branches       = new LDictionary<int, BranchInformation>();
       
        foreach (LegacyBranchInfo bi in branchExplorer2.BranchInfo)
				{
					BranchInformation branchInformation = new BranchInformation();
					LegacyBranchCellsInfo atbInfo       = new LegacyBranchCellsInfo();
                     
					branchInformation.Source = bi._iSourceSubnetwork;
          foreach (int destination in bi.Destinations)
          {
            branchInformation.AddDestinationNoCheck(destination);
          }

          _branches.Add(bi._index, branchInformation);

					atbInfo._stName = bi._stName;
				}
			}


			// Tree indices where GetTree returns null get no SubNetworkInfo, but their root paths
			// are still checked below.
			for (var i = 0; i < nbw; i++)
			{
				IBoxTree itree = _inw.GetTree(i);
        if (itree != null)
        {
          SubNetworkInfo sni = new SubNetworkInfo();
          sni.SubnetworkIndex = i;

          // HiddenInsertion is overwritten for each tree, so the last tree decides, unless more
          // than one item exists, in which case it is set to End after the loop.
          if (itree is IBoxTreeAssign)
          {
            _networkCell.HiddenInsertion = Pos.End;
          }
          else
          {
            _networkCell.HiddenInsertion = Pos.None;
          }

          // The metrics carry the operand heights into the BoxTreePainter, so SetOperandHeight
          // must already have run.
          _metrics.VariableOperandHeight = _hVarComment;
          _metrics.OtherOperandHeight = _hFlowComment;
          _metrics.MaxOperandHeight = _hMaxOperand;

          INWLImplementationObject implObj = null;
          if (_inw is INetwork2)
          {
            implObj = (_inw as INetwork2).ImplObj;
          }
          // The tree's cells occupy [_iStart, _iEnd) in the collection. Bounding boxes, moves and
          // RefineNetwork work on this range.
          sni._iStart = _networkCell.Cells.Count;

          // Reads the source's SubNetworkInfo, which is filled in index order. A source therefore
          // has to come before its destinations.
          BranchInformation branchTree = Common.GetInputBranchBySource(_branches, i);     // input before
          if (branchTree != null)
          {
            int input = branchTree.Source;
            sni.InputIsBoolean = _snis[input].OutputIsBoolean;
          }

          bool bIsStartPoint = _startPoint != null && _startPoint.CurrentNetwork.Id == _inw.Id && _startPoint.IndexNetworkItem == i;

          BoxTreePainter btp = new BoxTreePainter(
            _adapter,
            _networkCell,
            _nProjectHandle,
            _guidObject,
            implObj,
            itree,
            _metrics,
            _ehHelper,
            branchInfosThatMustBeIgnored,
            _dmGlobalMode,
            OnlineState,
            _bInOnlineMode,
            _bFlowControlEnabled,
            _monitor,
            _ovTable,
            _contexts,
            _stActionName,
            _onlinePowerRail,
            _branches, 
            sni, 
            _table,
            _startPoint,
            bIsStartPoint,
            i == initialSubnw,
            _bPrint,
            _bReadOnly,
            _inw.OutCommented,
            _pinGroupsOfObject);
          // Visiting fills _networkCell.Cells, _table and sni with this tree's cells, positioned
          // relative to the tree's own origin.
          itree.Visit(btp);

          sni._iEnd = _networkCell.Cells.Count;
          sni._iOut = Common.GetOutputBranch(_branches, i);
          sni._iIn = Common.GetInputBranch(_branches, i);
          sni.Formation = btp.Formation;

          _snis[i] = sni;

          // A closed branch turns off line breaks for the whole network, so RefineNetwork and
          // navigation cells apply and ProcessCluster is skipped.
          if (btp.HasClosedBranch)
          {
            _bLineBreaksEnabled = false;
          }

          // Any failure while checking or adding the auxiliary monitoring cell is ignored, so the
          // rest of the network is still painted.
          try
          {
            IBoxTreeBox box = itree as IBoxTreeBox;
            if (_bFlowControlEnabled && box != null && box.CallType == FLOW_CONTROL_CALLTYPE
              && !_monitor.GetAllCellsForNetwork(_networkCell).Any())
            {
              btp.AddAuxilaryMonitoringCell(box);
            }
          }
          catch
          {
          }
        }

				// No root paths is broken unless the item is floating. Otherwise it is broken when
				// the roots are anything but the single NO_INPUT_BRANCH entry and the first root
				// is not the initial subnetwork.
				if (branchExplorer.RootPaths != null)
				{
					LList<int> roots = branchExplorer.RootPaths[i];
					if (roots.Count == 0)
					{
						bool setBroken   = true;
						int[] floaters   = branchExplorer.FloatingSubnetworks;
						if (floaters != null)
						{
							foreach (int floater in floaters)
							{
								if (floater == i)
								{
									setBroken = false;
									break;
								}
							}
						}

						if (setBroken)
						{
							broken = true;
						}
					}
					else if (roots.Count != 1 || roots[0] != BranchInformation.NO_INPUT_BRANCH)
					{
						if (roots.Count > 0 && roots[0] != initialSubnw)
						{
							broken = true;
						}
					}
				}
			}

			if (nbw > 1)
			{
				_networkCell.HiddenInsertion = Pos.End;
			}

			// Only one warning is shown, chosen in the order legacy branches, standalone tree in
			// branch, fragmented branch, and only offline. It is a 16 by 16 icon left of the
			// network label edge.
			if (branchInfosThatMustBeIgnored.Count > 0)
			{
        if (!_bInOnlineMode)
        {
          NWLInformationCell infoCell = new NWLInformationCell();
          infoCell.Icon = Icons.InfoWarning;
          infoCell.Text = string.Format(Strings.NWLWarnCorruptedNetwork, Strings.NWLWarnLegacyBranchesUsage) + "\r\n\r\n" + Strings.NWLNetworkReadOnly;
          infoCell.OfferAutoRepair = false;
          _networkCell.ReadOnly = true;

          infoCell.Location = new Point(_metrics.NetworkLabelWidth - 24, 18);
          infoCell.Size = new Size(16, 16);
          _networkCell.Cells.Add(infoCell);
        }
			}
			else if (standaloneTreeInBranch)
      {
        if (!_bInOnlineMode)
        {
          NWLInformationCell infoCell = new NWLInformationCell();
          infoCell.Icon = Icons.InfoWarning;
          infoCell.Text = string.Format(Strings.NWLWarnCorruptedNetwork, Strings.NWLWarnStandaloneTreeInBranch) + "\r\n\r\n" + Strings.NWLNetworkReadOnly;
          infoCell.OfferAutoRepair = false;
          _networkCell.ReadOnly = true;

          infoCell.Location = new Point(_metrics.NetworkLabelWidth - 24, 18);
          infoCell.Size = new Size(16, 16);
          _networkCell.Cells.Add(infoCell);
        }
      }
      else if (broken && !_bInOnlineMode)
      {
        NWLInformationCell infoCell = new NWLInformationCell();
        infoCell.Icon = Icons.InfoWarning;
        infoCell.Text = string.Format(Strings.NWLWarnCorruptedNetwork, Strings.NWLWarnFragmentedBranch) + "\r\n\r\n" + Strings.NWLNetworkReadOnly;
        infoCell.OfferAutoRepair = false;
        _networkCell.ReadOnly = true;

        infoCell.Location = new Point(_metrics.NetworkLabelWidth - 24, 18);
        infoCell.Size = new Size(16, 16);
        _networkCell.Cells.Add(infoCell);
      }
    }

    #endregion // Private helper methods

    #region Paint
    /// <summary>
    /// Topmost y reached by the branch layout. It starts at Int32.MaxValue so the first Math.Min in
    /// NetworkBounds replaces it.
    /// </summary>
    int _yTop = Int32.MaxValue;
    /// <summary>
    /// Union of the header cells' bounds. After layout, subnetworks overlapping it are moved down.
    /// </summary>
    Rectangle _networkHeaderBounds = Rectangle.Empty;
		/// <summary>
		/// Runs every painting step once, in the order below. Header cells have to exist before the
		/// layout, because the layout starts at _p and is checked against _networkHeaderBounds.
		/// </summary>
		public void Paint()
		{
			DrawNetworkHeader();

			var te = _inw as INetworkWithIL;

			// The online power rail value exists only for online, non-print, non-IL LD and FBD
			// networks that are not commented out.
			if (_dmGlobalMode == NWLDisplayMode.LD ||
					_dmGlobalMode == NWLDisplayMode.FBD 
				 )
			{
				if (te == null || !te.ILActive)
				{
					if (_bInOnlineMode && !_bPrint)
					{
            _onlinePowerRail = _inw.OutCommented ? null : new NWLPowerRailOnlineValue();
				  }
       }
      }

			if (te != null && te.ILActive)
			{
        _networkCell.HiddenInsertion = Pos.Begin | Pos.End;
				DrawILNetwork(_adapter);
			}
			else if (_inw.NetworkItemCount == 0)
			{
        // An empty network gets only its header and no hidden insertion points.
        _networkCell.HiddenInsertion = Pos.None;
      }
			else
			{
				// Order matters: operand heights feed the metrics used while painting, and
				// painting fills _snis, which the layout reads.
				SetOperandHeight();
        BranchExplorer bew = new BranchExplorer(_inw);
				DrawBoxedNetwork(bew);
        LayoutAllSubnetworks(bew);
			}

			// Height = lowest cell bottom, at least one standard height, plus 2, plus one more
			// standard height unless the network is IL and shows neither title nor comment.
			// Example: a lowest bottom of 250 with _hStd 20 gives 272.
			GfxCellCollection cells = _networkCell.Cells;
			int bottom = 0;
			for (int i = 0; i < cells.Count; i++)
			{
				int b = cells[i].Bottom;
				if (b > bottom)
				{
					bottom = b;   
				}
			}

			bottom = Math.Max(bottom, _hStd); 
			_networkCell.Height = bottom + 2;

			if (te == null || !te.ILActive || 
				Options.Singleton.ShowNetworkTitle || Options.Singleton.ShowNetworkComment
				 )
			{
				_networkCell.Height += _hStd;
			}

			// ---

			if (_dmGlobalMode == NWLDisplayMode.LD)
			{
				if (te == null || !te.ILActive)
				{
          // The power rail is a zero-width connection cell with the final network height, so it
          // spans the whole network and carries the rail's online value.
          NWLConnectionCell cell	= new NWLConnectionCell();
          cell.Tag                      = "P0";
					cell.Location					= new Point(_metrics.NetworkLabelWidth + NWLNetworkCell.DECORATION_SIZE + _hStd / 2 - 3, 0);
					cell.Height						= _networkCell.Height;
					cell.Width						= 0;
					cell.Attrs						= Attr.Label;
					cell.Online					= _onlinePowerRail;

					_networkCell.Cells.Insert(0, cell);
				}
			}
			
			// Commenting out recolours every cell recursively and detaches their attribute change
			// handlers.
			if (_inw.OutCommented)
			{
				SetCellAttributs(_networkCell, Attr.Comment);
        _networkCell.OutCommented = true;
			}

      _networkCell.Attrs = Attr.Network;
      _networkCell.BreakPointList.RemoveAllBreakpointRect();

			// Without header cells, rightward navigation from the network starts at its first
			// navigation cell.
			if (_networkCell.RightCell == null)
			{
				_networkCell.RightCell = _networkCell.NavigationFirstCell;
			}


      // Page breaks
      if (_bPrint && Options.Singleton.PrintFitMethod == 0 && Options.Singleton.PrintAvoidElementsCut)
      {
        // Page breaks come after height and power rail, so they shift the finished layout.
        if ((te == null || !te.ILActive))
        {
          PageBreaks();
        }
      }

      // Reordering happens before navigation cells are added, so those are appended after all
      // reordered cells.
      BringOperatorsToFront();

      if (_dmGlobalMode == NWLDisplayMode.LD)
			{
				// create navigation cells
				if (te == null || !te.ILActive)
				{

          // Navigation cells and start and end points exist only in LD, and navigation cells only
          // when line breaks are off.
          if (!_bLineBreaksEnabled)
					{
						CreateNavigationCells();
					}
          
          AbstractNWLConnectorCell endPointCell = DrawStartPoint();

					if (endPointCell != null)
					{
						FindPossibleEndPoints(endPointCell);
					}
				}
			}
		}

    /// <summary>
    /// Converts a page x position into a character index of the cell's text. It lays the text into
    /// a temporary TextBox with the cell's font and bounds and asks that box for the character
    /// under a point.
    /// </summary>
    private int GetPageBreakCharIndex(int xPageBreak, NWLTextCell textCell)
    {
      using (Font font = new Font(Options.Singleton.Font, Options.Singleton.FontSize))
      using (TextBox textBox1 = new TextBox())
      using (Graphics ctrlGraphics = _networkCell.Control.CreateGraphics())
      {
        textBox1.Font = font;
        textBox1.Text = textCell.Text;
        textBox1.Bounds = textCell.AbsoluteBounds;

        Rectangle objBound = textBox1.Bounds;
        SizeF nChar = _metrics.Graphics.MeasureString(textBox1.Text, font);

        SizeF ctrlSize = ctrlGraphics.MeasureString(textBox1.Text, font);

        int nXPositionOfObject = xPageBreak - objBound.Left;
        // Scale = text width measured on the painter's graphics / width on the control's graphics
        // + PageScale, rounded to 2 places. Example: equal widths and PageScale 1 give 2, so a
        // page offset of 200 becomes 100 in the text box.
        double nPageScaleFactor = Math.Round(nChar.Width / ctrlSize.Width + _metrics.Graphics.PageScale, 2);
        int nXPoint = (int)(nXPositionOfObject / nPageScaleFactor);
        // The point is taken at half the cell height, so a single-line text is hit on its line.
        Point pClick = new Point(nXPoint, objBound.Height / 2);
        return textBox1.GetCharIndexFromPosition(pClick);
      }
    }

    /// <summary>
    /// Returns the given string unchanged and supplies the character index at the page boundary
    /// through the out parameter.
    /// </summary>
    private string CreateStringBreakTextByPage(NWLTextCell textCell, int xPageBreak, string stPageBreakString, out int nCharIndex)
    {
      string stringToReturn = stPageBreakString;
      
      nCharIndex = GetPageBreakCharIndex(xPageBreak, textCell);

      return stringToReturn;
    }

    /// <summary>
    /// Builds the padding for a break at a delimiter: one copy of the string for each character
    /// between the delimiter and the break index, then three spaces. It also detaches the text
    /// change handler from the cell.
    /// </summary>
    private string CreateStringBreakTextByDelimiter(NWLTextCell textCell, int xPageBreak, int nLastIndexOfToken, string stPageBreakString, int nPageBreakCharIndex)
    {
      string stringToReturn = stPageBreakString;
      if (nLastIndexOfToken < nPageBreakCharIndex)
      {
        textCell.TextChanged -= _ehHelper.TextChangedHandler;

        for (int j = 1; j < nPageBreakCharIndex - nLastIndexOfToken; j++)
          stringToReturn += stPageBreakString;
      }

      stringToReturn += "   ";

      return stringToReturn;
    }

    #region DrawILNetwork

		/// <summary>
		/// IL networks use the IL constructor of BoxTreePainter and are drawn from _p within the
		/// window width. No subnetwork layout follows.
		/// </summary>
		private void DrawILNetwork(IAdapter adapter)
		{
      BoxTreePainter  btp = new BoxTreePainter(
        _networkCell, 
        _inw as INetworkWithIL,
        _metrics,
        _ehHelper,
        OnlineState,
        _bFlowControlEnabled,
        _monitor,
        _ovTable,
        _contexts,
        _stActionName,
        _bPrint,
        _bReadOnly,
        _inw.OutCommented,
        adapter);

      btp.DrawILNetwork(_p, _xWindowWidth);
		}

    #endregion DrawILNetwork
    #region Debug


    /// <summary>
    /// Calls to this method are removed unless DEBUG is defined. It walks the formation tree
    /// recursively and adds coloured debug cells for the kinds whose flag constant below is true.
    /// </summary>
    [Conditional("DEBUG")]
    private void DebugCluster(IFormation formation)
    {
      // Only the cluster flags are on: cluster bounds, main part bounds, and input and output
      // points.
      const bool BACKGROUND         = false;
      const bool CLUSTER            = true;
      const bool CLUSTER_BACKGROUND = true;
      const bool CLUSTER_INPUT      = true;
      const bool CLUSTER_OUTPUT     = true;

      const bool ATOM            = false;
      const bool ATOM_INPUT      = false;
      const bool ATOM_OUTPUT     = false;
      const bool PARTICLE        = false;
      const bool PARTICLE_INPUT  = false;
      const bool PARTICLE_OUTPUT = false;

      const bool NETWORK  = false;
      const bool NETWORK_BACK = false;


      if (formation is FormationAND)
      {
        FormationAND and = formation as FormationAND;
    
        if (BACKGROUND)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Khaki);
          debugCell.Bounds = and.BoundingBox;
          _networkCell.Cells.Add(debugCell);
        }


        foreach (IFormation child in and.Elements)
          DebugCluster(child);
        return;
      }
      if (formation is FormationOR)
      {
        FormationOR or = formation as FormationOR;
    
        if (BACKGROUND)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Khaki);
          debugCell.Bounds = or.BoundingBox;
          _networkCell.Cells.Add(debugCell);
        }


        foreach (IFormation child in or.Elements)
          DebugCluster(child);
        return;
      }

      if (formation is Cluster)
      {
        Cluster cluster = formation as Cluster;

        if (CLUSTER)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Khaki);
          debugCell.Bounds = cluster.BoundingBox;
          _networkCell.Cells.Add(debugCell);
        }
        if (CLUSTER_BACKGROUND)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Salmon);
          debugCell.Bounds = cluster.Main.BoundingBox;
          _networkCell.Cells.Add(debugCell);
        }
        foreach (IFormation child in cluster.Main.Elements)
          DebugCluster(child);
        foreach (IFormation child in cluster.Elements)
          DebugCluster(child);

        if (CLUSTER_INPUT)
        {
          Point P = cluster.InputAbsolute;
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Red);
          // Each point marker is 4 by 4 and offset by -2, so it is centred on the point.
          P.Offset(-2, -2);
          debugCell.Location = P;
          debugCell.Size = new Size(4, 4);
          _networkCell.Cells.Add(debugCell);
        }
        if (CLUSTER_OUTPUT)
        {
          System.Drawing.Point p = cluster.OutputAbsolute;
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Blue);
          p.Offset(-2, -2);
          debugCell.Location = p;
          debugCell.Size = new Size(4, 4);
          _networkCell.Cells.Add(debugCell);
        }
        return;
      }
      
      if (formation is Network)
      {
        Network network = formation as Network;
        IFormation source;

        if (NETWORK)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Red);
          debugCell.Bounds = network.BoundingBox;
          _networkCell.Cells.Add(debugCell);
        }

        foreach (IFormation child in network.Destination.Elements)
          DebugCluster(child);

        if (NETWORK_BACK)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Blue);
          debugCell.Bounds = network.SourceBoundingBox;
          _networkCell.Cells.Add(debugCell);
        }
        
        source = network.Source;
        if (source.Elements != null)
          foreach (IFormation child in source.Elements)
            DebugCluster(child);
        
        return;
      }

      if (formation is Atom)
      {
        Atom atom = formation as Atom;

        if (ATOM)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Green);
          debugCell.Bounds = atom.BoundingBox;
          _networkCell.Cells.Add(debugCell);
        }

        foreach (IFormation child in atom.Elements)
        {
          DebugCluster(child);
        }
        if (ATOM_INPUT)
        {
          Point P = atom.InputAbsolute;
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Red);
          P.Offset(-2, -2);
          debugCell.Location = P;
          debugCell.Size = new Size(4, 4);
          _networkCell.Cells.Add(debugCell);
        }
        if (ATOM_OUTPUT)
        {
          System.Drawing.Point p = atom.OutputAbsolute;
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Blue);
          p.Offset(-2, -2);
          debugCell.Location = p;
          debugCell.Size = new Size(4, 4);
          _networkCell.Cells.Add(debugCell);
        }
        return;
      }

      if (formation is Particle)
      {
        Particle particle = formation as Particle;

        if (PARTICLE)
        {
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Lavender);
          debugCell.Bounds = particle.BoundingBox;
          _networkCell.Cells.Add(debugCell);
        }

        // Particles of container cells stop here and get no input or output markers.
        if (particle.Cell is GfxContainerCell)
        {
          return;
        }

        if (PARTICLE_INPUT)
        {
          Point P = particle.InputAbsolute;
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Red);
          P.Offset(-2, -2);
          debugCell.Location = P;
          debugCell.Size = new Size(4, 4);
          _networkCell.Cells.Add(debugCell);
        }
        if (PARTICLE_OUTPUT)
        {
          System.Drawing.Point p = particle.OutputAbsolute;
          NWLDebugCell debugCell = new NWLDebugCell();
          debugCell.SetColor(System.Drawing.Color.Blue);
          p.Offset(-2, -2);
          debugCell.Location = p;
          debugCell.Size = new Size(4, 4);
          _networkCell.Cells.Add(debugCell);
        }
        return;
      }
    }

    #endregion

    #endregion // Paint

    #region Navigation Cells

    /// <summary>
		/// Creates the navigation cells. 
		/// </summary>
		class NavigationsCellCreator : IBoxTreeVisitor4, IBoxTreeVisitor3
		{
			/// <summary>
			/// Visitor that adds keyboard navigation connector cells between adjacent cells of an
			/// LD tree and trims existing connectors to make room. Cells are found through the
			/// painter's id-to-cell table. Connector width is 4 standard heights and the height
			/// uses the same odd-rounding formula as the painter; the narrow size is half the
			/// width.
			/// </summary>
			public NavigationsCellCreator(Hashtable table, NetworkPainter painter)
			{
				_table = table;
				_painter = painter;
        _pinGroupsOfObject = painter.PinGroupsOfObject;
        _hStd = _painter._hStd;

        _nConnectorWidth = _hStd * 4;
        _nConnectorHeight = _hStd + (_hStd - 1) % 2 - 4;
        _szStandardConnector = new Size(_nConnectorWidth, _nConnectorHeight);
        _szNarrowConnector = new Size(_nConnectorWidth / 2, _nConnectorHeight);
			}

			#region IBoxTreeVisitor

			/// <summary>
			/// If the terminator's right neighbour is a box input connector, that connector keeps
			/// its right edge and becomes as wide as the gap to the terminator or its old width,
			/// whichever is larger. Example: gap 50, old width 30, right edge 230 gives 180 to 230.
			/// </summary>
			public void Visit(IBoxTreeTerminator ibtt)
			{
				AbstractNWLCell cell = GetCell(ibtt); 
				if (cell != null)
				{
					INeighborCells ncell = cell as INeighborCells;
          System.Diagnostics.Debug.Assert(ncell != null);
					if (ncell.RightCell is NWLBoxConnectorCell && (ncell.RightCell as NWLBoxConnectorCell).Input)
					{
						NWLBoxConnectorCell bca = ncell.RightCell as NWLBoxConnectorCell;
            if (bca.Left - cell.Right > 0)  // should never be negative!
            {
              Rectangle rDestAbsOrig = bca.AbsoluteBounds;
              int wd = bca.Left - cell.Right;
              wd = Math.Max(wd, bca.Width);

              bca.Location = new Point(bca.Right - wd, bca.Top);
						  bca.Size = new Size(wd, bca.Height);
              Rectangle rDestinationAbs = bca.AbsoluteBounds;    // contemporary coordinates
              // ModifierRectangle keeps the old bounds relative to the new location. The
              // single-int Point constructor uses the low 16 bits as X and the high 16 bits as Y,
              // so a small positive difference such as 20 gives (20, 0).
              bca.ModifierRectangle = new Rectangle(new Point(rDestAbsOrig.X - rDestinationAbs.X), rDestAbsOrig.Size);
            }
					}
				}
			}
			/// <summary>
			/// Only the input is visited. The demux's outputs belong to other subnetworks, which
			/// CreateNavigationCells visits separately.
			/// </summary>
			public void VisitDemux(IBoxTreeDemux ibtdm)
			{
				if (ibtdm.Input != null)
					ibtdm.Input.Visit(this);
			}

			/// <summary>
			/// Only the lookup is done. Mux inputs are not visited, so no navigation cells are
			/// created below a mux.
			/// </summary>
			public void VisitMux(IBoxTreeMux ibtm)
			{
				GetCell(ibtm); 
			}

			/// <summary>
			/// For a contact, the right neighbour decides which connector is added or trimmed
			/// between its middle and the neighbour, and then the left neighbour decides the same
			/// for the left side. New navigation connectors get linked both ways where both ends
			/// are ordinary cells, and take AcceptsBranchEnd from the visitor.
			/// </summary>
			public void VisitOperand(IBoxTreeOperand ibto)
			{
				AbstractNWLCell cell = GetCell(ibto);

				if (cell != null && cell is NWLContactCell)
				{
					NWLContactCell ccell = cell as NWLContactCell;
					if (ccell.RightCell is NWLContactCell)
					{
						NWLContactCell cellNext = ccell.RightCell as NWLContactCell;
						NWLNavigationConnectorCell cellNav = new NWLNavigationConnectorCell(cellNext);
						// Runs from one connector height past this contact's middle to one
						// connector height before the next one's middle. Example: contacts 100 to
						// 140 and 180 to 220 with height 17 give a connector from 137, 46 wide.
						cellNav.Location = new Point((ccell.Right + ccell.Left) / 2 + _nConnectorHeight, (cellNext.Top + cellNext.Bottom) / 2 - _nConnectorHeight / 2);
						cellNav.Size     = new Size((cellNext.Right + cellNext.Left) / 2 - _nConnectorHeight - cellNav.Left, _nConnectorHeight);
						cellNav.AcceptsBranchEnd = _bAllowBranchEnd;

						BoxTreePainter.SetMutualHorizontalNeighborLinks(ccell, cellNav);
						BoxTreePainter.SetMutualHorizontalNeighborLinks(cellNav, cellNext);
						_painter._networkCell.Cells.Add(cellNav);
					}
					else if (ccell.RightCell is NWLBoxConnectorCell && (ccell.RightCell as NWLBoxConnectorCell).Input)
					{
						NWLBoxConnectorCell bca = ccell.RightCell as NWLBoxConnectorCell;
						Rectangle rDestAbsOrig = bca.AbsoluteBounds;

						// A following box input connector is moved to start just past the
						// contact's middle and keeps its original right edge.
						bca.Location = new Point((ccell.Left + ccell.Right) / 2 + _nConnectorHeight, bca.Top);
						bca.Size = new Size(rDestAbsOrig.Right - bca.Left, _nConnectorHeight);

						Rectangle rDestinationAbs = bca.AbsoluteBounds;    // contemporary coordinates
						bca.ModifierRectangle = new Rectangle(new Point(rDestAbsOrig.X - rDestinationAbs.X, 0), rDestAbsOrig.Size);
					}
					else if (ccell.RightCell is NWLBraceConnectorCell && !(ccell.RightCell as NWLBraceConnectorCell).Input)
					{
						NWLBraceConnectorCell bcc = ccell.RightCell as NWLBraceConnectorCell;
						NWLNavigationConnectorCell cellNav = new NWLNavigationConnectorCell(ccell);
            cellNav.Position = Pos.Right;
						cellNav.Location = new Point((ccell.Left + ccell.Right) / 2 + _nConnectorHeight, (ccell.Top + ccell.Bottom) / 2 - _nConnectorHeight / 2);
						cellNav.Size     = new Size((bcc.Right + bcc.Left) / 2 - cellNav.Left, _nConnectorHeight);
						cellNav.AcceptsBranchEnd = _bAllowBranchEnd;

						BoxTreePainter.SetMutualHorizontalNeighborLinks(ccell, cellNav);
						// Only the first parallel branch becomes the output brace's left
						// neighbour. Later branches link only toward the brace.
						if (_bFirstParallelBranchOut)
						{
							bcc.LeftCell = cellNav;
							_bFirstParallelBranchOut = false;
						}
						cellNav.RightCell = bcc;
						
						_painter._networkCell.Cells.Add(cellNav);
					}
					else if (ccell.RightCell is NWLBraceConnectorCell && (ccell.RightCell as NWLBraceConnectorCell).Input)
					{
						NWLBraceConnectorCell bca = ccell.RightCell as NWLBraceConnectorCell;
						NWLNavigationConnectorCell cellNav = new NWLNavigationConnectorCell(ccell);
            cellNav.Position = Pos.Right;
						cellNav.Location = new Point((ccell.Left + ccell.Right) / 2 + _nConnectorHeight, (ccell.Top + ccell.Bottom) / 2 - _nConnectorHeight / 2);
						cellNav.Size     = new Size((bca.Right + bca.Left) / 2 - cellNav.Left, _nConnectorHeight);
						cellNav.AcceptsBranchEnd = _bAllowBranchEnd;

						BoxTreePainter.SetMutualHorizontalNeighborLinks(ccell, cellNav);
            BoxTreePainter.SetMutualHorizontalNeighborLinks(cellNav, bca);
            _painter._networkCell.Cells.Add(cellNav);
					}
					else if (ccell.RightCell is NWLBranchConnectorCell)
					{
						NWLBranchConnectorCell bca = ccell.RightCell as NWLBranchConnectorCell;
						NWLNavigationConnectorCell cellNav = new NWLNavigationConnectorCell(ccell);
            cellNav.Position = Pos.Right;
						cellNav.Location               = new Point((ccell.Left + ccell.Right) / 2 + _nConnectorHeight, (ccell.Top + ccell.Bottom) / 2 - _nConnectorHeight / 2);
						cellNav.Size                   = new Size((bca.Left - cellNav.Left), _nConnectorHeight);
						cellNav.AcceptsBranchEnd = _bAllowBranchEnd;

						BoxTreePainter.SetMutualHorizontalNeighborLinks(ccell, cellNav);
						BoxTreePainter.SetMutualHorizontalNeighborLinks(cellNav, bca);
						_painter._networkCell.Cells.Add(cellNav);
					}

					// A preceding box output connector is shortened to end one connector height
					// before the contact's middle.
					if (ccell.LeftCell is NWLBoxConnectorCell && !(ccell.LeftCell as NWLBoxConnectorCell).Input)
					{
						NWLBoxConnectorCell bca = ccell.LeftCell as NWLBoxConnectorCell;
						bca.ModifierRectangle = new Rectangle(Point.Empty, bca.Size);
						bca.Size = new Size((ccell.Right + ccell.Left) / 2 - _nConnectorHeight - bca.Left, bca.Height);
					}
					else if (ccell.LeftCell is NWLBraceConnectorCell && (ccell.LeftCell as NWLBraceConnectorCell).Input)    // negation?
					{
						NWLBraceConnectorCell bca = ccell.LeftCell as NWLBraceConnectorCell;
						NWLNavigationConnectorCell cellNav = new NWLNavigationConnectorCell(ccell);
						cellNav.Location               = new Point(ccell.LeftCell.Location.X + ccell.LeftCell.Width / 2, (ccell.Top + ccell.Bottom) / 2 - _nConnectorHeight / 2);
						cellNav.Size                   = new Size(ccell.Width / 2 - _nConnectorHeight, _nConnectorHeight);
						cellNav.AcceptsBranchEnd = _bAllowBranchEnd;
            cellNav.LeftCell = bca;
            GfxCell cellBlubb = null;
            // An input brace of zero height is skipped: its own left neighbour becomes the
            // navigation connector's left link.
            if (bca.Height == 0)
            {
              cellBlubb = bca.LeftCell;
              cellNav.LeftCell = cellBlubb;
            }
						// Only the first parallel branch is linked from the brace or the skipped
						// cell to its navigation connector.
						if (_bFirstParallelBranchIn)
						{
							if (cellBlubb != null)
                (cellBlubb as INeighborCells).RightCell = cellNav;
              else
                bca.RightCell = cellNav;
              _bFirstParallelBranchIn = false;
						}
						BoxTreePainter.SetMutualHorizontalNeighborLinks(cellNav, ccell);
						_painter._networkCell.Cells.Add(cellNav);
					}
					else if (ccell.LeftCell is NWLBraceConnectorCell && !(ccell.LeftCell as NWLBraceConnectorCell).Input)
					{
						NWLBraceConnectorCell bca = ccell.LeftCell as NWLBraceConnectorCell;
						NWLNavigationConnectorCell cellNav = new NWLNavigationConnectorCell(ccell);
						cellNav.Location               = new Point(ccell.Left, (ccell.Top + ccell.Bottom) / 2 - _nConnectorHeight / 2);
						cellNav.Size                   = new Size(ccell.Width / 2 - _nConnectorHeight, _nConnectorHeight);
						cellNav.AcceptsBranchEnd = _bAllowBranchEnd;

						BoxTreePainter.SetMutualHorizontalNeighborLinks(bca, cellNav);
						BoxTreePainter.SetMutualHorizontalNeighborLinks(cellNav, ccell);
						_painter._networkCell.Cells.Add(cellNav);
					}
					else if (ccell.LeftCell == null)
					{
						// A contact at the start of a line gets a navigation connector from its
						// left edge to one connector height before its middle.
						NWLNavigationConnectorCell cellNav = new NWLNavigationConnectorCell(ccell);

						cellNav.Location               = new Point(ccell.Left, (ccell.Top + ccell.Bottom) / 2 - _nConnectorHeight / 2);
						cellNav.Size                   = new Size((ccell.Right - ccell.Left) / 2 - _nConnectorHeight, _nConnectorHeight);
						cellNav.AcceptsBranchEnd = _bAllowBranchEnd;

						BoxTreePainter.SetMutualHorizontalNeighborLinks(cellNav, ccell);
						_painter._networkCell.Cells.Add(cellNav);
					}
				}
			}

		  /// <summary>
		  /// Trims the connectors between this box and its inputs and outputs for every expanded
		  /// pin group, then visits all inputs of expanded groups. Pin groups come from the
		  /// painter's map or, when that is null, from one main group built from the box with
		  /// connectors matched by index.
		  /// </summary>
		  public void VisitBox(IBoxTreeBox ibtb)
			{
				NWLBoxCell cell = GetCell(ibtb) as NWLBoxCell; 
        BoxPinGroups boxPinGroups = null;
        if (_pinGroupsOfObject != null)
        {
          boxPinGroups = _pinGroupsOfObject[ibtb.Id];
        }
        else
        {
          PrimaryPinGroup mainPinGroup = Common.CreateMainPinGroup(ibtb);
          boxPinGroups = new BoxPinGroups(mainPinGroup);
          
          if (cell != null)
          {
            NWLBoxConnectorCell[] inputConnectors = cell.InputConnectors;
            NWLBoxConnectorCell[] outputConnectors = cell.OutputConnectors;
            for (int i = 0; i < ibtb.InputItemList.Length; i++)
            {
              mainPinGroup.InputPins[i].ConnectorCell = inputConnectors[i];
            }
            for (int i = 0; i < outputConnectors.Length; i++)
            {
              mainPinGroup.OutputPins[i].ConnectorCell = outputConnectors[i];
            }
          }
        }
        if (boxPinGroups != null && cell != null)
        {
          foreach (IPinGroup group in boxPinGroups.AllPinGroups)
          {
            if (group.State == GroupState.Expanded)
            {
              foreach (InputPin inputPin in group.InputPins)
              {
                NWLBoxConnectorCell nbcc = inputPin.ConnectorCell;
                IBoxTree cellInput = inputPin.InputTree;
                if (cellInput is IBoxTreeBox)
                {
                 if (GetCell(cellInput) is NWLBoxCell && nbcc.LeftCell != null && nbcc.LeftCell is NWLBoxConnectorCell)
                {
                  NWLBoxConnectorCell leftConn = nbcc.LeftCell as NWLBoxConnectorCell;
                  // Two boxes in a row share the span between them. Example: left connector from
                  // 300 and input connector ending at 380 become 300 to 340 and 340 to 380.
                  int newWidth = (nbcc.Right - leftConn.Left) / 2;

                  leftConn.ModifierRectangle = new Rectangle(Point.Empty, leftConn.Size);
                  leftConn.Width = newWidth;

                  Rectangle OrigRect = nbcc.AbsoluteBounds;
                  nbcc.Location = new Point(nbcc.Right - newWidth, nbcc.Top);
                  nbcc.Width = newWidth;

                  Rectangle NewRect = nbcc.AbsoluteBounds;
                  nbcc.ModifierRectangle = new Rectangle(new Point(OrigRect.X - NewRect.X, 0), OrigRect.Size);
                }
                }
                else if (cellInput is IBoxTreeDemux)
                {
                  // A demux input is stretched left to the right edge of the branch connector, and
                  // the old bounds are kept in ModifierRectangle.
                  NWLBranchConnectorCell nbcc2 = nbcc.LeftCell as NWLBranchConnectorCell;

                  Rectangle OrigRect = nbcc.AbsoluteBounds;
                  nbcc.Size = new Size(nbcc.Right - nbcc2.Right, nbcc.Height);
                  nbcc.Location = new Point(nbcc2.Right, nbcc.Top);

                  Rectangle NewRect = nbcc.AbsoluteBounds;
                  nbcc.ModifierRectangle = new Rectangle(new Point(OrigRect.X - NewRect.X), OrigRect.Size);
                }
              }
              foreach (OutputPin outputPin in group.OutputPins)
              {
                NWLBoxConnectorCell outConnector = outputPin.ConnectorCell;
                if (outConnector.RightCell is NWLBranchConnectorCell)
                {
                  NWLBranchConnectorCell rightConnectorCell = outConnector.RightCell as NWLBranchConnectorCell; 
                  outConnector.ModifierRectangle = new Rectangle(Point.Empty, rightConnectorCell.Size);
                  outConnector.Size = new Size(rightConnectorCell.Left - outConnector.Left, _nConnectorHeight);
                }
                else if (outConnector.RightCell is NWLBraceConnectorCell)
                {
                  NWLBraceConnectorCell rightConnectorCell = outConnector.RightCell as NWLBraceConnectorCell; 
                  outConnector.ModifierRectangle = new Rectangle(Point.Empty, outConnector.Size);
                  // Before an output brace the connector may grow to the brace but never shrinks
                  // below its current width.
                  outConnector.Size = new Size(Math.Max(rightConnectorCell.Left - outConnector.Left, outConnector.Width), _nConnectorHeight);
                }
              }
            }
          }
        }
			  bool firstLoop = true;
        foreach (IPinGroup group in boxPinGroups.AllPinGroups)
        {
          if (group.State == GroupState.Expanded)
          {
            foreach (InputPin inputPin in group.InputPins)
            {
              IBoxTree input = inputPin.InputTree;
              // For an OR box the first-branch flags are set before the first visited input only,
              // so only that input's navigation cells link into the braces.
              if (ibtb.BoxType.ToUpperInvariant().Trim() == "OR" & firstLoop == true)
              {
                _bFirstParallelBranchIn = _bFirstParallelBranchOut = true;
              }
              input.Visit(this);

              firstLoop = false;
            }
          }
        }
			}

			/// <summary>
			/// Trims the connector left of the assignment's main connector and widens the main
			/// connector leftward when there is room, then visits the right-hand side. A text cell
			/// on the left is replaced by its parent for these checks.
			/// </summary>
			public void VisitAssign(IBoxTreeAssign ibta)
			{
				NWLMainConnectorCell mainconnectorCell = GetCell(ibta) as NWLMainConnectorCell; 

				System.Diagnostics.Debug.Assert(mainconnectorCell != null);

				Cell cell = mainconnectorCell.LeftCell;
				if (cell != null)
				{
					if (cell is NWLTextCell)
					{
						cell = cell.Parent;
					}

					if (cell is NWLBoxConnectorCell && !(cell as NWLBoxConnectorCell).Input)
					{
            NWLBoxConnectorCell cellInCell = cell as NWLBoxConnectorCell;
						cellInCell.ModifierRectangle = new Rectangle(Point.Empty, cellInCell.Size);
						int iWidth = mainconnectorCell.Left - cellInCell.Left;
						// A box output connector left of the main connector is capped at the
						// narrow width.
						cellInCell.Size = new Size(Math.Min(_szNarrowConnector.Width, iWidth), _szNarrowConnector.Height);
					}
					// Widens only when the new width would exceed the current one. Example: main
					// connector 400 to 430, left cell ending at 350, connector height 17 gives
					// width 72 from 358.
					if (mainconnectorCell.Right - cell.Right - _nConnectorHeight / 2 > mainconnectorCell.Width)
					{
            Size szSizeOrig = mainconnectorCell.Size;
            mainconnectorCell.Width = mainconnectorCell.Right - cell.Right - _nConnectorHeight / 2;
						mainconnectorCell.Location = new Point(cell.Right + _nConnectorHeight / 2, mainconnectorCell.Location.Y);
						mainconnectorCell.ModifierRectangle = new Rectangle(new Point(mainconnectorCell.Width / 2, 0), szSizeOrig);
					}
				}
				ibta.RValue.Visit(this);
			}

			#endregion // IBoxTreeVisitor

			/// <summary>
			/// Returns null for items without a cell in the table or whose cell is not an
			/// AbstractNWLCell.
			/// </summary>
			private AbstractNWLCell GetCell(INWLItem item)
			{
				if (_table.ContainsKey(item.Id))
				{
					return _table[item.Id] as AbstractNWLCell; 
				}
				return null;
			}

		  /// <summary>
		  /// Visits the common input first, then each branch. The first-branch flags are true only
		  /// while the first branch is visited.
		  /// </summary>
		  public void Visit(IBoxTreeParallel ibtp)
		  {
        if (ibtp.Input != null)
          ibtp.Input.Visit(this);
        
        _bFirstParallelBranchIn = _bFirstParallelBranchOut = true;
        foreach (IBoxTree tre in ibtp.Trees)
        {
          tre.Visit(this);
          _bFirstParallelBranchIn = _bFirstParallelBranchOut = false;
        }
			}

			#region Attributes

			/// <summary>
			/// Copied into every navigation connector's AcceptsBranchEnd. CreateNavigationCells
			/// turns it on only for the subnetwork holding the start point.
			/// </summary>
			public bool AllowBranchEnd
			{
				get { return _bAllowBranchEnd; }
				set { _bAllowBranchEnd = value; }
			}
			
			#endregion // Attributes

			#region Fields

			private Hashtable _table;
			private NetworkPainter _painter;
			private int _hStd;
			private int _nConnectorWidth;
			private int _nConnectorHeight;
			private Size _szStandardConnector;
			private Size _szNarrowConnector;
			private bool _bFirstParallelBranchIn;
			private bool _bFirstParallelBranchOut;
			private bool _bAllowBranchEnd;
      LDictionary<long, BoxPinGroups>
                    _pinGroupsOfObject;

			#endregion // Fields
		}

    /// <summary>
    /// Adds navigation cells to every subnetwork tree, and does nothing in online mode. It runs
    /// after BringOperatorsToFront, so the new cells end up last in the collection.
    /// </summary>
    private void CreateNavigationCells()
    {
      int nCount = _inw.NetworkItemCount;
      if (_bInOnlineMode)
      {
        return;
      }

      NavigationsCellCreator creator = new NavigationsCellCreator(_table, this);
      for (int i = 0; i < nCount; i++)
      {
        creator.AllowBranchEnd = false;
        if (_startPoint != null && _startPoint.CurrentNetwork.Id == _inw.Id && _startPoint.IndexNetworkItem == i)
        {
          creator.AllowBranchEnd = true;
        }

        IBoxTree tree = _inw.GetTree(i);
        if (tree != null)
        {
          tree.Visit(creator);
        }
      }
    }

		#endregion // Navigation Cells

		#region Startpoint


		/// <summary>
		/// Maps the current selection to the connector cell where a branch may start, marks it and
		/// returns it. It returns null when the selection is missing, of another kind, or has no
		/// cell in the table, and MarkStartPointSuccessful then stays false.
		/// </summary>
		private AbstractNWLConnectorCell DrawStartPoint()
		{
			AbstractNWLCell o = null;
			AbstractNWLConnectorCell cell = null;
			if (_startPoint != null && _startPoint.WorkObject != null)
			{
				if (_startPoint.WorkObject is IBoxTreeOperand)
				{
					IBoxTreeOperand operand = _startPoint.WorkObject as IBoxTreeOperand;
					if (_table.ContainsKey(operand.Id))
					{
						o = _table[operand.Id] as AbstractNWLCell;
						// For an operand under an assignment or with no parent, the focused side
						// of the contact decides between its left navigation connector and its
						// right connector.
						if (_startPoint.Parent is IBoxTreeAssign || _startPoint.Parent == null)
						{
							if (o is NWLContactCell)
							{
								if (_startPoint.PositionOfFocusedElement == Pos.Left)
								{
									cell = (o as INeighborCells).LeftCell as NWLNavigationConnectorCell;
								}
								else
								{
									cell = (o as INeighborCells).RightCell as AbstractNWLConnectorCell;
								}
							}
						}
						else if (_startPoint.Parent is IBoxTreeBox && _startPoint.IndexInParent == 0 && _startPoint.TypeOfFocusedElement == NWLElementPosition.BoxInConnector
              || _startPoint.PositionOfFocusedElement == Pos.Right
             )
						{
							// In the condition above, && binds tighter than ||: it holds for the
							// first input connector of a parent box, or whenever the focus is on
							// the right side.
							if (o is NWLContactCell)
							{
								cell = (o as INeighborCells).RightCell as AbstractNWLConnectorCell;
							}
						}
						else
						{
							if (o is NWLContactCell)
							{
								cell = (o as INeighborCells).LeftCell as NWLNavigationConnectorCell;
							}
						}
					}
				}
				else  if (_startPoint.WorkObject is IBoxTreeBox)
				{
					// For a box input connector the cell left of the box is used. The box is the
					// parent box when there is one, otherwise the selected box.
					if (_startPoint.TypeOfFocusedElement == NWLElementPosition.BoxInConnector)
					{
						if (_startPoint.Parent is IBoxTreeBox)
						{
							if (_table.ContainsKey((_startPoint.Parent as INWLItem).Id))
							{
								o = _table[(_startPoint.Parent as INWLItem).Id] as AbstractNWLCell; 
								if (o is NWLBoxCell)
								{
									cell = (o as INeighborCells).LeftCell as NWLBoxConnectorCell;
								}
							}
						}
						else
						{
							IBoxTreeBox b = _startPoint.WorkObject as IBoxTreeBox;
							if (_table.ContainsKey(b.Id))
							{
								o = _table[b.Id] as AbstractNWLCell; 
								if (o is NWLBoxCell)
								{
									cell = (o as INeighborCells).LeftCell as NWLBoxConnectorCell;
								}
							}
						}
					}
					else if (_startPoint.TypeOfFocusedElement == NWLElementPosition.BoxOutConnector)
					{
						IBoxTreeBox b = _startPoint.WorkObject as IBoxTreeBox;
						if (_table.ContainsKey(b.Id))
						{
							o = _table[b.Id] as AbstractNWLCell; 
							if (o is NWLBoxCell)
							{
								cell = (o as INeighborCells).RightCell as NWLBoxConnectorCell;
							}
						}
					}
					else if (_startPoint.TypeOfFocusedElement == NWLElementPosition.MainConnector)
					{
						// The main connector belongs to the parent assignment, not to the selected
						// box.
						IBoxTreeAssign assign = _startPoint.Parent as IBoxTreeAssign;
						if (assign != null)
						{
							if (_table.ContainsKey(assign.Id))
							{
								cell = _table[assign.Id] as NWLMainConnectorCell; 
							}
						}
					}
          else if (_startPoint.TypeOfFocusedElement == NWLElementPosition.SubNetwork)
          {
            // For a subnetwork selection, the drop target right of the box's last input contact is
            // used. The box must have inputs and that last input must be an operand.
            IBoxTree start = _startPoint.WorkObject as IBoxTree;
            if (start is IBoxTreeBox)
            {
              IBoxTreeBox boxTree = start as IBoxTreeBox;
              if (boxTree.InputItemList.Length != 0)
              {
              IBoxTree inputTree = boxTree.InputItemList[boxTree.InputItemList.Length - 1];
              if (inputTree.IsOperand())
              {
                if (_table.ContainsKey(inputTree.Id))
                {
                    o = _table[inputTree.Id] as AbstractNWLCell; 
                    if (o is NWLContactCell)
                    {
                      cell = (o as INeighborCells).RightCell as NWLDropTargetConnectorCell;
                    }
                }
              }
              }
            }
          }
				}
				else if (_startPoint.WorkObject is IBoxTreeTerminator)
				{
					IBoxTreeTerminator terminator = _startPoint.WorkObject as IBoxTreeTerminator;
					if (_startPoint.TypeOfFocusedElement == NWLElementPosition.BoxInConnector)
					{
						if (_startPoint.Parent is IBoxTreeBox && _table.ContainsKey((_startPoint.Parent as INWLItem).Id))
						{
							o = _table[(_startPoint.Parent as INWLItem).Id] as AbstractNWLCell; 
							if (o is NWLBoxCell)
							{
								cell = (o as INeighborCells).LeftCell as NWLBoxConnectorCell;
							}
						}
					}
					else if (_startPoint.TypeOfFocusedElement == NWLElementPosition.Text)
					{
						if (_table.ContainsKey(terminator.Id))
						{
							cell = _table[terminator.Id] as NWLTerminatorConnectorCell; 
						}
					}
				}
				else if (_startPoint.WorkObject is IBoxTreeParallel && _startPoint.TypeOfFocusedElement == NWLElementPosition.MainConnector)
				{
					IBoxTreeAssign assign = _startPoint.Parent as IBoxTreeAssign;
					if (assign != null)
					{
						if (_table.ContainsKey(assign.Id))
						{
							cell = _table[assign.Id] as NWLMainConnectorCell; 
						}
					}
				}
			}
			if (cell != null)
			{
				cell.StartPoint = true;
				_bStartPointMarked = true;
			}

			return cell;
		}

		#endregion // Startpoint

		#region Endpoints

		/// <summary>
		/// Marks connectors reachable from the start cell as possible branch ends. It walks left
		/// and then right, skipping over closed parallel sections. Each walk stops at a box that
		/// forbids parallel branches, at an unmatched brace, or where no neighbour exists.
		/// </summary>
		private void FindPossibleEndPoints(AbstractNWLConnectorCell startCell)
		{
			INeighborCells cell = startCell;

			// First steps off the start cell onto an adjacent connector that is not a brace.
			if (cell != null && cell.LeftCell is AbstractNWLConnectorCell && !(cell.LeftCell is NWLBraceConnectorCell))
			{
				cell = cell.LeftCell as INeighborCells;
			}

			while (cell != null)
			{
				if (cell.LeftCell is NWLBoxCell && !(cell.LeftCell as NWLBoxCell).AllowParallelBranch)
				{
					break;
				}
				cell = cell.LeftCell as INeighborCells;
				if (cell is AbstractNWLConnectorCell)
				{
					AbstractNWLConnectorCell c = cell as AbstractNWLConnectorCell;
					// An output brace opens a parallel section seen from the right. The walk jumps
					// left to the input brace with the same item id and continues from there
					// without marking cells inside.
					if (c is NWLBraceConnectorCell && !c.Input)
					{
						long lItemId = c.GetItemId;
						INeighborCells next = c.LeftCell as INeighborCells;
						while (next is AbstractNWLCell)
						{
							AbstractNWLConnectorCell ncc = next as AbstractNWLConnectorCell;
							if (ncc is NWLBraceConnectorCell && ncc.Input && ncc.GetItemId == lItemId)
							{
								break;
							}
							next = next.LeftCell as INeighborCells;
						}
						cell = next;
					}
					else if (c is NWLBraceConnectorCell && c.Input)
					{
						break;
					}
					else
					{
						c.PossibleEndPoint = true;
					}
				}
			}

			// The rightward walk mirrors the leftward one, with input and output braces swapped.
			cell = startCell;
			if (cell != null && cell.RightCell is AbstractNWLConnectorCell && !(cell.RightCell is NWLBraceConnectorCell))
			{
				cell = cell.RightCell as INeighborCells;
			}

			while (cell != null)
			{
				if (cell.RightCell is NWLBoxCell && !(cell.RightCell as NWLBoxCell).AllowParallelBranch)
				{
					break;
				}
				cell = cell.RightCell as INeighborCells;
				if (cell is AbstractNWLConnectorCell)
				{
					AbstractNWLConnectorCell c = cell as AbstractNWLConnectorCell;
					if (c is NWLBraceConnectorCell && c.Input)
					{
						long lItemId = c.GetItemId;
						INeighborCells next = c.RightCell as INeighborCells;
						while (next is AbstractNWLCell)
						{
							AbstractNWLConnectorCell ncc = next as AbstractNWLConnectorCell;
							if (ncc is NWLBraceConnectorCell && !ncc.Input && ncc.GetItemId == lItemId)
							{
								break;
							}
							next = next.RightCell as INeighborCells;
						}
						cell = next;
					}
					else if (c is NWLBraceConnectorCell && !c.Input)
					{
						break;
					}
					else
					{
						c.PossibleEndPoint = true;
					}
				}
			}
		}

    #endregion // Endpoints

    #region Paste / Euro 2004

    /// <summary>
    /// Moves subnetworks. Adjusts offset measures.
    /// </summary>
    private void LayoutDestinations(BranchInformation branchInformation)
    {
      // Lays out one branch's destinations in a column at the current x. The first lines its input
      // up with the branch y, and each later one goes one standard height below the previous
      // bottom. Each gets a connection and a branch connector on its left; outgoing branches are
      // laid out recursively, and a vertical line ties the column together. _xOffset is restored
      // for each destination, and _yOffset ends below the lowest one.
      int[] destinations = branchInformation.Destinations;

      int storeXNX = _xOffset;         
      int storeYNX = _yOffset;

      int yCurr    = 0;
      int yOffsetBottom = 0;

      bool firstIteration = true;

      int yConnector = 0;
      AbstractNWLConnectorCell formerBranchCell = null;
      int yOffsetFirstSub = 0;

			for (int i = 0; i < destinations.Length; i++)
			{
        int nw             = destinations[i];
        SubNetworkInfo sni = _snis[nw];         
        // The recursive bounding box, taken before layout, is in the subnetwork's own coordinates
        // and only gives the top used below.
        Rectangle r        = GetBoundingBoxOfSubnetwork(sni, true);          // recursive

				// Is the Box a Demux?
				bool fIsDemux = false;
				// Only a demux whose variable matches this destination's input branch accepts
				// jumps, returns and coils and may be deleted.
				if (_inw.GetTree(nw) is IBoxTreeDemux)
				{
					IBoxTreeDemux td = _inw.GetTree(nw) as IBoxTreeDemux;
					fIsDemux = (td.VarId == sni._iIn);
				}

				NWLBranchConnectorCell bc = new NWLBranchConnectorCell(-1, false, i);
			
        if (firstIteration)
				{
          // Example: branch y 200 and input level 30 put the subnetwork at 170, so its input meets
          // the branch line.
          yCurr            = storeYNX - sni._yInLevel;
          BoxTreePainter.SetMutualHorizontalNeighborLinks(_cellLastSubnetwork as INeighborCells, bc);
					firstIteration = false;
				} 
        else
				{
					// Example: previous bottom 300, box top -10 and _hStd 20 give 330, so the box
					// top lands at 320, one standard height below.
					yCurr            = yOffsetBottom - r.Y + _hStd;
				}

        // Subnetwork 
        int xNX = storeXNX;
        int yNX = yCurr;
        int yOffsetSub = 0;
        r = LayoutSubnetwork(sni, xNX, yNX, out yOffsetSub);
        if (i == 0)
        {
          yOffsetFirstSub = yOffsetSub;
        }

				// Connector
				{
          // The connector y includes any vertical offset LayoutSubnetwork applied to this
          // subnetwork.
          yConnector = yCurr + sni._yInLevel;

          NWLConnectionCell cellConnector = new NWLConnectionCell();
          cellConnector.Size = new Size(_iConnectorWidth, 0);
          cellConnector.Location = new Point(storeXNX - _iConnectorWidth, yConnector + yOffsetSub);
          cellConnector.Online = branchInformation.Online;
					_networkCell.Cells.Add(cellConnector);

          bc.Width = _iConnectorWidth;
          bc.Location = new Point(storeXNX - _iConnectorWidth, yConnector - _iConnectorHeight / 2 + yOffsetSub);
          bc.Height = _iConnectorHeight;
          // Horizontal links join the branch connector to the subnetwork's first cell, and
          // vertical links join it to the previous destination's connector.
          BoxTreePainter.SetMutualHorizontalNeighborLinks(bc, sni.CellConnectedToInBranch as INeighborCells);
          BoxTreePainter.SetMutualVerticalNeighborLinks(bc, formerBranchCell);
          INWLItem nwl = _inw.GetItemById(sni._lInId);
          if (nwl != null)
          {
            // Only one modification flag is copied, in the order Changed, Added, Deleted.
            if ((nwl as IModification).Changed)
            {
              bc.Changed = true;
            }
            else if ((nwl as IModification).Added)
            {
              bc.Added = true;
            }
            else if ((nwl as IModification).Deleted)
            {
              bc.Deleted = true;
            }
          }
          bc.Tag = NWLElementPosition.Combine(sni._lInId, NWLElementPosition.DemuxLine);
					bc.Attrs = Attr.Connector;
          bc.Online = branchInformation.Online;
                   
					bc.Accepts = Accepts.Contact | Accepts.Box | Accepts.Assign;

					if (fIsDemux)
					{
						bc.Accepts |= Accepts.Jump | Accepts.Return | Accepts.Coil;
						bc.CanDelete = true;
					}
					else
					{
						bc.CanDelete = false;
					}
					_networkCell.Cells.Add(bc);
				}

				if (sni._iOut != -1)
				{
					int out_index = Common.GetOutputBranch(_branches, nw);

					System.Diagnostics.Debug.Assert(out_index != -1);

					BranchInformation bio = _branches[out_index];

          // A nested branch starts two connector widths right of this subnetwork, at its output
          // level.
          _xOffset = r.Right + 2 * _iConnectorWidth;
          _yOffset = yCurr + sni._yOutLevel;

          NWLConnectionCell cellConnectorOut = new NWLConnectionCell();
          cellConnectorOut.Size = new Size(_iConnectorWidth, 0);
          cellConnectorOut.Location = new Point(r.Right, _yOffset);
          cellConnectorOut.Online = bio.Online;
          cellConnectorOut.Tag = NWLElementPosition.Combine(sni._lOutId, NWLElementPosition.OperandOut);
					_networkCell.Cells.Add(cellConnectorOut);

          _cellLastSubnetwork = sni.CellConnectedToOutBranch;

					LayoutDestinations(bio);

					// The recursion leaves _yOffset one standard height below its own lowest
					// destination, so the next sibling clears the nested column.
					yOffsetBottom = Math.Max(_yOffset - _hStd, r.Bottom);
				}
				else
				{
          yOffsetBottom = r.Bottom;
				}
        formerBranchCell = bc;
        // The first branch connector ever created becomes the network's last navigation cell.
        if (_networkCell != null && _networkCell.NavigationLastCell == null)
        {
          _networkCell.NavigationLastCell = bc;
        }
			}

      // Vertical line from the branch y down to the last destination's connector. Its Peg is
      // offset by the first destination's vertical offset.
      NWLConnectionCell gotoBack = new NWLConnectionCell();
      gotoBack.Location = new Point(storeXNX - _iConnectorWidth, storeYNX);
      gotoBack.Size = new Size(0, yConnector - storeYNX);
      gotoBack.Online = branchInformation.Online;
      gotoBack.Peg = new Point(-1, -1 + yOffsetFirstSub);

      _networkCell.Cells.Add(gotoBack);
      _yOffset = yOffsetBottom + _hStd;
		}

    /// <summary>
    /// Places every subnetwork. Without branches it stacks several subnetworks, or places the only
    /// one. With branches it lays out the chain from the initial subnetwork's output branch and
    /// then stacks whatever was not placed. Finally it moves all cells down if a subnetwork reaches
    /// above y = 0 or overlaps the header.
    /// </summary>
    private void LayoutAllSubnetworks(BranchExplorer branchExplorer)
    {
			_subnetworkLayouted = new bool[_snis.Length];

			SubNetworkInfo sni = _snis[Math.Max(branchExplorer.InitialSubnetwork, 0)];

			// ---

			_xOffset = _p.X + _hStd / 2 - 4;

			// ---

			_yOffset = _p.Y;

			int yOffsetSub = 0;
			if (_branches == null)
			{
				// Several unbranched subnetworks are stacked with one standard height between
				// them.
				if (_snis.Length > 1)
				{
					for (int i = 0; i < _snis.Length; i++)
					{
            Rectangle r = LayoutSubnetwork(_snis[i], _xOffset, _yOffset, out yOffsetSub);
            _yOffset += r.Height + _hStd;
					}
				}
				else
				{
					Rectangle r = LayoutSubnetwork(sni, _xOffset, _yOffset, out yOffsetSub);
					_xOffset = r.Right;
          _yOffset = r.Bottom;
				}
			}
			else
			{
			// The initial subnetwork's output branch index selects the branch to lay out first.
			int index = sni._iOut;
			BranchInformation bi = _branches[index];
			
			int w = bi.Source;
			NetworkBounds(bi, sni._yOutLevel);
			// NetworkBounds measures the topmost y relative to the start level. Subtracting it
			// puts that top at _p.Y. Example: _p.Y 120 and _yTop -40 give 160.
			_yOffset = _yOffset - _yTop;
			if (w != BranchInformation.NO_INPUT_BRANCH)
			{
				SubNetworkInfo s = _snis[w];
				Rectangle r = LayoutSubnetwork(s, _xOffset, _yOffset, out yOffsetSub);
				
				_xOffset = r.Right + 2 * _iConnectorWidth;
				_yOffset += s._yOutLevel;

				// Connector ---
				NWLConnectionCell cell	= new NWLConnectionCell();
				
				cell.Size						= new Size(_iConnectorWidth, 0);
				cell.Location					= new Point(r.Right, _yOffset);
				cell.Online					= bi.Online;
				cell.Tag							= NWLElementPosition.Combine(s._lOutId, NWLElementPosition.OperandOut);

				_networkCell.Cells.Add(cell);

				_cellLastSubnetwork = s.CellConnectedToOutBranch;

				LayoutDestinations(bi);
			}
		
			// Subnetworks not placed through branches start again at the left margin, one standard
			// height below.
			_xOffset = _p.X + _hStd / 2 - 4;

			_yOffset += _hStd;

			for (int i = 0; i < _subnetworkLayouted.Length; i++)
			{
				if (!_subnetworkLayouted[i])
				{
          int yOffsetRest = 0;
          Rectangle r = LayoutSubnetwork(_snis[i], _xOffset, _yOffset, out yOffsetRest);
          _yOffset += r.Height + _hStd;
				}
			}
		}
		

		// Look for subnetworks heights in negative direction

    int delta = 0;
    // Moves all cells down when any subnetwork's box extends above 0. Example: a top of -12 moves
    // everything by 16.
    foreach (SubNetworkInfo tmpSni in _snis)
    {
      if (tmpSni != null)
      {
        Rectangle r = GetBoundingBoxOfSubnetwork(tmpSni, false);
        if (r.Y < 0)
        {
          int d = Math.Abs(r.Y);
          if (d > delta)
            delta = d;
        }
      }
    }
      if (delta > 0)
      {
        delta += 4;   // Necessary so that boxes do not collide with toolbar...
        Common.MoveCells(_inw.Id, _networkCell, 0, delta);
      }

      // Then moves all cells down when a subnetwork overlaps the header, by the largest overlap
      // height plus 8. Example: overlap 10 moves by 18.
      int deltaY = 0;
      foreach (SubNetworkInfo tmpSni in _snis)
      {
        if (tmpSni != null)
        {
          Rectangle r = GetBoundingBoxOfSubnetwork(tmpSni, false);
          if (r.IntersectsWith(_networkHeaderBounds))
          {
            if (Rectangle.Intersect(r, _networkHeaderBounds).Height > deltaY)
              deltaY = Rectangle.Intersect(r, _networkHeaderBounds).Height;
          }
        }
      }
      if (deltaY > 0)
      {
        deltaY += 8;
        Common.MoveCells(_inw.Id, _networkCell, 0, deltaY);
      }
    }

    /// <summary>
    /// Moves one subnetwork's cells so its box starts at xStart, at y yStart, and returns the box
    /// in final coordinates. yOffset returns the extra vertical shift applied so that callers can
    /// place connectors. It then either refines braces or wraps the formation, and marks the
    /// subnetwork as placed.
    /// </summary>
    private Rectangle LayoutSubnetwork(SubNetworkInfo sni, int xStart, int yStart, out int yOffset)
    {
			yOffset = 0;
      Rectangle rbb = Rectangle.Empty;

      if (sni != null)
      {
				rbb = GetBoundingBoxOfSubnetwork(sni, false);
				// The incoming connection is stretched left to the box's left edge. Example: x 50
				// and box left 20 give 30 more width, starting at 20, and its vertical line moves
				// by the same 30.
				if (sni._iInBranchConnectionCell > 0)
				{
          NWLConnectionCell cell = _networkCell.Cells[sni._iInBranchConnectionCell] as NWLConnectionCell;
					if (cell != null)
					{
						int delta = cell.Location.X - rbb.X;
						cell.Width += delta;
						cell.Location = new Point(rbb.X, cell.Location.Y);
						if (cell.VerticalLinePos > 0)
							cell.VerticalLinePos += delta;
					}
				}
        else if (sni.CellConnectedToInBranch != null)
        {
          // Without a stored connection index, an incoming main connector is stretched to the
          // box's left edge in the same way.
          NWLMainConnectorCell cell = sni.CellConnectedToInBranch as NWLMainConnectorCell;
          if (cell != null)
          {
            int delta = cell.Location.X - rbb.X;
            cell.Width += delta;
            cell.Location = new Point(rbb.X, cell.Location.Y);
          }
        }

				// Aligns the leading cells of parallel alternatives before the box is used for
				// placement.
				LeftAlign(sni.Formation);

				int right = 0;
				for (int i = 0; i < sni.Alignments.Right.Count; i++)
				{
					CellSet s = sni.Alignments.Right[i];
					
					// Normal mode 
					int n = _xWindowWidth - rbb.Width - xStart;

					// Right-aligned sets move by the free space right of the subnetwork. Example:
					// W 800, width 500 and xStart 106 give 194. Their connection cell widens by
					// the same amount and starts at the set's original left.
					if (n > 0)
					{
						Common.MoveCells(_networkCell, s.iStartIndex, s.iEndIndex, n, 0);
				    right = Math.Max(right, n);
            NWLConnectionCell cellConn = s.ConnectionCell;
            if (cellConn != null)
            {
              cellConn.Width += n;
              cellConn.Location = new Point(s.r.Left, cellConn.Location.Y);
            }
          }
				}
				rbb.Width += right;

				// Example: box left -30 and xStart 106 give a move of 136, so the box starts at
				// 106.
				xStart += -rbb.Left;

				// Only when the formation input lies below its top and the input level exceeds it,
				// the subnetwork is moved down by |top| + input level and its output level
				// follows.
				if (sni.Formation.Input.Y > 0)
				{
					if (sni._yInLevel > sni.Formation.Input.Y)
					{
						yOffset = Math.Abs(rbb.Y) + sni._yInLevel;
						yStart += yOffset;
						sni._yOutLevel += yOffset;
					}
				}

				Common.MoveCells(_networkCell, sni._iStart, sni._iEnd, xStart, yStart);
				rbb.Offset(xStart, yStart);

				// Refining and wrapping exclude each other: line breaks off refines braces, and
				// line breaks on without branches wraps.
				if (! _bLineBreaksEnabled)
				{
					RefineNetwork(sni);
				}

				if (_bLineBreaksEnabled && _branches == null)
				{
					InvalidateAllBoundingBoxes(sni.Formation);
					ProcessCluster(sni.Formation, rbb);
				}

				_subnetworkLayouted[sni.SubnetworkIndex] = true;
			} 
			return rbb;
    }
    
    #region Alignment, Process Clusters

    /// <summary>
    /// Only the given formation is invalidated, and only when it derives from AbstractFormation.
    /// </summary>
    private void InvalidateAllBoundingBoxes(IFormation formation)
    {
      if (formation is AbstractFormation)
        (formation as AbstractFormation).InvalidateBounds();
    }

    /// <summary>
    /// Aligns the first cells of parallel alternatives and returns the leading particle of the
    /// formation. The result may be null.
    /// </summary>
    private Particle LeftAlign(IFormation formation)
    {
      Particle result = null;

      if (formation is FormationAND)
      {
        // search for a right connection ...
        IFormation[] elements = (formation as FormationAND).Elements;
        Particle[] pds = new Particle[elements.Length];
        System.Diagnostics.Debug.Assert(elements.Length >= 1);

        for (int i = 0; i < elements.Length; i++)
        {
          pds[i] = LeftAlign(elements[i]);
        }
        // A sequence leads with its first element, or with the second when the first is a
        // Neutrino.
        result = elements[0] is Neutrino ? pds[1] : pds[0];
      }
      else if (formation is FormationOR)
      {
        FormationOR or = (FormationOR)formation;
        IFormation[] elements = or.Elements;
        // xMin starts at 0, so alternatives are aligned at 0 or further left. Example: leading
        // lefts 10 and 30 both move to 0.
        int xMin = 0;
        Particle[] pds = new Particle[elements.Length];
        for (int i = 0; i < elements.Length; i++)
        {
          pds[i] = LeftAlign(elements[i]);
          if (pds[i] != null)
            xMin = Math.Min(xMin, pds[i].BoundingBox.Left);
        }

        IFormation strings = or.Strings;
        System.Diagnostics.Debug.Assert(strings != null);

        for ( int i = 0; i < elements.Length; i++)
        {
          if (pds[i] != null)
          {
            int offsetX = pds[i].BoundingBox.Left - xMin;
            if (offsetX != 0)
            {
              // The alternative moves left, and its closing string moves too and widens by the
              // same amount, so its right end stays put. Only an alternative already at xMin
              // becomes the result.
              elements[i].Move(-offsetX, 0);

              System.Diagnostics.Debug.Assert(strings.Elements != null);
              if (strings.Elements[i] != null)
              {
                strings.Elements[i].Move(-offsetX, 0);
                (strings.Elements[i] as Particle).Cell.Width += offsetX;
              }
            }
            else
              result = pds[i];
          }
        }
      }
      else if (formation is Cluster)
      {
        Cluster cluster = formation as Cluster;
        IFormation[] elements = cluster.Elements;
        int xMin = 0;
        Particle[] pds = new Particle[elements.Length];
        for (int i = 0; i < elements.Length; i++)
        {
          pds[i] = LeftAlign(elements[i]);
          if (pds[i] != null)
            xMin = Math.Min(xMin, pds[i].BoundingBox.Left);
        }

        IFormation strings = cluster.Strings;
        System.Diagnostics.Debug.Assert(strings != null);

        for ( int i = 0; i < elements.Length; i++)
        {
          if (pds[i] != null)
          {
            int offsetX = pds[i].BoundingBox.Left - xMin;
            if (offsetX != 0)
            {
              // In a cluster only inputs led by a contact or terminator connector are aligned.
              if (pds[i].Cell is NWLContactCell || pds[i].Cell is NWLTerminatorConnectorCell)
              {
                elements[i].Move(-offsetX, 0);

                System.Diagnostics.Debug.Assert(strings.Elements != null);
                strings.Elements[i].Move(-offsetX, 0);
                (strings.Elements[i] as Particle).Cell.Width += offsetX;
              }
            }
            else
              result = pds[i];
          }
        }
      }
      else if (formation is Network)
      {
        IFormation unknownFormation = (formation as Network).Source;
        result = LeftAlign(unknownFormation);
      }
      else if (formation is Atom)
      {
        Atom atom = (Atom) formation;
        if (atom.Elements != null && atom.Elements.Length != 0)
          result = LeftAlign(atom.Elements[0]);
      }
      else if (formation is Particle)
      {
        result = formation as Particle;
      }
      else if (!(formation is Neutrino) && formation is Formation)
      {
        // covers the cases not handled above ...
        if (formation.Elements.Length != 0)
          result = LeftAlign(formation.Elements[0]);
      }
      return result;
    }

    /// <summary>
    /// Indent of a wrapped row from the formation's left edge, and the extra length added to OR
    /// output lines.
    /// </summary>
    const int KMAXWIDTH = 20;
    /// <summary>
    /// Wraps a formation whose right edge passes maxw, working recursively. Sequences break into
    /// rows, OR branches are restacked, clusters stack their inputs, and networks pull their
    /// destination left. Connection cells are added or resized to keep every part joined.
    /// </summary>
    private void ProcessCluster(IFormation formation, Rectangle subNetworkBoundingBox)
    {
      Rectangle r     = formation.BoundingBox;
      Point ul        = r.Location;
      // Example: W 800 and _hStd 20 give a limit of 640.
      int maxw        = _xWindowWidth - _hStd * 8;
      if (r.Right > maxw)
      {
        if (formation is FormationAND)
        {
          int dx = 0;
          int dy = 0;
          int yLast = 0;
          Point pPrev = Point.Empty;
          INWLOnlineValue onLast = null;

          // wrap if necessary
          for (int i = 0; i < formation.Elements.Length; i++)
          {
            IFormation element = formation.Elements[i];
            Rectangle br = element.BoundingBox;
            // Elements that fit record the lowest bottom, the output point and the online value,
            // which the next wrap connects from.
            if (br.Right < maxw)
            {
              yLast = Math.Max(yLast, br.Bottom);
              pPrev = (element as AbstractFormation).OutputAbsolute;
              onLast = (element as AbstractFormation).Online;
            }
            else
            {
              int firstToMove;
              // The first element that passes the limit wraps to a new row when it fits the width
              // and is not the first. Otherwise it is wrapped internally, and the following
              // elements move by how much its output point moved.
              if (br.Width < maxw && i > 0)
              /* possibly wrap */
              {
                // Example: element left 700, formation left 100 and KMAXWIDTH 20 give dx -580, so
                // the row starts at 120.
                dx = -(br.Left - formation.BoundingBox.Left - KMAXWIDTH);

                Point p1 = pPrev;
                int h;
                int w;

                // Example: lowest bottom 300, previous output y 250 and _hStd 20 give h 70. With
                // input y 15 the row moves down by 105.
                h = yLast - p1.Y + _hStd;
                w = -dx;

                p1.Offset(dx + 1, 0);
              
                int y2 = h + element.Input.Y + _hStd;

                dy = y2;

                NWLBendedConnectionCell cell = new NWLBendedConnectionCell();
                cell.Size = new Size(Point.Empty);
                cell.Location = p1;
                cell.SetSize(w, 0, 0, y2, h);
                cell.Arrow = true;
                cell.Online = onLast;

                _networkCell.Cells.Add(cell);

                firstToMove = i;
              }
              else
              {
                Point o = (element as AbstractFormation).OutputAbsolute;

                ProcessCluster(element, subNetworkBoundingBox);
                Point p1 = Point.Subtract((element as AbstractFormation).OutputAbsolute, new Size(o));

                dx = p1.X;
                dy = p1.Y;

                firstToMove = i + 1;
              }

              // Later elements are checked at their moved positions, so a row can wrap again.
              for (int j = firstToMove; j < formation.Elements.Length; j++)
                formation.Elements[j].Move(dx, dy);

              onLast = (element as AbstractFormation).Online;
              yLast = Math.Max(yLast, element.BoundingBox.Bottom);
              pPrev = (element as AbstractFormation).OutputAbsolute;
            }
          }
          (formation as AbstractFormation).InvalidateBounds();

          // Input is recomputed relative to the original top-left and Output relative to the new
          // box.
          IFormation firstElement = formation.Elements[0];

          Point p = Point.Subtract(firstElement.BoundingBox.Location, new Size(ul));
          p.Offset(firstElement.Input);
          formation.Input = p;

          IFormation lastElement = formation.Elements[formation.Elements.Length - 1];
          Point q = Point.Subtract(lastElement.BoundingBox.Location, new Size(formation.BoundingBox.Location));
          q.Offset(lastElement.Output);
          formation.Output = q;
        }
        else if (formation is FormationOR)
        {
          // Every branch is wrapped, and each later branch moves down by the branch's height minus
          // 32.
          Rectangle r0 = formation.BoundingBox;
          int dx = 0;
          int dy = 0;
          int w = 0;
          for (int i = 0; i < formation.Elements.Length; i++)
          {
            IFormation element = formation.Elements[i];
            ProcessCluster(element, subNetworkBoundingBox);
            Rectangle r1 = element.BoundingBox;
            dy = r1.Height - 32;
            w = Math.Max(w, r1.Width);
            for (int j = i + 1; j < formation.Elements.Length; j++)
              formation.Elements[j].Move(dx, dy);
          }

          IFormation[] strings = (formation as FormationOR).Strings.Elements;
          System.Diagnostics.Debug.Assert(strings.Length == formation.Elements.Length, "Unbalanced strings");
          for (int i = 0; i < formation.Elements.Length; i++)
          {
            IFormation element = formation.Elements[i];
            Point p = element.Output;
            Point q = p;
            q.Offset(element.BoundingBox.Location);

            NWLConnectionCell cell;
            Particle particle = strings[i] as Particle;
            // Each branch's output line runs to a common right edge. A missing string cell is
            // created and inserted into Strings at the branch's position.
            if (particle != null && particle.Cell is NWLConnectionCell)
            {
              cell = particle.Cell as NWLConnectionCell;
            }
            else
            {
              cell = new NWLConnectionCell();

              cell.Attrs = Attr.Connector;
              cell.Online = (element as AbstractFormation).Online;
              _networkCell.Cells.Add(cell);

              particle = new Particle(cell);

              (formation as FormationOR).Strings.RemoveElement(i);
              (formation as FormationOR).Strings.InsertElement(particle, i);
            }

            cell.Location = q;
            cell.Size = new Size(w - p.X + KMAXWIDTH - 3, 0);

          }
          (formation as AbstractFormation).InvalidateBounds();

          IFormation firstElement = formation.Elements[0];
          Point p1 = Point.Subtract(firstElement.BoundingBox.Location, new Size(ul));
          p1.Offset(firstElement.Input);
          formation.Input = p1;

          IFormation lastElement = formation.Elements[formation.Elements.Length - 1];
          Point p2 = Point.Subtract(firstElement.BoundingBox.Location, new Size(ul));
          p2.Offset(firstElement.Output);

          // Output lies on the right edge at the first branch's output level.
          formation.Output = new Point(formation.BoundingBox.Width, p2.Y);

          // Subnetwork ...
          int deltaY = lastElement.BoundingBox.Location.Y - firstElement.BoundingBox.Location.Y;
          int yOutput = (lastElement.BoundingBox.Y + lastElement.Output.Y) - (firstElement.BoundingBox.Y + firstElement.Output.Y);

          // The brace on the left spans the branch tops, the one on the right sits at the right
          // edge spanning the output levels, and the optional drop target sits right of the widest
          // branch.
          if (formation.Auxiliary != null && formation.Auxiliary.Elements.Length >= 2)
          {
            r0 = formation.BoundingBox;
            Particle p0 = formation.Auxiliary.Elements[0] as Particle;
            Particle p1o = formation.Auxiliary.Elements[1] as Particle;

            NWLBraceConnectorCell c0 = p0.Cell as NWLBraceConnectorCell;
            NWLBraceConnectorCell c1 = p1o.Cell as NWLBraceConnectorCell;

            if (c0 != null)
              c0.Height = deltaY;
            if (c1 != null)
              c1.Location = new Point(r0.Right, r0.Location.Y + p2.Y);
            if (c1 != null)
              c1.Height = yOutput;

            if (formation.Auxiliary.Elements.Length > 2)
            {
              NWLDropTargetConnectorCell cell = ((formation.Auxiliary.Elements[2] as Particle).Cell as NWLDropTargetConnectorCell);
              if (cell != null)
                cell.Location = new Point(w + ul.X + 25, c1.Location.Y - 4);
            }
          }
        }
        else if (formation is Cluster)
        {
          Cluster cluster = formation as Cluster;

          Rectangle _outer = cluster.BoundingBox;
          Rectangle _inner = cluster.Main.BoundingBox;
          Rectangle _box   = cluster.InputsBoundingBox;
          // Clusters with more than three elements or an input box narrower than 150 are left as
          // they are.
          if (cluster.Elements.Length > 3)
            return;

          if (_box.Width < 150)
            return;

          // Horizontal room for one bend per extra input: three inputs take 2 * LEG_LENGTH.
          int s = (cluster.Elements.Length - 1) * NWLConnectionCell.LEG_LENGTH;
          IFormation[] elements = cluster.Elements;
          int yDown = 0;
          // Inputs fitting within the limit are stacked under the first at the outer left,
          // LEG_LENGTH apart. Otherwise each input is wrapped first and all later ones pushed
          // below it.
          if (_box.Right < maxw)
          {
            bool first = true; 
            for (int i = 0; i < cluster.Elements.Length; i++)
            {
              IFormation element = elements[i];
              Rectangle sb = element.BoundingBox;
              if (!element.CanBeSkipped)
              {
                int dy;
                int dx;
                if (first)
                {
                  dx = 0;
                  dy = 0;
                  first = false;
                }
                else
                {
                  dy = yDown + NWLConnectionCell.LEG_LENGTH - sb.Top;
                  dx = _outer.Left - sb.Left;
                }
                element.Move(dx, dy);
                yDown = element.BoundingBox.Bottom;
              }
            }
            
            _box = cluster.InputsBoundingBox;
          }
          else
          {

               for (int i = 0; i < cluster.Elements.Length; i++)
                {
                  IFormation element = elements[i];
                  {
                    if (!element.CanBeSkipped)
                    {
                      ProcessCluster(element, subNetworkBoundingBox);
                      Rectangle sb = element.BoundingBox;
                      yDown = Math.Max(yDown, sb.Bottom);
                      for (int j = i + 1; j < formation.Elements.Length; j++)
                    {
                        if (!cluster.Elements[j].CanBeSkipped)
                        {
                          int dy;
                          int dx;
                          dy = yDown + NWLConnectionCell.LEG_LENGTH - cluster.Elements[j].BoundingBox.Top;
                          dx = _outer.Left - cluster.Elements[j].BoundingBox.Left;

                          cluster.Elements[j].Move(dx, dy);
                        }
                    }
                    }
                  }
                }

            // Outside LD the stack bottom is taken from the last element rather than the running
            // maximum.
            if (_dmGlobalMode != NWLDisplayMode.LD)
              yDown = cluster.Elements[formation.Elements.Length - 1].BoundingBox.Bottom;
          }
          cluster.InvalidateBounds();
          
          // The main part is moved below the stacked inputs, or in LD beside the
          // parent when it fits. Each input is then joined to it by a bent connection cell, one
          // LEG_LENGTH apart per input.
          int ux = _outer.Left - _inner.Left + s + 36;
          // The main part goes below the stacked inputs by s plus two leg lengths.
          int uy = yDown + s - cluster.Main.BoundingBox.Top + NWLConnectionCell.LEG_LENGTH + NWLConnectionCell.LEG_LENGTH;
 
          bool move = false;
          if (_dmGlobalMode == NWLDisplayMode.LD)
          {
            // In LD the main part goes beside the parents, at their top, when its width plus 36
            // still fits within the limit. Connections then run straight without arrows.
            if (cluster.ParentsBoundingBox.Right + cluster.Main.BoundingBox.Width + 36  < maxw)
            {
              ux = ux + cluster.ParentsBoundingBox.Right - 36 - s;
              uy = cluster.ParentsBoundingBox.Top - 1;
              move = true;
            }
          }
          cluster.Main.Move(ux, uy);
          cluster.InvalidateBounds();

          Point yOff = Point.Subtract(cluster.Main.BoundingBox.Location, new Size(cluster.BoundingBox.Location));

          cluster.Output = Point.Add(yOff, new Size(cluster.Main.Output));
          yDown+= NWLConnectionCell.LEG_LENGTH;
          int xMaxRight = 0;
          int dx1 = _outer.Left + NWLConnectionCell.LEG_LENGTH;
          int dy1 = 0;
          // When some inputs can be skipped, every connector is lengthened by the widest
          // non-cluster input.
          bool hasCanBeSkipped = cluster.Elements.Any(p => p.CanBeSkipped);
          // Inputs are joined from last to first, each one LEG_LENGTH further right and lower, so
          // the bends do not overlap.
          for (int i = cluster.Elements.Length - 1; i >= 0; i--)
          {
            IFormation element = elements[i];
            Rectangle b = element.BoundingBox;
            if (!element.CanBeSkipped)
            {
              Point dp1 = (element as AbstractFormation).OutputAbsolute;
              if (element is Cluster)
                xMaxRight = Math.Max(xMaxRight, (element as Cluster).Main.BoundingBox.Right + 9);
              else
                xMaxRight = Math.Max(xMaxRight, dp1.X);
              Point p1 = new Point(dx1, dp1.Y);
              p1.Offset(1, 0);
              bool showArrow = true;
              int yP2;
              int xP2Final;
              int dw2;
              int dh2;
              int wConnector;
              if (move && _dmGlobalMode == NWLDisplayMode.LD)
              {
                p1 = (element as AbstractFormation).OutputAbsolute;
                dh2 = 0;
                dw2 = 0;

                yP2 = cluster.Main.BoundingBox.Y + cluster.Inputs[i].Y - p1.Y;
                xP2Final = p1.X + dw2 - dp1.X;

                wConnector = cluster.Main.BoundingBox.Left - p1.X;
                showArrow = false;
              }
              else
              {
                // Outside the LD side placement the bend drops to the running stack bottom and
                // runs at least to the rightmost input end seen so far.
                dh2 = yDown + dy1 - p1.Y;
                dw2 = b.Left + element.Output.X - dx1;
                dw2 = Math.Max(dw2, xMaxRight - dx1);
                yP2 = cluster.Main.BoundingBox.Y + cluster.Inputs[i].Y - p1.Y;
                xP2Final = p1.X + dw2 - dp1.X;
                wConnector = _outer.Left + s + 36 - p1.X;
              }

              if (hasCanBeSkipped)
              {
                wConnector += cluster.Elements.Where(p => !(p is Cluster)).Max(q => q.BoundingBox.Width);
              }

              {
                NWLBendedConnectionCell cell = new NWLBendedConnectionCell();
                cell.Size = new Size(Point.Empty);
                cell.Location = p1;
                cell.SetSize(dw2, xP2Final, wConnector, yP2, dh2);
                cell.Arrow = showArrow;
                cell.Online = (element as AbstractFormation).Online;

                _networkCell.Cells.Add(cell);
              }
              // The original output strings are collapsed to zero size, because the bent cells now
              // carry the connection.
              IFormation outputFormation = cluster.Strings;
              (outputFormation.Elements[i] as Particle).Cell.Width = 0;
              (outputFormation.Elements[i] as Particle).Cell.Height = 0;
              ((outputFormation.Elements[i] as Particle).Cell as NWLConnectionCell).VerticalLinePos = 0;

              xMaxRight = Math.Max(xMaxRight, b.Right);
              yDown += NWLConnectionCell.LEG_LENGTH;
              xMaxRight += NWLConnectionCell.LEG_LENGTH;
              dx1 += NWLConnectionCell.LEG_LENGTH;
            }
          }
          // SpaceRight is the room the bends need beyond the cluster box, never negative.
          cluster.SpaceRight = Math.Max(0, xMaxRight - cluster.BoundingBox.Right - NWLConnectionCell.LEG_LENGTH);
        }
        else if (formation is Network)
        {
          Network network = formation as Network;
          IFormation srcF = network.Source;
          IFormation dstF = network.Destination;
          Rectangle src = srcF.BoundingBox;
          Rectangle dst = dstF.BoundingBox;

          // A network is split when its source ends too far right for the destination to fit after
          // it.
          if (src.Right > _xWindowWidth - (dst.Width - 1))
          {
            ProcessCluster(srcF, subNetworkBoundingBox);
            src = srcF.BoundingBox;

            Point out1 = (srcF as AbstractFormation).OutputAbsolute;
            Point sIn = (dstF as AbstractFormation).InputAbsolute;
            
            int urw = out1.Y - sIn.Y;
            Point ul1 = new Point(src.Right + NWLConnectionCell.LEG_LENGTH, out1.Y);
            ul1.Offset(0, -urw);

            // The destination moves left so it ends at the window edge, but not closer than
            // LEG_LENGTH to the source. Example with LEG_LENGTH 10: destination ending at 1000
            // with W 800, source ending at 500 and destination starting at 700 moves 190 left.
            int dl1 = dst.Right - _xWindowWidth;
            int dl2 = Math.Max(0, src.Right + NWLConnectionCell.LEG_LENGTH - (dst.Left - dl1));
            dl1 -= dl2;
            dstF.Move(-dl1, 0);

            int dRight = Math.Max(0, ul1.X - out1.X);

            // A bent connection without arrow joins the source output to the destination input.
            int dw = (dstF.BoundingBox.Left - srcF.BoundingBox.Right) - 2 * NWLConnectionCell.LEG_LENGTH;
            {
              NWLBendedConnectionCell cell = new NWLBendedConnectionCell();
              cell.Size = new Size(Point.Empty);
              cell.Location = ul1;
              cell.SetSize(NWLConnectionCell.LEG_LENGTH, -dw, - dRight, urw, 0);
              cell.Arrow = false;
              cell.Online = (srcF as AbstractFormation).Online;

              _networkCell.Cells.Add(cell);
            }
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Unions the bounds of the subnetwork's cells in [_iStart, _iEnd), then adds the margins. When
    /// recursive, it also adds the boxes of all destinations of its output branch, recursively. A
    /// subnetwork with no cells gives Rectangle.Empty before margins.
    /// </summary>
    private Rectangle GetBoundingBoxOfSubnetwork(SubNetworkInfo sni, bool bRecursive)
    {
			Rectangle rbb = Rectangle.Empty;
			bool bFirst = true;
			for (int i = sni._iStart; i < sni._iEnd; i++)
			{
        // For layout purposes demux connectors etc. need to consider the entire width and height even, if they currently return empty rects.
        GfxCell cell = _networkCell.Cells[i];

				// Braces count only when doubled, and drop targets never count.
				NWLBraceConnectorCell bc = cell as NWLBraceConnectorCell;
				if (bc == null || bc.Doubled)
				{
          if (!(cell is NWLDropTargetConnectorCell))
          {
          if (bFirst)
          {
            rbb = cell.Bounds;
            bFirst = false;
          }
          else if (cell.Height < 0)   // negative height used for dynamic cells, e.g. powerrail oriented connectors
          {
						// A cell with negative height is counted upward from its top. Example: top
						// 100 and height -30 give y 70 with height 30.
						Rectangle r = new Rectangle(cell.Left, cell.Bottom, cell.Width, -cell.Height);
						rbb = Rectangle.Union(rbb, r);
					}
					else
					{
            rbb = Rectangle.Union(rbb, cell.Bounds);
					}
          }
        }
			}

			// The left margin extends the box to the left, and the margin width extends it to the
			// right.
			if (sni._margins.IsEmpty == false)
			{
				rbb.X -= sni._margins.Left;
        rbb.Width += sni._margins.Left;
				rbb.Width += sni._margins.Width;
			}

			if (bRecursive)
			{
				if (sni._iOut != -1)
				{
					int o = Common.GetOutputBranch(_branches, sni.SubnetworkIndex);

					System.Diagnostics.Debug.Assert(o != -1);

					BranchInformation bi = _branches[o];
					Rectangle unionRectOfDest = new Rectangle();

					foreach (int destinationRef in bi.Destinations)
					{
						SubNetworkInfo destNwInfo = _snis[destinationRef];
						Rectangle rOld		= GetBoundingBoxOfSubnetwork(destNwInfo, true);
						unionRectOfDest				= Rectangle.Union(unionRectOfDest, rOld);
					}
					rbb								= Rectangle.Union(rbb, unionRectOfDest);
        }
			}
			return rbb;
		}

		private void SetCellAttributs(GfxCell cell, GfxCellAttributes attrs)
		{
			cell.Attributes = attrs;
      cell.DetachAttributesChangedHandler();
			foreach (GfxCell child in cell.Cells)
			{
        SetCellAttributs(child, attrs);
      }
		}

		/// <summary>
		/// Determines the topmost Y level reached by the branch network and stores it in _yTop.
		/// </summary>
		void NetworkBounds(BranchInformation branchInformation, int yStartLevel)
		{
			// Source top = start level - its output level. Example: level 50 and output level 80
			// give -30. The first destination is placed above the current level by its input
			// level, later ones below it, and nested branches recurse from each destination's
			// output level.
			if (branchInformation != null)
			{
				int index = branchInformation.Source;
				if (index != BranchInformation.NO_INPUT_BRANCH)
				{
					SubNetworkInfo sni = _snis[index];
					int yCurr          = yStartLevel - sni._yOutLevel;
					_yTop = Math.Min(_yTop, yCurr);
					
						int[] destinations = branchInformation.Destinations;
						int iCurrentLevel  = yStartLevel;
						bool firstIteration = true;

						for (int i = 0; i < destinations.Length; i++)
						{
							int nw                    = destinations[i];
							SubNetworkInfo sniDest    = _snis[nw];
							if (firstIteration)
							{
								yCurr				= iCurrentLevel - sniDest._yInLevel;
								firstIteration		= false;
							} 
							else
							{
								yCurr				= iCurrentLevel + sniDest._yInLevel;
							}
							_yTop                    = Math.Min(_yTop, yCurr);
							
							// Subnetwork 							
							iCurrentLevel            = yCurr + sniDest._yOutLevel;

							// out
							if (sniDest._iOut != -1)
							{ 
								int out_index				= Common.GetOutputBranch(_branches, nw);

								System.Diagnostics.Debug.Assert(out_index != -1);

								BranchInformation branchInformationFormerStart	= _branches[out_index];

								NetworkBounds(branchInformationFormerStart, iCurrentLevel);
							}
						}
				}
			}
		}
		#endregion // Paste / Euro 2004

    /// <summary>
    /// Merges brace pairs within a subnetwork. When exactly one output brace lies inside an input
    /// brace's bounds and both have the same Doubled flag, the output takes the input's position
    /// and height and the input shrinks to zero size.
    /// </summary>
    internal void RefineNetwork(SubNetworkInfo sni)
    {
			GfxCellCollection cells = _networkCell.Cells;

			LList<NWLBraceConnectorCell> inputs = new LList<NWLBraceConnectorCell>();
			LList<NWLBraceConnectorCell> outputs = new LList<NWLBraceConnectorCell>();

			for (int i = sni._iStart; i < sni._iEnd; i++)
			{
				NWLBraceConnectorCell bc = cells[i] as NWLBraceConnectorCell;
				if (bc != null)
				{
					if (bc.Input)
						inputs.Add(bc);
					else
						outputs.Add(bc);
				}
			}

			foreach (NWLBraceConnectorCell input in inputs)
			{
				int count = 0;
				NWLBraceConnectorCell localOutput = null;
				foreach (NWLBraceConnectorCell output in outputs)
				{
					// Containment test: the union with the output brace equals the input brace's
					// bounds. Example: input (100, 50, 5, 60) contains output (100, 60, 5, 20).
					if (Rectangle.Union(input.Bounds, output.Bounds).Equals(input.Bounds))
					{
						count++;
						localOutput = output;
					}
				}
				if (count == 1 && input.Doubled == localOutput.Doubled)
				{
					localOutput.Location = input.Location;
					localOutput.Height = input.Height;
					input.Size = Size.Empty;
				}
			}
    }

	  /// <summary>
	  /// Next page-break label number. It starts at the constructor value, grows with each label,
	  /// and can be read back after Paint.
	  /// </summary>
	  private int _nPageBreakIndex;
		public int PageBreakIndex
		{
			get { return _nPageBreakIndex; }
			set { _nPageBreakIndex = value; }
		}

		/// <summary>
		/// True once DrawStartPoint found and marked a start cell during Paint.
		/// </summary>
		public bool MarkStartPointSuccessful
		{
			get { return _bStartPointMarked; }
		}

    /// <summary>
    /// Shared with NavigationsCellCreator to find the pin groups of each box.
    /// </summary>
    public LDictionary<long, BoxPinGroups> PinGroupsOfObject
    {
      get { return _pinGroupsOfObject; }
    }
  }
}
