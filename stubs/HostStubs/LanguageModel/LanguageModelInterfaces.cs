// Stand-in for the host's language model (Core.LanguageModel): the interfaces of signatures, variables, types, scanner, parser and manager.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	public delegate bool AcceptSignatureEventHandler(IPreCompileContext pcc, ISignature signature);

	public delegate bool AcceptSubSignatureEventHandler(IPreCompileContext pcc, ISignature signature, ISignature signSub);

	public delegate bool AcceptVariableEventHandler(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent);

	public delegate bool AcceptOperatorEventHandler(Operator op, string stOperator);

	public delegate void CompilerVersionChangedEventHandler(object sender, CompilerVersionChangedEventArgs args);

	public class CompilerVersionChangedEventArgs : EventArgs
	{
		public CompilerVersionChangedEventArgs(Version oldVersion, Version newVersion)
		{
			OldVersion = oldVersion;
			NewVersion = newVersion;
		}

		public Version OldVersion { get; private set; }

		public Version NewVersion { get; private set; }
	}

	// ---- manager ----

	public interface ILanguageModelManager21
	{
		IPreCompileContext GetPrecompileContext(Guid applicationGuid);

		IConverterToIEC GetConverterToIEC(bool bTypedLiterals, bool bUpperCase, DisplayMode displayMode);

		IScanner CreateScanner(string stText, bool bLineFeeds, bool bWhitespace, bool bComments, bool bPragmas);

		ICompileContext GetCompileContext(Guid applicationGuid);

		int PendingLibrariesInLoadQueue { get; }

		ISignature FindSignature(Guid objectGuid, out IPreCompileContext pcc);
	}

	public interface ILanguageModelManager25 : ILanguageModelManager21
	{
		int CalculatePointerSize(Guid applicationGuid);
	}

	public interface ILanguageModelManager27 : ILanguageModelManager25
	{
		ISignature[] FindSignaturesByName(int nProjectHandle, Guid callingObjectGuid, string stName);

		ISignature[] FindSignaturesByName(int nProjectHandle, Guid applicationGuid, Guid callingObjectGuid, string stName);

		IVariable2[] GetAllVariables(ISignature2 signature);

		IVariable2[] GetAllVariables(ISignature2 signature, Guid applicationGuid);

		IParser CreateParser(IScanner scanner);

		IPreCompileContext[] AllPreCompileContexts(bool bIncludeLibraries, bool bOnlyLoaded);

		ISignature GetBaseSignature(ISignature2 signature);

		void ProcessQueuedLibraryPreCompileContexts(bool bWait);

		IVarRef GetFlowVarReference(string stExpression, string stInstancePath, long lPosition);

		IVarRef GetVarReference(Guid applicationGuid, string stInstancePath, string stExpression, int nProjectHandle, Guid objectGuid);

		IVarRef GetVarReference(Guid applicationGuid, string stExpression);

		ILanguageModelBuilder CreateLanguageModelBuilder();

		void PutLanguageModel(ILanguageModelProvider provider, bool bNotify);

		bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid);
	}

	public interface ICompilerVersionManager6
	{
		bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nBuild, int nRevision);

		event CompilerVersionChangedEventHandler CompilerVersionChanged;
	}

	public interface ILanguageModelBuilder
	{
	}

	public interface ILanguageModelProvider
	{
	}

	public interface ILanguageModelSnippetProvider
	{
		string GetDeclarationSnippet();

		string GetImplementationSnippet();
	}

	public interface IStructuredLanguageModelSnippetProvider
	{
		ISequenceStatement GetStructuredDeclarationSnippet(ILanguageModelBuilder builder, out Operator declarationsOperator, out string stDateAndTimeFormat);

		ISequenceStatement GetStructuredImplementationSnippet(ILanguageModelBuilder builder);
	}

	// ---- precompile contexts ----

	public interface IPreCompileContext : PELTELOR.ElreVia.Core.IPrecompileContext
	{
		Guid ApplicationGuid { get; }

		string LibraryPath { get; }

		IIdentifierInfo[] GetIdentifierInfo(Guid objectGuid, string stExpression);

		PELTELOR.ElreVia.Core.IPrecompileScope CreatePrecompileScope(Guid objectGuid);

		ISignature GetSignature(Guid objectGuid);

		ISignature[] FindSignature(string stName);
	}

	public interface IPreCompileContext4 : IPreCompileContext
	{
		IDeclarationInfo[] ParseForUnknownIdentifiers(string stSnippet, string stPOUName, string stDefaultType);

		IReferencedLibrary[] ReferencedLibraries { get; }
	}

	public interface IPreCompileContext12 : IPreCompileContext4
	{
		object LibraryTable { get; }
	}

	/// <summary>A library that a precompile context references (its identification and namespace).</summary>
	public interface IReferencedLibrary
	{
		string Identification { get; }

		string Namespace { get; }
	}

	public interface ILibraryTable3
	{
		bool GetQualifiedOnly(IPreCompileContext pcc, string stLibraryPath);

		string GetNamespaceOfLibrary(string stLibraryPath, IPreCompileContext pcc);
	}

	public interface ICompileContext
	{
		IScope CreateGlobalIScope();
	}

	public interface IScope
	{
		ISignature this[int nSignatureId] { get; }
	}

	public interface IIdentifierInfo
	{
		string Name { get; }

		ICompiledType Type { get; }

		string Comment { get; }

		IVariable Variable { get; }

		ISignature Signature { get; }

		PELTELOR.ElreVia.Core.IdentifierInfoFlags Flags { get; }
	}

	public interface IDeclarationInfo
	{
		string Name { get; }

		ICompiledType DerivedType { get; }
	}

	// ---- signatures and variables ----

	public interface ISignature
	{
		string Name { get; }

		Guid ObjectGuid { get; }

		Guid ParentObjectGuid { get; }

		Operator POUType { get; }

		string LibraryPath { get; }

		bool HasAttribute(string stAttribute);

		string GetAttributeValue(string stAttribute);

		bool GetFlag(SignatureFlag flag);
	}

	public interface ISignature2 : ISignature
	{
		IVariable[] AllInputs { get; }

		IVariable[] Outputs { get; }
	}

	public interface IVariable
	{
		string OrgName { get; }

		ICompiledType Type { get; }

		ICompiledType OriginalType { get; }

		IExpression Initial { get; }

		IExpression Address { get; }

		bool GetFlag(VarFlag flag);

		bool HasFlag(VarFlag flag);

		bool HasAttribute(string stAttribute);

		string GetAttributeValue(string stAttribute);
	}

	public interface IVariable2 : IVariable
	{
		string Name { get; }
	}

	/// <summary>Names and types of a box's pins (the network model keeps one for inputs and one for outputs).</summary>
	public interface IParamList
	{
		string[] Names { get; }

		string[] Types { get; }

		void SetType(string stName, string stType);

		void AppendParam(string stName, string stType);

		void InsertParam(int nIndex, string stName, string stType);

		void RemoveParam(int nIndex);
	}

	public interface IFlags3
	{
		bool Extensible { get; set; }
	}

	// ---- types ----

	public interface IType
	{
		TypeClass Class { get; }
	}

	public interface ICompiledType : IType
	{
		ICompiledType BaseType { get; }

		ICompiledType DeRefType { get; }
	}

	public interface ICompiledType2 : ICompiledType
	{
		bool IsEqual(ICompiledType type);
	}

	public interface IUserdefType : ICompiledType2
	{
		int SignatureId { get; }
	}

	public interface ISafetyType
	{
	}

	// ---- scanner ----

	public interface IToken
	{
		TokenType Type { get; }
	}

	public interface IScanner
	{
		TokenType GetNext(out IToken token);

		string GetTokenText(IToken token);

		Operator GetOperator(IToken token);

		void GetConversion(IToken token, out Operator opFrom, out Operator opTo);

		string GetOperatorText(Operator op);

		string[] GetConversionOperators();

		bool AllowMultipleUnderlines { get; set; }

		void SetPosition(IToken token);

		string GetComment(IToken token);
	}

	public interface ILineScanner
	{
		ILineScannerContext ScanLine(IScanner scanner, string stLine, ILineScannerContext context, bool bWithWhitespace, out ILineScannerToken[] tokens);
	}

	public interface ILineScannerContext
	{
	}

	public interface ILineScannerToken
	{
		TokenType Type { get; }

		int LineOffset { get; }

		int Length { get; }
	}

	// ---- parser, statements and expressions ----

	public interface IParser
	{
		ISequenceStatement ParseStatement();

		ICompiledType ParseTypeDeclaration();
	}

	public interface IParser2 : IParser
	{
		IExpression ParseExpression();
	}

	public interface IParser3 : IParser2
	{
		IStatement ParseVariableDeclarationList();
	}

	/// <summary>A position in the source text.</summary>
	public interface ISourcePosition
	{
		long Position { get; }
	}

	public interface IStatement
	{
		ISourcePosition Position { get; }
	}

	public interface ISequenceStatement : IStatement
	{
		IStatement[] Statements { get; }
	}

	public interface IExpressionStatement : IStatement
	{
		IExpression Expr { get; }
	}

	public interface IVariableDeclarationStatement : IStatement
	{
		IType DeclaredType { get; }

		IExpression[] VariableNames { get; }
	}

	public interface IExpression
	{
		ICompiledType Type { get; }
	}

	public interface IExpression3 : IExpression
	{
		IVariable GetVariable(IScope scope);
	}

	public interface IVariableExpression : IExpression
	{
		string Name { get; }
	}

	public interface ICompoAccessExpression : IExpression
	{
		IExpression Left { get; }

		IExpression Right { get; }
	}

	public interface IIndexAccessExpression : IExpression
	{
		IExpression[] Accesses { get; }
	}

	public interface IAssignmentExpression : IExpression
	{
		IExpression RValue { get; }
	}

	public interface IAddressExpression : IExpression
	{
	}

	// ---- online references ----

	public interface IVarRef
	{
		IExpression WatchExpression { get; }

		object AddressInfo { get; }

		Guid ApplicationGuid { get; }

		ISourcePosition Position { get; }

		object ConstantValue { get; }

		bool GetFlag(VarRefFlag flag);
	}

	public interface IFlowVarRef : IVarRef
	{
		bool Reached { get; }
	}

	public interface IAbsoluteAddressInfo
	{
		int Area { get; }

		long Offset { get; }
	}

	public interface IComplexAddressInfo
	{
	}

	public interface IStackRelativeAddressInfo
	{
	}

	public interface IConverterToIEC
	{
		string GetLiteralText(object value, TypeClass typeClass);
	}

	public interface IConverterToIEC4 : IConverterToIEC
	{
		string GetLiteralTextForEnum(object value, TypeClass baseTypeClass);
	}

	// ---- attributes (the plug-in implements these) ----

	public interface IAttribute
	{
		string Name { get; }
	}

	public interface ICheckedAttribute : IAttribute
	{
		string Description { get; }

		Version RequiredCompilerVersion { get; }

		AttributeScope Scope { get; }

		bool CheckValue(string value, AttributeScope scope, ISignature signature, IVariable variable, out string error);
	}

	public interface IAttributeProvider
	{
		IEnumerable<IAttribute> ProvidedAttributes { get; }
	}
}
