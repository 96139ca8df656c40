/*
 * Decides which drops a terminator connector takes; only drops at the Inside position are ever
 * accepted. Toolbox items, box-tree entries and variable names are each checked against the
 * Accepts flags and the connector's Input side.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.ToolBox;

    internal class NWLTerminatorConnectorCell : AbstractNWLConnectorCell
    {
        public NWLTerminatorConnectorCell()
        {
        }

        public NWLTerminatorConnectorCell(long lItemId)
            : base(lItemId)
        {
        }

        public override bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                // Fetched once for the name lookup; it is null when the parent is not an
                // NWLEditor.
                NWLEditor networkEditor = base.Control.Parent as NWLEditor;
                if (o is IToolBoxItem)
                {
                    NWLToolBoxItem item = o as NWLToolBoxItem;
                    if (item == null)
                    {
                        return false;  // happens if user drags something from PLCOpen editor
                    }
                    if (pos == Pos.Inside)
                    {
                        // Branches go only to output-side terminators in an editable network.
                        if (((item == NWLToolBoxItem.Branch) || (item == NWLToolBoxItem.LDBranch)) && (!((base.TopLevelParent as NWLNetworkCell).ReadOnly) && (!Input && AcceptsBranch)))
                        {
                            return true;
                        }
                    }
                    if (((pos == Pos.Inside) && AcceptsBox) && item.IsBox)
                    {
                        return true;
                    }
                    // AcceptsAssignment covers only the Assignment item here; coils are checked
                    // separately under AcceptsCoil.
                    if (((pos == Pos.Inside) && AcceptsAssignment) && (item == NWLToolBoxItem.Assignment))
                    {
                        return true;
                    }
                    if (((pos == Pos.Inside) && AcceptsCoil) && (((item == NWLToolBoxItem.Coil) || (item == NWLToolBoxItem.CoilReset)) || (item == NWLToolBoxItem.CoilSet)))
                    {
                        return true;
                    }
                    // Contacts also need Boolean to hold true, so a null or false Boolean refuses
                    // them even when AcceptsContact is set.
                    if (((pos == Pos.Inside) && (AcceptsContact && Boolean.HasValue && Boolean.Value)) && ((item == NWLToolBoxItem.Contact) || (item == NWLToolBoxItem.ContactNegated)))
                    {
                        return true;
                    }
                }
                else if (o is IBoxTree)
                {
                    IBoxTree itemTree = o as IBoxTree;
                    if (itemTree is IBoxTreeOperand)
                    {
                        // Box-tree operands need only AcceptsContact, with no BOOL type test.
                        if ((pos == Pos.Inside) && AcceptsContact)
                        {
                            return true;
                        }
                    }
                    else if ((itemTree is IBoxTreeBox) && ((pos == Pos.Inside) && AcceptsBox))
                    {
                        return true;
                    }
                }
                else if (o is String)
                {
                    PELTELOR.ElreVia.Core.LanguageModel.IType type;
                    // Without an NWLEditor parent the lookup uses handle 0 and Guid.Empty; a name
                    // with no declaration or no type is refused.
                    String declaration = Common.GetVariableToDeclare((null == networkEditor ? 0 : networkEditor.ProjectHandle), (null == networkEditor ? Guid.Empty : networkEditor.ObjectGuid), o as String, out type);
                    if ((false == String.IsNullOrEmpty(declaration)) && (null != type))
                    {
                        // User-defined types go in through AcceptsBox. Bool names are taken only
                        // by input-side terminators, whatever the Accepts flags.
                        if (type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Userdef)
                        {
                            if ((pos == Pos.Inside) && AcceptsBox)
                            {
                                return true;
                            }
                        }
                        else if (type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Bool)
                        {
                            if ((Input) && (pos == Pos.Inside))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
