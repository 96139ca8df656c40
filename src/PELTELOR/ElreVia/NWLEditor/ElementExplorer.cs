using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// This IBoxTreeVisitor searches witch IBoxTree of an NWL-element has the focus.
	/// </summary>
	public class ElementExplorer : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
	{
		private INetwork _inw;

		private IBoxTree _ibtParent;				///<alias>Parent</alias>
		private IBoxTree _ibtParentParent;	///<alias>ParentParent</alias>

		private int _iIndexInParent;				///<alias>IndexInParent</alias>
		private int _iIndexInParentParent;	///<alias>IndexInParentParent</alias>
		private int _iIndexNetworkItem;			///<alias>IndexNetworkItem</alias>

		private object _objFocused = null;

		private long _idElementToFind;

		/// <summary>
		/// This Constructor initializes some variables and searches the focus.
		/// </summary>
		/// <param name="inw">The NetworkItem witch should be searched.</param>
		/// <param name="item">The beginning element.</param>
		public ElementExplorer(	INetwork inw, INWLItem item)
		{
			_inw = inw;
			_idElementToFind = item.Id;
			_ibtParent = null;
			_iIndexInParent = -1;
			_ibtParentParent = null;
			_iIndexInParentParent = -1;
			_objFocused = null;

			if (_inw != null)
			{
				INetworkWithIL netWithIL = _inw as INetworkWithIL;
				// In instruction-list mode only statements and their operands are searched.
				// IndexInParent then holds the line number and the parents stay null.
				if (netWithIL != null && netWithIL.ILActive)
				{
					for (int i = 0; i < netWithIL.ILLineCount; i++)
					{
						IILStatement ils = netWithIL.GetILLine(i);
						if (ils.Id == _idElementToFind)
						{
							_iIndexInParent = i;
							_objFocused = ils;
							break;
						}
						else if (ils.Operand.Id == _idElementToFind)
						{
							_iIndexInParent = i;
							_objFocused = ils.Operand;
							break;
						}        
					}
				}
				else
				{
					_iIndexNetworkItem = -1;
					for (int i = 0; i < _inw.NetworkItemCount; i++)
					{
						IBoxTree ibt = _inw.GetTree(i);
						// IndexNetworkItem stops advancing once a match is found, so it marks the
						// tree that holds the element. If nothing matches it ends on the last
						// index.
						if (_objFocused == null)	//has no focus until yet
							_iIndexNetworkItem = i;
						if (ibt != null)
						{
							bool bFocusedOld = _objFocused != null;
							// An id of -1 never matches, so no tree is visited.
							if (_idElementToFind != -1) //a valid ID was assigned
								ibt.Visit(this);						//search through this NetworkItem

							// For a match at tree root level, IndexInParent takes the network item
							// index.
							if (!bFocusedOld && (_objFocused != null) && (_ibtParent == null))
								_iIndexInParent = _iIndexNetworkItem;
						}
					}
				}
			}
		}

		#region Visit-Methods
		/// <summary>
		/// Checks if the IBoxTreeOperand has the focus.
		/// </summary>
		/// <param name="ibto">The IBoxTreeOperand which should be checked.</param>
		public void VisitOperand(IBoxTreeOperand ibto)
		{
			if (_objFocused == null
				&& ibto != null
				&& ibto.Id == _idElementToFind)
			{
				_objFocused = ibto;
			}
			else if (_objFocused == null
				&& ibto != null
				&& ibto.Operand != null
				&& ibto.Operand.Id == _idElementToFind)
			{
				_objFocused = ibto.Operand;
			}
		}

		/// <summary>
		/// This method visits the Instance, the input- and the output-boxtrees and the BoxTreeParallel.
		/// The focus will be checked through in this method.
		/// </summary>
		/// <param name="ibtb">The IBoxTreeBox which should be checked.</param>
		public void VisitBox(IBoxTreeBox ibtb)
		{
			if (ibtb == null)
				return;

			if (_objFocused == null
				&& ibtb.Id == _idElementToFind)
			{
				_objFocused = ibtb;
			}

			if (_objFocused == null
				&& ibtb.Instance != null
				&& ibtb.Instance.Id == _idElementToFind)
			{
				_objFocused = ibtb.Instance;

				_iIndexInParentParent = _iIndexInParent;
				// 65535 marks the instance slot of a box, as opposed to an output index.
				_iIndexInParent = 65535;
				_ibtParentParent = _ibtParent;
				_ibtParent = ibtb;
			}

			IOperand[] iOutputs = ibtb.Outputs.List;
			for (int i = 0; i < iOutputs.Length; i++)
			{
				IOperand iOperand = iOutputs[i];
				if (_objFocused == null
					&& iOperand != null
					&& iOperand.Id == _idElementToFind)
				{
					_objFocused = iOperand;

					_iIndexInParentParent = _iIndexInParent;
					_iIndexInParent = i;
					_ibtParentParent = _ibtParent;
					_ibtParent = ibtb;
				}
			}

			if (ibtb != null)
			{
				IBoxTree[] iBoxTrees = ibtb.InputItemList;

				// The parent chain is pushed before descending into the inputs. It is restored
				// only if nothing was found, so a match keeps the chain of the path that led to
				// it.
				IBoxTree ibtParentParentTemp = _ibtParentParent;
				int iIndexInParentParentTemp = _iIndexInParentParent;

				if (_objFocused == null)
				{
					_ibtParentParent = _ibtParent;
					_iIndexInParentParent = _iIndexInParent;
					_ibtParent = ibtb;
				}

				for (int i = 0; i < iBoxTrees.Length; i++)
				{
					if (_objFocused == null)
						_iIndexInParent = i;
					iBoxTrees[i].Visit(this);
				}

				if (_objFocused == null)
				{
					_ibtParent = _ibtParentParent;
					_ibtParentParent = ibtParentParentTemp;
					_iIndexInParent = _iIndexInParentParent;
					_iIndexInParentParent = iIndexInParentParentTemp;
				}
			}
		}

		/// <summary>
		/// This method visits the outputs and the rValue.
		/// The focus will be checked through in this method.
		/// </summary>
		/// <param name="ibta">The IBoxTreeAssign which should be checked.</param>
		public void VisitAssign(IBoxTreeAssign ibta)
		{
			if (_objFocused == null
				&& ibta.Id == _idElementToFind)
			{
				_objFocused = ibta;
			}

			IBoxTree ibtParentParentTemp = _ibtParentParent;
			int iIndexInParentParentTemp = _iIndexInParentParent;

			if (_objFocused == null)
			{
				_ibtParentParent = _ibtParent;
				_iIndexInParentParent = _iIndexInParent;
			}

			IOperand[] iOutputs = ibta.Outputs.List;
			for (int i = 0; i < iOutputs.Length; i++)
			{
				IOperand iOperand = iOutputs[i];
				if (_objFocused == null
					&& iOperand != null
					&& iOperand.Id == _idElementToFind)
				{
					_objFocused = iOperand;
					_iIndexInParent = i;
					_ibtParent = ibta;
				}
			}

			if (_objFocused == null)
			{
				_ibtParent = ibta;
				// The assigned value sits at slot 0 of the assign statement.
				_iIndexInParent = 0;	//iBoxTreeOperand in an assign-statement
			}
			ibta.RValue.Visit(this);

			if (_objFocused == null)
			{
				_ibtParent = _ibtParentParent;
				_ibtParentParent = ibtParentParentTemp;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iIndexInParentParentTemp;
			}
		}

		/// <summary>
		/// Gets the index of the NetworkItem in witch the focus was founded.
		/// </summary>
		public int IndexNetworkItem
		{
			get
			{
				return _iIndexNetworkItem;
			}
		}

		/// <summary>
		/// Gets the parent of the item which has the focus.
		/// </summary>
		public IBoxTree Parent
		{
			get
			{
				return _ibtParent;
			}
		}

		/// <summary>
		/// Gets the parent of the parent of the item which has the focus.
		/// </summary>
		public IBoxTree ParentParent
		{
			get
			{
				return _ibtParentParent;
			}
		}

		/// <summary>
		/// Gets the index in the parents list.
		/// </summary>
		public int IndexInParent
		{
			get
			{
				return _iIndexInParent;
			}
		}

		/// <summary>
		/// Gets the index in the list of the parent's parent.
		/// </summary>
		public int IndexInParentParent
		{
			get
			{
				return _iIndexInParentParent;
			}
		}

		/// <summary>
		/// Checks the Input of IBoxTreeDemux if the focus ist here.
		/// </summary>
		/// <param name="ibtdm">The IBoxTreeDemux.</param>
		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			if (_objFocused == null
				&& ibtdm.Id == _idElementToFind)
			{
				_objFocused = ibtdm;
			}

			IBoxTree ibtParentParentTemp = _ibtParentParent;
			int iIndexInParentParentTemp = _iIndexInParentParent;

			if (_objFocused == null)
			{
				_ibtParentParent = _ibtParent;
				_iIndexInParentParent = _iIndexInParent;
			}

			if (_objFocused == null)
			{
				_ibtParent = ibtdm;
				// The demux input sits at slot 0.
				_iIndexInParent = 0;	//iBoxTreeOperand in an demux-box
			}
			if (ibtdm.Input != null)
				ibtdm.Input.Visit(this);

			if (_objFocused == null)
			{
				_ibtParent = _ibtParentParent;
				_ibtParentParent = ibtParentParentTemp;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iIndexInParentParentTemp;
			}
		}

		/// <summary>
		/// Do nothing.
		/// </summary>
		/// <param name="ibtm"></param>
		public void VisitMux(IBoxTreeMux ibtm)
		{
		}

		/// <summary>
		/// Do nothing.
		/// </summary>
		/// <param name="ibtt"></param>
		public void Visit(IBoxTreeTerminator ibtt)
		{
		}

		/// <summary>
		/// Searches the focus also in all IBoxTrees in the parallel.
		/// </summary>
		/// <param name="ibtp">The parallel.</param>
		public void Visit(IBoxTreeParallel ibtp)
		{
			IBoxTree ibtParentTemp = _ibtParent;
			IBoxTree ibtParentParentTemp = _ibtParentParent;
			int iIndexInParentTemp = _iIndexInParent;
			int iIndexInParentParentTemp = _iIndexInParentParent;

			if (_objFocused == null
				&& ibtp != null
				&& ibtp.Id == _idElementToFind)
			{
				_objFocused = ibtp;
			}

			for (int i = 0; i < ibtp.Trees.Length; i++)
			{
				IBoxTree ibt = ibtp.GetTree(i);

				if (_objFocused == null)
				{
					_ibtParent = ibtp;
					_ibtParentParent = ibtParentTemp;
					_iIndexInParentParent = iIndexInParentTemp;
					_iIndexInParent = i;
				}
				ibt.Visit(this);
			}

			if (_objFocused == null)
			{
				// While the parallel's input is searched, IndexInParent is -1 and Parent stays the
				// parallel.
				_iIndexInParent = -1;
			}
			if (ibtp.Input != null)
				ibtp.Input.Visit(this);

			if (_objFocused == null)
			{
				_ibtParent = _ibtParentParent;
				_ibtParentParent = ibtParentParentTemp;
				_iIndexInParent = iIndexInParentTemp;
				_iIndexInParentParent = iIndexInParentParentTemp;
			}
		}
		#endregion
	}
}
