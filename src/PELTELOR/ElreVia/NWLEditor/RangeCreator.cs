/*
 * Builds a detached copy of the selected part of the current network. Visiting a tree clones each
 * node that is selected, forced by a copied ancestor through _bForceSelection, or needed to join
 * several selected inputs. Each visit leaves its copy, or null, in _ibtLast for the caller to
 * attach, and the first clone made becomes TreeRange. When the network is split into branched
 * subnetworks, every subnetwork leading to a selection is copied into a fresh network,
 * NetworkRange, which collapses back to a single tree when only one item remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.LanguageModelUtilities;using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	public class RangeCreator : IBoxTreeVisitor4
	{
		/// <summary>
		/// Root of the copy, set by the first Create call after it was last cleared.
		/// </summary>
		private IBoxTree _ibtRange;
		private INetwork _inwRange;
	
		private IBoxTree _ibtLast;
		/// <summary>
		/// Stays true until the first operand, box or assignment visit; while it is true,
		/// VisitAssign ignores forced selection.
		/// </summary>
		private bool _bTopLevel = true;
		private IBoxTree _ibtRangeParent;

		private NWLCurrentSelection _nwlcursel;
		private bool _bForceSelection;
		private LDictionary<int, BranchInformation> _branches;
		/// <summary>
		/// Ids of unselected operand inputs that are pulled in because their parent box is
		/// selected, so that VisitOperand copies them.
		/// </summary>
		private LHashSet<long> _implicitlyAddedOperands = new LHashSet<long>();
		private INetwork _inw;
		private IAdapter _adapter;
		private INWLTypeProvider _typeProvider;
		private NWLDisplayMode _dmView = NWLDisplayMode.FBD;
		

		public RangeCreator(NWLCurrentSelection nwlcursel, IAdapter adapter, INWLTypeProvider typeProvider, NWLDisplayMode view)
		{
			_nwlcursel = nwlcursel;
			_ibtRangeParent = null;
			_adapter = adapter;
			_typeProvider = typeProvider;
			_dmView = view;
			if (_nwlcursel.CurrentNetwork != null && _nwlcursel.WorkObject is INWLItem && !(_nwlcursel.WorkObject is INetwork))
			{
				_inw = _nwlcursel.CurrentNetwork;
				BranchExplorer be = new BranchExplorer(_inw);
				_branches = be.Branches;
				// With branch data, each subnetwork reachable from the initial one is copied into
				// a fresh empty network; without it, only the tree at the selected index is
				// copied.
				if (_branches != null)
				{
					// Create main network
					_inwRange = Create(_inw);
					int nInitialSubnetwork = be.InitialSubnetwork;
					Debug.Assert(nInitialSubnetwork > -1);
					int nInitialBranch = Common.GetOutputBranch(_branches, nInitialSubnetwork);
					Debug.Assert(nInitialBranch != -1);
					BranchInformation bi = _branches[nInitialBranch];
					// Create the first range
					_inw.GetTree(nInitialSubnetwork).Visit(this);

					_inwRange.AppendTree(_ibtRange);
					ProcessDestinations(bi);
					Common.NormalizeNetwork(_inwRange);
					// A network holding a single tree after normalizing is returned as TreeRange
					// instead, with a demux wrapper replaced by its input, and NetworkRange
					// becomes null.
					if (_inwRange.NetworkItemCount == 1)
					{
						_ibtRange = _inwRange.GetTree(0);
						if (_ibtRange is IBoxTreeDemux)
							_ibtRange = (_ibtRange as IBoxTreeDemux).Input;
						_inwRange = null;
					}
				}
				else
				{
					IBoxTree ibt = _inw.GetTree(_nwlcursel.IndexNetworkItem);
                    if (ibt != null)
						ibt.Visit(this);
				}
			}
		}

		/// <summary>
		/// Follows each destination subnetwork depth first and copies it only when it, or a later
		/// subnetwork, is selected. _ibtRange and _ibtLast are cleared first so each appended tree
		/// gets its own root.
		/// </summary>
		private void ProcessDestinations(BranchInformation branchInformation)
		{
			Debug.Assert(branchInformation != null);
			foreach (int nSubnet in branchInformation.Destinations)
			{
				if (HasSelectedSuccessorSubnetworks(nSubnet))
				{
					_ibtRange = null;
                    _ibtLast = null;
					_inw.GetTree(nSubnet).Visit(this);
					_inwRange.AppendTree(_ibtRange);
					BranchInformation biDest = Common.GetOutputBranchBySource(_branches, nSubnet);
					if (biDest != null)
						ProcessDestinations(biDest);
				}
			}
		}

		/// <summary>
		/// Checks recursively whether there exist sub-networks that are selected and should be copied, too, 
		/// e.g. order
		/// a out1, out2,
		/// selection
		/// b out3
		/// </summary>
		private bool HasSelectedSuccessorSubnetworks(int nSubNetwork)
		{
			Debug.Assert(_branches != null);
			if (_nwlcursel.SelectedNetworkItems.Contains(nSubNetwork))
				return true;
			// An index at or beyond NetworkItemCount is only matched against the selection and is
			// not followed further.
			if (nSubNetwork < _inw.NetworkItemCount)
			{
				int nBranch = Common.GetOutputBranch(_branches, nSubNetwork);
				if (nBranch != -1)
				{
					foreach (int nSubNet in _branches[nBranch].Destinations)
					{
						if (HasSelectedSuccessorSubnetworks(nSubNet))
							return true;
					}
				}
			}
			return false;
		}

        private bool IsSelected(INWLItem item)
        {
            for (int i = 0; i < _nwlcursel.SelectedItems.Length; i++)
            {
                if (item.Id == _nwlcursel.SelectedItems[i].Id)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// A demux without an input is searched through the tree of its branch's source subnetwork,
		/// and an assignment also counts when one of its outputs is selected.
		/// </summary>
		private bool HasSelection(IBoxTree ibt)
		{
			if (ibt == null)
				return false;
			else if (IsSelected(ibt))
				return true;
			else if (ibt.IsOperand())
				return false;
			else if (ibt is IBoxTreeBox)
			{
				IBoxTree[] itemList = (ibt as IBoxTreeBox).InputItemList;
				for (int i = 0; i < itemList.Length; i++)
				{
					if (HasSelection(itemList[i]))
						return true;
				}
			}
			else if (ibt is IBoxTreeAssign)
			{
				IBoxTreeAssign asgn = ibt as IBoxTreeAssign;
				if (asgn != null)
				{
                    if (HasSelection(asgn.RValue))
                        return true;
                    for (int i = 0; i < asgn.Outputs.List.Length; i++)
                    {
                        if (IsSelected(asgn.Outputs.List[i]))
                            return true;
                    }
				}
			}
			else if (ibt is IBoxTreeDemux)
			{
				IBoxTreeDemux demux = ibt as IBoxTreeDemux;
				Debug.Assert(_branches != null);
				if (demux.Input != null)
					return HasSelection(demux.Input);
				else
					return HasSelection(_inw.GetTree(_branches[demux.VarId].Source));
			}
			else if (ibt is IBoxTreeParallel)
			{
				IBoxTreeParallel pl = ibt as IBoxTreeParallel;
				foreach (IBoxTree param in pl.Trees)
				{
					if (HasSelection(param))
						return true;
				}
				if (HasSelection(pl.Input))
					return true;
			}
			return false;
		}

		#region IBoxTreeVisitor Members

		public void VisitOperand(IBoxTreeOperand ibto)
		{
			IBoxTree ibtThis = null;
			_bTopLevel = false;
			if (IsSelected(ibto) || _implicitlyAddedOperands.Contains(ibto.Id))
			{
				ibtThis = Create(ibto);
			}
            _ibtLast = ibtThis;
		}

		public void VisitBox(IBoxTreeBox ibtb)
		{
			IBoxTree[] inputItemList = ibtb.InputItemList;
			bool[] bVisited = new bool[inputItemList.Length];
			int nSelected = 0;
			IBoxTree ibtCurrent = null;

			// In IL view, an unselected operand on the box's main input is not pulled in with the
			// box.
			int nMainInput = _adapter.MainInput(ibtb);
			for (int i = 0; i < inputItemList.Length; i++)
			{
				IBoxTree item = inputItemList[i];
				if (bVisited[i] = HasSelection(inputItemList[i]))
				{
					nSelected++;
				}
				else if (!(i == nMainInput && _dmView == NWLDisplayMode.IL && item.IsOperand() && !IsSelected(item)))
				{
					// Selecting a box pulls in its operand inputs: they are marked visited and
					// their ids are recorded so that VisitOperand copies them.
					if (item != null && item.IsOperand() && IsSelected(ibtb))
					{
						bVisited[i] = true;
						nSelected++;
						this._implicitlyAddedOperands.Add(item.Id);
					}
				}
			}
			if (IsSelected(ibtb) || _bForceSelection)
			{
				ibtCurrent = Create(ibtb);
			}
			if (ibtCurrent == null && nSelected > 1) // Block with drawn rectangle only makes sense if there are more than 1 operands.
			{
				ibtCurrent = Create(ibtb);	
			}
			int nStartOperandIndex = -1;
			_bTopLevel = false;
			// Inputs are handled from last to first so that RemoveInputItem(i) on the copy does
			// not shift the indices of inputs still to be processed.
			for (int i = inputItemList.Length - 1; i >= 0; i--)
			{
				IBoxTree param = inputItemList[i];
				if (bVisited[i])
				{
					if (nStartOperandIndex == -1)
						nStartOperandIndex = i;
					bool bForceSelection = _bForceSelection;
					// A copied box forces everything in its selected inputs to be copied; the
					// previous flag is restored after each input.
					_bForceSelection = (ibtCurrent != null);
					param.Visit(this);
					_bForceSelection = bForceSelection;
					// If the box is not copied, _ibtLast keeps the result of its lowest visited
					// input, so a box with one selected input passes that input's copy straight up
					// to its caller.
					if (ibtCurrent != null) 
						ibtCurrent.SetInputTree(i, _ibtLast);
				}
				else if (ibtCurrent != null)
				{
					// Ordinary boxes keep their input count, with an empty operand filling each
					// unselected slot; other boxes lose the slot.
					if (ibtb is IBoxTreeBox4 && (ibtb as IBoxTreeBox4).Ordinary)
					{
						// Special handling of paren function to avoid warnings.
						IBoxTreeOperand ibto = APEnvironment.CreateBoxTreeOperand();
						ibto.Operand.OperandExpr = string.Empty;
						ibtCurrent.SetInputTree(i, ibto);
					}
					else
						(ibtCurrent as IBoxTreeBox).RemoveInputItem(i);
				}
			}
			if (ibtCurrent != null)
				_ibtLast = ibtCurrent;
		}

        private bool IsPresentedAsBox(IBoxTreeBox ibtb)
        {
            // A box counts as presented as a box when the type provider does not report it as
            // wired for the current view.
            return ibtb != null && !_typeProvider.Wired(ibtb, (NWLObject.NWLDisplayMode)_dmView, TypeHandlingMode.CheckAndCreate, true, null);
        }

        public void VisitAssign(IBoxTreeAssign ibta)
		{
			IOperand[] aryOperands = ibta.Outputs.List;
			bool[] bVisited = new bool[aryOperands.Length];
            IBoxTree ibtCurrent = null;
			if (IsSelected(ibta) || (_bForceSelection && !_bTopLevel))
			{
				ibtCurrent = Create(ibta);
			}
            bool bOutputVisited = false;
            if (ibtCurrent == null)
            {
                for (int i = 0; i < aryOperands.Length; i++)
                {
                    // An output is kept when it is selected; every output is kept when the RValue
                    // is a selected box shown as a box. For example, with outputs a, b and c and
                    // only b selected, the copy keeps just b once c and a are removed from the end
                    // downward.
                    bOutputVisited |= bVisited[i] = IsSelected(aryOperands[i]) || (IsPresentedAsBox(ibta.RValue as IBoxTreeBox) && IsSelected(ibta.RValue));
                }
                if (bOutputVisited)
                {
                    ibtCurrent = Create(ibta);
                    for (int i = aryOperands.Length-1; i >= 0; i--)
                    {
                        if (!bVisited[i])
                            (ibtCurrent as IBoxTreeAssign).Outputs.RemoveOutputItem(i);
                    }
                }
            }
			_bTopLevel = false;
			if (HasSelection(ibta.RValue))
            {
                bool bTemp = _bForceSelection;
                _bForceSelection = (ibtCurrent != null);
				ibta.RValue.Visit(this);
				if (ibtCurrent != null && _ibtLast != null)
                    ibtCurrent.SetInputTree(0, _ibtLast);
                _bForceSelection = bTemp;
            }
			else if (ibtCurrent != null)
            {
                IBoxTreeOperand ibto = APEnvironment.CreateBoxTreeOperand();
                ibto.Operand.OperandExpr = string.Empty;
                ibtCurrent.SetInputTree(0, ibto);
            }
			_ibtLast = ibtCurrent;
		}

		private IBoxTree Create(IBoxTree ibt)
		{
			// Each clone has its id cleared, and the first clone made since _ibtRange was last
			// null becomes the root of the copy.
			IBoxTree ibtNew = (ibt as ICloneable).Clone() as IBoxTree;
			ibtNew.ClearID();
			if (_ibtRange == null)
				_ibtRange = ibtNew;
			return ibtNew;
		}

		private INetwork Create(INetwork inw)
		{
			// Only the network's own settings are kept: every item is removed and Id is set to -1.
			INetwork inwNew = (inw as ICloneable).Clone() as INetwork;
			while (inwNew.NetworkItemCount > 0)
				inwNew.RemoveNetworkItem(0);
			inwNew.Id = -1;
			return inwNew;
		}

		public IBoxTree RangeParent
		{
			get { return _ibtRangeParent; }
		}
		public IBoxTree TreeRange
		{
			get { return _ibtRange; }
		}

		public INetwork NetworkRange
		{
			get { return _inwRange; }
		}

		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			Debug.Assert(_branches != null);
			Debug.Assert(_nwlcursel.SelectedNetworkItems.Count > 0);
			IBoxTree ibtCurrent = null;
			// A demux with an input is copied only if its source subnetwork or a later one is
			// selected, while a demux without an input is always copied.
			BranchInformation bi = _branches[ibtdm.VarId];
			if (ibtdm.Input != null)
			{
				if (HasSelectedSuccessorSubnetworks(bi.Source))
				{
					ibtCurrent = Create(ibtdm);
				}
				bool bTemp = _bForceSelection;
				_bForceSelection = (ibtCurrent != null);
				ibtdm.Input.Visit(this);
				_bForceSelection = bTemp;
				if (ibtCurrent != null && _ibtLast != null)
					ibtCurrent.SetInputTree(0, _ibtLast);
			}
			else
			{
				ibtCurrent = Create(ibtdm);	
				_ibtLast = ibtCurrent;
			}
		}

		public void VisitMux(IBoxTreeMux ibtm)
		{
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
		}

		public void Visit(IBoxTreeParallel ibtp)
		{
			IBoxTree ibtCurrent = null;
			// If every branch holds selection, the whole parallel tree is cloned at once and its
			// branches are not visited; otherwise only the branches with selection are visited,
			// one by one.
			bool bSelectedAll = ibtp.Trees.All(HasSelection);
			if (bSelectedAll)
				ibtCurrent = Create(ibtp);
			if (!bSelectedAll)
			{
				_ibtLast = null;
				foreach (IBoxTree param in ibtp.Trees)
				{
					if (HasSelection(param))
						param.Visit(this);
				}
			}
			if (HasSelection(ibtp.Input))
			{
				IBoxTree ibtPreviousLast = _ibtLast;
				ibtp.Input.Visit(this);
				// Without a parallel copy, the copied input is attached to the last copied branch
				// at its main input index, or at 0, and that branch stays the result.
				if (ibtCurrent != null && _ibtLast != null)
					ibtCurrent.SetInputTree(0,_ibtLast);
				else if (ibtPreviousLast != null)
				{
					ibtPreviousLast.SetInputTree(ibtPreviousLast is IBoxTreeBox8 ? ((IBoxTreeBox8)ibtPreviousLast).MainInputIndex ?? 0 : 0, _ibtLast);
					_ibtLast = ibtPreviousLast;
					return;
				}
			}
			else if (ibtCurrent != null)
				ibtCurrent.SetInputTree(0, null);
			if (ibtCurrent != null)
				_ibtLast = ibtCurrent;
		}
		#endregion
	}
}
