/*
 * Declares enums for a snippet control's display state and a symbol-info change kind.
 */
using PELTELOR.ElreVia;
namespace PELTELOR.ElreVia.NWLEditor 
{
    // Public enums

    public enum STSnippetControlState
    {
        Collapsed, Expanded, None
    }

    public enum SymbolInfoChange
    {
        NoChange, AttributeChange, NewLayoutChange
    }
}
