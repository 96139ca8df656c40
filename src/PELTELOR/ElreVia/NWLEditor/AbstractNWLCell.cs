/*
 * Base cell for the network editor. It stores an item id and finds the adapter through the editor
 * or viewer control that hosts the cell. Attrs wraps the inherited Attributes property and also
 * removes the handler for attribute changes.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
    abstract class AbstractNWLCell : GfxCell
    {
        protected long _nItemId;

        #region Konstruktoren / Destruktor
        /// <summary>
        /// Konstruktor ohne Attributes-Objekt
        /// </summary>
        public AbstractNWLCell()
        {
            // Only the parameterless constructor marks the id as unset with -1; the attributes
            // constructor leaves it at the long default of 0.
            _nItemId = -1;
        }
        /// <summary>
        /// Konstruktor mit Attribute-Objekt
        /// </summary>
        public AbstractNWLCell(GfxCellAttributes attributes) : base(attributes)
        {
        }
        /// <summary>
        /// Konstruktor mit Identifikations-ID
        /// </summary>
        public AbstractNWLCell(long nItemId)
        {
            _nItemId = nItemId;
        }
        #endregion

        #region Properties
        #region public
        public long GetItemId
        {
            get { return _nItemId; }
        }
        public IAdapter Adapter
        {
            get
            {
                // The adapter is taken from the parent of the hosting control when that parent is
                // an NWLEditor or an NWLViewer; for any other parent the result is null.
                if (this.Control.Parent is NWLEditor)
                    return (this.Control.Parent as NWLEditor).Adapter;
                else if (this.Control.Parent is NWLViewer)
                    return (this.Control.Parent as NWLViewer).Adapter;
                return null;
            }
        }
        public GfxCellAttributes Attrs
        {
            get { return this.Attributes; }
            set
            {
                // The new attributes are assigned first and the change handler is detached
                // afterwards.
                this.Attributes = value;
                DetachAttributesChangedHandler();
            }
        }
        #endregion
        #endregion
    }

}
