/*
 * Draws the frame of a box's pin group. It also draws a parenthesis beside the extensible input
 * cells it contains. The Tag carries the box id combined with the Box position type. Painting
 * records where the parenthesis was drawn, and a later click inside that area runs the
 * insert-input command. Clicking or double-clicking the group name cell, once it is attached,
 * toggles the group when the group is collapsible.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal class NWLPinGroupCell : AbstractNWLBasicCell
    {
        public NWLPinGroupCell(IPinGroup pinGroup)
        {
            _pinGroup = pinGroup;
            _nItemId = _pinGroup.IdBox;
            // The tag identifies the whole box, not the pin group, so positions resolve to the
            // owning box.
            this.Tag = NWLElementPosition.Combine(_nItemId, NWLElementPosition.Box);
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                return new Rectangle(0, 0, this.Width, this.Height);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // The screen mouse position is converted to the host control's client space and then
            // to canvas space. This matches the canvas coordinates that painting stored in
            // _rPlusBounds.
            Point pCell = this.Control.PointToClient(System.Windows.Forms.Control.MousePosition);
            Point pCanvas = this.Control.PointToCanvas(pCell);

            // Until the first paint the bounds are Rectangle.Empty, which contains no point, so
            // clicks do nothing.
            if (this._rPlusBounds.Contains(pCanvas))
            {
                Common.ExecuteInsertInputCommand();
            }
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);
            // The tinted colour marks a selected group, and its darker shade is used for both the
            // border and the focus rectangle.
            Color color = this.Selected ? Color.FromArgb(247, 226, 234) : this.BackColor;
            Color darkColor = ControlPaint.Dark(color);
            using (SolidBrush brush = new SolidBrush(color))
            {
                using (Pen pen = new Pen(darkColor, 1.0F))
                {
                    e.Graphics.DrawRectangle(pen, this.AbsoluteBounds);
                }
            }
            if (this.Focused)
            {
                Rectangle focusRect = this.AbsoluteBounds;
                // The focus rectangle is inset by 2 pixels on every side inside the border.
                focusRect.Inflate(-2, -2);
                ControlPaint.DrawFocusRectangle(e.Graphics, focusRect, darkColor, color);
            }
            this.DrawExtensibleInputParenthesis(e.Graphics);
        }

        private void DrawExtensibleInputParenthesis(Graphics graphics)
        {
            // Only text cells flagged as extensible count. With none, no parenthesis is drawn and
            // the plus bounds keep their last value.
            int nExsistingExtensibleParameters = this.Cells.Count(p => p is NWLUnselectableTextCell && (p as NWLUnselectableTextCell).Extensible);
            if (nExsistingExtensibleParameters > 0)
            {
                // find coordinates of before first and last cell
                int y1 = -1;
                int y2 = -1;
                int cellWidthMax = -1;
                foreach (var cell in this.Cells.Where(p => p is NWLUnselectableTextCell && (p as NWLUnselectableTextCell).Extensible))
                {
                    // y1 keeps the centre of the first extensible cell and y2 the largest centre.
                    // For example, cells centred at 50, 70 and 90 give y1 = 50 and y2 = 90.
                    int yCenter = (cell.AbsoluteBounds.Top + cell.AbsoluteBounds.Bottom) / 2;
                    if (y1 == -1)
                        y1 = yCenter;
                    if (y2 < yCenter)
                        y2 = yCenter;

                    // The widest extensible cell sets how far right of the group's left edge the
                    // parenthesis starts.
                    if (cell.AbsoluteBounds.Bottom > y1)
                        cellWidthMax = Math.Max(cellWidthMax, cell.AbsoluteBounds.Width);
                }

                int xOpening = this.AbsoluteBounds.Left + cellWidthMax;
                // The closing x equals the opening x, so both sides of the parenthesis are drawn
                // at the same horizontal position.
                int xClosing = xOpening + 0;
                // The drawing helper returns the clickable plus area, which OnClick tests.
                this._rPlusBounds = Common.DrawParenthesis(graphics, nExsistingExtensibleParameters, y1, y2, xOpening, xClosing);

            }
        }

        public NWLPinGroupNameTextCell GroupNameTextCell
        {
            get { return _pinGroupNameTextCell; }
            // When no name cell is held yet, the new cell is stored and both its click and
            // double-click are routed to the toggle below.
            set 
                {
                if (_pinGroupNameTextCell!=null)
                {
                    _pinGroupNameTextCell.Click -= this.OnDoubleClick;
                    _pinGroupNameTextCell.DoubleClick -= this.OnDoubleClick;
                    return;
                }
                _pinGroupNameTextCell = value; 
                _pinGroupNameTextCell.Click += this.OnDoubleClick;    // immer wenn auf den Gruppen-Namen geklickt wird, klappt sich die Gruppe um
                _pinGroupNameTextCell.DoubleClick += this.OnDoubleClick;

            }
        }

        /// <summary>
        /// Bridges the EventHandler signature to OnDoubleClick(EventArgs), so a single click on the
        /// name cell also toggles the group.
        /// </summary>
        protected new void OnDoubleClick(object sender, EventArgs e)
        {
            this.OnDoubleClick(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // Non-collapsible groups get only the base double-click handling.
            if (_pinGroup is ICollapsiblePinGroup)
            {
                (_pinGroup as ICollapsiblePinGroup).ToggleState();
            }
        }

        public IPinGroup PinGroup 
        { 
            get 
            { 
                return _pinGroup; 
            }
        }

        private IPinGroup _pinGroup;
        private NWLPinGroupNameTextCell _pinGroupNameTextCell;
        private Rectangle _rPlusBounds = Rectangle.Empty;
    }
}
