// Stand-in for the host's network object model (NWLObject): networks (trees, split points, IL lines) and the implementation object holding them.
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>One network: title, label, comment, its items (box trees and split points) and its IL lines.</summary>
	[Serializable]
	public class NWLNetwork : NWLItem, INetworkWithIL, INetwork2, INetwork3
	{
		/// <summary>Box trees (IBoxTree) and split points (IOperand) in their order.</summary>
		private List<INWLItem> _items = new List<INWLItem>();
		private List<IILStatement> _ilLines = new List<IILStatement>();
		[NonSerialized]
		private NWLImplementationObject _implObj;

		public NWLNetwork()
		{
			Title = string.Empty;
			Label = string.Empty;
			Comment = string.Empty;
			FBDValid = true;
		}

		public string Title { get; set; }

		public string Label { get; set; }

		public string Comment { get; set; }

		public bool OutCommented { get; set; }

		public bool ILValid { get; set; }

		public bool FBDValid { get; set; }

		public bool ILActive { get; set; }

		public INWLImplementationObject ImplObj
		{
			get { return _implObj; }
		}

		internal void SetImplObj(NWLImplementationObject implObj)
		{
			_implObj = implObj;
		}

		public int NetworkItemCount
		{
			get { return _items.Count; }
		}

		/// <summary>The tree at the index, null if the item there is a split point.</summary>
		public IBoxTree GetTree(int nIndex)
		{
			return nIndex >= 0 && nIndex < _items.Count ? _items[nIndex] as IBoxTree : null;
		}

		public void SetTree(int nIndex, IBoxTree ibt)
		{
			_items[nIndex] = ibt;
		}

		public void AppendTree(IBoxTree ibt)
		{
			_items.Add(ibt);
		}

		public void InsertTree(int nIndex, IBoxTree ibt)
		{
			_items.Insert(nIndex, ibt);
		}

		public void RemoveNetworkItem(int nIndex)
		{
			_items.RemoveAt(nIndex);
		}

		/// <summary>The split point at the index, null if the item there is a tree.</summary>
		public IOperand GetSplitPoint(int nIndex)
		{
			return nIndex >= 0 && nIndex < _items.Count ? _items[nIndex] as IOperand : null;
		}

		public void AppendSplitPoint(IOperand iop)
		{
			_items.Add(iop);
		}

		public void InsertSplitPoint(int nIndex, IOperand iop)
		{
			_items.Insert(nIndex, iop);
		}

		public int ILLineCount
		{
			get { return _ilLines.Count; }
		}

		public IILStatement GetILLine(int nIndex)
		{
			return _ilLines[nIndex];
		}

		public void AppendILLine(IILStatement stmt)
		{
			_ilLines.Add(stmt);
		}

		public void InsertILLine(int nIndex, IILStatement stmt)
		{
			_ilLines.Insert(nIndex, stmt);
		}

		public void RemoveILLine(int nIndex)
		{
			_ilLines.RemoveAt(nIndex);
		}

		public override IEnumerable<KeyValuePair<int, INWLItem>> GetChildren()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				if (_items[i] != null)
				{
					yield return new KeyValuePair<int, INWLItem>(i, _items[i]);
				}
			}
			for (int i = 0; i < _ilLines.Count; i++)
			{
				if (_ilLines[i] != null)
				{
					yield return new KeyValuePair<int, INWLItem>(i, _ilLines[i]);
				}
			}
		}

		public INWLItem GetItemById(long lId)
		{
			foreach (INWLItem item in GetAllItems())
			{
				if (item.Id == lId)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>Ids of the elements whose code (in the network's listing) covers the offset, innermost first.</summary>
		public long[] GetIdSetByCodeOffset(short nOffset)
		{
			return GetIdSetByCodeOffset(null, nOffset);
		}

		/// <summary>As above, with the offset counted from the start of the given element's code.</summary>
		public long[] GetIdSetByCodeOffset(INWLItem item, short nOffset)
		{
			NWLTextBuilder builder = new NWLTextBuilder(false);
			builder.AppendNetwork(this);
			int nStart = 0;
			if (item != null)
			{
				NWLTextBuilder.Span span = builder.FindSpan(item.Id);
				if (span == null)
				{
					return new long[0];
				}
				nStart = span.Start;
			}
			return builder.GetIdsAt(nStart + nOffset);
		}

		/// <summary>Fills the network from a statement list: each statement becomes an assignment or a box.</summary>
		public void SetStatement(ISequenceStatement statement, Guid objectGuid)
		{
			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}
			_items.Clear();
			_ilLines.Clear();
			ILActive = false;
			FBDValid = true;
			IStatement[] statements = statement.Statements ?? new IStatement[0];
			foreach (IStatement stmt in statements)
			{
				IBoxTree tree = NWLTextParser.ParseStatement(stmt != null ? stmt.ToString() : string.Empty);
				if (tree != null)
				{
					_items.Add(tree);
				}
			}
		}

		/// <summary>Converts the trees to IL lines; stays in FBD if a tree has no plain IL form.</summary>
		public void ActivateIL(Guid objectGuid)
		{
			if (ILActive)
			{
				return;
			}
			List<IILStatement> lines = new List<IILStatement>();
			for (int i = 0; i < _items.Count; i++)
			{
				IBoxTree tree = _items[i] as IBoxTree;
				if (tree == null || !ILConverter.TreeToIL(tree, lines))
				{
					if (_items[i] != null)
					{
						return;
					}
				}
			}
			_ilLines.AddRange(lines);
			_items.Clear();
			ILActive = true;
			ILValid = true;
		}

		/// <summary>Converts the IL lines to trees; stays in IL if a line has no plain tree form.</summary>
		public void ActivateFBD(Guid objectGuid)
		{
			if (!ILActive)
			{
				return;
			}
			List<IBoxTree> trees = ILConverter.ILToTrees(_ilLines, objectGuid);
			if (trees == null)
			{
				return;
			}
			_items.Clear();
			foreach (IBoxTree tree in trees)
			{
				_items.Add(tree);
			}
			_ilLines.Clear();
			ILActive = false;
			FBDValid = true;
		}

		public override string GetText()
		{
			NWLTextBuilder builder = new NWLTextBuilder(false);
			builder.AppendNetwork(this);
			return builder.ToString();
		}
	}

	/// <summary>The network implementation of a POU, action, method, property accessor or transition.</summary>
	[Serializable]
	public class NWLImplementationObject : INWLImplementationObject, IEmbeddedObject, ILanguageModelSnippetProvider, IStructuredLanguageModelSnippetProvider, ICloneable, IArchivable
	{
		private List<INetwork> _networks = new List<INetwork>();
		private int _nBranchCounter;
		[NonSerialized]
		private IObject _ownerObject;
		[NonSerialized]
		private NetworkEventHandler _changed;

		public NWLImplementationObject()
		{
			DefaultViewMode = "Fbd";
		}

		public event NetworkEventHandler Changed
		{
			add { _changed += value; }
			remove { _changed -= value; }
		}

		public IObject OwnerObject
		{
			get { return _ownerObject; }
			set { _ownerObject = value; }
		}

		public string DefaultViewMode { get; set; }

		public INetwork[] NetworkList
		{
			get { return _networks.ToArray(); }
		}

		/// <summary>The network at the index, null when there is none (callers ask one past the end).</summary>
		public INetwork GetNetwork(int nIndex)
		{
			return nIndex >= 0 && nIndex < _networks.Count ? _networks[nIndex] : null;
		}

		public void AppendNetwork(INetwork inw)
		{
			InsertNetwork(_networks.Count, inw);
		}

		public void InsertNetwork(int nIndex, INetwork inw)
		{
			if (inw == null)
			{
				throw new ArgumentNullException("inw");
			}
			Adopt(inw, null);
			_networks.Insert(nIndex, inw);
			OnChanged(nIndex, NetworkOperation.Insert, inw.Id);
		}

		public void RemoveNetwork(int nIndex)
		{
			INetwork inw = _networks[nIndex];
			_networks.RemoveAt(nIndex);
			NWLNetwork network = inw as NWLNetwork;
			if (network != null && network.ImplObj == this)
			{
				network.SetImplObj(null);
			}
			// The editor removes the cell of a network that others follow (Remove) and cuts the
			// cells past the end when the last network went (Delete).
			OnChanged(nIndex, nIndex < _networks.Count ? NetworkOperation.Remove : NetworkOperation.Delete, inw.Id);
		}

		public void ReplaceNetwork(int nIndex, INetwork inw)
		{
			if (inw == null)
			{
				throw new ArgumentNullException("inw");
			}
			INetwork old = _networks[nIndex];
			NWLNetwork oldNetwork = old as NWLNetwork;
			if (old != inw && oldNetwork != null && oldNetwork.ImplObj == this)
			{
				oldNetwork.SetImplObj(null);
			}
			Adopt(inw, old);
			_networks[nIndex] = inw;
			OnChanged(nIndex, NetworkOperation.Update, inw.Id);
		}

		public int GetNextBranchCounter()
		{
			_nBranchCounter++;
			return _nBranchCounter;
		}

		/// <summary>"Network n" and, for an element, its text; null if the position is in no network.</summary>
		public string GetPositionText(long nPosition)
		{
			long lItemId = NWLTextBuilder.ItemIdOfPosition(nPosition);
			for (int i = 0; i < _networks.Count; i++)
			{
				INetwork inw = _networks[i];
				if (inw.Id == lItemId)
				{
					return "Network " + (i + 1);
				}
				INWLItem item = inw.GetItemById(lItemId);
				if (item != null)
				{
					NWLItem nwlItem = item as NWLItem;
					string stText = nwlItem != null ? nwlItem.GetText() : string.Empty;
					return string.IsNullOrEmpty(stText) ? "Network " + (i + 1) : "Network " + (i + 1) + " " + stText;
				}
			}
			return null;
		}

		#region IObject

		public IMetaObject MetaObject
		{
			get { return _ownerObject != null ? _ownerObject.MetaObject : null; }
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return new IEmbeddedObject[0]; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return _ownerObject != null ? _ownerObject.UniqueIdGenerator : null; }
		}

		/// <summary>Text of the element at the position (the word at the offset if bWord).</summary>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			long lItemId = NWLTextBuilder.ItemIdOfPosition(nPosition);
			foreach (INetwork inw in _networks)
			{
				INWLItem item = inw.Id == lItemId ? inw : inw.GetItemById(lItemId);
				NWLItem nwlItem = item as NWLItem;
				if (nwlItem == null)
				{
					continue;
				}
				string stText = item is IOperand ? ((IOperand)item).OperandExpr ?? string.Empty : nwlItem.GetText();
				int nOffset = (int)(nPosition & 0xFFFF);
				if (nOffset < 0 || nOffset > stText.Length)
				{
					nOffset = 0;
				}
				if (bWord)
				{
					int nStart = nOffset;
					while (nStart > 0 && (char.IsLetterOrDigit(stText[nStart - 1]) || stText[nStart - 1] == '_'))
					{
						nStart--;
					}
					int nEnd = nOffset;
					while (nEnd < stText.Length && (char.IsLetterOrDigit(stText[nEnd]) || stText[nEnd] == '_'))
					{
						nEnd++;
					}
					nPosition = nPosition - nOffset + nStart;
					nLength = nEnd - nStart;
					return stText.Substring(nStart, nEnd - nStart);
				}
				if (nLength <= 0 || nOffset + nLength > stText.Length)
				{
					nLength = stText.Length - nOffset;
				}
				return stText.Substring(nOffset, nLength);
			}
			nLength = 0;
			return string.Empty;
		}

		#endregion

		#region Language model snippets

		/// <summary>The variables the implementation listing introduces, one declaration a line.</summary>
		public string GetDeclarationSnippet()
		{
			Operator declarationsOperator;
			string stDateAndTimeFormat;
			return GetStructuredDeclarationSnippet(null, out declarationsOperator, out stDateAndTimeFormat).ToString();
		}

		/// <summary>A listing of all networks with their elements (a commented-out network gives no code).</summary>
		public string GetImplementationSnippet()
		{
			NWLTextBuilder builder = new NWLTextBuilder(false);
			for (int i = 0; i < _networks.Count; i++)
			{
				builder.AppendLine("(* Network " + (i + 1) + " *)");
				if (!_networks[i].OutCommented)
				{
					builder.AppendNetwork(_networks[i]);
				}
			}
			return builder.ToString();
		}

		/// <summary>The variables the implementation listing introduces: the value of each branch source of a network that is not commented out, and of each assignment inside a tree that keeps it in a variable of its own, of its expression's type (BOOL where the language model knows none).</summary>
		public ISequenceStatement GetStructuredDeclarationSnippet(ILanguageModelBuilder builder, out Operator declarationsOperator, out string stDateAndTimeFormat)
		{
			declarationsOperator = Operator.None;
			stDateAndTimeFormat = string.Empty;
			List<IStatement> declarations = new List<IStatement>();
			foreach (INetwork inw in _networks)
			{
				for (int i = 0; !inw.OutCommented && i < inw.NetworkItemCount; i++)
				{
					IBoxTreeDemux demux = inw.GetTree(i) as IBoxTreeDemux;
					if (demux != null && demux.Input != null)
					{
						declarations.Add(Declaration(NWLTextBuilder.BranchName(demux), demux.Input, demux.Id));
					}
				}
				NWLTextBuilder listing = new NWLTextBuilder(false);
				if (!inw.OutCommented)
				{
					listing.AppendNetwork(inw);
				}
				foreach (IBoxTreeAssign assign in listing.ValueAssignments)
				{
					declarations.Add(Declaration(NWLTextBuilder.ValueName(assign), assign.RValue, assign.Id));
				}
			}
			return new SequenceStatement(declarations.ToArray(), 0);
		}

		private IStatement Declaration(string stName, IBoxTree value, long lId)
		{
			LanguageModelManager model = global::PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.GetSharedInstance(typeof(ILanguageModelManager27), true) as LanguageModelManager;
			NWLTextBuilder text = new NWLTextBuilder(false);
			text.AppendExpression(value, null);
			ICompiledType type = model.ExpressionType(MetaObject != null ? MetaObject.ObjectGuid : Guid.Empty, text.ToString()) ?? model.ParseType("BOOL");
			return new VariableDeclarationStatement(new IExpression[] { new VariableExpression(stName, type) }, type, NWLTextBuilder.PositionOfItem(lId));
		}

		/// <summary>One statement per network that is not commented out, each holding the network's listing and positioned at the network.</summary>
		public ISequenceStatement GetStructuredImplementationSnippet(ILanguageModelBuilder builder)
		{
			List<IStatement> statements = new List<IStatement>();
			foreach (INetwork inw in _networks)
			{
				if (inw.OutCommented)
				{
					continue;
				}
				NWLTextBuilder text = new NWLTextBuilder(false);
				text.AppendNetwork(inw);
				statements.Add(NWLModelHelper.MakeStatement(text.ToString(), NWLTextBuilder.PositionOfItem(inw.Id)));
			}
			return new SequenceStatement(statements.ToArray(), 0);
		}

		#endregion

		public object Clone()
		{
			NWLImplementationObject clone = (NWLImplementationObject)NWLModelHelper.DeepCopy(this);
			clone._ownerObject = _ownerObject;
			foreach (INetwork inw in clone._networks)
			{
				NWLNetwork network = inw as NWLNetwork;
				if (network != null)
				{
					network.SetImplObj(clone);
				}
			}
			return clone;
		}

		/// <summary>Links a free network to this object, gives its elements ids unique within the object and keeps the branch counter above its branch numbers.</summary>
		private void Adopt(INetwork inw, INetwork replaced)
		{
			NWLNetwork network = inw as NWLNetwork;
			if (network != null && network.ImplObj == null)
			{
				// A network that still belongs to another object (e.g. copied into a clipboard object) keeps its owner.
				network.SetImplObj(this);
			}
			HashSet<long> used = new HashSet<long>();
			foreach (INetwork other in _networks)
			{
				if (other == replaced || other == inw)
				{
					continue;
				}
				foreach (INWLItem item in NWLModelHelper.AllItems(new INWLItem[] { other }))
				{
					used.Add(item.Id);
				}
			}
			foreach (INWLItem item in NWLModelHelper.AllItems(new INWLItem[] { inw }))
			{
				NWLItem.ReserveId(item.Id);
			}
			foreach (INWLItem item in NWLModelHelper.AllItems(new INWLItem[] { inw }))
			{
				if (item.Id <= 0 || used.Contains(item.Id))
				{
					item.Id = NWLItem.NewId();
				}
				used.Add(item.Id);
				IBoxTreeDemux demux = item as IBoxTreeDemux;
				if (demux != null && demux.VarId > _nBranchCounter)
				{
					_nBranchCounter = demux.VarId;
				}
			}
		}

		private void OnChanged(int nIndex, NetworkOperation operation, long lNetworkId)
		{
			NetworkEventHandler handler = _changed;
			if (handler != null)
			{
				handler(this, new NetworkEventArgs2(nIndex, operation, lNetworkId));
			}
		}
	}
}
