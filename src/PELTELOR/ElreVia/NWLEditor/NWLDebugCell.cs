/*
 * A cell that only draws a coloured rectangle frame around its own bounds. The frame is red unless
 * SetColor changes it, and it keeps exactly the cell's current size. The user cannot move, resize
 * or select it.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal class NWLDebugCell : AbstractNWLBasicCell
    {
        public void SetColor(Color color)
        {
            // The new colour shows on the next paint of the cell.
            _color = color;
        }

        protected override void OnPaintBelowCellLayer(PaintEventArgs e)
        {
            base.OnPaintBelowCellLayer(e);
            var pen = PaintObjects.GetPen(_color);
            e.Graphics.DrawRectangle(pen, this.AbsoluteBounds);
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                // The display rectangle starts at the cell's local origin and covers its full
                // width and height.
                return new Rectangle(0, 0, this.Width, this.Height);
            }
        }

        public override Size PreferredSize
        {
            // debug frame shall always be exactly the size of the actual step
            get
            {
                // Returns the current size so that layout never grows or shrinks the frame.
                return base.Size;
            }
        }

        public override bool UserCanMove
        {
            get { return false; }
        }

        public override bool UserCanResize
        {
            get { return false; }
        }

        public override bool UserCanSelect
        {
            get { return false; }
        }

        private Color _color = Color.Red;
    }
}
