/*
 * Implements the horizontal connection line of a network element: how it is painted and which
 * drops it takes. When the cell carries a value, the line is 3 pixels wide and coloured from the
 * online flow state and that value. A negated cell splits the line into two coloured halves.
 * AcceptDropAt decides by object kind and side: contacts and boxes on the left; coils, jumps and
 * returns on the right; branches and LD branch points inside. BOOL box-tree, operand and name
 * drops are handled too. The LDBranchPoint checks depend on the editor's BranchStartPoint, so
 * results change once a start point is chosen.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.ToolBox;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    internal class NWLMainConnectorCell : AbstractNWLConnectorCell
    {
        public NWLMainConnectorCell(long lItemId) : base(lItemId)
        {
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            // The base layer is painted first, and the negation line below is drawn over it.
            base.OnPaintCellLayer(e);
            Color selBackColor = base.Selected ? Color.FromArgb(0xf7, 0xe2, 0xea) : base.BackColor;
            Color foreColor = base.Selected ? ControlPaint.Dark(selBackColor) : base.ForeColor;
            Color backColor = base.Selected ? ControlPaint.Dark(selBackColor) : base.ForeColor;
            int posY = base.AbsoluteBounds.Top + (base.AbsoluteBounds.Height / 2);
            PaintObjects.GetAnyPen(foreColor, 1);
            int penWidth = 1;
            // _online.FlowState is read whenever _cellValue has a value, so _online must be set
            // then. A flow state other than the ones tested keeps the default colours but still
            // uses width 3.
            if (_cellValue.HasValue)
            {
                penWidth = 3;
                if (_online.FlowState == FlowControlState.FlowNotReached)
                {
                    backColor = Color.Gray;
                    foreColor = Color.Gray;
                }
                else if ((_online.FlowState == FlowControlState.Monitored) || (_online.FlowState == FlowControlState.FlowReached))
                {
                    uint? nullable = _cellValue;
                    uint num2 = 0;
                    // A value of 0 gives a black left half and a blue right half; any other value
                    // gives the reverse.
                    if ((nullable.GetValueOrDefault() == num2) && nullable.HasValue)
                    {
                        backColor = Color.Black;
                        foreColor = Color.Blue;
                    }
                    else
                    {
                        backColor = Color.Blue;
                        foreColor = Color.Black;
                    }
                }
            }
            // Only negated cells draw anything here: the left half in backColor and the right half
            // in foreColor. For example, Left 0 and Width 20 split at x 10.
            if (Negation)
            {
                Pen backPen = PaintObjects.GetAnyPen(backColor, penWidth);
                Pen foreBrush = PaintObjects.GetAnyPen(foreColor, penWidth);
                e.Graphics.DrawLine(backPen, base.AbsoluteBounds.Left, posY, base.AbsoluteBounds.Left + (base.AbsoluteBounds.Width / 2), posY);
                e.Graphics.DrawLine(foreBrush, base.AbsoluteBounds.Left + (base.AbsoluteBounds.Width / 2), posY, base.AbsoluteBounds.Right, posY);
            }
        }

        public override bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                NWLEditor networkEditor = base.Control.Parent as NWLEditor;
                if (o is IToolBoxItem)
                {
                    NWLToolBoxItem item = o as NWLToolBoxItem;
                    if (item == null)
                    {
                        return false;  // happens if user drags something from PLCOpen editor
                    }
                    // Contacts need AcceptsOperand and boxes need AcceptsBox, both on the left.
                    if (((pos == Pos.Left) && AcceptsOperand) && ((item == NWLToolBoxItem.Contact) || (item == NWLToolBoxItem.ContactNegated)))
                    {
                        return true;
                    }
                    if (((pos == Pos.Left) && AcceptsBox) && item.IsBox)
                    {
                        return true;
                    }
                    // With AcceptsAssignment, the right side takes coils, set coils, reset coils
                    // and assignments; jumps and returns have their own flags.
                    if (((pos == Pos.Right) && AcceptsAssignment) && (((item == NWLToolBoxItem.Coil) || (item == NWLToolBoxItem.CoilSet)) || ((item == NWLToolBoxItem.CoilReset) || (item == NWLToolBoxItem.Assignment))))
                    {
                        return true;
                    }
                    if (((pos == Pos.Right) && (item == NWLToolBoxItem.Jump)) && AcceptsJump)
                    {
                        return true;
                    }
                    if (((pos == Pos.Right) && (item == NWLToolBoxItem.Return)) && AcceptsReturn)
                    {
                        return true;
                    }
                    if (((pos == Pos.Inside) && AcceptsBranch) && ((item == NWLToolBoxItem.Branch) || (item == NWLToolBoxItem.LDBranch)))
                    {
                        // Branches need an editable network and a cell wider than 10 pixels, so a
                        // width of exactly 10 is refused.
                        if (((base.TopLevelParent as NWLNetworkCell).ReadOnly ? false : (base.AbsoluteBounds.Width > 10)))
                        {
                            return true;
                        }
                    }
                    if ((pos == Pos.Inside) && (o == NWLToolBoxItem.LDBranchPoint))
                    {
                        NWLCurrentSelection startPoint = null;
                        if (networkEditor != null)
                        {
                            startPoint = networkEditor.BranchStartPoint;
                            if (startPoint == null)  // a start point is required, so is there one?
                            {
                                return true;  // if not -> we accept it for sure! (it becomes a start point)
                            }
                            // If the start has a parent and an operand focused on its left, this
                            // cell ends the branch whenever it is a possible end point. Otherwise
                            // a start whose parent has this cell's item Id is refused, so a branch
                            // cannot close on its own element.
                            if (startPoint.Parent != null)  // implicit end point ?
                            {
                                if ((startPoint.WorkObject is IBoxTreeOperand) && (startPoint.PositionOfFocusedElement == Pos.Left))
                                {
                                    return PossibleEndPoint;
                                }

                                // check on recursion
                                if ((startPoint.Parent as INWLItem).Id == _nItemId)
                                {
                                    return false;
                                }
                                return PossibleEndPoint;
                            }
                            else
                            {
                                // A start point without a parent needs this cell to be a possible
                                // end point that accepts a branch end.
                                if (!this.PossibleEndPoint)
                                { return false; }
                                // prevent the selection of this element as start point for the next mouse up event
                                if (AcceptsBranchEnd)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (o is IBoxTree)
                {
                    IBoxTree item = o as IBoxTree;
                    if (item is IBoxTreeOperand)
                    {
                        IBoxTreeOperand ibox = item as IBoxTreeOperand;
                        // BOOL box-tree operands, compared ignoring case, fit on either side;
                        // box-tree boxes fit only on the left.
                        if ((pos == Pos.Left) && ((ibox != null) && (String.Compare(ibox.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)))
                        {
                            return true;
                        }
                        if ((pos == Pos.Right) && ((ibox != null) && (String.Compare(ibox.Operand.Type, "BOOL", StringComparison.OrdinalIgnoreCase) == 0)))
                        {
                            return true;
                        }
                    }
                    else if ((item is IBoxTreeBox) && (pos == Pos.Left))
                    {
                        return true;
                    }
                }
                else if (o is IOperand)
                {
                    IOperand ibox = o as IOperand;
                    // On the left, operands flagged as jump or return are refused; on the right
                    // any operand is accepted.
                    if (pos == Pos.Left)
                    {
                        if ((!ibox.Flags.Jump && !ibox.Flags.Return))
                        {
                            return true;
                        }
                    }
                    else if (pos == Pos.Right)
                    {
                        return true;
                    }
                }
                else if (o is String)
                {
                    PELTELOR.ElreVia.Core.LanguageModel.IType type;
                    // The name is looked up in the editor's project, or with handle 0 and
                    // Guid.Empty when there is no NWLEditor parent. User-defined types are
                    // accepted only on the left.
                    String declaration = Common.GetVariableToDeclare((null == networkEditor ? 0 : networkEditor.ProjectHandle), (null == networkEditor ? Guid.Empty : networkEditor.ObjectGuid), o as String, out type);
                    if ((false == String.IsNullOrEmpty(declaration)) && (null != type))
                    {
                        if (type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Userdef)
                        {
                            if (pos == Pos.Left)
                            {
                                return true;
                            }
                        }
                        else if (type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Bool)
                        {
                            if ((pos == Pos.Left) || (pos == Pos.Right))
                            {
                                // BOOL names are only accepted while the editor shows the LD
                                // view.
                                if (null != networkEditor && networkEditor.View == NWLDisplayMode.LD)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool AcceptsParallelContact
        {
            get;
            set;
        }

        public override bool CanDelete
        {
            // The setter ignores assignments, so deletability follows only the getter.
            get { return Ad.IsSafetyEditor; }  // for the LDBranchPoint, which cannot be shown, but deleted
            set
            {
            }
        }

    }
}
