/*
 * Declares the contracts between NWLEditor and its adapter, plus the layout and cell interfaces
 * the editor's graphics are built on. IAdapter bundles twenty-four narrow adapter interfaces with
 * its own initialize, object access and save members, so one class implementing it must cover
 * colors, input assistance, auto declare, updates, debugging, monitoring, painting, commands,
 * localization and the rest. IAdapterOptions and IAdapterToolBox are declared here but sit outside
 * that bundle. IFormation models nested layout elements with a bounding box and connection points.
 * The internal cell interfaces let a cell opt into dragging, dropping, pin group collapsing,
 * neighbor links, related cells, online values and modification marks.
 */
#define CNC_SOFTMOTION
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Profiling;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ComponentModel;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Undo;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.UndoManager;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Core.Localization;
using PELTELOR.ElreVia.Core.Update;

namespace PELTELOR.ElreVia.NWLEditor
{
	#region generic types

	/// <summary>
	/// Specifies the contents which are acceptable to place at a specific position
	/// </summary>
	[Flags]
	public enum Accepts { None = 0x00, Operand = 0x01, Contact = 0x02, Box = 0x04, Assign = 0x08, Jump = 0x10, Return = 0x20, Branch = 0x40, Coil = 0x80, BranchStart = 0x100, BranchEnd = 0x200 };

	/// <summary>
	/// Attach and detach take no arguments, so an implementation must keep the handlers it
	/// subscribed in order to remove them again, since unsubscribing from a C# event only removes a
	/// delegate equal to the one added.
	/// </summary>
	public interface IAdapterObjectUpdateEvents {
		void AttachObjectUpdateEvents();
		void DetachObjectUpdateEvents();
	}
	#endregion

	#region Adapter interfaces

	/// <summary>
	/// Interface which defines all methods necessary to retrieve information about the 
	/// current selection
	/// </summary>
	public interface IAdapter 
        : IAdapterSafetyObjectType, IAdapterObjectUpdateEvents, 
        IAdapterInputAssistant, IAdapterColors, IAdapterSafetyOperand, IAdapterAutodeclare, 
        IAdapterUpdate, IAdapterExceptions, IAdapterDebugBehavior, IAdapterAppearance,
        IAdapterOnlineHelp, IAdapterStandardCommands, IAdapterEditBehavior, IAdapterClipboardFormat,
        IAdapterMonitoring, IAdapterVisibility, IAdapterSafetyChange, IAdapterEditorState,
        IAdapterCommands, IAdapterSTSnippets, IAdapterUpdateSpecificBehavior, IAdapterPaint,
        IAdapterVanguard, IAdapterLocalization
	{
		/// <summary>
		/// The POU editor and the implementation object provider arrive as plain object, so the
		/// adapter casts them to the types it expects; the editor is the only strongly typed
		/// argument.
		/// </summary>
		void Initialize(NWLEditor editor, object pouEditor, object implObjProvider);
		/// <summary>
		/// Returns object rather than a typed implementation, leaving the cast to the caller;
		/// bToModify is its only input.
		/// </summary>
		object GetImplementationObject(bool bToModify);
		object CreateNWLImplementationObject();
		/// <summary>
		/// Save here and SaveItself in IAdapterUpdate take the same bool commit parameter, so an
		/// IAdapter implementation carries two save entry points.
		/// </summary>
		void Save(bool bCommit);
	}

    /// <summary>
    /// Three independent flags; nothing in the interface makes them mutually exclusive, so testing
    /// one says nothing about the others.
    /// </summary>
    public interface IAdapterSafetyObjectType
    {
        bool IsSafetyBasicPOUObject { get; }
        bool IsSafetyExtendedPOUObject { get; }
        bool IsSafetyExternalPOUObject { get; }
    }

	/// <summary>
	/// These four get-only colors carry the same names as the Added, Changed, Deleted and Inserted
	/// flags of IModificationCell.
	/// </summary>
	public interface IAdapterColors
	{
		Color ColorAdded { get; }
		Color ColorChanged { get; }
		Color ColorDeleted { get; }
		Color ColorInserted { get; } 
	}

    /// <summary>
    /// SafetySpecificUpdate in IAdapterUpdateSpecificBehavior also takes a bMarkEverythingAsChanged
    /// flag, so whole-object marking can reach the adapter through this method or through that
    /// argument.
    /// </summary>
    public interface IAdapterSafetyChange
    {
        void MarkEverythingAsChanged();
        void ClearChangeMarkings();
    }

    public interface IAdapterAppearance
    {
        Icon EditorIcon { get; }
    }

	/// <summary>
	/// Filters reach the input assistant as delegate-typed properties: two signature filters, one
	/// local and one global, and one local variable filter; no global variable filter is declared.
	/// </summary>
	public interface IAdapterInputAssistant
	{
		bool InputAssistantEnableWithNamespace { get; }
		bool InputAssistantAddPOUsCategory { get; }
		Operator[] InputAssistantTypes { get; }
		bool InputAssistantShowAddressColumn { get; }
		IFBDImplementationKeywordsInputAssistantCategory InputAssistantKeywordsCategory { get; }
        IConversionOperatorsInputAssistantCategory InputAssistantConversionOperatorsCategory { get; }
		bool InputAssistantSeparateLocalAndGlobalVars { get; }
		AcceptSignatureEventHandler InputAssistantCallbackSignatureOnlyLocal { get; }
		AcceptVariableEventHandler InputAssistantCallbackVariableOnlyLocal { get; }
		AcceptSignatureEventHandler InputAssistantCallbackSignatureOnlyGlobal { get; }
        bool InputAssistantUseKeywordsInVariables { get; }
	}

	public interface IAdapterAutodeclare
	{
		IAutoDeclareService CreateAutoDeclareService();
		/// <summary>
		/// The service parameter has the type that CreateAutoDeclareService returns, so a caller
		/// can create one and hand it back here with the content, preselected type and expression;
		/// the result comes back as a string.
		/// </summary>
		string InvokeAutoDeclare(IAutoDeclareService service, string stContent, bool bInvokedByCommand, string stPreselectedType, string stExpression);
	}

	public interface IAdapterDebugBehavior
	{
		/// <summary>
		/// Breakpoint manager events and online manager events each come as an attach/detach pair.
		/// </summary>
		void AttachBreakpointManagerEvents();
		void DetachBreakpointManagerEvents();
		void AttachOnlineManagerEvents();
		void DetachOnlineManagerEvents();
		void PickBreakpoints(OnlineState onlineState);
		void ShowBreakpoint(INetwork inw);
		void ShowImplicitReturnPosition(GfxCell cellNetwork);
        void ShowCurrentStatement();
	}

	public delegate void AfterEditCancelEventHandler(object sender, AfterEditCancelEventArgs e);

	public interface IAdapterEditBehavior
	{
		int MainInput(IBoxTreeBox ibtb);
		int SmartDelete(IBoxTreeBox ibtb);

		void AppendOrSetTree(NWLCurrentSelection curSel, IBoxTree ibt);
		void ReplaceOrSetTree(NWLCurrentSelection curSel, int nIndex, IBoxTree ibt);

		/// <summary>
		/// Both factories return IBoxTreeVisitor, the same visitor contract TypeAnalyzer
		/// implements, and AcceptModificationProcessor takes a tree together with such a visitor.
		/// </summary>
		IBoxTreeVisitor CreateTreeModificationProcessor(IModification2 modification, IBoxTree ibtToSkip);
		IBoxTreeVisitor CreateSafetySetter(ISignature signature, IPreCompileContext precom, INetwork inw, int i);
		void AcceptModificationProcessor(IBoxTree ibt, IBoxTreeVisitor processor);

		void InsertExecuteBox();
        void RepairImplementation();
	}

	public interface IAdapterExceptions
	{
		/// <summary>
		/// Returns the exception instead of throwing it, so the caller writes the throw itself and
		/// the stack trace starts at that throw.
		/// </summary>
		Exception EditorNotInitializedException();
	}

	public interface IAdapterOnlineHelp
	{
		string GetOnlineHelpKeyword();
		string GetOnlineHelpUrl();
	}

	/// <summary>
	/// Editor settings, nearly all with setters; IAdapter does not inherit this interface, so an
	/// adapter does not have to implement it.
	/// </summary>
	public interface IAdapterOptions
	{
		// general
		string Font { get; set; }
		float FontSize { get; set;  }
		bool LineHighlight { get; set; }
		Color LineHighlightColor { get; set; }

		// margins settings
		Color MarginBackgroundColor { get; set; }
		Color MarginForegroundColor { get; set; }
		Color MarginHighlightColor { get; set; }
		Color MarginFocusBorderColor { get; set; }
		Color MarginNoFocusBorderColor { get; set; }
		string MarginFont { get; set; }
		float MarginFontSize { get; set; }
		FontStyle MarginFontStyle { get; set; }
		bool MarginLineNumbers { get; set; }
		bool MarginHighlightCurrentLine { get; set; }
		ClickAction MarginClickAction { get; set; }
		ClickAction MarginShiftClickAction { get; set; }
		ClickAction MarginControlClickAction { get; set; }
		ClickAction MarginAltClickAction { get; set; }

		//comment settings
		Color CommentForegroundColor { get; set; }
		Color CommentBackgroundColor { get; set; }
		/// <summary>
		/// The only member of this interface without a setter, so it cannot be assigned along with
		/// the two comment colors above it.
		/// </summary>
		bool CommentHasBackgroundColor { get; }
		FontStyle CommentFontStyle { get; set; }

		// error settings
		Color ErrorForegroundColor { get; set; }
		Color ErrorBackgroundColor { get; set; }
		FontStyle ErrorFontStyle { get; set; }

		// monitoring/monitoring informations settings
		bool EnableInlineMonitoring { get; set; }
		Color MonitoringForegroundColor { get; set; }
		Color MonitoringBackgroundColor { get; set; }
		int MonitoringFloatPrecision { get; set; }
		int MonitoringStringLength { get; set; }

		// flow control settings
		Color FlowControlForegroundColor { get; set; }
		Color FlowControlBackgroundColor { get; set; }

		// boolean color
		Color BooleanForegroundColor { get; set; }
		Color BooleanBackgroundColor { get; set; }
		FontStyle BooleanFontStyle { get; set; }

		// print
		bool DisplayStraightConnections { get; set; }
		int PrintFitMethod { get; set; }
		bool PrintAvoidElementsCut { get; set; }
		bool PrintMarkConnections { get; set; }

		// linebreak
		bool NetworkLinebreaksLD { get; set; }
		bool NetworkLinebreaksFBD { get; set; }
        bool ShowNetworkTitle { get; set; }
        bool ShowNetworkComment { get; set; }
        bool ShowOperandComment { get; set; }
        bool ShowSymbolAddress { get; set; }
        bool ShowSymbolComment { get; set; }
        bool ShowNetworkSeparators { get; set; }
		bool FixedSizeOperand { get; set; }
		int OperandWidth { get; set; }
		int OperandHeight { get; set; }
		int OperandCommentHeight { get; set; }
		int SymbolCommentHeight { get; set; }
		bool ShowBoxIcon { get; set; }

		bool EmptyFBPins { get; set; }
		bool PlaceholderOperand { get; set; }

		/// <summary>
		/// These content and selection defaults are plain ints, so the interface imposes no range
		/// on them.
		/// </summary>
		int DefaultFBDNetworkContent { get; set; }
		int DefaultLDNetworkContent { get; set; }
		int DefaultILNetworkContent { get; set; }
		int AfterInsertionSelectFBD { get; set; }
		int AfterInsertionSelectLD { get; set; }
		int AfterInsertionSelectIL { get; set; }

		bool EnableIL { get; set; }
	}

	public interface IAdapterClipboardFormat
	{
		/// <summary>
		/// Clipboard format names as strings: one each for a network list, a single network, a
		/// tree, an inline tree and an operand.
		/// </summary>
		string ClipboardNetworkList { get; }
		string ClipboardNetwork { get; }
		string ClipboardTree { get; }
		string ClipboardTreeInLine { get; }
		string ClipboardOperand { get; }
    }

	public interface IAdapterMonitoring
    {
		bool InOnlineMode(OnlineState onlineState);
		void GoingOnline();
		void GoingOffline();
		void StopMonitoring();
		void ClearTablesAndUnregister(GfxEdControl gfxEdControl);
		void ReconnectMonitoringEvent(bool bDisconnectOnly);
		/// <summary>
		/// Returns the text for one monitored variable. bMonitoredValueShorten is passed by ref, so
		/// the implementation sees the caller's value and can change it.
		/// </summary>
		string MonitorValueToDisplay(IOnlineVarRef onlineVarRef, GfxCell cellMonitoring, IConverterToIEC converter, ulong ulCurrentCycle, ref bool bMonitoredValueShorten);
	}

	public interface IAdapterVisibility
	{
		bool AllowUpdate(bool bViewOpened);
		void VisibilityChanged(bool bVisible);
	}

	public interface IAdapterUpdate
	{
		void SaveObjectCopy(INWLImplementationObject implObj);
		void TriggerUpdate(INWLImplementationObject implObj);
		/// <summary>
		/// These three change an implementation object's network list by appending, by inserting at
		/// nIndex or by removing at nIndex; TriggerUpdate is a separate member that takes the same
		/// object.
		/// </summary>
		void AppendNetworkWithoutUpdate(INWLImplementationObject implObj, INetwork inw);
		void InsertNetworkWithoutUpdate(INWLImplementationObject implObj, int nIndex, INetwork inw);
		void RemoveNetworkWithoutUpdate(INWLImplementationObject implObj, int nIndex);
		void InvalidateFBD(INetworkWithIL inwil);
		void InvalidateIL(INetworkWithIL inwil);
        void SaveItself(bool bCommit);
        bool PresentationConsistencyCheck(INWLImplementationObject implObj);
	}

	public interface IAdapterUpdateSpecificBehavior
	{
		void SafetySpecificUpdate(GfxEdControl gfxEdControl, INetwork[] inwl, INetwork[] inwlOld, int xNetworkWidth, int iHeight, bool bMarkEverythingAsChanged);
		/// <summary>
		/// y is passed by ref, so the implementation can move the caller's running vertical
		/// position while it builds a network cell, and the caller sees the new value afterward.
		/// </summary>
		GfxCell CreateNetworkCell(GfxEdControl gfxEdControl, INetwork[] inwl, INetwork[] inwlOld, int i, int iNetwork, NetworkOperation nwop, int iHeight, int xNetworkWidth, ref int y);
		GfxCell FindCell(long nIdToFind, GfxCell cell);
	}

	public interface IAdapterEditorState
	{
		bool AllLibrariesLoaded { get; set; }
	}

	public interface IAdapterCommands
	{
		/// <summary>
		/// Every command takes params string[], so it can be called with no arguments as well as
		/// with a list.
		/// </summary>
		void ExecuteCommandNegate(params string[] args);
		void ExecuteCommandSetReset(params string[] args);
		void ExecuteCommandTrigger(params string[] args);

		void ExecuteCommandInsertContact(params string[] args);
		void ExecuteCommandInsertContactParallel(params string[] args);

		void ExecuteCommandInsertILLine(params string[] args);

	}

	public interface IAdapterSTSnippets
	{
		void ApplyOnlineStateForSTSnippets(OnlineState onlineState, bool bVisible);
		/// <summary>
		/// Positions are long and lengths are int throughout these snippet members; the selection
		/// getter returns its position and length through out parameters alongside a bool result.
		/// </summary>
		bool GetSelectionInSTSnippets(out long nPosition, out int nLength);
		void SelectInSTSnippets(long nPosition, int nLength);
		void RegisterSTControl(object cell);
		void UnregisterSTControl(object cell);
		void ReplaceInSTSnippets(long nId, long nPosition, int nLength, string stReplacement);
		void RegisterSTCell(object cell);
	}

	public interface IAdapterPaint
	{
		/// <summary>
		/// Both builders take the source text, a fixed operand width and a maximum line count, and
		/// return a string.
		/// </summary>
		string BuildCommentString(string stSource, int iFixedOperandWidth, int iMaxLines);
		string BuildOperandString(string stSource, int iFixedOperandWidth, int iMaxLines);
		bool PaintBoxSafe(IBoxTreeBox ibtb);   
	}

	public interface IAdapterSafetyOperand
	{
		void SetOperandEmptyPin(IOperand iop, bool value);
		void SetOperandEmptyPinIfParentIsBox(IOperand iop, bool value, INetwork inw);
		/// <summary>
		/// SetItemSafe and GetItemSafe form a setter/getter pair over any INWLItem.
		/// </summary>
		void SetItemSafe(INWLItem item, bool bSafe);
		bool GetItemSafe(INWLItem item);
	}

    public interface IAdapterStandardCommands
	{
		bool CanPaste(NWLCurrentSelection curSel);
	}

	public interface IAdapterVanguard
	{
		/// <summary>
		/// Each capability query has a matching setter that takes the same box or flags object.
		/// </summary>
		bool IsIBoxTreeBox8(IBoxTreeBox ibtb);
		bool ContainsExtensibleInputs (IBoxTreeBox ibtb);
		void SetContainsExtensibleInputs(IBoxTreeBox ibtb, bool bValue);
		bool ProvidesSTSnippet(IBoxTreeBox ibtb);
		void SetProvidesSTSnippet(IBoxTreeBox ibtb, bool bValue);
		bool IsIFlags3(IFlags flags);
		bool FlagExtensible(IFlags flags);
		void SetFlagExtensible(IFlags flags, bool bValue);
	}

	public interface IAdapterLocalization
	{
		void SetLocalizedObject(IMetaObject obj, bool bLocalizationActive);
		string GetNeutralString(object item, string stLocalizedString);
		string GetNeutralActionName();
		bool IsLocalizationActive { get; }
		bool IsComment(long nPositionCombined, string stText);
    }

	public interface IAdapterToolBox
    {
        /// <summary>
        /// This interface is not part of the IAdapter bundle, and both of its members receive the
        /// editor as an argument.
        /// </summary>
        IToolBoxItem[] GetToolBoxItems(NWLEditor editor);
		bool MaybeExecuteStandardSpecificCommand(NWLEditor editor, object oToolboxItem, string stPos);
	}
    #endregion

    #region Formation interface and elements

    /// <summary>
    /// Internally used to represent graphical elements and their hierarchival composition
    /// </summary>
    public interface IFormation
    {
        /// <summary>
        /// The element list, together with the add, insert and remove-by-index methods, makes each
        /// formation a node with child formations. Auxiliary is itself an IFormation, so one extra
        /// formation can hang off any node.
        /// </summary>
        IFormation[] Elements { get; }
        void AddElement(IFormation formation);
        void InsertElement(IFormation formation, int index);
        void RemoveElement(int index);

        /// <summary>
        /// Get-only, so callers cannot set the box directly, while Input and Output have setters
        /// and Move(x, y) shifts the formation.
        /// </summary>
        Rectangle BoundingBox { get; }

        Point Input { get; set; }
        Point Output { get; set; }
        IFormation Auxiliary { get; set; }

        void Move(int x, int y);

        /// <summary>
        /// Property to set from the outside of a formation-element to remove it on computing (e.g. in case of a not
        /// applicable execute-pin)
        /// </summary>
        bool CanBeSkipped { get; set; }
    }
    #endregion

    #region Cell Interfaces

    /// <summary>
    /// The trailing comma after BoxInstance is allowed in C# enums and adds no member.
    /// </summary>
    public enum ContextType { Empty, ILOperand, ILOperator, Label, Variable, BoxType, BoxInstance, }

    public enum GroupState { None, Collapsed, Expanded }

    /// <summary>
    /// SetState takes a GroupState directly, StateToggled delivers BoxPinGroupEventArgs to
    /// subscribers, and CollapseEnabled is read-only.
    /// </summary>
    internal interface ICollapsiblePinGroup
    {
        void SetState(GroupState state);
        void ToggleState();
        bool CollapseEnabled { get; }
        event EventHandler<BoxPinGroupEventArgs> StateToggled;
    }

    internal interface INWLDragCell
    {
        bool CanBeginDrag(Point p);
    }

    internal interface INWLDropCell
    {
        /// <summary>
        /// GetDropPosition maps a dragged object and a point to a Pos, the type that AcceptDropAt
        /// and Contains take; Contains also returns a rectangle through its out argument.
        /// </summary>
        Pos GetDropPosition(object o, Point p);

        /// <summary>
        /// Prepares the drop position (via <see cref="INWLDropCell.HiddenInsertion"/>).
        /// </summary>
        bool AcceptDropAt(object o, Pos pos);

        Pos HiddenInsertion { get; set; }

        void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint);

        bool Contains(Pos position, Point p, out Rectangle r);
    }

    public enum FlowControlState
    {
        Monitored,
        FlowNotReached,
        FlowReached
    }

    public interface INWLOnlineValue
    {
        /// <summary>
        /// Value is nullable and Valid is a separate flag, so the type allows any pairing of a
        /// present or missing value with either validity.
        /// </summary>
        uint? Value { get; }
        bool Valid { get; }
        IVarRef VarRef { get; }
        NWLOnlineValueType Type { get; }
        /// <summary>
        /// WiredOr has the same type as its owner and has a setter, so online values can be linked
        /// one to another.
        /// </summary>
        INWLOnlineValue WiredOr { get; set; }

        FlowControlState FlowState { get; set; }
    }

    /// <summary>
    /// Internally used to describe a network cell that has related other network cells
    /// </summary>
    internal interface IHasRelatedCell
    {
        /// <summary>
        /// A settable link to a single AbstractNWLCell, not to a list.
        /// </summary>
        AbstractNWLCell MainRelatedCell { get; set; }
    }

    internal interface IHasRelatedMonitoringCell
    {
        NWLMonitoringTextCell MonitoringCell { get; set; }
    }

    internal interface IHasOnlineValue
    {
        INWLOnlineValue Online { get; set; }
    }

    public interface INWLEmbeddedDiffViewer : IEmbeddedDiffViewer
    {
        /// <summary>
        /// The left and right sides are each given as a project handle, an object guid and a label;
        /// three flags choose what to ignore, and the provider comes last.
        /// </summary>
        void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, INWLImplementationObjectProvider implObjProvider); 
    }

    internal interface INeighborCells
    {
        /// <summary>
        /// Settable links in four directions; nothing here keeps one cell's left link in step with
        /// the other cell's right link.
        /// </summary>
        GfxCell LeftCell { get; set; }
        GfxCell RightCell { get; set; }
        GfxCell UpperCell { get; set; }
        GfxCell LowerCell { get; set; }
    }

    internal interface IModificationCell
    {
        /// <summary>
        /// Seven independent bool flags; the interface allows any combination, including Added and
        /// Deleted at once.
        /// </summary>
        bool Added { get; set; }
        bool Deleted { get; set; }
        bool Changed { get; set; }
        bool Accepted { get; set; }
        bool DeletedAfter { get; set; }
        bool DeletedBefore { get; set; }
        bool Inserted { get; set; }
    }

    #endregion
}
