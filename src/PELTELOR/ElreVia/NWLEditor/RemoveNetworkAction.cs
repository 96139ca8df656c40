using System.ComponentModel;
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
	/// RemoveNetworkAction encapsulates do, undo and redo methods for removing networks.
	/// </summary>
	internal class RemoveNetworkAction : AbstractAction
	{
		/// <summary>
		/// The network which was removed
		/// </summary>
		private INetwork _inwOld = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor">The NWL editor</param>
        /// <param name="iIndexNW">The index of the network, where the editor action is applied.</param>
		public RemoveNetworkAction(NWLEditor editor, int iIndexNW) : base(editor, iIndexNW)
		{
            INWLImplementationObject iimplobj = Editor.GetImplementationObject(false);
			if (iimplobj != null)
			{
                // The removed network is kept by reference, so undo re-inserts the same object.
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
                // If the index is now past the end, for example when the last network was removed,
                // the network is appended because inserting there is not possible.
                if (iimplobj.NetworkList.Length <= IndexNW)
                {
                    iimplobj.AppendNetwork(_inwOld);
                }
                else
                {
                    iimplobj.InsertNetwork(IndexNW, _inwOld);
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
                // Redo removes whatever network currently sits at IndexNW. This relies on the list
                // matching the state at construction.
                iimplobj.RemoveNetwork(IndexNW);
            }
			return null;
        }

        /// <summary>
        /// Invalidates the language output
        /// </summary>
        /// <param name="inwil">The network with IL</param>
        public override void InvalidateLanguage(INetworkWithIL inwil)
        {
        }
    }
}
