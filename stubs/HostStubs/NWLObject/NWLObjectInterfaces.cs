// Stand-in for the host's network object model (NWLObject): the interfaces of the implementation object, networks, box trees, operands, IL lines and their helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.STObject;

namespace PELTELOR.ElreVia.NWLObject
{
	#region Items

	/// <summary>An element of a network implementation; ids are unique within one implementation object.</summary>
	public interface INWLItem
	{
		long Id { get; set; }
	}

	public interface IModification
	{
		bool Added { get; set; }
		bool Deleted { get; set; }
		bool Changed { get; set; }
		bool Accepted { get; set; }
		bool DeletedAfter { get; set; }
		bool DeletedBefore { get; set; }
	}

	public interface IModification2 : IModification
	{
		bool Inserted { get; set; }
	}

	public interface ISafetyNWLItem
	{
		bool Safe { get; set; }
	}

	public interface IFlags2 : IFlags
	{
		bool Negation2 { get; set; }
		bool Reset { get; set; }
		bool Set2 { get; set; }
		FlagsModifier Modifier { get; set; }
		void CopyFrom(IFlags source);
	}

	public interface IOperand : INWLItem
	{
		string OperandExpr { get; set; }
		string Type { get; set; }
		string Comment { get; set; }
		string Address { get; set; }
		string SymbolComment { get; set; }
		IFlags Flags { get; }
	}

	public interface IOperand2
	{
		bool IsLValue { get; set; }
		bool Boolean { get; set; }
	}

	public interface IOperand4
	{
		bool IsInstance { get; set; }
	}

	public interface IOperand5 : IOperand
	{
		string TheAddress { get; set; }
		string TheSymbolComment { get; set; }
	}

	public interface IILStatement : INWLItem
	{
		string Operator { get; set; }
		IOperand Operand { get; set; }
		string PreFix { get; set; }
		string PostFix { get; set; }
	}

	public interface ISTSnippet : INWLItem
	{
		ISTImplementationObject Snippet { get; }
		void Initialize();
	}

	#endregion

	#region Box trees

	public interface IBoxTreeVisitor
	{
		void VisitOperand(IBoxTreeOperand ibto);
		void VisitBox(IBoxTreeBox ibtb);
		void VisitAssign(IBoxTreeAssign ibta);
	}

	public interface IBoxTreeVisitor2 : IBoxTreeVisitor
	{
		void Visit(IBoxTreeTerminator ibtt);
		void Visit(IBoxTreeParallel ibtp);
	}

	public interface IBoxTreeVisitor3 : IBoxTreeVisitor2
	{
		void VisitDemux(IBoxTreeDemux ibtdm);
	}

	public interface IBoxTreeVisitor4 : IBoxTreeVisitor3
	{
		void VisitMux(IBoxTreeMux ibtm);
	}

	public interface IBoxTree : INWLItem
	{
		IFlags Flags { get; }
		bool IsOperand();
		void SetInputTree(int nIndex, IBoxTree ibt);
		void Visit(IBoxTreeVisitor visitor);
		void ClearID();
	}

	public interface IBoxTree2
	{
		string GetLanguageModelSnippet(INWLImplementationObject implObj);
	}

	public interface IBoxTreeTerminator : IBoxTree
	{
		IBoxTree Input { get; }
	}

	public interface IBoxTreeOperand : IBoxTree
	{
		IOperand Operand { get; set; }
	}

	public interface IBoxTreeDemux : IBoxTree
	{
		IBoxTree Input { get; }
		int VarId { get; set; }
	}

	public interface IBoxTreeMux : IBoxTree
	{
	}

	/// <summary>The output operands of a box or an assignment.</summary>
	public interface IBoxTreeOutputs
	{
		IOperand[] List { get; }
		void AppendOutputItem(IOperand iop);
		void InsertOutputItem(int nIndex, IOperand iop);
		void RemoveOutputItem(int nIndex);
	}

	/// <summary>A read-only view of output operands (made from the list of an IBoxTreeOutputs).</summary>
	public sealed class IBoxTreeOutput : IEnumerable<IOperand>
	{
		private readonly IOperand[] _operands;

		public IBoxTreeOutput(IOperand[] operands)
		{
			_operands = operands ?? new IOperand[0];
		}

		public static implicit operator IBoxTreeOutput(IOperand[] operands)
		{
			return new IBoxTreeOutput(operands);
		}

		public int Length
		{
			get { return _operands.Length; }
		}

		public IOperand this[int nIndex]
		{
			get { return _operands[nIndex]; }
		}

		public IEnumerator<IOperand> GetEnumerator()
		{
			return ((IEnumerable<IOperand>)_operands).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _operands.GetEnumerator();
		}
	}

	public interface IBoxTreeAssign : IBoxTree
	{
		IBoxTree RValue { get; set; }
		IBoxTreeOutputs Outputs { get; }
	}

	public interface IBoxTreeParallel : IBoxTree
	{
		IBoxTree Input { get; }
		IBoxTree[] Trees { get; }
		OperationMode Mode { get; set; }
		IBoxTree GetTree(int nIndex);
		void Set(int nIndex, IBoxTree ibt);
		void Append(IBoxTree ibt);
		void Remove(int nIndex);
	}

	public interface IBoxTreeBox : IBoxTree
	{
		string BoxType { get; set; }
		Operator CallType { get; set; }
		IOperand Instance { get; }
		IBoxTree[] InputItemList { get; }
		IBoxTreeOutputs Outputs { get; }
		IParamList InputParams { get; }
		IParamList OutputParams { get; }
		void AppendInputItem(IBoxTree ibt);
		void InsertInputItem(int nIndex, IBoxTree ibt);
		void RemoveInputItem(int nIndex);
	}

	public interface IBoxTreeBox2 : IBoxTreeBox
	{
		int MinInputPinCount { get; set; }
		int MaxInputPinCount { get; set; }
	}

	public interface IBoxTreeBox3 : IBoxTreeBox2
	{
		Image Image { get; set; }
	}

	public interface IBoxTreeBox4 : IBoxTreeBox3
	{
		bool Ordinary { get; set; }
	}

	public interface IBoxTreeBox5 : IBoxTreeBox4
	{
		bool? En { get; set; }
		bool? Eno { get; set; }
	}

	public interface IBoxTreeBox6 : IBoxTreeBox5
	{
		IFlags2[] InputFlags { get; }
		void SetInputFlag(int nIndex, IFlags2 flags);
		void ReplaceInput(int nIndex, IBoxTree ibt);
	}

	public interface IBoxTreeBox7 : IBoxTreeBox6
	{
		int? MainInputIndex { get; set; }
		ISTSnippet STSnippet { get; set; }
	}

	public interface IBoxTreeBox8 : IBoxTreeBox7
	{
		bool ContainsExtensibleInputs { get; set; }
		bool ProvidesSTSnippet { get; set; }
	}

	#endregion

	#region Networks

	public interface INetwork : INWLItem
	{
		string Title { get; set; }
		string Label { get; set; }
		string Comment { get; set; }
		bool OutCommented { get; set; }
		int NetworkItemCount { get; }
		IBoxTree GetTree(int nIndex);
		void SetTree(int nIndex, IBoxTree ibt);
		void AppendTree(IBoxTree ibt);
		void InsertTree(int nIndex, IBoxTree ibt);
		void RemoveNetworkItem(int nIndex);
		IOperand GetSplitPoint(int nIndex);
		void AppendSplitPoint(IOperand iop);
		void InsertSplitPoint(int nIndex, IOperand iop);
		INWLItem GetItemById(long lId);
		long[] GetIdSetByCodeOffset(short nOffset);
		long[] GetIdSetByCodeOffset(INWLItem item, short nOffset);
		void SetStatement(ISequenceStatement statement, Guid objectGuid);
	}

	public interface INetwork2
	{
		INWLImplementationObject ImplObj { get; }
	}

	public interface INetwork3 : INetwork
	{
	}

	public interface INetworkWithIL : INetwork
	{
		bool ILValid { get; set; }
		bool FBDValid { get; set; }
		bool ILActive { get; set; }
		int ILLineCount { get; }
		IILStatement GetILLine(int nIndex);
		void AppendILLine(IILStatement stmt);
		void InsertILLine(int nIndex, IILStatement stmt);
		void RemoveILLine(int nIndex);
		void ActivateIL(Guid objectGuid);
		void ActivateFBD(Guid objectGuid);
	}

	public interface INWLImplementationObject
	{
		event NetworkEventHandler Changed;
		IObject OwnerObject { get; set; }
		INetwork[] NetworkList { get; }
		string DefaultViewMode { get; set; }
		INetwork GetNetwork(int nIndex);
		void AppendNetwork(INetwork inw);
		void InsertNetwork(int nIndex, INetwork inw);
		void RemoveNetwork(int nIndex);
		void ReplaceNetwork(int nIndex, INetwork inw);
		int GetNextBranchCounter();
		string GetPositionText(long nPosition);
	}

	public interface INWLImplementationObjectProvider
	{
		INWLImplementationObject GetNWLImplementationObject(IObject obj);
	}

	public interface INWLEditorView
	{
	}

	#endregion

	#region Services

	public interface INWLElementExplorer
	{
		void Find(long lId, INetwork inw);
		INWLItem Parent { get; }
		int IndexInParent { get; }
		INWLItem ParentParent { get; }
		int IndexInParentParent { get; }
	}

	public interface ISnippet3
	{
		string GetSnippet(IBoxTree ibt, bool bPositions, bool bBreakpoints, bool bNoRValue, bool bNoOutputs, bool bNoFlags);
		string GetSnippetIL(INetworkWithIL inw, bool bPositions, bool bBreakpoints);
	}

	public interface ISnippet5
	{
		string GetSnippetIL(INetworkWithIL inw, int nLine, bool bPositions, bool bBreakpoints, bool bNoOperand);
	}

	public interface ISnippet6 : ISnippet3
	{
		void SetImplObject(INWLImplementationObject implObj);
		ISequenceStatement GetStructuredSnippet(IBoxTree ibt, SnippetParams snippetParams);
	}

	public interface INWLTypeProvider
	{
		void Initialize(int nProjectHandle, Guid objectGuid);
		IIdentifierInfo[] GetOperandDeclarationInfo(IOperand iop);
		bool Wired(IBoxTreeBox ibtb, NWLDisplayMode dm, TypeHandlingMode mode, bool bRecursive, string[] astLegacyBranches);
		bool IsPureLadder(IBoxTree ibt, NWLDisplayMode dm);
		bool IsPureLadder(IBoxTree ibt, NWLDisplayMode dm, TypeHandlingMode mode, bool bRecursive, string[] astLegacyBranches);
	}

	public interface INWLChecker
	{
		void Initialize(CheckingOptions options);
		bool Check(INetwork inw);
	}

	public interface INWLDiffComparer : IDiffComparer
	{
		void Initialize(DiffComparerParams diffParams);
	}

	#endregion
}

namespace PELTELOR.ElreVia.NWLObject.Modification
{
	/// <summary>Rewrites a box tree into its normal form (single-branch parallels dissolved).</summary>
	public interface INormalizationService
	{
		PELTELOR.ElreVia.NWLObject.IBoxTree Normalize(PELTELOR.ElreVia.NWLObject.IBoxTree ibt);
	}

	/// <summary>Rewrites wired OR boxes of a box tree into parallel branches.</summary>
	public interface IParallelizationService
	{
		PELTELOR.ElreVia.NWLObject.IBoxTree Parallelize(PELTELOR.ElreVia.NWLObject.IBoxTree ibt);
	}
}
