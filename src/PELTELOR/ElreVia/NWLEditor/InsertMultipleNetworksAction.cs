using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.NWLObject;

using SH = PELTELOR.ElreVia.Utilities.StringHelperMethods;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// InsertMultipleNetworksAction encapsulates do, undo and redo methods for inserting multiple networks.
	/// </summary>
    internal class InsertMultipleNetworksAction : AbstractAction
	{
		/// <summary>
		/// Networks which are inserted
		/// </summary>
		private LList<INetwork> _listNetworks;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor">The NWL editor</param>
        /// <param name="iIndexNW">The index of the network, where the editor action is applied.</param>
        /// <param name="listNetworks">Networks which are inserted</param>
        public InsertMultipleNetworksAction(NWLEditor editor, int iIndexNW, LList<INetwork> listNetworks) : base(editor, iIndexNW)
		{
			this._listNetworks = listNetworks;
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
                // The loop below counts this length down and compares IndexNW with it, so it stops
                // once no network is left at IndexNW.
                int oldNetworkListLength = iimplobj.NetworkList.Length;
				
				
				//save copy of object (for consistency checks)
				Adapter.SaveObjectCopy(iimplobj);

                if (!Adapter.PresentationConsistencyCheck(iimplobj))
                {
                    return null;
                }

                // Each pass removes one network and lowers the local length. This keeps the loop
                // in bounds when fewer networks exist than were inserted.
                for (int i = 0; i < _listNetworks.Count && IndexNW < oldNetworkListLength; --oldNetworkListLength, ++i)
                {
                    // IndexNW -1 means the networks were appended, so they are removed from the
                    // tail.
                    if (IndexNW == -1)
                    {
                        Adapter.RemoveNetworkWithoutUpdate(iimplobj, oldNetworkListLength - 1);
                    }
                    else
                    {
                        // A fixed index removes the inserted block, because each removal shifts
                        // the next inserted network into place.
                        Adapter.RemoveNetworkWithoutUpdate(iimplobj, IndexNW);
                    }
                }
				Adapter.TriggerUpdate(iimplobj);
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
				//save copy of object (for consistency checks)
				Adapter.SaveObjectCopy(iimplobj);

                if (!Adapter.PresentationConsistencyCheck(iimplobj))
                {
                    return null;
                }

                for (int i = 0; i < _listNetworks.Count; ++i)
                {
                    // Networks are appended once IndexNW + i is past the end. For example, IndexNW
                    // 2 with 3 networks in the list inserts at 2 and appends from 3 on.
                    if (IndexNW < 0 || iimplobj.NetworkList.Length <= IndexNW + i)
                    {
                        Adapter.AppendNetworkWithoutUpdate(iimplobj, _listNetworks[i]);
                    }
                    else
                    {
                        Adapter.InsertNetworkWithoutUpdate(iimplobj, IndexNW + i, _listNetworks[i]);
                    }
                }

                // The update is triggered once after the whole block is inserted.
                Adapter.TriggerUpdate(iimplobj);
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
