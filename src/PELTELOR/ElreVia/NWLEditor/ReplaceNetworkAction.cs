using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;

using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.NWLObject;

using SH = PELTELOR.ElreVia.Utilities.StringHelperMethods;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// ReplaceNetworkAction encapsulates undo and redo methods for a replaced network.
    /// </summary>
    internal class ReplaceNetworkAction : AbstractAction
	{
		/// <summary>
		/// New network
		/// </summary>
		private INetwork _inw = null;

		/// <summary>
		/// Old network
		/// </summary>
		private INetwork _inwOld = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor">The NWL editor</param>
        /// <param name="iIndexNW">The index of the network, where the editor action is applied.</param>
        /// <param name="inw">New network</param>
		public ReplaceNetworkAction(NWLEditor editor, int iIndexNW, INetwork inw) : base(editor, iIndexNW) 
		{
			this._inw = inw;

            INWLImplementationObject iimplobj = Editor.GetImplementationObject(false);
            if (iimplobj != null)
			{
                _inwOld = iimplobj.GetNetwork(iIndexNW);
			}
		}

        /// <summary>
        /// Gives a description of the action
        /// </summary>
        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Undoes the action
        /// </summary>
        /// <returns>The object which was changed</returns>
        public override object Undo()
        {
            INWLImplementationObject iimplobj = GetModifiableImplObj();

            if (iimplobj != null)
            {
                iimplobj.ReplaceNetwork(IndexNW, _inwOld);

                // The restored network is selected so the view scrolls to it.
                Editor.Select(_inwOld.Id, 0);

                //clone the network because the object in the network object stack isn't valid anymore
                ICloneable icn = _inwOld as ICloneable;
                if (icn != null)
                {
                    _inwOld = icn.Clone() as INetwork;
                }
            }
            return null;
        }

        /// <summary>
        /// Redoes the action
        /// </summary>
        /// <returns>The object which was changed</returns>
        public override object Redo()
        {
            INWLImplementationObject iimplobj = GetModifiableImplObj();

            if (iimplobj != null)
			{
                iimplobj.ReplaceNetwork(IndexNW, _inw);

				//invalidate language because new added network is computed new
                InvalidateLanguage(iimplobj.GetNetwork(this.IndexNW) as INetworkWithIL);

				//clone the network because the object in the network object stack isn't valid anymore
				ICloneable icn = _inw as ICloneable;
				if (icn != null)
				{
					_inw = icn.Clone() as INetwork;
				}
			}
            return null;
        }
		
        /// <summary>
        /// Invalidates the language output
        /// </summary>
        /// <param name="inwil">The network with IL</param>
        public override void InvalidateLanguage(INetworkWithIL inwil)
        {
            if (inwil != null)
            {
                if (inwil.ILActive)
                {
                    Adapter.InvalidateFBD(inwil);
                }
                else
                {
                    Adapter.InvalidateIL(inwil);
                }
            }
        }
    }
}
