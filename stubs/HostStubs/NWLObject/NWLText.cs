// Stand-in for the host's network object model (NWLObject): text forms of networks (ST-like listing with positions), parsing of statements and the IL <-> tree conversion.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>Writes networks, trees and IL lines as text and remembers which text belongs to which element.</summary>
	public class NWLTextBuilder
	{
		public class Span
		{
			public long Id;
			public int Start;
			public int End;
		}

		private readonly StringBuilder _sb = new StringBuilder();
		private readonly List<Span> _spans = new List<Span>();
		private readonly bool _bPositions;
		// The listing's builder while this one writes a statement of it: the assignments inside the statement go there first.
		private NWLTextBuilder _listing;
		private readonly List<IBoxTreeAssign> _values = new List<IBoxTreeAssign>();

		/// <param name="bPositions">Writes a "{p N}" marker (N = position of the element) before each element.</param>
		public NWLTextBuilder(bool bPositions)
		{
			_bPositions = bPositions;
		}

		/// <summary>The item id held in an editor position (id and sub-element code shifted by the 16-bit offset).</summary>
		public static long ItemIdOfPosition(long nPosition)
		{
			return (nPosition >> 16) & 0xFFFFFFFFFFFL;
		}

		/// <summary>Position of an element as a whole (the element id, sub element 0, offset 0).</summary>
		public static long PositionOfItem(long lId)
		{
			return lId << 16;
		}

		public override string ToString()
		{
			return _sb.ToString();
		}

		public void AppendLine(string st)
		{
			_sb.Append(st).Append('\n');
		}

		/// <summary>The assignments inside the trees written whose value is kept in a variable of its own (ValueName), as no output of theirs is a plain one.</summary>
		public IBoxTreeAssign[] ValueAssignments
		{
			get { return _values.ToArray(); }
		}

		public Span FindSpan(long lId)
		{
			return _spans.Find(s => s.Id == lId);
		}

		/// <summary>Ids of all elements whose text covers the offset, innermost first.</summary>
		public long[] GetIdsAt(int nOffset)
		{
			List<Span> hits = _spans.FindAll(s => s.Start <= nOffset && nOffset < Math.Max(s.End, s.Start + 1));
			hits.Sort((a, b) => (a.End - a.Start).CompareTo(b.End - b.Start));
			return hits.ConvertAll(s => s.Id).ToArray();
		}

		private Span Begin(INWLItem item)
		{
			if (item == null)
			{
				return null;
			}
			if (_bPositions)
			{
				_sb.Append("{p ").Append(PositionOfItem(item.Id)).Append('}');
			}
			Span span = new Span { Id = item.Id, Start = _sb.Length };
			_spans.Add(span);
			return span;
		}

		private void End(Span span)
		{
			if (span != null)
			{
				span.End = _sb.Length;
			}
		}

		/// <summary>Appends the text of another builder with its elements.</summary>
		private void Append(NWLTextBuilder text)
		{
			foreach (Span span in text._spans)
			{
				_spans.Add(new Span { Id = span.Id, Start = span.Start + _sb.Length, End = span.End + _sb.Length });
			}
			_sb.Append(text._sb);
		}

		public void AppendNetwork(INetwork inw)
		{
			Span span = Begin(inw);
			INetworkWithIL inil = inw as INetworkWithIL;
			if (inil != null && inil.ILActive)
			{
				for (int i = 0; i < inil.ILLineCount; i++)
				{
					AppendILLine(inil.GetILLine(i));
					_sb.Append('\n');
				}
			}
			else
			{
				for (int i = 0; i < inw.NetworkItemCount; i++)
				{
					IBoxTree tree = inw.GetTree(i);
					if (tree != null)
					{
						AppendStatement(tree);
					}
					else
					{
						IOperand split = inw.GetSplitPoint(i);
						if (split != null)
						{
							_sb.Append("(* split point *) ");
							AppendOperand(split);
							_sb.Append(';');
						}
					}
					_sb.Append('\n');
				}
			}
			End(span);
		}

		public void AppendILLine(IILStatement stmt)
		{
			Span span = Begin(stmt);
			_sb.Append(stmt.Operator ?? string.Empty).Append(stmt.PreFix ?? string.Empty);
			if (stmt.Operand != null && !string.IsNullOrEmpty(stmt.Operand.OperandExpr))
			{
				if (!string.IsNullOrEmpty(stmt.Operator))
				{
					_sb.Append(' ');
				}
				AppendOperand(stmt.Operand);
			}
			_sb.Append(stmt.PostFix ?? string.Empty);
			End(span);
		}

		/// <summary>A tree as one statement: an assignment per output, a call, or an expression statement, after the assignments inside the tree.</summary>
		public void AppendStatement(IBoxTree tree)
		{
			Span span = Begin(tree);
			// written apart, so that the assignments inside the tree (AppendInnerAssignment) go before it
			NWLTextBuilder statement = new NWLTextBuilder(_bPositions);
			statement._listing = this;
			statement.AppendStatementText(tree);
			Append(statement);
			End(span);
		}

		private void AppendStatementText(IBoxTree tree)
		{
			IBoxTreeAssign assign = tree as IBoxTreeAssign;
			IBoxTreeBox box = tree as IBoxTreeBox;
			if (assign != null)
			{
				IOperand[] outputs = assign.Outputs.List;
				int nWritten = 0;
				foreach (IOperand output in outputs)
				{
					if (output == null)
					{
						continue;
					}
					if (nWritten++ > 0)
					{
						_sb.Append(' ');
					}
					AppendAssignment(output, assign.RValue, null);
				}
				if (nWritten == 0)
				{
					AppendExpression(assign.RValue, null);
					_sb.Append(';');
				}
			}
			else if (box != null && HasInstance(box))
			{
				AppendCall(box, null, true);
				_sb.Append(';');
			}
			else if (tree is IBoxTreeDemux && ((IBoxTreeDemux)tree).Input != null)
			{
				// A branch source: its value is kept for the branches (demuxes without input of the same VarId).
				_sb.Append(BranchName((IBoxTreeDemux)tree)).Append(" := ");
				AppendExpression(((IBoxTreeDemux)tree).Input, null);
				_sb.Append(';');
			}
			else
			{
				AppendExpression(tree, null);
				_sb.Append(';');
			}
		}

		/// <param name="stValue">The variable that holds the value (null: the value is the expression rvalue).</param>
		private void AppendAssignment(IOperand output, IBoxTree rvalue, string stValue)
		{
			IFlags flags = output.Flags;
			IFlags2 flags2 = flags as IFlags2;
			if (flags != null && flags.Jump)
			{
				_sb.Append("IF ");
				AppendValue(rvalue, stValue);
				_sb.Append(" THEN JMP ");
				AppendOperand(output);
				_sb.Append("; END_IF;");
				return;
			}
			if (flags != null && flags.Return)
			{
				_sb.Append("IF ");
				AppendValue(rvalue, stValue);
				_sb.Append(" THEN RETURN; END_IF;");
				return;
			}
			AppendOperand(output);
			if (flags2 != null && flags2.Reset)
			{
				_sb.Append(" R= ");
			}
			else if (flags != null && flags.Set)
			{
				_sb.Append(" S= ");
			}
			else
			{
				_sb.Append(" := ");
				if (flags != null && flags.Negation)
				{
					_sb.Append("NOT ");
				}
			}
			AppendValue(rvalue, stValue);
			_sb.Append(';');
		}

		private void AppendValue(IBoxTree rvalue, string stValue)
		{
			if (stValue != null)
			{
				_sb.Append(stValue);
			}
			else
			{
				AppendExpression(rvalue, null);
			}
		}

		private void AppendOperand(IOperand iop)
		{
			Span span = Begin(iop);
			_sb.Append(iop.OperandExpr ?? string.Empty);
			End(span);
		}

		/// <summary>Whether the tree starts from the input of its enclosing parallel element (an empty end or a bare terminator).</summary>
		private static bool UsesParallelInput(IBoxTree tree)
		{
			if (tree == null || tree is IBoxTreeTerminator)
			{
				return tree == null || ((IBoxTreeTerminator)tree).Input == null;
			}
			if (tree is IBoxTreeBox)
			{
				return Array.Exists(((IBoxTreeBox)tree).InputItemList, UsesParallelInput);
			}
			if (tree is IBoxTreeAssign)
			{
				return UsesParallelInput(((IBoxTreeAssign)tree).RValue);
			}
			IBoxTreeParallel parallel = tree as IBoxTreeParallel;
			return parallel != null && parallel.Input == null && Array.Exists(parallel.Trees, UsesParallelInput);
		}

		private static bool HasInstance(IBoxTreeBox box)
		{
			return box.Instance != null && !string.IsNullOrEmpty(box.Instance.OperandExpr) && box.Instance.OperandExpr != "???";
		}

		/// <param name="parallelInput">The input of the enclosing parallel element (written where a branch starts).</param>
		public void AppendExpression(IBoxTree tree, IBoxTree parallelInput)
		{
			if (tree == null)
			{
				_sb.Append(parallelInput == null ? "TRUE" : string.Empty);
				if (parallelInput != null)
				{
					AppendExpression(parallelInput, null);
				}
				return;
			}
			Span span = Begin(tree);
			bool bNegated = tree.Flags != null && tree.Flags.Negation;
			if (bNegated)
			{
				_sb.Append("NOT ");
			}
			if (tree is IBoxTreeOperand)
			{
				IOperand iop = ((IBoxTreeOperand)tree).Operand;
				if (iop != null)
				{
					if (iop.Flags != null && iop.Flags.Negation && !bNegated)
					{
						_sb.Append("NOT ");
					}
					// An edge-detecting contact passes the operand through a rising or falling edge trigger.
					string stEdge = tree.Flags != null && tree.Flags.Rtrig ? "R_TRIG" : (tree.Flags != null && tree.Flags.Ftrig ? "F_TRIG" : null);
					if (stEdge != null)
					{
						_sb.Append(stEdge).Append('(');
					}
					AppendOperand(iop);
					if (stEdge != null)
					{
						_sb.Append(')');
					}
				}
			}
			else if (tree is IBoxTreeBox)
			{
				AppendCall((IBoxTreeBox)tree, parallelInput, false);
			}
			else if (tree is IBoxTreeAssign && _listing != null)
			{
				AppendInnerAssignment((IBoxTreeAssign)tree, parallelInput);
			}
			else if (tree is IBoxTreeAssign)
			{
				// the text of an element on its own (no statement): the value
				AppendExpression(((IBoxTreeAssign)tree).RValue, parallelInput);
			}
			else if (tree is IBoxTreeParallel)
			{
				IBoxTreeParallel parallel = (IBoxTreeParallel)tree;
				IBoxTree[] branches = parallel.Trees;
				string stOp = parallel.Mode == OperationMode.Series ? " AND " : " OR ";
				// An input that no branch starts from is in series with the branches.
				bool bAndInput = parallel.Input != null && branches.Length > 0 && !Array.Exists(branches, UsesParallelInput);
				if (bAndInput)
				{
					_sb.Append("AND(");
					AppendExpression(parallel.Input, null);
					_sb.Append(", ");
				}
				_sb.Append('(');
				if (branches.Length == 0)
				{
					AppendExpression(parallel.Input, null);
				}
				for (int i = 0; i < branches.Length; i++)
				{
					if (i > 0)
					{
						_sb.Append(stOp);
					}
					AppendExpression(branches[i], bAndInput ? null : parallel.Input ?? parallelInput);
				}
				_sb.Append(bAndInput ? "))" : ")");
			}
			else if (tree is IBoxTreeTerminator)
			{
				IBoxTree input = ((IBoxTreeTerminator)tree).Input;
				AppendExpression(input ?? parallelInput, null);
			}
			else if (tree is IBoxTreeDemux)
			{
				if (((IBoxTreeDemux)tree).Input == null)
				{
					_sb.Append(BranchName((IBoxTreeDemux)tree));
				}
				else
				{
					AppendExpression(((IBoxTreeDemux)tree).Input, parallelInput);
				}
			}
			End(span);
		}

		/// <summary>
		/// An assignment that another element follows: its statements go before the statement. The first
		/// plain output (named, := without negation) or, with none, a variable of its own (ValueName)
		/// gets the value, the other outputs theirs from it, and here the element reads it.
		/// </summary>
		private void AppendInnerAssignment(IBoxTreeAssign assign, IBoxTree parallelInput)
		{
			IOperand value = Array.Find(assign.Outputs.List, o => o != null && !string.IsNullOrEmpty(o.OperandExpr) && o.OperandExpr != "???"
				&& (o.Flags == null || !(o.Flags.Jump || o.Flags.Return || o.Flags.Set || o.Flags.Negation)));
			string stValue = value != null ? value.OperandExpr : ValueName(assign);
			NWLTextBuilder text = new NWLTextBuilder(_bPositions);
			text._listing = _listing;
			if (value != null)
			{
				text.AppendOperand(value);
			}
			else
			{
				text._sb.Append(stValue);
				_listing._values.Add(assign);
			}
			text._sb.Append(" := ");
			text.AppendExpression(assign.RValue, parallelInput);
			text._sb.Append(';');
			foreach (IOperand output in assign.Outputs.List)
			{
				if (output != null && output != value)
				{
					text._sb.Append(' ');
					text.AppendAssignment(output, null, stValue);
				}
			}
			_listing.Append(text);
			_listing._sb.Append(' ');
			_sb.Append(stValue);
		}

		internal static string ValueName(IBoxTreeAssign assign)
		{
			return "__VALUE" + assign.Id;
		}

		internal static string BranchName(IBoxTreeDemux demux)
		{
			return "__BRANCH" + demux.VarId;
		}

		private void AppendCall(IBoxTreeBox box, IBoxTree parallelInput, bool bStatement)
		{
			// the instance as an operand of its own (its span: a breakpoint on the call box is on the instance)
			if (HasInstance(box))
			{
				AppendOperand(box.Instance);
			}
			else
			{
				_sb.Append(string.IsNullOrEmpty(box.BoxType) ? "???" : box.BoxType);
			}
			_sb.Append('(');
			IBoxTree[] inputs = box.InputItemList;
			string[] names = box.InputParams != null ? box.InputParams.Names : new string[0];
			IFlags2[] inputFlags = box is IBoxTreeBox6 ? ((IBoxTreeBox6)box).InputFlags : new IFlags2[0];
			for (int i = 0; i < inputs.Length; i++)
			{
				if (i > 0)
				{
					_sb.Append(", ");
				}
				if (i < names.Length && !string.IsNullOrEmpty(names[i]))
				{
					_sb.Append(names[i]).Append(" := ");
				}
				if (i < inputFlags.Length && inputFlags[i] != null && inputFlags[i].Negation)
				{
					_sb.Append("NOT ");
				}
				AppendExpression(inputs[i], parallelInput);
			}
			string[] outNames = box.OutputParams != null ? box.OutputParams.Names : new string[0];
			IOperand[] outputs = box.Outputs.List;
			// A call inside an expression writes its other connected outputs too, and after the call
			// the name of the output the tree goes on from (its null entry).
			if (bStatement || (HasInstance(box) && outNames.Length > 0))
			{
				for (int i = 0; i < outputs.Length; i++)
				{
					if (outputs[i] == null || string.IsNullOrEmpty(outputs[i].OperandExpr) || i >= outNames.Length || string.IsNullOrEmpty(outNames[i]))
					{
						continue;
					}
					if (_sb[_sb.Length - 1] != '(')
					{
						_sb.Append(", ");
					}
					_sb.Append(outNames[i]).Append(" => ");
					AppendOperand(outputs[i]);
				}
			}
			_sb.Append(')');
			int nMain = Array.IndexOf(outputs, null);
			if (!bStatement && HasInstance(box) && nMain >= 0 && nMain < outNames.Length && !string.IsNullOrEmpty(outNames[nMain]))
			{
				_sb.Append('.').Append(outNames[nMain]);
			}
			// the ST code an EXECUTE box runs, in braces after the call
			ISTSnippet snippet = box is IBoxTreeBox7 ? ((IBoxTreeBox7)box).STSnippet : null;
			if (snippet != null && snippet.Snippet != null && !string.IsNullOrEmpty(snippet.Snippet.TextDocument.Text))
			{
				_sb.Append(" { ").Append(snippet.Snippet.TextDocument.Text.Replace("\n", " ")).Append(" }");
			}
		}
	}

	/// <summary>Builds box trees from statement text ("a := b AND c;", "inst(IN := x);", "F(a, b);").</summary>
	public static class NWLTextParser
	{
		private static readonly string[] s_binary = { "OR", "XOR", "AND", "=", "<>", "<", ">", "<=", ">=", "+", "-", "*", "/", "MOD" };

		public static IBoxTree ParseStatement(string stText)
		{
			string st = (stText ?? string.Empty).Trim();
			while (st.EndsWith(";"))
			{
				st = st.Substring(0, st.Length - 1).TrimEnd();
			}
			if (st.Length == 0)
			{
				return null;
			}
			foreach (string stAssign in new string[] { ":=", " S=", " R=" })
			{
				int nAssign = IndexOfTopLevel(st, stAssign);
				if (nAssign > 0)
				{
					BoxTreeAssign assign = new BoxTreeAssign();
					NWLOperand output = new NWLOperand();
					output.OperandExpr = st.Substring(0, nAssign).Trim();
					if (stAssign == " S=")
					{
						((IFlags2)output.Flags).Set2 = true;
					}
					else if (stAssign == " R=")
					{
						((IFlags2)output.Flags).Reset = true;
					}
					assign.Outputs.AppendOutputItem(output);
					assign.RValue = ParseExpression(st.Substring(nAssign + stAssign.Length));
					return assign;
				}
			}
			return ParseExpression(st);
		}

		public static IBoxTree ParseExpression(string stText)
		{
			List<string> tokens = Tokenize(stText ?? string.Empty);
			int nPos = 0;
			IBoxTree tree = ParseBinary(tokens, ref nPos, 0);
			return tree ?? MakeOperand(string.Empty);
		}

		private static IBoxTree ParseBinary(List<string> tokens, ref int nPos, int nLevel)
		{
			if (nLevel >= s_binary.Length)
			{
				return ParseUnary(tokens, ref nPos);
			}
			IBoxTree left = ParseBinary(tokens, ref nPos, nLevel + 1);
			while (nPos < tokens.Count && string.Equals(tokens[nPos], s_binary[nLevel], StringComparison.OrdinalIgnoreCase))
			{
				nPos++;
				IBoxTree right = ParseBinary(tokens, ref nPos, nLevel + 1);
				string stBox = BoxTypeOf(s_binary[nLevel]);
				BoxTreeBox box = left as BoxTreeBox;
				if (box == null || box.BoxType != stBox || !IsExtensible(stBox) || box.Flags.Negation)
				{
					box = new BoxTreeBox();
					box.BoxType = stBox;
					box.CallType = Operator.Undefined;
					box.Instance.OperandExpr = null;
					box.AppendInputItem(left);
					// The main output (null: the tree goes on there), an output without a name.
					box.Outputs.AppendOutputItem(null);
					box.OutputParams.AppendParam(string.Empty, string.Empty);
				}
				box.AppendInputItem(right);
				left = box;
			}
			return left;
		}

		private static IBoxTree ParseUnary(List<string> tokens, ref int nPos)
		{
			if (nPos >= tokens.Count)
			{
				return null;
			}
			string tok = tokens[nPos];
			if (string.Equals(tok, "NOT", StringComparison.OrdinalIgnoreCase))
			{
				nPos++;
				IBoxTree inner = ParseUnary(tokens, ref nPos);
				if (inner != null)
				{
					inner.Flags.Negation = !inner.Flags.Negation;
				}
				return inner;
			}
			if (tok == "-" && nPos + 1 < tokens.Count && IsLiteralStart(tokens[nPos + 1]))
			{
				nPos += 2;
				return MakeOperand("-" + tokens[nPos - 1]);
			}
			if (tok == "(")
			{
				nPos++;
				IBoxTree inner = ParseBinary(tokens, ref nPos, 0);
				if (nPos < tokens.Count && tokens[nPos] == ")")
				{
					nPos++;
				}
				return inner;
			}
			nPos++;
			if (nPos < tokens.Count && tokens[nPos] == "(" && IsName(tok))
			{
				nPos++;
				BoxTreeBox box = new BoxTreeBox();
				box.BoxType = tok;
				bool bNamed = false;
				while (nPos < tokens.Count && tokens[nPos] != ")")
				{
					string stName = null;
					if (nPos + 2 < tokens.Count && tokens[nPos + 1] == "=>" && IsName(tokens[nPos]))
					{
						NWLOperand output = new NWLOperand();
						output.OperandExpr = tokens[nPos + 2];
						box.OutputParams.AppendParam(tokens[nPos], string.Empty);
						box.Outputs.AppendOutputItem(output);
						bNamed = true;
						nPos += 3;
						if (nPos < tokens.Count && tokens[nPos] == ",")
						{
							nPos++;
						}
						continue;
					}
					if (nPos + 1 < tokens.Count && tokens[nPos + 1] == ":=" && IsName(tokens[nPos]))
					{
						stName = tokens[nPos];
						bNamed = true;
						nPos += 2;
					}
					IBoxTree arg = ParseBinary(tokens, ref nPos, 0);
					box.AppendInputItem(arg ?? MakeOperand(string.Empty));
					box.InputParams.AppendParam(stName ?? string.Empty, string.Empty);
					if (nPos < tokens.Count && tokens[nPos] == ",")
					{
						nPos++;
					}
				}
				if (nPos < tokens.Count)
				{
					nPos++;
				}
				if (bNamed)
				{
					// Named parameters: a call of the function block instance of that name.
					box.Instance.OperandExpr = tok;
					box.CallType = Operator.FuncBlockCall;
				}
				else
				{
					box.Instance.OperandExpr = null;
					box.Outputs.AppendOutputItem(null);
					box.OutputParams.AppendParam(string.Empty, string.Empty);
				}
				return box;
			}
			return MakeOperand(tok);
		}

		private static BoxTreeOperand MakeOperand(string stExpr)
		{
			BoxTreeOperand op = new BoxTreeOperand();
			op.Operand.OperandExpr = stExpr;
			return op;
		}

		private static string BoxTypeOf(string stOperator)
		{
			switch (stOperator)
			{
				case "=": return "EQ";
				case "<>": return "NE";
				case "<": return "LT";
				case ">": return "GT";
				case "<=": return "LE";
				case ">=": return "GE";
				case "+": return "ADD";
				case "-": return "SUB";
				case "*": return "MUL";
				case "/": return "DIV";
				default: return stOperator.ToUpperInvariant();
			}
		}

		private static bool IsExtensible(string stBox)
		{
			return stBox == "AND" || stBox == "OR" || stBox == "XOR" || stBox == "ADD" || stBox == "MUL";
		}

		private static bool IsLiteralStart(string tok)
		{
			return tok.Length > 0 && char.IsDigit(tok[0]);
		}

		private static bool IsName(string tok)
		{
			return tok.Length > 0 && (char.IsLetter(tok[0]) || tok[0] == '_');
		}

		private static int IndexOfTopLevel(string st, string stWhat)
		{
			int nDepth = 0;
			for (int i = 0; i + stWhat.Length <= st.Length; i++)
			{
				char c = st[i];
				if (c == '(' || c == '[')
				{
					nDepth++;
				}
				else if (c == ')' || c == ']')
				{
					nDepth--;
				}
				else if (nDepth == 0 && string.CompareOrdinal(st, i, stWhat, 0, stWhat.Length) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>Splits into names/literals (with dots, brackets and quotes kept together), operators and parentheses.</summary>
		private static List<string> Tokenize(string st)
		{
			List<string> tokens = new List<string>();
			int i = 0;
			while (i < st.Length)
			{
				char c = st[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}
				if (c == '{' )
				{
					int nEnd = st.IndexOf('}', i);
					i = nEnd < 0 ? st.Length : nEnd + 1;
					continue;
				}
				string[] ops = { ":=", "=>", "<>", "<=", ">=", "(", ")", ",", "=", "<", ">", "+", "-", "*", "/" };
				string found = null;
				foreach (string op in ops)
				{
					if (string.CompareOrdinal(st, i, op, 0, op.Length) == 0)
					{
						found = op;
						break;
					}
				}
				if (found != null)
				{
					tokens.Add(found);
					i += found.Length;
					continue;
				}
				int nStart = i;
				int nBracket = 0;
				while (i < st.Length)
				{
					char d = st[i];
					if (d == '\'' || d == '"')
					{
						int nClose = st.IndexOf(d, i + 1);
						i = nClose < 0 ? st.Length : nClose + 1;
						continue;
					}
					if (d == '[')
					{
						nBracket++;
					}
					else if (d == ']')
					{
						nBracket--;
					}
					else if (nBracket == 0 && (char.IsWhiteSpace(d) || "(),:=<>+*/".IndexOf(d) >= 0 || (d == '-' && st.IndexOf('#', nStart, i - nStart) < 0)))
					{
						break;
					}
					i++;
				}
				if (i == nStart)
				{
					i++;
				}
				tokens.Add(st.Substring(nStart, i - nStart));
			}
			return tokens;
		}
	}

	/// <summary>Plain conversion between box trees and IL lines (load, operators with operand, store, set/reset, calls).</summary>
	public static class ILConverter
	{
		private static readonly string[] s_operators = { "AND", "OR", "XOR", "ADD", "SUB", "MUL", "DIV", "MOD", "GT", "GE", "EQ", "NE", "LE", "LT" };

		/// <summary>Appends the IL form of the tree; false if the tree has no plain IL form.</summary>
		public static bool TreeToIL(IBoxTree tree, List<IILStatement> lines)
		{
			List<IILStatement> result = new List<IILStatement>();
			IBoxTreeAssign assign = tree as IBoxTreeAssign;
			IBoxTreeBox box = tree as IBoxTreeBox;
			if (assign != null)
			{
				// A function block call feeding the assignment: CAL the instance, then load its main output.
				IBoxTreeBox call = assign.RValue as IBoxTreeBox;
				if (call != null && call.Instance != null && !string.IsNullOrEmpty(call.Instance.OperandExpr) && call.Instance.OperandExpr != "???")
				{
					string[] callOutputs = call.OutputParams.Names;
					if (callOutputs.Length == 0 || !TreeToIL(call, result))
					{
						return false;
					}
					NWLOperand mainOutput = new NWLOperand();
					mainOutput.OperandExpr = call.Instance.OperandExpr + "." + callOutputs[0];
					result.Add(MakeLine("LD", mainOutput, string.Empty));
				}
				else if (!Load(assign.RValue, result))
				{
					return false;
				}
				foreach (IOperand output in assign.Outputs.List)
				{
					if (output == null)
					{
						continue;
					}
					IFlags flags = output.Flags;
					IFlags2 flags2 = flags as IFlags2;
					string stOp = "ST";
					if (flags != null && flags.Jump)
					{
						stOp = "JMPC";
					}
					else if (flags != null && flags.Return)
					{
						stOp = "RETC";
					}
					else if (flags2 != null && flags2.Reset)
					{
						stOp = "R";
					}
					else if (flags != null && flags.Set)
					{
						stOp = "S";
					}
					else if (flags != null && flags.Negation)
					{
						stOp = "STN";
					}
					result.Add(MakeLine(stOp, output, string.Empty));
				}
			}
			else if (box != null && box.Instance != null && !string.IsNullOrEmpty(box.Instance.OperandExpr) && box.Instance.OperandExpr != "???")
			{
				StringBuilder sb = new StringBuilder("(");
				IBoxTree[] inputs = box.InputItemList;
				string[] names = box.InputParams.Names;
				for (int i = 0; i < inputs.Length; i++)
				{
					IBoxTreeOperand op = inputs[i] as IBoxTreeOperand;
					if (op == null || i >= names.Length || string.IsNullOrEmpty(names[i]))
					{
						return false;
					}
					if (sb.Length > 1)
					{
						sb.Append(", ");
					}
					sb.Append(names[i]).Append(" := ").Append(op.Operand.OperandExpr);
				}
				IOperand[] outputs = box.Outputs.List;
				string[] outNames = box.OutputParams.Names;
				for (int i = 0; i < outputs.Length; i++)
				{
					if (outputs[i] == null || string.IsNullOrEmpty(outputs[i].OperandExpr))
					{
						continue;
					}
					if (i >= outNames.Length || string.IsNullOrEmpty(outNames[i]))
					{
						return false;
					}
					if (sb.Length > 1)
					{
						sb.Append(", ");
					}
					sb.Append(outNames[i]).Append(" => ").Append(outputs[i].OperandExpr);
				}
				sb.Append(')');
				result.Add(MakeLine("CAL", box.Instance, sb.Length > 2 ? sb.ToString() : string.Empty));
			}
			else
			{
				return false;
			}
			lines.AddRange(result);
			return true;
		}

		private static bool Load(IBoxTree tree, List<IILStatement> result)
		{
			IBoxTreeOperand op = tree as IBoxTreeOperand;
			if (op != null)
			{
				bool bNeg = op.Flags.Negation || (op.Operand.Flags != null && op.Operand.Flags.Negation);
				result.Add(MakeLine(bNeg ? "LDN" : "LD", op.Operand, string.Empty));
				return true;
			}
			IBoxTreeBox box = tree as IBoxTreeBox;
			if (box == null || box.Flags.Negation || (box.Instance != null && !string.IsNullOrEmpty(box.Instance.OperandExpr) && box.Instance.OperandExpr != "???"))
			{
				return false;
			}
			IBoxTree[] inputs = box.InputItemList;
			string stType = (box.BoxType ?? string.Empty).ToUpperInvariant();
			if (inputs.Length < 2 || Array.IndexOf(s_operators, stType) < 0 || (inputs.Length > 2 && stType != "AND" && stType != "OR" && stType != "XOR" && stType != "ADD" && stType != "MUL"))
			{
				return false;
			}
			IFlags2[] inputFlags = box is IBoxTreeBox6 ? ((IBoxTreeBox6)box).InputFlags : new IFlags2[0];
			int nFirst = result.Count;
			if (!Load(inputs[0], result))
			{
				return false;
			}
			if (inputFlags.Length > 0 && inputFlags[0] != null && inputFlags[0].Negation)
			{
				if (!(inputs[0] is IBoxTreeOperand) || result[nFirst].Operator != "LD")
				{
					return false;
				}
				result[nFirst].Operator = "LDN";
			}
			for (int i = 1; i < inputs.Length; i++)
			{
				IBoxTreeOperand input = inputs[i] as IBoxTreeOperand;
				if (input == null)
				{
					return false;
				}
				bool bInputNegated = i < inputFlags.Length && inputFlags[i] != null && inputFlags[i].Negation;
				bool bNeg = bInputNegated ^ (input.Flags.Negation || (input.Operand.Flags != null && input.Operand.Flags.Negation));
				result.Add(MakeLine(stType + (bNeg ? "N" : string.Empty), input.Operand, string.Empty));
			}
			return true;
		}

		private static IILStatement MakeLine(string stOperator, IOperand operand, string stPostFix)
		{
			NWLILStatement line = new NWLILStatement();
			line.Operator = stOperator;
			line.Operand = CopyOperand(operand);
			line.PostFix = stPostFix;
			return line;
		}

		/// <summary>An operand with the same texts (flags are expressed by the IL operator).</summary>
		private static IOperand CopyOperand(IOperand operand)
		{
			NWLOperand copy = new NWLOperand();
			copy.Id = operand.Id;
			copy.OperandExpr = operand.OperandExpr;
			copy.Type = operand.Type;
			copy.Comment = operand.Comment;
			copy.Address = operand.Address;
			copy.SymbolComment = operand.SymbolComment;
			return copy;
		}

		/// <summary>The trees the IL lines stand for (a CAL box completed from its instance's declaration in the object); null if a line has no plain tree form.</summary>
		public static List<IBoxTree> ILToTrees(IList<IILStatement> lines, Guid objectGuid)
		{
			List<IBoxTree> trees = new List<IBoxTree>();
			IBoxTree acc = null;
			BoxTreeAssign assign = null;
			foreach (IILStatement line in lines)
			{
				string stOp = (line.Operator ?? string.Empty).Trim().ToUpperInvariant();
				string stOperand = line.Operand != null ? line.Operand.OperandExpr ?? string.Empty : string.Empty;
				if (stOp.Length == 0 && stOperand.Trim().Length == 0)
				{
					continue;
				}
				if (!string.IsNullOrEmpty(line.PreFix) && line.PreFix.Trim().Length > 0 && stOp != "CAL")
				{
					return null;
				}
				if (stOp == "LD" || stOp == "LDN")
				{
					if (acc != null && assign == null)
					{
						return null;
					}
					// "LD inst.Q" right after "CAL inst": the call feeds the assignment from its output Q (the box's main output).
					BoxTreeBox call = acc == null && assign == null && trees.Count > 0 ? trees[trees.Count - 1] as BoxTreeBox : null;
					int nMain = call != null && stOp == "LD" && stOperand.StartsWith(call.Instance.OperandExpr + ".") ? Array.IndexOf(call.OutputParams.Names, stOperand.Substring(call.Instance.OperandExpr.Length + 1)) : -1;
					if (nMain >= 0)
					{
						call.Outputs.RemoveOutputItem(nMain);
						call.Outputs.InsertOutputItem(nMain, null);
						trees.RemoveAt(trees.Count - 1);
						acc = call;
						continue;
					}
					assign = null;
					acc = MakeTreeOperand(line.Operand, stOp == "LDN");
				}
				else if (stOp == "ST" || stOp == "STN" || stOp == "S" || stOp == "R" || stOp == "JMPC" || stOp == "RETC")
				{
					if (acc == null)
					{
						return null;
					}
					if (assign == null)
					{
						assign = new BoxTreeAssign();
						assign.RValue = acc;
						trees.Add(assign);
					}
					IOperand output = CopyOperand(line.Operand);
					output.Flags.Negation = stOp == "STN";
					output.Flags.Set = stOp == "S";
					((IFlags2)output.Flags).Reset = stOp == "R";
					output.Flags.Jump = stOp == "JMPC";
					output.Flags.Return = stOp == "RETC";
					assign.Outputs.AppendOutputItem(output);
				}
				else if (stOp == "CAL")
				{
					if (acc != null && assign == null)
					{
						return null;
					}
					acc = null;
					assign = null;
					BoxTreeBox call = new BoxTreeBox();
					call.BoxType = stOperand;
					call.CallType = Operator.FuncBlockCall;
					call.Instance.OperandExpr = stOperand;
					string stArgs = (line.PostFix ?? string.Empty).Trim();
					if (stArgs.StartsWith("(") && stArgs.EndsWith(")"))
					{
						foreach (string stArg in stArgs.Substring(1, stArgs.Length - 2).Split(','))
						{
							int nOut = stArg.IndexOf("=>");
							if (nOut > 0)
							{
								call.OutputParams.AppendParam(stArg.Substring(0, nOut).Trim(), string.Empty);
								NWLOperand output = new NWLOperand();
								output.OperandExpr = stArg.Substring(nOut + 2).Trim();
								call.Outputs.AppendOutputItem(output);
								continue;
							}
							int n = stArg.IndexOf(":=");
							if (n <= 0)
							{
								if (stArg.Trim().Length == 0)
								{
									continue;
								}
								return null;
							}
							call.InputParams.AppendParam(stArg.Substring(0, n).Trim(), string.Empty);
							BoxTreeOperand arg = new BoxTreeOperand();
							arg.Operand.OperandExpr = stArg.Substring(n + 2).Trim();
							call.AppendInputItem(arg);
						}
					}
					CompleteCall(objectGuid, call, false);
					trees.Add(call);
				}
				else
				{
					bool bNeg = stOp.EndsWith("N") && Array.IndexOf(s_operators, stOp.Substring(0, stOp.Length - 1)) >= 0;
					string stType = bNeg ? stOp.Substring(0, stOp.Length - 1) : stOp;
					if (Array.IndexOf(s_operators, stType) < 0 || acc == null || assign != null)
					{
						return null;
					}
					BoxTreeBox box = acc as BoxTreeBox;
					if (box == null || box.BoxType != stType || (stType != "AND" && stType != "OR" && stType != "XOR" && stType != "ADD" && stType != "MUL"))
					{
						box = new BoxTreeBox();
						box.BoxType = stType;
						box.CallType = Operator.Undefined;
						box.Instance.OperandExpr = null;
						box.AppendInputItem(acc);
						// The main output (null: the tree goes on there), an output without a name, as the text parser gives it.
						box.Outputs.AppendOutputItem(null);
						box.OutputParams.AppendParam(string.Empty, string.Empty);
					}
					box.AppendInputItem(MakeTreeOperand(line.Operand, bNeg));
					acc = box;
				}
			}
			if (acc != null && assign == null)
			{
				return null;
			}
			return trees;
		}

		/// <summary>
		/// Completes a call box from its instance's declaration in the object, as the host's parser does
		/// with the declarations: the function block's type, the types of its inputs, and its outputs in
		/// its order (the first null where the tree goes on from the call, the others with the operands
		/// they had by name, or empty ones). A box whose instance is no function block stays as it is.
		/// </summary>
		public static void CompleteCall(Guid objectGuid, IBoxTreeBox box, bool bConnected)
		{
			LanguageModelManager model = global::PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.GetSharedInstance(typeof(ILanguageModelManager27), true) as LanguageModelManager;
			Variable variable;
			Signature declaring;
			Signature signature;
			if (box.Instance == null || string.IsNullOrEmpty(box.Instance.OperandExpr)
				|| !model.ResolveName(objectGuid, box.Instance.OperandExpr, out variable, out declaring, out signature)
				|| variable == null)
			{
				return;
			}
			signature = model.FindByName(variable.TypeText).FirstOrDefault();
			if (signature == null || signature.POUType != Operator.FuncBlockCall)
			{
				return;
			}
			box.BoxType = signature.OrgName;
			box.CallType = Operator.FuncBlockCall;
			IOperand4 instance = box.Instance as IOperand4;
			if (instance != null)
			{
				instance.IsInstance = true;
			}
			string[] inputNames = box.InputParams.Names;
			foreach (IVariable input in signature.AllInputs)
			{
				int nIndex = Array.FindIndex(inputNames, st => string.Equals(st, input.OrgName, StringComparison.OrdinalIgnoreCase));
				if (nIndex >= 0)
				{
					box.InputParams.SetType(inputNames[nIndex], ((Variable)input).TypeText);
				}
			}
			string[] givenNames = box.OutputParams.Names;
			IOperand[] given = box.Outputs.List;
			while (box.Outputs.List.Length > 0)
			{
				box.Outputs.RemoveOutputItem(0);
			}
			for (int i = givenNames.Length - 1; i >= 0; i--)
			{
				box.OutputParams.RemoveParam(i);
			}
			IVariable[] outputs = signature.Outputs;
			for (int i = 0; i < outputs.Length; i++)
			{
				box.OutputParams.AppendParam(outputs[i].OrgName, ((Variable)outputs[i]).TypeText);
				int nGiven = Array.FindIndex(givenNames, st => string.Equals(st, outputs[i].OrgName, StringComparison.OrdinalIgnoreCase));
				if (i == 0 && bConnected)
				{
					box.Outputs.AppendOutputItem(null);
				}
				else
				{
					box.Outputs.AppendOutputItem(nGiven >= 0 && nGiven < given.Length ? given[nGiven] : new NWLOperand());
				}
			}
		}

		private static IBoxTree MakeTreeOperand(IOperand operand, bool bNegated)
		{
			BoxTreeOperand op = new BoxTreeOperand();
			if (operand != null)
			{
				op.Operand = CopyOperand(operand);
			}
			op.Flags.Negation = bNegated;
			return op;
		}
	}
}
