/*
 * Decides which dragged objects a branch connector accepts; it does no painting or hit-testing of
 * its own. Toolbox items go inside when the matching Accepts flag is set, and branches can be
 * placed above or below. Box-tree entries and operands are accepted inside without any type check.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.ToolBox;

    internal class NWLBranchConnectorCell : AbstractNWLConnectorCell
    {
        public NWLBranchConnectorCell(long lItemId, bool bInput, int nIndex)
            : base(lItemId, bInput, nIndex)
        {
        }

        public override bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                if (o is IToolBoxItem)
                {
                    // Toolbox items of any other class cast to null and are refused.
                    NWLToolBoxItem item = o as NWLToolBoxItem;
                    if (item == null)
                    {
                        return false;  // happens if user drags something from PLCOpen editor
                    }
                    if ((pos == Pos.Inside) && AcceptsBox && item.IsBox)
                    {
                        return true;
                    }
                    if (((pos == Pos.Inside) && AcceptsContact) && ((item == NWLToolBoxItem.Contact) || (item == NWLToolBoxItem.ContactNegated)))
                    {
                        return true;
                    }
                    if (((pos == Pos.Inside) && AcceptsAssignment) && (((item == NWLToolBoxItem.Coil) || (item == NWLToolBoxItem.CoilSet)) || ((item == NWLToolBoxItem.CoilReset) || (item == NWLToolBoxItem.Assignment))))
                    {
                        return true;
                    }
                    if (((pos == Pos.Inside) && AcceptsJump) && (item == NWLToolBoxItem.Jump))
                    {
                        return true;
                    }
                    if (((pos == Pos.Inside) && AcceptsReturn) && (item == NWLToolBoxItem.Return))
                    {
                        return true;
                    }
                    // Up and Down take only Branch or LDBranch, and only while the network is
                    // editable; this needs the top-level parent to be an NWLNetworkCell.
                    if (((pos == Pos.Up) || (pos == Pos.Down)) && (!((base.TopLevelParent as NWLNetworkCell).ReadOnly) && ((item == NWLToolBoxItem.Branch) || (item == NWLToolBoxItem.LDBranch))))
                    {
                        return true;
                    }
                }
                else if (o is IBoxTree)
                {
                    IBoxTree item = o as IBoxTree;
                    // Operands of any type are accepted, unlike the BOOL-only checks of the brace
                    // and main connectors.
                    if (item is IBoxTreeOperand)
                    {
                        if (pos == Pos.Inside)
                        {
                            return true;
                        }
                    }
                    else if ((item is IBoxTreeBox) && (pos == Pos.Inside))
                    {
                        return true;
                    }

                }
                else if (o is IOperand)
                {
                    // Plain operands are accepted inside whatever their jump or return flags.
                    if (pos == Pos.Inside)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
