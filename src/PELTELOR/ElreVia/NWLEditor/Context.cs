/*
 * Carries the flags and values that editor steps pass to each other during one box operation.
 * ReplaceBox reads UnknownBox and sets BoxLosesMainOutput. SignatureAnalyzer reads
 * UpdateParamsCommand, BoxToReplace and DefaultInput, and writes DefaultInput, SignatureEn and
 * SignatureEno.
 */
using PELTELOR.ElreVia.NWLObject;


namespace PELTELOR.ElreVia.NWLEditor
{
	public class Context
	{
		public bool EmptyBoxCommand { get; set; }

		public bool UpdateParamsCommand { get; set; }

		public bool InsertEnEnoCommand { get; set; }

		public bool ReplaceOperation { get; set; }

		public bool HasEn { get; set; }

		public bool HasEno { get; set; }

		public bool SignatureEn { get; set; }

		public bool SignatureEno { get; set; }

		public bool OperatorBox { get; set; }

		public bool UnknownBox { get; set; }

		public bool ExecuteBox { get; set; }

		public bool DragDropOperation { get; set; }

		/// <summary>
		/// -1 means no SAFEBOOL input has been chosen yet; SignatureAnalyzer.AddInputs fills it
		/// only while it is still -1, so the first match wins.
		/// </summary>
		public int DefaultInput { get; set; } = -1;

		public string InstanceName { get; set; }

		public string BoxType { get; set; }

		public int NumOfInputs { get; set; }

		public Pos Position { get; set; }

		public IBoxTreeBox BoxToReplace { get; set; }

		public IBoxTree CurrentTree { get; set; }

		public bool NoInputs { get; set; }

		public bool NoOutputs { get; set; }

		public bool BoxLosesMainOutput { get; set; }

		public IBoxTreeBox DropBox { get; set; }
	}

}
