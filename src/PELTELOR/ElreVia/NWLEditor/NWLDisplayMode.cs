using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Enumeration of the DisplayModes from the NWLEditor.
	/// </summary>
	public enum NWLDisplayMode
	{
		/// <summary>
		/// LD.
		/// </summary>
		LD,
		/// <summary>
		/// FBD.
		/// </summary>
		FBD,
		/// <summary>
		/// IL.
		/// </summary>
		IL
	}
}
