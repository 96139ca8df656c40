using System;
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
	/// Abstract class for editor actions<br/>
	/// They encapsulate do, undo and redo methods.
	/// </summary>
	internal abstract class AbstractAction : IUndoableAction
	{
        /// <summary>
        /// Gives a description of the action
        /// </summary>
        public abstract string Description
        {
            get;
        }

        /// <summary>
        /// Undoes the action
        /// </summary>
        /// <returns>The object which was changed or <code>null</code> if nothing changed</returns>
        public abstract object Undo();

        /// <summary>
        /// Redoes the action
        /// </summary>
        /// <returns>The object which was changed or <code>null</code> if nothing changed</returns>
        public abstract object Redo();

        /// <summary>
        /// Invalidates the language output of the network
        /// </summary>
        /// <param name="inwil">The INetworkWithIL interface to invalidate its output</param>
        public abstract void InvalidateLanguage(INetworkWithIL inwil);

        /// <summary>
        /// The NWLEditor
        /// </summary>
        protected NWLEditor Editor
        {
            get;
        }

        /// <summary>
        /// The index of the network where it was the action performed
        /// </summary>
        protected int IndexNW
        {
            get;
        }

        /// <summary>
        /// True: the IL was valid before the action happened
        /// </summary>
        protected bool ILValid
        {
            get;
        }

        /// <summary>
        /// True: the FBD was valid before the action happened
        /// </summary>
        protected bool FBDValid
        {
            get;
        }

        /// <summary>
        /// The adapter
        /// </summary>
        protected IAdapter Adapter
        {
            get;
        }


        /// <summary>
        /// Constructor<br/>
        /// Admantages: This constructor should be used by all subclasses.<br/>
        /// Editor, <see cref="Editor"/>, is set.<br/>
        /// Adapter, <see cref="Adapter"/>, is initialized with the adapter of <paramref name="editor"/>.<br/>
        /// Index of network, <see cref="IndexNW"/>, is set to <paramref name="iIndexNW"/>.<br/>
        /// The value of <see cref="ILValid"/> and <see cref="FBDValid"/>
        /// is taken from the currently used implementation object.<br/>
        /// </summary>
        /// <param name="editor">The NWL editor</param>
        /// <param name="iIndexNW">The index of the network, where the editor action is applied.</param>
        public AbstractAction(NWLEditor editor, Int32 iIndexNW)
        {
            // The null check comes first because every later step reads the editor, and the
            // adapter is taken from it.
            if (editor == null)
            {
                throw new ArgumentNullException("editor");
            }

            this.Editor = editor;
            this.IndexNW = iIndexNW;
            this.Adapter = editor.Adapter;

            // Read-only access is enough here. The validity flags are only snapshotted and must
            // not turn a read-only object into a writable one.
            INWLImplementationObject implObj = editor.GetImplementationObject(false);
            // A negative index means no network is addressed, for example an append. Then ILValid
            // and FBDValid stay false.
            if (implObj != null && iIndexNW > -1)
            {
                INetworkWithIL inwil = implObj.GetNetwork(iIndexNW) as INetworkWithIL;
                if (inwil != null)
                {
                    this.ILValid = inwil.ILValid;
                    this.FBDValid = inwil.FBDValid;
                }
            }
        }

		/// <summary>
		/// Gets a modifiable implementation object.<br/>
		/// Triggers that a read-only object becomes a writeable one.
		/// </summary>
		/// <returns>writable object if the read-only object was converted, else same object as Editor.GetImplementationObject(false).</returns>
		public INWLImplementationObject GetModifiableImplObj()
		{
			// Calling this with true may replace a read-only object with a writable one. Callers
			// must therefore use the returned object and not keep an earlier reference.
			return Editor.GetImplementationObject(true);
		}

        /// <summary>
        /// Actions are never merged
        /// </summary>
        /// <param name="action">the action to be merged</param>
        /// <returns>always false</returns>
        public Boolean Merge(IUndoableAction action)
        {
            // Returning false keeps each action a separate undo step, even for repeated edits of
            // the same item.
            return false;
        }
	}
}
