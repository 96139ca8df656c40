/*
 * Holds the shared drawing styles and small helper types used by the network editor's cells. Attr
 * is a static table of GfxCellAttributes objects, one per kind of cell. Its static constructor
 * creates every object and sets the colors that never change, then calls Update. Update builds
 * fonts from Options.Singleton and writes fonts and option-driven colors into those same objects.
 * The other classes are small data holders: an event handler pair, a list of right-aligned cell
 * sets, a factory for text editing contexts, per-subnetwork layout data and a cell range with an
 * online value.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;
using PELTELOR.ElreVia.Engine;
using System.Windows.Forms;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Object;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Each property holds one style object that is created once and then changed in place by
	/// Update. Holders of a style object therefore see new fonts and option colors after Update
	/// without fetching it again. The Font properties work differently: Update replaces them with
	/// new Font objects each time.
	/// </summary>
	abstract class Attr
	{
        /// <summary>
        /// Built in Update from the configured font and size with the comment font style; only the
        /// Address style uses it.
        /// </summary>
        private static Font s_fontAddress;
        /// <summary>
        /// Bold copy of FontNetwork used only by BoxType; it is a separate Font object, not the
        /// FontOperator instance.
        /// </summary>
        private static Font s_fontBoxType;

        /// <summary>
        /// Runs before Attr is first used. Every style object must exist before the Update call at
        /// the end, because Update calls Define on nearly all of them. Creating a style after that
        /// call would throw a NullReferenceException inside Update. Colors set here are fixed;
        /// fonts are added later by Update.
        /// </summary>
        static Attr()
        {
            Title = new GfxCellAttributes();
            Title.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            Title.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            Label = new GfxCellAttributes();
            Label.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            Label.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            Operand = new GfxCellAttributes();
            Operand.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            Operand.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            ILOperand = new GfxCellAttributes();
            ILOperand.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            ILOperand.Define(StandardCellAttributes.BACK_COLOR, Color.WhiteSmoke);
            Operator = new GfxCellAttributes();
            Operator.Define(StandardCellAttributes.FORE_COLOR, Color.Blue);
            Operator.Define(StandardCellAttributes.BACK_COLOR, Color.WhiteSmoke);
            OnlineILOperand = new GfxCellAttributes();
            OnlineILOperand.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            OnlineILOperand.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            OnlineILOperator = new GfxCellAttributes();
            OnlineILOperator.Define(StandardCellAttributes.FORE_COLOR, Color.Blue);
            OnlineILOperator.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            Error = new GfxCellAttributes();
            Error.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            Error.Define(StandardCellAttributes.BACK_COLOR, Color.LightPink);
            CriticalError = new GfxCellAttributes();
            CriticalError.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            CriticalError.Define(StandardCellAttributes.BACK_COLOR, Color.Red);
            BoxType = new GfxCellAttributes();
            BoxType.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            BoxType.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            PinGroupName = new GfxCellAttributes();
            PinGroupName.Define(StandardCellAttributes.FORE_COLOR, Color.Blue);
            PinGroupName.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            // The Safe* styles take their colors from the CommonDefinitions safety palette rather
            // than from the editor options.
            SafeOperand = new GfxCellAttributes();
            SafeOperand.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            SafeOperand.Define(StandardCellAttributes.BACK_COLOR, CommonDefinitions.SafetyStandardYellow);
            SafeOperandIncorrect = new GfxCellAttributes();
            SafeOperandIncorrect.Define(StandardCellAttributes.FORE_COLOR, CommonDefinitions.SafetyLightYellow);
            SafeOperandIncorrect.Define(StandardCellAttributes.BACK_COLOR, CommonDefinitions.SafetyRed);
            IllegalOperand = new GfxCellAttributes();
            IllegalOperand.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            IllegalOperand.Define(StandardCellAttributes.BACK_COLOR, Color.Red);
            Connector = new GfxCellAttributes();
            Connector.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            Connector.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            SafeConnector = new GfxCellAttributes();
            SafeConnector.Define(StandardCellAttributes.FORE_COLOR, CommonDefinitions.SafetyStandardYellow);
            SafeConnector.Define(StandardCellAttributes.BACK_COLOR, CommonDefinitions.SafetyDarkDarkYellow);
            Box = new GfxCellAttributes();
            Box.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            Box.Define(StandardCellAttributes.BACK_COLOR, Color.FromArgb(226, 234, 247));
            SafeBox = new GfxCellAttributes();
            SafeBox.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            SafeBox.Define(StandardCellAttributes.BACK_COLOR, CommonDefinitions.SafetyLightYellow);
            // Foreground and background are both transparent. Update never gives this style a
            // font, which makes it the only style here without one.
            OperandContainer = new GfxCellAttributes();
            OperandContainer.Define(StandardCellAttributes.FORE_COLOR, Color.Transparent);
            OperandContainer.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            Address = new GfxCellAttributes();
            Address.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            Address.Define(StandardCellAttributes.BACK_COLOR, Color.LightGray);
            True = new GfxCellAttributes();
            True.Define(StandardCellAttributes.FORE_COLOR, Color.White);
            True.Define(StandardCellAttributes.BACK_COLOR, Color.Blue);
            False = new GfxCellAttributes();
            False.Define(StandardCellAttributes.FORE_COLOR, Color.White);
            False.Define(StandardCellAttributes.BACK_COLOR, Color.Black);
            White = new GfxCellAttributes();
            White.Define(StandardCellAttributes.FORE_COLOR, Color.White);
            White.Define(StandardCellAttributes.BACK_COLOR, Color.White);
            Active = new GfxCellAttributes();
            Active.Define(StandardCellAttributes.FORE_COLOR, Color.White);
            Active.Define(StandardCellAttributes.BACK_COLOR, Color.Blue);
            Inactive = new GfxCellAttributes();
            Inactive.Define(StandardCellAttributes.FORE_COLOR, Color.Gray);
            Inactive.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            Gray = new GfxCellAttributes();
            Gray.Define(StandardCellAttributes.FORE_COLOR, Color.DarkGray);
            Gray.Define(StandardCellAttributes.BACK_COLOR, Color.WhiteSmoke);
            // These styles are created empty because their colors depend on Options and are set in
            // Update. BooleanLiteral gets only its background here; its foreground comes from
            // Update.
            MonitoringBox = new GfxCellAttributes();
            FlowControlBox = new GfxCellAttributes();
            BooleanLiteral = new GfxCellAttributes();
            BooleanLiteral.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);
            // Unlike BooleanLiteral, both colors are fixed here, so option changes affect only its
            // font.
            SafeBooleanLiteral = new GfxCellAttributes();
            SafeBooleanLiteral.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            SafeBooleanLiteral.Define(StandardCellAttributes.BACK_COLOR, CommonDefinitions.SafetyStandardYellow);
            Network = new GfxCellAttributes();
            Comment = new GfxCellAttributes();
            ILComment = new GfxCellAttributes();
            SymbolComment = new GfxCellAttributes();
            // TrueReached and FalseReached get fixed foreground colors, but these are set in
            // Update together with the option-driven background.
            TrueReached = new GfxCellAttributes();
            FalseReached = new GfxCellAttributes();
            STSnippet = new GfxCellAttributes();
            STSnippet.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            STSnippet.Define(StandardCellAttributes.BACK_COLOR, Color.White);

            // Applies fonts and option colors to the objects created above; this call must stay
            // after all the assignments.
            Update();
        }

        /// <summary>
        /// Can be called again after the options change. Each call rebuilds the Font objects, then
        /// redefines fonts and option colors on the existing style objects. Options.Singleton must
        /// be available the first time, because the static constructor calls this.
        /// </summary>
        internal static void Update()
        {
            // FontNetwork must be built first, because the next fonts take their family, size and
            // style from it.
            FontNetwork = new Font(Options.Singleton.Font, Options.Singleton.FontSize);
            FontOperator = new Font(FontNetwork.FontFamily, FontNetwork.Size, FontNetwork.Style | FontStyle.Bold);
            // Monitoring text is 90% of the network size; for example, FontSize 10 gives 9.
            FontMonitoring = new Font(FontNetwork.FontFamily, FontNetwork.Size * 0.9f, FontNetwork.Style);
            // Uses the configured font name and the FontNetwork size, but the separate boolean
            // font style from Options instead of the network style.
            FontBooleanLiteral = new Font(Options.Singleton.Font, FontNetwork.Size, Options.Singleton.BooleanFontStyle);
            s_fontAddress = new Font(Options.Singleton.Font, Options.Singleton.FontSize, Options.Singleton.CommentFontStyle);

            s_fontBoxType = new Font(FontNetwork.FontFamily, FontNetwork.Size, FontNetwork.Style | FontStyle.Bold);

            // The Network style uses the margin font settings and the margin and line highlight
            // colors, not the main editor font.
            Network.Define(StandardCellAttributes.FONT, new Font(Options.Singleton.MarginFont, Options.Singleton.MarginFontSize, Options.Singleton.MarginFontStyle));
            Network.Define(StandardCellAttributes.FORE_COLOR, Options.Singleton.MarginFocusBorderColor);
            Network.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.LineHighlightColor);

            Comment.Define(StandardCellAttributes.FONT, new Font(Options.Singleton.Font, Options.Singleton.FontSize, Options.Singleton.CommentFontStyle));
            Comment.Define(StandardCellAttributes.FORE_COLOR, Options.Singleton.CommentForegroundColor);
            // Comment, ILComment and SymbolComment use the configured comment background only when
            // CommentHasBackgroundColor is set. Otherwise each uses its own fallback: Transparent
            // here, WhiteSmoke for ILComment and LightGray for SymbolComment.
            Comment.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.CommentHasBackgroundColor ? Options.Singleton.CommentBackgroundColor : Color.Transparent);
            ILComment.Define(StandardCellAttributes.FONT, new Font(Options.Singleton.Font, Options.Singleton.FontSize, Options.Singleton.CommentFontStyle));
            ILComment.Define(StandardCellAttributes.FORE_COLOR, Options.Singleton.CommentForegroundColor);
            ILComment.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.CommentHasBackgroundColor ? Options.Singleton.CommentBackgroundColor : Color.WhiteSmoke);
            // Title, PinGroupName and STSnippet each get their own new Font built from the
            // configured name and size; they do not share FontNetwork.
            Title.Define(StandardCellAttributes.FONT, new Font(Options.Singleton.Font, Options.Singleton.FontSize, FontStyle.Italic | FontStyle.Underline));
            PinGroupName.Define(StandardCellAttributes.FONT, new Font(Options.Singleton.Font, Options.Singleton.FontSize, FontStyle.Italic));
            STSnippet.Define(StandardCellAttributes.FONT, new Font(Options.Singleton.Font, Options.Singleton.FontSize));

            // These styles share the Font objects rebuilt above by reference. The lines must
            // follow the rebuild so they point at the new instances, not at those from the
            // previous call.
            Label.Define(StandardCellAttributes.FONT, FontNetwork);
            Operand.Define(StandardCellAttributes.FONT, FontNetwork);
            Operator.Define(StandardCellAttributes.FONT, FontOperator);
            // ILOperand is drawn with the bold FontOperator, while OnlineILOperand uses the plain
            // FontNetwork.
            ILOperand.Define(StandardCellAttributes.FONT, FontOperator);
            OnlineILOperand.Define(StandardCellAttributes.FONT, FontNetwork);
            OnlineILOperator.Define(StandardCellAttributes.FONT, FontOperator);
            BoxType.Define(StandardCellAttributes.FONT, s_fontBoxType);
            SafeOperand.Define(StandardCellAttributes.FONT, FontNetwork);
            SafeOperandIncorrect.Define(StandardCellAttributes.FONT, FontNetwork);
            IllegalOperand.Define(StandardCellAttributes.FONT, FontNetwork);
            Connector.Define(StandardCellAttributes.FONT, FontNetwork);
            SafeConnector.Define(StandardCellAttributes.FONT, FontNetwork);
            Box.Define(StandardCellAttributes.FONT, FontNetwork);
            SafeBox.Define(StandardCellAttributes.FONT, FontNetwork);
            Address.Define(StandardCellAttributes.FONT, s_fontAddress);

            SymbolComment.Define(StandardCellAttributes.FONT, new Font(Options.Singleton.Font, Options.Singleton.FontSize, Options.Singleton.CommentFontStyle));
            SymbolComment.Define(StandardCellAttributes.FORE_COLOR, Options.Singleton.CommentForegroundColor);
            SymbolComment.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.CommentHasBackgroundColor ? Options.Singleton.CommentBackgroundColor : Color.LightGray);

            Error.Define(StandardCellAttributes.FONT, FontNetwork);
            CriticalError.Define(StandardCellAttributes.FONT, FontNetwork);

            // Monitoring and flow-control styles use the smaller FontMonitoring. The two
            // flow-control "reached" styles share the flow-control background and differ only in
            // foreground, blue or black.
            MonitoringBox.Define(StandardCellAttributes.FONT, FontMonitoring);
            MonitoringBox.Define(StandardCellAttributes.FORE_COLOR, Options.Singleton.MonitoringForegroundColor);
            MonitoringBox.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.MonitoringBackgroundColor);
            FlowControlBox.Define(StandardCellAttributes.FONT, FontMonitoring);
            FlowControlBox.Define(StandardCellAttributes.FORE_COLOR, Options.Singleton.FlowControlForegroundColor);
            FlowControlBox.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.FlowControlBackgroundColor);
            TrueReached.Define(StandardCellAttributes.FONT, FontMonitoring);
            TrueReached.Define(StandardCellAttributes.FORE_COLOR, Color.Blue);
            TrueReached.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.FlowControlBackgroundColor);
            FalseReached.Define(StandardCellAttributes.FONT, FontMonitoring);
            FalseReached.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
            FalseReached.Define(StandardCellAttributes.BACK_COLOR, Options.Singleton.FlowControlBackgroundColor);

            // BooleanLiteral's font and foreground follow the options. SafeBooleanLiteral takes
            // only the font and keeps the fixed black-on-safety-yellow colors from the static
            // constructor.
            BooleanLiteral.Define(StandardCellAttributes.FONT, FontBooleanLiteral);
            BooleanLiteral.Define(StandardCellAttributes.FORE_COLOR, Options.Singleton.BooleanForegroundColor);
            SafeBooleanLiteral.Define(StandardCellAttributes.FONT, FontBooleanLiteral);

            // True, False, White and Gray use the monitoring font, while Active and Inactive use
            // the full network font.
            True.Define(StandardCellAttributes.FONT, FontMonitoring);
            False.Define(StandardCellAttributes.FONT, FontMonitoring);

            White.Define(StandardCellAttributes.FONT, FontMonitoring);

            Active.Define(StandardCellAttributes.FONT, FontNetwork);
            Inactive.Define(StandardCellAttributes.FONT, FontNetwork);
            Gray.Define(StandardCellAttributes.FONT, FontMonitoring);
        }

        /// <summary>
        /// The setters are internal. Update writes into whatever object a property holds when it
        /// runs, so a replaced style object is still kept in step with the options.
        /// </summary>
        internal static GfxCellAttributes Network { get; set; }
		internal static GfxCellAttributes Comment { get; set; }
		internal static GfxCellAttributes ILComment { get; set; }
		internal static GfxCellAttributes Title { get; set; }
		internal static GfxCellAttributes Label { get; set; }
		internal static GfxCellAttributes Operand { get; set; }
		internal static GfxCellAttributes Operator { get; set; }
		internal static GfxCellAttributes ILOperand { get; set; }
		internal static GfxCellAttributes OnlineILOperand { get; set; }
		internal static GfxCellAttributes OnlineILOperator { get; set; }
		internal static GfxCellAttributes Error { get; set; }
		internal static GfxCellAttributes CriticalError { get; set; }
		internal static GfxCellAttributes MonitoringBox { get; set; }
		internal static GfxCellAttributes FlowControlBox { get; set; }
		internal static GfxCellAttributes Connector { get; set; }
        internal static GfxCellAttributes OperandContainer { get; set; }
        internal static GfxCellAttributes SymbolComment { get; set; }
        internal static GfxCellAttributes Address { get; set; }

        internal static GfxCellAttributes SafeOperand { get; set; }
        internal static GfxCellAttributes SafeConnector { get; set; }
        internal static GfxCellAttributes SafeOperandIncorrect { get; set; }

        internal static GfxCellAttributes Box { get; set; }
		internal static GfxCellAttributes BoxType { get; set; }
        internal static GfxCellAttributes IllegalOperand { get; set; }
        internal static GfxCellAttributes SafeBox { get; set; }

        internal static GfxCellAttributes True { get; set; }
        internal static GfxCellAttributes False { get; set; }

        internal static GfxCellAttributes White { get; set; }

        internal static GfxCellAttributes Active { get; set; }
        internal static GfxCellAttributes Inactive { get; set; }
        internal static GfxCellAttributes Gray { get; set; }

        internal static GfxCellAttributes TrueReached { get; set; }
        internal static GfxCellAttributes FalseReached { get; set; }

        internal static GfxCellAttributes BooleanLiteral { get; set; }
        internal static GfxCellAttributes SafeBooleanLiteral { get; set; }

        internal static GfxCellAttributes PinGroupName { get; set; }

        internal static GfxCellAttributes STSnippet { get; set; }

        /// <summary>
        /// Update assigns new instances to these properties each time. A reference taken before a
        /// call keeps the old font.
        /// </summary>
        internal static Font FontNetwork { get; set; }
        internal static Font FontOperator { get; set; }
        internal static Font FontMonitoring { get; set; }
        internal static Font FontBooleanLiteral { get; set; }
    }

    /// <summary>
    /// This helper class can be used to notify certain event.
    /// It can work as a delegate to GfxCell
    /// </summary>
    public class EventsHandlerHelper
    {
        /// <summary>
        /// Both handlers are stored as given, and the constructor does not check them for null.
        /// They are exposed read-only, so they stay fixed after construction.
        /// </summary>
        private EventHandler<GfxCellTextChangedEventArgs> _ehTextChanged;
        private EventHandler _ehDoubleClick;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ehTextChanged"></param>
        /// <param name="ehDoubleClick"></param>
        public EventsHandlerHelper(EventHandler<GfxCellTextChangedEventArgs> ehTextChanged, EventHandler ehDoubleClick)
        {
            // The handlers are kept for callers to attach to a cell's events; this class does not
            // subscribe or raise anything itself.
            _ehTextChanged = ehTextChanged;
            _ehDoubleClick = ehDoubleClick;
        }

        /// <summary>
        /// event-handler-method for textchanges
        /// </summary>
        public EventHandler<GfxCellTextChangedEventArgs> TextChangedHandler
        {
            get { return _ehTextChanged; }
        }

        /// <summary>
        /// event-handler-method for doubleclicks
        /// </summary>
        public EventHandler DoubleClickHandler
        {
            get { return _ehDoubleClick; }
        }
    }

    /// <summary>
    /// Holds the cell sets that are aligned to the right. The list starts empty, and the setter can
    /// replace it as a whole, including with null.
    /// </summary>
    internal class Alignments
    {
        LList<CellSet> _rightAlignments;
        public Alignments()
        {
            _rightAlignments = new LList<CellSet>();
        }

        public LList<CellSet> Right
        {
            get { return _rightAlignments; }
            set { _rightAlignments = value; }
        }
    }

    /// <summary>
    /// TextCellContext factory
    /// </summary>
    public class TextContextFactory
    {
        /// <summary>
        /// The project handle, object Guid and adapter are captured once and handed unchanged to
        /// every context this factory creates.
        /// </summary>
        int _nProjectHandle;
        Guid _ObjectGuid;
        IAdapter _adapter;

        /// <summary>
        /// standard ctor
        /// </summary>
        /// <param name="adapter">IAdapter for compileservice</param>
        /// <param name="nProjectHandle">Project-Handle</param>
        /// <param name="ObjectGuid">POU-Guid</param>
        public TextContextFactory(IAdapter adapter, int nProjectHandle, Guid ObjectGuid)
        {
            _adapter = adapter;
            _nProjectHandle = nProjectHandle;
            _ObjectGuid = ObjectGuid;
        }

        /// <summary>
        /// create a derived TextCellContext instance for text cell editing
        /// </summary>
        /// <param name="type">which derived TextCellContext</param>
        /// <returns></returns>
        public TextCellContext Create(ContextType type)
        {
            // Maps the requested type to a TextCellContext subclass. Only the IL operand and IL
            // operator contexts get _bNoHelpButton set to true. Values without a case fall back to
            // EmptyTextCellContext, the same result as ContextType.Empty. Every branch assigns a
            // new instance, so Initialize runs for each returned context.
            TextCellContext c = null;
            switch (type)
            {
            case ContextType.Empty:
                    c = new EmptyTextCellContext();
                break;
            case ContextType.ILOperand:
                    c = new ILOperandTextCellContext();
                    c._bNoHelpButton = true;
                break;
            case ContextType.ILOperator:
                    c = new ILOperatorTextCellContext();
                    c._bNoHelpButton = true;
                break;
            case ContextType.Variable:
                    c = new VariableTextCellContext();
                break;
            case ContextType.BoxType:
                    c = new BoxTypeTextCellContext();
                break;
            case ContextType.BoxInstance:
                    c = new BoxInstanceTextCellContext();
                break;
            case ContextType.Label:
                    c = new LabelTextCellContext();
                break;
            default:
                    c = new EmptyTextCellContext();
                break;
            }
            if (c != null)
            {
                // Initialize receives the adapter, project handle and object Guid stored by the
                // constructor, so all contexts from one factory refer to the same POU.
                c.Initialize(_adapter, _nProjectHandle, _ObjectGuid);
            }
            return c;
        }
    }


	/// <summary>
	/// analyzed information about a subnetwork
	/// </summary>
	internal class SubNetworkInfo
	{
		/// <summary>
		/// _iStart and _iEnd give the range of cell indexes that belong to this subnetwork.
		/// </summary>
		public int	_iStart;
		public int	_iEnd;
		// iIn oder iOut ist in [_iStart;_iEnd] 
		public int	_iIn;		// index auf die Cell des Einganges (bei AdjustSubnetworkAlignment)
		public int	_iOut;		// index auf die Cell des Ausganges (bei AdjustSubnetworkAlignment)

		public long	_lInId; // Id, wird in Analysis gefunden
		public long	_lOutId; // Id, wird in Analysis gefunden
		
		/// <summary>
		/// Set from outside; null until assigned.
		/// </summary>
		private IFormation _formation;
		public Alignments Alignments
		{
			get { return _alignments; }
		}
		
		public IFormation Formation
		{
			get { return _formation; }
			set { _formation = value; }
		}

        private GfxCell _cellToInBranch;
		public GfxCell CellConnectedToInBranch  // Cell die mit oberer Verbindung verbunden ist 
        {
            get { return _cellToInBranch; }
            set { _cellToInBranch = value; }
		}

        private GfxCell _cellToOutBranch;
		public GfxCell CellConnectedToOutBranch// Cell die mit unterer Verbindung verbunden ist (kann auch ex oder das des zusammenführenden Pfads sein)
        {
            get { return _cellToOutBranch; }
            set { _cellToOutBranch = value; }
		}

		/// <summary>
		/// Created with the object, and the Alignments property has no setter, so each
		/// SubNetworkInfo keeps this one Alignments instance for its whole life.
		/// </summary>
		private Alignments _alignments = new Alignments();
		public int	_iInBranchConnectionCell= -1;//Cell, an die die obere Linie angeschlossen ist (Pos: das linke Feld, Neg: das rechte Feld, mit unterschiedlichen Nr.)
		public int  _yInLevel;	// Zeile des Eingangs (yIn)
		public int  _yOutLevel =-1;	// Zeile des Ausgangs (yOut)
		/// <summary>
		/// Starts as Rectangle.Empty, with position and size all zero, until margins are assigned.
		/// </summary>
		public Rectangle _margins= Rectangle.Empty;

        /// <summary>
        /// All defaults come from the field initializers: -1 for _iInBranchConnectionCell and
        /// _yOutLevel, Rectangle.Empty for _margins, and a new Alignments. Other numbers start at 0
        /// and the references at null.
        /// </summary>
        public SubNetworkInfo()
        {
        }

        /// <summary>
        /// Subnetwork is booelan
        /// </summary>
        public bool InputIsBoolean{ get; set; }
        /// <summary>
        /// Counterpart of InputIsBoolean for the subnetwork's output; both default to false.
        /// </summary>
        public bool OutputIsBoolean { get; set; }

        /// <summary>
        /// Defaults to 0 until set by whoever builds the subnetwork list.
        /// </summary>
        public int SubnetworkIndex { get; set; }
    }

	/// <summary>
	/// A set of cells 
	/// </summary>
	internal class CellSet : IHasOnlineValue
	{
		/// <summary>
		/// iStartIndex and iEndIndex bound the cells in the set, and r and yConnect describe where
		/// they lie. All are public fields with no checks, so keeping them consistent is up to the
		/// code that fills them.
		/// </summary>
		public int iStartIndex;
		public int iEndIndex;
		NWLConnectionCell _connectionCell; // connection cell , to avoid autoalignment
		public Rectangle r; // the set of cells can form a region(rectangle)
		public int yConnect; // connection level of all cells

        /// <summary>
        /// Null until assigned; the field's own comment ties it to preventing automatic alignment
        /// of the set.
        /// </summary>
        public NWLConnectionCell ConnectionCell
        {
            get { return _connectionCell; }
            set { _connectionCell = value; }
        }

		INWLOnlineValue _online;
		/// <summary>
		/// Holds the value needed for IHasOnlineValue; it stays null until assigned.
		/// </summary>
		public INWLOnlineValue Online
        {
            get { return _online; }
            set { _online = value; }
        }
	}
}
