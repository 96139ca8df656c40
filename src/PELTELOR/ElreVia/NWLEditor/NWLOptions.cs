using System.Drawing;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Display colors and texts of the NWL editor
	/// </summary>
    public static class NWLOptions
    {
        /// <summary>
        /// Color of special cells where a change was made.
        /// </summary>
        public static Color Changed = Color.Tomato;
        /// <summary>
        /// Color of cells where a connection was inserted.
        /// </summary>
        public static Color Inserted = Color.LawnGreen;
        /// <summary>
        /// Color of cells where a connection was deleted.
        /// </summary>
        public static Color Deleted = Color.CornflowerBlue;

        /// <summary>
        /// Name of cells where there is a udnefined output variable.
        /// </summary>
        public static string EmptyOperand = "";
        /// <summary>
        /// Name of cells where the code is invalid with respect to stream CFC rules.
        /// </summary>
        public static string UnknownItem = "???";
    }
}
