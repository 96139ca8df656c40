/*
 * Scales rectangles, sizes and points by a float factor. Appends one null output item to a box
 * tree box, unless its output list is missing or already holds a null entry.
 */
using System.Drawing;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor.EditorCommon {
    public static class Extensions {
        public static Rectangle Scale(this Rectangle rect, float factor) {
            return new Rectangle(rect.Location.Scale(factor), rect.Size.Scale(factor));
        }

        public static Size Scale(this Size size, float factor) {
            // Each product is cast to int, which truncates toward zero: a Width of 7 at factor 0.5
            // gives 3, and -7 gives -3.
            return new Size((int)(size.Width * factor), (int)(size.Height * factor));
        }

        public static Point Scale(this Point point, float factor) {
            return new Point((int)(point.X * factor), (int)(point.Y * factor));
        }
    }

    public static class BoxExtensions {
        public static IBoxTreeBox AddMainOutput(this IBoxTreeBox ibtb) {
            if (ibtb.Outputs == null || ibtb.Outputs.List == null) return ibtb;
            if (System.Array.Exists(ibtb.Outputs.List, o => o == null)) return ibtb;

            ibtb.Outputs.AppendOutputItem(null);
            return ibtb;
        }
    }
}
