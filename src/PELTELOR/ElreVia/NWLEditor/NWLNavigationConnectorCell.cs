namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.ToolBox;
    using System.Drawing;
    using System.Windows.Forms;


    /// <summary>
    /// Connector cell which holds a reference (of type AbstractNWLCell) to its representing network-element (represented by the property "MainCell").
    /// The representing cell and this connector share the same "Tag" value, which is taken from the main cell when constructing.
    /// </summary>
    internal class NWLNavigationConnectorCell : AbstractNWLConnectorCell
    {
        private AbstractNWLCell _mainCell;
        private Pos _position;

        public NWLNavigationConnectorCell(AbstractNWLCell mainCell)
        {
            _mainCell = mainCell;
            // The Tag is shared with the main cell; mainCell must not be null or this throws.
            base.Tag = mainCell.Tag;  // copy the same unique Tag of the main cell of this connector row
            Attrs = Attr.Connector;
            // Defaults to Left until the owner sets Position.
            _position = Pos.Left;
        }

        public Pos Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public override bool AcceptDropAt(object o, Pos pos)
        {
            // Only the LDBranchPoint singleton dropped inside is considered; all else is refused.
            if (((o != null) && (o is IToolBoxItem))
                && ((pos == Pos.Inside) && (o == NWLToolBoxItem.LDBranchPoint)))
            {
                if (base.Control.Parent is NWLEditor)
                {
                    NWLCurrentSelection start = ((NWLEditor)base.Control.Parent).BranchStartPoint;
                    if (start == null)  // a start point is required, so is there one?
                    {
                        return true;  // if not -> we accept it for sure! (it becomes a start point)
                    }
                    if (!this.PossibleEndPoint)
                    { return false; }
                    // prevent the selection of this element as start point for the next mouse up event
                    if (AcceptsBranchEnd)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);
            Color selBackColor = base.Selected ? Color.FromArgb(0xf7, 0xe2, 0xea) : base.BackColor;
            Color foreColor = base.Selected ? ControlPaint.Dark(selBackColor) : base.ForeColor;
            Color white = (base.BackColor == Color.Transparent) ? Color.White : base.ForeColor;
            int posY = base.AbsoluteBounds.Top + (base.AbsoluteBounds.Height / 2);
            int penWidth = 1;
            // Always one pixel wide; online values never change this line.
            Pen backPen = PaintObjects.GetAnyPen(foreColor, penWidth);
            Pen pen2 = PaintObjects.GetAnyPen(foreColor, 1);
            e.Graphics.DrawLine(backPen, base.AbsoluteBounds.Left, posY, base.AbsoluteBounds.Right, posY);
        }

        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            Color selBackColor = base.Selected ? Color.FromArgb(0xf7, 0xe2, 0xea) : base.BackColor;
            Color foreColor = base.Selected ? ControlPaint.Dark(selBackColor) : base.ForeColor;
            Color white = (base.BackColor == Color.Transparent) ? Color.White : base.ForeColor;
            Pen pen2 = PaintObjects.GetAnyPen(foreColor, 1);
            int posY = base.AbsoluteBounds.Top + (base.AbsoluteBounds.Height / 2);
            if (base.Focused)
            {
                Rectangle rect = base.AbsoluteBounds;
                // Focus box drawn one pixel inside the bounds.
                rect.Inflate(-1, -1);
                ControlPaint.DrawFocusRectangle(e.Graphics, rect, foreColor, selBackColor);
            }

            NWLNetworkCell network = TopLevelParent as NWLNetworkCell;
            System.Diagnostics.Debug.Assert(network != null);
            if (network.DropObject != null)
            {
                PaintDropPositions(e, network.DropObject, network.DropPoint);
            }
        }

        public AbstractNWLCell MainCell
        {
            get { return _mainCell; }
        }

    }
}
