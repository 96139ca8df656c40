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
	/// RemoveILLinesAction encapsulates do, undo and redo methods for removing lines in an IL.
	/// </summary>
    internal class RemoveILLinesAction : AbstractAction
	{
		/// <summary>
		/// index of deleted IL statement
		/// </summary>
		private int _iILLineIndex;

		/// <summary>
		/// IL Statements
		/// </summary>
		private LList<IILStatement> _ilLines;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor">The NWL editor</param>
        /// <param name="iIndexNW">The index of the network, where the editor action is applied.</param>
        /// <param name="iILLineIndex">index of deleted IL statement</param>
        /// <param name="nNumber">number of IL lines to remove</param>
        public RemoveILLinesAction(NWLEditor editor, int iIndexNW, int iILLineIndex, int nNumber) : base(editor, iIndexNW)
		{
			this._iILLineIndex = iILLineIndex;

            INWLImplementationObject iimplobj = Editor.GetImplementationObject(false);
			if (iimplobj != null)
			{
                INetworkWithIL inil = iimplobj.GetNetwork(this.IndexNW) as INetworkWithIL;
                if (inil != null)
				{
					// _ilLines stays null if the network is missing or has no IL. Undo and redo
					// then fail on _ilLines.Count.
					_ilLines = new LList<IILStatement>();
					for (int i = 0; i < nNumber; ++i)
					{
						// The lines are read before removal, starting at iILLineIndex, so undo can
						// restore them in order.
						this._ilLines.Add(inil.GetILLine(i + this._iILLineIndex));
					}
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
            if (iimplobj != null)
            {
                INetworkWithIL inil = iimplobj.GetNetwork(this.IndexNW) as INetworkWithIL;
                if (inil != null)
                {
					for (int i = 0; i < _ilLines.Count; ++i)
                    {
                        // Re-inserting at ascending indexes restores the original block. For
                        // example, lines 2, 3 and 4 go back at 2, 3 and 4.
                        inil.InsertILLine(i + this._iILLineIndex, this._ilLines[i]);
                    }

                    iimplobj.ReplaceNetwork(IndexNW, inil);
                    // Validity is restored to the state before removal, after the network is
                    // written back.
                    inil.FBDValid = FBDValid;
                    inil.ILValid = ILValid;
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
                INetworkWithIL inil = iimplobj.GetNetwork(this.IndexNW) as INetworkWithIL;
                if (inil != null)
                {
					InvalidateLanguage(inil);
                    for (int i = 0; i < _ilLines.Count; ++i)
                    {
                        // Removing at a fixed index deletes nNumber consecutive lines, because
                        // each removal shifts the next line into place.
                        inil.RemoveILLine(this._iILLineIndex);
                    }

                    iimplobj.ReplaceNetwork(this.IndexNW, inil);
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
            Adapter.InvalidateFBD(inwil);
        }
    }
}
