/*
 * Walks one branch of a parallel box tree downward and reports the deepest container node and the
 * leaf where the walk stopped. The constructor picks the branch by index and starts the visit
 * itself, so Parent and LastElement are ready as soon as the object exists. Parallel, box and
 * assign nodes overwrite Parent and continue into their input, their first input item or their
 * RValue. Terminators and operands set LastElement and end the walk, while demux and mux nodes end
 * it without recording anything. A property stays null when the walk never reached a node of its
 * kind.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using PELTELOR.ElreVia.NWLObject;

    internal class ParallelBranchParentFinder : IBoxTreeVisitor4
    {
        /// <summary>The tree to be searched for.</summary>
        private IBoxTree _ibtToSearch;

        /// <summary>The searched parent tree.</summary>
        private IBoxTree _ibtParent;

        /// <summary>Last element in the branch.</summary>
        private IBoxTree _ibtLastElement;

        /// <summary>
        /// Gets the searched parent tree.
        /// </summary>
        public IBoxTree Parent
        {
            get
            {
                return _ibtParent;
            }
        }

        /// <summary>
        /// Gets the last element of the branch.
        /// </summary>
        public IBoxTree LastElement
        {
            get
            {
                return _ibtLastElement;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ibtp">Parallel tree to search in.</param>
        /// <param name="nIndex">Branch index.</param>
        public ParallelBranchParentFinder(IBoxTreeParallel ibtp, int nIndex)
        {
            if (ibtp == null)
            {
                throw new ArgumentNullException("ibtp");
            }
            // Only an index at or past the end of Trees is rejected here.
            if (nIndex >= ibtp.Trees.Length)
            {
                throw new IndexOutOfRangeException("nIndex");
            }
            _ibtToSearch = ibtp.Trees[nIndex];
            _ibtToSearch.Visit(this);
        }

        /// <summary>
        /// A parallel node inside the branch becomes the new parent; a null input ends the walk
        /// with LastElement unset.
        /// </summary>
        public void Visit(IBoxTreeParallel ibtp)
        {
            _ibtParent = ibtp;
            if (ibtp.Input != null)
            {
                ibtp.Input.Visit(this);
            }
        }

        public void Visit(IBoxTreeTerminator ibtt)
        {
            _ibtLastElement = ibtt;
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
            _ibtLastElement = ibto;
        }

        /// <summary>
        /// Only the first input item is followed. For a box with inputs [operand x, operand y], the
        /// walk sets Parent to the box and LastElement to x; an empty list ends the walk with the
        /// box as Parent.
        /// </summary>
        public void VisitBox(IBoxTreeBox ibtb)
        {
            _ibtParent = ibtb;
            if (ibtb.InputItemList.Length > 0)
            {
                ibtb.InputItemList[0].Visit(this);
            }
        }

        /// <summary>
        /// Assign nodes continue through RValue only.
        /// </summary>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            _ibtParent = ibta;
            ibta.RValue.Visit(this);
        }
    }
}
