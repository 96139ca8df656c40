/*
 * Draws the small triangle that shows whether a network in the editor is expanded or collapsed,
 * and toggles that state on click. The cell holds the network and an IsOpen flag set by the
 * constructor. A click flips IsOpen before the base click handling runs, so anything reacting to
 * the click sees the new state. Painting picks one of two triangles from IsOpen and one of two
 * brushes from the hover flag kept by OnMouseEnter and OnMouseLeave. Those handlers invalidate the
 * parent so the new colour gets drawn. The cell cannot be selected, moved or resized, and it
 * serializes its state as the inverse of IsOpen.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using PELTELOR.ElreVia.NWLObject;

    /// <summary>
    /// Represent a network expand or collapse cell in a NWLEditor.
    /// </summary>
    internal class NWLNetworkExpandCollapsedCell : AbstractNWLBasicCell
    {
        /// <summary>
        /// Hover state read by OnPaintCellLayer to choose light blue over dark cyan; only the mouse
        /// enter and leave handlers change it.
        /// </summary>
        private bool isMouseHover = false;

        public NWLNetworkExpandCollapsedCell(INetwork network, bool isOpen)
        {
            Network = network;
            IsOpen = isOpen;
        }

        /// <summary>
        /// Gets or sets a network. 
        /// </summary>
        public INetwork Network { get; set; }
       
        /// <inheritdoc/>
        public override bool UserCanSelect => false;

        /// <summary>
        /// Gets or sets a value indicating whether a network is expanded or collapsed.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <inheritdoc/>
        public override Rectangle DisplayRectangle => AbsoluteBounds;

        /// <inheritdoc/>
        public override Size PreferredSize => Bounds.Size;

        /// <summary>
        /// Gets a value indicating whether a user can move or not.
        /// </summary>
        public override bool UserCanMove => false;

        /// <summary>
        /// Gets a value indicating whether a user can resize or not.
        /// </summary>
        public override bool UserCanResize => false;

        /// <inheritdoc/>
        protected override void OnMouseEnter(EventArgs e)
        {
            isMouseHover = true;
            // The cell asks its parent to repaint; with no parent the flag still changes but no
            // repaint is requested.
            Parent?.Invalidate();
        }

        /// <inheritdoc/>
        protected override void OnMouseLeave(EventArgs e)
        {
            isMouseHover = false;
            Parent?.Invalidate();
        }

        /// <inheritdoc/>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            // The base cell layer is painted first, so the triangle is filled on top of it.
            base.OnPaintCellLayer(e);

            if (IsOpen)
            {
                if (isMouseHover)
                {
                    e.Graphics.FillPolygon(Brushes.LightBlue, GetOpenStateTrangle());
                }
                else
                {
                    e.Graphics.FillPolygon(Brushes.DarkCyan, GetOpenStateTrangle());
                }
            }
            else
            {
                if(isMouseHover)
                {
                    e.Graphics.FillPolygon(Brushes.LightBlue, GetCollapsedStateTrangle());
                }
                else
                {
                    e.Graphics.FillPolygon(Brushes.DarkCyan, GetCollapsedStateTrangle());
                }
            }
        }

        /// <summary>
        /// Builds a right-pointing triangle 6 wide and 12 tall around the centre of AbsoluteBounds.
        /// For bounds at X 10, Y 20, 16 by 16, the centre is (18, 28) and the points are (15, 22),
        /// (15, 34) and (21, 28).
        /// </summary>
        private PointF[] GetCollapsedStateTrangle()
        {
            var absoluteBounds = AbsoluteBounds;
            var center = new PointF(absoluteBounds.X + absoluteBounds.Width / 2, absoluteBounds.Y + absoluteBounds.Height / 2);
            var topPoint = new PointF(center.X - 3, center.Y - 6);
            var leftPoint = new PointF(center.X - 3, center.Y + 6);
            var rightPoint = new PointF(center.X + 3, center.Y);
            return new[] { topPoint, leftPoint, rightPoint };
        }

        /// <summary>
        /// Builds a downward triangle 12 wide and 6 tall. With the same 16 by 16 bounds at (10, 20)
        /// it yields (12, 25), (24, 25) and (18, 31).
        /// </summary>
        private PointF[] GetOpenStateTrangle()
        {
            var absoluteBounds = AbsoluteBounds;
            var center = new PointF(absoluteBounds.X + absoluteBounds.Width / 2f, absoluteBounds.Y + absoluteBounds.Height / 2f);
            var leftPoint = new PointF(center.X - 6, center.Y - 3);
            var rightPoint = new PointF(center.X + 6, center.Y - 3);
            var bottomPoint = new PointF(center.X, center.Y + 3);
            return new[] { leftPoint, rightPoint, bottomPoint };
        }

        /// <inheritdoc/>
        protected override void OnClick(EventArgs e)
        {
            // The state is toggled before base.OnClick, so click handlers read the new state.
            IsOpen = !IsOpen;
            base.OnClick(e);
        }

        /// <inheritdoc/>
        public override Dictionary<string, string> GetSerializedRepresentation()
        {
            Dictionary<string, string> result = base.GetSerializedRepresentation();
            // Stores the collapsed state, the inverse of IsOpen, as "True" or "False" written with
            // the invariant culture.
            result.Add("IsNetworkCollapse", (!IsOpen).ToString(System.Globalization.CultureInfo.InvariantCulture));
            return result;
        }
    }
}
