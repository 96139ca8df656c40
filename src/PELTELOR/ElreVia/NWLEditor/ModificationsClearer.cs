/*
 * Resets the difference flags (added, deleted, changed, accepted, deleted-before, deleted-after)
 * on a network and everything inside it, during construction. The constructor clears the network
 * itself, then either the IL lines or the graphical trees. The visitor methods recurse through
 * boxes, assignments, demuxes and parallels, calling ClearModification on each node and its
 * operands, instances and outputs.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	public class ModificationsClearer : IBoxTreeVisitor4
	{
		private INetwork _inw;

		/// <summary>
		/// All the clearing happens here, so creating the object is the whole operation; the
		/// instance serves only as the visitor during the walk.
		/// </summary>
		public ModificationsClearer(INetwork inw)
		{
			_inw = inw;

			// Hide modifications of this network
			ClearModification(_inw as IModification);

            INetworkWithIL inwIl = inw as INetworkWithIL;
            // When the network is active as IL, only the IL lines and their operands are cleared,
            // and the early return skips the tree walk entirely.
            if (inwIl != null && inwIl.ILActive)
            {
                for (int i = 0; i < inwIl.ILLineCount; i++)
                {
                    IILStatement ils = inwIl.GetILLine(i);

                    ClearModification(ils as IModification);
                    ClearModification(ils.Operand as IModification);
                }

                return;
            }


			

			// Hide modifications of tree items inside this network
			for (int i = 0; i < inw.NetworkItemCount; i++)
			{
				// A null tree at index i means that slot holds a split point, so the split point
				// at the same index is cleared instead.
				IBoxTree tree = inw.GetTree(i);
				if (tree != null)
				{
					// We walk the tree
					tree.Visit(this);
				}
				else
				{
					// We hide the modifications of the SplitPoints
					ClearModification(inw.GetSplitPoint(i) as IModification);
				}
			}
		}

        /// <summary>
        /// Objects that do not implement IModification arrive here as null from the as cast and are
        /// skipped, so callers can pass any node without a type check.
        /// </summary>
        public static void ClearModification(IModification modification)
        {
            if (modification != null)
            {
                modification.Added = false;
                modification.Deleted = false;
                modification.Changed = false;
                modification.Accepted = false;
                modification.DeletedAfter = false;
                modification.DeletedBefore = false;
            }
        }

        #region IBoxTreeVisitor4 members
		public void VisitOperand(IBoxTreeOperand ibto)
		{
			ClearModification(ibto as IModification);
			ClearModification(ibto.Operand as IModification);
		}

		public void VisitBox(IBoxTreeBox ibtb)
		{
			ClearModification(ibtb as IModification);
			ClearModification(ibtb.Instance as IModification);

			// Outputs and the instance are cleared as flat items; only inputs are subtrees and
			// need recursion.
			for (int i = 0; i < ibtb.Outputs.List.Length; i++)
				ClearModification(ibtb.Outputs.List[i] as IModification);
			
            for (int i = 0; i < ibtb.InputItemList.Length; i++)
				ibtb.InputItemList[i].Visit(this);
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			ClearModification(ibta as IModification);

			for (int i = 0; i < ibta.Outputs.List.Length; i++)
				ClearModification(ibta.Outputs.List[i] as IModification);

			// The right-hand side is an assignment's only subtree, so the walk continues through
			// it.
			ibta.RValue.Visit(this);
		}

		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			ClearModification(ibtdm as IModification);

			if (ibtdm.Input != null)
			{
				ibtdm.Input.Visit(this);
			}
		}

		public void VisitMux(IBoxTreeMux ibtm)
		{
            // no modifications
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
			ClearModification(ibtt as IModification);
		}
		#endregion

		#region IBoxTreeVisitor member
		/// <summary>
		/// Clears the parallel node, then its optional input, then each branch tree in Trees.
		/// </summary>
		public void Visit(IBoxTreeParallel ibtp)
		{
			ClearModification(ibtp as IModification);

			if (ibtp.Input != null)
			{
				ibtp.Input.Visit(this);
			}
			
			foreach (IBoxTree tree in ibtp.Trees)
			{
				tree.Visit(this);

			}
		}
		#endregion
	}
}
