namespace PELTELOR.ElreVia.NWLEditor 
{
    /// <summary>
    /// Indicates if a box requires a call-instance
    /// </summary>
    public enum Instance
    {
        /// <summary>
        /// CanBeEmpty lies between the two other values: an instance may be given but need not be.
        /// </summary>
        NotRequired,
        CanBeEmpty,
        Required,
    }
}
