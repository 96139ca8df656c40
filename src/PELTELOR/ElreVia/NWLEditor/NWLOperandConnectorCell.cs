/*
 * Limits an operand connector to one kind of drop. It takes a Branch or LDBranch toolbox item
 * placed inside an output-side connector that has AcceptsBranch set, in an editable network.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.NWLObject;

    internal class NWLOperandConnectorCell : AbstractNWLConnectorCell
    {
        public NWLOperandConnectorCell(long lItemId, bool bInput, int nIndex)
            : base(lItemId, bInput, nIndex)
        {
        }

        public override bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                if (o is PELTELOR.ElreVia.ToolBox.IToolBoxItem)
                {
                    // Toolbox items of any other class cast to null and are refused.
                    NWLToolBoxItem item = o as NWLToolBoxItem;
                    if (item == null)
                    {
                        return false;  // happens if user drags something from PLCOpen editor
                    }
                    if (((pos == Pos.Inside) && ((item == NWLToolBoxItem.Branch) || (item == NWLToolBoxItem.LDBranch))) && (!((base.TopLevelParent as NWLNetworkCell).ReadOnly) && (!Input && AcceptsBranch)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
