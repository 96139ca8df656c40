// Stand-in for the host's language model (Core.LanguageModel): compiled types, signatures and variables read from declaration texts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>A type as the language model knows it: its class, its text and the types it is made of.</summary>
	public class CompiledType : IUserdefType, PELTELOR.ElreVia.Core.IArrayType, PELTELOR.ElreVia.Core.IPointerType, PELTELOR.ElreVia.Core.IUserdefType2
	{
		public CompiledType(TypeClass typeClass, string stName)
		{
			Class = typeClass;
			Name = stName;
			SignatureId = -1;
		}

		public TypeClass Class { get; set; }

		public string Name { get; set; }

		/// <summary>Element type of an array, target of a pointer or reference, base of a subrange or an enumeration.</summary>
		public ICompiledType BaseType { get; set; }

		public ICompiledType DeRefType
		{
			get { return Class == TypeClass.Reference && BaseType != null ? BaseType : this; }
		}

		public ICompiledType Base
		{
			get { return BaseType; }
		}

		/// <summary>Id of the signature of a user-defined type (see <see cref="PreCompileContext"/> as IScope), -1 if there is none.</summary>
		public int SignatureId { get; set; }

		public IExpression NameExpression
		{
			get
			{
				int n = Name.LastIndexOf('.');
				if (n < 0)
				{
					return new VariableExpression(Name, this);
				}
				return new CompoAccessExpression(new VariableExpression(Name.Substring(0, n), null), new VariableExpression(Name.Substring(n + 1), this));
			}
		}

		public bool IsEqual(ICompiledType type)
		{
			return type != null && type.Class == Class && string.Equals(type.ToString(), ToString(), StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A declared variable (or structure member, or enumeration value).</summary>
	public class Variable : IVariable2
	{
		readonly LanguageModelManager _mgr;
		readonly Dictionary<string, string> _attributes;

		public Variable(LanguageModelManager mgr, string stOrgName, string stTypeText, VarFlag flags, Dictionary<string, string> attributes)
		{
			_mgr = mgr;
			OrgName = stOrgName;
			TypeText = stTypeText;
			Flags = flags;
			_attributes = attributes ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public string OrgName { get; private set; }

		public string Name
		{
			get { return OrgName.ToUpperInvariant(); }
		}

		public string TypeText { get; private set; }

		public VarFlag Flags { get; private set; }

		public string Comment { get; set; }

		public string InitialText { get; set; }

		public string AddressText { get; set; }

		public ICompiledType Type
		{
			get { return _mgr.ParseType(TypeText); }
		}

		public ICompiledType OriginalType
		{
			get { return _mgr.ParseType(TypeText, false); }
		}

		public IExpression Initial
		{
			get { return string.IsNullOrEmpty(InitialText) ? null : new Expression(InitialText, Type); }
		}

		public IExpression Address
		{
			get { return string.IsNullOrEmpty(AddressText) ? null : new AddressExpression(AddressText); }
		}

		public bool GetFlag(VarFlag flag)
		{
			return (Flags & flag) != 0;
		}

		public bool HasFlag(VarFlag flag)
		{
			return (Flags & flag) != 0;
		}

		public bool HasAttribute(string stAttribute)
		{
			return _attributes.ContainsKey(stAttribute);
		}

		public string GetAttributeValue(string stAttribute)
		{
			string stValue;
			return _attributes.TryGetValue(stAttribute, out stValue) ? stValue : null;
		}

		public override string ToString()
		{
			return OrgName;
		}
	}

	/// <summary>
	/// The signature of a declared object: program, function block, function, method, action,
	/// property, data type (TYPE ... END_TYPE) or global variable list (POUType 0).
	/// </summary>
	public class Signature : ISignature2
	{
		readonly LanguageModelManager _mgr;

		public Signature(LanguageModelManager mgr, Operator pouType, string stOrgName)
		{
			_mgr = mgr;
			POUType = pouType;
			OrgName = stOrgName;
			Variables = new List<Variable>();
			Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public int Id { get; set; }

		public string OrgName { get; private set; }

		public string Name
		{
			get { return OrgName.ToUpperInvariant(); }
		}

		public Guid ObjectGuid { get; set; }

		public Guid ParentObjectGuid { get; set; }

		/// <summary>The object whose declaration text this signature was read from.</summary>
		public Guid DeclaringObject { get; set; }

		public Operator POUType { get; private set; }

		public string LibraryPath { get; set; }

		/// <summary>Name of the base function block (EXTENDS), null if none.</summary>
		public string Extends { get; set; }

		/// <summary>Return type text of a function, method or property, null if none.</summary>
		public string ReturnType { get; set; }

		/// <summary>For TYPE: the aliased type text, "STRUCT" for a structure, "ENUM" for an enumeration.</summary>
		public string TypeKind { get; set; }

		/// <summary>Base type text of an enumeration.</summary>
		public string EnumBase { get; set; }

		public SignatureFlag SignatureFlags { get; set; }

		public Dictionary<string, string> Attributes { get; private set; }

		public List<Variable> Variables { get; private set; }

		public IVariable[] AllInputs
		{
			get { return _mgr.GetAllVariables(this).Where(v => v.HasFlag(VarFlag.Input | VarFlag.InOut)).ToArray(); }
		}

		public IVariable[] Outputs
		{
			get { return _mgr.GetAllVariables(this).Where(v => v.HasFlag(VarFlag.Output) && !v.HasFlag(VarFlag.InOut)).ToArray(); }
		}

		public bool HasAttribute(string stAttribute)
		{
			return Attributes.ContainsKey(stAttribute);
		}

		public string GetAttributeValue(string stAttribute)
		{
			string stValue;
			return Attributes.TryGetValue(stAttribute, out stValue) ? stValue : null;
		}

		public bool GetFlag(SignatureFlag flag)
		{
			return (SignatureFlags & flag) != 0;
		}

		public override string ToString()
		{
			return OrgName;
		}
	}

	public class IdentifierInfo : IIdentifierInfo
	{
		public IdentifierInfo(string stName, ICompiledType type, IVariable variable, ISignature signature, PELTELOR.ElreVia.Core.IdentifierInfoFlags flags, string stComment)
		{
			Name = stName;
			Type = type;
			Variable = variable;
			Signature = signature;
			Flags = flags;
			// A declaration without comment has an empty comment (callers measure its length).
			Comment = stComment ?? string.Empty;
		}

		public string Name { get; private set; }

		public ICompiledType Type { get; private set; }

		public string Comment { get; private set; }

		public IVariable Variable { get; private set; }

		public ISignature Signature { get; private set; }

		public PELTELOR.ElreVia.Core.IdentifierInfoFlags Flags { get; private set; }
	}

	public class DeclarationInfo : IDeclarationInfo
	{
		public DeclarationInfo(string stName, ICompiledType derivedType)
		{
			Name = stName;
			DerivedType = derivedType;
		}

		public string Name { get; private set; }

		public ICompiledType DerivedType { get; private set; }
	}

	/// <summary>
	/// Reads declaration texts: PROGRAM, FUNCTION_BLOCK (EXTENDS), FUNCTION, METHOD, ACTION, PROPERTY,
	/// INTERFACE, TYPE (structure, enumeration, alias) and global variable lists, with their VAR blocks,
	/// attribute pragmas, addresses (AT), initial values and comments. Implementation code after the
	/// declarations is skipped.
	/// </summary>
	public class DeclarationReader
	{
		readonly LanguageModelManager _mgr;
		readonly List<ScannerToken> _tokens = new List<ScannerToken>();
		int _i;

		public DeclarationReader(LanguageModelManager mgr, string stText)
		{
			_mgr = mgr;
			int nPos = 0;
			ScannerToken tok;
			while ((tok = Scanner.ReadToken(stText ?? string.Empty, ref nPos)) != null)
			{
				if (tok.Type == TokenType.Operator && char.IsLetter(tok.Text[0]) && tok.Op != Operator.Conversion)
				{
					// word operators (LD, S, R, ...) are plain names in declarations
					tok.Type = TokenType.Identifier;
				}
				if (tok.Type != TokenType.Whitespace && tok.Type != TokenType.LineFeed)
				{
					_tokens.Add(tok);
				}
			}
		}

		ScannerToken Peek
		{
			get { return _i < _tokens.Count ? _tokens[_i] : null; }
		}

		static bool Is(ScannerToken tok, string stText)
		{
			return tok != null && tok.Type != TokenType.StringVal && tok.Type != TokenType.Comment && string.Equals(tok.Text, stText, StringComparison.OrdinalIgnoreCase);
		}

		static readonly string[] s_headers = { "PROGRAM", "FUNCTION_BLOCK", "FUNCTION", "METHOD", "ACTION", "PROPERTY", "INTERFACE", "TYPE" };

		static bool IsHeader(ScannerToken tok)
		{
			return tok != null && tok.Type == TokenType.Keyword && s_headers.Any(h => Is(tok, h));
		}

		static bool IsVarBlock(ScannerToken tok)
		{
			return tok != null && tok.Type == TokenType.Keyword && tok.Text.StartsWith("VAR", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Reads all signatures of the text; the first is the object itself, later ones follow it.</summary>
		public List<Signature> Read()
		{
			List<Signature> result = new List<Signature>();
			Signature current = null;
			Dictionary<string, string> pendingAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			while (Peek != null)
			{
				ScannerToken tok = Peek;
				if (tok.Type == TokenType.Pragma2)
				{
					ReadAttribute(tok.Text, pendingAttributes);
					_i++;
				}
				else if (IsHeader(tok))
				{
					current = ReadHeader();
					if (current != null)
					{
						foreach (var kv in pendingAttributes)
						{
							current.Attributes[kv.Key] = kv.Value;
						}
						result.Add(current);
					}
					pendingAttributes.Clear();
				}
				else if (IsVarBlock(tok))
				{
					if (current == null)
					{
						// a global variable list
						current = new Signature(_mgr, 0, "GVL");
						foreach (var kv in pendingAttributes)
						{
							current.Attributes[kv.Key] = kv.Value;
						}
						pendingAttributes.Clear();
						result.Add(current);
					}
					ReadVarBlock(current);
				}
				else
				{
					_i++;
				}
			}
			return result;
		}

		static void ReadAttribute(string stPragma, Dictionary<string, string> attributes)
		{
			// {attribute 'name' := 'value'}
			string s = stPragma.Trim('{', '}').Trim();
			if (!s.StartsWith("attribute", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			s = s.Substring("attribute".Length).Trim();
			string[] parts = s.Split(new string[] { ":=" }, 2, StringSplitOptions.None);
			string stName = parts[0].Trim().Trim('\'', '"').Trim();
			string stValue = parts.Length > 1 ? parts[1].Trim().Trim('\'', '"') : string.Empty;
			if (stName.Length > 0)
			{
				attributes[stName] = stValue;
			}
		}

		Signature ReadHeader()
		{
			string stKind = Peek.Text.ToUpperInvariant();
			_i++;
			while (Peek != null && Peek.Type == TokenType.Keyword && !IsVarBlock(Peek) && !IsHeader(Peek))
			{
				_i++; // PUBLIC, ABSTRACT, FINAL ...
			}
			if (Peek == null || (Peek.Type != TokenType.Identifier && Peek.Type != TokenType.Type))
			{
				return null;
			}
			string stName = Peek.Text;
			_i++;
			Operator pouType;
			switch (stKind)
			{
				case "PROGRAM":
					pouType = Operator.Program;
					break;
				case "FUNCTION_BLOCK":
				case "INTERFACE":
					pouType = Operator.FunctionBlock;
					break;
				case "FUNCTION":
					pouType = Operator.Function;
					break;
				case "METHOD":
					pouType = Operator.Method;
					break;
				case "ACTION":
					pouType = Operator.Action;
					break;
				case "PROPERTY":
					pouType = Operator.Property;
					break;
				default:
					pouType = Operator.TypeDef;
					break;
			}
			Signature sig = new Signature(_mgr, pouType, stName);
			if (Is(Peek, "EXTENDS"))
			{
				_i++;
				sig.Extends = ReadQualifiedName();
			}
			if (Is(Peek, "IMPLEMENTS"))
			{
				_i++;
				while (Peek != null && (Peek.Type == TokenType.Identifier || Is(Peek, ",") || Is(Peek, ".")))
				{
					_i++;
				}
			}
			if (pouType == Operator.TypeDef)
			{
				ReadTypeBody(sig);
			}
			else if (Is(Peek, ":"))
			{
				_i++;
				sig.ReturnType = ReadTypeText();
				if (pouType == Operator.Function || pouType == Operator.Method)
				{
					// the return value is an output named like the function
					sig.Variables.Add(new Variable(_mgr, stName, sig.ReturnType, VarFlag.Output, null));
				}
			}
			return sig;
		}

		string ReadQualifiedName()
		{
			StringBuilder sb = new StringBuilder();
			while (Peek != null && (Peek.Type == TokenType.Identifier || Is(Peek, ".")))
			{
				sb.Append(Peek.Text);
				_i++;
			}
			return sb.ToString();
		}

		/// <summary>Reads type tokens up to ";", ":=" or the end of a block at bracket depth 0.</summary>
		string ReadTypeText()
		{
			StringBuilder sb = new StringBuilder();
			int nDepth = 0;
			while (Peek != null)
			{
				if (nDepth == 0 && (Is(Peek, ";") || Is(Peek, ":=") || IsVarBlock(Peek) || Is(Peek, "END_VAR") || Is(Peek, "END_STRUCT") || Peek.Type == TokenType.Comment || Peek.Type == TokenType.Pragma2))
				{
					break;
				}
				if (Is(Peek, "(") || Is(Peek, "["))
				{
					nDepth++;
				}
				else if (Is(Peek, ")") || Is(Peek, "]"))
				{
					nDepth--;
				}
				string t = Peek.Text;
				if (sb.Length > 0 && (char.IsLetterOrDigit(t[0]) || t[0] == '_') && (char.IsLetterOrDigit(sb[sb.Length - 1]) || sb[sb.Length - 1] == '_' || sb[sb.Length - 1] == ']'))
				{
					sb.Append(' ');
				}
				sb.Append(t);
				_i++;
			}
			return sb.ToString();
		}

		/// <summary>Reads an expression up to ";" at depth 0 (initial values).</summary>
		string ReadValueText()
		{
			StringBuilder sb = new StringBuilder();
			int nDepth = 0;
			while (Peek != null && !(nDepth == 0 && (Is(Peek, ";") || Is(Peek, "END_VAR") || Is(Peek, "END_STRUCT"))))
			{
				if (Is(Peek, "(") || Is(Peek, "["))
				{
					nDepth++;
				}
				else if (Is(Peek, ")") || Is(Peek, "]"))
				{
					nDepth--;
				}
				if (Peek.Type != TokenType.Comment)
				{
					if (sb.Length > 0 && char.IsLetterOrDigit(Peek.Text[0]) && char.IsLetterOrDigit(sb[sb.Length - 1]))
					{
						sb.Append(' ');
					}
					sb.Append(Peek.Text);
				}
				_i++;
			}
			return sb.ToString();
		}

		void ReadTypeBody(Signature sig)
		{
			if (Is(Peek, ":"))
			{
				_i++;
			}
			if (Is(Peek, "STRUCT"))
			{
				_i++;
				sig.TypeKind = "STRUCT";
				ReadDeclarations(sig, 0, "END_STRUCT");
				if (Is(Peek, "END_STRUCT"))
				{
					_i++;
				}
			}
			else if (Is(Peek, "("))
			{
				// enumeration: (A, B := 5, C) [base type]
				_i++;
				sig.TypeKind = "ENUM";
				while (Peek != null && !Is(Peek, ")"))
				{
					if (Peek.Type == TokenType.Identifier)
					{
						string stValue = Peek.Text;
						_i++;
						string stInit = null;
						if (Is(Peek, ":="))
						{
							_i++;
							stInit = Peek != null ? Peek.Text : null;
							_i++;
						}
						Variable v = new Variable(_mgr, stValue, sig.OrgName, VarFlag.VAR_CONSTANT, null);
						v.InitialText = stInit;
						sig.Variables.Add(v);
					}
					else
					{
						_i++;
					}
				}
				_i++;
				string stBase = ReadTypeText();
				sig.EnumBase = string.IsNullOrWhiteSpace(stBase) ? "INT" : stBase;
			}
			else
			{
				sig.TypeKind = ReadTypeText();
			}
		}

		void ReadVarBlock(Signature sig)
		{
			string stBlock = Peek.Text.ToUpperInvariant();
			_i++;
			VarFlag flags;
			switch (stBlock)
			{
				case "VAR_INPUT":
					flags = VarFlag.Input;
					break;
				case "VAR_OUTPUT":
					flags = VarFlag.Output;
					break;
				case "VAR_IN_OUT":
					flags = VarFlag.InOut;
					break;
				case "VAR_STAT":
					flags = VarFlag.VAR_STAT;
					break;
				case "VAR_TEMP":
					flags = VarFlag.VAR_TEMP;
					break;
				default:
					flags = 0;
					break;
			}
			while (Peek != null && Peek.Type == TokenType.Keyword && !Is(Peek, "END_VAR"))
			{
				if (Is(Peek, "CONSTANT"))
				{
					flags |= VarFlag.VAR_CONSTANT;
				}
				_i++;
			}
			ReadDeclarations(sig, flags, "END_VAR");
			if (Is(Peek, "END_VAR"))
			{
				_i++;
			}
		}

		void ReadDeclarations(Signature sig, VarFlag flags, string stEnd)
		{
			Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			Variable last = null;
			while (Peek != null && !Is(Peek, stEnd) && !IsHeader(Peek) && !IsVarBlock(Peek))
			{
				ScannerToken tok = Peek;
				if (tok.Type == TokenType.Pragma2)
				{
					ReadAttribute(tok.Text, attributes);
					_i++;
					continue;
				}
				if (tok.Type == TokenType.Comment)
				{
					if (last != null && last.Comment == null)
					{
						last.Comment = new Scanner(string.Empty, false, false, false, false).GetComment(tok);
					}
					_i++;
					continue;
				}
				if (tok.Type != TokenType.Identifier)
				{
					_i++;
					continue;
				}
				List<string> names = new List<string>();
				while (Peek != null && Peek.Type == TokenType.Identifier)
				{
					names.Add(Peek.Text);
					_i++;
					if (Is(Peek, ","))
					{
						_i++;
					}
				}
				string stAddress = null;
				if (Is(Peek, "AT"))
				{
					_i++;
					stAddress = Peek != null ? Peek.Text : null;
					_i++;
				}
				if (!Is(Peek, ":"))
				{
					continue;
				}
				_i++;
				string stType = ReadTypeText();
				string stInit = null;
				if (Is(Peek, ":="))
				{
					_i++;
					stInit = ReadValueText();
				}
				if (Is(Peek, ";"))
				{
					_i++;
				}
				foreach (string stName in names)
				{
					Variable v = new Variable(_mgr, stName, stType, flags, new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase));
					v.InitialText = stInit;
					v.AddressText = stAddress;
					sig.Variables.Add(v);
					last = v;
				}
				attributes.Clear();
				// a comment on the same line belongs to the declaration
				if (Peek != null && Peek.Type == TokenType.Comment && last != null)
				{
					last.Comment = new Scanner(string.Empty, false, false, false, false).GetComment(Peek);
					_i++;
				}
				last = null;
			}
		}
	}
}
