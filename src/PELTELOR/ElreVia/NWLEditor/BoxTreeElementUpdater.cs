using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Updates all elements, which are displayed in the text cells after an online change.
    /// Visits operands and boxes to update their content, if a specific id is given, a text cell is
    /// searched for and updated for only one wanted item, if no id is given, all text cells 
    /// are searched an updated.
    /// </summary>
    class BoxTreeElementUpdater : IBoxTreeVisitor4
    {
        /// <summary>
        /// Text cells keyed by a position built from an element id plus a slot value; the same id
        /// can map to several cells, one per slot.
        /// </summary>
        LDictionary<long, NWLTextCell> _elements;
        long _id;

        public BoxTreeElementUpdater(long id, LDictionary<long, NWLTextCell> elements)
        {
            // An id of -1 means every operand and box is refreshed; any other value restricts the
            // update to the element with that id.
            _id = id;
            _elements = elements;
        }

        /// <summary>
        /// Sets the updated information for the operands.
        /// </summary>
        /// <param name="iop">the operand</param>
        private void UpdateOperandElements(IOperand iop)
        {
            if (iop == null)
                return;

            IOperand5 op5 = iop as IOperand5;

            if (_id == -1 || _id == iop.Id)
            {
                NWLTextCell textCell;

                // Every slot shown for the operand is written: the plain slot, the comment, address
                // and symbol comment slots.
                if (_elements.TryGetValue(NWLElementPosition.Combine(iop.Id, 0L), out textCell))
                {
                    textCell.Text = iop.OperandExpr;
                }
                if (_elements.TryGetValue(NWLElementPosition.Combine(iop.Id, 0x700000000000L), out textCell))
                {
                    textCell.Text = iop.Comment;
                }
                if (_elements.TryGetValue(NWLElementPosition.Combine(iop.Id, 0x900000000000L), out textCell))
                {
                    // IOperand5 supplies its own address and symbol comment text; plain operands
                    // fall back to the base properties.
                    textCell.Text = (op5 != null) ? op5.TheAddress : iop.Address;
                }
                if (_elements.TryGetValue(NWLElementPosition.Combine(iop.Id, 0x800000000000L), out textCell))
                {
                    textCell.Text = (op5 != null) ? op5.TheSymbolComment : iop.SymbolComment;
                }
            }
            return;
        }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
            UpdateOperandElements(ibto.Operand);
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            // Outputs and the instance are updated before the box text, then the input subtrees
            // are walked recursively, so the whole tree below this box is covered even when the id
            // filter skips the box itself.
            IBoxTree[] ibta = ibtb.InputItemList;
            IOperand[] iopa = ibtb.Outputs.List;
            
            for (int i = 0; i < iopa.Length; i++)
                UpdateOperandElements(iopa[i]);
            // The instance is passed even when null; UpdateOperandElements returns early on null.
            UpdateOperandElements(ibtb.Instance);

            if (_id == -1 || _id == ibtb.Id)
            {
                NWLTextCell textCell;

                if (_elements.TryGetValue(NWLElementPosition.Combine(ibtb.Id, 0L), out textCell))
                {
                    textCell.Text = ibtb.BoxType;
                }
            }
            for (int i = 0; i < ibta.Length; i++)
                ibta[i].Visit(this);
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            IOperand[] iopa = ibta.Outputs.List;

            for (int i = 0; i < iopa.Length; i++)
                UpdateOperandElements(iopa[i]);
            // The right-hand side is visited without a null check, so an assignment must always
            // have an RValue.
            ibta.RValue.Visit(this);
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            if (ibtdm.Input != null)
                ibtdm.Input.Visit(this);
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        public void Visit(IBoxTreeTerminator ibtt)
        {
        }

        public void Visit(IBoxTreeParallel ibtp)
        {
            if (ibtp.Input != null)
                ibtp.Input.Visit(this);
            foreach(IBoxTree ibt in ibtp.Trees)
                ibt.Visit(this);
        }
    }
}
