/*
 * Abstract base for cells that are linked to the cells on each side and carry edit-state flags. It
 * adds four neighbour references (left, right, upper, lower) and seven modification flags (Added,
 * Deleted, Changed, Accepted, DeletedAfter, DeletedBefore, Inserted) to AbstractNWLCell. Each one
 * is plain storage behind a property, with no checks and no side effects. The class also fixes the
 * cell's interaction rules: it can be moved and selected but not resized. Its constructors only
 * forward to the matching AbstractNWLCell constructor.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
    abstract class AbstractNWLBasicCell : AbstractNWLCell, INeighborCells, IModificationCell
    {
        #region composition
        GfxCell _cellLeftNeighbor;
        GfxCell _cellRightNeighbor;
        GfxCell _cellUpperNeighbor;
        GfxCell _cellLowerNeighbor;
        #endregion

        #region Konstruktoren / Destruktor
        public AbstractNWLBasicCell()
        {

        }
        /// <summary>
        /// Konstruktor mit Attribute-Objekt
        /// </summary>
        public AbstractNWLBasicCell(GfxCellAttributes attributes) : base(attributes)
        {
        }
        /// <summary>
        /// Konstruktor mit Identifikations-ID
        /// </summary>
        public AbstractNWLBasicCell(long nItemId) : base(nItemId)
        {

        }
        #endregion
        #region members

        #region Properties
        /// <summary>
        /// The preferred size is the current Size, so the layout is never asked to grow or shrink
        /// the cell and nothing is measured here.
        /// </summary>
        public override Size PreferredSize
        {
            get
            {
                return this.Size;
            }
        }
        /// <summary>
        /// The cell can be moved and selected but not resized; AbstractNWLTextCell overrides
        /// UserCanMove again and returns false.
        /// </summary>
        public override bool UserCanMove
        {
            get
            {
                return true;
            }
        }
        public override bool UserCanResize
        {
            get
            {
                return false;
            }
        }
        public override bool UserCanSelect
        {
            get
            {
                return true;
            }
        }
        #region INeighborCells Members
        /// <summary>
        /// Each neighbour property only stores a reference and is null until set. Setting one side
        /// does not set the opposite link on the other cell, so callers must keep both directions
        /// consistent.
        /// </summary>
        public virtual GfxCell LeftCell
        {
            get { return _cellLeftNeighbor; }
            set { _cellLeftNeighbor = value; }
        }
        public virtual GfxCell RightCell
        {
            get { return _cellRightNeighbor; }
            set { _cellRightNeighbor = value; }
        }
        public virtual GfxCell UpperCell
        {
            get { return _cellUpperNeighbor; }
            set { _cellUpperNeighbor = value; }
        }
        public virtual GfxCell LowerCell
        {
            get { return _cellLowerNeighbor; }
            set { _cellLowerNeighbor = value; }
        }
        #endregion
        /// <summary>
        /// The flags default to false and are independent of each other: setting Deleted does not
        /// clear Added or Inserted, for example.
        /// </summary>
        public bool Added
        {
            get { return _bAdded; }
            set { _bAdded = value; }
        }
        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }

        }
        public bool Changed
        {
            get { return _bChanged; }
            set { _bChanged = value; }
        }
        public bool Accepted
        {
            get { return _bAccepted; }
            set { _bAccepted = value; }

        }
        public bool DeletedAfter
        {
            get { return _bDeletedAfter; }
            set { _bDeletedAfter = value; }
        }
        public bool DeletedBefore
        {
            get { return _bDeletedBefore; }
            set { _bDeletedBefore = value; }
        }
        public bool Inserted
        {
            get { return _bInserted; }
            set { _bInserted = value; }
        }
        #endregion
        protected bool _bAdded;
        protected bool _bDeleted;
        protected bool _bChanged;
        protected bool _bAccepted;
        protected bool _bDeletedAfter;
        protected bool _bDeletedBefore;
        protected bool _bInserted;
        #endregion

    }

}
