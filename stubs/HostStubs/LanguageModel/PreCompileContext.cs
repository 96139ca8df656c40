// Stand-in for the host's language model (Core.LanguageModel): the precompile context that answers name lookups from the declarations.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>The precompile context of the application: identifier infos, signatures, sub-elements, unknown identifiers.</summary>
	public class PreCompileContext : IPreCompileContext12, ICompileContext, IScope, ILibraryTable3
	{
		readonly LanguageModelManager _mgr;

		public PreCompileContext(LanguageModelManager mgr)
		{
			_mgr = mgr;
		}

		public Guid ApplicationGuid
		{
			get { return _mgr.ApplicationGuid; }
		}

		/// <summary>The application's context belongs to no library.</summary>
		public string LibraryPath
		{
			get { return null; }
		}

		public IIdentifierInfo[] GetIdentifierInfo(Guid objectGuid, string stExpression)
		{
			IdentifierInfo info = _mgr.ResolvePath(objectGuid, stExpression);
			return info != null ? new IIdentifierInfo[] { info } : new IIdentifierInfo[0];
		}

		public PELTELOR.ElreVia.Core.IPrecompileScope CreatePrecompileScope(Guid objectGuid)
		{
			return new PrecompileScope(_mgr, objectGuid);
		}

		public ISignature GetSignature(Guid objectGuid)
		{
			return _mgr.GetSignature(objectGuid);
		}

		public ISignature[] FindSignature(string stName)
		{
			return _mgr.FindByName(stName).Cast<ISignature>().ToArray();
		}

		/// <summary>What can follow the access path ("" or "fb." or "fb"): the visible names, or the members of what the path names.</summary>
		public IIdentifierInfo[] FindSubelements(Guid objectGuid, string stAccessPath, PELTELOR.ElreVia.Core.FindSubelementsFlags flags, out PELTELOR.ElreVia.Core.LateResolvingEvents events)
		{
			events = null;
			return Subelements(objectGuid, stAccessPath);
		}

		public IIdentifierInfo[] FindSubelements(Guid objectGuid, string stAccessPath, PELTELOR.ElreVia.Core.FindSubelementsFlags flags, out bool bResolved)
		{
			IIdentifierInfo[] result = Subelements(objectGuid, stAccessPath);
			bResolved = result != null;
			return result;
		}

		IIdentifierInfo[] Subelements(Guid objectGuid, string stAccessPath)
		{
			string stPath = (stAccessPath ?? string.Empty).Trim().TrimEnd('.');
			if (stPath.Length == 0)
			{
				return _mgr.VisibleIn(objectGuid).Cast<IIdentifierInfo>().ToArray();
			}
			IdentifierInfo info = _mgr.ResolvePath(objectGuid, stPath);
			if (info == null)
			{
				return null;
			}
			Signature owner = null;
			if (info.Signature is Signature && info.Variable == null)
			{
				owner = (Signature)info.Signature;
			}
			else
			{
				CompiledType ct = info.Type != null ? info.Type.DeRefType as CompiledType : null;
				if (ct != null && ct.SignatureId >= 0)
				{
					owner = _mgr.GetSignatureById(ct.SignatureId);
				}
			}
			return owner != null ? _mgr.MembersOf(owner).Cast<IIdentifierInfo>().ToArray() : new IIdentifierInfo[0];
		}

		/// <summary>
		/// Parses a snippet such as "x := a + b" or "y := ADD(a, 5)" and returns the names that are
		/// declared nowhere, each with the type it gets from the other side of the assignment
		/// (or from stDefaultType, or BOOL).
		/// </summary>
		public IDeclarationInfo[] ParseForUnknownIdentifiers(string stSnippet, string stPOUName, string stDefaultType)
		{
			List<IDeclarationInfo> result = new List<IDeclarationInfo>();
			if (string.IsNullOrWhiteSpace(stSnippet))
			{
				return result.ToArray();
			}
			Signature pou = _mgr.FindByName(stPOUName).FirstOrDefault()
				?? _mgr.Signatures.FirstOrDefault(x => string.Equals(x.OrgName, stPOUName, StringComparison.OrdinalIgnoreCase));
			Guid scope = pou != null ? pou.ObjectGuid : Guid.Empty;
			string stLeft = null;
			string stRight = stSnippet.Trim().TrimEnd(';');
			int nAssign = stRight.IndexOf(":=", StringComparison.Ordinal);
			if (nAssign > 0)
			{
				stLeft = stRight.Substring(0, nAssign).Trim();
				stRight = stRight.Substring(nAssign + 2).Trim();
			}
			ICompiledType leftType = stLeft != null ? _mgr.ExpressionType(scope, stLeft) : null;
			ICompiledType rightType = _mgr.ExpressionType(scope, stRight);
			ICompiledType defaultType = _mgr.ParseType(string.IsNullOrWhiteSpace(stDefaultType) ? "BOOL" : stDefaultType);
			if (stLeft != null)
			{
				AddUnknown(result, scope, stLeft, rightType ?? defaultType);
			}
			AddUnknown(result, scope, stRight, leftType ?? rightType ?? defaultType);
			return result.ToArray();
		}

		void AddUnknown(List<IDeclarationInfo> result, Guid scope, string stText, ICompiledType type)
		{
			List<ScannerToken> tokens = new List<ScannerToken>();
			int nPos = 0;
			ScannerToken tok;
			while ((tok = Scanner.ReadToken(stText, ref nPos)) != null)
			{
				if (tok.Type != TokenType.Whitespace && tok.Type != TokenType.LineFeed && tok.Type != TokenType.Comment)
				{
					tokens.Add(tok);
				}
			}
			for (int i = 0; i < tokens.Count; i++)
			{
				ScannerToken t = tokens[i];
				bool bAfterDot = i > 0 && tokens[i - 1].Text == ".";
				bool bCall = i + 1 < tokens.Count && tokens[i + 1].Text == "(";
				bool bParamName = i + 1 < tokens.Count && (tokens[i + 1].Text == ":=" || tokens[i + 1].Text == "=>") && i > 0 && (tokens[i - 1].Text == "(" || tokens[i - 1].Text == ",");
				if (t.Type != TokenType.Identifier || bAfterDot || bCall || bParamName || t.Text.StartsWith("%"))
				{
					continue;
				}
				Variable v;
				Signature declSig, sig;
				if (_mgr.ResolveName(scope, t.Text, out v, out declSig, out sig))
				{
					continue;
				}
				if (!result.Any(r => string.Equals(r.Name, t.Text, StringComparison.OrdinalIgnoreCase)))
				{
					result.Add(new DeclarationInfo(t.Text, type));
				}
			}
		}

		public IReferencedLibrary[] ReferencedLibraries
		{
			get
			{
				return _mgr.Signatures.Where(s => !string.IsNullOrEmpty(s.LibraryPath)).Select(s => s.LibraryPath)
					.Distinct(StringComparer.OrdinalIgnoreCase).Select(p => (IReferencedLibrary)new ReferencedLibrary(p, p)).ToArray();
			}
		}

		public object LibraryTable
		{
			get { return this; }
		}

		// ---- ILibraryTable3: a library's namespace is its library path; access needs no qualification ----

		public bool GetQualifiedOnly(IPreCompileContext pcc, string stLibraryPath)
		{
			return false;
		}

		public string GetNamespaceOfLibrary(string stLibraryPath, IPreCompileContext pcc)
		{
			return ReferencedLibraries.Where(l => string.Equals(l.Identification, stLibraryPath, StringComparison.OrdinalIgnoreCase)).Select(l => l.Namespace).FirstOrDefault();
		}

		// ---- ICompileContext / IScope ----

		public IScope CreateGlobalIScope()
		{
			return this;
		}

		public ISignature this[int nSignatureId]
		{
			get { return _mgr.GetSignatureById(nSignatureId); }
		}
	}

	public class ReferencedLibrary : IReferencedLibrary
	{
		public ReferencedLibrary(string stIdentification, string stNamespace)
		{
			Identification = stIdentification;
			Namespace = stNamespace;
		}

		public string Identification { get; private set; }

		public string Namespace { get; private set; }
	}

	/// <summary>The names visible in one object.</summary>
	public class PrecompileScope : PELTELOR.ElreVia.Core.IPrecompileScope5
	{
		readonly LanguageModelManager _mgr;
		readonly Guid _objectGuid;

		public PrecompileScope(LanguageModelManager mgr, Guid objectGuid)
		{
			_mgr = mgr;
			_objectGuid = objectGuid;
		}

		public bool FindDeclaration(string stName, out IVariable variable, out ISignature signature, out PELTELOR.ElreVia.Core.IPrecompileScope scope)
		{
			Variable v;
			Signature declSig, sig;
			bool bFound = _mgr.ResolveName(_objectGuid, stName, out v, out declSig, out sig);
			variable = v;
			signature = v != null ? declSig : sig;
			scope = bFound ? this : null;
			return bFound;
		}
	}
}
