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
	/// InsertILLinesAction encapsulates do, undo and redo methods for inserting lines in an IL.
	/// </summary>
    internal class InsertILLinesAction : AbstractAction
	{
		/// <summary>
		/// index of the first inserted IL statement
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
        /// <param name="iILLineIndex">index of the first inserted IL statement</param>
        /// <param name="ilLines">IL Statements</param>
		public InsertILLinesAction(NWLEditor editor, int iIndexNW, int iILLineIndex, LList<IILStatement> ilLines) : base(editor, iIndexNW)
		{
			this._iILLineIndex = iILLineIndex;
			this._ilLines = ilLines;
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
                    // Each removal at the same index shifts the later lines up. For example, 3
                    // lines inserted at 4 are removed by removing index 4 three times.
                    for (int i = 0; i < _ilLines.Count; ++i)
                    {
                        inil.RemoveILLine(this._iILLineIndex);
                    }

                    // Writing the network back makes the implementation object register the
                    // change.
                    iimplobj.ReplaceNetwork(IndexNW, inil);
                    // Validity is set after ReplaceNetwork so the replace step cannot overwrite
                    // the restored flags.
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
    				// Inserted IL lines always make the FBD output stale, whichever language is
    				// active.
    				InvalidateLanguage(inil);
                    for (int i = 0; i < _ilLines.Count; ++i)
                    {
                        // Lines go in at consecutive indexes so their original order is kept.
                        inil.InsertILLine(i + this._iILLineIndex, _ilLines[i]);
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
            // The network is passed on without a null check.
            Adapter.InvalidateFBD(inwil);
        }
    }
}
