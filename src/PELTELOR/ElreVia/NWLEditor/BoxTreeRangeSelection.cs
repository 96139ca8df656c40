/*
 * Walks the box tree of the selected network item and collects BoxTreeRange entries, each naming a
 * parent node and the span of its inputs that holds the selection. The constructor starts the
 * visit only when the work object is a network item and not the network itself. The visit methods
 * descend only to the nearest node whose inputs contain the selection. HasSelection tests whole
 * subtrees, and IsSelected matches item ids against the current selection. Ranges stays null until
 * the first range is added.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// A span of inputs under Parent. For a parallel tree, StartIndex is the branch index and
	/// EndIndex is 0, while -1, -1 stands for its Input.
	/// </summary>
	public class BoxTreeRange
	{
		public BoxTreeRange(IBoxTree ibtRangeParent, int nStartIndex, int nEndIndex)
		{
			Parent = ibtRangeParent;
			StartIndex = nStartIndex;
			EndIndex = nEndIndex;
		}

		public IBoxTree Parent { get; set; }
		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
	}

	public class BoxTreeRangeSelection : IBoxTreeVisitor4
	{
		IList<BoxTreeRange> _ranges;
		private NWLCurrentSelection _nwlcursel;

		public BoxTreeRangeSelection(NWLCurrentSelection nwlcursel)
		{
			_nwlcursel = nwlcursel;
			if (_nwlcursel.CurrentNetwork != null && _nwlcursel.WorkObject is INWLItem && !(_nwlcursel.WorkObject is INetwork))
			{
				IBoxTree item = _nwlcursel.CurrentNetwork.GetTree(_nwlcursel.IndexNetworkItem);
				if (item != null)
					item.Visit(this);
			}
		}

		public IList<BoxTreeRange> Ranges
		{
			get { return _ranges; }
		}

		/// <summary>
		/// A parallel tree counts as selected when any of its trees does, checked recursively; any
		/// other node counts only when its Id matches a selected item.
		/// </summary>
		private bool IsSelected(IBoxTree ibt)
		{
			if (ibt is IBoxTreeParallel)
			{
				foreach (IBoxTree param in (ibt as IBoxTreeParallel).Trees)
				{
					if (IsSelected(param))
						return true;
				}
			}
			else
			{
				for (int i = 0; i < _nwlcursel.SelectedItems.Length; i++)
				{
					if (ibt.Id == _nwlcursel.SelectedItems[i].Id)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when the node or anything below it is selected. Operands end the search, and an
		/// assignment is searched only through its RValue.
		/// </summary>
		private bool HasSelection(IBoxTree ibt)
		{
			if (ibt == null)
				return false;
			else if (IsSelected(ibt))
				return true;
			else if (ibt.IsOperand())
				return false;
			IBoxTreeBox ibtb = ibt as IBoxTreeBox;
			if (ibtb != null)
			{
				IBoxTree[] inputItemList = ibtb.InputItemList;
				for (int i = 0; i < inputItemList.Length; i++)
				{
					if (HasSelection(inputItemList[i]))
						return true;
				}
			}
			else if (ibt is IBoxTreeParallel)
			{
				IBoxTreeParallel ibtp = ibt as IBoxTreeParallel;
				if (ibtp.Input != null && HasSelection(ibtp.Input))
					return true;
				foreach (IBoxTree param in ibtp.Trees)
				{
					if (HasSelection(param))
						return true;
				}
			}
			else
			{
				IBoxTreeAssign asgn = ibt as IBoxTreeAssign;
				if (asgn != null)
				{
					return HasSelection(asgn.RValue);
				}
			}
			return false;
		}

		#region IBoxTreeVisitor Members

		public void VisitOperand(IBoxTreeOperand ibto)
		{
            IsSelected(ibto);
		}

		public void VisitBox(IBoxTreeBox ibtb)
		{
			if (IsSelected(ibtb))
				return;
			IBoxTree[] inputItemList = ibtb.InputItemList;
			int nFirst = -1;
			int nLast = -1;
			for (int i = 0; i < inputItemList.Length; i++)
			{
				if (HasSelection(inputItemList[i]))
				{
					if (nFirst == -1)
						nFirst = nLast = i;
					else
						nLast = i;
				}
			}
			// Worked case: if only inputs 1 and 3 hold selection, nFirst is 1, nLast is 3, and the
			// range covers 1 to 3, including the unselected input 2.
			if (nFirst != -1)
			{
				// A single input whose selection lies deeper is not recorded as a range here; the
				// visit moves down into it to find the tightest enclosing span.
				if (nFirst != nLast || IsSelected(inputItemList[nFirst]))
				{
					if (_ranges == null)
					{
						_ranges = new LList<BoxTreeRange>();
					}
					_ranges.Add(new BoxTreeRange(ibtb, nFirst, nLast));
                    if (inputItemList[nFirst] is IBoxTreeParallel)
                        inputItemList[nFirst].Visit(this);
				}
                else if (!IsSelected(inputItemList[nFirst]))
                    inputItemList[nFirst].Visit(this);
			}
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			if (IsSelected(ibta))
				return;
			if (IsSelected(ibta.RValue))
			{
				if (_ranges == null)
				{
					_ranges = new LList<BoxTreeRange>();
				}
				_ranges.Add(new BoxTreeRange(ibta, 0, 0));
			}
			else if (HasSelection(ibta.RValue))
			{
				ibta.RValue.Visit(this);
			}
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
			for (int i = 0; i < ibtp.Trees.Length; i++)
			{
                IBoxTree param = ibtp.Trees[i];
				if (param.IsOperand() && IsSelected(param))
				{
					if (_ranges == null)
					{
						_ranges = new LList<BoxTreeRange>();
					}
					_ranges.Add(new BoxTreeRange(ibtp, i, 0));
				}
                param.Visit(this);
			}
			// The list is created whenever Input is present, so Ranges can be an empty list rather
			// than null after visiting a parallel tree.
			if (ibtp.Input != null) 
			{
				if (_ranges == null)
				{
					_ranges = new LList<BoxTreeRange>();
				}
				if (ibtp.Input.IsOperand() && IsSelected(ibtp.Input))
					_ranges.Add(new BoxTreeRange(ibtp, -1, -1));
				else if (HasSelection(ibtp.Input))
					ibtp.Input.Visit(this);
			}
		}
		#endregion
	}
}
