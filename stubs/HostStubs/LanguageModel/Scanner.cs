// Stand-in for the host's language model (Core.LanguageModel): the IEC text scanner and the line scanner that colours text chunks.
using System;
using System.Collections.Generic;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>A token of the scanner: its type, where it stands in the text and, for operators and types, its operator.</summary>
	public class ScannerToken : IToken, ILineScannerToken
	{
		public ScannerToken(TokenType type, int nOffset, int nLength, string stText, Operator op)
		{
			Type = type;
			Offset = nOffset;
			Length = nLength;
			Text = stText;
			Op = op;
		}

		public TokenType Type { get; set; }

		public int Offset { get; private set; }

		public int Length { get; private set; }

		public int LineOffset
		{
			get { return Offset; }
		}

		public string Text { get; private set; }

		public Operator Op { get; private set; }

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>
	/// Scans IEC 61131-3 text into tokens: identifiers, keywords, type names, literals, operators,
	/// comments, pragmas, whitespace and line breaks.
	/// The four flags of <see cref="LanguageModelManager.CreateScanner"/>: line breaks are tokens;
	/// whitespace is a token; comments are tokens; pragmas are tokens. A scan that keeps whitespace
	/// ends with NIL, a scan with line breaks only ends with a LineFeed, a plain scan with Unknown.
	/// </summary>
	public class Scanner : IScanner
	{
		// ---- the operator table: words and symbols of the language ----

		static readonly Dictionary<string, Operator> s_operators = new Dictionary<string, Operator>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<Operator, string> s_operatorTexts = new Dictionary<Operator, string>();
		static readonly string[] s_elementaryTypes =
		{
			"BOOL", "BIT", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT",
			"REAL", "LREAL", "STRING", "WSTRING", "TIME", "TIME_OF_DAY", "TOD", "DATE", "DATE_AND_TIME", "DT", "LTIME", "CHAR", "WCHAR",
		};
		static readonly HashSet<string> s_keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"PROGRAM", "END_PROGRAM", "FUNCTION", "END_FUNCTION", "FUNCTION_BLOCK", "END_FUNCTION_BLOCK", "METHOD", "END_METHOD",
			"PROPERTY", "END_PROPERTY", "ACTION", "END_ACTION", "INTERFACE", "END_INTERFACE", "TYPE", "END_TYPE", "STRUCT", "END_STRUCT",
			"VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_GLOBAL", "VAR_EXTERNAL", "VAR_TEMP", "VAR_STAT", "VAR_INST", "END_VAR",
			"CONSTANT", "RETAIN", "PERSISTENT", "AT", "ARRAY", "OF", "POINTER", "REFERENCE", "TO", "EXTENDS", "IMPLEMENTS",
			"IF", "THEN", "ELSIF", "ELSE", "END_IF", "CASE", "END_CASE", "FOR", "BY", "DO", "END_FOR", "WHILE", "END_WHILE",
			"REPEAT", "UNTIL", "END_REPEAT", "EXIT", "CONTINUE", "RETURN", "JMP", "THIS", "SUPER", "PUBLIC", "PRIVATE", "PROTECTED",
			"INTERNAL", "FINAL", "ABSTRACT",
		};

		const int FirstExtraOperator = 160;
		const int FirstTypeOperator = 400;

		static Scanner()
		{
			// box kinds the network model names
			AddOperator("AND", Operator.And);
			AddOperator("OR", Operator.Or);
			AddOperator("MUX", Operator.Mux);
			AddOperator("SEL", Operator.Sel);
			AddOperator("LIMIT", Operator.Limit);
			AddOperator("MOVE", Operator.Contact);
			AddOperator(":=", Operator.Assign);
			AddOperator("=", (Operator)127);
			AddOperator("(", Operator.ParenthOpen);
			AddOperator(")", Operator.ParenthClose);
			AddOperator("[", Operator.BracketOpen);
			AddOperator("]", Operator.BracketClose);
			AddOperator(",", Operator.Comma);
			AddOperator(".", Operator.Dot);
			AddOperator("^", Operator.DerefAccess);
			AddOperator("ADR", Operator.AdrOfAccess);
			AddOperator("CAL", Operator.Call);
			AddOperator("CALC", Operator.CallIfAssign);
			AddOperator("CALCN", Operator.CallReference);
			AddOperator("RET", Operator.RetCall);
			AddOperator("RETC", Operator.RETC_t);
			AddOperator("RETCN", Operator.RetCallNeg);
			AddOperator("LD", Operator.Load);
			AddOperator("LDN", Operator.LoadNeg);
			AddOperator("JMPC", Operator.JMPC);
			// the other IEC operators only the scanner names
			string[] astOthers =
			{
				"ADD", "SUB", "MUL", "DIV", "MOD", "EXPT", "NOT", "XOR", "AND_THEN", "OR_ELSE", "GT", "GE", "EQ", "NE", "LE", "LT",
				"MAX", "MIN", "ABS", "SQRT", "LN", "LOG", "EXP", "SIN", "COS", "TAN", "ASIN", "ACOS", "ATAN",
				"SHL", "SHR", "ROL", "ROR", "TRUNC", "SIZEOF", "INDEXOF", "BITADR",
				"ANDN", "ORN", "XORN", "ST", "STN", "S", "R", "JMPCN",
				"+", "-", "*", "/", "<", ">", "<=", ">=", "<>", "=>", ";", ":", "#", "&", "**", "..",
			};
			for (int i = 0; i < astOthers.Length; i++)
			{
				AddOperator(astOthers[i], (Operator)(FirstExtraOperator + i));
			}
			for (int i = 0; i < s_elementaryTypes.Length; i++)
			{
				s_operatorTexts[(Operator)(FirstTypeOperator + i)] = s_elementaryTypes[i];
			}
		}

		static void AddOperator(string stText, Operator op)
		{
			s_operators[stText] = op;
			if (!s_operatorTexts.ContainsKey(op))
			{
				s_operatorTexts[op] = stText;
			}
		}

		/// <summary>The operator value of a word or symbol, 0 when it is none.</summary>
		public static Operator LookupOperator(string stText)
		{
			Operator op;
			return s_operators.TryGetValue(stText, out op) ? op : 0;
		}

		public static bool IsElementaryType(string stName)
		{
			return ElementaryTypeIndex(stName) >= 0;
		}

		static int ElementaryTypeIndex(string stName)
		{
			for (int i = 0; i < s_elementaryTypes.Length; i++)
			{
				if (string.Equals(s_elementaryTypes[i], stName, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		public static bool IsKeyword(string stName)
		{
			return s_keywords.Contains(stName);
		}

		// ---- the scan ----

		readonly string _stText;
		readonly bool _bLineFeeds;
		readonly bool _bWhitespace;
		readonly bool _bComments;
		readonly bool _bPragmas;
		int _nPos;

		public Scanner(string stText, bool bLineFeeds, bool bWhitespace, bool bComments, bool bPragmas)
		{
			_stText = stText ?? string.Empty;
			_bLineFeeds = bLineFeeds;
			_bWhitespace = bWhitespace;
			_bComments = bComments;
			_bPragmas = bPragmas;
		}

		public string Text
		{
			get { return _stText; }
		}

		public bool AllowMultipleUnderlines { get; set; }

		public TokenType GetNext(out IToken token)
		{
			while (true)
			{
				ScannerToken tok = ReadToken(_stText, ref _nPos);
				if (tok == null)
				{
					TokenType end = _bWhitespace ? TokenType.NIL : (_bLineFeeds ? TokenType.LineFeed : TokenType.Unknown);
					token = new ScannerToken(end, _stText.Length, 0, string.Empty, 0);
					return end;
				}
				switch (tok.Type)
				{
					case TokenType.Whitespace:
						if (_bWhitespace)
						{
							break;
						}
						continue;
					case TokenType.LineFeed:
						if (_bLineFeeds || _bWhitespace)
						{
							break;
						}
						continue;
					case TokenType.Comment:
						if (_bComments || _bLineFeeds)
						{
							break;
						}
						continue;
					case TokenType.Pragma2:
						if (_bPragmas)
						{
							break;
						}
						continue;
				}
				token = tok;
				return tok.Type;
			}
		}

		/// <summary>Reads the token at nPos and moves nPos behind it; null at the end of the text.</summary>
		public static ScannerToken ReadToken(string s, ref int nPos)
		{
			if (nPos >= s.Length)
			{
				return null;
			}
			int nStart = nPos;
			char c = s[nPos];
			if (c == '\r' || c == '\n')
			{
				nPos += (c == '\r' && nPos + 1 < s.Length && s[nPos + 1] == '\n') ? 2 : 1;
				return Make(s, TokenType.LineFeed, nStart, nPos, 0);
			}
			if (char.IsWhiteSpace(c))
			{
				while (nPos < s.Length && char.IsWhiteSpace(s[nPos]) && s[nPos] != '\r' && s[nPos] != '\n')
				{
					nPos++;
				}
				return Make(s, TokenType.Whitespace, nStart, nPos, 0);
			}
			if (c == '/' && nPos + 1 < s.Length && s[nPos + 1] == '/')
			{
				while (nPos < s.Length && s[nPos] != '\r' && s[nPos] != '\n')
				{
					nPos++;
				}
				return Make(s, TokenType.Comment, nStart, nPos, 0);
			}
			if ((c == '(' && nPos + 1 < s.Length && s[nPos + 1] == '*') || (c == '/' && nPos + 1 < s.Length && s[nPos + 1] == '*'))
			{
				string stEnd = c == '(' ? "*)" : "*/";
				int nEnd = s.IndexOf(stEnd, nPos + 2, StringComparison.Ordinal);
				nPos = nEnd < 0 ? s.Length : nEnd + 2;
				return Make(s, TokenType.Comment, nStart, nPos, 0);
			}
			if (c == '{')
			{
				int nEnd = s.IndexOf('}', nPos + 1);
				nPos = nEnd < 0 ? s.Length : nEnd + 1;
				return Make(s, TokenType.Pragma2, nStart, nPos, 0);
			}
			if (c == '\'' || c == '"')
			{
				nPos++;
				while (nPos < s.Length && s[nPos] != c)
				{
					nPos += s[nPos] == '$' ? 2 : 1;
				}
				nPos = Math.Min(nPos + 1, s.Length);
				return Make(s, TokenType.StringVal, nStart, nPos, c == '\'' ? ScannerOperator.Apostrophe : ScannerOperator.Quotation);
			}
			if (c == '%')
			{
				nPos++;
				while (nPos < s.Length && (char.IsLetterOrDigit(s[nPos]) || s[nPos] == '.' || s[nPos] == '*'))
				{
					nPos++;
				}
				return Make(s, TokenType.Identifier, nStart, nPos, 0);
			}
			if (char.IsDigit(c))
			{
				return ReadNumber(s, ref nPos, nStart, TokenType.IntVal);
			}
			if (char.IsLetter(c) || c == '_')
			{
				while (nPos < s.Length && (char.IsLetterOrDigit(s[nPos]) || s[nPos] == '_'))
				{
					nPos++;
				}
				string stWord = s.Substring(nStart, nPos - nStart);
				if (nPos < s.Length && s[nPos] == '#')
				{
					return ReadTypedLiteral(s, ref nPos, nStart, stWord);
				}
				return ClassifyWord(s, nStart, nPos, stWord);
			}
			// symbols: longest match first
			foreach (int nLen in new int[] { 2, 1 })
			{
				if (nPos + nLen <= s.Length)
				{
					string stSym = s.Substring(nPos, nLen);
					Operator op;
					if (s_operators.TryGetValue(stSym, out op))
					{
						nPos += nLen;
						return Make(s, TokenType.Operator, nStart, nPos, op);
					}
				}
			}
			nPos++;
			return Make(s, TokenType.Unknown, nStart, nPos, 0);
		}

		static ScannerToken Make(string s, TokenType type, int nStart, int nEnd, Operator op)
		{
			return new ScannerToken(type, nStart, nEnd - nStart, s.Substring(nStart, nEnd - nStart), op);
		}

		static ScannerToken ReadNumber(string s, ref int nPos, int nStart, TokenType type)
		{
			while (nPos < s.Length && (char.IsLetterOrDigit(s[nPos]) || s[nPos] == '_'))
			{
				nPos++;
			}
			if (nPos < s.Length && s[nPos] == '#')
			{
				// based literal 16#FF, 2#1010
				nPos++;
				while (nPos < s.Length && (char.IsLetterOrDigit(s[nPos]) || s[nPos] == '_'))
				{
					nPos++;
				}
				return Make(s, type, nStart, nPos, 0);
			}
			if (nPos + 1 < s.Length && s[nPos] == '.' && char.IsDigit(s[nPos + 1]))
			{
				nPos++;
				while (nPos < s.Length && (char.IsDigit(s[nPos]) || s[nPos] == '_'))
				{
					nPos++;
				}
				type = TokenType.RealVal;
			}
			if (nPos < s.Length && (s[nPos] == 'e' || s[nPos] == 'E'))
			{
				int nSave = nPos;
				nPos++;
				if (nPos < s.Length && (s[nPos] == '+' || s[nPos] == '-'))
				{
					nPos++;
				}
				if (nPos < s.Length && char.IsDigit(s[nPos]))
				{
					while (nPos < s.Length && char.IsDigit(s[nPos]))
					{
						nPos++;
					}
					type = TokenType.RealVal;
				}
				else
				{
					nPos = nSave;
				}
			}
			return Make(s, type, nStart, nPos, 0);
		}

		static ScannerToken ReadTypedLiteral(string s, ref int nPos, int nStart, string stPrefix)
		{
			string p = stPrefix.ToUpperInvariant();
			TokenType type;
			switch (p)
			{
				case "T":
				case "TIME":
				case "LT":
				case "LTIME":
					type = TokenType.TimeVal;
					break;
				case "D":
				case "DATE":
					type = TokenType.DateVal;
					break;
				case "DT":
				case "DATE_AND_TIME":
					type = TokenType.DTVal;
					break;
				case "TOD":
				case "TIME_OF_DAY":
					type = TokenType.TODVal;
					break;
				case "REAL":
				case "LREAL":
					type = TokenType.RealVal;
					break;
				default:
					type = TokenType.IntVal;
					break;
			}
			nPos++; // '#'
			if (nPos < s.Length && (s[nPos] == '\'' || s[nPos] == '"'))
			{
				ScannerToken str = ReadToken(s, ref nPos);
				return Make(s, TokenType.StringVal, nStart, nPos, str.Op);
			}
			if (nPos < s.Length && (s[nPos] == '-' || s[nPos] == '+'))
			{
				nPos++;
			}
			while (nPos < s.Length && (char.IsLetterOrDigit(s[nPos]) || s[nPos] == '_' || s[nPos] == '#'
				|| ((s[nPos] == '.' || s[nPos] == ':' || s[nPos] == '-') && nPos + 1 < s.Length && char.IsLetterOrDigit(s[nPos + 1]))))
			{
				nPos++;
			}
			return Make(s, type, nStart, nPos, 0);
		}

		static ScannerToken ClassifyWord(string s, int nStart, int nEnd, string stWord)
		{
			if (string.Equals(stWord, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(stWord, "FALSE", StringComparison.OrdinalIgnoreCase))
			{
				return Make(s, TokenType.IntVal, nStart, nEnd, 0);
			}
			Operator opFrom, opTo;
			if (SplitConversion(stWord, out opFrom, out opTo))
			{
				return Make(s, TokenType.Operator, nStart, nEnd, Operator.Conversion);
			}
			Operator op;
			if (s_operators.TryGetValue(stWord, out op))
			{
				return Make(s, TokenType.Operator, nStart, nEnd, op);
			}
			int nType = ElementaryTypeIndex(stWord);
			if (nType >= 0)
			{
				return Make(s, TokenType.Type, nStart, nEnd, (Operator)(FirstTypeOperator + nType));
			}
			if (s_keywords.Contains(stWord))
			{
				return Make(s, TokenType.Keyword, nStart, nEnd, 0);
			}
			return Make(s, TokenType.Identifier, nStart, nEnd, 0);
		}

		static bool SplitConversion(string stWord, out Operator opFrom, out Operator opTo)
		{
			opFrom = 0;
			opTo = 0;
			int n = stWord.IndexOf("_TO_", StringComparison.OrdinalIgnoreCase);
			if (n <= 0)
			{
				return false;
			}
			int nFrom = ElementaryTypeIndex(stWord.Substring(0, n));
			int nTo = ElementaryTypeIndex(stWord.Substring(n + 4));
			if (nFrom < 0 || nTo < 0)
			{
				return false;
			}
			opFrom = (Operator)(FirstTypeOperator + nFrom);
			opTo = (Operator)(FirstTypeOperator + nTo);
			return true;
		}

		public string GetTokenText(IToken token)
		{
			ScannerToken tok = token as ScannerToken;
			return tok != null ? tok.Text : string.Empty;
		}

		public Operator GetOperator(IToken token)
		{
			ScannerToken tok = token as ScannerToken;
			return tok != null ? tok.Op : 0;
		}

		public void GetConversion(IToken token, out Operator opFrom, out Operator opTo)
		{
			SplitConversion(GetTokenText(token), out opFrom, out opTo);
		}

		public string GetOperatorText(Operator op)
		{
			string stText;
			return s_operatorTexts.TryGetValue(op, out stText) ? stText : string.Empty;
		}

		public string[] GetConversionOperators()
		{
			List<string> list = new List<string>();
			foreach (string stFrom in s_elementaryTypes)
			{
				foreach (string stTo in s_elementaryTypes)
				{
					if (stFrom != stTo)
					{
						list.Add(stFrom + "_TO_" + stTo);
					}
				}
			}
			return list.ToArray();
		}

		public void SetPosition(IToken token)
		{
			ScannerToken tok = token as ScannerToken;
			if (tok != null)
			{
				_nPos = tok.Offset;
			}
		}

		public string GetComment(IToken token)
		{
			string stText = GetTokenText(token);
			if (stText.StartsWith("//"))
			{
				return stText.Substring(2).Trim();
			}
			if (stText.StartsWith("(*") || stText.StartsWith("/*"))
			{
				return stText.Substring(2, Math.Max(0, stText.Length - 4)).Trim();
			}
			return stText;
		}
	}

	/// <summary>What the line scanner carries from one line to the next: an open block comment.</summary>
	public class LineScannerContext : ILineScannerContext
	{
		public LineScannerContext(string stOpenCommentEnd)
		{
			OpenCommentEnd = stOpenCommentEnd;
		}

		/// <summary>"*)" or "*/" while a block comment runs over the line end; null otherwise.</summary>
		public string OpenCommentEnd { get; private set; }
	}

	/// <summary>Scans one line at a time into tokens with the line scanner's token types (for colouring).</summary>
	public class LineScanner : ILineScanner
	{
		public ILineScannerContext ScanLine(IScanner scanner, string stLine, ILineScannerContext context, bool bWithWhitespace, out ILineScannerToken[] tokens)
		{
			List<ILineScannerToken> list = new List<ILineScannerToken>();
			stLine = stLine ?? string.Empty;
			int nPos = 0;
			LineScannerContext lc = context as LineScannerContext;
			string stOpen = lc != null ? lc.OpenCommentEnd : null;
			if (stOpen != null)
			{
				int nEnd = stLine.IndexOf(stOpen, StringComparison.Ordinal);
				nPos = nEnd < 0 ? stLine.Length : nEnd + 2;
				list.Add(new ScannerToken(TokenType.C_COMMENT, 0, nPos, stLine.Substring(0, nPos), 0));
				if (nEnd >= 0)
				{
					stOpen = null;
				}
			}
			while (nPos < stLine.Length)
			{
				int nStart = nPos;
				ScannerToken tok = Scanner.ReadToken(stLine, ref nPos);
				string stText = tok.Text;
				TokenType type;
				switch (tok.Type)
				{
					case TokenType.Whitespace:
						type = TokenType.WHITESPACE;
						break;
					case TokenType.LineFeed:
						type = TokenType.EOL;
						break;
					case TokenType.Comment:
						type = stText.StartsWith("///") ? TokenType.DOC_COMMENT : TokenType.C_COMMENT;
						if ((stText.StartsWith("(*") && !(stText.Length >= 4 && stText.EndsWith("*)")))
							|| (stText.StartsWith("/*") && !(stText.Length >= 4 && stText.EndsWith("*/"))))
						{
							stOpen = stText.StartsWith("(*") ? "*)" : "*/";
						}
						break;
					case TokenType.Pragma2:
						// a closed pragma; one left open at the line end is marked as an error
						type = stText.EndsWith("}") ? TokenType.PARAMETER_PRAGMA : TokenType.PRAGMA;
						break;
					case TokenType.IntVal:
						type = stText.Contains("#") ? (stText.StartsWith("16#") ? TokenType.HEX_LITERAL : TokenType.INT_LITERAL)
							: (char.IsLetter(stText[0]) ? TokenType.BOOL_LITERAL : TokenType.INT_LITERAL);
						break;
					case TokenType.RealVal:
						type = TokenType.REAL_LITERAL;
						break;
					case TokenType.TimeVal:
						type = TokenType.TIME_LITERAL;
						break;
					case TokenType.DateVal:
						type = TokenType.DATE_LITERAL;
						break;
					case TokenType.DTVal:
						type = TokenType.DT_LITERAL;
						break;
					case TokenType.TODVal:
						type = TokenType.TOD_LITERAL;
						break;
					case TokenType.StringVal:
						type = stText.EndsWith("\"") ? TokenType.WSTRING_LITERAL : TokenType.DQ_STRING_LITERAL;
						break;
					case TokenType.Keyword:
					case TokenType.Type:
					case TokenType.Operator:
						// words and symbols alike; the colouring tells them apart by the first letter
						type = TokenType.KEYWORD;
						break;
					case TokenType.Identifier:
						type = stText.StartsWith("%") ? TokenType.DIRECT_VARIABLE_ADDRESS : TokenType.IDENTIFIER;
						break;
					default:
						type = TokenType.IDENTIFIER;
						break;
				}
				if (type == TokenType.WHITESPACE && !bWithWhitespace)
				{
					continue;
				}
				list.Add(new ScannerToken(type, nStart, nPos - nStart, stText, tok.Op));
			}
			tokens = list.ToArray();
			return new LineScannerContext(stOpen);
		}
	}
}
