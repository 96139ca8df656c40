/*
 * Walks the box tree under the current selection and replaces each demux input it finds with a new
 * empty operand. The constructor starts the walk, so creating the object performs the whole edit.
 * Only boxes recurse into their non-demux inputs. Assignments and parallel nodes check just their
 * direct input and do not descend further. A demux reached directly, for example when the selected
 * work object is itself a demux, trips a debug assertion.
 */
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    public class BoxTreeDemuxRemover : IBoxTreeVisitor4
    {
        public BoxTreeDemuxRemover(NWLCurrentSelection cursel)
        {
            // Work objects that are not box trees are left alone and nothing is visited.
            if (cursel.WorkObject is IBoxTree)
            {
                (cursel.WorkObject as IBoxTree).Visit(this);
            }
        }
        #region IBoxTreeVisitor2 Members

        public void Visit(IBoxTreeTerminator ibtt)
        {
        }

        public void Visit(IBoxTreeParallel ibtp)
        {
            if (ibtp.Input is IBoxTreeDemux)
            {
                IBoxTreeOperand op = APEnvironment.CreateBoxTreeOperand();
                // The new operand takes the place of the demux input and is not visited
                // afterwards.
                ibtp.SetInputTree(-1, op);
            }
        }

        #endregion

        #region IBoxTreeVisitor Members

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            if (ibta.RValue is IBoxTreeDemux)
            {
                IBoxTreeOperand op = APEnvironment.CreateBoxTreeOperand();
                // Only the right-hand value is replaced; nothing below it is walked.
                ibta.RValue = op;
            }
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            // Walks all inputs from the back down to index 0.
            for (int i = ibtb.InputItemList.Length; i-- > 0; )
            {
                IBoxTree inputTree = ibtb.InputItemList[i];
                if (inputTree is IBoxTreeDemux)
                {
                    inputTree = APEnvironment.CreateBoxTreeOperand();
                    // The demux is swapped out through the shared helper rather than visited, so
                    // the walk never reaches VisitDemux through a box input.
                    Common.ReplaceBoxInput(ibtb, i, inputTree);
                }
                else
                    inputTree.Visit(this);
            }
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            //nicht das Demux selbst demuxen
            System.Diagnostics.Debug.Assert(false, "Demux cannot be copied");
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
        }

        #endregion
    }
}
