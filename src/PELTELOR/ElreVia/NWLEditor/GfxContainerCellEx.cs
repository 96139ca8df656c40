/*
 * Holds box-tree hashes, pin name, input flag and operand set by callers, and reports them with
 * its control's scroll offset as a fresh string dictionary on each call.
 */
#region CmpGuiCtrl

using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Gui;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal interface IUiaVisibleContentProviderEx : IUiaVisibleContentProvider
    {
        int ParentBoxTreeHash { get; set; }
        int BoxTreeHash { get; set; }
    }

    internal class GfxContainerCellEx : GfxContainerCell, IUiaVisibleContentProviderEx
    {
        #region ctors
        public GfxContainerCellEx(GfxCellAttributes attributes)
            : base(attributes)
        {

        }
        #endregion

        #region Implements IUiaVisibleContentProviderEx
        public int ParentBoxTreeHash { get; set; }
        public int BoxTreeHash { get; set; }
	    public string PinName { get; set; }
	    public bool Input { get; set; }
	    public string Operand { get; set; }

        /// <summary>
        /// A null PinName or Operand becomes a null value; Input appears under the key IsInput as
        /// True or False.
        /// </summary>
        public virtual Dictionary<string, string> GetSerializedRepresentation()
        {
            // The cast throws unless base.Control is a Windows Forms Control; scrolling a
            // ScrollableControl 30 pixels down gives DisplayRectangle.Y of -30.
            var representation = new Dictionary<string, string>
            {
                {"ParentBoxTreeHash", ParentBoxTreeHash.ToString()},
                {"BoxTreeHash", BoxTreeHash.ToString()},
	            {"PinName", PinName},
	            {"IsInput", Input.ToString()},
	            {"Operand", Operand},
				{ "ScrollBarOffsetX", ((System.Windows.Forms.Control)base.Control).DisplayRectangle.X.ToString() },
				{ "ScrollBarOffsetY", ((System.Windows.Forms.Control)base.Control).DisplayRectangle.Y.ToString() }
            };
            return representation;
        }

        #endregion
    }
}
#endregion
