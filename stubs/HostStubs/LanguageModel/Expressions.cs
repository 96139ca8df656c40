// Stand-in for the host's language model (Core.LanguageModel): statements and expressions of the parser, and its parser.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	public class SourcePosition : ISourcePosition
	{
		public SourcePosition(long lPosition)
		{
			Position = lPosition;
		}

		public long Position { get; private set; }
	}

	/// <summary>An expression: its text and, where the parser or the model knows it, its type.</summary>
	public class Expression : IExpression3
	{
		public Expression(string stText, ICompiledType type)
		{
			Text = stText;
			Type = type;
		}

		public string Text { get; private set; }

		public ICompiledType Type { get; set; }

		/// <summary>Set by the language model: resolves the expression as a variable in a scope.</summary>
		public Func<IScope, IVariable> Resolver { get; set; }

		public IVariable GetVariable(IScope scope)
		{
			return Resolver != null ? Resolver(scope) : null;
		}

		public override string ToString()
		{
			return Text;
		}
	}

	public class AddressExpression : Expression, IAddressExpression
	{
		public AddressExpression(string stAddress) : base(stAddress, null)
		{
		}
	}

	public class VariableExpression : Expression, IVariableExpression
	{
		public VariableExpression(string stName, ICompiledType type) : base(stName, type)
		{
		}

		public string Name
		{
			get { return Text; }
		}
	}

	public class CompoAccessExpression : Expression, ICompoAccessExpression
	{
		public CompoAccessExpression(IExpression left, IExpression right) : base(left + "." + right, right.Type)
		{
			Left = left;
			Right = right;
		}

		public IExpression Left { get; private set; }

		public IExpression Right { get; private set; }
	}

	public class IndexAccessExpression : Expression, IIndexAccessExpression
	{
		public IndexAccessExpression(string stText, IExpression[] accesses) : base(stText, null)
		{
			Accesses = accesses;
		}

		public IExpression[] Accesses { get; private set; }
	}

	public class AssignmentExpression : Expression, IAssignmentExpression
	{
		public AssignmentExpression(IExpression left, IExpression right) : base(left + " := " + right, left.Type)
		{
			LValue = left;
			RValue = right;
		}

		public IExpression LValue { get; private set; }

		public IExpression RValue { get; private set; }
	}

	public class Statement : IStatement
	{
		public Statement(long lPosition)
		{
			Position = new SourcePosition(lPosition);
		}

		public ISourcePosition Position { get; private set; }
	}

	public class ExpressionStatement : Statement, IExpressionStatement
	{
		public ExpressionStatement(IExpression expr, long lPosition) : base(lPosition)
		{
			Expr = expr;
		}

		public IExpression Expr { get; private set; }

		public override string ToString()
		{
			return Expr + ";";
		}
	}

	public class SequenceStatement : Statement, ISequenceStatement
	{
		public SequenceStatement(IStatement[] statements, long lPosition) : base(lPosition)
		{
			Statements = statements;
		}

		public IStatement[] Statements { get; private set; }

		public override string ToString()
		{
			return string.Join(Environment.NewLine, Statements.Select(s => s.ToString()));
		}
	}

	public class VariableDeclarationStatement : Statement, IVariableDeclarationStatement
	{
		public VariableDeclarationStatement(IExpression[] names, IType type, long lPosition) : base(lPosition)
		{
			VariableNames = names;
			DeclaredType = type;
		}

		public IType DeclaredType { get; private set; }

		public IExpression[] VariableNames { get; private set; }

		public override string ToString()
		{
			return string.Join(", ", VariableNames.Select(n => n.ToString())) + " : " + DeclaredType + ";";
		}
	}

	/// <summary>Parses statements, expressions, type texts and variable declarations from a scanner's text.</summary>
	public class Parser : IParser3
	{
		readonly List<ScannerToken> _tokens = new List<ScannerToken>();
		readonly LanguageModelManager _mgr;
		int _nIndex;

		public Parser(IScanner scanner, LanguageModelManager mgr)
		{
			_mgr = mgr;
			Scanner s = scanner as Scanner;
			string stText = s != null ? s.Text : string.Empty;
			int nPos = 0;
			ScannerToken tok;
			while ((tok = Scanner.ReadToken(stText, ref nPos)) != null)
			{
				if (tok.Type != TokenType.Whitespace && tok.Type != TokenType.LineFeed && tok.Type != TokenType.Comment && tok.Type != TokenType.Pragma2)
				{
					_tokens.Add(tok);
				}
			}
		}

		ScannerToken Peek
		{
			get { return _nIndex < _tokens.Count ? _tokens[_nIndex] : null; }
		}

		bool IsOp(ScannerToken tok, string stText)
		{
			return tok != null && (tok.Type == TokenType.Operator || tok.Type == TokenType.Keyword) && string.Equals(tok.Text, stText, StringComparison.OrdinalIgnoreCase);
		}

		public ISequenceStatement ParseStatement()
		{
			List<IStatement> list = new List<IStatement>();
			while (Peek != null)
			{
				long lPos = Peek.Offset;
				int nStart = _nIndex;
				while (Peek != null && !IsOp(Peek, ";"))
				{
					_nIndex++;
				}
				int nEnd = _nIndex;
				if (Peek != null)
				{
					_nIndex++;
				}
				if (nEnd > nStart)
				{
					list.Add(new ExpressionStatement(BuildExpression(nStart, nEnd), lPos));
				}
			}
			return new SequenceStatement(list.ToArray(), 0);
		}

		public ICompiledType ParseTypeDeclaration()
		{
			string stText = Join(_nIndex, _tokens.Count);
			_nIndex = _tokens.Count;
			return string.IsNullOrWhiteSpace(stText) ? null : _mgr.ParseType(stText);
		}

		public IExpression ParseExpression()
		{
			int nStart = _nIndex;
			_nIndex = _tokens.Count;
			int nEnd = _tokens.Count;
			if (nEnd > nStart && IsOp(_tokens[nEnd - 1], ";"))
			{
				nEnd--;
			}
			return nEnd > nStart ? BuildExpression(nStart, nEnd) : null;
		}

		public IStatement ParseVariableDeclarationList()
		{
			List<IStatement> list = new List<IStatement>();
			while (Peek != null)
			{
				long lPos = Peek.Offset;
				List<IExpression> names = new List<IExpression>();
				while (Peek != null && Peek.Type == TokenType.Identifier)
				{
					names.Add(new VariableExpression(Peek.Text, null));
					_nIndex++;
					if (IsOp(Peek, ","))
					{
						_nIndex++;
					}
				}
				if (names.Count == 0 || !IsOp(Peek, ":"))
				{
					return null;
				}
				_nIndex++;
				int nStart = _nIndex;
				while (Peek != null && !IsOp(Peek, ";") && !IsOp(Peek, ":="))
				{
					_nIndex++;
				}
				string stType = Join(nStart, _nIndex);
				while (Peek != null && !IsOp(Peek, ";"))
				{
					_nIndex++;
				}
				if (Peek != null)
				{
					_nIndex++;
				}
				if (string.IsNullOrWhiteSpace(stType))
				{
					return null;
				}
				list.Add(new VariableDeclarationStatement(names.ToArray(), _mgr.ParseType(stType), lPos));
			}
			return new SequenceStatement(list.ToArray(), 0);
		}

		string Join(int nStart, int nEnd)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = nStart; i < nEnd; i++)
			{
				bool bWord = char.IsLetterOrDigit(_tokens[i].Text[0]) || _tokens[i].Text[0] == '_';
				if (i > nStart && bWord && (char.IsLetterOrDigit(_tokens[i - 1].Text.Last()) || _tokens[i - 1].Text.Last() == '_' || _tokens[i - 1].Text == "]"))
				{
					sb.Append(' ');
				}
				sb.Append(_tokens[i].Text);
			}
			return sb.ToString();
		}

		/// <summary>Builds an expression from the tokens [nStart, nEnd): assignments, accesses a.b and a[i], addresses, others as text.</summary>
		IExpression BuildExpression(int nStart, int nEnd)
		{
			for (int i = nStart; i < nEnd; i++)
			{
				if (IsOp(_tokens[i], ":=") && i > nStart)
				{
					return new AssignmentExpression(BuildExpression(nStart, i), BuildExpression(i + 1, nEnd));
				}
			}
			IExpression access = BuildAccess(nStart, nEnd);
			if (access != null)
			{
				return access;
			}
			return new Expression(Join(nStart, nEnd), LiteralType(nStart, nEnd));
		}

		IExpression BuildAccess(int nStart, int nEnd)
		{
			if (nEnd - nStart == 1 && _tokens[nStart].Type == TokenType.Identifier && _tokens[nStart].Text.StartsWith("%"))
			{
				return new AddressExpression(_tokens[nStart].Text);
			}
			if (nEnd - nStart == 1 && _tokens[nStart].Type == TokenType.Identifier)
			{
				return new VariableExpression(_tokens[nStart].Text, null);
			}
			// a.b.c or a[i].b: the last component decides
			if (nEnd - nStart >= 3 && IsOp(_tokens[nEnd - 2], ".") && _tokens[nEnd - 1].Type == TokenType.Identifier)
			{
				IExpression left = BuildAccess(nStart, nEnd - 2);
				if (left != null)
				{
					return new CompoAccessExpression(left, new VariableExpression(_tokens[nEnd - 1].Text, null));
				}
			}
			if (nEnd - nStart >= 4 && IsOp(_tokens[nEnd - 1], "]"))
			{
				int nOpen = nEnd - 1;
				int nDepth = 0;
				for (; nOpen > nStart; nOpen--)
				{
					if (IsOp(_tokens[nOpen], "]"))
					{
						nDepth++;
					}
					else if (IsOp(_tokens[nOpen], "[") && --nDepth == 0)
					{
						break;
					}
				}
				IExpression left = nOpen > nStart ? BuildAccess(nStart, nOpen) : null;
				if (left != null)
				{
					List<IExpression> indexes = new List<IExpression>();
					int nFrom = nOpen + 1;
					for (int i = nOpen + 1; i <= nEnd - 1; i++)
					{
						if (i == nEnd - 1 || IsOp(_tokens[i], ","))
						{
							indexes.Add(BuildExpression(nFrom, i));
							nFrom = i + 1;
						}
					}
					return new IndexAccessExpression(Join(nStart, nEnd), indexes.ToArray());
				}
			}
			return null;
		}

		ICompiledType LiteralType(int nStart, int nEnd)
		{
			if (nEnd - nStart != 1)
			{
				return null;
			}
			return _mgr.LiteralType(_tokens[nStart].Type, _tokens[nStart].Text);
		}
	}
}
