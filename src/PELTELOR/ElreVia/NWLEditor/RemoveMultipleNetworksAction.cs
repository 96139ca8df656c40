using System.Collections.Generic;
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
	/// RemoveMultipleNetworksAction encapsulates do, undo and redo methods for removing multiple networks.
	/// </summary>
    internal class RemoveMultipleNetworksAction : AbstractAction
	{
		/// <summary>
		/// Old networks
		/// </summary>
		private INetwork[] _networksOld = null;

		/// <summary>
		/// The indexes
		/// </summary>
		private int[] _nIndexes = null;

        /// <summary>
        /// Constructor
        /// The IndexNW is initialized with the first index which network is removed.
        /// </summary>
        /// <param name="editor">The NWL editor</param>
        /// <param name="listIndexNW">List of indexes which networks should be removed.</param>
        public RemoveMultipleNetworksAction(NWLEditor editor, LList<int> listIndexNW) : base(editor, listIndexNW.Count>0?listIndexNW[0]:0)
		{
			this._nIndexes = listIndexNW.ToArray();

            INWLImplementationObject iimplobj = Editor.GetImplementationObject(false);
            if (iimplobj != null)
			{
                _networksOld = new INetwork[listIndexNW.Count];
                for (int i = 0; i < this._nIndexes.Length; ++i)
                {
                    // The networks are captured in the order of the given indexes. Undo and redo
                    // depend on that order.
                    _networksOld[i] = iimplobj.GetNetwork(this._nIndexes[i]);
                }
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

            if (iimplobj != null && _networksOld != null)
            {
                //save copy of object (for consistency checks)
				Adapter.SaveObjectCopy(iimplobj);

                if (!Adapter.PresentationConsistencyCheck(iimplobj))
                {
                    return null;
                }

                // Re-insertion goes front to back, so each stored index is valid again once the
                // earlier networks are back. This requires ascending indexes, for example 1, 3, 5.
                for (int i = 0; i < this._nIndexes.Length; ++i)
                {
                    if (iimplobj.NetworkList.Length <= this._nIndexes[i])
                    {
					    // An index past the current end means the network was at the tail, so it
					    // is appended.
					    this.Adapter.AppendNetworkWithoutUpdate(iimplobj, this._networksOld[i]);
				    }
				    else
				    {
					    this.Adapter.InsertNetworkWithoutUpdate(iimplobj, this._nIndexes[i], this._networksOld[i]);
				    }
                }

                // One update after all insertions avoids refreshing once per network.
                this.Adapter.TriggerUpdate(iimplobj);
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

                // Removal goes back to front, so earlier indexes are not shifted by later
                // removals. For ascending indexes 1, 3, 5, index 5 is removed first.
                for (int i = this._nIndexes.Length - 1; i >= 0; --i)
                {
                    Adapter.RemoveNetworkWithoutUpdate(iimplobj, this._nIndexes[i]);
                }

                this.Adapter.TriggerUpdate(iimplobj);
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
