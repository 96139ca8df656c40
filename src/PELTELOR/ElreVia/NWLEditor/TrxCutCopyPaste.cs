namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using PELTELOR.ElreVia.NWLObject;

    /// <summary>
    /// This class is the visitor class with which brances, connections, elements can be cut out
    /// in never way lanugage network. The nework trees of selsStart and selsEnd are cut and the corresponding 
    /// parts that have to be removed are assembled as new network trees. Richt and left cut can be executed 
    /// using selEnd and selStat.
    /// ~~~plain
    /// The assemebled trees are as followes:
    /// 
    /// cut tree
    ///   head   head  head  head
    ///     |      |    |       |
    ///     |      |    |       |
    ///   tail   tail  tail  tail
    /// ~~~
    /// The left tree and the right tree are not allowed to be 0 at the same time.
    /// The original network tree does not contain the cut parts anymore.
    /// </summary>
    public class TreeCutter : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
    {
        /// <summary>
        /// contructor initializing local variables
        /// </summary>
        /// <param name="selStart">csl of start element</param>
        /// <param name="selEnd">csl of end element</param>
        /// <param name="typeProvider">INWLTypeProvider needed to handle xor</param>
        /// <param name="dm">display mode (ignored so far)</param>
        public TreeCutter(NWLCurrentSelection selStart, NWLCurrentSelection selEnd, INWLTypeProvider typeProvider, NWLDisplayMode dm)
        {
            if (selStart == null) throw new ArgumentNullException("selStart");
            if (selEnd == null) throw new ArgumentNullException("selEnd");

            if (selStart.IndexCurrentNetwork != selEnd.IndexCurrentNetwork && selStart.IndexNetworkItem != selEnd.IndexNetworkItem)
                throw new ArgumentException("not the same tree");

            _selStart = selStart;
            _selEnd = selEnd;
            _ibtLeftTail = null;
            _ibtLeftHead = null;
            _ibtMiddleHead = null;
            _ibtMiddleTail = null;
            _ibtRightHead = null;
            _ibtRightTail = null;
            _typeProvider = typeProvider;
            _dm = dm;
            _ibtpCurrent = null;
            _nTreeParallelCurrent = -1;
            _nTreeIndex = 0;
        }

        /// <summary>
        /// the tree that contains all the deleted elements left to 
        /// the selection (tail element)
        /// </summary>
        public IBoxTree LeftTree
        {
            get { return _ibtLeftTail; }
        }

        /// <summary>
        /// the tree that contains the rest of the selction between left and right cut (head element)
        /// </summary>
        public IBoxTree MiddleTreeHead
        {
            get { return _ibtMiddleHead; }
        }

        /// <summary>
        /// the tree that contains the rest of the selction between left and right cut (tail element)
        /// </summary>
        public IBoxTree MiddleTreeTail
        {
            get { return _ibtMiddleTail; }
        }

        /// <summary>
        /// the tree that contains the rest of the network to the right of the selection (tail element)
        /// </summary>
        public IBoxTree RightTreeTail
        {
            get { return _ibtRightTail; }
        }

        /// <summary>
        /// the tree that contains the rest of the network to the right of the selection (head element)
        /// </summary>
        public IBoxTree RightTreeHead
        {
            get { return _ibtRightHead; }
        }

        #region interface IBoxTreeVisitor Members
        /// <summary>
        /// this implementation of IBoxTreeVisitor.Visit(IBoxTreeParallel) 
        /// </summary>
        /// <param name="ibtp">IBoxTreeParallel to visit</param>
        public void Visit(IBoxTreeParallel ibtp)
        {
            // _nTreeIndex describes the slot inside the enclosing box. It is kept for linking the
            // parallel and reset to 0 for its branches, so a stale index is never reused.
            int nTreeIndex = _nTreeIndex;
            _nTreeIndex = 0;
            if (_bLeftCutProcessed)
                return;
            
            int nLeftCut = -1;
            int nRightCut = -1;
            bool bCut = CheckCut(ibtp, out nLeftCut, out nRightCut);

            // backup
            IBoxTree ibtRightTail = _ibtRightTail;
            IBoxTree ibtRightHead = _ibtRightHead;
            IBoxTree ibtMiddleTail = _ibtMiddleTail;
            IBoxTree ibtMiddleHead = _ibtMiddleHead;

            for (int i = 0; i < ibtp.Trees.Length; ++i)
            {
                _nTreeParallelCurrent = i;
                _ibtpCurrent = ibtp;
                IBoxTree ibt = ibtp.GetTree(i);
                _ibtRightHead = null;
                _ibtRightTail = null;
                _ibtMiddleHead = null;
                _ibtMiddleTail = null;
                ibt.Visit(this);
                // Both cuts were found inside one branch. _ibtpCurrent and _nTreeParallelCurrent
                // are left set, so CurrentParallelBranch and TreeIndexOfCurrentParallelBranch
                // report that branch.
                if (_bRightCutProcessed && _bLeftCutProcessed)
                    return;
            }
            _nTreeParallelCurrent = -1;
            _ibtpCurrent = null;

            // restore
            _ibtRightTail = ibtRightTail;
            _ibtRightHead = ibtRightHead;
            _ibtMiddleTail = ibtMiddleTail;
            _ibtMiddleHead = ibtMiddleHead;

            if (!_bRightCutProcessed)
            {
                ConnectToRight(ibtp, nTreeIndex);
                // The parallel heads the chain that its input joins, also where it was linked at
                // a slot above 0.
                _ibtRightHead = ibtp;
                if (ibtp.Input != null)
                {
                    // The right cut is registered only after the parallel is linked into the right
                    // chain. This makes the parallel the last node of the right tree.
                    if (bCut)
                        RegisterRightCut();
                    ibtp.Input.Visit(this);
                }
                return;
            }
            ConnectToMiddle(ibtp, nTreeIndex);
            _ibtMiddleHead = ibtp;
            if (ibtp.Input != null)
                ibtp.Input.Visit(this);
        }

        /// <summary>
        /// this implementation of IBoxTreeVisitor.Visit(IBoxTreeTerminator) 
        /// </summary>
        /// <param name="ibtt">IBoxTreeTerminator to visit</param>
        public void Visit(IBoxTreeTerminator ibtt)
        {
            _nTreeIndex = 0;
        }

        /// <summary>
        /// must not be called as demux may not be part of network
        /// </summary>
        /// <param name="ibtdm">IBoxTreeDemux to visit</param>
        public void VisitDemux(IBoxTreeDemux ibtdm)
        { // should not occure
        }

        /// <summary>
        /// must not be called as demux may not be part of network
        /// </summary>
        /// <param name="ibtm">IBoxTreeMux to visit</param>
        public void VisitMux(IBoxTreeMux ibtm)
        { // should not occure
        }

        /// <summary>
        /// this implementation of IBoxTreeVisitor.VisitOperand(IBoxTreeOperand) 
        /// </summary>
        /// <param name="ibto">IBoxTreeOperand to visit</param>
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            _nTreeIndex = 0;

            int cutLeft;
            int cutRight;
            bool bCut = CheckCut(ibto, out cutLeft, out cutRight);

            if (!_bRightCutProcessed)
            {
                if (bCut)
                {
                    _ibtMiddleTail = ibto;
                    RegisterRightCut();
                }
            }
            if (!_bLeftCutProcessed)
            {
                if (bCut)
                {
                    // After a reversal the roles swap, and the end selection defines the left
                    // edge.
                    NWLCurrentSelection sel = _bReverted ? _selEnd : _selStart;
                    if (_ibtMiddleTail == null && sel.PositionOfFocusedElement == Pos.Left)
                        _ibtMiddleTail = ibto;
                    // The operand belongs to the left side only when the focus is at or past its
                    // right edge. Otherwise a terminator stands in as the left tree and the
                    // operand stays in the middle.
                    if (sel.TypeOfFocusedElement == (long)NWLSelectionType.SelEnd || sel.PositionOfFocusedElement == Pos.Right)
                    {
                        IBoxTreeTerminator t = APEnvironment.CreateBoxTreeTerminator();
                        if (_ibtMiddleHead != null)
                            _ibtMiddleHead.SetInputTree(0, t);
                        _ibtLeftTail = ibto;
                        RegisterLeftCut();
                        return;
                    }
                    IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator();
                    _ibtLeftTail = terminator;
                    RegisterLeftCut();
                }
            }
        }

        /// <summary>
        /// this implementation of IBoxTreeVisitor.VisitBox(IBoxTreeBox) 
        /// </summary>
        /// <param name="ibtb">IBoxTreeBox to visit</param>
        public void VisitBox(IBoxTreeBox ibtb)
        {
            int cutLeft;
            int cutRight;
            CheckCut(ibtb, out cutLeft, out cutRight);

            int _nTreeIndexLeft;
            int _nTreeIndexRight = -1;
            _nTreeIndexLeft = System.Math.Min(cutLeft, cutRight);
            _nTreeIndexRight = System.Math.Max(cutLeft, cutRight);

            IBoxTree[] ibti = ibtb.InputItemList;
            int nLoopStop = ibti.GetUpperBound(0);

            // The value is captured before any early return or recursion. Visiting the inputs
            // overwrites _nTreeIndex, and the box must be linked at the slot its parent assigned.
            int nOldTreeIndex = _nTreeIndex; // gets changed by recursive calls

            if (_bLeftCutProcessed)
                return;

            bool bWired = false;
            if (_typeProvider != null)
                bWired = _typeProvider.Wired(ibtb, (NWLObject.NWLDisplayMode)_dm, TypeHandlingMode.Any, true, null);

            string strType = ibtb.BoxType.ToUpperInvariant().Trim();
            if (_bRightCutProcessed)
            {
                if (bWired)
                {
                    if (_nTreeIndexLeft > -1 && _nTreeIndexRight > -1)
                        _nTreeIndexRight = _nTreeIndexLeft;
                    // An AND selected as a whole box reports the right cut at ibti.Length. With no
                    // left cut, the box is treated as uncut and only input 0 is walked on.
                    if (strType == "AND" && _nTreeIndexRight == ibti.Length && _nTreeIndexLeft < 0)
                    {
                        _nTreeIndexRight = -1;
                        nLoopStop = 0;
                    }

                    if (_nTreeIndexRight > -1)
                    {
                        // A right cut index of 0 falls through to the else branch and connects the
                        // box whole. Only an index above 0 needs the box split in two.
                        if (_nTreeIndexRight > 0)
                        {
                            IBoxTreeBox ibtbLeft;
                            IBoxTreeBox ibtbRight;
                            TreeCutter.CutBox(ibtb, _nTreeIndexRight, out ibtbLeft, out ibtbRight);
                            // The right half goes into the chain at the slot the parent used. The
                            // left half starts its own chain at input 0.
                            Connect(ibtbRight, nOldTreeIndex, true);
                            Connect(ibtbLeft, 0, true);
                            return;
                        }
                        else
                        {
                            Connect(ibtb, nOldTreeIndex, true);
                            return;
                        }
                    }
                    else
                    {
                        Connect(ibtb, nOldTreeIndex, false);
                    }
                }
                else
                {
                    if (_nTreeIndexRight > -1)
                    {
                        // A non-wired box with a right cut gets its input 0 replaced by a
                        // terminator before it is connected. The cut input is then connected as a
                        // separate tree, so the selected part is detached from the box.
                        IBoxTreeTerminator t = APEnvironment.CreateBoxTreeTerminator();
                        ibtb.SetInputTree(0, t);
                        Connect(ibtb, nOldTreeIndex, true);
                        Connect(ibti[_nTreeIndexRight], 0, true);
                        return;
                    }
                    else
                    {
                        Connect(ibtb, nOldTreeIndex, false);
                    }
                }
            }
            else
            {
                if (bWired)
                {
                    if (_nTreeIndexRight == -1)
                    {
                        Connect(ibtb, nOldTreeIndex, false);
                    }
                    else if (_nTreeIndexRight > 0)
                    {
                        IBoxTreeBox ibtbLeft;
                        IBoxTreeBox ibtbRight;
                        // For OR, the input just left of the cut is pulled out rather than
                        // splitting the box. Its old index is kept in RightHeadConnectionIndex so
                        // the caller can reattach a tree there. For example, a right cut at 2
                        // removes input 1 and stores 1.
                        if (strType == "OR")
                        {
                            _nRightHeadConnectionIndex = _nTreeIndexRight - 1;
                            IBoxTree ibtExchange = ibtb.InputItemList[_nTreeIndexRight - 1];
                            ibtb.RemoveInputItem(_nTreeIndexRight - 1);
                            Connect(ibtb, nOldTreeIndex, true);
                            _ibtRightHead = ibtb;
                            Connect(ibtExchange, 0, true);
                            return;
                        }
                        else
                        {
                            TreeCutter.CutBox(ibtb, _nTreeIndexRight, out ibtbLeft, out ibtbRight);
                            // Different left and right indices mean the cut spans inputs, so the
                            // left half is visited again to find the left cut. Equal indices mean
                            // both cuts fall on the same input boundary, so the box splits
                            // directly into left and middle.
                            if (_nTreeIndexRight != _nTreeIndexLeft)
                            {
                                Connect(ibtbRight, nOldTreeIndex, true);
                                ibtbLeft.Visit(this);
                                return;
                            }
                            else
                            {
                                RegisterLeftCut();
                                _ibtLeftTail = ibtbLeft;
                                _ibtMiddleHead = ibtbRight;
                                _ibtMiddleTail = ibtbRight;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // int.MaxValue from CheckCut marks the non-wired box itself as the end
                    // selection at top level. Connecting null there closes the right chain and
                    // registers the right cut before the box itself is placed.
                    if (_nTreeIndexRight == int.MaxValue)
                    {
                        Connect(null, 0, true);
                        Connect(ibtb, nOldTreeIndex, _nTreeIndexLeft > -1);
                    }
                    else
                        Connect(ibtb, nOldTreeIndex, _nTreeIndexRight > -1);

                    // there is a left cut but no length limitation
                    if (_nTreeIndexLeft > -1)
                    {
                        DoLeftCut(ibtb, _nTreeIndexLeft, nOldTreeIndex);
                    }
                }
            }

            // Inputs are walked from highest to lowest, so input 0 is visited last. Head is set
            // just before it, which means the next link lands on the box's input 0.
            for (int i = nLoopStop; i >= 0; i--)
            {
                _nTreeIndex = i;
                if (i == 0)
                {
                    if (!_bRightCutProcessed)
                    {
                        _ibtRightHead = ibtb;
                    }
                    else if (!_bLeftCutProcessed)
                    {
                        _ibtMiddleHead = ibtb;
                    }
                }
                ibti[i].Visit(this);
            }
        }
        #endregion interface IBoxTreeVisitor Members
        #region private - section

        private void DoLeftCut(IBoxTreeBox ibtb, int nIndexOfLeftCutInput, int nTreeIndex)
        {
            if (ibtb.InputItemList != null && ibtb.InputItemList.Length > 0)
                Connect(ibtb.InputItemList[0], 0, false);
            if (_selStart.TypeOfFocusedElement == (long)NWLSelectionType.SelEnd ||
                _selStart.TypeOfFocusedElement == (long)NWLSelectionType.SelBox ||
                (_selStart.TypeOfFocusedElement == (long)NWLSelectionType.SelNone
                    && _selStart.WorkObject is IBoxTreeTerminator))
            {
                IBoxTreeTerminator t = APEnvironment.CreateBoxTreeTerminator();
                // This assumes _ibtMiddleHead was set by the preceding Connect calls. A null
                // middle head here would throw.
                _ibtMiddleHead.SetInputTree(0, t);
            }
        }

        private void ConnectToRight(IBoxTree ibt, int nAtIndex)
        {
            // The first node links as both head and tail. After that, nodes attach to the head's
            // input nAtIndex, and head only advances when linking at input 0, which is the chain's
            // main line.
            if (_ibtRightTail == null)
            {
                _ibtRightHead = _ibtRightTail = ibt; return;
            }
            _ibtRightHead.SetInputTree(nAtIndex, ibt);
            if (nAtIndex == 0)
                _ibtRightHead = ibt;
            return;
        }

        private void ConnectToMiddle(IBoxTree ibt, int nAtIndex)
        {
            if (_ibtMiddleTail == null)
            {
                _ibtMiddleHead = _ibtMiddleTail = ibt; return;
            }
            _ibtMiddleHead.SetInputTree(nAtIndex, ibt);
            if (nAtIndex == 0)
                _ibtMiddleHead = ibt;
            return;
        }

        private void ConnectToLeft(IBoxTree ibt, int nAtIndex)
        {
            if (_ibtLeftTail == null)
            {
                _ibtLeftHead = _ibtLeftTail = ibt; return;
            }
            _ibtLeftHead.SetInputTree(nAtIndex, ibt);
            if (nAtIndex == 0)
                _ibtLeftHead = ibt;
            return;
        }

        /// <summary>
        /// this implementation of IBoxTreeVisitor.VisitAssign(IBoxTreeAssign) 
        /// </summary>
        /// <param name="ibta">IBoxTreeAssign to visit</param>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            int cutLeft;
            int cutRight;
            bool bCut = CheckCut(ibta, out cutLeft, out cutRight);

            Connect(ibta, _nTreeIndex, bCut);
            ibta.RValue.Visit(this);
        }

        /// <summary>
        /// this method is used in every implementation of the overloaded
        /// Visit() - method. It checks if we are meeting the end of the left
        /// or right cut.
        /// </summary>
        private bool CheckCut(IBoxTree ibt, out int nLeftCut, out int nRightCut)
        {
            nLeftCut = -1;
            nRightCut = -1;
            if (ibt is IBoxTreeAssign)
            {
                IBoxTreeAssign ibta = ibt as IBoxTreeAssign;
                if (_selStart.Parent is IBoxTreeAssign && ((IBoxTreeAssign)_selStart.Parent).Id == ((INWLItem)ibta).Id)
                {// start is a boolean assigment. The return value has to be cut from left!
                    // If the start sits on the assign's value and the right cut is not yet found,
                    // then start lies right of end. Traversal runs from the assignment back toward
                    // the left, so the order is flagged as reversed.
                    if (!_bRightCutProcessed && !(_selStart.WorkObject is IBoxTreeOperand))
                        _bReverted = true;
                    nRightCut = nLeftCut = 0;
                }
                if (_selEnd.Parent is IBoxTreeAssign && ((IBoxTreeAssign)_selEnd.Parent).Id == ((INWLItem)ibta).Id)
                {// end is a boolean assigment. The return value has to be cut from left!
                    nRightCut = nLeftCut = 0;
                }
            }
            else if (ibt is IBoxTreeOperand)
            {
                IBoxTreeOperand ibtOp = ibt as IBoxTreeOperand;
                if (_selStart.WorkObject is IBoxTreeOperand && ((IBoxTreeOperand)_selStart.WorkObject).Id == ((INWLItem)ibtOp).Id)
                {// start operand has to be cut
                    nLeftCut = 0;
                }
                if (_selEnd.WorkObject is IBoxTreeOperand && ((IBoxTreeOperand)_selEnd.WorkObject).Id == ((INWLItem)ibtOp).Id)
                {// end operand has to be cut
                    nRightCut = 0;
                }
                if (nRightCut == nLeftCut && nLeftCut > -1 && _selEnd.PositionOfFocusedElement == Pos.Left)
                {// right cut equals left and is on operand but intended to be on left of operand -> reverted operation
                    _bReverted = true;
                }
                // A right cut already registered, with this operand being the end again, means the
                // end was met second, which indicates reversed order.
                if (nLeftCut == -1 && nRightCut == 0 && _bRightCutProcessed)
                {
                    _bReverted = true;
                }
            }
            else if (ibt is IBoxTreeBox)
            {
                IBoxTreeBox ibtb = ibt as IBoxTreeBox;
                IBoxTree[] ibti = ibtb.InputItemList;

                IBoxTree ibtStart = _selStart.WorkObject as IBoxTree;
                for (int i = 0; i < ibti.Length; ++i)
                {
                    if (ibtStart != null && ibti[i].Id == ((INWLItem)ibtStart).Id)
                    {// inputItem is start element
                        nLeftCut = i;
                        break;
                    }
                }

                IBoxTree ibtEnd = _selEnd.WorkObject as IBoxTree;
                for (int i = 0; i < ibti.Length; ++i)
                {
                    if (ibtEnd != null && ibti[i].Id == ((INWLItem)ibtEnd).Id)
                    {// inputItem is last element
                        nRightCut = i;
                        // The end is found on a lower input than the start before any right cut
                        // was registered. Input 0 is the leftmost, so this means start lies to the
                        // right of end.
                        if (_bRightCutProcessed || nLeftCut <= -1 || nLeftCut <= nRightCut)
                            break;
                        _bReverted = true; // left cut was set before, but should be to the right of knot -> reverted
                        break;
                    }
                }

                bool bWired = false;
                if (_typeProvider != null)
                    bWired = _typeProvider.Wired(ibtb, (NWLObject.NWLDisplayMode)_dm, TypeHandlingMode.Any, true, null);
                if (bWired)
                {
                    // A Pos.Right focus puts the cut after that input, so the index moves up by
                    // one. For example, a focus on input 1 gives a cut at 2. Boxes with a single
                    // input keep their index.
                    if (nLeftCut > -1 && ibti.Length > 1 && _selStart.PositionOfFocusedElement == Pos.Right)
                    {// start is element at right position
                        nLeftCut = nLeftCut + 1;
                    }
                    else
                    {
                        if (_selStart.Parent == null || _selStart.Parent is IBoxTreeParallel)
                        {
                            if (_selStart.WorkObject is IBoxTreeBox && ((IBoxTreeBox)_selStart.WorkObject).Id == ((INWLItem)ibtb).Id)
                                nLeftCut = ibti.Length;
                        }
                    }
                    if (nRightCut > -1 && ibti.Length > 1 && _selEnd.PositionOfFocusedElement == Pos.Right)
                    {// end is element at right position
                        nRightCut = nRightCut + 1;
                    }
                    else
                    {
                        if ((_selEnd.Parent == null || _selEnd.Parent is IBoxTreeParallel)
                            && _selEnd.WorkObject is IBoxTreeBox && ((IBoxTreeBox)_selEnd.WorkObject).Id == ((INWLItem)ibtb).Id)
                            nRightCut = ibti.Length;
                    }
                }
                else
                {
                    if (_selStart.WorkObject is IBoxTreeOperand && _selStart.PositionOfFocusedElement == Pos.Left)
                        nLeftCut = -1;// start is operand right of not wired element -> no left cut
                    if (_selEnd.WorkObject is IBoxTreeOperand && _selEnd.PositionOfFocusedElement == Pos.Left)
                        nRightCut = -1;// end is operand left of not wired element -> no right cut

                    if (nRightCut == -1 && _selEnd.WorkObject is IBoxTreeBox && ((IBoxTreeBox)_selEnd.WorkObject).Id == ibt.Id && _selEnd.Parent == null)
                        nRightCut = int.MaxValue;
                    if (nLeftCut == -1 && _selStart.WorkObject is IBoxTreeBox && ((IBoxTreeBox)_selStart.WorkObject).Id == ibt.Id && _selStart.Parent == null)
                        nLeftCut = int.MaxValue;
                }
            }
            else if (ibt is IBoxTreeParallel)
            {
                IBoxTreeParallel ibtp = ibt as IBoxTreeParallel;

                if (_selStart.Parent is IBoxTreeParallel && ((IBoxTreeParallel)_selStart.Parent).Id == ibtp.Id
                    && _selStart.IndexInParent == -1)// line does not start at branch, but end is in parallel
                    nRightCut = nLeftCut = int.MaxValue;

                if (_selEnd.Parent is IBoxTreeParallel && ((IBoxTreeParallel)_selEnd.Parent).Id == ibtp.Id
                    && _selEnd.IndexInParent == -1)// line does not start at branch, but end is in parallel
                    nRightCut = nLeftCut = int.MaxValue;
            }

            return (nLeftCut > -1 || nRightCut > -1);
        }

        private void Connect(IBoxTree ibt, int nAtIndex, bool bCut)
        {
            if (!_bRightCutProcessed)
            {
                ConnectToRight(ibt, nAtIndex);
            }
            else if (!_bLeftCutProcessed)
            {
                ConnectToMiddle(ibt, nAtIndex);
            }
            else
            {
                ConnectToLeft(ibt, nAtIndex);
            }

            // The cut is registered only after linking, so the node closes the current chain and
            // the next node starts the following one.
            if (bCut)
            {
                if (!_bRightCutProcessed)
                {
                    RegisterRightCut();
                }
                else if (!_bLeftCutProcessed)
                {
                    RegisterLeftCut();
                }
            }
        }

        /// <summary>
        /// Not nice but necessary! Since we are today, we cannot seperate the hull elements of a box from its inputs.
        /// This method is used to cut a box in two and to clone its hull data.
        /// </summary>
        /// <param name="ibtb">tree to be splitted</param>
        /// <param name="nIndex">index of input, where to cut</param>
        static public void CutBox(IBoxTreeBox ibtb, int nIndex, out IBoxTreeBox ibtbLeft, out IBoxTreeBox ibtbRight)
        {
            IBoxTree[] ibti = ibtb.InputItemList;
            ibtbLeft = APEnvironment.CreateBoxTreeBox();
            ibtbLeft.BoxType = ibtb.BoxType;
            ibtbLeft.CallType = ibtb.CallType;
            ibtbLeft.Instance.OperandExpr = null;

            ibtbRight = APEnvironment.CreateBoxTreeBox();
            ibtbRight.BoxType = ibtb.BoxType;
            ibtbRight.CallType = ibtb.CallType;
            ibtbRight.Instance.OperandExpr = null;

            IBoxTreeBox6 left = ibtbLeft as IBoxTreeBox6;
            IBoxTreeBox6 right = ibtbRight as IBoxTreeBox6;
            IBoxTreeBox6 ibto = ibtb as IBoxTreeBox6;
            int l = 0;
            for (int i = 0; i < ibti.Length; ++i)
            {
                if (i < nIndex)
                {
                    ibtbLeft.AppendInputItem(ibti[i]);
                    if (left != null && ibto != null)
                        left.SetInputFlag(i, ibto.InputFlags[i]);
                }
                else
                {
                    ibtbRight.AppendInputItem(ibti[i]);
                    if (right != null && ibto != null)
                        right.SetInputFlag(l++, ibto.InputFlags[i]);
                }
            }

            if (ibtbLeft.InputItemList.Length == 1 && ibtbLeft.InputItemList[0] is IBoxTreeBox)
                ibtbLeft = ibtbLeft.InputItemList[0] as IBoxTreeBox;
        }

        private IBoxTree _ibtLeftTail; // head, middle, tail left of left cut 
        private IBoxTree _ibtLeftHead;
        private IBoxTree _ibtMiddleHead; // head, tail of selection
        private IBoxTree _ibtMiddleTail;
        private IBoxTree _ibtRightHead; // head, tail right of right cut 
        private IBoxTree _ibtRightTail;
        private NWLCurrentSelection _selStart;
        private NWLCurrentSelection _selEnd;
        private INWLTypeProvider _typeProvider;

        private bool _bRightCutProcessed;
        private bool _bLeftCutProcessed;

        private int _nRightHeadConnectionIndex;

        private IBoxTreeParallel _ibtpRight;  // parent of branch the right cut occured (for parallel branches)
        private int _nTreeParallelRight;  // tree index of the branch the right cut occured

        private IBoxTreeParallel _ibtpCurrent;  // parent of branch the left cut occured (for parallel branches)
        private int _nTreeParallelCurrent;  // tree index of the current branch

        private bool _bInvalidOperation;
        private bool _bReverted;
        private NWLDisplayMode _dm;
        private int _nTreeIndex;

        private void RegisterRightCut()
        {
            _bRightCutProcessed = true;
            _ibtpRight = _ibtpCurrent;
            _nTreeParallelRight = _nTreeParallelCurrent;
        }

        private void RegisterLeftCut()
        {
            _bLeftCutProcessed = true;
            // A left cut on a different parallel or branch than the right cut gives an invalid
            // operation. Two top-level cuts have a null parallel and -1 for both values, so they
            // compare equal.
            if (_ibtpCurrent != _ibtpRight || _nTreeParallelCurrent != _nTreeParallelRight)
                _bInvalidOperation = true;
        }

        /// <summary>
        /// Indicates if the requested cut is allowed. An invalid operation happens
        /// when the branch where the left cut is located is not the same as the one where the
        /// right cut occured or if the branches are not on the same level.
        /// </summary>
        public bool InvalidOperation
        {
            get { return _bInvalidOperation; }
        }

        /// <summary>
        /// The last parallel branch processed during cutting
        /// </summary>
        public IBoxTreeParallel CurrentParallelBranch
        {
            get { return _ibtpCurrent; }
        }

        /// <summary>
        /// Tree index of last parallel branch processed
        /// </summary>
        public int TreeIndexOfCurrentParallelBranch
        {
            get { return _nTreeParallelCurrent; }
        }

        /// <summary>
        /// Returns true if the focused parts of the selection are reversed in order
        /// </summary>
        public bool ReversedOrder 
        {
            get { return _bReverted; }
        }

        /// <summary>
        /// Returns the input index where the head tree should be connected to the middle tree.
        /// </summary>
        public int RightHeadConnectionIndex
        {
            get { return _nRightHeadConnectionIndex; }
        }
        #endregion private - section
    }

    public class UpperLeftBoxExplorer : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
    {
        public IBoxTreeBox Result { get; private set; }

        /// <summary>
        /// The tree is walked at construction, and Result holds the last box reached by following
        /// input 0 and every parallel branch. Result stays null when no box is found.
        /// </summary>
        public UpperLeftBoxExplorer(IBoxTree existingTree)
        {
            if (existingTree != null)
            {
                existingTree.Visit(this);
            }
            else
            {
                // no branch found
            }
        }

        #region IBoxTreeVisitor

        public void Visit(IBoxTreeTerminator ibtt)
        {
            // minus infinity reached -> nothing to do
        }

        public void Visit(IBoxTreeParallel ibtp)
        {
            // All branches are visited, so a later branch overwrites Result from an earlier one.
            foreach (IBoxTree ibt in ibtp.Trees)
            {
                ibt.Visit(this);
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            if (ibta != null)
            {
                ibta.RValue.Visit(this);
            }
            else
            {
                // no branch found
            }
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            Result = ibtb;// success
            if (ibtb != null && ibtb.InputItemList.Length > 0)
            {
                ibtb.InputItemList[0].Visit(this);
            }
            else
            {
                // no branch found
            }
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // should not occure
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
            // should not occure
        }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
            // value operand reached -> nothing to do
        }

        #endregion IBoxTreeVisitor
    }
}
