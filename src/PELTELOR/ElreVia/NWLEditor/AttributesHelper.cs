/*
 * Builds and holds one shared set of display attributes and fonts for the network editor's cells,
 * such as operands, operators, boxes, comments and monitoring values. The static constructor
 * creates every attribute object once. Entries that never change are given fixed colours there,
 * while entries that follow the user options start empty. It then calls Update, which rebuilds all
 * fonts from OptionsHelper and writes fonts and option colours into the same objects. Update can
 * be called again after the options change. Instance properties read and write the static fields,
 * so all instances share one state.
 */
using System.Drawing;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Object;
using PELTELOR.ElreVia.Core.FeatureService;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Every field is static, so a value set through one instance's property is seen by every other
	/// instance and by the next Update.
	/// </summary>
	public class AttributesHelper
	{
		/// <summary>
		/// Update rebuilds these fonts on every call. Operator, monitoring and box-type fonts are
		/// derived from _fontNetwork, so they always share its family.
		/// </summary>
		private static Font _fontNetwork;
		private static Font _fontOperator;
		private static Font _fontMonitoring;
		private static Font _fontAddress;
		private static Font _fontBoxType;
		/// <summary>
		/// The static constructor assigns every attribute field below before any member can be
		/// reached, so the null initializers are replaced before use.
		/// </summary>
		private static GfxCellAttributes _networkAttrs = null;
		private static GfxCellAttributes _commentAttrs = null;
		private static GfxCellAttributes _ilcommentAttrs = null;
		private static GfxCellAttributes _titleAttrs = null;
		private static GfxCellAttributes _labelAttrs = null;
		private static GfxCellAttributes _operandAttrs = null;
		private static GfxCellAttributes _operatorAttrs = null;
		private static GfxCellAttributes _iloperandAttrs = null;
		private static GfxCellAttributes _onlineILoperandAttrs = null;
		private static GfxCellAttributes _onlineILoperatorAttrs = null;
		private static GfxCellAttributes _errorAttrs = null;
		private static GfxCellAttributes _connectorAttrs = null;
		private static GfxCellAttributes _boxTypeAttrs = null;
		private static GfxCellAttributes _safeOperandAttrs = null;
		private static GfxCellAttributes _illegalOperandAttrs = null;
		private static GfxCellAttributes _safeConnectorAttrs = null;
		private static GfxCellAttributes _boxAttrs = null;
		private static GfxCellAttributes _safeBoxAttrs = null;
		private static GfxCellAttributes _operandContainerAttrs = null;
		private static GfxCellAttributes _addressAttrs = null;
		private static GfxCellAttributes _symbolCommentAttrs = null;
		private static GfxCellAttributes _monitoringBoxAttrs = null;
		private static GfxCellAttributes _forcedBoxAttrs = null;
		private static GfxCellAttributes _preparedBoxAttrs = null;
		private static GfxCellAttributes _flowControlBoxAttrs = null;
		private static GfxCellAttributes _trueAttrs = null;
		private static GfxCellAttributes _falseAttrs = null;
		private static GfxCellAttributes _whiteAttrs = null;
		private static GfxCellAttributes _activeAttrs = null;
		private static GfxCellAttributes _inactiveAttrs = null;
		private static GfxCellAttributes _grayAttrs = null;
		private static GfxCellAttributes _trueReachedAttrs = null;
		private static GfxCellAttributes _falseReachedAttrs = null;

		/// <summary>
		/// Runs once, before the first use of the class. Objects in the first group get fixed
		/// colours here, and Update never changes those colours; it only sets their fonts.
		/// </summary>
		static AttributesHelper()
		{
			_titleAttrs = new GfxCellAttributes();
			_titleAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_titleAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_labelAttrs = new GfxCellAttributes();
			_labelAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_labelAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_operandAttrs = new GfxCellAttributes();
			_operandAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_operandAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_iloperandAttrs = new GfxCellAttributes();
			_iloperandAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_iloperandAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.WhiteSmoke);

			_operatorAttrs = new GfxCellAttributes();
			_operatorAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Blue);
			_operatorAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.WhiteSmoke);

			_onlineILoperandAttrs = new GfxCellAttributes();
			_onlineILoperandAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_onlineILoperandAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_onlineILoperatorAttrs = new GfxCellAttributes();
			_onlineILoperatorAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Blue);
			_onlineILoperatorAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_errorAttrs = new GfxCellAttributes();
			_errorAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_errorAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.LightPink);

			_boxTypeAttrs = new GfxCellAttributes();
			_boxTypeAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_boxTypeAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_safeOperandAttrs = new GfxCellAttributes();
			_safeOperandAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_safeOperandAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Yellow);

			_illegalOperandAttrs = new GfxCellAttributes();
			_illegalOperandAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_illegalOperandAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Red);

			_connectorAttrs = new GfxCellAttributes();
			_connectorAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_connectorAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_safeConnectorAttrs = new GfxCellAttributes();
			_safeConnectorAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Yellow);
			_safeConnectorAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Gold);

			// Boxes use a fixed RGB background, unlike the named colours used elsewhere.
			_boxAttrs = new GfxCellAttributes();
			_boxAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_boxAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.FromArgb(226, 234, 247));

			_safeBoxAttrs = new GfxCellAttributes();
			_safeBoxAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_safeBoxAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Yellow);

			// Both colours are transparent, and Update gives this object no font, so it carries
			// colours only.
			_operandContainerAttrs = new GfxCellAttributes();
			_operandContainerAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Transparent);
			_operandContainerAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_addressAttrs = new GfxCellAttributes();
			_addressAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_addressAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.LightGray);

			_trueAttrs = new GfxCellAttributes();
			_trueAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.White);
			_trueAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Blue);

			_falseAttrs = new GfxCellAttributes();
			_falseAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.White);
			_falseAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Black);

			_whiteAttrs = new GfxCellAttributes();
			_whiteAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.White);
			_whiteAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.White);

			_activeAttrs = new GfxCellAttributes();
			_activeAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.White);
			_activeAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Blue);

			_inactiveAttrs = new GfxCellAttributes();
			_inactiveAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Gray);
			_inactiveAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			_grayAttrs = new GfxCellAttributes();
			_grayAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.DarkGray);
			_grayAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.WhiteSmoke);


			//use dynamic font
			_monitoringBoxAttrs = new GfxCellAttributes();
			// Like the monitoring object just above, these start with no entries. Update sets
			// their font and both colours, so they take their look entirely from the current
			// options.
			_forcedBoxAttrs = new GfxCellAttributes();
			_preparedBoxAttrs = new GfxCellAttributes();
			_flowControlBoxAttrs = new GfxCellAttributes();

			_networkAttrs = new GfxCellAttributes();
			_commentAttrs = new GfxCellAttributes();
			_ilcommentAttrs = new GfxCellAttributes();
			_symbolCommentAttrs = new GfxCellAttributes();
			_trueReachedAttrs = new GfxCellAttributes();
			_falseReachedAttrs = new GfxCellAttributes();

			// Must run last, because Update calls Define on every object created above. Any object
			// still null at that point would throw a NullReferenceException.
			Update();
		}

		/// <summary>
		/// Can be called again after the options change. It creates new Font objects and defines
		/// them into the existing attribute objects. The fields keep the same instances, and fixed
		/// colours set in the constructor are left as they are.
		/// </summary>
		public static void Update()
		{			
			//Font based
			_fontNetwork = new Font(OptionsHelper.Font, OptionsHelper.FontSize);
			// The address font uses the main editor font and size, but with the comment style.
			_fontAddress = new Font(OptionsHelper.Font, OptionsHelper.FontSize, OptionsHelper.CommentFontStyle);
			// These three depend on _fontNetwork, so they must follow its creation. Operator and
			// box-type fonts are equal bold copies, but they are separate objects.
			_fontOperator = new Font(_fontNetwork.FontFamily, _fontNetwork.Size, _fontNetwork.Style | FontStyle.Bold);
			// Monitoring text is 90% of the editor size. For example, a FontSize of 10 gives 10 *
			// 0.9f = 9 points, in the same family and style.
			_fontMonitoring = new Font(_fontNetwork.FontFamily, _fontNetwork.Size * 0.9f, _fontNetwork.Style);
			_fontBoxType = new Font(_fontNetwork.FontFamily, _fontNetwork.Size, _fontNetwork.Style | FontStyle.Bold);

			//Network Label, Network Comment
			_networkAttrs.Define(StandardCellAttributes.FONT, new Font(OptionsHelper.MarginFont, OptionsHelper.MarginFontSize, OptionsHelper.MarginFontStyle));
			// Network labels and comments take the margin font options, not the editor font. Their
			// colours come from the margin focus border and line highlight options.
			_networkAttrs.Define(StandardCellAttributes.FORE_COLOR, OptionsHelper.MarginFocusBorderColor);
			_networkAttrs.Define(StandardCellAttributes.BACK_COLOR, OptionsHelper.LineHighlightColor);
			
			//IL/ST Comments
			_commentAttrs.Define(StandardCellAttributes.FONT, new Font(OptionsHelper.Font, OptionsHelper.FontSize, OptionsHelper.CommentFontStyle));
			// Each comment object gets its own new Font. The two comment variants differ only in
			// background: transparent here, WhiteSmoke for IL.
			_commentAttrs.Define(StandardCellAttributes.FORE_COLOR, OptionsHelper.CommentForegroundColor);
			_commentAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.Transparent);

			//IL/IL comments
			_ilcommentAttrs.Define(StandardCellAttributes.FONT, new Font(OptionsHelper.Font, OptionsHelper.FontSize, OptionsHelper.CommentFontStyle));
			_ilcommentAttrs.Define(StandardCellAttributes.FORE_COLOR, OptionsHelper.CommentForegroundColor);
			_ilcommentAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.WhiteSmoke);
		
			//boxes
			_titleAttrs.Define(StandardCellAttributes.FONT, new Font(OptionsHelper.Font, OptionsHelper.FontSize, FontStyle.Italic | FontStyle.Underline));
			// Most of these share the single _fontNetwork instance. Replacing it later through
			// FontNetwork does not reach them until the next Update defines the new font.
			_labelAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_operandAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_operatorAttrs.Define(StandardCellAttributes.FONT, _fontOperator);
			// The IL operand gets the bold operator font, while the online IL operand below gets
			// the plain network font.
			_iloperandAttrs.Define(StandardCellAttributes.FONT, _fontOperator);
			_onlineILoperandAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_onlineILoperatorAttrs.Define(StandardCellAttributes.FONT, _fontOperator);			
			_boxTypeAttrs.Define(StandardCellAttributes.FONT, _fontBoxType);
			_safeOperandAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_illegalOperandAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_connectorAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_safeConnectorAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_boxAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_safeBoxAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_addressAttrs.Define(StandardCellAttributes.FONT, _fontAddress);
			// Symbol comments are the only entry in this block whose colours are also set here;
			// they follow the comment colour option on a light gray background.
			_symbolCommentAttrs.Define(StandardCellAttributes.FONT, new Font(OptionsHelper.Font, OptionsHelper.FontSize, OptionsHelper.CommentFontStyle));
			_symbolCommentAttrs.Define(StandardCellAttributes.FORE_COLOR, OptionsHelper.CommentForegroundColor);
			_symbolCommentAttrs.Define(StandardCellAttributes.BACK_COLOR, Color.LightGray);
			_errorAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);

			// All monitoring-style entries share the reduced monitoring font. Forced and prepared
			// values keep the monitoring background but use fixed red and cyan text.
			_monitoringBoxAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_monitoringBoxAttrs.Define(StandardCellAttributes.FORE_COLOR, OptionsHelper.MonitoringForegroundColor);
			_monitoringBoxAttrs.Define(StandardCellAttributes.BACK_COLOR, OptionsHelper.MonitoringBackgroundColor);
			_flowControlBoxAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_flowControlBoxAttrs.Define(StandardCellAttributes.FORE_COLOR, OptionsHelper.FlowControlForegroundColor);
			_flowControlBoxAttrs.Define(StandardCellAttributes.BACK_COLOR, OptionsHelper.FlowControlBackgroundColor);
			_forcedBoxAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_forcedBoxAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Red);
			_forcedBoxAttrs.Define(StandardCellAttributes.BACK_COLOR, OptionsHelper.MonitoringBackgroundColor);
			_preparedBoxAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_preparedBoxAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Cyan);
			_preparedBoxAttrs.Define(StandardCellAttributes.BACK_COLOR, OptionsHelper.MonitoringBackgroundColor);
			// The reached pair share the flow-control background and differ only in text colour:
			// blue for true, black for false.
			_trueReachedAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_trueReachedAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Blue);
			_trueReachedAttrs.Define(StandardCellAttributes.BACK_COLOR, OptionsHelper.FlowControlBackgroundColor);
			_falseReachedAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_falseReachedAttrs.Define(StandardCellAttributes.FORE_COLOR, Color.Black);
			_falseReachedAttrs.Define(StandardCellAttributes.BACK_COLOR, OptionsHelper.FlowControlBackgroundColor);


			//Dynamic font into other attrs
			_trueAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_falseAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			// Foreground and background are both white.
			_whiteAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
			_activeAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_inactiveAttrs.Define(StandardCellAttributes.FONT, _fontNetwork);
			_grayAttrs.Define(StandardCellAttributes.FONT, _fontMonitoring);
		}

		#region Properties
		/// <summary>
		/// The setters replace the shared static field without checks. Update calls Define on the
		/// current object, so a later Update configures whatever object was assigned, and throws if
		/// null was assigned.
		/// </summary>
		public GfxCellAttributes Network
		{
			get { return _networkAttrs; }
			set { _networkAttrs = value; }
		}

		public GfxCellAttributes Comment
		{
			get { return _commentAttrs; }
			set { _commentAttrs = value; }
		}

		public GfxCellAttributes ILComment
		{
			get { return _ilcommentAttrs; }
			set { _ilcommentAttrs = value; }
		}

		public GfxCellAttributes Title
		{
			get { return _titleAttrs; }
			set { _titleAttrs = value; }
		}

		public GfxCellAttributes Label
		{
			get { return _labelAttrs; }
			set	{ _labelAttrs = value; }
		}

		public GfxCellAttributes Operand
		{
			get { return _operandAttrs; }
			set { _operandAttrs = value; }
		}

		public GfxCellAttributes Operator
		{
			get { return _operatorAttrs; }
			set { _operatorAttrs = value; }
		}

		public GfxCellAttributes ILOperand
		{
			get { return _iloperandAttrs; }
			set { _iloperandAttrs = value; }
		}

		public GfxCellAttributes OnlineILOperand
		{
			get { return _onlineILoperandAttrs; }
			set { _onlineILoperandAttrs = value; }
		}

		public GfxCellAttributes OnlineILOperator
		{
			get { return _onlineILoperatorAttrs; }
			set { _onlineILoperatorAttrs = value; }
		}

		public GfxCellAttributes Error
		{
			get { return _errorAttrs; }
			set { _errorAttrs = value; }
		}

		/// <summary>
		/// Assigning a new object here means its font and colours come only from the next Update.
		/// Until then it holds whatever the caller defined in it.
		/// </summary>
		public GfxCellAttributes MonitoringBox
		{
			get { return _monitoringBoxAttrs; }
			set	{ _monitoringBoxAttrs = value; }
		}

		public GfxCellAttributes FlowControlBox
		{
			get { return _flowControlBoxAttrs; }
			set { _flowControlBoxAttrs = value; }
		}

		public GfxCellAttributes Connector
		{
			get { return _connectorAttrs; }
			set { _connectorAttrs = value; }
		}

		/// <summary>
		/// Update never touches this object, so a replacement keeps exactly the entries the caller
		/// gave it.
		/// </summary>
		public GfxCellAttributes OperandContainer
		{
			get { return _operandContainerAttrs; }
			set { _operandContainerAttrs = value; }
		}

		public GfxCellAttributes SymbolComment
		{
			get { return _symbolCommentAttrs; }
			set { _symbolCommentAttrs = value; }
		}

		public GfxCellAttributes Address
		{
			get { return _addressAttrs;	}
			set { _addressAttrs = value; }
		}

		public GfxCellAttributes SafeOperand
		{
			get { return _safeOperandAttrs; }
			set { _safeOperandAttrs = value; }
		}

		public GfxCellAttributes SafeConnector
		{
			get { return _safeConnectorAttrs; }
			set { _safeConnectorAttrs = value; }
		}

		public GfxCellAttributes Box
		{
			get { return _boxAttrs;	}
			set { _boxAttrs = value; }
		}

		public GfxCellAttributes BoxType
		{
			get { return _boxTypeAttrs;	}
			set { _boxTypeAttrs = value; }
		}

		public GfxCellAttributes IllegalOperand
		{
			get { return _illegalOperandAttrs; }
			set { _illegalOperandAttrs = value; }
		}

		/// <summary>
		/// Reads and writes the same field as the safe box colours defined in the constructor.
		/// </summary>
		public GfxCellAttributes SafeBoxAttrs
		{
			get { return _safeBoxAttrs;	}
			set { _safeBoxAttrs = value; }
		}

		/// <summary>
		/// The true and false entries get their colours once, in the constructor. Update changes
		/// only their font.
		/// </summary>
		public GfxCellAttributes True
		{
			get { return _trueAttrs; }
			set { _trueAttrs = value; }
		}

		public GfxCellAttributes False
		{
			get { return _falseAttrs; }
			set { _falseAttrs = value; }
		}

		public GfxCellAttributes White
		{
			get { return _whiteAttrs; }
			set { _whiteAttrs = value; }
		}

		public GfxCellAttributes Active
		{
			get { return _activeAttrs; }
			set { _activeAttrs = value; }
		}

		public GfxCellAttributes Inactive
		{
			get { return _inactiveAttrs; }
			set { _inactiveAttrs = value; }
		}

		public GfxCellAttributes Gray
		{
			get { return _grayAttrs; }
			set { _grayAttrs = value; }
		}

		public GfxCellAttributes TrueReached
		{
			get { return _trueReachedAttrs; }
			set { _trueReachedAttrs = value; }
		}

		public GfxCellAttributes FalseReached
		{
			get { return _falseReachedAttrs; }
			set { _falseReachedAttrs = value; }
		}

		/// <summary>
		/// Only three fonts are exposed; the address and box-type fonts can be reached only through
		/// their attribute objects. A value set here is discarded by the next Update, which
		/// recreates the font.
		/// </summary>
		public Font FontNetwork
		{
			get { return _fontNetwork; }
			set { _fontNetwork = value; }
		}

		public Font FontOperator
		{
			get { return _fontOperator; }
			set { _fontOperator = value; }
		}

		/// <summary>
		/// Setting this replaces the field only. Every monitoring-style attribute object keeps the
		/// font it was given until Update runs again.
		/// </summary>
		public Font FontMonitoring
		{
			get { return _fontMonitoring; }
			set { _fontMonitoring = value; }
		}
		#endregion
	}
}
