// Stand-in for the host's language model (Core.LanguageModel): enumerations for operators, type classes, variable flags and tokens.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>
	/// Operators, call kinds and POU kinds. Several names stand for the same value: the plug-in
	/// compares a signature's POU kind and a box's call type with them under different names.
	/// Value 0 means "no operator" (a POU, a function block instance or an unknown name).
	/// The IEC operators ADD, SUB, ... have values that only the scanner names (see Scanner).
	/// </summary>
	public enum Operator
	{
		// no operator
		Invalid = 0,
		Undefined = 0,
		empty = 0,
		None = 0,
		NONE = 0,
		NOP = 0,
		Context = 0,

		// POU kinds and call kinds
		Function = 1,
		FunctionCall = 1,
		CALL_FUNCTION = 1,
		IecFunction = 1,
		FunctionBlock = 2,
		FuncBlockCall = 2,
		FunctionBlockCall = 2,
		CALL_FUNCTIONBLOCK = 2,
		FBCall = 2,
		InstanceCall = 2,
		Program = 3,
		CALL_PROGRAM = 3,
		ProgInstance = 3,
		Method = 4,
		MethodCall = 4,
		CALL_METHOD = 4,
		CallOperator = 4,
		Action = 5,
		ActionCall = 5,
		Property = 6,
		PropertyCall = 6,
		CALL_OPERATOR = 6,
		CallOperatorRef = 6,
		VarStep = 7,
		TypeDef = 8,
		DERIVED = 9,
		InstanceCallWithReturn = 10,
		StandardCall = 11,
		RecursiveCall = 12,
		SupervisorCall = 13,
		StdFunctionBlock = 14,

		// IL operators
		Call = FuncBlockCall, // CAL: the call type the plug-in gives (and looks for on) a function block call box
		CallIfAssign = 21,
		CallReference = 22,
		RetCall = 23,
		RetCallNeg = 24,
		Load = 25,
		LoadNeg = 26,
		JMP = 27,
		Jump = 27,
		JMPC = 28,
		RET_t = 29,
		RETC_t = 30,
		CloseParenthesis = 31,
		ParenthClose = 31,
		ParenthOpen = 32,
		BracketOpen = 33,
		BracketClose = 34,
		Comma = 35,
		Dot = 36,
		Qualifier = 37,
		DerefAccess = 38,
		AdrOfAccess = 39,
		Conversion = 40,

		// box kinds of the network model
		And = 41,
		Or = 42,
		OP_OR = 42,
		Bracketor = 43,
		Mux = 44,
		Sel = 45,
		Limit = 46,
		CONTACT = 47,
		NEGCONTACT = 48,
		POSCONTACT = 49,
		COIL = 50,
		ArrayAssignment = 51,
		ArrayTerm = 52,
		Condition = 53,
		Contact = 54,

		// assignment ":="
		Assign = 129,
	}

	/// <summary>Operators of the scanner that the plug-in reads by these names.</summary>
	public static class ScannerOperator
	{
		public const Operator Apostrophe = (Operator)300;
		public const Operator Quotation = (Operator)301;
	}

	/// <summary>Class of a compiled type. Upper-case names are the same values as the mixed-case ones.</summary>
	public enum TypeClass
	{
		Bool = 0,
		BOOL = 0,
		Bit = 1,
		BIT = 1,
		Byte = 2,
		BYTE = 2,
		Word = 3,
		WORD = 3,
		DWord = 4,
		DWORD = 4,
		LWord = 5,
		LWORD = 5,
		SInt = 6,
		SINT = 6,
		Int = 7,
		INT = 7,
		DInt = 8,
		DINT = 8,
		LInt = 9,
		LINT = 9,
		USInt = 10,
		USINT = 10,
		UInt = 11,
		UINT = 11,
		UDInt = 12,
		UDINT = 12,
		ULInt = 13,
		ULINT = 13,
		Real = 14,
		REAL = 14,
		LReal = 15,
		LREAL = 15,
		String = 16,
		STRING = 16,
		WString = 17,
		TIME = 18,
		TIME_OF_DAY = 19,
		DATE = 20,
		DATE_AND_TIME = 21,
		CHAR = 22,
		WCHAR = 23,
		LTIME = 24,
		Pointer = 26,
		POINTER = 26,
		Reference = 27,
		REFERENCE = 27,
		REFERENCE_TO = 27,
		METHOD_REFERENCE = 28,
		Subrange = 29,
		Enum = 30,
		Array = 31,
		Userdef = 32,
		UserDefined = 32,
		FB = 32,
		Program = 33,
		None = 34,
	}

	/// <summary>Kind and properties of a declared variable.</summary>
	[Flags]
	public enum VarFlag
	{
		Input = 1,
		VAR_INPUT = 1,
		In = 1,
		Output = 2,
		VAR_OUTPUT = 2,
		Out = 2,
		InOut = 4,
		VAR_IN_OUT = 4,
		// an input or in-out pin (HasFlag is true when any of the bits is set)
		AE = Input | InOut,
		VAR_STAT = 8,
		VAR_TEMP = 16,
		VAR_CONSTANT = 32,
		IecRepeatable = 64,
		OrWithParam = 128,
	}

	[Flags]
	public enum VarRefFlag
	{
		External = 1,
		Method = 2,
		Property = 4,
		Action = 8,
		FlowExternal = 16,
		Direct = 32,
		VAR_REF_HIDDEN = 64,
		Forced = 128,
		Watch_expression = 256,
		ValueInvalid_Module = 512,
		Disabled_No_Value = 1024,
		Disabled_Instance_Missing = 2048,
		Disabled_Symbols_Missing = 4096,
		CallHasPos = 8192,
		Constant = 16384,
	}

	/// <summary>
	/// Token types of the scanner (mixed case) and of the line scanner (upper case).
	/// The scanner ends with Unknown (plain scan) or NIL (scan that keeps whitespace and comments).
	/// </summary>
	public enum TokenType
	{
		Identifier = 1,
		Operator = 2,
		Type = 3,
		IntVal = 4,
		RealVal = 5,
		TimeVal = 6,
		DateVal = 7,
		DTVal = 8,
		TODVal = 9,
		StringVal = 10,
		Comment = 11,
		Pragma = 12,
		Pragma2 = 13,
		LineFeed = 14,
		Keyword = 15,
		Note = 16,
		CodeArea = 17,
		ErrorKeyWord = 18,
		Whitespace = 19,
		NIL = 20,
		Unknown = 21,

		IDENTIFIER = 40,
		VARIABLE_INSTANCE_REFERENCE = 41,
		KEYWORD = 42,
		BOOL_LITERAL = 43,
		INT_LITERAL = 44,
		HEX_LITERAL = 45,
		REAL_LITERAL = 46,
		TIME_LITERAL = 47,
		KW_DURATION = 48,
		DATE_LITERAL = 49,
		DT_LITERAL = 50,
		TOD_LITERAL = 51,
		DQ_STRING_LITERAL = 52,
		WSTRING_LITERAL = 53,
		HARDWAREADDRESS_LITERAL = 54,
		DIRECT_VARIABLE_ADDRESS = 55,
		C_COMMENT = 56,
		DOC_COMMENT = 57,
		PRAGMA = 58,
		PARAMETER_PRAGMA = 59,
		WHITESPACE = 60,
		EOL = 61,
	}

	/// <summary>Token ids of the text chunks (the line scanner's whitespace id).</summary>
	public static class Token
	{
		public const byte WHITESPACE = 0;
	}

	/// <summary>How online values are shown. Lower-case names are the same values.</summary>
	public enum DisplayMode
	{
		Binary = 0,
		binary = 0,
		Decimal = 1,
		decimal_signed = 1,
		Hexadecimal = 2,
		hex = 2,
	}

	[Flags]
	public enum ApplicationState
	{
		None = 0,
		Stop = 2,
		Reset = 4,
	}

	public enum AttributeScope
	{
		Compilation = 0,
		EditTime = 1,
	}

	/// <summary>Flag of an identifier info beside the host's Variable and Signature (see Core.IdentifierInfoFlags): the identifier is a method.</summary>
	public static class IdentifierInfoFlag
	{
		public const PELTELOR.ElreVia.Core.IdentifierInfoFlags Method = (PELTELOR.ElreVia.Core.IdentifierInfoFlags)4;
	}

	[Flags]
	public enum SignatureFlag
	{
		None = 0,
		IsFBApplication = 1,
	}

	public enum VariableElementType : short
	{
		Text = 1,
	}
}
