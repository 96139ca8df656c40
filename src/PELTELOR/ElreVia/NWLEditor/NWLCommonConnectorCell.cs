namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Used if no box is selected, to give a general mouse over display
	/// </summary>
	internal class NWLCommonConnectorCell : AbstractNWLConnectorCell
	{
		/// <summary>
		/// This cell only gives hover feedback, so it never accepts a drop.
		/// </summary>
		public override bool AcceptDropAt(object o, Pos pos)
		{
			return false;
		}
	}
}
