// Stand-in for the host's network object model (NWLObject): enums, event arguments and small value types.
using System;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>Display mode of the host's network viewer.</summary>
	public enum NWLDisplayMode
	{
		LD,
		FBD,
		IL,
		BDGD,
		Graphical
	}

	public enum FBDNetworkContentValues
	{
		EmptyLine,
		Assignment,
		EmptyBox
	}

	public enum LDNetworkContentValues
	{
		EmptyLine,
		Assignment,
		EmptyBox
	}

	public enum ILNetworkContentValues
	{
		EmptyLine,
		LD_ST,
		CAL
	}

	/// <summary>Combined modifier of the negation and set/reset flags.</summary>
	public enum FlagsModifier
	{
		nonegation,
		ModNegated,
		ModSetReset,
		ModSetResetNegated
	}

	public enum OperationMode
	{
		Series,
		Parallel,
		Exclusive,
		AND,
		OR
	}

	/// <summary>How the type provider treats the types of a tree.</summary>
	public enum TypeHandlingMode
	{
		Standard,
		Any,
		Boolean,
		RValue,
		Visible,
		PropertyOnly,
		CheckAndCreate,
		LEGACY
	}

	/// <summary>
	/// What changed in a network. Update, Modified and ChangeContent name one operation: the editor
	/// raises Modified and Update for a changed network and rebuilds its content for ChangeContent.
	/// </summary>
	public enum NetworkOperation
	{
		None,
		/// <summary>
		/// Undefined names the same operation as None (every network is built anew): the editor clears
		/// the cells on Undefined, its network cell factory builds every network on None.
		/// </summary>
		Undefined = None,
		Insert,
		Delete,
		Remove,
		Update,
		/// <summary>
		/// Modified, ChangeContent and ResetAndNew name the same operation as Update (a network's content
		/// is rebuilt): the editor asks for Update, Modified or ResetAndNew, its network cell factory
		/// clears the network's cells on ChangeContent.
		/// </summary>
		Modified = Update,
		ChangeContent = Update,
		ResetAndNew = Update,
		Resize,
		LayoutChange,
		NOP_Normal
	}

	/// <summary>Sub-element codes of a combined element position (same bit layout as the editor's positions).</summary>
	public enum NWLElementTypes : long
	{
		Text = 0x000000000000L,
		InputConnector = 0x100000000000L,
		OutputConnector = 0x200000000000L,
		Variable = 0x300000000000L,
		AssignmentConnector = 0x500000000000L,
		Box = 0x600000000000L,
		AssignmentOutput = 0xE00000000000L
	}

	public enum NWLElementType : long
	{
		EmptyCell = 0xC00000000000L,
		Contact = 0x600000000000L,
		OperatorBoxInput = 0x100000000000L,
		OperatorBoxOperator = 0x700000000000L,
		OperatorBoxLeftPower = 0x800000000000L
	}

	/// <summary>Sub-element codes of the cells the editor maps selections to (operand text and network cells carry no code).</summary>
	public enum NWLMappedElementType : long
	{
		NetworkCell = 0x000000000000L,
		OperandCell = 0x000000000000L,
		InputExecutionControlCell = 0x100000000000L,
		OutputExecutionControlCell = 0x200000000000L,
		ExecutionControlCell = 0x600000000000L,
		DropTargetCell = 0xB00000000000L
	}

	public enum NWLSelectionType : long
	{
		SelNone = 0x000000000000L,
		SelBox = 0x600000000000L,
		SelEnd = 0x500000000000L
	}

	public enum NWLSelectableElements : long
	{
		NetworkElement = 0x000000000000L,
		BoxTreeInputConnectorElement = 0x100000000000L,
		BoxTreeElement = 0x600000000000L
	}

	/// <summary>Focused-element codes of a reference selection.</summary>
	public static class NWLReferenceSelectionType
	{
		public const long None = 0L;
		public const long InputConnectorOutputPinTypeName = 0xD00000000000L;
		public const long OutputConnectorInputPinTypeName = 0xF00000000000L;
	}

	public static class NWLElementSelection
	{
		public const long BoxContact = 0x600000000000L;
	}

	/// <summary>Parameters of a structured snippet request.</summary>
	public class SnippetParams
	{
		public static readonly SnippetParams Empty = new SnippetParams();
	}

	/// <summary>Event data of a change of the implementation object.</summary>
	public class NetworkEventArgs : EventArgs
	{
		public NetworkEventArgs(int index, NetworkOperation operation)
		{
			Index = index;
			Operation = operation;
		}

		public int Index { get; private set; }

		public NetworkOperation Operation { get; private set; }
	}

	/// <summary>Event data that also carries the id of the network concerned.</summary>
	public class NetworkEventArgs2 : NetworkEventArgs
	{
		public NetworkEventArgs2(int index, NetworkOperation operation, long networkId)
			: base(index, operation)
		{
			NetworkID = networkId;
		}

		public long NetworkID { get; private set; }
	}

	public delegate void NetworkEventHandler(object sender, NetworkEventArgs e);
}
