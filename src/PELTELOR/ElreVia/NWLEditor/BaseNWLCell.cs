/*
 * Base cells for the network editor that start with all command flags cleared. Except for the text
 * cell, each also stores four neighbour links: left, right, upper and lower. The neighbour
 * properties only store and return references. Setting LeftCell on one cell does not set RightCell
 * on the other, so a caller that wants both directions linked sets both. BaseNWLCell hands out its
 * flags by reference through HasCommandFlags, while the text and box cells return their flags as
 * struct copies.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    public abstract class BaseNWLCell : GfxCell, HasCommandFlags, INeighborCells
    {
        public BaseNWLCell()
            : base()
        {
            // The struct field is already zero by default; the assignment makes plain that no
            // operation is enabled until someone enables one.
            _commandFlags.Operations = 0;
        }

        private CommandFlags _commandFlags;
        /// <summary>
        /// Returns the cell's own flags by reference, so EnableOperation or DisableOperation on the
        /// result changes this cell's flags.
        /// </summary>
        public ref CommandFlags CommandFlags { get { return ref _commandFlags; } }

        private GfxCell _cellLeftNeighbor;
        private GfxCell _cellRightNeighbor;
        private GfxCell _cellUpperNeighbor;
        private GfxCell _cellLowerNeighbor;

        /// <summary>
        /// Virtual so a derived cell can supply a different neighbour than the stored one; returns
        /// null until a neighbour has been assigned.
        /// </summary>
        public virtual GfxCell LeftCell
        {
            get
            {
                return _cellLeftNeighbor;
            }
            set
            {
                _cellLeftNeighbor = value;
            }
        }

        public virtual GfxCell RightCell
        {
            get
            {
                return _cellRightNeighbor;
            }
            set
            {
                _cellRightNeighbor = value;
            }
        }

        public virtual GfxCell UpperCell
        {
            get
            {
                return _cellUpperNeighbor;
            }
            set
            {
                _cellUpperNeighbor = value;
            }
        }

        public virtual GfxCell LowerCell
        {
            get
            {
                return _cellLowerNeighbor;
            }
            set
            {
                _cellLowerNeighbor = value;
            }
        }
    }

    public class BaseNWLTextCell : GfxTextCell
    {
        public BaseNWLTextCell()
            : base()
        {
            _commandFlags.Operations = 0;
        }

        private CommandFlags _commandFlags;
        /// <summary>
        /// Returns a copy of the struct, so EnableOperation or DisableOperation called on the
        /// result does not change this cell's stored flags.
        /// </summary>
        public CommandFlags CommandFlags { get { return _commandFlags; } }
    }

    public class BaseNWLBoxCell : GfxBoxCell, INeighborCells
    {
        public BaseNWLBoxCell()
            : base()
        {
            _commandFlags.Operations = 0;
        }

        private CommandFlags _commandFlags;
        /// <summary>
        /// Also returns a copy, unlike BaseNWLCell.CommandFlags, which returns a reference.
        /// </summary>
        public CommandFlags CommandFlags { get { return _commandFlags; } }
        private GfxCell _cellLeftNeighbor;
        private GfxCell _cellRightNeighbor;
        private GfxCell _cellUpperNeighbor;
        private GfxCell _cellLowerNeighbor;

        /// <summary>
        /// Same neighbour storage as BaseNWLCell: plain fields that stay null until set, with no
        /// reverse link kept automatically.
        /// </summary>
        public virtual GfxCell LeftCell
        {
            get
            {
                return _cellLeftNeighbor;
            }
            set
            {
                _cellLeftNeighbor = value;
            }
        }

        public virtual GfxCell RightCell
        {
            get
            {
                return _cellRightNeighbor;
            }
            set
            {
                _cellRightNeighbor = value;
            }
        }

        public virtual GfxCell UpperCell
        {
            get
            {
                return _cellUpperNeighbor;
            }
            set
            {
                _cellUpperNeighbor = value;
            }
        }

        public virtual GfxCell LowerCell
        {
            get
            {
                return _cellLowerNeighbor;
            }
            set
            {
                _cellLowerNeighbor = value;
            }
        }
    }
}
