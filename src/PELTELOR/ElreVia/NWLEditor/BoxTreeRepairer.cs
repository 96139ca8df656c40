/*
 * Repairs every tree of one network in the editor's implementation object by walking it
 * depth-first from the constructor. Inputs of each box are visited before the box itself, so call
 * boxes nested in an input are handled before the box that contains them. For each box whose call
 * type is a call, the box is selected in the editor and then two commands run: one updates its
 * parameters and the other removes unused ones. Operands, mux and terminator nodes are not
 * descended into.
 */
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    public class BoxTreeRepairer:IBoxTreeVisitor4
    {
        private NWLEditor _editor;
        private int _i;
        
        public BoxTreeRepairer(NWLEditor editor, int i)
        {
            _editor = editor;
            // The index names the network whose trees are walked in the loop below.
            _i = i;
            INWLImplementationObject INWL = editor.GetImplementationObject(false);
            INetwork net = INWL.GetNetwork(i);
            for (int j = 0; j < net.NetworkItemCount; j++)
            {
                IBoxTree bTree = net.GetTree(j);
                bTree.Visit(this);
            }
        }

        #region IBoxTreeVisitor Members

        public void VisitOperand(IBoxTreeOperand ibto)
        {
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            foreach (IBoxTree ibt in ibtb.InputItemList)
                ibt.Visit(this);
            switch (ibtb.CallType)
            {
                case Core.LanguageModel.Operator.Call:
                    // The box's item id is combined with the Box position type to form the
                    // selection position, and the selection is set before the two commands so they
                    // run with this box selected.
                    _editor.Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)ibtb).Id, NWLElementPosition.Box), 0), 0); 
                    _editor.ExecuteCommand(Common.GUID_COMMANDUPDATEPARAMS);
                    _editor.ExecuteCommand(Common.GUID_COMMANDREMOVEUNUSEDPARAMS);
                    break;
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            ibta.RValue.Visit(this);
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // A demux with no input is skipped.
            if (ibtdm.Input != null)
            {
                ibtdm.Input.Visit(this);
            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        #endregion

        #region IBoxTreeVisitor2 Members

        public void Visit(IBoxTreeTerminator ibtt)
        { 
        }

        public void Visit(IBoxTreeParallel ibtp)
        {
            // A null input is skipped, but every tree in the list is still visited.
            ibtp.Input?.Visit(this);
            foreach (IBoxTree ibt in ibtp.Trees)
                ibt.Visit(this);
        }

        #endregion
}
}
