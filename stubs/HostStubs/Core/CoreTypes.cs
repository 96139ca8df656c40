// Stand-in for the host's core types: flags and enums, language model base interfaces that live in the
// core namespace, project structure changes, selection ranges, memory streams and storage attributes.
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core
{
	[Flags]
	public enum DockingPosition
	{
		None = 0,
		Left = 1,
		Right = 2,
		Top = 4,
		Bottom = 8,
		Float = 16,
		Document = 32,
		All = Left | Right | Top | Bottom | Float | Document
	}

	/// <summary>
	/// What is selected after an FBD network was inserted: the network or the new element (the
	/// stored option value, the index on the options page; same values as Options.AIS).
	/// </summary>
	public enum AfterInsertionSelectFBD
	{
		Network,
		NextElement
	}

	public enum AfterInsertionSelectLD
	{
		Network,
		NextElement
	}

	public enum AfterInsertionSelectIL
	{
		Line,
		NextElement
	}

	[Flags]
	public enum CategoryFlags
	{
		None = 0,
		InstantiablesOnly = 1,
		CategoryExtendsBoxFlags = 2,
		NoConstants = 4,
		Namespaces = 8,
		Addresses = 16,
		CategoryIsHidden = 32,
		CategoryFilterJumpToThisCategory = 64,
		CategoryAllowWithNamespace = 128
	}

	[Flags]
	public enum CheckingOptions
	{
		NONE = 0,
		NO_SIDEEFFECTING = 1
	}

	[Flags]
	public enum FindSubelementsFlags
	{
		None = 0,
		ResolveAlias = 1
	}

	[Flags]
	public enum IdentifierInfoFlags
	{
		None = 0,
		Variable = 1,
		Signature = 2
	}

	[Flags]
	public enum ItemFlags
	{
		None = 0,
		IF_IS_GVL = 1,
		IF_USE_GVL_PREFIX = 2
	}

	/// <summary>Names of compiler attributes of variables.</summary>
	public static class CompileAttributes
	{
		public const string ATTRIBUTE_PROPERTY = "property";
		public const string ATTRIBUTE_TRANSITION = "transition";
		public const string ATTRIBUTE_HIDE = "hide";
	}

	/// <summary>Events of identifiers that are resolved later (filled by FindSubelements).</summary>
	public class LateResolvingEvents
	{
	}

	public interface IArrayType
	{
		ICompiledType Base { get; }
	}

	public interface IPointerType
	{
		ICompiledType Base { get; }
	}

	public interface IUserdefType2
	{
		IExpression NameExpression { get; }
	}

	public interface ILiteralExpression
	{
	}

	public interface IGlobalScopeExpression
	{
	}

	public interface IPrecompileContext
	{
		IIdentifierInfo[] FindSubelements(Guid objectGuid, string stAccessPath, FindSubelementsFlags flags, out LateResolvingEvents lateResolvingEvents);

		IIdentifierInfo[] FindSubelements(Guid objectGuid, string stAccessPath, FindSubelementsFlags flags, out bool bLateResolving);
	}

	public interface IPrecompileScope
	{
		bool FindDeclaration(string stName, out IVariable variable, out ISignature signature, out IPrecompileScope scope);
	}

	public interface IPrecompileScope5 : IPrecompileScope
	{
	}

	public interface IGenericInterfaceExtensionProvider
	{
	}

	/// <summary>A node of the project structure.</summary>
	public interface IPSNode
	{
		Type[] EmbeddedObjectTypes { get; }
	}

	public interface IPSChange
	{
		PELTELOR.ElreVia.ActionObject.PSChangeAction Action { get; }

		IPSNode AffectedNode { get; }
	}

	public class PSChangedEventArgs : EventArgs
	{
		public PSChangedEventArgs(IPSChange[] changes)
		{
			Changes = changes;
		}

		public IPSChange[] Changes { get; private set; }
	}

	/// <summary>A range in an object: start position (see PositionHelper) and length.</summary>
	public class SourceRange
	{
		public SourceRange(long nPosition, int nLength)
		{
			Position = nPosition;
			Length = nLength;
		}

		public long Position { get; private set; }

		public int Length { get; private set; }
	}

	/// <summary>A memory stream (the host's keeps large contents in chunks).</summary>
	public class ChunkedMemoryStream : MemoryStream
	{
		public ChunkedMemoryStream()
		{
		}

		public ChunkedMemoryStream(byte[] buffer, int nIndex, int nCount)
			: base(buffer, nIndex, nCount)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class StorageVersionAttribute : Attribute
	{
		public StorageVersionAttribute(string stVersion)
		{
			Version = new Version(stVersion);
		}

		public Version Version { get; private set; }
	}
}
