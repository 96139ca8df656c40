using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Helper class for token handling
	/// </summary>
	public static class TokenMarker
	{
		#region Private static variables

		/// <summary>
		/// The set uses OrdinalIgnoreCase, so "OR", "or" and "Or" all match one entry, and the
		/// uppercase entries added below match lowercase input as well.
		/// </summary>
		private static HashSet<String> s_pragmaKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		#endregion

		#region Public class variables

		/// <summary>
		/// These ids from 10 to 26, plus 100, are the values TextChunkTokenizer stores in
		/// NWLSynChunk.Id. Whitespace chunks get Token.WHITESPACE instead, which is not declared
		/// here.
		/// </summary>
		public const byte BOOLEAN = 10;

		public const byte DATE = 11;

		public const byte DATE_AND_TIME = 12;

		public const byte DURATION = 13;

		public const byte TIME_OF_DAY = 14;

		public const byte DOUBLE_BYTE_STRING = 15;

		public const byte SINGLE_BYTE_STRING = 16;

		public const byte INTEGER = 17;

		public const byte REAL = 18;

		public const byte COMMENT = 19;

		public const byte PRAGMA = 20;

		public const byte DIRECT_VARIABLE = 21;

		public const byte IDENTIFIER = 22;

		public const byte OPERATOR = 23;

		public const byte KEYWORD = 24;
		
		public const byte DOC_COMMENT = 25;
		
		public const byte REGION_PRAGMA = 26;

		public const byte ERROR = 100;

		#endregion

		#region Constructor

		/// <summary>
		/// The static constructor runs once, before TokenMarker is first used, so the set is full
		/// by the time IsPragmaKeyword reads it.
		/// </summary>
		static TokenMarker()
		{
			s_pragmaKeywords.Add("flow");
			s_pragmaKeywords.Add("noflow");
			s_pragmaKeywords.Add("bp");
			s_pragmaKeywords.Add("nobp");
			s_pragmaKeywords.Add("bp2");
			s_pragmaKeywords.Add("nobp2");
			s_pragmaKeywords.Add("p");
			s_pragmaKeywords.Add("bpdef");
			s_pragmaKeywords.Add("succ");
			s_pragmaKeywords.Add("error");
			s_pragmaKeywords.Add("fatalerror");
			s_pragmaKeywords.Add("warning");
			s_pragmaKeywords.Add("info");
			s_pragmaKeywords.Add("text");
			s_pragmaKeywords.Add("attribute");
			s_pragmaKeywords.Add("define");
			s_pragmaKeywords.Add("undefine");
			s_pragmaKeywords.Add("include");
			s_pragmaKeywords.Add("defined");
			s_pragmaKeywords.Add("variable");
			s_pragmaKeywords.Add("type");
			s_pragmaKeywords.Add("task");
			s_pragmaKeywords.Add("xref");
			s_pragmaKeywords.Add("resource");
			s_pragmaKeywords.Add("implicit");
			s_pragmaKeywords.Add("allowpaths");
			s_pragmaKeywords.Add("messageguid");
			s_pragmaKeywords.Add("on");
			s_pragmaKeywords.Add("off");
			s_pragmaKeywords.Add("from");
			s_pragmaKeywords.Add("pou");
			s_pragmaKeywords.Add("hastype");
			s_pragmaKeywords.Add("hasattribute");
			s_pragmaKeywords.Add("assert");
			s_pragmaKeywords.Add("hasvalue");
			s_pragmaKeywords.Add("hasconstantvalue");
			s_pragmaKeywords.Add("OR");
			s_pragmaKeywords.Add("AND");
			s_pragmaKeywords.Add("NOT");
			s_pragmaKeywords.Add("show_compile");
			s_pragmaKeywords.Add("show_precompile");
			s_pragmaKeywords.Add("isenumtype");
			s_pragmaKeywords.Add("disable");
			s_pragmaKeywords.Add("restore");
		}

		#endregion

		#region Static public methods

		/// <summary>
		/// Determines wether an identifier is a pragma keyword specified by the ElreVia IEC 61131-3 standard
		/// </summary>
		/// <param name="st"></param>
		/// <returns></returns>
		public static bool IsPragmaKeyword(string st)
		{
			// A null argument returns false through the short-circuit and never reaches the set.
			// Because the comparer ignores case, "FLOW" returns true and "flows" returns false.
			return(st != null && s_pragmaKeywords.Contains(st));
		}
		#endregion

	}

	/// <summary>
	/// Helper class to store name, id and count of chunks
	/// </summary>
	public class NWLSynChunk
	{
		#region Public methods

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stText">Text to be stored</param>
		/// <param name="id">Id to be assigned to the text</param>
		public NWLSynChunk(string stText, byte id)
		{
			// Text and Id are get-only, so a chunk cannot change after it is built here.
			Text = stText;
			Id = id;
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Text to be stored
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// Token id assigned to the text
		/// </summary>
		public byte Id { get; }

		#endregion
	}

	/// <summary>
	/// Class to create chunks of text by splitting it at white space > to be converted to runs
	/// </summary>
	public class TextChunkTokenizer
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stText">Text to be tokenized</param>
		public TextChunkTokenizer(string stText)
		{
			Chunks = new List<NWLSynChunk>();

			// One scanner is created over the whole text, but it is used only through the per-line
			// ScanLine calls below.
			IScanner scanner = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).CreateScanner(stText, true, true, true, true);
			Debug.Assert(scanner != null);

			// ReadLine removes the line terminators. Each line is scanned on its own, and token
			// offsets are counted from the start of that line.
			StringReader reader = new StringReader(stText);
			ILineScanner lineScanner = APEnvironment.CreateLineScanner();
			Debug.Assert(lineScanner != null);
			// The context starts as null for the first line. After that, each ScanLine result is
			// passed into the next call, so scanner state from one line carries into the scanning
			// of the following line.
			ILineScannerContext sourcelc = null;

			string stLine;
			while ((stLine = reader.ReadLine()) != null)
			{
				ILineScannerToken[] tokenArray;
				sourcelc = lineScanner.ScanLine(scanner, stLine, sourcelc, true, out tokenArray);
				Debug.Assert(tokenArray != null);

				// Every case cuts the token's text with Substring(token.LineOffset, token.Length).
				// This throws if the scanner reports a range that lies outside stLine.
				foreach (ILineScannerToken token in tokenArray)
				{
					switch (token.Type)
					{
						case TokenType.BOOL_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.BOOLEAN));
							break;

						case TokenType.C_COMMENT:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.COMMENT));
							break;

						case TokenType.DOC_COMMENT:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.DOC_COMMENT));
							break;

						case TokenType.PARAMETER_PRAGMA:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.PRAGMA));
							break;

						case TokenType.DATE_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.DATE));
							break;

						case TokenType.DT_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.DATE_AND_TIME));
							break;

						case TokenType.HARDWAREADDRESS_LITERAL:
						case TokenType.DIRECT_VARIABLE_ADDRESS:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.DIRECT_VARIABLE));
							break;

						case TokenType.HEX_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.DOUBLE_BYTE_STRING));
							break;

						case TokenType.KW_DURATION:
						case TokenType.TIME_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.DURATION));
							break;

						// The default label is part of this group, so any token type that is not
						// listed gets the IDENTIFIER id. Its position in the middle of the switch
						// makes no difference to which case is matched.
						case TokenType.IDENTIFIER:
						case TokenType.VARIABLE_INSTANCE_REFERENCE:
						default:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.IDENTIFIER));
							break;

						case TokenType.INT_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.INTEGER));
							break;

						// A keyword whose first character is a letter, such as "IF", gets KEYWORD.
						// A keyword that starts with any other character, such as a symbol, gets
						// OPERATOR. Char.IsLetter(string, 0) throws if the token text is empty.
						case TokenType.KEYWORD:
							if (Char.IsLetter(stLine.Substring(token.LineOffset, token.Length), 0))
							{
								this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.KEYWORD));
							}
							else
							{
								this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.OPERATOR));
							}
							break;

						case TokenType.REAL_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.REAL));
							break;

						case TokenType.DQ_STRING_LITERAL:
						case TokenType.WSTRING_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.SINGLE_BYTE_STRING));
							break;

						case TokenType.TOD_LITERAL:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.TIME_OF_DAY));
							break;

						// Whitespace and end-of-line tokens are tagged with Token.WHITESPACE
						// rather than with a TokenMarker constant. CreateChunks still splits them,
						// but they contain only whitespace, so each one usually becomes a single
						// chunk.
						case TokenType.EOL:
						case TokenType.WHITESPACE:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), Token.WHITESPACE));
							break;

						case TokenType.PRAGMA:
							this.Chunks.AddRange(CreateChunks(stLine.Substring(token.LineOffset, token.Length), TokenMarker.ERROR));
							break;
					}
				}
			}
		}

		#endregion

		#region Private static methods

		/// <summary>
		/// Splits text at every point where it switches between whitespace and non-whitespace, and
		/// gives every piece the same id. Joined back together, the pieces reproduce the text
		/// exactly. For example, "a  b" gives "a", "  " and "b". Empty text gives no chunks at all.
		/// The method is a lazy iterator, and AddRange in the constructor consumes it at once.
		/// </summary>
		private static IEnumerable<NWLSynChunk> CreateChunks(string text, byte id)
		{
			if (text.Length > 0)
			{
				// The first character decides the kind of the first run. The loop starts at
				// position 1 because position 0 already belongs to that run.
				bool inWhitespace = char.IsWhiteSpace(text[0]);
				int start = 0;
				for (int pos = 1; pos < text.Length; pos++)
				{
					// This is true exactly when the character at pos differs in whitespace-ness
					// from the current run. That character then closes the run from start to pos -
					// 1 and begins the next one.
					if((char.IsWhiteSpace(text[pos]) && !(inWhitespace)) || (!char.IsWhiteSpace(text[pos]) && inWhitespace))
					{
						yield return new NWLSynChunk(text.Substring(start, pos - start), id);

						start = pos;
						inWhitespace = !inWhitespace;
					}
				}

				// start never goes past text.Length - 1, so for non-empty text this test always
				// holds and the final run is always returned.
				if (start < text.Length)
				{
					yield return new NWLSynChunk(text.Substring(start), id);
				}
			}
		}

		#endregion

		#region Public properties
		/// <summary>
		/// List of created text chunks
		/// </summary>
		public List<NWLSynChunk> Chunks { get; }

		#endregion
	}

	/// <summary>
	/// Each group of three fields holds the defaults for one TokenMarker category: foreground
	/// colour, background colour and font style. Every background is white. The boolean, date,
	/// time, duration, string, integer and real categories all share olive text.
	/// </summary>
	public class ThemeHelper
	{
		#region Constructor
		public ThemeHelper()
		{
		}
		#endregion

		#region Predefined colors and styles
		internal static readonly Color DefaultBooleanForegroundColor = Color.Olive;
		internal static readonly Color DefaultBooleanBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultBooleanFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultDateForegroundColor = Color.Olive;
		internal static readonly Color DefaultDateBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultDateFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultDateAndTimeForegroundColor = Color.Olive;
		internal static readonly Color DefaultDateAndTimeBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultDateAndTimeFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultDurationForegroundColor = Color.Olive;
		internal static readonly Color DefaultDurationBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultDurationFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultTimeOfDayForegroundColor = Color.Olive;
		internal static readonly Color DefaultTimeOfDayBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultTimeOfDayFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultDoubleByteStringForegroundColor = Color.Olive;
		internal static readonly Color DefaultDoubleByteStringBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultDoubleByteStringFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultSingleByteStringForegroundColor = Color.Olive;
		internal static readonly Color DefaultSingleByteStringBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultSingleByteStringFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultIntegerForegroundColor = Color.Olive;
		internal static readonly Color DefaultIntegerBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultIntegerFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultRealForegroundColor = Color.Olive;
		internal static readonly Color DefaultRealBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultRealFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultCommentForegroundColor = Color.Teal;
		internal static readonly Color DefaultCommentBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultCommentFontStyle = FontStyle.Italic;

		internal static readonly Color DefaultDocCommentForegroundColor = Color.Teal;
		internal static readonly Color DefaultDocCommentBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultDocCommentFontStyle = FontStyle.Italic;

		internal static readonly Color DefaultPragmaForegroundColor = Color.DarkGray;
		internal static readonly Color DefaultPragmaBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultPragmaFontStyle = FontStyle.Bold;

		internal static readonly Color DefaultRegionPragmaForegroundColor = Color.DarkGray;
		internal static readonly Color DefaultRegionPragmaBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultRegionPragmaFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultDirectVariableForegroundColor = Color.DarkMagenta;
		internal static readonly Color DefaultDirectVariableBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultDirectVariableFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultIdentifierForegroundColor = Color.Black;
		internal static readonly Color DefaultIdentifierBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultIdentifierFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultOperatorForegroundColor = Color.MediumBlue;
		internal static readonly Color DefaultOperatorBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultOperatorFontStyle = FontStyle.Regular;

		internal static readonly Color DefaultKeywordForegroundColor = Color.MediumBlue;
		internal static readonly Color DefaultKeywordBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultKeywordFontStyle = FontStyle.Bold;

		internal static readonly Color DefaultErrorForegroundColor = Color.Red;
		internal static readonly Color DefaultErrorBackgroundColor = Color.White;
		internal static readonly FontStyle DefaultErrorFontStyle = FontStyle.Underline;

		/// <summary>
		/// This is a single highlight colour for sub-search results and has no matching background
		/// or font style fields.
		/// </summary>
		internal static readonly Color DefaultHighlightSubSearchResultColor = Color.Yellow;

		#endregion
	}
}
