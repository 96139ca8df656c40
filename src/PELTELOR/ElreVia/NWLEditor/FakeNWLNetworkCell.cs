/*
 * Marks the end of a run of network cells. It cannot be selected, and when networks were deleted
 * after the last one, it paints only a deleted-count label in the margin font, placed at the
 * cell's X and a fixed Y of 2.
 */
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeclarationEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Fake network cell at the end of connected nodes
    /// </summary>
    internal class FakeNWLNetworkCell : NWLNetworkCell
    {
        public FakeNWLNetworkCell(long lItemId)
            : base(lItemId)
        {
        }


        /// <summary>
        /// Returns false, so this end marker stays out of selection, while the base network cell is
        /// selectable.
        /// </summary>
        public override bool UserCanSelect
        {
            get { return false; }
        }

        /// <summary>
        /// Paint on the cell layer.
        /// </summary>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            // The base painting is never called, so no margin, number, decoration strip or drop
            // tabs appear here, only this label. A zero or negative count paints nothing.
            if (DeletedNWsAfter > 0)
            {
                string stNumber = "<" + DeletedNWsAfter.ToString() + " deleted>";
                Point aLoc = AbsoluteLocation;
                aLoc.Y = 2;
                Font aFont = new Font(Options.Singleton.MarginFont, Options.Singleton.MarginFontSize, Options.Singleton.MarginFontStyle);
                e.Graphics.DrawString(stNumber, aFont, PaintObjects.GetBrush(NWLOptions.Deleted), aLoc);
            }
        }
    }
}
