namespace PELTELOR.ElreVia.NWLEditor 
{
    /// <summary>
    /// Used to identify a text element in a symbol
    /// </summary>
    internal enum NWLTextType
    {
        /// <summary>
        /// Identifies which text of a symbol is meant; the IL members apply to instruction list.
        /// </summary>
        Operand,
        OperandComment,
        Label,
        Title,
        NetworkComment,
        BoxType,
        ILOperator,
        ILPreFix,
        ILPostFix
    }
}
