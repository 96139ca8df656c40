// Stand-in for the host's network object model (NWLObject): the elements (operands, flags, IL lines, ST snippets, box trees) that really hold and change the model.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.STObject;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>Base of every network element: id, modification marks, safety flag, cloning.</summary>
	[Serializable]
	public abstract class NWLItem : INWLItem, IModification2, ISafetyNWLItem, ICloneable, IArchivable
	{
		private static long s_lLastId;

		private long _lId;

		protected NWLItem()
		{
			_lId = NewId();
		}

		/// <summary>Returns an id that no element of this process has been given yet.</summary>
		public static long NewId()
		{
			return Interlocked.Increment(ref s_lLastId);
		}

		/// <summary>Makes sure that ids handed out later are above the given one (after loading).</summary>
		public static void ReserveId(long lId)
		{
			long lLast;
			do
			{
				lLast = Interlocked.Read(ref s_lLastId);
				if (lLast >= lId)
				{
					return;
				}
			}
			while (Interlocked.CompareExchange(ref s_lLastId, lId, lLast) != lLast);
		}

		public long Id
		{
			get { return _lId; }
			set { _lId = value; }
		}

		public bool Added { get; set; }

		public bool Deleted { get; set; }

		public bool Changed { get; set; }

		public bool Accepted { get; set; }

		public bool DeletedAfter { get; set; }

		public bool DeletedBefore { get; set; }

		public bool Inserted { get; set; }

		public bool Safe { get; set; }

		/// <summary>The direct sub elements with their index in this element (inputs 0.., a parallel's input -1).</summary>
		public virtual IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			yield break;
		}

		/// <summary>This element and all elements below it, depth first.</summary>
		public IEnumerable<INWLItem> GetAllItems()
		{
			yield return this;
			foreach (KeyValuePair<int, INWLItem> child in GetChildren())
			{
				NWLItem item = child.Value as NWLItem;
				if (item == null)
				{
					continue;
				}
				foreach (INWLItem sub in item.GetAllItems())
				{
					yield return sub;
				}
			}
		}

		/// <summary>Gives this element and all elements below it new ids.</summary>
		public void ClearID()
		{
			foreach (INWLItem item in GetAllItems())
			{
				item.Id = NewId();
			}
		}

		/// <summary>Deep copy with the same ids.</summary>
		public virtual object Clone()
		{
			return NWLModelHelper.DeepCopy(this);
		}

		/// <summary>Plain text of the element (used by snippets, listings and position texts).</summary>
		public abstract string GetText();

		public override string ToString()
		{
			return GetText();
		}
	}

	/// <summary>
	/// Negation, set/reset, edge and jump/return flags of an operand, box or input. Set/reset is kept
	/// as in the plain flags: Set alone is a set coil, Set with Negation a reset coil.
	/// </summary>
	[Serializable]
	public class NWLFlags : IFlags2, ICloneable
	{
		public bool Negation { get; set; }

		public bool Rtrig { get; set; }

		public bool Ftrig { get; set; }

		public bool Set { get; set; }

		public bool Jump { get; set; }

		public bool Return { get; set; }

		/// <summary>Reset coil (set together with negation).</summary>
		public bool Reset
		{
			get { return Set && Negation; }
			set
			{
				if (value)
				{
					Set = true;
					Negation = true;
				}
				else if (Reset)
				{
					Set = false;
					Negation = false;
				}
			}
		}

		/// <summary>Set coil (set without negation).</summary>
		public bool Set2
		{
			get { return Set && !Negation; }
			set
			{
				if (value)
				{
					Set = true;
					Negation = false;
				}
				else if (Set2)
				{
					Set = false;
				}
			}
		}

		/// <summary>Plain negation (not part of a reset).</summary>
		public bool Negation2
		{
			get { return Negation && !Set; }
			set
			{
				if (value)
				{
					Negation = true;
					Set = false;
				}
				else if (Negation2)
				{
					Negation = false;
				}
			}
		}

		public FlagsModifier Modifier
		{
			get
			{
				if (Set)
				{
					return Negation ? FlagsModifier.ModSetResetNegated : FlagsModifier.ModSetReset;
				}
				return Negation ? FlagsModifier.ModNegated : FlagsModifier.nonegation;
			}
			set
			{
				Set = value == FlagsModifier.ModSetReset || value == FlagsModifier.ModSetResetNegated;
				Negation = value == FlagsModifier.ModNegated || value == FlagsModifier.ModSetResetNegated;
			}
		}

		public void CopyFrom(IFlags source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			Negation = source.Negation;
			Rtrig = source.Rtrig;
			Ftrig = source.Ftrig;
			Set = source.Set;
			Jump = source.Jump;
			Return = source.Return;
		}

		public object Clone()
		{
			NWLFlags flags = new NWLFlags();
			flags.CopyFrom(this);
			return flags;
		}

		public override bool Equals(object obj)
		{
			NWLFlags other = obj as NWLFlags;
			return other != null && other.Negation == Negation && other.Rtrig == Rtrig && other.Ftrig == Ftrig
				&& other.Set == Set && other.Jump == Jump && other.Return == Return;
		}

		public override int GetHashCode()
		{
			return (Negation ? 1 : 0) | (Rtrig ? 2 : 0) | (Ftrig ? 4 : 0) | (Set ? 8 : 0) | (Jump ? 16 : 0) | (Return ? 32 : 0);
		}
	}

	/// <summary>A variable, constant or expression used in a network.</summary>
	[Serializable]
	public class NWLOperand : NWLItem, IOperand5, IOperand2, IOperand4
	{
		private NWLFlags _flags = new NWLFlags();

		public NWLOperand()
		{
			OperandExpr = string.Empty;
			Type = string.Empty;
		}

		public string OperandExpr { get; set; }

		public string Type { get; set; }

		public string Comment { get; set; }

		/// <summary>Address as shown (falls back to the stored one).</summary>
		public string Address { get; set; }

		public string SymbolComment { get; set; }

		/// <summary>The address stored with the operand itself.</summary>
		public string TheAddress
		{
			get { return Address; }
			set { Address = value; }
		}

		public string TheSymbolComment
		{
			get { return SymbolComment; }
			set { SymbolComment = value; }
		}

		public IFlags Flags
		{
			get { return _flags; }
		}

		public bool IsLValue { get; set; }

		public bool Boolean { get; set; }

		public bool IsInstance { get; set; }

		public override string GetText()
		{
			return OperandExpr ?? string.Empty;
		}
	}

	/// <summary>One IL line: operator with pre- and postfix and its operand.</summary>
	[Serializable]
	public class NWLILStatement : NWLItem, IILStatement
	{
		public NWLILStatement()
		{
			Operator = string.Empty;
			PreFix = string.Empty;
			PostFix = string.Empty;
			Operand = new NWLOperand();
		}

		public string Operator { get; set; }

		public IOperand Operand { get; set; }

		public string PreFix { get; set; }

		public string PostFix { get; set; }

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			if (Operand != null)
			{
				yield return new KeyValuePair<int, INWLItem>(0, Operand);
			}
		}

		public override string GetText()
		{
			string stOperand = Operand != null ? Operand.OperandExpr ?? string.Empty : string.Empty;
			string st = ((Operator ?? string.Empty) + (PreFix ?? string.Empty)).Trim();
			if (stOperand.Length > 0)
			{
				st = st.Length > 0 ? st + " " + stOperand : stOperand;
			}
			return st + (PostFix ?? string.Empty);
		}
	}

	/// <summary>Structured text snippet of a box (its code is kept in an ST implementation object).</summary>
	[Serializable]
	public class NWLSTSnippet : NWLItem, ISTSnippet
	{
		private ISTImplementationObject _snippet;

		public ISTImplementationObject Snippet
		{
			get
			{
				if (_snippet == null)
				{
					_snippet = new STImplementationObject();
				}
				return _snippet;
			}
		}

		/// <summary>Starts with an empty snippet text.</summary>
		public void Initialize()
		{
			_snippet = new STImplementationObject();
		}

		public override string GetText()
		{
			return Snippet.TextDocument != null ? Snippet.TextDocument.Text ?? string.Empty : string.Empty;
		}
	}

	/// <summary>Base of the box tree elements.</summary>
	[Serializable]
	public abstract class BoxTree : NWLItem, IBoxTree, IBoxTree2
	{
		private NWLFlags _flags = new NWLFlags();

		public IFlags Flags
		{
			get { return _flags; }
		}

		public virtual bool IsOperand()
		{
			return false;
		}

		public abstract void SetInputTree(int nIndex, IBoxTree ibt);

		public abstract void Visit(IBoxTreeVisitor visitor);

		/// <summary>The code of the tree for the language model: the expression (an assignment as statement).</summary>
		public string GetLanguageModelSnippet(INWLImplementationObject implObj)
		{
			if (this is IBoxTreeAssign)
			{
				return SnippetHelper.GetTreeText(this, false);
			}
			NWLTextBuilder builder = new NWLTextBuilder(false);
			builder.AppendExpression(this, null);
			return builder.ToString();
		}

		public override string GetText()
		{
			return SnippetHelper.GetTreeText(this, false);
		}

		protected static IBoxTreeVisitor2 Visitor2(IBoxTreeVisitor visitor)
		{
			return visitor as IBoxTreeVisitor2;
		}
	}

	/// <summary>An operand used as a tree (contact, input variable).</summary>
	[Serializable]
	public class BoxTreeOperand : BoxTree, IBoxTreeOperand
	{
		public BoxTreeOperand()
		{
			Operand = new NWLOperand();
		}

		public IOperand Operand { get; set; }

		public override bool IsOperand()
		{
			return true;
		}

		public override void SetInputTree(int nIndex, IBoxTree ibt)
		{
			throw new ArgumentOutOfRangeException("nIndex", "An operand has no inputs.");
		}

		public override void Visit(IBoxTreeVisitor visitor)
		{
			visitor.VisitOperand(this);
		}

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			if (Operand != null)
			{
				yield return new KeyValuePair<int, INWLItem>(0, Operand);
			}
		}
	}

	/// <summary>End of a branch: its input is the point where the branch leaves the main line.</summary>
	[Serializable]
	public class BoxTreeTerminator : BoxTree, IBoxTreeTerminator
	{
		public IBoxTree Input { get; set; }

		public override void SetInputTree(int nIndex, IBoxTree ibt)
		{
			Input = ibt;
		}

		public override void Visit(IBoxTreeVisitor visitor)
		{
			IBoxTreeVisitor2 v2 = Visitor2(visitor);
			if (v2 != null)
			{
				v2.Visit(this);
			}
		}

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			if (Input != null)
			{
				yield return new KeyValuePair<int, INWLItem>(0, Input);
			}
		}
	}

	/// <summary>A branch point: the input is stored in the variable with the number VarId for other trees.</summary>
	[Serializable]
	public class BoxTreeDemux : BoxTree, IBoxTreeDemux
	{
		public IBoxTree Input { get; set; }

		public int VarId { get; set; }

		public override void SetInputTree(int nIndex, IBoxTree ibt)
		{
			Input = ibt;
		}

		public override void Visit(IBoxTreeVisitor visitor)
		{
			IBoxTreeVisitor3 v3 = visitor as IBoxTreeVisitor3;
			if (v3 != null)
			{
				v3.VisitDemux(this);
			}
		}

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			if (Input != null)
			{
				yield return new KeyValuePair<int, INWLItem>(0, Input);
			}
		}
	}

	/// <summary>A joining point of branches.</summary>
	[Serializable]
	public class BoxTreeMux : BoxTree, IBoxTreeMux
	{
		public override void SetInputTree(int nIndex, IBoxTree ibt)
		{
			throw new ArgumentOutOfRangeException("nIndex", "A mux has no inputs.");
		}

		public override void Visit(IBoxTreeVisitor visitor)
		{
			IBoxTreeVisitor4 v4 = visitor as IBoxTreeVisitor4;
			if (v4 != null)
			{
				v4.VisitMux(this);
			}
		}
	}

	/// <summary>The output operands of a box or an assignment.</summary>
	[Serializable]
	public class BoxTreeOutputs : IBoxTreeOutputs
	{
		private List<IOperand> _list = new List<IOperand>();

		public IOperand[] List
		{
			get { return _list.ToArray(); }
		}

		public void AppendOutputItem(IOperand iop)
		{
			_list.Add(iop);
		}

		public void InsertOutputItem(int nIndex, IOperand iop)
		{
			_list.Insert(nIndex, iop);
		}

		public void RemoveOutputItem(int nIndex)
		{
			_list.RemoveAt(nIndex);
		}
	}

	/// <summary>Names and types of the input or output parameters of a box.</summary>
	[Serializable]
	public class NWLParamList : IParamList
	{
		private List<string> _names = new List<string>();
		private List<string> _types = new List<string>();

		public string[] Names
		{
			get { return _names.ToArray(); }
		}

		public string[] Types
		{
			get { return _types.ToArray(); }
		}

		public void SetType(string stName, string stType)
		{
			// The callers set the types of all variables of a signature: a parameter the box no
			// longer has (removed as unused) is left out.
			int nIndex = _names.FindIndex(st => string.Equals(st, stName, StringComparison.OrdinalIgnoreCase));
			if (nIndex >= 0)
			{
				_types[nIndex] = stType;
			}
		}

		public void AppendParam(string stName, string stType)
		{
			_names.Add(stName);
			_types.Add(stType);
		}

		public void InsertParam(int nIndex, string stName, string stType)
		{
			_names.Insert(nIndex, stName);
			_types.Insert(nIndex, stType);
		}

		public void RemoveParam(int nIndex)
		{
			_names.RemoveAt(nIndex);
			_types.RemoveAt(nIndex);
		}
	}

	/// <summary>An assignment: the right-hand tree is written to all outputs.</summary>
	[Serializable]
	public class BoxTreeAssign : BoxTree, IBoxTreeAssign
	{
		private BoxTreeOutputs _outputs = new BoxTreeOutputs();

		public IBoxTree RValue { get; set; }

		public IBoxTreeOutputs Outputs
		{
			get { return _outputs; }
		}

		public override void SetInputTree(int nIndex, IBoxTree ibt)
		{
			RValue = ibt;
		}

		public override void Visit(IBoxTreeVisitor visitor)
		{
			visitor.VisitAssign(this);
		}

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			if (RValue != null)
			{
				yield return new KeyValuePair<int, INWLItem>(0, RValue);
			}
			IOperand[] outputs = _outputs.List;
			for (int i = 0; i < outputs.Length; i++)
			{
				if (outputs[i] != null)
				{
					yield return new KeyValuePair<int, INWLItem>(i, outputs[i]);
				}
			}
		}
	}

	/// <summary>Parallel branches behind a common input (LD parallel contacts/coils).</summary>
	[Serializable]
	public class BoxTreeParallel : BoxTree, IBoxTreeParallel
	{
		private List<IBoxTree> _trees = new List<IBoxTree>();

		public IBoxTree Input { get; set; }

		public IBoxTree[] Trees
		{
			get { return _trees.ToArray(); }
		}

		public OperationMode Mode { get; set; }

		public IBoxTree GetTree(int nIndex)
		{
			return nIndex >= 0 && nIndex < _trees.Count ? _trees[nIndex] : null;
		}

		public void Set(int nIndex, IBoxTree ibt)
		{
			_trees[nIndex] = ibt;
		}

		public void Append(IBoxTree ibt)
		{
			_trees.Add(ibt);
		}

		public void Remove(int nIndex)
		{
			_trees.RemoveAt(nIndex);
		}

		/// <summary>The only input of a parallel element is the common one.</summary>
		public override void SetInputTree(int nIndex, IBoxTree ibt)
		{
			Input = ibt;
		}

		public override void Visit(IBoxTreeVisitor visitor)
		{
			IBoxTreeVisitor2 v2 = Visitor2(visitor);
			if (v2 != null)
			{
				v2.Visit(this);
			}
		}

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			if (Input != null)
			{
				yield return new KeyValuePair<int, INWLItem>(-1, Input);
			}
			for (int i = 0; i < _trees.Count; i++)
			{
				if (_trees[i] != null)
				{
					yield return new KeyValuePair<int, INWLItem>(i, _trees[i]);
				}
			}
		}
	}

	/// <summary>A box (operator, function, function block call) with inputs, outputs and parameters.</summary>
	[Serializable]
	public class BoxTreeBox : BoxTree, IBoxTreeBox8
	{
		private List<IBoxTree> _inputs = new List<IBoxTree>();
		private List<IFlags2> _inputFlags = new List<IFlags2>();
		private BoxTreeOutputs _outputs = new BoxTreeOutputs();
		private NWLParamList _inputParams = new NWLParamList();
		private NWLParamList _outputParams = new NWLParamList();
		// A box without an instance has no instance expression (null): the editor tells an instance box by Instance.OperandExpr != null.
		private NWLOperand _instance = new NWLOperand { OperandExpr = null };
		[NonSerialized]
		private Image _image;

		public BoxTreeBox()
		{
			// A new box has the placeholder instance "???" (replaced by a given name, an automatic
			// one, or the instance of the box it replaces).
			_instance.OperandExpr = "???";
			BoxType = string.Empty;
			CallType = Operator.Undefined;
			Ordinary = true;
			MaxInputPinCount = int.MaxValue;
		}

		public string BoxType { get; set; }

		public Operator CallType { get; set; }

		public IOperand Instance
		{
			get { return _instance; }
		}

		public IBoxTree[] InputItemList
		{
			get { return _inputs.ToArray(); }
		}

		public IBoxTreeOutputs Outputs
		{
			get { return _outputs; }
		}

		public IParamList InputParams
		{
			get { return _inputParams; }
		}

		public IParamList OutputParams
		{
			get { return _outputParams; }
		}

		public int MinInputPinCount { get; set; }

		public int MaxInputPinCount { get; set; }

		public Image Image
		{
			get { return _image; }
			set { _image = value; }
		}

		public bool Ordinary { get; set; }

		public bool? En { get; set; }

		public bool? Eno { get; set; }

		public IFlags2[] InputFlags
		{
			get { return _inputFlags.ToArray(); }
		}

		public int? MainInputIndex { get; set; }

		public ISTSnippet STSnippet { get; set; }

		public bool ContainsExtensibleInputs { get; set; }

		public bool ProvidesSTSnippet { get; set; }

		public void AppendInputItem(IBoxTree ibt)
		{
			_inputs.Add(ibt);
			_inputFlags.Add(new NWLFlags());
		}

		public void InsertInputItem(int nIndex, IBoxTree ibt)
		{
			_inputs.Insert(nIndex, ibt);
			_inputFlags.Insert(nIndex, new NWLFlags());
		}

		public void RemoveInputItem(int nIndex)
		{
			_inputs.RemoveAt(nIndex);
			_inputFlags.RemoveAt(nIndex);
		}

		public void ReplaceInput(int nIndex, IBoxTree ibt)
		{
			_inputs[nIndex] = ibt;
		}

		public void SetInputFlag(int nIndex, IFlags2 flags)
		{
			NWLFlags copy = new NWLFlags();
			if (flags != null)
			{
				copy.CopyFrom(flags);
			}
			_inputFlags[nIndex] = copy;
		}

		public override void SetInputTree(int nIndex, IBoxTree ibt)
		{
			if (nIndex == _inputs.Count)
			{
				AppendInputItem(ibt);
			}
			else
			{
				_inputs[nIndex] = ibt;
			}
		}

		public override void Visit(IBoxTreeVisitor visitor)
		{
			visitor.VisitBox(this);
		}

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			for (int i = 0; i < _inputs.Count; i++)
			{
				if (_inputs[i] != null)
				{
					yield return new KeyValuePair<int, INWLItem>(i, _inputs[i]);
				}
			}
			yield return new KeyValuePair<int, INWLItem>(-1, _instance);
			IOperand[] outputs = _outputs.List;
			for (int i = 0; i < outputs.Length; i++)
			{
				if (outputs[i] != null)
				{
					yield return new KeyValuePair<int, INWLItem>(i, outputs[i]);
				}
			}
			if (STSnippet != null)
			{
				yield return new KeyValuePair<int, INWLItem>(-1, STSnippet);
			}
		}
	}

	/// <summary>Helpers shared by the model classes.</summary>
	public static class NWLModelHelper
	{
		/// <summary>Deep copy through the host's binary archive.</summary>
		public static object DeepCopy(IArchivable obj)
		{
			MemoryStream ms = new MemoryStream();
			BinaryArchiveWriter writer = new BinaryArchiveWriter();
			writer.Initialize(ms, Encoding.Unicode);
			writer.Save(obj);
			ms.Position = 0;
			BinaryArchiveReader reader = new BinaryArchiveReader();
			reader.Initialize(ms);
			return reader.Load();
		}

		/// <summary>A language model statement holding the code text (without its final ';').</summary>
		public static IStatement MakeStatement(string stCode, long lPosition)
		{
			string st = (stCode ?? string.Empty).Trim();
			while (st.EndsWith(";"))
			{
				st = st.Substring(0, st.Length - 1).TrimEnd();
			}
			return new ExpressionStatement(new Expression(st, null), lPosition);
		}

		/// <summary>All items of the given roots (and below), skipping nulls.</summary>
		public static IEnumerable<INWLItem> AllItems(IEnumerable<INWLItem> roots)
		{
			foreach (INWLItem root in roots)
			{
				NWLItem item = root as NWLItem;
				if (item == null)
				{
					if (root != null)
					{
						yield return root;
					}
					continue;
				}
				foreach (INWLItem sub in item.GetAllItems())
				{
					yield return sub;
				}
			}
		}
	}
}
