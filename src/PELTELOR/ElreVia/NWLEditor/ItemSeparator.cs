/*
 * Flattens a network into one ordered list of its items. It does this as a box-tree visitor: each
 * node it reaches is appended to the shared list returned by List, often with the operands and
 * instances hanging off that node. All the work runs in the constructor, which picks one of three
 * sources. It uses the IL lines when the network has active IL, the branches from BranchExplorer
 * when those exist, and otherwise every network item index in turn. The list order is the visiting
 * order, so each Visit method decides where its children land.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Utilities;
    using PELTELOR.ElreVia.NWLObject;
    using System.Diagnostics;

    public class ItemSeparator : IBoxTreeVisitor4
    {
        private INetwork _inw;

        /// <summary>
        /// Shared result list, filled in visiting order and returned as is by List.
        /// </summary>
        private LList<INWLItem> _list;

        public ItemSeparator(INetwork inw)
        {
            _inw = inw;
            _list = new LList<INWLItem>();

            // Networks that are not INetworkWithIL, or whose IL is inactive, take the tree walk
            // below instead.
            INetworkWithIL inwWithIL = inw as INetworkWithIL;

            if (inwWithIL != null && inwWithIL.ILActive)
            {
                for (int i = 0; i < inwWithIL.ILLineCount; i++)
                {
                    IILStatement ilStatement = inwWithIL.GetILLine(i);
                    // Each IL statement is followed directly by its operand.
                    _list.Add(ilStatement);
                    _list.Add(ilStatement.Operand);
                }
            }
            else
            {
                BranchExplorer branchExplorer = new BranchExplorer(_inw);
                LDictionary<int, BranchInformation> dictBranches = branchExplorer.Branches;
                if (null != dictBranches)
                {
                    foreach (KeyValuePair<int, BranchInformation> kvp in dictBranches)
                    {
                        IBoxTree tree = inw.GetTree(kvp.Value.Source);
                        // Each branch source is expected to be a demux tree, because its input is
                        // reached through the cast below.
                        Debug.Assert(tree is IBoxTreeDemux);

                        // The flag stays true until the source demux's input has been visited
                        // once. That input is therefore added a single time, right after the first
                        // destination's tree, however many destinations the branch has.
                        bool bInputOfSourceDemuxVisited = true;
                        foreach (int nDestination in kvp.Value.Destinations)
                        {
                            inw.GetTree(nDestination).Visit(this);
                            if(bInputOfSourceDemuxVisited)
                            {
                                (tree as IBoxTreeDemux).Input.Visit(this);
                                bInputOfSourceDemuxVisited = false;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < inw.NetworkItemCount; ++i)
                    {
                        // An index with no tree may hold a split point instead; an index with
                        // neither adds nothing.
                        IBoxTree tree = inw.GetTree(i);
                        if (tree != null)
                        {
                            tree.Visit(this); 
                        }
                        else
                        {
                            IOperand op = inw.GetSplitPoint(i);
                            if (op != null)
                            {
                                _list.Add(op);
                            }
                        }
                    }
                }
            }        
        }

        /// <summary>
        /// A leaf adds its tree node followed by its operand.
        /// </summary>
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            _list.Add(ibto);
            _list.Add(ibto.Operand);
        }

        /// <summary>
        /// Appends the box, then its instance if any, then its non-null outputs, and only then
        /// recurses into its input items. A box therefore comes before everything that feeds it.
        /// </summary>
        public void VisitBox(IBoxTreeBox ibtb)
        {
            _list.Add(ibtb);
            if (ibtb.Instance != null)
            {
                _list.Add(ibtb.Instance);
            }
            
            for (int i = 0; i < ibtb.Outputs.List.Length; i++)
            {
                IOperand oper = ibtb.Outputs.List[i];
                if (oper != null)
                { 
                    _list.Add(oper); 
                }
            }

            for (int i = 0; i < ibtb.InputItemList.Length; i++)
            {
                ibtb.InputItemList[i].Visit(this);
            }
        }

        /// <summary>
        /// Appends the assignment and every entry of its output list, then visits the right-hand
        /// value.
        /// </summary>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            _list.Add(ibta);
            for (int i = 0; i < ibta.Outputs.List.Length; i++)
            {
                _list.Add(ibta.Outputs.List[i]);
            }

            ibta.RValue.Visit(this);
        }

        /// <summary>
        /// The demux node comes before its input subtree; a demux without input adds only itself.
        /// </summary>
        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            _list.Add(ibtdm);
            if (ibtdm.Input != null)
            {
                ibtdm.Input.Visit(this);
            }
        }

        /// <summary>
        /// Mux nodes add nothing to the list, and their children are not visited.
        /// </summary>
        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        /// /////////////////////////////////////////////////////////////////////////////////
        /// IBoxTreeVisitor
        /// /////////////////////////////////////////////////////////////////////////////////
        public void Visit(IBoxTreeTerminator ibtt)
        {
            _list.Add( ibtt );
        }

        /// /////////////////////////////////////////////////////////////////////////////////
        /// Properties
        /// /////////////////////////////////////////////////////////////////////////////////
        public LList<INWLItem> List
        {
            get { return _list; }
        }

        /// <summary>
        /// The parallel node comes first, then each of its trees in order, then its input when
        /// present.
        /// </summary>
        public void Visit(IBoxTreeParallel ibtp)
        {
            _list.Add(ibtp);
            foreach(IBoxTree t in ibtp.Trees)
            {
                t.Visit(this);
            }
            if(ibtp.Input != null)
            {
                ibtp.Input.Visit(this);
            }
        }
    }
}
