using System.Drawing.Printing;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// The Print-Fit-Method indicates how to Print large Networks that do not fit on a Printer-Page
    /// </summary>
    public enum PrintFitMethod
    {
        /// <summary>Split large pics in separate (Part.1, Part.2, ...) pages</summary>
        Poster,
        /// <summary>Stretch or shrink large pics to fit on a page</summary>
        ShrinkToFit,
        /// <summary>Break Lines (only IL)</summary>
        LineBreaking
    }
}
