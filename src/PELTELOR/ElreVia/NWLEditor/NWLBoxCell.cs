/*
 * Draws and hit-tests a box element of the network editor: a filled, framed rectangle with an
 * optional icon, status frames and, for extensible inputs, a clickable parenthesis. During a drag
 * the enclosing NWLNetworkCell's drop object drives PaintDropPositions. That method paints the
 * Inside label and the Up and Down arrows, and stores the label rectangle that Contains and
 * GetDropPosition later hit-test. AcceptDropAt decides per object and position what may land
 * there. AddConnector sorts connector cells by direction.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLEditor
{
    class NWLBoxCell : AbstractNWLBasicCell, IHasOnlineValue, INWLDragCell, INWLDropCell
    {
        /// <summary>
        /// Added to Width and Height in DisplayRectangle; at 0 the display rectangle is exactly the
        /// cell size.
        /// </summary>
        static readonly int SHADOW_WIDTH = 0;
        public NWLBoxCell(long lItemId)
            : base(lItemId)
        {
            _inputConnectors = new LList<NWLBoxConnectorCell>();
            _outputConnectors = new LList<NWLBoxConnectorCell>();
        }

        #region IGfxPointAndRectangleProvider Members

        public override Rectangle DisplayRectangle
        {
            get
            {
                return new Rectangle(0, 0, Width + SHADOW_WIDTH , Height + SHADOW_WIDTH);
            }
        }
        #endregion

        #region Painting

        /// <summary>
        /// Draws the icon, then a thick frame for Changed or else Inserted (Changed wins when both
        /// are set), then drop markers while the top-level network cell carries a drop object.
        /// </summary>
        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer(e);
            if (_image != null)
            {
                // ImageLocation is relative to the cell; e.g. a cell at (100,50) with the image at
                // (4,4,16,16) draws at (104,54,16,16).
                Rectangle newRect = new Rectangle(AbsoluteLocation.X + _rImageLocation.X, AbsoluteLocation.Y + _rImageLocation.Y, _rImageLocation.Width, _rImageLocation.Height);
                e.Graphics.DrawImage(this._image, newRect);
            }
            // Aenderungskennzeichen ueberpruefen
            if (Changed)
            {
                Pen pen = PaintObjects.GetThickPen(NWLOptions.Changed);
                e.Graphics.DrawRectangle(pen, AbsoluteBounds);
            }
            else if (Inserted)
            {
                Pen pen = PaintObjects.GetThickPen(NWLOptions.Inserted);
                e.Graphics.DrawRectangle(pen, AbsoluteBounds);
            }
            // Einfüge-Kennzeichen ueberpruefen
            NWLNetworkCell ncell = TopLevelParent as NWLNetworkCell;
            System.Diagnostics.Debug.Assert(ncell != null);
            if (ncell.DropObject != null) // mouse drag
            {
                PaintDropPositions(e, ncell.DropObject, ncell.DropPoint);
            }
        }
        private bool _bExtensible;

        public bool Extensible
        {
            get { return _bExtensible; }
            set { _bExtensible = value; }
        }
        /// <summary>
        /// Fills the box and draws its border, 4 px wide when selected and 1 px otherwise, then the
        /// focus rectangle, the status frame and the parenthesis, so later marks sit on top.
        /// </summary>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            // Rahmen und Hintergrund zeichnen:
           
            Color backColor = Selected ? Color.FromArgb(247, 226, 234) : BackColor;
            Color boundsColor = ControlPaint.Dark(backColor);
            using (Brush brush = new SolidBrush(backColor))
            {
                float width = Selected ? 4 : 1;
                using (Pen pen = new Pen(boundsColor, width))
                {
                    e.Graphics.FillRectangle(brush, AbsoluteBounds);
                    e.Graphics.DrawRectangle(pen, AbsoluteBounds);
                }
            }
            if (Focused)
            {
                Rectangle rect = AbsoluteBounds;
                // The inset of 3 px inside the 4 px selection border, or 2 px inside the thin one,
                // keeps the focus rectangle clear of the frame.
                if (Selected)
                    rect.Inflate(-3, -3);
                else
                    rect.Inflate(-2, -2);
                ControlPaint.DrawFocusRectangle(e.Graphics, rect, boundsColor, backColor);
            }

            // Transparent marks "no status"; the flags are tested as added, deleted, changed,
            // accepted, so the first set flag picks the colour, drawn 1 px outside the border.
            backColor = Color.Transparent;
            if (_bAdded)
                backColor = this.Adapter.ColorAdded;
            else if (_bDeleted)
                backColor = this.Adapter.ColorDeleted;
            else if (_bChanged)
                backColor = this.Adapter.ColorChanged;
            else if (_bAccepted)
                backColor = Color.Gold;
            if (backColor != Color.Transparent)
            {
                Rectangle rect = AbsoluteBounds;
                rect.Inflate(1, 1);
                Pen pen = PaintObjects.GetThickPen(backColor);
                e.Graphics.DrawRectangle(pen, rect);
            }

            DrawExtensibleInputParenthesis(e.Graphics);
        }

        /// <summary>
        /// Spans a parenthesis from the vertical centre of the first extensible text cell to the
        /// lowest centre. It is placed right of the widest such text, measured from the box's left
        /// edge. The rectangle returned is kept in _rPlusBounds for OnClick; with no extensible
        /// cells nothing is drawn and _rPlusBounds keeps its old value.
        /// </summary>
        private void DrawExtensibleInputParenthesis(Graphics graphics)
        {
            int iExtensibles = Enumerable.Count(Cells, p => p is NWLUnselectableTextCell && (p as NWLUnselectableTextCell).Extensible);
            if (iExtensibles > 0)
            {
                int iTop = -1;
                int iBottom = -1;
                int iMaxTextWidth = -1;
                foreach (GfxCell cell in Enumerable.Where(Cells, p => p is NWLUnselectableTextCell && (p as NWLUnselectableTextCell).Extensible))
                {
                    int iCentralVertical = (cell.AbsoluteBounds.Top + cell.AbsoluteBounds.Bottom) / 2;
                    // -1 means unset: the first cell sets iTop and later ones only push iBottom
                    // down; e.g. centres 30, 50, 70 give iTop 30 and iBottom 70.
                    if (iTop == -1)
                        iTop = iCentralVertical;
                    if (iBottom < iCentralVertical)
                        iBottom = iCentralVertical;
                    if (cell.AbsoluteBounds.Bottom > iTop)
                        iMaxTextWidth = Math.Max(iMaxTextWidth, cell.AbsoluteBounds.Width);
                }
                int iLeft = AbsoluteBounds.Left + iMaxTextWidth;
                int iRight = iLeft;
                _rPlusBounds = Common.DrawParenthesis(graphics, iExtensibles, iTop, iBottom, iLeft, iRight);
            }
        }

        /// <summary>
        /// Canvas-coordinate area of the plus sign from the last paint; it is Empty before any
        /// parenthesis is drawn, so clicks miss it.
        /// </summary>
        Rectangle _rPlusBounds = Rectangle.Empty;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // The screen mouse position is turned into client and then canvas coordinates, the
            // space of AbsoluteBounds and _rPlusBounds, before the hit test.
            Point p = Control.PointToClient(System.Windows.Forms.Control.MousePosition);
            Point edPoint = Control.PointToCanvas(p);
            if (_rPlusBounds.Contains(edPoint))
                Common.ExecuteInsertInputCommand();
        }

        #endregion

        private bool _bCanUpdate;

        public bool CanUpdate
        {
            get { return _bCanUpdate; }
            set { _bCanUpdate = value; }
        }

        #region IHasImage Members

        private Image _image;

        public Image Image
        {
            get { return _image; }
            set { _image = value; }
        }

        private Rectangle _rImageLocation;
        public Rectangle ImageLocation
        {
            get { return _rImageLocation; }
            set { _rImageLocation = value; }
        }
        #endregion

        #region INWLDropCell Members

        /// <summary>
        /// Written by PaintDropPositions and read by Contains(Pos.Inside); before the first drop
        /// paint it is empty, so Inside hit tests fail.
        /// </summary>
        Rectangle _rDropLabel;

        /// <summary>
        /// Returns the first of Inside, Up, Down that both accepts the object and contains the
        /// point; a null object or a miss gives Pos.None.
        /// </summary>
        public Pos GetDropPosition(object objectToDrop, Point p)
        {
            if (objectToDrop == null)
                return Pos.None;
            Rectangle r;
            if (AcceptDropAt(objectToDrop, Pos.Inside) && Contains(Pos.Inside, p, out r))
                return Pos.Inside;
            if (AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out r))
                return Pos.Up;
            if (AcceptDropAt(objectToDrop, Pos.Down) && Contains(Pos.Down, p, out r))
                return Pos.Down;
            return Pos.None;
        }

        /// <summary>
        /// Branches are exclusive by object kind, so an unmatched toolbox item ends at false
        /// without the later tests. Toolbox items may go Inside as Input on an extensible box, or
        /// as any box but ConversionBox. They may go Up or Down as a parallel contact when
        /// AllowParallelBranch is set. Other boxes go Inside only if Ordinary, strings only if they
        /// name an FB variable.
        /// </summary>
        public bool AcceptDropAt(object o, Pos pos)
        {
            if (o == null)
                return false;

            // The editor is known only when the control sits directly in an NWLEditor; otherwise
            // the string check uses handle 0 and Guid.Empty.
            NWLEditor editor = null;
            if (Control.Parent is NWLEditor)
                editor = Control.Parent as NWLEditor;

            if (o is IToolBoxItem)
            {             
                NWLToolBoxItem item = o as NWLToolBoxItem;
                if (item == null)
                    return false;
                if ((pos == Pos.Inside) && _bExtensible && item == NWLToolBoxItem.Input)
                    return true;                
                if ((pos == Pos.Inside) && item.IsBox && (item != NWLToolBoxItem.ConversionBox))
                    return true;
                if (((pos & (Pos.Up | Pos.Down)) > 0) &&    // parallel branch up or down from box
                    (item == NWLToolBoxItem.ContactParallel || item == NWLToolBoxItem.ContactParallelNegated) &&
                    AllowParallelBranch)
                {
                    return true;
                }
            }
            //Problem: Jedes Element was in einen Rechenkasten (z.B. Grenzwerte) hineingezogen wird, wird es ohne Rückfrage am Zielort 
            //Eingesetzt, auch wenn das Element ursprünglich aus einem anderen Rechenkasten kam.
            //Überprüfung auf null hinzugefügt. Kann bei Former-Parsing-Modellen vorkommen
            else if(editor != null && o is IBoxTree && editor.DraggedCell is NWLBoxConnectorCell)
            {
                return false;
            }
            else if (o is IBoxTreeBox4)
            {
                IBoxTreeBox4 o4 = o as IBoxTreeBox4;
                // The link part of the packed Tag position yields this box's item id; a match with
                // the dragged box's Id would drop the box onto itself.
                if (Tag is long)    // Nicht in sich selbst schieben
                {
                    long lLink; short sFloatSub;
                    PositionHelper.SplitPosition((long)Tag, out lLink, out sFloatSub);
                    if (NWLElementPosition.GetItemId(lLink) == o4.Id)
                        return false;
                }

                // die Bedingungen
                // Die boxen dürfen nicht diskremiert sein, da die Elemente der Diskreminierten Box über einen linken Verbinder verfügen, der nicht als Box deklariert ist
                // Die überprüfung hier wird mit der Abfrage auf null nicht ausgereicht
                if (pos == Pos.Inside && o4.Ordinary)
                    return true;
            }
            else if (o is string && pos == Pos.Inside)  // String aus ST-Editor Evaluation Dialog rausgezogen
            {
                IType dummy;
                string sVarsToDeclare = Common.GetVariableToDeclare(editor == null ? 0 : editor.ProjectHandle, editor == null ? Guid.Empty : editor.ObjectGuid, o as string, out dummy);
                if (!String.IsNullOrEmpty(sVarsToDeclare) && dummy != null && dummy.Class == TypeClass.FB)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Paints a hint for each position AcceptDropAt allows: a centred label for Inside and
        /// triangles for Up and Down. Each hint is light green when dropPoint is over it and light
        /// gray otherwise.
        /// </summary>
        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            // Half of ARROW_WIDTH, 4 with the current 9; both arrows share it, so a hovered arrow
            // raises it by one and lowers it again afterwards.
            int arrowWidth = ARROW_WIDTH;
            arrowWidth /= 2;
            Point[] pts;
            Rectangle result;
            Brush brush;

            if (AcceptDropAt(dropObj, Pos.Inside))
            {
                string sDropLabel;
                if (dropObj == NWLToolBoxItem.Input)
                    sDropLabel = Strings.AppendInput;
                else
                    sDropLabel = Strings.Replace;

                SizeF sizeLabel = e.Graphics.MeasureString(sDropLabel, Font);

                // Centres the measured label on the box: a 40x12 label on a box spanning x 0 to
                // 100 and y 0 to 40 starts at (30,14).
                _rDropLabel = new Rectangle(
                    (AbsoluteBounds.Left + AbsoluteBounds.Right - (int)sizeLabel.Width) / 2,
                    (AbsoluteBounds.Bottom + AbsoluteBounds.Top - (int)sizeLabel.Height) / 2,
                    (int)sizeLabel.Width,
                    (int)sizeLabel.Height);
                int padding = 1;
                // The hover test uses the label before inflation; the stored rectangle then grows
                // by 1 px, or 2 px when hovered, and the text padding grows to match.
                bool inside = Contains(Pos.Inside, dropPoint, out result);
                brush = Brushes.LightGray;
                _rDropLabel.Inflate(1, 1);
                if (inside)
                {
                    _rDropLabel.Inflate(1, 1);
                    padding++;
                    brush = Brushes.LightGreen;
                }
                e.Graphics.FillRectangle(brush, _rDropLabel);
                e.Graphics.DrawString(sDropLabel, Font, Brushes.Black, _rDropLabel.Left + padding, _rDropLabel.Top + padding);
                e.Graphics.DrawRectangle(Pens.Black, _rDropLabel);
            }

            if ((AcceptDropAt(dropObj, Pos.Up)))
            {
                bool inRange = Contains(Pos.Up, dropPoint, out result);
                if (inRange) arrowWidth++;

                pts = new Point[3];
                // Upward triangle on the bottom edge of the Up square; e.g. result (60,40,9,9)
                // gives (60,49), (64,41), (68,49), and hovered (59,49), (64,39), (69,49).
                pts[0].X = result.Left;
                if (inRange)
                    pts[0].X -= 1;
                pts[0].Y = result.Bottom;
                pts[1].X = pts[0].X + arrowWidth;
                pts[1].Y = pts[0].Y - 2 * arrowWidth;
                pts[2].X = pts[1].X + arrowWidth;
                pts[2].Y = pts[0].Y;
                brush = Brushes.LightGray;
                if (inRange)
                {
                    brush = Brushes.LightGreen;
                    arrowWidth--;
                }

                
                // With box icons shown, a white patch covers the icon under the arrow area so the
                // triangle stays readable.
                if (Options.Singleton.ShowBoxIcon)
                {
                    if (ImageLocation.IntersectsWith(result))
                    {
                        result.Inflate(1, 1);
                        e.Graphics.FillRectangle(Brushes.White, result);
                    }
                }

                e.Graphics.FillPolygon(brush, pts);
                e.Graphics.DrawPolygon(Pens.Black, pts);
            }
            if ((AcceptDropAt(dropObj, Pos.Down)))
            {
                bool inRange = Contains(Pos.Down, dropPoint, out result);
                if (inRange) arrowWidth++;

                pts = new Point[3];
                pts[0].X = result.Left;
                if (inRange)
                    pts[0].X -= 1;
                // Mirror of the Up arrow: the base lies on the top edge of the Down square and the
                // tip points down by twice arrowWidth.
                pts[0].Y = result.Top;
                pts[1].X = pts[0].X + arrowWidth;
                pts[1].Y = pts[0].Y + 2 * arrowWidth;
                pts[2].X = pts[1].X + arrowWidth;
                pts[2].Y = pts[0].Y;
                brush = Brushes.LightGray;
                if (inRange)
                {
                    brush = Brushes.LightGreen;
                    arrowWidth--;
                }

                if (Options.Singleton.ShowBoxIcon)
                {
                    if (ImageLocation.IntersectsWith(result))
                    {
                        result.Inflate(1, 1);
                        e.Graphics.FillRectangle(Brushes.White, result);
                    }
                }
                
                e.Graphics.FillPolygon(brush, pts);
                e.Graphics.DrawPolygon(Pens.Black, pts);
            }
        }

        /// <summary>
        /// Always Pos.None; assignments are ignored.
        /// </summary>
        public Pos HiddenInsertion
        {
            get { return Pos.None; }
            set { }
        }

        /// <summary>
        /// Inside uses the painted label, Up an ARROW_WIDTH square at the box centre, Down the same
        /// square 12 px lower. E.g. bounds (10,20,100,40) give Up (60,40,9,9) and Down (60,52,9,9);
        /// other positions give an empty rectangle and false.
        /// </summary>
        public bool Contains(Pos position, Point p, out Rectangle r)
        {
            if (position == Pos.Inside)
            {
                r = _rDropLabel;
                return _rDropLabel.Contains(p);
            }
            else if (position == Pos.Up)
            {
                r = new Rectangle((AbsoluteBounds.Left + AbsoluteBounds.Right) / 2, (AbsoluteBounds.Bottom + AbsoluteBounds.Top) / 2, ARROW_WIDTH, ARROW_WIDTH);
                return r.Contains(p);
            }
            else if (position == Pos.Down)
            {
                r = new Rectangle((AbsoluteBounds.Left + AbsoluteBounds.Right) / 2, (AbsoluteBounds.Bottom + AbsoluteBounds.Top) / 2 + 12, ARROW_WIDTH, ARROW_WIDTH);
                return r.Contains(p);
            }
            else
            {
                r = default(Rectangle);
                return false;
            }
        }


        #endregion

        #region INWLDragCell Members

        public bool CanBeginDrag(Point p)
        {
            return AbsoluteBounds.Contains(p);
        }

        #endregion

        #region IHasOnlineValue Members

        private INWLOnlineValue _online;

        public INWLOnlineValue Online
        {
            get { return _online; }
            set { _online = value; }
        }
        #endregion

        private readonly LList<NWLBoxConnectorCell> _inputConnectors;
        private readonly LList<NWLBoxConnectorCell> _outputConnectors;

        /// <summary>
        /// The connector's Input flag alone decides which of the two lists receives it.
        /// </summary>
        internal void AddConnector(NWLBoxConnectorCell boxConnectorCell)
        {
            if (boxConnectorCell.Input)
                _inputConnectors.Add(boxConnectorCell);
            else
                _outputConnectors.Add(boxConnectorCell);
        }

        public NWLBoxConnectorCell[] InputConnectors
        {
            get { return _inputConnectors.ToArray(); }
        }

        public NWLBoxConnectorCell[] OutputConnectors
        {
            get { return _outputConnectors.ToArray(); }
        }
       
        public bool AllowParallelBranch { get; set; }

        /// <summary>
        /// Side of the Up and Down drop squares; PaintDropPositions halves it for the triangle
        /// size.
        /// </summary>
        static readonly int ARROW_WIDTH = 9;
    }
}
