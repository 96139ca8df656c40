// Stand-in for the host's network object model (NWLObject): the services around the model (snippets, element explorer, type provider, checker, comparer, normalization, parallelization, operand sizes dialog).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject.Modification;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>Code snippets of trees and IL lines (ST-like text, optionally with "{p N}" position markers).</summary>
	public class SnippetHelper : ISnippet6, ISnippet5
	{
		private INWLImplementationObject _implObj;

		/// <summary>Text of a tree as statement, without position markers.</summary>
		public static string GetTreeText(IBoxTree ibt, bool bPositions)
		{
			NWLTextBuilder builder = new NWLTextBuilder(bPositions);
			builder.AppendStatement(ibt);
			return builder.ToString();
		}

		public void SetImplObject(INWLImplementationObject implObj)
		{
			_implObj = implObj;
		}

		/// <param name="bPositions">Writes a "{p N}" marker before each element.</param>
		/// <param name="bNoRValue">Writes only the expression of an assignment (no targets).</param>
		public string GetSnippet(IBoxTree ibt, bool bIL, bool bPositions, bool bNoRValue, bool bNoOutputs, bool bNoFlags)
		{
			if (ibt == null)
			{
				throw new ArgumentNullException("ibt");
			}
			NWLTextBuilder builder = new NWLTextBuilder(bPositions);
			if (bNoRValue && ibt is IBoxTreeAssign && ((IBoxTreeAssign)ibt).Outputs.List.Length == 0)
			{
				builder.AppendExpression(((IBoxTreeAssign)ibt).RValue, null);
			}
			else
			{
				builder.AppendStatement(ibt);
			}
			return builder.ToString();
		}

		public string GetSnippetIL(INetworkWithIL inw, bool bIL, bool bPositions)
		{
			NWLTextBuilder builder = new NWLTextBuilder(bPositions);
			for (int i = 0; i < inw.ILLineCount; i++)
			{
				builder.AppendILLine(inw.GetILLine(i));
				builder.AppendLine(string.Empty);
			}
			return builder.ToString();
		}

		public string GetSnippetIL(INetworkWithIL inw, int nLine, bool bIL, bool bPositions, bool bNoOperand)
		{
			NWLTextBuilder builder = new NWLTextBuilder(bPositions);
			IILStatement stmt = inw.GetILLine(nLine);
			if (bNoOperand)
			{
				return (stmt.Operator ?? string.Empty) + (stmt.PreFix ?? string.Empty);
			}
			builder.AppendILLine(stmt);
			return builder.ToString();
		}

		/// <summary>The tree as one statement positioned at the tree.</summary>
		public ISequenceStatement GetStructuredSnippet(IBoxTree ibt, SnippetParams snippetParams)
		{
			if (ibt == null)
			{
				throw new ArgumentNullException("ibt");
			}
			IStatement statement = NWLModelHelper.MakeStatement(GetTreeText(ibt, false), NWLTextBuilder.PositionOfItem(ibt.Id));
			return new SequenceStatement(new IStatement[] { statement }, NWLTextBuilder.PositionOfItem(ibt.Id));
		}
	}

	/// <summary>Registration of the model's classes for the interfaces the plug-in asks the component model for.</summary>
	public static class NWLObjectRegistration
	{
		public static void Register(global::PELTELOR.ElreVia.Core.ComponentModel.ComponentModel componentModel)
		{
			componentModel.Register(typeof(INWLImplementationObject), typeof(NWLImplementationObject));
			componentModel.Register(typeof(INetwork), typeof(NWLNetwork));
			componentModel.Register(typeof(IOperand5), typeof(NWLOperand));
			componentModel.Register(typeof(IILStatement), typeof(NWLILStatement));
			componentModel.Register(typeof(ISTSnippet), typeof(NWLSTSnippet));
			componentModel.Register(typeof(IBoxTreeOperand), typeof(BoxTreeOperand));
			componentModel.Register(typeof(IBoxTreeAssign), typeof(BoxTreeAssign));
			componentModel.Register(typeof(IBoxTreeTerminator), typeof(BoxTreeTerminator));
			componentModel.Register(typeof(IBoxTreeBox8), typeof(BoxTreeBox));
			componentModel.Register(typeof(IBoxTreeParallel), typeof(BoxTreeParallel));
			componentModel.Register(typeof(IBoxTreeDemux), typeof(BoxTreeDemux));
			componentModel.Register(typeof(INWLElementExplorer), typeof(NWLElementExplorer));
			componentModel.Register(typeof(ISnippet6), typeof(SnippetHelper));
			componentModel.Register(typeof(INWLTypeProvider), typeof(NWLTypeProvider));
			componentModel.Register(typeof(INWLChecker), typeof(NWLChecker));
			componentModel.Register(typeof(INWLDiffComparer), typeof(NWLItemsComparer));
			componentModel.Register(typeof(INormalizationService), typeof(NormalizationService));
			componentModel.Register(typeof(IParallelizationService), typeof(ParallelizationService));
		}
	}

	/// <summary>Finds the parent (and its parent) of an element in a network.</summary>
	public class NWLElementExplorer : INWLElementExplorer
	{
		public INWLItem Parent { get; private set; }

		public int IndexInParent { get; private set; }

		public INWLItem ParentParent { get; private set; }

		public int IndexInParentParent { get; private set; }

		/// <summary>A top-level item has no parent; its index is its place in the network.</summary>
		public void Find(long lId, INetwork inw)
		{
			Parent = null;
			ParentParent = null;
			IndexInParent = -1;
			IndexInParentParent = -1;
			NWLItem network = inw as NWLItem;
			if (network == null)
			{
				return;
			}
			foreach (KeyValuePair<int, INWLItem> top in network.GetChildren())
			{
				if (Search(lId, top.Value, top.Key, null, -1, null, -1))
				{
					return;
				}
			}
		}

		private bool Search(long lId, INWLItem item, int nIndex, INWLItem parent, int nParentIndex, INWLItem parentParent, int nParentParentIndex)
		{
			if (item.Id == lId)
			{
				Parent = parent;
				IndexInParent = nIndex;
				ParentParent = parentParent;
				IndexInParentParent = parentParent != null || parent != null ? nParentIndex : -1;
				return true;
			}
			NWLItem nwlItem = item as NWLItem;
			if (nwlItem == null)
			{
				return false;
			}
			foreach (KeyValuePair<int, INWLItem> child in nwlItem.GetChildren())
			{
				if (Search(lId, child.Value, child.Key, item, nIndex, parent, nParentIndex))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>Types of operands (from the language model) and the LD form of boxes.</summary>
	public class NWLTypeProvider : INWLTypeProvider
	{
		private int _nProjectHandle;
		private Guid _objectGuid;

		public void Initialize(int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
		}

		/// <summary>What the language model knows about the operand's expression in the object.</summary>
		public IIdentifierInfo[] GetOperandDeclarationInfo(IOperand iop)
		{
			if (iop == null || string.IsNullOrEmpty(iop.OperandExpr))
			{
				return new IIdentifierInfo[0];
			}
			ILanguageModelManager27 lmm = global::PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.GetSharedInstance(typeof(ILanguageModelManager27), true) as ILanguageModelManager27;
			if (lmm == null)
			{
				return new IIdentifierInfo[0];
			}
			IPreCompileContext pcc;
			lmm.FindSignature(_objectGuid, out pcc);
			if (pcc == null)
			{
				return new IIdentifierInfo[0];
			}
			return pcc.GetIdentifierInfo(_objectGuid, iop.OperandExpr) ?? new IIdentifierInfo[0];
		}

		/// <summary>An AND/OR box is drawn as wired contacts in LD when all its inputs are LD elements.</summary>
		public bool Wired(IBoxTreeBox ibtb, NWLDisplayMode dm, TypeHandlingMode mode, bool bRecursive, string[] astLegacyBranches)
		{
			if (ibtb == null || dm != NWLDisplayMode.LD)
			{
				return false;
			}
			string stType = (ibtb.BoxType ?? string.Empty).Trim().ToUpperInvariant();
			if (stType != "AND" && stType != "OR")
			{
				return false;
			}
			if (ibtb.Instance != null && !string.IsNullOrEmpty(ibtb.Instance.OperandExpr) && ibtb.Instance.OperandExpr != "???")
			{
				return false;
			}
			if (!bRecursive)
			{
				return true;
			}
			foreach (IBoxTree input in ibtb.InputItemList)
			{
				if (!IsPureLadder(input, dm, mode, bRecursive, astLegacyBranches))
				{
					return false;
				}
			}
			return true;
		}

		public bool IsPureLadder(IBoxTree ibt, NWLDisplayMode dm)
		{
			return IsPureLadder(ibt, dm, TypeHandlingMode.Standard, true, null);
		}

		/// <summary>True for boolean contacts, wired AND/OR boxes, parallels and branch ends built only of those.</summary>
		public bool IsPureLadder(IBoxTree ibt, NWLDisplayMode dm, TypeHandlingMode mode, bool bRecursive, string[] astLegacyBranches)
		{
			if (ibt == null || dm != NWLDisplayMode.LD)
			{
				return false;
			}
			if (ibt is IBoxTreeOperand)
			{
				IOperand iop = ((IBoxTreeOperand)ibt).Operand;
				if (iop == null)
				{
					return false;
				}
				string stType = (iop.Type ?? string.Empty).Trim().ToUpperInvariant();
				bool bBool = stType == "BOOL" || stType == "SAFEBOOL" || stType == "BIT" || (iop is IOperand2 && ((IOperand2)iop).Boolean);
				if (bBool || stType.Length > 0)
				{
					return bBool;
				}
				// No type stored: the declaration decides; without one only a non-strict check passes.
				IIdentifierInfo[] infos = GetOperandDeclarationInfo(iop);
				if (infos.Length > 0 && infos[0].Type != null)
				{
					return infos[0].Type.Class == TypeClass.Bool || infos[0].Type.Class == TypeClass.Bit;
				}
				return mode != TypeHandlingMode.Boolean;
			}
			if (ibt is IBoxTreeBox)
			{
				return Wired((IBoxTreeBox)ibt, dm, mode, bRecursive, astLegacyBranches);
			}
			if (ibt is IBoxTreeParallel)
			{
				IBoxTreeParallel parallel = (IBoxTreeParallel)ibt;
				if (parallel.Input != null && !IsPureLadder(parallel.Input, dm, mode, bRecursive, astLegacyBranches))
				{
					return false;
				}
				foreach (IBoxTree branch in parallel.Trees)
				{
					if (branch != null && !IsPureLadder(branch, dm, mode, bRecursive, astLegacyBranches))
					{
						return false;
					}
				}
				return true;
			}
			if (ibt is IBoxTreeTerminator)
			{
				IBoxTree input = ((IBoxTreeTerminator)ibt).Input;
				return input == null || IsPureLadder(input, dm, mode, bRecursive, astLegacyBranches);
			}
			if (ibt is IBoxTreeDemux)
			{
				IBoxTree input = ((IBoxTreeDemux)ibt).Input;
				return input == null || IsPureLadder(input, dm, mode, bRecursive, astLegacyBranches);
			}
			return false;
		}
	}

	/// <summary>Checks that a network is complete: no missing trees, operands, box types or assignment targets.</summary>
	public class NWLChecker : INWLChecker
	{
		private CheckingOptions _options;

		public void Initialize(CheckingOptions options)
		{
			_options = options;
		}

		public bool Check(INetwork inw)
		{
			if (inw == null)
			{
				return false;
			}
			INetworkWithIL inil = inw as INetworkWithIL;
			if (inil != null && inil.ILActive)
			{
				for (int i = 0; i < inil.ILLineCount; i++)
				{
					IILStatement stmt = inil.GetILLine(i);
					if (stmt == null)
					{
						return false;
					}
				}
				return true;
			}
			for (int i = 0; i < inw.NetworkItemCount; i++)
			{
				IBoxTree tree = inw.GetTree(i);
				if (tree == null)
				{
					if (inw.GetSplitPoint(i) == null)
					{
						return false;
					}
					continue;
				}
				if (!CheckTree(tree))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsEmpty(string st)
		{
			return string.IsNullOrEmpty(st) || st.Trim().Length == 0;
		}

		private static bool CheckTree(IBoxTree tree)
		{
			if (tree is IBoxTreeOperand)
			{
				IOperand iop = ((IBoxTreeOperand)tree).Operand;
				return iop != null && !IsEmpty(iop.OperandExpr);
			}
			if (tree is IBoxTreeAssign)
			{
				IBoxTreeAssign assign = (IBoxTreeAssign)tree;
				if (assign.RValue == null || !CheckTree(assign.RValue))
				{
					return false;
				}
				foreach (IOperand output in assign.Outputs.List)
				{
					if (output == null || IsEmpty(output.OperandExpr))
					{
						return false;
					}
				}
				return true;
			}
			if (tree is IBoxTreeBox)
			{
				IBoxTreeBox box = (IBoxTreeBox)tree;
				if (IsEmpty(box.BoxType))
				{
					return false;
				}
				foreach (IBoxTree input in box.InputItemList)
				{
					if (input == null || !CheckTree(input))
					{
						return false;
					}
				}
				return true;
			}
			if (tree is IBoxTreeParallel)
			{
				IBoxTreeParallel parallel = (IBoxTreeParallel)tree;
				if (parallel.Input != null && !CheckTree(parallel.Input))
				{
					return false;
				}
				foreach (IBoxTree branch in parallel.Trees)
				{
					if (branch == null || !CheckTree(branch))
					{
						return false;
					}
				}
				return true;
			}
			if (tree is IBoxTreeTerminator)
			{
				IBoxTree input = ((IBoxTreeTerminator)tree).Input;
				return input == null || CheckTree(input);
			}
			if (tree is IBoxTreeDemux)
			{
				IBoxTree input = ((IBoxTreeDemux)tree).Input;
				return input != null && CheckTree(input);
			}
			return true;
		}
	}

	/// <summary>Compares two network elements by their text (and, unless ignored, their comments and properties).</summary>
	public class NWLItemsComparer : INWLDiffComparer
	{
		private DiffComparerParams _params;

		public void Initialize(DiffComparerParams diffParams)
		{
			_params = diffParams;
		}

		public bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			NWLItem left = leftItem as NWLItem;
			NWLItem right = rightItem as NWLItem;
			if (left == null || right == null)
			{
				return object.Equals(leftItem, rightItem);
			}
			if (left.GetType() != right.GetType())
			{
				return false;
			}
			if (!TextEquals(left.GetText(), right.GetText(), bIgnoreWhitespace))
			{
				return false;
			}
			IOperand leftOp = leftItem as IOperand;
			IOperand rightOp = rightItem as IOperand;
			if (leftOp != null)
			{
				if (!bIgnoreComments && (!TextEquals(leftOp.Comment, rightOp.Comment, bIgnoreWhitespace) || !TextEquals(leftOp.SymbolComment, rightOp.SymbolComment, bIgnoreWhitespace)))
				{
					return false;
				}
				if (!bIgnoreProperties && (leftOp.Address != rightOp.Address || leftOp.Type != rightOp.Type))
				{
					return false;
				}
				return object.Equals(leftOp.Flags, rightOp.Flags);
			}
			INetwork leftNw = leftItem as INetwork;
			INetwork rightNw = rightItem as INetwork;
			if (leftNw != null)
			{
				if (!TextEquals(leftNw.Title, rightNw.Title, bIgnoreWhitespace) || !TextEquals(leftNw.Label, rightNw.Label, bIgnoreWhitespace))
				{
					return false;
				}
				if (!bIgnoreComments && !TextEquals(leftNw.Comment, rightNw.Comment, bIgnoreWhitespace))
				{
					return false;
				}
				return leftNw.OutCommented == rightNw.OutCommented;
			}
			IBoxTree leftTree = leftItem as IBoxTree;
			if (leftTree != null)
			{
				return object.Equals(leftTree.Flags, ((IBoxTree)rightItem).Flags);
			}
			return true;
		}

		/// <summary>Hash consistent with Equals (text of the element, whitespace folded when ignored).</summary>
		public int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			NWLItem nwlItem = item as NWLItem;
			if (nwlItem == null)
			{
				return item != null ? item.GetHashCode() : 0;
			}
			return (nwlItem.GetType().FullName + "|" + Normalize(nwlItem.GetText(), bIgnoreWhitespace)).GetHashCode();
		}

		private static string Normalize(string st, bool bIgnoreWhitespace)
		{
			st = st ?? string.Empty;
			return bIgnoreWhitespace ? string.Join(" ", st.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) : st;
		}

		private static bool TextEquals(string stLeft, string stRight, bool bIgnoreWhitespace)
		{
			return Normalize(stLeft, bIgnoreWhitespace) == Normalize(stRight, bIgnoreWhitespace);
		}
	}

	/// <summary>Dialog for the sizes of operand cells.</summary>
	public class OperandSizesDialog : Form
	{
		private readonly NumericUpDown _operandWidth = new NumericUpDown();
		private readonly NumericUpDown _operandHeight = new NumericUpDown();
		private readonly NumericUpDown _operandCommentHeight = new NumericUpDown();
		private readonly NumericUpDown _symbolCommentHeight = new NumericUpDown();

		public OperandSizesDialog()
		{
			Text = "Operand sizes";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(280, 170);
			AddRow(0, "Operand width", _operandWidth);
			AddRow(1, "Operand height", _operandHeight);
			AddRow(2, "Operand comment height", _operandCommentHeight);
			AddRow(3, "Symbol comment height", _symbolCommentHeight);
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(110, 135), Size = new Size(75, 25) };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(195, 135), Size = new Size(75, 25) };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void AddRow(int nRow, string stLabel, NumericUpDown upDown)
		{
			Label label = new Label { Text = stLabel, Location = new Point(10, 12 + nRow * 30), Size = new Size(160, 20) };
			upDown.Location = new Point(180, 10 + nRow * 30);
			upDown.Size = new Size(90, 20);
			upDown.Minimum = 0;
			upDown.Maximum = 10000;
			Controls.Add(label);
			Controls.Add(upDown);
		}

		public decimal OperandWidth
		{
			get { return _operandWidth.Value; }
			set { _operandWidth.Value = value; }
		}

		public decimal OperandHeight
		{
			get { return _operandHeight.Value; }
			set { _operandHeight.Value = value; }
		}

		public decimal OperandCommentHeight
		{
			get { return _operandCommentHeight.Value; }
			set { _operandCommentHeight.Value = value; }
		}

		public decimal SymbolCommentHeight
		{
			get { return _symbolCommentHeight.Value; }
			set { _symbolCommentHeight.Value = value; }
		}
	}
}

namespace PELTELOR.ElreVia.NWLObject.Modification
{
	using PELTELOR.ElreVia.NWLObject;

	/// <summary>Dissolves parallel elements with a single branch (the branch then starts at the parallel's input) or none.</summary>
	public class NormalizationService : INormalizationService
	{
		public IBoxTree Normalize(IBoxTree ibt)
		{
			if (ibt == null)
			{
				return null;
			}
			NormalizeChildren(ibt);
			IBoxTreeParallel parallel = ibt as IBoxTreeParallel;
			if (parallel == null)
			{
				return ibt is IBoxTreeBox6 ? NormalizeLogicBox((IBoxTreeBox6)ibt) : ibt;
			}
			IBoxTree[] branches = parallel.Trees;
			if (branches.Length == 0)
			{
				return parallel.Input;
			}
			if (branches.Length > 1)
			{
				return ibt;
			}
			IBoxTree branch = branches[0];
			if (branch == null || branch is IBoxTreeTerminator)
			{
				return parallel.Input ?? branch;
			}
			if (parallel.Input == null)
			{
				// The branch starts at the power rail: it stays as it is.
				return branch;
			}
			if (!ReplaceBranchStart(branch, parallel.Input))
			{
				return ibt;
			}
			return branch;
		}

		private void NormalizeChildren(IBoxTree ibt)
		{
			if (ibt is IBoxTreeBox)
			{
				IBoxTreeBox box = (IBoxTreeBox)ibt;
				IBoxTree[] inputs = box.InputItemList;
				for (int i = 0; i < inputs.Length; i++)
				{
					IBoxTree normalized = Normalize(inputs[i]);
					if (normalized != inputs[i])
					{
						box.SetInputTree(i, normalized);
					}
				}
			}
			else if (ibt is IBoxTreeAssign)
			{
				IBoxTreeAssign assign = (IBoxTreeAssign)ibt;
				IBoxTree normalized = Normalize(assign.RValue);
				if (normalized != assign.RValue)
				{
					assign.RValue = normalized;
				}
			}
			else if (ibt is IBoxTreeParallel)
			{
				IBoxTreeParallel parallel = (IBoxTreeParallel)ibt;
				IBoxTree input = Normalize(parallel.Input);
				if (input != parallel.Input)
				{
					parallel.SetInputTree(-1, input);
				}
				IBoxTree[] branches = parallel.Trees;
				for (int i = 0; i < branches.Length; i++)
				{
					IBoxTree normalized = Normalize(branches[i]);
					if (normalized != branches[i])
					{
						parallel.Set(i, normalized);
					}
				}
			}
			else if (ibt is IBoxTreeTerminator || ibt is IBoxTreeDemux)
			{
				IBoxTree input = ibt is IBoxTreeTerminator ? ((IBoxTreeTerminator)ibt).Input : ((IBoxTreeDemux)ibt).Input;
				IBoxTree normalized = Normalize(input);
				if (normalized != input)
				{
					ibt.SetInputTree(0, normalized);
				}
			}
		}

		/// <summary>
		/// An AND/OR box (no instance) takes the inputs of an input box of the same type into its own
		/// place; a box left with a single input gives way to it.
		/// Negated or edge-triggered boxes and pins stay as they are.
		/// </summary>
		private static IBoxTree NormalizeLogicBox(IBoxTreeBox6 box)
		{
			if (!IsPlainLogicBox(box))
			{
				return box;
			}
			string stType = box.BoxType.Trim().ToUpperInvariant();
			for (int i = 0; i < box.InputItemList.Length; i++)
			{
				IBoxTreeBox6 inner = box.InputItemList[i] as IBoxTreeBox6;
				if (inner == null || !IsPlainLogicBox(inner) || inner.BoxType.Trim().ToUpperInvariant() != stType
					|| !IsPlain(box.InputFlags[i]))
				{
					continue;
				}
				IBoxTree[] innerInputs = inner.InputItemList;
				IFlags2[] innerFlags = inner.InputFlags;
				box.RemoveInputItem(i);
				for (int j = 0; j < innerInputs.Length; j++)
				{
					box.InsertInputItem(i + j, innerInputs[j]);
					box.SetInputFlag(i + j, innerFlags[j]);
				}
				i += innerInputs.Length - 1;
			}
			if (box.InputItemList.Length == 1 && IsPlain(box.InputFlags[0]) && box.InputItemList[0] != null)
			{
				return box.InputItemList[0];
			}
			return box;
		}

		private static bool IsPlainLogicBox(IBoxTreeBox6 box)
		{
			string stType = (box.BoxType ?? string.Empty).Trim().ToUpperInvariant();
			return (stType == "AND" || stType == "OR") && IsPlain(box.Flags)
				&& (box.Instance == null || string.IsNullOrEmpty(box.Instance.OperandExpr))
				&& Array.TrueForAll(box.Outputs.List, o => o == null || string.IsNullOrEmpty(o.OperandExpr));
		}

		private static bool IsPlain(PELTELOR.ElreVia.Controls.Controls.IFlags flags)
		{
			return flags == null || (!flags.Negation && !flags.Set && !flags.Rtrig && !flags.Ftrig);
		}

		/// <summary>Puts the input in place of the terminator at the start (first-input chain) of the branch.</summary>
		private static bool ReplaceBranchStart(IBoxTree branch, IBoxTree input)
		{
			IBoxTree current = branch;
			while (current != null)
			{
				IBoxTree next;
				if (current is IBoxTreeBox)
				{
					IBoxTree[] inputs = ((IBoxTreeBox)current).InputItemList;
					int nMain = current is IBoxTreeBox7 && ((IBoxTreeBox7)current).MainInputIndex.HasValue ? ((IBoxTreeBox7)current).MainInputIndex.Value : 0;
					if (nMain >= inputs.Length)
					{
						return false;
					}
					next = inputs[nMain];
					if (next is IBoxTreeTerminator)
					{
						current.SetInputTree(nMain, input);
						return true;
					}
				}
				else if (current is IBoxTreeAssign)
				{
					next = ((IBoxTreeAssign)current).RValue;
					if (next is IBoxTreeTerminator)
					{
						current.SetInputTree(0, input);
						return true;
					}
				}
				else
				{
					return false;
				}
				current = next;
			}
			return false;
		}
	}

	/// <summary>Turns wired OR boxes (LD parallel contacts) into parallel elements with one branch per input.</summary>
	public class ParallelizationService : IParallelizationService
	{
		public IBoxTree Parallelize(IBoxTree ibt)
		{
			if (ibt == null)
			{
				return null;
			}
			if (ibt is IBoxTreeBox)
			{
				IBoxTreeBox box = (IBoxTreeBox)ibt;
				IBoxTree[] inputs = box.InputItemList;
				for (int i = 0; i < inputs.Length; i++)
				{
					IBoxTree converted = Parallelize(inputs[i]);
					if (converted != inputs[i])
					{
						box.SetInputTree(i, converted);
					}
				}
				if (IsWiredOr(box))
				{
					IBoxTreeParallel parallel = new BoxTreeParallel();
					parallel.Mode = OperationMode.OR;
					foreach (IBoxTree input in box.InputItemList)
					{
						parallel.Append(input);
					}
					parallel.Flags.Negation = box.Flags.Negation;
					return parallel;
				}
				return ibt;
			}
			if (ibt is IBoxTreeAssign)
			{
				IBoxTreeAssign assign = (IBoxTreeAssign)ibt;
				IBoxTree converted = Parallelize(assign.RValue);
				if (converted != assign.RValue)
				{
					assign.RValue = converted;
				}
				return ibt;
			}
			if (ibt is IBoxTreeParallel)
			{
				IBoxTreeParallel parallel = (IBoxTreeParallel)ibt;
				IBoxTree[] branches = parallel.Trees;
				for (int i = 0; i < branches.Length; i++)
				{
					IBoxTree converted = Parallelize(branches[i]);
					if (converted != branches[i])
					{
						parallel.Set(i, converted);
					}
				}
				return ibt;
			}
			return ibt;
		}

		private static bool IsWiredOr(IBoxTreeBox box)
		{
			bool bNoInstance = box.Instance == null || string.IsNullOrEmpty(box.Instance.OperandExpr) || box.Instance.OperandExpr == "???";
			return bNoInstance && string.Equals((box.BoxType ?? string.Empty).Trim(), "OR", StringComparison.OrdinalIgnoreCase) && box.InputItemList.Length >= 2;
		}
	}
}
