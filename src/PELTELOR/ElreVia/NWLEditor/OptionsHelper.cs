/*
 * Exposes the editor's saved settings as static properties over a hierarchical option store. Each
 * getter asks the store whether a value of the expected type exists under a fixed name, then
 * returns it or a hard-coded default. Each setter writes straight back, and this class keeps no
 * copy between calls. Booleans, ints and floats are stored as they are, while colors, font styles
 * and click actions pass through TypeDescriptor converters as invariant strings. Two sub-keys
 * under the application-data root are used: the document font name and size live under one, and
 * every other option lives under the other.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.ComponentModel;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Declared abstract and holding only static members, so it cannot be instantiated directly and
	/// is used through the type itself.
	/// </summary>
	internal abstract class OptionsHelper
	{
        /// <summary>
        /// These are the value names used inside the option sub-keys. Renaming one orphans any
        /// value already saved under the old name, and the matching getter then falls back to its
        /// default.
        /// </summary>
        private static readonly string FONT = "Font";
		private static readonly string FONT_SIZE = "FontSize";

		/// <summary>
		/// From here on, every name is read and written through the general sub-key, not the one
		/// used for the document font.
		/// </summary>
		private static readonly string LINE_HIGHLIGHT = "LineHighlight";
        private static readonly string LINE_HIGHLIGHT_COLOR = "LineHighlightColor";
        private static readonly string MARGIN_BACKGROUND_COLOR = "MarginBackgroundColor";
        private static readonly string MARGIN_FOREGROUND_COLOR = "MarginForegroundColor";
        private static readonly string MARGIN_HIGHLIGHT_COLOR = "MarginHighlightColor";
        private static readonly string MARGIN_FOCUS_BORDER_COLOR = "MarginFocusBorderColor";
        private static readonly string MARGIN_NO_FOCUS_BORDER_COLOR = "MarginNoFocusBorderColor";
        private static readonly string MARGIN_FONT = "MarginFont";
        private static readonly string MARGIN_FONT_SIZE = "MarginFontSize";
        private static readonly string MARGIN_FONT_STYLE = "MarginFontStyle";

		private static readonly string MARGIN_LINE_NUMBERS = "MarginLineNumbers";
		private static readonly string MARGIN_HIGHLIGHT_CURRENT_LINE = "MarginHighlightCurrentLine";
        private static readonly string MARGIN_CLICK_ACTION = "MarginClickAction";
        private static readonly string MARGIN_SHIFT_CLICK_ACTION = "MarginShiftClickAction";
        private static readonly string MARGIN_CONTROL_CLICK_ACTION = "MarginControlClickAction";
        private static readonly string MARGIN_ALT_CLICK_ACTION = "MarginAltClickAction";

        /// <summary>
        /// Comment, error, monitoring, flow-control and boolean styling each get their own value
        /// names, so every category can be changed without touching the others.
        /// </summary>
        private static readonly string COMMENT_FOREGROUND_COLOR = "CommentForegroundColor";
        private static readonly string COMMENT_BACKGROUND_COLOR = "CommentBackgroundColor";
        private static readonly string COMMENT_FONT_STYLE = "CommentFontStyle";

        private static readonly string ERROR_FOREGROUND_COLOR = "ErrorForegroundColor";
        private static readonly string ERROR_BACKGROUND_COLOR = "ErrorBackgroundColor";
        private static readonly string ERROR_FONT_STYLE = "ErrorFontStyle";

        private static readonly string ENABLE_INLINE_MONITORING = "EnableInlineMonitoring";

        private static readonly string MONITORING_FOREGROUND_COLOR = "MonitoringForegroundColor";
        private static readonly string MONITORING_BACKGROUND_COLOR = "MonitoringBackgroundColor";
        private static readonly string MONITORING_FLOAT_PRECISION = "MonitoringFloatPrecision";
        private static readonly string MONITORING_STRING_LENGTH = "MonitoringStringLength";

        private static readonly string FLOW_CONTROL_FOREGROUND_COLOR = "FlowControlForegroundColor";
        private static readonly string FLOW_CONTROL_BACKGROUND_COLOR = "FlowControlBackgroundColor";

        private static readonly string BOOLEAN_FOREGROUND_COLOR = "BooleanForegroundColor";
        private static readonly string BOOLEAN_BACKGROUND_COLOR = "BooleanBackgroundColor";
        private static readonly string BOOLEAN_FONT_STYLE = "BooleanFontStyle";

        /// <summary>
        /// This stored name is read by DisplayStraightConnections, so the stored name and the
        /// property name differ.
        /// </summary>
        private static readonly string STRAIGHT_CONNECTIONS = "StraightConnections";

        /// <summary>
        /// The constants carry a NETWORKS_ prefix, but the stored text begins with
        /// NetworkLinebreaks and matches the property names.
        /// </summary>
        private static readonly string NETWORKS_LINEBREAKS_LD = "NetworkLinebreaksLD";
        private static readonly string NETWORKS_LINEBREAKS_FBD = "NetworkLinebreaksFBD";

        private static readonly string SHOW_NETWORK_TITLE = "ShowNetworkTitle";
        private static readonly string SHOW_NETWORK_COMMENT = "ShowNetworkComment";
        private static readonly string SHOW_OPERAND_COMMENT = "ShowOperandComment";
        private static readonly string SHOW_SYMBOL_ADDRESS = "ShowSymbolAddress";
        private static readonly string SHOW_SYMBOL_COMMENT = "ShowSymbolComment";

        private static readonly string SHOW_BOX_ICON = "ShowBoxIcon";

        private static readonly string FIXED_SIZE_OPERAND = "FixedSizeOperand";
        private static readonly string OPERAND_WIDTH = "OperandWidth";
        private static readonly string OPERAND_HEIGHT = "OperandHeight";
        private static readonly string OPERAND_COMMENT_HEIGHT = "OperandCommentHeight";
        private static readonly string SYMBOL_COMMENT_HEIGHT = "SymbolCommentHeight";

        private static readonly string EMPTY_FB_PINS = "EmptyFBPins";

        private static readonly string PLACEHOLDER_OPERAND = "PlaceholderOperand";

        /// <summary>
        /// The six names below hold small integer choices. The matching properties confine the
        /// default-content values to 0 through 2 and the after-insertion values to 0 through 1.
        /// </summary>
        private static readonly string DEFAULT_FBD_CONTENT = "DefaultFBDContent";
        private static readonly string DEFAULT_LD_CONTENT = "DefaultLDContent";
        private static readonly string DEFAULT_IL_CONTENT = "DefaultILContent";

        private static readonly string AFTER_INSERTION_SELECT_FBD = "AfterInsertionSelectFBD";
        private static readonly string AFTER_INSERTION_SELECT_LD = "AfterInsertionSelectLD";
        private static readonly string AFTER_INSERTION_SELECT_IL = "AfterInsertionSelectIL";

        private static readonly string PRINT_FIT_METHOD = "PrintFitMethod";
        private static readonly string PRINT_AVOID_ELEMENTS_CUT = "PrintAvoidElementsCut";
        private static readonly string PRINT_MARK_CONNECTIONS = "PrintMarkConnections";

        /// <summary>
        /// Each converter is looked up once and shared by every color, font-style and click-action
        /// property. Their invariant-string methods keep the stored text independent of the current
        /// culture, so a value written under one locale reads back the same under another.
        /// </summary>
        private static readonly TypeConverter FONT_STYLE_CONVERTER = TypeDescriptor.GetConverter(typeof(FontStyle));
        private static readonly TypeConverter COLOR_CONVERTER = TypeDescriptor.GetConverter(typeof(Color));
        private static readonly TypeConverter CLICK_ACTION_CONVERTER = TypeDescriptor.GetConverter(typeof(ClickAction));

        #region Document Window Options
        /// <summary>
        /// Font family name for the document window, kept under the NWL sub-key rather than the
        /// general one. When no value is stored, it defaults to the name of the generic monospace
        /// family on the running system.
        /// </summary>
        public static string Font
        {
            get
            {
                // The type given to HasValue matches the cast on the next line. If the check
                // fails, the default is returned.
                if (NWLOptionKey.HasValue(FONT, typeof(string)))
                    return (string)NWLOptionKey[FONT];
                else
                    return FontFamily.GenericMonospace.Name;
            }
            set
            {
                // The name is stored as given, with no check that such a family exists.
                NWLOptionKey[FONT] = value;
            }
        }
        /// <summary>
        /// Point size for the document font, also kept under the NWL sub-key, and 9.0 when absent.
        /// The getter only accepts a stored float, so a value written under this name as another
        /// numeric type falls back to the default.
        /// </summary>
        public static float FontSize
        {
            get
            {
                float value;

                if (NWLOptionKey.HasValue(FONT_SIZE, typeof(float)))
                    value = (float)NWLOptionKey[FONT_SIZE];
                else
                    value = 9.0f;

                return value;
            }
            set
            {
                NWLOptionKey[FONT_SIZE] = value;
            }
        }

        /// <summary>
        /// Whether the current line is highlighted; true by default. Unlike Font and FontSize, this
        /// option and every later one live under the general sub-key.
        /// </summary>
        public static bool LineHighlight
        {
            get
            {
                if (OptionKey.HasValue(LINE_HIGHLIGHT, typeof(bool)))
                    return (bool)OptionKey[LINE_HIGHLIGHT];
                else
                    return true;
            }
            set
            {
                OptionKey[LINE_HIGHLIGHT] = value;
            }
        }
        /// <summary>
        /// Highlight color for the current line, stored as converter text rather than as a Color. A
        /// named color such as the default LightYellow is written as its name and parsed back from
        /// it.
        /// </summary>
        public static Color LineHighlightColor
        {
            get
            {
                Color color;

                // A stored string the converter cannot parse is not caught here, so its exception
                // reaches the caller instead of the default being used.
                if (OptionKey.HasValue(LINE_HIGHLIGHT_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[LINE_HIGHLIGHT_COLOR]);
                else
                    color = Color.LightYellow;

                return color;
            }
            set
            {
                // Converting on write keeps the stored form the same as what the getter parses, so
                // a value set here always round-trips.
                OptionKey[LINE_HIGHLIGHT_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        /// <summary>
        /// Each margin color follows the same string round trip. The defaults are a White
        /// background, SteelBlue text, a Firebrick highlight, a Teal border with focus and a
        /// LightGray border without it.
        /// </summary>
        public static Color MarginBackgroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(MARGIN_BACKGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_BACKGROUND_COLOR]);
                else
                    color = Color.White;

                return color;
            }
            set
            {
                OptionKey[MARGIN_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color MarginForegroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(MARGIN_FOREGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_FOREGROUND_COLOR]);
                else
                    color = Color.SteelBlue;

                return color;
            }
            set
            {
                OptionKey[MARGIN_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color MarginHighlightColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(MARGIN_HIGHLIGHT_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_HIGHLIGHT_COLOR]);
                else
                    color = Color.Firebrick;

                return color;
            }
            set
            {
                OptionKey[MARGIN_HIGHLIGHT_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color MarginFocusBorderColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(MARGIN_FOCUS_BORDER_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_FOCUS_BORDER_COLOR]);
                else
                    color = Color.Teal;

                return color;
            }
            set
            {
                OptionKey[MARGIN_FOCUS_BORDER_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color MarginNoFocusBorderColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(MARGIN_NO_FOCUS_BORDER_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_NO_FOCUS_BORDER_COLOR]);
                else
                    color = Color.LightGray;

                return color;
            }
            set
            {
                OptionKey[MARGIN_NO_FOCUS_BORDER_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        /// <summary>
        /// Margin font family name. Unlike Font, it is stored under the general sub-key, so the
        /// margin and document fonts can differ. It defaults to the generic monospace family name.
        /// </summary>
        public static string MarginFont
        {
            get
            {
                if (OptionKey.HasValue(MARGIN_FONT, typeof(string)))
                    return (string)OptionKey[MARGIN_FONT];
                else
                    return FontFamily.GenericMonospace.Name;
            }
            set
            {
                OptionKey[MARGIN_FONT] = value;
            }
        }
        /// <summary>
        /// Margin point size, 8.25 when absent. It is stored as a float like FontSize but under the
        /// other sub-key.
        /// </summary>
        public static float MarginFontSize
        {
            get
            {
                float value;

                if (OptionKey.HasValue(MARGIN_FONT_SIZE, typeof(float)))
                    value = (float)OptionKey[MARGIN_FONT_SIZE];
                else
                    value = 8.25f;

                return value;
            }
            set
            {
                OptionKey[MARGIN_FONT_SIZE] = value;
            }
        }
        /// <summary>
        /// Margin font style, stored as text. FontStyle is a flags enum, so a combination such as
        /// Bold with Italic is written as one comma-separated string and parsed back to the
        /// combined value. The default is Regular.
        /// </summary>
        public static FontStyle MarginFontStyle
        {
            get
            {
                FontStyle value;

                if (OptionKey.HasValue(MARGIN_FONT_STYLE, typeof(string)))
                    value = (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_FONT_STYLE]);
                else
                    value = FontStyle.Regular;

                return value;
            }
            set
            {
                // Writing Regular still stores a value, so from then on the stored text wins over
                // the default.
                OptionKey[MARGIN_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value);
            }
        }

        /// <summary>
        /// Line numbers in the margin are shown by default.
        /// </summary>
        public static bool MarginLineNumbers
        {
            get
            {
                if (OptionKey.HasValue(MARGIN_LINE_NUMBERS, typeof(bool)))
                    return (bool)OptionKey[MARGIN_LINE_NUMBERS];
                else
                    return true;
            }
            set
            {
                OptionKey[MARGIN_LINE_NUMBERS] = value;
            }
        }
        /// <summary>
        /// On by default, and stored as a plain bool.
        /// </summary>
        public static bool MarginHighlightCurrentLine
        {
            get
            {
                if (OptionKey.HasValue(MARGIN_HIGHLIGHT_CURRENT_LINE, typeof(bool)))
                    return (bool)OptionKey[MARGIN_HIGHLIGHT_CURRENT_LINE];
                else
                    return true;
            }
            set
            {
                OptionKey[MARGIN_HIGHLIGHT_CURRENT_LINE] = value;
            }
        }
        /// <summary>
        /// Action for a plain margin click, stored as the text produced by the converter
        /// TypeDescriptor reports for ClickAction, and UpdateSelection when absent. The four click
        /// properties are separate values, so the same action may be given to more than one
        /// modifier.
        /// </summary>
        public static ClickAction MarginClickAction
        {
            get
            {
                ClickAction action;

                if (OptionKey.HasValue(MARGIN_CLICK_ACTION, typeof(string)))
                    action = (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_CLICK_ACTION]);
                else
                    action = ClickAction.UpdateSelection;

                return action;
            }
            set
            {
                OptionKey[MARGIN_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value);
            }
        }
        /// <summary>
        /// Each modifier default is read and written exactly like MarginClickAction under its own
        /// name. Shift defaults to ClickAction.Select, Control to ClickAction.ToggleBreakpoint and
        /// Alt to ClickAction.None.
        /// </summary>
        public static ClickAction MarginShiftClickAction
        {
            get
            {
                ClickAction action;

                if (OptionKey.HasValue(MARGIN_SHIFT_CLICK_ACTION, typeof(string)))
                    action = (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_SHIFT_CLICK_ACTION]);
                else
                    action = ClickAction.Select;

                return action;
            }
            set
            {
                OptionKey[MARGIN_SHIFT_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static ClickAction MarginControlClickAction
        {
            get
            {
                ClickAction action;

                if (OptionKey.HasValue(MARGIN_CONTROL_CLICK_ACTION, typeof(string)))
                    action = (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_CONTROL_CLICK_ACTION]);
                else
                    action = ClickAction.ToggleBreakpoint;

                return action;
            }
            set
            {
                OptionKey[MARGIN_CONTROL_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static ClickAction MarginAltClickAction
        {
            get
            {
                ClickAction action;

                if (OptionKey.HasValue(MARGIN_ALT_CLICK_ACTION, typeof(string)))
                    action = (ClickAction)CLICK_ACTION_CONVERTER.ConvertFromInvariantString((string)OptionKey[MARGIN_ALT_CLICK_ACTION]);
                else
                    action = ClickAction.None;

                return action;
            }
            set
            {
                OptionKey[MARGIN_ALT_CLICK_ACTION] = CLICK_ACTION_CONVERTER.ConvertToInvariantString(value);
            }
        }

        /// <summary>
        /// Comment text uses Teal on White by default, with the style taken from CommentFontStyle.
        /// </summary>
        public static Color CommentForegroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(COMMENT_FOREGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[COMMENT_FOREGROUND_COLOR]);
                else
                    color = Color.Teal;

                return color;
            }
            set
            {
                OptionKey[COMMENT_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color CommentBackgroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(COMMENT_BACKGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[COMMENT_BACKGROUND_COLOR]);
                else
                    color = Color.White;

                return color;
            }
            set
            {
                OptionKey[COMMENT_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }

        /// <summary>
        /// Italic by default. Once any style is written, including Regular, a stored value exists
        /// and the Italic default no longer applies.
        /// </summary>
        public static FontStyle CommentFontStyle
        {
            get
            {
                FontStyle value;

                if (OptionKey.HasValue(COMMENT_FONT_STYLE, typeof(string)))
                    value = (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)OptionKey[COMMENT_FONT_STYLE]);
                else
                    value = FontStyle.Italic;

                return value;
            }
            set
            {
                OptionKey[COMMENT_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value);
            }
        }
        
        /// <summary>
        /// Error text defaults to Red on White.
        /// </summary>
        public static Color ErrorForegroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(ERROR_FOREGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[ERROR_FOREGROUND_COLOR]);
                else
                    color = Color.Red;

                return color;
            }
            set
            {
                OptionKey[ERROR_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color ErrorBackgroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(ERROR_BACKGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[ERROR_BACKGROUND_COLOR]);
                else
                    color = Color.White;

                return color;
            }
            set
            {
                OptionKey[ERROR_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }

        /// <summary>
        /// Underline by default, stored and parsed as flags text like the other styles.
        /// </summary>
        public static FontStyle ErrorFontStyle
        {
            get
            {
                FontStyle value;

                if (OptionKey.HasValue(ERROR_FONT_STYLE, typeof(string)))
                    value = (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)OptionKey[ERROR_FONT_STYLE]);
                else
                    value = FontStyle.Underline;

                return value;
            }
            set
            {
                OptionKey[ERROR_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value);
            }
        }

        /// <summary>
        /// Inline monitoring is on by default. The monitoring colors and limits below are read on
        /// their own and do not consult this flag.
        /// </summary>
        public static bool EnableInlineMonitoring
        {
            get
            {
                if (OptionKey.HasValue(ENABLE_INLINE_MONITORING, typeof(bool)))
                    return (bool)OptionKey[ENABLE_INLINE_MONITORING];
                else
                    return true;
            }
            set
            {
                OptionKey[ENABLE_INLINE_MONITORING] = value;
            }
        }
        /// <summary>
        /// Monitored values default to Black on PeachPuff.
        /// </summary>
        public static Color MonitoringForegroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(MONITORING_FOREGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[MONITORING_FOREGROUND_COLOR]);
                else
                    color = Color.Black;

                return color;
            }
            set
            {
                OptionKey[MONITORING_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color MonitoringBackgroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(MONITORING_BACKGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[MONITORING_BACKGROUND_COLOR]);
                else
                    color = Color.PeachPuff;

                return color;
            }
            set
            {
                OptionKey[MONITORING_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        /// <summary>
        /// Precision used for floating-point monitoring values, 3 when absent. The setter stores
        /// any int unchanged, zero included.
        /// </summary>
        public static int MonitoringFloatPrecision
        {
            get
            {
                if (OptionKey.HasValue(MONITORING_FLOAT_PRECISION, typeof(int)))
                    return (int)OptionKey[MONITORING_FLOAT_PRECISION];
                else
                    return 3;
            }
            set
            {
                OptionKey[MONITORING_FLOAT_PRECISION] = value;
            }
        }
        /// <summary>
        /// Monitoring string length, 10 when absent. It is stored unchanged like the precision,
        /// with no range applied here.
        /// </summary>
        public static int MonitoringStringLength
        {
            get
            {
                if (OptionKey.HasValue(MONITORING_STRING_LENGTH, typeof(int)))
                    return (int)OptionKey[MONITORING_STRING_LENGTH];
                else
                    return 10;
            }
            set
            {
                OptionKey[MONITORING_STRING_LENGTH] = value;
            }
        }

        /// <summary>
        /// Flow-control elements default to Black on PaleGreen.
        /// </summary>
        public static Color FlowControlForegroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(FLOW_CONTROL_FOREGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[FLOW_CONTROL_FOREGROUND_COLOR]);
                else
                    color = Color.Black;

                return color;
            }
            set
            {
                OptionKey[FLOW_CONTROL_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color FlowControlBackgroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(FLOW_CONTROL_BACKGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[FLOW_CONTROL_BACKGROUND_COLOR]);
                else
                    color = Color.PaleGreen;

                return color;
            }
            set
            {
                OptionKey[FLOW_CONTROL_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }

        /// <summary>
        /// Boolean values default to Olive on White, with a Regular style from BooleanFontStyle.
        /// </summary>
        public static Color BooleanForegroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(BOOLEAN_FOREGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[BOOLEAN_FOREGROUND_COLOR]);
                else
                    color = Color.Olive;

                return color;
            }
            set
            {
                OptionKey[BOOLEAN_FOREGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }
        public static Color BooleanBackgroundColor
        {
            get
            {
                Color color;

                if (OptionKey.HasValue(BOOLEAN_BACKGROUND_COLOR, typeof(string)))
                    color = (Color)COLOR_CONVERTER.ConvertFromInvariantString((string)OptionKey[BOOLEAN_BACKGROUND_COLOR]);
                else
                    color = Color.White;

                return color;
            }
            set
            {
                OptionKey[BOOLEAN_BACKGROUND_COLOR] = COLOR_CONVERTER.ConvertToInvariantString(value);
            }
        }

        public static FontStyle BooleanFontStyle
        {
            get
            {
                FontStyle value;

                if (OptionKey.HasValue(BOOLEAN_FONT_STYLE, typeof(string)))
                    value = (FontStyle)FONT_STYLE_CONVERTER.ConvertFromInvariantString((string)OptionKey[BOOLEAN_FONT_STYLE]);
                else
                    value = FontStyle.Regular;

                return value;
            }
            set
            {
                OptionKey[BOOLEAN_FONT_STYLE] = FONT_STYLE_CONVERTER.ConvertToInvariantString(value);
            }
        }


        /// <summary>
        /// Reads and writes the value named StraightConnections, so searching for the property name
        /// alone will not find the stored key. It is true by default.
        /// </summary>
        public static bool DisplayStraightConnections
        {
            get
            {
                if (OptionKey.HasValue(STRAIGHT_CONNECTIONS, typeof(bool)))
                    return (bool)OptionKey[STRAIGHT_CONNECTIONS];
                else
                    return true;
            }
            set
            {
                OptionKey[STRAIGHT_CONNECTIONS] = value;
            }
        }

        /// <summary>
        /// The LD and FBD line-break settings are separate values, both off by default.
        /// </summary>
        public static bool NetworkLinebreaksLD
        {
            get
            {
                if (OptionKey.HasValue(NETWORKS_LINEBREAKS_LD, typeof(bool)))
                    return (bool)OptionKey[NETWORKS_LINEBREAKS_LD];
                else
                    return false;
            }
            set
            {
                OptionKey[NETWORKS_LINEBREAKS_LD] = value;
            }
        }
        public static bool NetworkLinebreaksFBD
        {
            get
            {
                if (OptionKey.HasValue(NETWORKS_LINEBREAKS_FBD, typeof(bool)))
                    return (bool)OptionKey[NETWORKS_LINEBREAKS_FBD];
                else
                    return false;
            }
            set
            {
                OptionKey[NETWORKS_LINEBREAKS_FBD] = value;
            }
        }

        /// <summary>
        /// The five display flags below each default to false and are stored as plain bools.
        /// </summary>
        public static bool ShowNetworkTitle
        {
            get
            {
                if (OptionKey.HasValue(SHOW_NETWORK_TITLE, typeof(bool)))
                    return (bool)OptionKey[SHOW_NETWORK_TITLE];
                else
                    return false;
            }
            set
            {
                OptionKey[SHOW_NETWORK_TITLE] = value;
            }
        }
        public static bool ShowNetworkComment
        {
            get
            {
                if (OptionKey.HasValue(SHOW_NETWORK_COMMENT, typeof(bool)))
                    return (bool)OptionKey[SHOW_NETWORK_COMMENT];
                else
                    return false;
            }
            set
            {
                OptionKey[SHOW_NETWORK_COMMENT] = value;
            }
        }
        public static bool ShowOperandComment
        {
            get
            {
                if (OptionKey.HasValue(SHOW_OPERAND_COMMENT, typeof(bool)))
                    return (bool)OptionKey[SHOW_OPERAND_COMMENT];
                else
                    return false;
            }
            set
            {
                OptionKey[SHOW_OPERAND_COMMENT] = value;
            }
        }
        public static bool ShowSymbolAddress
        {
            get
            {
                if (OptionKey.HasValue(SHOW_SYMBOL_ADDRESS, typeof(bool)))
                    return (bool)OptionKey[SHOW_SYMBOL_ADDRESS];
                else
                    return false;
            }
            set
            {
                OptionKey[SHOW_SYMBOL_ADDRESS] = value;
            }
        }
        public static bool ShowSymbolComment
        {
            get
            {
                if (OptionKey.HasValue(SHOW_SYMBOL_COMMENT, typeof(bool)))
                    return (bool)OptionKey[SHOW_SYMBOL_COMMENT];
                else
                    return false;
            }
            set
            {
                OptionKey[SHOW_SYMBOL_COMMENT] = value;
            }
        }

        /// <summary>
        /// Off by default. The width and heights that follow are stored separately whether or not
        /// this flag is set.
        /// </summary>
        public static bool FixedSizeOperand
        {
            get
            {
                if (OptionKey.HasValue(FIXED_SIZE_OPERAND, typeof(bool)))
                    return (bool)OptionKey[FIXED_SIZE_OPERAND];
                else
                    return false;
            }
            set
            {
                OptionKey[FIXED_SIZE_OPERAND] = value;
            }
        }
        /// <summary>
        /// The default operand width is 23, and the three heights below default to 1. None of these
        /// setters check the range before storing.
        /// </summary>
        public static int OperandWidth
        {
            get
            {
                if (OptionKey.HasValue(OPERAND_WIDTH, typeof(int)))
                    return (int)OptionKey[OPERAND_WIDTH];
                else
                    return 23;
            }
            set
            {
                OptionKey[OPERAND_WIDTH] = value;
            }
        }
        public static int OperandHeight
        {
            get
            {
                if (OptionKey.HasValue(OPERAND_HEIGHT, typeof(int)))
                    return (int)OptionKey[OPERAND_HEIGHT];
                else
                    return 1;
            }
            set
            {
                OptionKey[OPERAND_HEIGHT] = value;
            }
        }
        public static int OperandCommentHeight
        {
            get
            {
                if (OptionKey.HasValue(OPERAND_COMMENT_HEIGHT, typeof(int)))
                    return (int)OptionKey[OPERAND_COMMENT_HEIGHT];
                else
                    return 1;
            }
            set
            {
                OptionKey[OPERAND_COMMENT_HEIGHT] = value;
            }
        }
        public static int SymbolCommentHeight
        {
            get
            {
                if (OptionKey.HasValue(SYMBOL_COMMENT_HEIGHT, typeof(int)))
                    return (int)OptionKey[SYMBOL_COMMENT_HEIGHT];
                else
                    return 1;
            }
            set
            {
                OptionKey[SYMBOL_COMMENT_HEIGHT] = value;
            }
        }

        /// <summary>
        /// General sub-key used by every option except Font and FontSize. Each access fetches the
        /// application-data root and calls CreateSubKey again, so a getter that checks HasValue and
        /// then reads the indexer resolves the key twice.
        /// </summary>
        private static IOptionKey OptionKey
        {
            // SUB_KEY is read here at call time, so its declaration at the end of the class has no
            // effect on initialization order.
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.ApplicationData).CreateSubKey(SUB_KEY); }
        }
        /// <summary>
        /// Separate sub-key holding only the document font name and size. Changing NWL_SUB_KEY
        /// leaves those two settings at their defaults until they are written again.
        /// </summary>
        private static IOptionKey NWLOptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.ApplicationData).CreateSubKey(NWL_SUB_KEY); }
        }
        #endregion

        #region Editor Options
        /// <summary>
        /// The box icon is shown by default. This is the only flag in this region whose default is
        /// true.
        /// </summary>
        public static bool ShowBoxIcon
		{
			get
			{
                if (OptionKey.HasValue(SHOW_BOX_ICON, typeof(bool)))
					return (bool)OptionKey[SHOW_BOX_ICON];
				else
					return true;
			}
			set
			{
                OptionKey[SHOW_BOX_ICON] = value;
			}
		}

        /// <summary>
        /// The empty-pin flag and the placeholder-operand flag below are both off by default.
        /// </summary>
        public static bool EmptyFBPins
        {
            get
            {
                if (OptionKey.HasValue(EMPTY_FB_PINS, typeof(bool)))
                    return (bool)OptionKey[EMPTY_FB_PINS];
                else
                    return false;
            }
            set
            {
                OptionKey[EMPTY_FB_PINS] = value;
            }
        }

        public static bool PlaceholderOperand
        {
            get
            {
                if (OptionKey.HasValue(PLACEHOLDER_OPERAND, typeof(bool)))
                    return (bool)OptionKey[PLACEHOLDER_OPERAND];
                else
                    return false;
            }
            set
            {
                OptionKey[PLACEHOLDER_OPERAND] = value;
            }
        }

        /// <summary>
        /// Default content choice for a new FBD network, confined to 0 through 2 both on the way in
        /// and on the way out. For example, setting 5 stores 0, a stored 7 written elsewhere reads
        /// back as 0, and a stored 2 reads back as 2.
        /// </summary>
        public static int DefaultFBDNetworkContent
		{
			get
			{
                if (OptionKey.HasValue(DEFAULT_FBD_CONTENT, typeof(int)))
                    return ((int)OptionKey[DEFAULT_FBD_CONTENT] <= 2) ? (int)OptionKey[DEFAULT_FBD_CONTENT] : 0;
				else
					return 0;
			}
			set
			{
                // Because the value is clamped on write as well as on read, an out-of-range value
                // is replaced by 0 in storage, not just hidden from callers.
                OptionKey[DEFAULT_FBD_CONTENT] = (value > 2) ? 0 : value;
			}
		}
		/// <summary>
		/// LD networks follow the same 0 to 2 rule, with 0 as the default.
		/// </summary>
		public static int DefaultLDNetworkContent
		{
			get
			{
                if (OptionKey.HasValue(DEFAULT_LD_CONTENT, typeof(int)))
                    return ((int)OptionKey[DEFAULT_LD_CONTENT] <= 2) ? (int)OptionKey[DEFAULT_LD_CONTENT] : 0;
				else
					return 0;
			}
			set
			{
                OptionKey[DEFAULT_LD_CONTENT] = (value > 2) ? 0 : value;
			}
		}
		/// <summary>
		/// IL networks follow the same 0 to 2 rule, with 0 as the default.
		/// </summary>
		public static int DefaultILNetworkContent
		{
			get
			{
                if (OptionKey.HasValue(DEFAULT_IL_CONTENT, typeof(int)))
                    return ((int)OptionKey[DEFAULT_IL_CONTENT] <= 2) ? (int)OptionKey[DEFAULT_IL_CONTENT] : 0;
				else
					return 0;
			}
			set
			{
                OptionKey[DEFAULT_IL_CONTENT] = (value > 2) ? 0 : value;
			}
		}

        /// <summary>
        /// After-insertion selection for FBD, allowed from 0 to 1. Setting 2 stores 0, a stored
        /// value above 1 reads back as 0, and an absent value also reads as 0.
        /// </summary>
        public static int AfterInsertionSelectFBD
		{
			get
			{
                if (OptionKey.HasValue(AFTER_INSERTION_SELECT_FBD, typeof(int)))
                    return ((int)OptionKey[AFTER_INSERTION_SELECT_FBD] <= 1) ? (int)OptionKey[AFTER_INSERTION_SELECT_FBD] : 0;
				else
					return 0;
			}
			set
			{
                OptionKey[AFTER_INSERTION_SELECT_FBD] = (value > 1) ? 0 : value;
			}
		}
        /// <summary>
        /// LD follows the same 0 to 1 rule as the FBD setting.
        /// </summary>
        public static int AfterInsertionSelectLD
		{
			get
			{
                if (OptionKey.HasValue(AFTER_INSERTION_SELECT_LD, typeof(int)))
                    return ((int)OptionKey[AFTER_INSERTION_SELECT_LD] <= 1) ? (int)OptionKey[AFTER_INSERTION_SELECT_LD] : 0;
				else
					return 0;
			}
			set
			{
                OptionKey[AFTER_INSERTION_SELECT_LD] = (value > 1) ? 0 : value;
			}
		}
        /// <summary>
        /// IL follows the same 0 to 1 rule as the FBD setting.
        /// </summary>
        public static int AfterInsertionSelectIL
		{
			get
			{
                if (OptionKey.HasValue(AFTER_INSERTION_SELECT_IL, typeof(int)))
                    return ((int)OptionKey[AFTER_INSERTION_SELECT_IL] <= 1) ? (int)OptionKey[AFTER_INSERTION_SELECT_IL] : 0;
				else
					return 0;
			}
			set
			{
                OptionKey[AFTER_INSERTION_SELECT_IL] = (value > 1) ? 0 : value;
			}
		}

        /// <summary>
        /// Print fit method, limited to 0 or 1 by the same replace-with-zero rule, and 0 when
        /// absent.
        /// </summary>
        public static int PrintFitMethod
        {
            get
            {
                if (OptionKey.HasValue(PRINT_FIT_METHOD, typeof(int)))
                    return ((int)OptionKey[PRINT_FIT_METHOD] <= 1) ? (int)OptionKey[PRINT_FIT_METHOD] : 0;
                else
                    return 0;
            }
            set
            {
                OptionKey[PRINT_FIT_METHOD] = (value > 1) ? 0 : value;
            }
        }
        /// <summary>
        /// Both print flags are off by default and stored as plain bools.
        /// </summary>
        public static bool PrintAvoidElementsCut
        {
            get
            {
                if (OptionKey.HasValue(PRINT_AVOID_ELEMENTS_CUT, typeof(bool)))
                    return (bool)OptionKey[PRINT_AVOID_ELEMENTS_CUT];
                else
                    return false;
            }
            set
            {
                OptionKey[PRINT_AVOID_ELEMENTS_CUT] = value;
            }
        }
        public static bool PrintMarkConnections
        {
            get
            {
                if (OptionKey.HasValue(PRINT_MARK_CONNECTIONS, typeof(bool)))
                    return (bool)OptionKey[PRINT_MARK_CONNECTIONS];
                else
                    return false;
            }
            set
            {
                OptionKey[PRINT_MARK_CONNECTIONS] = value;
            }
        }
        #endregion
        /// <summary>
        /// Names of the two sub-keys. They are public, so other code can reach the same option
        /// data. Changing either string makes every setting under it read as its default.
        /// </summary>
        public static readonly string SUB_KEY = "{E364D5B6-081C-495e-B183-7B798ACF5144}";
        public static readonly string NWL_SUB_KEY = "{290A2CC1-D3C0-4932-AA7B-E33E0DEC7058}";
    }
}
