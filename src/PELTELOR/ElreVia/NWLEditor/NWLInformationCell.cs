using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeclarationEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.NWLObject;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Compiler;
using System.Drawing;

namespace PELTELOR.ElreVia.NWLEditor
{
        /// <summary>
        /// A simple bordered complex cell with an inner icon
        /// </summary>
        internal class NWLInformationCell : AbstractNWLCell
        {
            private System.Drawing.Icon _icon;
            private string              _stHint;
            private bool _bOfferAutorepair;

                /// <summary>
                /// Standard cell constructor
                /// </summary>
                public NWLInformationCell():base()
                {
                }

                /// <summary>
                /// Standard cell constructor
                /// </summary>
                /// <param name="lItemId">The item id.</param> 
                public NWLInformationCell(long lItemId):base(lItemId)
                {
                }

                /// <summary>
                /// The icon to be displayed
                /// </summary>
                public System.Drawing.Icon Icon
                {
                    set {_icon = value;}
                    get {return _icon;}
                }

                /// <summary>
                /// The hint text to be displayed
                /// </summary>
                public string Hint
                {
                    set {_stHint = value;}
                    get {return _stHint;}
                }


                /// <summary>
                /// The flag is only stored here; nothing in this class reads it.
                /// </summary>
                public bool OfferAutoRepair
                {
                    set 
                    {
                        _bOfferAutorepair = value;
                    }
                    get
                    { 
                        return _bOfferAutorepair;
                    }
                }

                /// <summary>
                /// The rectangle within the cell.
                /// </summary>
                public override Rectangle DisplayRectangle
                {
                        get 
                        {
                                return new Rectangle(0, 0, this.Width, this.Height);
                        }
                }

                /// <summary>
                /// Determines the desired cell size in the canvas.
                /// </summary>
                public override Size PreferredSize
                {
                        // The preferred size is fixed at 16x16, the size of the small icons; the
                        // Icon that is set does not change it.
                        get { return new Size(16,16); }
                }

                /// <summary>
                /// Indicates if this cell can be moved by the user.
                /// </summary>
                public override bool UserCanMove
                {
                        get {return false;}
                }

                /// <summary>
                /// Indicates if this cell can be resized by the user.
                /// </summary>
                public override bool UserCanResize
                {
                        get {return false;}
                }

                /// <summary>
                /// Indicates if this cell can be selected by the user.
                /// </summary>
                public override bool UserCanSelect
                {
                        get {return false;}
                }

            /// <summary>
            /// Paint the ovarall cell
            /// </summary>
            /// <param name="e">Contains Point2D and Graphic</param>
            protected override void OnPaintCellLayer(PaintEventArgs e)
            {

                base.OnPaintCellLayer (e);
                // The icon is stretched to the cell's full bounds, so a cell size different from
                // the icon's size scales the image. The icon must be set before the first paint.
                e.Graphics.DrawIcon(this._icon, this.AbsoluteBounds);
            }
        }
}
