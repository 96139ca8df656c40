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
	/// InsertNetworkAction encapsulates do, undo and redo methods for inserting networks.
	/// </summary>
    internal class InsertNetworkAction : AbstractAction
	{
		/// <summary>
		/// One network which is inserted
		/// </summary>
		private INetwork _inw = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor">The NWL editor</param>
        /// <param name="iIndexNW">The index of the network, where the editor action is applied.</param>
        /// <param name="inw">The network to insert</param>
		public InsertNetworkAction(NWLEditor editor, int iIndexNW, INetwork inw) : base(editor, iIndexNW)
		{
			this._inw = inw;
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
                // A negative or out-of-range index means the network was appended, so undo removes the last
                // network.
                if (IndexNW < 0 || iimplobj.NetworkList.Length <= IndexNW)
                {
                    iimplobj.RemoveNetwork(iimplobj.NetworkList.Length - 1);
                }
                else
                {
                    iimplobj.RemoveNetwork(IndexNW);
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
                // Negative or out-of-range indexes append. For example, with 3 networks an IndexNW
                // of 5 appends the network as the 4th.
                if(IndexNW < 0 || iimplobj.NetworkList.Length <= IndexNW)
                {
                    iimplobj.AppendNetwork(_inw);
                }
                else
                {
                    iimplobj.InsertNetwork(IndexNW, _inw);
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
        }
    }
}
