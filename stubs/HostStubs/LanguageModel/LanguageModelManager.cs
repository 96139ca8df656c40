// Stand-in for the host's language model (Core.LanguageModel): the language model manager, built from the declaration texts the host hands in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>
	/// The language model of the open project. The host hands in the declaration text of each
	/// object (POU, function block, function, method, data type, global variable list, and the
	/// library's function blocks) with <see cref="AddDeclaration(Guid, Guid, string, string)"/>;
	/// signatures, variables and types are read from these texts. A name declared nowhere is unknown.
	/// </summary>
	public class LanguageModelManager : ILanguageModelManager27
	{
		readonly List<Signature> _signatures = new List<Signature>();
		readonly Dictionary<string, CompiledType> _typeCache = new Dictionary<string, CompiledType>();
		readonly PreCompileContext _context;

		public LanguageModelManager()
		{
			_context = new PreCompileContext(this);
			ExcludedFromBuild = new HashSet<Guid>();
			PointerSize = 8;
		}

		/// <summary>The application the precompile context belongs to.</summary>
		public Guid ApplicationGuid { get; set; }

		/// <summary>Objects that are excluded from the build.</summary>
		public HashSet<Guid> ExcludedFromBuild { get; private set; }

		/// <summary>Size of a pointer on the target in bytes.</summary>
		public int PointerSize { get; set; }

		public IEnumerable<Signature> Signatures
		{
			get { return _signatures; }
		}

		// ---- declarations handed in by the host ----

		/// <summary>Reads a declaration text of an object that has no object of its own (e.g. a library's); returns the guid of its first signature.</summary>
		public Guid AddDeclaration(string stText)
		{
			Guid guid = Guid.NewGuid();
			AddDeclaration(guid, Guid.Empty, stText, null);
			return guid;
		}

		/// <summary>
		/// Reads (or reads again) the declaration text of an object. The first signature of the text
		/// gets the object's guid; methods, actions and properties that follow in the same text get
		/// new guids and the first signature as parent. Signatures read before for the object are replaced.
		/// </summary>
		public void AddDeclaration(Guid objectGuid, Guid parentObjectGuid, string stText, string stLibraryPath)
		{
			RemoveDeclaration(objectGuid);
			List<Signature> sigs = new DeclarationReader(this, stText).Read();
			Signature first = null;
			foreach (Signature sig in sigs)
			{
				if (first == null)
				{
					first = sig;
					sig.ObjectGuid = objectGuid;
					sig.ParentObjectGuid = parentObjectGuid;
				}
				else
				{
					sig.ObjectGuid = Guid.NewGuid();
					bool bSub = sig.POUType == Operator.Method || sig.POUType == Operator.Action || sig.POUType == Operator.Property;
					sig.ParentObjectGuid = bSub ? objectGuid : parentObjectGuid;
				}
				sig.LibraryPath = stLibraryPath;
				sig.DeclaringObject = objectGuid;
				sig.Id = _signatures.Count == 0 ? 0 : _signatures.Max(s => s.Id) + 1;
				_signatures.Add(sig);
			}
			_typeCache.Clear();
		}

		/// <summary>Removes the signatures read from an object's declaration text.</summary>
		public void RemoveDeclaration(Guid objectGuid)
		{
			_signatures.RemoveAll(s => s.DeclaringObject == objectGuid);
			_typeCache.Clear();
		}

		// ---- lookups ----

		public Signature GetSignature(Guid objectGuid)
		{
			return _signatures.FirstOrDefault(s => s.ObjectGuid == objectGuid);
		}

		public Signature GetSignatureById(int nId)
		{
			return _signatures.FirstOrDefault(s => s.Id == nId);
		}

		/// <summary>Signatures of a name: "TON", a qualified library name "Lib.TON" or a sub-signature "FB.Method".</summary>
		public IEnumerable<Signature> FindByName(string stName)
		{
			if (string.IsNullOrEmpty(stName))
			{
				return Enumerable.Empty<Signature>();
			}
			stName = stName.Trim();
			List<Signature> result = _signatures.Where(s => s.POUType != 0 && string.Equals(s.OrgName, stName, StringComparison.OrdinalIgnoreCase)
				&& s.POUType != Operator.Method && s.POUType != Operator.Action && s.POUType != Operator.Property).ToList();
			int n = stName.LastIndexOf('.');
			if (result.Count == 0 && n > 0)
			{
				string stLeft = stName.Substring(0, n);
				string stRight = stName.Substring(n + 1);
				foreach (Signature parent in FindByName(stLeft))
				{
					result.AddRange(SubSignatures(parent).Where(s => string.Equals(s.OrgName, stRight, StringComparison.OrdinalIgnoreCase)));
				}
				if (result.Count == 0)
				{
					// qualified with a library namespace
					result.AddRange(FindByName(stRight).Where(s => s.LibraryPath != null && string.Equals(s.LibraryPath, stLeft, StringComparison.OrdinalIgnoreCase)));
				}
			}
			return result;
		}

		/// <summary>Methods, actions and properties of a signature and of its bases.</summary>
		public IEnumerable<Signature> SubSignatures(Signature parent)
		{
			List<Signature> result = new List<Signature>();
			List<Signature> visited = new List<Signature>();
			for (Signature s = parent; s != null && !visited.Contains(s); s = BaseOf(s))
			{
				visited.Add(s);
				Signature cur = s;
				result.AddRange(_signatures.Where(x => x.ParentObjectGuid == cur.ObjectGuid && cur.ObjectGuid != Guid.Empty
					&& (x.POUType == Operator.Method || x.POUType == Operator.Action || x.POUType == Operator.Property)
					&& !result.Any(r => string.Equals(r.OrgName, x.OrgName, StringComparison.OrdinalIgnoreCase))));
			}
			return result;
		}

		public Signature BaseOf(Signature sig)
		{
			return sig == null || string.IsNullOrEmpty(sig.Extends) ? null : FindByName(sig.Extends).FirstOrDefault(b => b != sig);
		}

		/// <summary>The variables of a signature: those of its bases first, then its own.</summary>
		public IVariable2[] GetAllVariables(Signature sig)
		{
			List<Signature> chain = new List<Signature>();
			for (Signature s = sig; s != null && !chain.Contains(s); s = BaseOf(s))
			{
				chain.Insert(0, s);
			}
			return chain.SelectMany(s => s.Variables).Cast<IVariable2>().ToArray();
		}

		/// <summary>Signatures whose variables are visible in an object: the object, its bases, its parent (for methods and actions).</summary>
		IEnumerable<Signature> ScopeChain(Guid objectGuid)
		{
			Signature sig = GetSignature(objectGuid);
			while (sig != null)
			{
				yield return sig;
				if (sig.POUType != Operator.Method && sig.POUType != Operator.Action && sig.POUType != Operator.Property)
				{
					break;
				}
				sig = GetSignature(sig.ParentObjectGuid);
			}
		}

		/// <summary>Finds a plain name as a variable of the object's scope, a global variable, or a signature.</summary>
		public bool ResolveName(Guid objectGuid, string stName, out Variable variable, out Signature declaringSignature, out Signature signature)
		{
			variable = null;
			declaringSignature = null;
			signature = null;
			foreach (Signature sig in ScopeChain(objectGuid))
			{
				IVariable2 v = GetAllVariables(sig).FirstOrDefault(x => string.Equals(x.OrgName, stName, StringComparison.OrdinalIgnoreCase));
				if (v != null)
				{
					variable = (Variable)v;
					declaringSignature = sig;
					return true;
				}
				Signature sub = SubSignatures(sig).FirstOrDefault(x => string.Equals(x.OrgName, stName, StringComparison.OrdinalIgnoreCase));
				if (sub != null)
				{
					signature = sub;
					return true;
				}
			}
			foreach (Signature gvl in _signatures.Where(s => s.POUType == 0))
			{
				Variable v = gvl.Variables.FirstOrDefault(x => string.Equals(x.OrgName, stName, StringComparison.OrdinalIgnoreCase));
				if (v != null)
				{
					variable = v;
					declaringSignature = gvl;
					return true;
				}
			}
			signature = FindByName(stName).FirstOrDefault();
			return signature != null;
		}

		/// <summary>Resolves an access path such as "fb.Q", "arr[1].x", "PLC_PRG.y", "E.Value" in an object's scope; null if unknown.</summary>
		public IdentifierInfo ResolvePath(Guid objectGuid, string stPath)
		{
			if (string.IsNullOrWhiteSpace(stPath))
			{
				return null;
			}
			List<string> parts = SplitPath(stPath.Trim());
			if (parts == null || parts.Count == 0)
			{
				return null;
			}
			IdentifierInfo info = null;
			for (int i = 0; i < parts.Count; i++)
			{
				string stPart = parts[i];
				int nIndexes = 0;
				bool bDeref = false;
				while (stPart.EndsWith("^"))
				{
					bDeref = true;
					stPart = stPart.Substring(0, stPart.Length - 1);
				}
				int nBracket = stPart.IndexOf('[');
				if (nBracket >= 0)
				{
					nIndexes = 1;
					stPart = stPart.Substring(0, nBracket);
				}
				if (!IsIdentifier(stPart))
				{
					return null;
				}
				if (i == 0)
				{
					Variable v;
					Signature declSig, sig;
					if (!ResolveName(objectGuid, stPart, out v, out declSig, out sig))
					{
						return null;
					}
					info = v != null ? VariableInfo(v, declSig) : SignatureInfo(sig);
				}
				else
				{
					info = Member(info, stPart);
					if (info == null)
					{
						return null;
					}
				}
				ICompiledType type = info.Type;
				if (nIndexes > 0 && type != null && type.Class == TypeClass.Array)
				{
					type = type.BaseType;
				}
				if (bDeref && type != null && (type.Class == TypeClass.Pointer || type.Class == TypeClass.Reference))
				{
					type = type.BaseType;
				}
				if (type != info.Type)
				{
					info = new IdentifierInfo(info.Name, type, info.Variable, info.Signature, info.Flags, info.Comment);
				}
			}
			return info;
		}

		static bool IsIdentifier(string s)
		{
			return s.Length > 0 && (char.IsLetter(s[0]) || s[0] == '_') && s.All(c => char.IsLetterOrDigit(c) || c == '_');
		}

		static List<string> SplitPath(string stPath)
		{
			List<string> parts = new List<string>();
			int nDepth = 0;
			int nStart = 0;
			for (int i = 0; i < stPath.Length; i++)
			{
				char c = stPath[i];
				if (c == '[')
				{
					nDepth++;
				}
				else if (c == ']')
				{
					nDepth--;
				}
				else if (c == '.' && nDepth == 0)
				{
					parts.Add(stPath.Substring(nStart, i - nStart).Trim());
					nStart = i + 1;
				}
			}
			parts.Add(stPath.Substring(nStart).Trim());
			return parts;
		}

		/// <summary>The info of a variable; its signature is the one that declares it.</summary>
		public IdentifierInfo VariableInfo(Variable v, Signature declaringSignature)
		{
			return new IdentifierInfo(v.OrgName, v.Type, v, declaringSignature, PELTELOR.ElreVia.Core.IdentifierInfoFlags.Variable, v.Comment);
		}

		public IdentifierInfo SignatureInfo(Signature sig)
		{
			PELTELOR.ElreVia.Core.IdentifierInfoFlags flags = PELTELOR.ElreVia.Core.IdentifierInfoFlags.Signature;
			if (sig.POUType == Operator.Method)
			{
				flags |= IdentifierInfoFlag.Method;
			}
			return new IdentifierInfo(sig.OrgName, TypeOfSignature(sig), null, sig, flags, sig.GetAttributeValue("comment"));
		}

		/// <summary>Member stPart of what info names: a variable of a structured type, a value of an enumeration, a method.</summary>
		IdentifierInfo Member(IdentifierInfo info, string stPart)
		{
			Signature owner = null;
			if (info.Variable == null && info.Signature != null && (info.Signature.POUType == Operator.Program || info.Signature.POUType == Operator.TypeDef || info.Signature.POUType == 0))
			{
				owner = (Signature)info.Signature;
			}
			else if (info.Type != null)
			{
				ICompiledType type = info.Type.DeRefType;
				CompiledType ct = type as CompiledType;
				if (ct != null && ct.SignatureId >= 0)
				{
					owner = GetSignatureById(ct.SignatureId);
				}
			}
			if (owner == null)
			{
				return null;
			}
			return MembersOf(owner).FirstOrDefault(m => string.Equals(m.Name, stPart, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>What can follow "owner.": its variables (inputs and outputs of a function block, all of a program, structure or list), enumeration values, methods, actions and properties.</summary>
		public List<IdentifierInfo> MembersOf(Signature owner)
		{
			List<IdentifierInfo> result = new List<IdentifierInfo>();
			foreach (Variable v in GetAllVariables(owner).Cast<Variable>())
			{
				bool bVisible = owner.POUType != Operator.FunctionBlock || v.HasFlag(VarFlag.Input | VarFlag.Output | VarFlag.InOut);
				if (bVisible)
				{
					if (owner.TypeKind == "ENUM")
					{
						result.Add(new IdentifierInfo(v.OrgName, TypeOfSignature(owner), v, owner, PELTELOR.ElreVia.Core.IdentifierInfoFlags.Variable, v.Comment));
					}
					else
					{
						result.Add(VariableInfo(v, owner));
					}
				}
			}
			foreach (Signature sub in SubSignatures(owner))
			{
				result.Add(SignatureInfo(sub));
			}
			return result;
		}

		/// <summary>Everything that can be named in an object's scope: its variables, global variables and signatures.</summary>
		public List<IdentifierInfo> VisibleIn(Guid objectGuid)
		{
			List<IdentifierInfo> result = new List<IdentifierInfo>();
			foreach (Signature sig in ScopeChain(objectGuid))
			{
				Signature cur = sig;
				result.AddRange(GetAllVariables(sig).Cast<Variable>().Select(v => VariableInfo(v, cur)));
				result.AddRange(SubSignatures(sig).Select(SignatureInfo));
			}
			foreach (Signature gvl in _signatures.Where(s => s.POUType == 0))
			{
				Signature cur = gvl;
				result.AddRange(gvl.Variables.Select(v => VariableInfo(v, cur)));
			}
			result.AddRange(_signatures.Where(s => s.POUType != 0 && s.POUType != Operator.Method && s.POUType != Operator.Action && s.POUType != Operator.Property).Select(SignatureInfo));
			return result;
		}

		// ---- types ----

		public ICompiledType TypeOfSignature(Signature sig)
		{
			if (sig == null)
			{
				return null;
			}
			if (sig.POUType == Operator.Function || sig.POUType == Operator.Method || sig.POUType == Operator.Property)
			{
				return sig.ReturnType != null ? ParseType(sig.ReturnType) : null;
			}
			if (sig.POUType == 0 || sig.POUType == Operator.Action)
			{
				return null;
			}
			return ParseType(sig.OrgName);
		}

		public ICompiledType ParseType(string stText)
		{
			return ParseType(stText, true);
		}

		/// <summary>The type a type text names; bResolveAlias false keeps a TYPE alias as the user-defined type it is.</summary>
		public ICompiledType ParseType(string stText, bool bResolveAlias)
		{
			if (string.IsNullOrWhiteSpace(stText))
			{
				return null;
			}
			string stKey = (bResolveAlias ? "1" : "0") + stText.Trim().ToUpperInvariant();
			CompiledType cached;
			if (_typeCache.TryGetValue(stKey, out cached))
			{
				return cached;
			}
			CompiledType type = BuildType(stText.Trim(), bResolveAlias, 0);
			_typeCache[stKey] = type;
			return type;
		}

		CompiledType BuildType(string s, bool bResolveAlias, int nDepth)
		{
			string u = s.ToUpperInvariant();
			if (u.StartsWith("ARRAY"))
			{
				int nOf = u.LastIndexOf(" OF ", StringComparison.Ordinal);
				CompiledType arr = new CompiledType(TypeClass.Array, s);
				if (nOf > 0)
				{
					arr.BaseType = BuildType(s.Substring(nOf + 4).Trim(), bResolveAlias, nDepth + 1);
				}
				return arr;
			}
			if (u.StartsWith("POINTER TO "))
			{
				CompiledType ptr = new CompiledType(TypeClass.Pointer, s);
				ptr.BaseType = BuildType(s.Substring(11).Trim(), bResolveAlias, nDepth + 1);
				return ptr;
			}
			if (u.StartsWith("REFERENCE TO "))
			{
				CompiledType reference = new CompiledType(TypeClass.Reference, s);
				reference.BaseType = BuildType(s.Substring(13).Trim(), bResolveAlias, nDepth + 1);
				return reference;
			}
			int nParen = u.IndexOfAny(new char[] { '(', '[' });
			if (nParen > 0)
			{
				string stBase = s.Substring(0, nParen).Trim();
				string stArgs = s.Substring(nParen);
				if (stArgs.Contains(".."))
				{
					CompiledType sub = new CompiledType(TypeClass.Subrange, s);
					sub.BaseType = BuildType(stBase, bResolveAlias, nDepth + 1);
					return sub;
				}
				CompiledType sized = BuildType(stBase, bResolveAlias, nDepth + 1);
				return new CompiledType(sized.Class, s) { BaseType = sized.BaseType, SignatureId = sized.SignatureId };
			}
			TypeClass tc;
			if (ElementaryClass(u, out tc))
			{
				return new CompiledType(tc, u);
			}
			string stName = s;
			int nDot = s.LastIndexOf('.');
			Signature sig = FindByName(s).FirstOrDefault(x => x.POUType == Operator.FunctionBlock || x.POUType == Operator.Program || x.POUType == Operator.TypeDef);
			if (sig == null)
			{
				// a name declared nowhere
				return new CompiledType(TypeClass.Userdef, stName);
			}
			if (sig.POUType == Operator.TypeDef)
			{
				if (sig.TypeKind == "ENUM")
				{
					CompiledType en = new CompiledType(TypeClass.Enum, stName) { SignatureId = sig.Id };
					en.BaseType = BuildType(sig.EnumBase ?? "INT", bResolveAlias, nDepth + 1);
					return en;
				}
				if (sig.TypeKind != "STRUCT" && !string.IsNullOrEmpty(sig.TypeKind) && bResolveAlias && nDepth < 20)
				{
					return BuildType(sig.TypeKind, true, nDepth + 1);
				}
			}
			return new CompiledType(sig.POUType == Operator.Program ? TypeClass.Program : TypeClass.Userdef, stName) { SignatureId = sig.Id };
		}

		static bool ElementaryClass(string u, out TypeClass tc)
		{
			switch (u)
			{
				case "BOOL": tc = TypeClass.Bool; return true;
				case "BIT": tc = TypeClass.Bit; return true;
				case "BYTE": tc = TypeClass.Byte; return true;
				case "WORD": tc = TypeClass.Word; return true;
				case "DWORD": tc = TypeClass.DWord; return true;
				case "LWORD": tc = TypeClass.LWord; return true;
				case "SINT": tc = TypeClass.SInt; return true;
				case "INT": tc = TypeClass.Int; return true;
				case "DINT": tc = TypeClass.DInt; return true;
				case "LINT": tc = TypeClass.LInt; return true;
				case "USINT": tc = TypeClass.USInt; return true;
				case "UINT": tc = TypeClass.UInt; return true;
				case "UDINT": tc = TypeClass.UDInt; return true;
				case "ULINT": tc = TypeClass.ULInt; return true;
				case "REAL": tc = TypeClass.Real; return true;
				case "LREAL": tc = TypeClass.LReal; return true;
				case "STRING": tc = TypeClass.String; return true;
				case "WSTRING": tc = TypeClass.WString; return true;
				case "TIME": tc = TypeClass.TIME; return true;
				case "LTIME": tc = TypeClass.LTIME; return true;
				case "DATE": tc = TypeClass.DATE; return true;
				case "DATE_AND_TIME":
				case "DT": tc = TypeClass.DATE_AND_TIME; return true;
				case "TIME_OF_DAY":
				case "TOD": tc = TypeClass.TIME_OF_DAY; return true;
				case "CHAR": tc = TypeClass.CHAR; return true;
				case "WCHAR": tc = TypeClass.WCHAR; return true;
				default: tc = TypeClass.None; return false;
			}
		}

		/// <summary>The type of a literal token.</summary>
		public ICompiledType LiteralType(TokenType type, string stText)
		{
			int nHash = stText.IndexOf('#');
			switch (type)
			{
				case TokenType.IntVal:
					if (string.Equals(stText, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(stText, "FALSE", StringComparison.OrdinalIgnoreCase))
					{
						return ParseType("BOOL");
					}
					if (nHash > 0 && char.IsLetter(stText[0]))
					{
						return ParseType(stText.Substring(0, nHash));
					}
					return ParseType("INT");
				case TokenType.RealVal:
					return ParseType(nHash > 0 ? stText.Substring(0, nHash) : "REAL");
				case TokenType.TimeVal:
					return ParseType(stText.StartsWith("L", StringComparison.OrdinalIgnoreCase) ? "LTIME" : "TIME");
				case TokenType.DateVal:
					return ParseType("DATE");
				case TokenType.DTVal:
					return ParseType("DT");
				case TokenType.TODVal:
					return ParseType("TOD");
				case TokenType.StringVal:
					return ParseType(stText.EndsWith("\"") ? "WSTRING" : "STRING");
				default:
					return null;
			}
		}

		/// <summary>The type of an expression text in an object's scope: a name or path, a literal, a call of a function, or the type of its first typed operand.</summary>
		public ICompiledType ExpressionType(Guid objectGuid, string stExpression)
		{
			IdentifierInfo info = ResolvePath(objectGuid, stExpression);
			if (info != null && info.Variable != null)
			{
				return info.Type;
			}
			List<ScannerToken> tokens = new List<ScannerToken>();
			int nPos = 0;
			ScannerToken tok;
			while ((tok = Scanner.ReadToken(stExpression, ref nPos)) != null)
			{
				if (tok.Type != TokenType.Whitespace && tok.Type != TokenType.LineFeed && tok.Type != TokenType.Comment)
				{
					tokens.Add(tok);
				}
			}
			foreach (ScannerToken t in tokens)
			{
				if (t.Type == TokenType.Operator && (t.Text == "=" || t.Text == "<>" || t.Text == "<" || t.Text == ">" || t.Text == "<=" || t.Text == ">="
					|| new[] { "GT", "GE", "EQ", "NE", "LE", "LT" }.Contains(t.Text.ToUpperInvariant())))
				{
					return ParseType("BOOL");
				}
			}
			for (int i = 0; i < tokens.Count; i++)
			{
				ScannerToken t = tokens[i];
				if (t.Type == TokenType.Operator && t.Op == Operator.Conversion)
				{
					Operator opFrom, opTo;
					new Scanner(string.Empty, false, false, false, false).GetConversion(t, out opFrom, out opTo);
					return ParseType(new Scanner(string.Empty, false, false, false, false).GetOperatorText(opTo));
				}
				if (t.Type == TokenType.Identifier)
				{
					bool bCall = i + 1 < tokens.Count && tokens[i + 1].Text == "(";
					if (bCall)
					{
						Signature fun = FindByName(t.Text).FirstOrDefault(s => s.POUType == Operator.Function);
						if (fun != null && fun.ReturnType != null)
						{
							return ParseType(fun.ReturnType);
						}
						continue;
					}
					// a path a.b.c
					StringBuilder sb = new StringBuilder(t.Text);
					int j = i + 1;
					while (j + 1 < tokens.Count && tokens[j].Text == "." && tokens[j + 1].Type == TokenType.Identifier)
					{
						sb.Append('.').Append(tokens[j + 1].Text);
						j += 2;
					}
					IdentifierInfo ii = ResolvePath(objectGuid, sb.ToString());
					if (ii != null && ii.Type != null && ii.Variable != null)
					{
						return ii.Type;
					}
					i = j - 1;
				}
				else
				{
					ICompiledType lit = LiteralType(t.Type, t.Text);
					if (lit != null)
					{
						return lit;
					}
				}
			}
			return null;
		}

		// ---- ILanguageModelManager21 / 25 / 27 ----

		public IPreCompileContext GetPrecompileContext(Guid applicationGuid)
		{
			return _context;
		}

		public IConverterToIEC GetConverterToIEC(bool bTypedLiterals, bool bUpperCase, DisplayMode displayMode)
		{
			return new ConverterToIEC(bTypedLiterals, bUpperCase, displayMode);
		}

		public IScanner CreateScanner(string stText, bool bLineFeeds, bool bWhitespace, bool bComments, bool bPragmas)
		{
			return new Scanner(stText, bLineFeeds, bWhitespace, bComments, bPragmas);
		}

		public ICompileContext GetCompileContext(Guid applicationGuid)
		{
			return _context;
		}

		/// <summary>Libraries come in as declaration texts at once, so none wait in a queue.</summary>
		public int PendingLibrariesInLoadQueue
		{
			get { return 0; }
		}

		public ISignature FindSignature(Guid objectGuid, out IPreCompileContext pcc)
		{
			Signature sig = GetSignature(objectGuid);
			pcc = sig != null ? _context : null;
			return sig;
		}

		public int CalculatePointerSize(Guid applicationGuid)
		{
			return PointerSize;
		}

		public ISignature[] FindSignaturesByName(int nProjectHandle, Guid callingObjectGuid, string stName)
		{
			if (string.IsNullOrWhiteSpace(stName))
			{
				return new ISignature[0];
			}
			// methods, actions and properties of the calling object come first
			List<Signature> result = new List<Signature>();
			foreach (Signature sig in ScopeChain(callingObjectGuid))
			{
				result.AddRange(SubSignatures(sig).Where(s => string.Equals(s.OrgName, stName.Trim(), StringComparison.OrdinalIgnoreCase)));
			}
			result.AddRange(FindByName(stName).Where(s => !result.Contains(s)));
			return result.Cast<ISignature>().ToArray();
		}

		public ISignature[] FindSignaturesByName(int nProjectHandle, Guid applicationGuid, Guid callingObjectGuid, string stName)
		{
			return FindSignaturesByName(nProjectHandle, callingObjectGuid, stName);
		}

		public IVariable2[] GetAllVariables(ISignature2 signature)
		{
			Signature sig = signature as Signature;
			return sig != null ? GetAllVariables(sig) : new IVariable2[0];
		}

		public IVariable2[] GetAllVariables(ISignature2 signature, Guid applicationGuid)
		{
			return GetAllVariables(signature);
		}

		public IParser CreateParser(IScanner scanner)
		{
			return new Parser(scanner, this);
		}

		public IPreCompileContext[] AllPreCompileContexts(bool bIncludeLibraries, bool bOnlyLoaded)
		{
			return new IPreCompileContext[] { _context };
		}

		public ISignature GetBaseSignature(ISignature2 signature)
		{
			return BaseOf(signature as Signature);
		}

		public void ProcessQueuedLibraryPreCompileContexts(bool bWait)
		{
			// no queue: see PendingLibrariesInLoadQueue
		}

		public IVarRef GetFlowVarReference(string stExpression, string stInstancePath, long lPosition)
		{
			VarRef varRef = (VarRef)GetVarReference(ApplicationGuid, stInstancePath, stExpression, 0, Guid.Empty);
			if (varRef != null)
			{
				varRef.PositionValue = lPosition;
			}
			return varRef;
		}

		public IVarRef GetVarReference(Guid applicationGuid, string stInstancePath, string stExpression, int nProjectHandle, Guid objectGuid)
		{
			if (objectGuid == Guid.Empty && !string.IsNullOrEmpty(stInstancePath))
			{
				// the POU of the instance path: its last part that names a signature, or the type of the instance
				Guid scope = Guid.Empty;
				string[] parts = stInstancePath.Split('.');
				for (int i = 0; i < parts.Length; i++)
				{
					Signature sig = FindByName(parts[i]).FirstOrDefault();
					if (sig != null)
					{
						scope = sig.ObjectGuid;
					}
					else if (scope != Guid.Empty)
					{
						IdentifierInfo ii = ResolvePath(scope, parts[i]);
						CompiledType ct = ii != null ? ii.Type as CompiledType : null;
						Signature typeSig = ct != null && ct.SignatureId >= 0 ? GetSignatureById(ct.SignatureId) : null;
						if (typeSig != null)
						{
							scope = typeSig.ObjectGuid;
						}
					}
				}
				objectGuid = scope;
			}
			return MakeVarRef(applicationGuid, objectGuid, stExpression);
		}

		public IVarRef GetVarReference(Guid applicationGuid, string stExpression)
		{
			return MakeVarRef(applicationGuid, Guid.Empty, stExpression);
		}

		IVarRef MakeVarRef(Guid applicationGuid, Guid objectGuid, string stExpression)
		{
			if (string.IsNullOrWhiteSpace(stExpression))
			{
				return null;
			}
			IdentifierInfo info = ResolvePath(objectGuid, stExpression);
			Variable v = info != null ? info.Variable as Variable : null;
			VarRefFlag flags = 0;
			ICompiledType type;
			int nArea = -1;
			long lOffset = -1;
			if (v != null)
			{
				type = info.Type;
				Signature owner = _signatures.FirstOrDefault(s => s.Variables.Contains(v));
				if (owner != null)
				{
					nArea = owner.Id;
					lOffset = owner.Variables.IndexOf(v);
					if (owner.POUType == 0)
					{
						flags |= VarRefFlag.External;
					}
				}
				if (v.HasFlag(VarFlag.VAR_CONSTANT))
				{
					flags |= VarRefFlag.Constant;
				}
			}
			else
			{
				type = ExpressionType(objectGuid, stExpression);
				if (type == null)
				{
					return null;
				}
				flags |= VarRefFlag.Watch_expression;
			}
			if (info != null && info.Variable == null && info.Signature != null && info.Signature.POUType == Operator.Method)
			{
				flags |= VarRefFlag.Method;
			}
			Expression watch = stExpression.Contains('.') || stExpression.Contains('[') ? new Expression(stExpression.Trim(), type) : new VariableExpression(stExpression.Trim(), type);
			watch.Resolver = scope => v;
			object constant = v != null && v.HasFlag(VarFlag.VAR_CONSTANT) ? (object)v.InitialText : null;
			return new VarRef(watch, v != null ? new AbsoluteAddressInfo(nArea, lOffset) : null, applicationGuid, flags, constant);
		}

		public ILanguageModelBuilder CreateLanguageModelBuilder()
		{
			return new LanguageModelBuilder();
		}

		/// <summary>The model is read from the declaration texts handed in with AddDeclaration; a provider's own model is not merged.</summary>
		public void PutLanguageModel(ILanguageModelProvider provider, bool bNotify)
		{
		}

		public bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid)
		{
			return ExcludedFromBuild.Contains(objectGuid);
		}
	}

	public class LanguageModelBuilder : ILanguageModelBuilder
	{
	}

	public class AbsoluteAddressInfo : IAbsoluteAddressInfo
	{
		public AbsoluteAddressInfo(int nArea, long lOffset)
		{
			Area = nArea;
			Offset = lOffset;
		}

		public int Area { get; private set; }

		public long Offset { get; private set; }
	}

	/// <summary>A reference to a variable or watch expression of an application.</summary>
	public class VarRef : IFlowVarRef
	{
		readonly VarRefFlag _flags;

		public VarRef(IExpression watchExpression, object addressInfo, Guid applicationGuid, VarRefFlag flags, object constantValue)
		{
			WatchExpression = watchExpression;
			AddressInfo = addressInfo;
			ApplicationGuid = applicationGuid;
			_flags = flags;
			ConstantValue = constantValue;
			PositionValue = -1;
		}

		public IExpression WatchExpression { get; private set; }

		public object AddressInfo { get; private set; }

		public Guid ApplicationGuid { get; private set; }

		public long PositionValue { get; set; }

		public ISourcePosition Position
		{
			get { return new SourcePosition(PositionValue); }
		}

		public object ConstantValue { get; private set; }

		/// <summary>For a flow reference: whether the code at the position ran in the last cycle (set by the online side).</summary>
		public bool Reached { get; set; }

		public bool GetFlag(VarRefFlag flag)
		{
			return (_flags & flag) != 0;
		}
	}

	/// <summary>Writes values as IEC literals in the chosen display mode.</summary>
	public class ConverterToIEC : IConverterToIEC4
	{
		readonly bool _bTypedLiterals;
		readonly bool _bUpperCase;
		readonly DisplayMode _mode;

		public ConverterToIEC(bool bTypedLiterals, bool bUpperCase, DisplayMode mode)
		{
			_bTypedLiterals = bTypedLiterals;
			_bUpperCase = bUpperCase;
			_mode = mode;
		}

		public string GetLiteralText(object value, TypeClass typeClass)
		{
			if (value == null)
			{
				return string.Empty;
			}
			switch (typeClass)
			{
				case TypeClass.Bool:
				case TypeClass.Bit:
					bool b = value is bool ? (bool)value : Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
					string stBool = b ? "TRUE" : "FALSE";
					return _bUpperCase ? stBool : stBool.ToLowerInvariant();
				case TypeClass.Real:
				case TypeClass.LReal:
					return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
				case TypeClass.String:
					return "'" + value + "'";
				case TypeClass.WString:
					return "\"" + value + "\"";
				case TypeClass.TIME:
				case TypeClass.LTIME:
					TimeSpan ts = value is TimeSpan ? (TimeSpan)value : TimeSpan.FromMilliseconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
					return (typeClass == TypeClass.LTIME ? "LTIME#" : "T#") + TimeText(ts);
				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.LWord:
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.LInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.ULInt:
				case TypeClass.Enum:
					return IntegerText(value);
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		public string GetLiteralTextForEnum(object value, TypeClass baseTypeClass)
		{
			return GetLiteralText(value, baseTypeClass);
		}

		string IntegerText(object value)
		{
			if (value is string)
			{
				return (string)value;
			}
			decimal d = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			if (_mode == DisplayMode.Decimal || d < 0)
			{
				return d.ToString(CultureInfo.InvariantCulture);
			}
			ulong u = (ulong)d;
			if (_mode == DisplayMode.Hexadecimal)
			{
				return "16#" + u.ToString("X", CultureInfo.InvariantCulture);
			}
			return "2#" + Convert.ToString((long)u, 2);
		}

		static string TimeText(TimeSpan ts)
		{
			StringBuilder sb = new StringBuilder();
			if (ts.Days > 0)
			{
				sb.Append(ts.Days).Append('d');
			}
			if (ts.Hours > 0)
			{
				sb.Append(ts.Hours).Append('h');
			}
			if (ts.Minutes > 0)
			{
				sb.Append(ts.Minutes).Append('m');
			}
			if (ts.Seconds > 0)
			{
				sb.Append(ts.Seconds).Append('s');
			}
			if (ts.Milliseconds > 0 || sb.Length == 0)
			{
				sb.Append(ts.Milliseconds).Append("ms");
			}
			return sb.ToString();
		}
	}

	/// <summary>The compiler version of the project; raises CompilerVersionChanged when the host sets another.</summary>
	public class CompilerVersionManager : ICompilerVersionManager6
	{
		Version _version;

		/// <summary>A project whose compiler version is not set yet (every GreaterEq check is false).</summary>
		public CompilerVersionManager() : this(null)
		{
		}

		public CompilerVersionManager(Version version)
		{
			_version = version;
		}

		public Version CompilerVersion
		{
			get { return _version; }
			set
			{
				Version old = _version;
				_version = value;
				if (old != value && CompilerVersionChanged != null)
				{
					CompilerVersionChanged(this, new CompilerVersionChangedEventArgs(old, value));
				}
			}
		}

		public bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nBuild, int nRevision)
		{
			return _version != null && _version >= new Version(nMajor, nMinor, nBuild, nRevision);
		}

		public event CompilerVersionChangedEventHandler CompilerVersionChanged;
	}

	public class LStringBuilder
	{
		readonly StringBuilder _sb = new StringBuilder();

		public LStringBuilder Append(string s)
		{
			_sb.Append(s);
			return this;
		}

		public override string ToString()
		{
			return _sb.ToString();
		}
	}

	public static class AuthFile
	{
		public static void WriteAllText(string stPath, string stText)
		{
			System.IO.File.WriteAllText(stPath, stText);
		}
	}
}
