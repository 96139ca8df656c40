using System;
using System.ComponentModel;
using System.Drawing;

using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Wrapper class for the option keys used. Provides access to the values of
	/// <see cref="IOptionKey">option keys</see> through properties. An object of this
	/// class for accessing the option values may be retrieved using <see cref="Singleton"/>.
	/// </summary>
	internal class Options : IAdapterOptions
	{
		/// <summary>
		/// Created lazily by Singleton and never replaced afterwards, so every caller shares the
		/// one instance.
		/// </summary>
		private static IAdapterOptions _instance = null;

		#region Keys for IEC Text Editor

		/// <summary>
		/// The key for the text font
		/// </summary>
		private static readonly string FONT = "Font";

		/// <summary>
		/// The key for the font size for text
		/// </summary>
		private static readonly string FONT_SIZE = "FontSize";

		/// <summary>
		/// The key for the option controlling whether the current line should be highlighted
		/// </summary>
		private static readonly string LINE_HIGHLIGHT = "LineHighlight";

		/// <summary>
		/// The key for the highlight color of the current text line
		/// </summary>
		private static readonly string LINE_HIGHLIGHT_COLOR = "LineHighlightColor";

		/// <summary>
		/// The key for the background color of the text margin
		/// </summary>
		private static readonly string MARGIN_BACKGROUND_COLOR = "MarginBackgroundColor";

		/// <summary>
		/// The key for the foreground color of the text margin
		/// </summary>
		private static readonly string MARGIN_FOREGROUND_COLOR = "MarginForegroundColor";

		/// <summary>
		/// The key for the color of the active element
		/// </summary>
		private static readonly string MARGIN_HIGHLIGHT_COLOR = "MarginHighlightColor";

		/// <summary>
		/// The key for the color of the border of the text margin with focus
		/// </summary>
		private static readonly string MARGIN_FOCUS_BORDER_COLOR = "MarginFocusBorderColor";

		/// <summary>
		/// The key for the color of the border of the text margin without focus
		/// </summary>
		private static readonly string MARGIN_NO_FOCUS_BORDER_COLOR = "MarginNoFocusBorderColor";

		/// <summary>
		/// The key for the font used in the margin
		/// </summary>
		private static readonly string MARGIN_FONT = "MarginFont";

		/// <summary>
		/// The key for the font size used in the margin
		/// </summary>
		private static readonly string MARGIN_FONT_SIZE = "MarginFontSize";

		/// <summary>
		/// The key for the font style used in the margin
		/// </summary>
		private static readonly string MARGIN_FONT_STYLE = "MarginFontStyle";

		/// <summary>
		/// The key for the option controlling whether line numbers should be shown in the margin
		/// </summary>
		private static readonly string MARGIN_LINE_NUMBERS = "MarginLineNumbers";

		/// <summary>
		/// The key for the option controlling whether the current line number in the margin should be highlighted
		/// </summary>
		private static readonly string MARGIN_HIGHLIGHT_CURRENT_LINE = "MarginHighlightCurrentLine";

		/// <summary>
		/// The key for the click action in the margin
		/// </summary>
		private static readonly string MARGIN_CLICK_ACTION = "MarginClickAction";

		/// <summary>
		/// The key for the Shift+click action in the margin
		/// </summary>
		private static readonly string MARGIN_SHIFT_CLICK_ACTION = "MarginShiftClickAction";

		/// <summary>
		/// The key for the Ctrl+click action in the margin
		/// </summary>
		private static readonly string MARGIN_CONTROL_CLICK_ACTION = "MarginControlClickAction";

		/// <summary>
		/// The key for the Alt+click action in the margin
		/// </summary>
		private static readonly string MARGIN_ALT_CLICK_ACTION = "MarginAltClickAction";

		/// <summary>
		/// The key for the foreground color used for comments
		/// </summary>
		private static readonly string COMMENT_FOREGROUND_COLOR = "CommentForegroundColor";

		/// <summary>
		/// The key for the background color used for comments
		/// </summary>
		private static readonly string COMMENT_BACKGROUND_COLOR = "CommentBackgroundColor";

		/// <summary>
		/// The key for the font style used for comments
		/// </summary>
		private static readonly string COMMENT_FONT_STYLE = "CommentFontStyle";

		/// <summary>
		/// The key for the foreground color used for errors
		/// </summary>
		private static readonly string ERROR_FOREGROUND_COLOR = "ErrorForegroundColor";

		/// <summary>
		/// The key for the background color used for errors
		/// </summary>
		private static readonly string ERROR_BACKGROUND_COLOR = "ErrorBackgroundColor";

		/// <summary>
		/// The key for the font style used for errors
		/// </summary>
		private static readonly string ERROR_FONT_STYLE = "ErrorFontStyle";

		/// <summary>
		/// The key for determining whether monitoring labels should be shown
		/// </summary>
		private static readonly string ENABLE_INLINE_MONITORING = "EnableInlineMonitoring";

		/// <summary>
		/// The key for the foreground color used for monitoring labels
		/// </summary>
		private static readonly string MONITORING_FOREGROUND_COLOR = "MonitoringForegroundColor";

		/// <summary>
		/// The key for the background color used for monitoring labels
		/// </summary>
		private static readonly string MONITORING_BACKGROUND_COLOR = "MonitoringBackgroundColor";

		/// <summary>
		/// The key for the float precision used in monitoring labels
		/// </summary>
		private static readonly string MONITORING_FLOAT_PRECISION = "MonitoringFloatPrecision";

		/// <summary>
		/// The key for the maximum length of monitored strings
		/// </summary>
		private static readonly string MONITORING_STRING_LENGTH = "MonitoringStringLength";

		/// <summary>
		/// The key for the foreground color of flow control elements
		/// </summary>
		private static readonly string FLOW_CONTROL_FOREGROUND_COLOR = "FlowControlForegroundColor";

		/// <summary>
		/// The key for the background color of flow control elements
		/// </summary>
		private static readonly string FLOW_CONTROL_BACKGROUND_COLOR = "FlowControlBackgroundColor";

		/// <summary>
		/// The key for the foreground color
		/// </summary>
		private static readonly string BOOLEAN_FOREGROUND_COLOR = "BooleanForegroundColor";

		/// <summary>
		/// The key for the background color
		/// </summary>
		private static readonly string BOOLEAN_BACKGROUND_COLOR = "BooleanBackgroundColor";

		/// <summary>
		/// The key for the font style
		/// </summary>
		private static readonly string BOOLEAN_FONT_STYLE = "BooleanFontStyle";

		#endregion

		#region NWL specific keys

		/// <summary>
		/// The key for the method for painting connections
		/// </summary>
		private static readonly string STRAIGHT_CONNECTIONS = "StraightConnections";

		/// <summary>
		/// The key for the option controlling the number of ==paths== shown on the same line 
		/// </summary>
		private static readonly string NETWORKS_LINEBREAKS_LD = "NetworkLinebreaksLD";

		/// <summary>
		/// The key for the option controlling the number of ==rows== shown on the same line 
		/// </summary>
		private static readonly string NETWORKS_LINEBREAKS_FBD = "NetworkLinebreaksFBD";

		/// <summary>
		/// The key for indicating if the network title should be shown
		/// </summary>
		private static readonly string SHOW_NETWORK_TITLE = "ShowNetworkTitle";

		/// <summary>
		/// The key for indicating if the network comment should be shown
		/// </summary>
		private static readonly string SHOW_NETWORK_COMMENT = "ShowNetworkComment";

		/// <summary>
		/// The key for indicating if the operand comment should be shown
		/// </summary>
		private static readonly string SHOW_OPERAND_COMMENT = "ShowOperandComment";

		/// <summary>
		/// The key for indicating if the symbol address should be shown
		/// </summary>
		private static readonly string SHOW_SYMBOL_ADDRESS = "ShowSymbolAddress";

		/// <summary>
		/// The key for indicating if the symbol comment should be shown
		/// </summary>
		private static readonly string SHOW_SYMBOL_COMMENT = "ShowSymbolComment";

		/// <summary>
		/// The key for indicating if a box icon should be displayed with box instructions including FB instances
		/// </summary>
		private static readonly string SHOW_BOX_ICON = "ShowBoxIcon";

		/// <summary>
		/// The key for indicating if a fixed size is used for operands
		/// </summary>
		private static readonly string FIXED_SIZE_OPERAND = "FixedSizeOperand";

		/// <summary>
		/// The key for the width of an operand (used if <see cref="FIXED_SIZE_OPERAND"/> is true)
		/// </summary>
		private static readonly string OPERAND_WIDTH = "OperandWidth";

		/// <summary>
		/// The key for the height of an operand (used if <see cref="FIXED_SIZE_OPERAND"/> is true)
		/// </summary>
		private static readonly string OPERAND_HEIGHT = "OperandHeight";

		/// <summary>
		/// The key for the height for operand comments
		/// </summary>
		private static readonly string OPERAND_COMMENT_HEIGHT = "OperandCommentHeight";

		/// <summary>
		/// The key for the height for symbol comments
		/// </summary>
		private static readonly string SYMBOL_COMMENT_HEIGHT = "SymbolCommentHeight";

		/// <summary>
		/// The key for indicating if always 2 elements should be shown on the q output and otherwise will be hidden if not used
		/// </summary>
		private static readonly string EMPTY_FB_PINS = "EmptyFBPins";

		/// <summary>
		/// The key for indicating if a placeholder operand should be shown
		/// </summary>
		private static readonly string PLACEHOLDER_OPERAND = "PlaceholderOperand";

		/// <summary>
		/// The key for the content of a new FBD network
		/// </summary>
		private static readonly string DEFAULT_FBD_CONTENT = "DefaultFBDContent";

		/// <summary>
		/// The key for the content of a new LD network
		/// </summary>
		private static readonly string DEFAULT_LD_CONTENT = "DefaultLDContent";

		/// <summary>
		/// The key for the content of a new IL network
		/// </summary>
		private static readonly string DEFAULT_IL_CONTENT = "DefaultILContent";

		/// <summary>
		/// The key for the behaviour in FBD after insertion element
		/// </summary>
		private static readonly string AFTER_INSERTION_SELECT_FBD = "AfterInsertionSelectFBD";

		/// <summary>
		/// The key for the behaviour in LD after insertion element
		/// </summary>
		private static readonly string AFTER_INSERTION_SELECT_LD = "AfterInsertionSelectLD";

		/// <summary>
		/// The key for the behaviour in IL after insertion element
		/// </summary>
		private static readonly string AFTER_INSERTION_SELECT_IL = "AfterInsertionSelectIL";

		/// <summary>
		/// The key for the behaviour for fitting graphical elements onto a printed page
		/// </summary>
		private static readonly string PRINT_FIT_METHOD = "PrintFitMethod";

		/// <summary>
		/// The key for avoiding that graphical elements are cut when printing
		/// </summary>
		private static readonly string PRINT_AVOID_ELEMENTS_CUT = "PrintAvoidElementsCut";

		/// <summary>
		/// The key for determining if IL networks should be enabled
		/// </summary>
		private static readonly string ENABLE_IL = "EnableIL";

		/// <summary>
		/// The key for the behaviour for mark connections
		/// </summary>
		private static readonly string PRINT_MARK_CONNECTIONS = "PrintMarkConnections";

		/// <summary>
		/// The key for the style of the separator between networks
		/// </summary>
		private static readonly string SHOW_NETWORK_SEPARATORS = "ShowNetworkSeparators";
		#endregion

		#region Converters

		/// <summary>
		/// The converter for font styles
		/// </summary>
		private static readonly TypeConverter FONT_STYLE_CONVERTER = TypeDescriptor.GetConverter(typeof(FontStyle));
		/// <summary>
		/// The converter for colors
		/// </summary>
		private static readonly TypeConverter COLOR_CONVERTER = TypeDescriptor.GetConverter(typeof(Color));

		/// <summary>
		/// The converter for mouse actions
		/// </summary>
		private static readonly TypeConverter CLICK_ACTION_CONVERTER = TypeDescriptor.GetConverter(typeof(ClickAction));
		#endregion

		#region Sub Keys

		/// <summary>
		/// The value (GUID) specifying the option subkey used for the IEC text editor option category
		/// </summary>
		public static readonly string IEC_TEXTEDIT_SUB_KEY = "{E364D5B6-081C-495e-B183-7B798ACF5144}";

		/// <summary>
		/// The value (GUID) specifying the option subkey used for the NWL network editor option category
		/// </summary>
		public static readonly string NWL_SUB_KEY = "{290A2CC1-D3C0-4932-AA7B-E33E0DEC7058}";

		/// <summary>
		/// The value (GUID) specifying the option subkey used for the SafeFBD option category
		/// </summary>
		public static readonly string SAFEFBD_SUB_KEY = "{DDF4BAF6-E7C4-4a4f-8718-0E79815D1636}";

		#endregion

		#region Singleton

		/// <summary>
		/// Returns an object for querying the values of the option keys.
		/// </summary>
		public static IAdapterOptions Singleton
		{
			get
			{
				// The first read creates the instance; nothing here locks, so the check and the
				// assignment are not atomic across threads.
				if (_instance == null)
				{
					_instance = new Options();
				}
				return _instance;
			}
		}

		#endregion

		#region Property Methods

		/// <summary>
		/// Returns the option key object for accessing the option keys
		/// of the IEC text editor.
		/// </summary>
		private static IOptionKey IECTextEditOptionKey
		{
			get
			{
				// Fetched anew on every property access rather than cached. Each read and write
				// therefore goes straight to the current user's non-roaming store, and the IEC
				// text editor subkey is created if it is absent.
				return APEnvironment.OptionStorage.GetRootKey(
					OptionRoot.CurUserNonRoaming).CreateSubKey(IEC_TEXTEDIT_SUB_KEY);
			}
		}

		/// <summary>
		/// Returns the option key object for accessing the option keys
		/// of the network editor.
		/// </summary>
		private static IOptionKey NWLOptionKey
		{
			get
			{
				// Same as IECTextEditOptionKey, but for the network editor subkey. Which of the
				// two keys a property uses decides where its value is stored. Moving a property to
				// the other key makes values already saved under the old key invisible to it.
				return APEnvironment.OptionStorage.GetRootKey(
					OptionRoot.CurUserNonRoaming).CreateSubKey(NWL_SUB_KEY);
			}
		}

		/// <summary>
		/// Property for accessing the <see cref="ENABLE_IL">EnableIL option key</see>.
		/// Default value is false.
		/// </summary>
		public bool EnableIL
		{
			get
			{
				// HasValue is checked with the expected type before the cast, so a missing value
				// reads as false rather than failing the cast. A value stored with another type
				// also reads as false.
				return (NWLOptionKey.HasValue(ENABLE_IL, typeof(bool)) && (bool)(NWLOptionKey[ENABLE_IL]));
			}
			set { NWLOptionKey[ENABLE_IL] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="FONT">Font option key</see>.
		/// </summary>
		public string Font
		{
			get
			{
				// Stored under the network editor key, not the IEC text editor key that MarginFont
				// uses. When nothing is stored, the name of the system's generic monospace family
				// is returned.
				if (NWLOptionKey.HasValue(FONT, typeof(string)))
					return (string)NWLOptionKey[FONT];
				else
					return FontFamily.GenericMonospace.Name;
			}
			set { NWLOptionKey[FONT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="FONT_SIZE">FontSize option key</see>.
		/// Default value is 9 pt.
		/// </summary>
		public float FontSize
		{
			get
			{
				// The value must have been stored as a float; a value of any other numeric type
				// fails the typed HasValue check and the getter returns 9.
				if (NWLOptionKey.HasValue(FONT_SIZE, typeof(float)))
					return (float)NWLOptionKey[FONT_SIZE];
				else
					return 9.0f;
			}
			set { NWLOptionKey[FONT_SIZE] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="LINE_HIGHLIGHT">LineHighlight option key</see>.
		/// Default value is true.
		/// </summary>
		public bool LineHighlight
		{
			// Inverted pattern for options that default to on: a missing value, or one of another
			// type, reads as true, and only an explicitly stored false turns the option off.
			get { return !IECTextEditOptionKey.HasValue(LINE_HIGHLIGHT, typeof(bool)) || ((bool)IECTextEditOptionKey[LINE_HIGHLIGHT]); }
			set { IECTextEditOptionKey[LINE_HIGHLIGHT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="LINE_HIGHLIGHT_COLOR">LineHighlightColor option key</see>.
		/// </summary>
		public Color LineHighlightColor
		{
			get
			{
				// Colors are stored as invariant-culture strings, so the stored text is the same
				// whatever the user's locale. The setter below writes through the same converter,
				// so values it wrote read back through this getter.
				if (IECTextEditOptionKey.HasValue(LINE_HIGHLIGHT_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[LINE_HIGHLIGHT_COLOR]);
				else
					return Color.LightYellow;
			}
			// Writes the invariant string form that the getter expects; storing a Color object
			// directly would fail the typed HasValue check and read back as the default.
			set { IECTextEditOptionKey[LINE_HIGHLIGHT_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_BACKGROUND_COLOR">MarginBackgroundColor option key</see>.
		/// </summary>
		public Color MarginBackgroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MARGIN_BACKGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_BACKGROUND_COLOR]);
				else
					return Color.White;
			}
			set { IECTextEditOptionKey[MARGIN_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_FOREGROUND_COLOR">MarginForegroundColor option key</see>.
		/// </summary>
		public Color MarginForegroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MARGIN_FOREGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_FOREGROUND_COLOR]);
				else
					return Color.SteelBlue;
			}
			set { IECTextEditOptionKey[MARGIN_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_HIGHLIGHT_COLOR">MarginHighlightColor option key</see>.
		/// </summary>
		public Color MarginHighlightColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MARGIN_HIGHLIGHT_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_HIGHLIGHT_COLOR]);
				else
					return Color.Firebrick;
			}
			set { IECTextEditOptionKey[MARGIN_HIGHLIGHT_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_FOCUS_BORDER_COLOR">MarginFocusBorderColor option key</see>.
		/// </summary>
		public Color MarginFocusBorderColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MARGIN_FOCUS_BORDER_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_FOCUS_BORDER_COLOR]);
				else
					return Color.Teal;
			}
			set { IECTextEditOptionKey[MARGIN_FOCUS_BORDER_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_NO_FOCUS_BORDER_COLOR">MarginNoFocusBorderColor option key</see>.
		/// </summary>
		public Color MarginNoFocusBorderColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MARGIN_NO_FOCUS_BORDER_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_NO_FOCUS_BORDER_COLOR]);
				else
					return Color.LightGray;
			}
			set { IECTextEditOptionKey[MARGIN_NO_FOCUS_BORDER_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_FONT">MarginFont option key</see>.
		/// </summary>
		public string MarginFont
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MARGIN_FONT, typeof(string)))
					return (string)IECTextEditOptionKey[MARGIN_FONT];
				else
					return FontFamily.GenericMonospace.Name;
			}
			set { IECTextEditOptionKey[MARGIN_FONT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_FONT_SIZE">MarginFontSize option key</see>.
		/// </summary>
		public float MarginFontSize
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MARGIN_FONT_SIZE, typeof(float)))
					return (float)IECTextEditOptionKey[MARGIN_FONT_SIZE];
				else
					return 8.25f;
			}
			set { IECTextEditOptionKey[MARGIN_FONT_SIZE] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_FONT_STYLE">MarginFontStyle option key</see>.
		/// </summary>
		public FontStyle MarginFontStyle
		{
			get
			{
				// Font styles are stored as invariant strings from the FontStyle converter. A
				// combined style such as bold and italic goes through the same converter in both
				// directions.
				if (IECTextEditOptionKey.HasValue(MARGIN_FONT_STYLE, typeof(string)))
					return (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_FONT_STYLE]);
				else
					return FontStyle.Regular;
			}
			set { IECTextEditOptionKey[MARGIN_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_LINE_NUMBERS">MarginLineNumbers option key</see>.
		/// </summary>
		public bool MarginLineNumbers
		{
			// Defaults to true when nothing is stored.
			get { return !IECTextEditOptionKey.HasValue(MARGIN_LINE_NUMBERS, typeof(bool)) || ((bool)IECTextEditOptionKey[MARGIN_LINE_NUMBERS]); }
			set { IECTextEditOptionKey[MARGIN_LINE_NUMBERS] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_HIGHLIGHT_CURRENT_LINE">MarginHighlightCurrentLine option key</see>.
		/// </summary>
		public bool MarginHighlightCurrentLine
		{
			// Defaults to true when nothing is stored.
			get { return !IECTextEditOptionKey.HasValue(MARGIN_HIGHLIGHT_CURRENT_LINE, typeof(bool)) || ((bool)IECTextEditOptionKey[MARGIN_HIGHLIGHT_CURRENT_LINE]); }
			set { IECTextEditOptionKey[MARGIN_HIGHLIGHT_CURRENT_LINE] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_CLICK_ACTION">MarginClickAction option key</see>.
		/// </summary>
		public ClickAction MarginClickAction
		{
			get
			{
				// Click actions are stored as invariant strings from the ClickAction converter, so
				// the stored form follows the enum member names.
				if (IECTextEditOptionKey.HasValue(MARGIN_CLICK_ACTION, typeof(string)))
					return (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_CLICK_ACTION]);
				else
					return ClickAction.ToggleBreakpoint;
			}
			// Writes the same string form the getter parses.
			set { IECTextEditOptionKey[MARGIN_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_SHIFT_CLICK_ACTION">MarginShiftClickAction option key</see>.
		/// </summary>
		public ClickAction MarginShiftClickAction
		{
			get
			{
				// Defaults to ToggleBookmark, unlike the plain click, which defaults to
				// ToggleBreakpoint.
				if (IECTextEditOptionKey.HasValue(MARGIN_SHIFT_CLICK_ACTION, typeof(string)))
					return (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_SHIFT_CLICK_ACTION]);
				else
					return ClickAction.ToggleBookmark;
			}
			set { IECTextEditOptionKey[MARGIN_SHIFT_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_CONTROL_CLICK_ACTION">MarginControlClickAction option key</see>.
		/// </summary>
		public ClickAction MarginControlClickAction
		{
			get
			{
				// Defaults to ToggleTracepoint.
				if (IECTextEditOptionKey.HasValue(MARGIN_CONTROL_CLICK_ACTION, typeof(string)))
					return (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_CONTROL_CLICK_ACTION]);
				else
					return ClickAction.ToggleTracepoint;
			}
			set { IECTextEditOptionKey[MARGIN_CONTROL_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MARGIN_ALT_CLICK_ACTION">MarginAltClickAction option key</see>.
		/// </summary>
		public ClickAction MarginAltClickAction
		{
			get
			{
				// Alt+click defaults to ClickAction.None.
				if (IECTextEditOptionKey.HasValue(MARGIN_ALT_CLICK_ACTION, typeof(string)))
					return (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MARGIN_ALT_CLICK_ACTION]);
				else
					return ClickAction.None;
			}
			set { IECTextEditOptionKey[MARGIN_ALT_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="COMMENT_FOREGROUND_COLOR">CommentForegroundColor option key</see>.
		/// </summary>
		public Color CommentForegroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(COMMENT_FOREGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[COMMENT_FOREGROUND_COLOR]);
				else
					return Color.Teal;
			}
			set { IECTextEditOptionKey[COMMENT_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="COMMENT_BACKGROUND_COLOR">CommentBackgroundColor option key</see>.
		/// </summary>
		public Color CommentBackgroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(COMMENT_BACKGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[COMMENT_BACKGROUND_COLOR]);
				else
					return Color.White;
			}
			set { IECTextEditOptionKey[COMMENT_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for determing if a comment has a value for the <see cref="COMMENT_BACKGROUND_COLOR">CommentBackgroundColor option key</see>.
		/// </summary>
		public bool CommentHasBackgroundColor
		{
			get
			{
				// Tells a stored background apart from the White fallback returned by
				// CommentBackgroundColor. Callers can then skip painting a background that was
				// never set, even though both cases yield the same Color.
				return IECTextEditOptionKey.HasValue(COMMENT_BACKGROUND_COLOR, typeof(string));
			}
		}

		/// <summary>
		/// Property for accessing the <see cref="COMMENT_FONT_STYLE">CommentFontStyle option key</see>.
		/// </summary>
		public FontStyle CommentFontStyle
		{
			get
			{
				// Comments default to italic.
				if (IECTextEditOptionKey.HasValue(COMMENT_FONT_STYLE, typeof(string)))
					return (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[COMMENT_FONT_STYLE]);
				else
					return FontStyle.Italic;
			}
			set { IECTextEditOptionKey[COMMENT_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="ERROR_FOREGROUND_COLOR">ErrorForegroundColor option key</see>.
		/// </summary>
		public Color ErrorForegroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(ERROR_FOREGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[ERROR_FOREGROUND_COLOR]);
				else
					return Color.Red;
			}
			set { IECTextEditOptionKey[ERROR_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="ERROR_BACKGROUND_COLOR">ErrorBackgroundColor option key</see>.
		/// </summary>
		public Color ErrorBackgroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(ERROR_BACKGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[ERROR_BACKGROUND_COLOR]);
				else
					return Color.White;
			}
			set { IECTextEditOptionKey[ERROR_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="ERROR_FONT_STYLE">ErrorFontStyle option key</see>.
		/// </summary>
		public FontStyle ErrorFontStyle
		{
			get
			{
				// Errors default to underlined.
				if (IECTextEditOptionKey.HasValue(ERROR_FONT_STYLE, typeof(string)))
					return (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[ERROR_FONT_STYLE]);
				else
					return FontStyle.Underline;
			}
			set { IECTextEditOptionKey[ERROR_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="ENABLE_INLINE_MONITORING">EnableInlineMonitoring option key</see>.
		/// </summary>
		public bool EnableInlineMonitoring
		{
			// Monitoring labels default to shown.
			get { return !IECTextEditOptionKey.HasValue(ENABLE_INLINE_MONITORING, typeof(bool)) || ((bool)IECTextEditOptionKey[ENABLE_INLINE_MONITORING]); }
			set { IECTextEditOptionKey[ENABLE_INLINE_MONITORING] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="MONITORING_FOREGROUND_COLOR">MonitoringForegroundColor option key</see>.
		/// </summary>
		public Color MonitoringForegroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MONITORING_FOREGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MONITORING_FOREGROUND_COLOR]);
				else
					return Color.Black;
			}
			set { IECTextEditOptionKey[MONITORING_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MONITORING_BACKGROUND_COLOR">MonitoringBackgroundColor option key</see>.
		/// </summary>
		public Color MonitoringBackgroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(MONITORING_BACKGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[MONITORING_BACKGROUND_COLOR]);
				else
					return Color.PeachPuff;
			}
			set { IECTextEditOptionKey[MONITORING_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="MONITORING_FLOAT_PRECISION">MonitoringFloatPrecision option key</see>.
		/// </summary>
		public int MonitoringFloatPrecision
		{
			get
			{
				// Stored as int, with a default of 3. There is no range check here, so any stored
				// int, including a negative one, is returned as is.
				if (IECTextEditOptionKey.HasValue(MONITORING_FLOAT_PRECISION, typeof(int)))
					return (int)IECTextEditOptionKey[MONITORING_FLOAT_PRECISION];
				else
					return 3;
			}
			set { IECTextEditOptionKey[MONITORING_FLOAT_PRECISION] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="MONITORING_STRING_LENGTH">MonitoringStringLength option key</see>.
		/// </summary>
		public int MonitoringStringLength
		{
			get
			{
				// Stored as int, with a default of 10 and no range check.
				if (IECTextEditOptionKey.HasValue(MONITORING_STRING_LENGTH, typeof(int)))
					return (int)IECTextEditOptionKey[MONITORING_STRING_LENGTH];
				else
					return 10;
			}
			set { IECTextEditOptionKey[MONITORING_STRING_LENGTH] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="FLOW_CONTROL_FOREGROUND_COLOR">FlowControlForegroundColor option key</see>.
		/// </summary>
		public Color FlowControlForegroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(FLOW_CONTROL_FOREGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[FLOW_CONTROL_FOREGROUND_COLOR]);
				else
					return Color.Black;
			}
			set { IECTextEditOptionKey[FLOW_CONTROL_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="FLOW_CONTROL_BACKGROUND_COLOR">FlowControlBackgroundColor option key</see>.
		/// </summary>
		public Color FlowControlBackgroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(FLOW_CONTROL_BACKGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[FLOW_CONTROL_BACKGROUND_COLOR]);
				else
					return Color.PaleGreen;
			}
			set { IECTextEditOptionKey[FLOW_CONTROL_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="BOOLEAN_FOREGROUND_COLOR">BOOLEAN_FOREGROUND_COLOR option key</see>.
		/// </summary>
		public Color BooleanForegroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(BOOLEAN_FOREGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[BOOLEAN_FOREGROUND_COLOR]);
				else
					return Color.Olive;
			}
			set { IECTextEditOptionKey[BOOLEAN_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="BOOLEAN_BACKGROUND_COLOR">BOOLEAN_BACKGROUND_COLOR option key</see>.
		/// </summary>
		public Color BooleanBackgroundColor
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(BOOLEAN_BACKGROUND_COLOR, typeof(string)))
					return (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[BOOLEAN_BACKGROUND_COLOR]);
				else
					return Color.White;
			}
			set { IECTextEditOptionKey[BOOLEAN_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="BOOLEAN_FONT_STYLE">BOOLEAN_FONT_STYLE option key</see>.
		/// </summary>
		public FontStyle BooleanFontStyle
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(BOOLEAN_FONT_STYLE, typeof(string)))
					return (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)IECTextEditOptionKey[BOOLEAN_FONT_STYLE]);
				else
					return FontStyle.Regular;
			}
			set { IECTextEditOptionKey[BOOLEAN_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value); }
		}

		/// <summary>
		/// Property for accessing the <see cref="STRAIGHT_CONNECTIONS">STRAIGHT_CONNECTIONS option key</see>.
		/// </summary>
		public bool DisplayStraightConnections
		{
			// Although this belongs to the network editor's own options, it is kept under the IEC
			// text editor subkey, as are the other layout, insertion and printing options below.
			// It defaults to true.
			get { return !IECTextEditOptionKey.HasValue(STRAIGHT_CONNECTIONS, typeof(bool)) || ((bool)IECTextEditOptionKey[STRAIGHT_CONNECTIONS]); }
			set { IECTextEditOptionKey[STRAIGHT_CONNECTIONS] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="NETWORKS_LINEBREAKS_LD">NETWORKS_LINEBREAKS_LD option key</see>.
		/// </summary>
		public bool NetworkLinebreaksLD
		{
			// Defaults to false: only an explicitly stored true enables it.
			get { return IECTextEditOptionKey.HasValue(NETWORKS_LINEBREAKS_LD, typeof(bool)) && (bool)IECTextEditOptionKey[NETWORKS_LINEBREAKS_LD]; }
			set { IECTextEditOptionKey[NETWORKS_LINEBREAKS_LD] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="NETWORKS_LINEBREAKS_FBD">NETWORKS_LINEBREAKS_FBD option key</see>.
		/// </summary>
		public bool NetworkLinebreaksFBD
		{
			get { return IECTextEditOptionKey.HasValue(NETWORKS_LINEBREAKS_FBD, typeof(bool)) && (bool)IECTextEditOptionKey[NETWORKS_LINEBREAKS_FBD]; }
			set { IECTextEditOptionKey[NETWORKS_LINEBREAKS_FBD] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SHOW_NETWORK_TITLE">SHOW_NETWORK_TITLE option key</see>.
		/// </summary>
		public bool ShowNetworkTitle
		{
			get { return IECTextEditOptionKey.HasValue(SHOW_NETWORK_TITLE, typeof(bool)) && (bool)IECTextEditOptionKey[SHOW_NETWORK_TITLE]; }
			set { IECTextEditOptionKey[SHOW_NETWORK_TITLE] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SHOW_NETWORK_COMMENT">SHOW_NETWORK_COMMENT option key</see>.
		/// </summary>
		public bool ShowNetworkComment
		{
			get { return IECTextEditOptionKey.HasValue(SHOW_NETWORK_COMMENT, typeof(bool)) && (bool)IECTextEditOptionKey[SHOW_NETWORK_COMMENT]; }
			set { IECTextEditOptionKey[SHOW_NETWORK_COMMENT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SHOW_OPERAND_COMMENT">SHOW_OPERAND_COMMENT option key</see>.
		/// </summary>
		public bool ShowOperandComment
		{
			get { return IECTextEditOptionKey.HasValue(SHOW_OPERAND_COMMENT, typeof(bool)) && (bool)IECTextEditOptionKey[SHOW_OPERAND_COMMENT]; }
			set { IECTextEditOptionKey[SHOW_OPERAND_COMMENT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SHOW_SYMBOL_ADDRESS">SHOW_SYMBOL_ADDRESS option key</see>.
		/// </summary>
		public bool ShowSymbolAddress
		{
			get { return IECTextEditOptionKey.HasValue(SHOW_SYMBOL_ADDRESS, typeof(bool)) && (bool)IECTextEditOptionKey[SHOW_SYMBOL_ADDRESS]; }
			set { IECTextEditOptionKey[SHOW_SYMBOL_ADDRESS] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SHOW_SYMBOL_COMMENT">SHOW_SYMBOL_COMMENT option key</see>.
		/// </summary>
		public bool ShowSymbolComment
		{
			get { return IECTextEditOptionKey.HasValue(SHOW_SYMBOL_COMMENT, typeof(bool)) && (bool)IECTextEditOptionKey[SHOW_SYMBOL_COMMENT]; }
			set { IECTextEditOptionKey[SHOW_SYMBOL_COMMENT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="FIXED_SIZE_OPERAND">FIXED_SIZE_OPERAND option key</see>.
		/// </summary>
		public bool FixedSizeOperand
		{
			get { return IECTextEditOptionKey.HasValue(FIXED_SIZE_OPERAND, typeof(bool)) && (bool)IECTextEditOptionKey[FIXED_SIZE_OPERAND]; }
			set { IECTextEditOptionKey[FIXED_SIZE_OPERAND] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="OPERAND_WIDTH">OPERAND_WIDTH option key</see>.
		/// </summary>
		public int OperandWidth
		{
			get
			{
				// Reads are clamped to at least 1: a stored 0 or -5 reads as 1, while a stored 30
				// reads as 30. The setter stores the raw value, so the clamp is applied on every
				// read.
				if (IECTextEditOptionKey.HasValue(OPERAND_WIDTH, typeof(int)))
					return Math.Max((int)IECTextEditOptionKey[OPERAND_WIDTH], 1);
				else
					return 23;
			}
			// Not clamped on write; the getter enforces the minimum.
			set { IECTextEditOptionKey[OPERAND_WIDTH] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="OPERAND_HEIGHT">OPERAND_HEIGHT option key</see>.
		/// </summary>
		public int OperandHeight
		{
			get
			{
				// The default 1 equals the lower clamp, so a missing value and any stored value
				// below 1 both read as 1.
				if (IECTextEditOptionKey.HasValue(OPERAND_HEIGHT, typeof(int)))
					return Math.Max((int)IECTextEditOptionKey[OPERAND_HEIGHT], 1);
				else
					return 1;
			}
			set { IECTextEditOptionKey[OPERAND_HEIGHT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="OPERAND_COMMENT_HEIGHT">OPERAND_COMMENT_HEIGHT option key</see>.
		/// </summary>
		public int OperandCommentHeight
		{
			get
			{
				// At least 1, as with OperandHeight.
				if (IECTextEditOptionKey.HasValue(OPERAND_COMMENT_HEIGHT, typeof(int)))
					return Math.Max((int)IECTextEditOptionKey[OPERAND_COMMENT_HEIGHT], 1);
				else
					return 1;
			}
			set { IECTextEditOptionKey[OPERAND_COMMENT_HEIGHT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SYMBOL_COMMENT_HEIGHT">SYMBOL_COMMENT_HEIGHT option key</see>.
		/// </summary>
		public int SymbolCommentHeight
		{
			get
			{
				// At least 1, as with OperandHeight.
				if (IECTextEditOptionKey.HasValue(SYMBOL_COMMENT_HEIGHT, typeof(int)))
					return Math.Max((int)IECTextEditOptionKey[SYMBOL_COMMENT_HEIGHT], 1);
				else
					return 1;
			}
			set { IECTextEditOptionKey[SYMBOL_COMMENT_HEIGHT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SHOW_BOX_ICON">SHOW_BOX_ICON option key</see>.
		/// </summary>
		public bool ShowBoxIcon
		{
			// The box icon defaults to shown.
			get { return !IECTextEditOptionKey.HasValue(SHOW_BOX_ICON, typeof(bool)) || ((bool)IECTextEditOptionKey[SHOW_BOX_ICON]); }
			set { IECTextEditOptionKey[SHOW_BOX_ICON] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="EMPTY_FB_PINS">EMPTY_FB_PINS option key</see>.
		/// </summary>
		public bool EmptyFBPins
		{
			get { return IECTextEditOptionKey.HasValue(EMPTY_FB_PINS, typeof(bool)) && (bool)IECTextEditOptionKey[EMPTY_FB_PINS]; }
			set { IECTextEditOptionKey[EMPTY_FB_PINS] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="PLACEHOLDER_OPERAND">PLACEHOLDER_OPERAND option key</see>.
		/// </summary>
		public bool PlaceholderOperand
		{
			get { return IECTextEditOptionKey.HasValue(PLACEHOLDER_OPERAND, typeof(bool)) && (bool)IECTextEditOptionKey[PLACEHOLDER_OPERAND]; }
			set { IECTextEditOptionKey[PLACEHOLDER_OPERAND] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="DEFAULT_FBD_CONTENT">DEFAULT_FBD_CONTENT option key</see>.
		/// </summary>
		public int DefaultFBDNetworkContent
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(DEFAULT_FBD_CONTENT, typeof(int)))
				{
					// Only an upper bound is checked: a value above ObjectAtRightBottomCorner
					// reads as Empty, while values at or below it, negatives included, are
					// returned unchanged. This relies on NetworkContent.ObjectAtRightBottomCorner
					// being the highest valid member.
					if ((int)IECTextEditOptionKey[DEFAULT_FBD_CONTENT] <= (int)NetworkContent.ObjectAtRightBottomCorner)
						return (int)IECTextEditOptionKey[DEFAULT_FBD_CONTENT];
					else
						return (int)NetworkContent.Empty;
				}
				else
					return (int)NetworkContent.Empty;
			}
			// Applies the same upper bound on write, so this setter never stores a value above
			// ObjectAtRightBottomCorner. The getter still checks, because the store may hold
			// values written by other means.
			set { IECTextEditOptionKey[DEFAULT_FBD_CONTENT] = (value > (int)NetworkContent.ObjectAtRightBottomCorner) ? (int)NetworkContent.Empty : value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="DEFAULT_LD_CONTENT">DEFAULT_LD_CONTENT option key</see>.
		/// </summary>
		public int DefaultLDNetworkContent
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(DEFAULT_LD_CONTENT, typeof(int)))
				{
					// Same upper-bound rule as DefaultFBDNetworkContent.
					if ((int)IECTextEditOptionKey[DEFAULT_LD_CONTENT] <= (int)NetworkContent.ObjectAtRightBottomCorner)
						return (int)IECTextEditOptionKey[DEFAULT_LD_CONTENT];
					else
						return (int)NetworkContent.Empty;
				}
				else
					return (int)NetworkContent.Empty;
			}
			// Same rule on write as DefaultFBDNetworkContent.
			set { IECTextEditOptionKey[DEFAULT_LD_CONTENT] = (value > (int)NetworkContent.ObjectAtRightBottomCorner) ? (int)NetworkContent.Empty : value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="DEFAULT_IL_CONTENT">DEFAULT_IL_CONTENT option key</see>.
		/// </summary>
		public int DefaultILNetworkContent
		{
			get
			{
				if (IECTextEditOptionKey.HasValue(DEFAULT_IL_CONTENT, typeof(int)))
				{
					// Same upper-bound rule as DefaultFBDNetworkContent.
					if ((int)IECTextEditOptionKey[DEFAULT_IL_CONTENT] <= (int)NetworkContent.ObjectAtRightBottomCorner )
						return (int)IECTextEditOptionKey[DEFAULT_IL_CONTENT];
					else
						return (int)NetworkContent.Empty;
				}
				else
					return (int)NetworkContent.Empty;
			}
			// Same rule on write as DefaultFBDNetworkContent.
			set { IECTextEditOptionKey[DEFAULT_IL_CONTENT] = (value > (int)NetworkContent.ObjectAtRightBottomCorner) ? (int)NetworkContent.Empty : value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="AFTER_INSERTION_SELECT_FBD">AFTER_INSERTION_SELECT_FBD option key</see>.
		/// </summary>
		public int AfterInsertionSelectFBD
		{
            //Workaround because version for t15 was released with invalid value 2 - so now range checking for valid values is implemented.
			get
			{
				if (IECTextEditOptionKey.HasValue(AFTER_INSERTION_SELECT_FBD, typeof(int)))
				{
                    // Valid values run up to AIS.NextElement. A stored value above it, or a
                    // missing value, reads as NoSelection, so an out-of-range value already in the
                    // store is never handed to callers.
                    if ((int)IECTextEditOptionKey[AFTER_INSERTION_SELECT_FBD] <=(int)AIS.NextElement)
						return (int)IECTextEditOptionKey[AFTER_INSERTION_SELECT_FBD];
					else
                        return (int)AIS.NoSelection;
				}
				else
                    return (int)AIS.NoSelection;
			}
			// Out-of-range writes are stored as NoSelection, keeping the store within the range
			// the getter accepts.
			set { IECTextEditOptionKey[AFTER_INSERTION_SELECT_FBD] = (value > (int)AIS.NextElement) ? (int)AIS.NoSelection : value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="AFTER_INSERTION_SELECT_LD">AFTER_INSERTION_SELECT_LD option key</see>.
		/// </summary>
		public int AfterInsertionSelectLD
		{
            //Workaround because version for t15 was released with invalid value 2 - so now range checking for valid values is implemented.
			get
			{
				if (IECTextEditOptionKey.HasValue(AFTER_INSERTION_SELECT_LD, typeof(int)))
				{
					// Same range rule as AfterInsertionSelectFBD.
					if ((int)IECTextEditOptionKey[AFTER_INSERTION_SELECT_LD] <= (int)AIS.NextElement)
						return (int)IECTextEditOptionKey[AFTER_INSERTION_SELECT_LD];
					else
						return (int)AIS.NoSelection;
				}
				else
					return (int)AIS.NoSelection;
			}
            // Same rule on write as AfterInsertionSelectFBD.
            set { IECTextEditOptionKey[AFTER_INSERTION_SELECT_LD] = (value > (int)AIS.NextElement) ? (int)AIS.NoSelection : value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="AFTER_INSERTION_SELECT_IL">AFTER_INSERTION_SELECT_IL option key</see>.
		/// </summary>
		public int AfterInsertionSelectIL
		{
            //Workaround because version for t15 was released with invalid value 2 - so now range checking for valid values is implemented.
			get
			{
				if (IECTextEditOptionKey.HasValue(AFTER_INSERTION_SELECT_IL, typeof(int)))
				{
					// Same range rule as AfterInsertionSelectFBD.
					if ((int)IECTextEditOptionKey[AFTER_INSERTION_SELECT_IL] <= (int)AIS.NextElement)
						return (int)IECTextEditOptionKey[AFTER_INSERTION_SELECT_IL];
					else
						return (int)AIS.NoSelection;
				}
				else
					return (int)AIS.NoSelection;
			}
            // Same rule on write as AfterInsertionSelectFBD.
            set { IECTextEditOptionKey[AFTER_INSERTION_SELECT_IL] = (value > (int)AIS.NextElement) ? (int)AIS.NoSelection : value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="PRINT_FIT_METHOD">PRINT_FIT_METHOD option key</see>.
		/// </summary>
		public int PrintFitMethod
		{
			//Workaround because version for t15 was released with invalid value 2 - so now range checking for valid values is implemented.
			get
			{
				if (IECTextEditOptionKey.HasValue(PRINT_FIT_METHOD, typeof(int)))
				{
					// CutTwice is the upper bound, but the fallback is CutOnce. A missing value,
					// or one above CutTwice, reads as CutOnce.
					if ((int)IECTextEditOptionKey[PRINT_FIT_METHOD] <= (int)FitMethod.CutTwice)
						return (int)IECTextEditOptionKey[PRINT_FIT_METHOD];
					else
						return (int)FitMethod.CutOnce;
				}
				else
					return (int)FitMethod.CutOnce;
			}
			// Writes above CutTwice are stored as CutOnce, matching the getter's fallback.
			set { IECTextEditOptionKey[PRINT_FIT_METHOD] = (value > (int)FitMethod.CutTwice) ? (int)FitMethod.CutOnce : value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="PRINT_AVOID_ELEMENTS_CUT">PRINT_AVOID_ELEMENTS_CUT option key</see>.
		/// </summary>
		public bool PrintAvoidElementsCut
		{
            // Defaults to false.
            get { return IECTextEditOptionKey.HasValue(PRINT_AVOID_ELEMENTS_CUT, typeof(bool)) && (bool)IECTextEditOptionKey[PRINT_AVOID_ELEMENTS_CUT]; }
			set { IECTextEditOptionKey[PRINT_AVOID_ELEMENTS_CUT] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="PRINT_MARK_CONNECTIONS">PRINT_MARK_CONNECTIONS option key</see>.
		/// </summary>
		public bool PrintMarkConnections
		{
			// Defaults to false.
			get { return IECTextEditOptionKey.HasValue(PRINT_MARK_CONNECTIONS, typeof(bool)) && (bool)IECTextEditOptionKey[PRINT_MARK_CONNECTIONS]; }
			set { IECTextEditOptionKey[PRINT_MARK_CONNECTIONS] = value; }
		}

		/// <summary>
		/// Property for accessing the <see cref="SHOW_NETWORK_SEPARATORS">SHOW_NETWORK_SEPARATORS option key</see>.
		/// </summary>
		public bool ShowNetworkSeparators
		{
			// Stored under the network editor subkey like EnableIL, not under the IEC text editor
			// subkey used by the other layout options. Separators default to shown.
			get { return !NWLOptionKey.HasValue(SHOW_NETWORK_SEPARATORS, typeof(bool)) || ((bool)NWLOptionKey[SHOW_NETWORK_SEPARATORS]); }
			set { NWLOptionKey[SHOW_NETWORK_SEPARATORS] = value; }
		}

		#endregion
	}
}
