/*
 * Lifecycle and selection code for the network editor control. The constructor builds the graphics
 * editing surface and hooks its cell handlers. Creating the window handle creates the timer,
 * tooltip and toolbox view and subscribes to control, environment and project events. Destroying
 * the handle undoes those subscriptions, and Dispose releases snippet cells, the surface and the
 * timer. Save, reload and change notifications go through the lazily created adapter and the State
 * flags, and the current selection is reported both as a packed position and as a list of argument
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.BasicNWLEditor;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// This class provides a view with a network editor.
	/// </summary>
	[TypeGuidAttribute("{19C56ACD-13BE-4739-830A-F38189818524}")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1200:Classes should not be coupled to too many other classes (Single Responsibility Principle)", Justification = "old code, will be improved with extra issue")]
	public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks,
		IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, IEditor, INWLEditorView, IHasOnlineMode3, ILocalizableEditor, ISupportOnlineInstancePreselection
	{
		/// <summary>
		/// Win32 message ids checked in WndProc: destroy tears down the tooltip, paint records the
		/// first paint.
		/// </summary>
		private const int WM_DESTROY = 0x0002;
		private const int WM_PAINT = 0x000F;

		#region Fields

		/// <summary>
		/// Created on first read of the Adapter property, which the event, save and monitoring code
		/// all go through.
		/// </summary>
		private IAdapter _adapter;
		private GfxEdControl _gfxEdControl;
		private OnlineState _onlineState;
		private bool _bShowOnlineView;
		private IToolBoxView _toolBoxView;
		private long[] _cachedSelection;
		/// <summary>
		/// Built by GetSelection the first time a connector or box cell is focused, then reused on
		/// later calls while it is non-null.
		/// </summary>
		private NWLCurrentSelection _curSel;
		private Rectangle _dragLimitRect;
		private NWLCurrentSelection _startPointSel;
		private GfxCell _cellLastHover;
		private ToolTip _controlToolTip;
		/// <summary>
		/// Set to the graphics control when the handle is created and cleared on WM_DESTROY.
		/// </summary>
		private IWin32Window _win32windowEdControl;
		private string _stToolTip;
		private int _xPosToolTip;
		private int _yPosToolTip;
		private int _iToolTipState;
		private Point _pLastPosition;
		/// <summary>
		/// Created in OnHandleCreated, set to tick every 300 ms by AttachToEvents, stopped by
		/// DetachFromEvents and disposed in Dispose.
		/// </summary>
		private System.Windows.Forms.Timer _updateTimer;
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		private LDictionary<long, BoxPinGroups> _pinGroupsOfObject;
		private IRefactoringUpdatePinsContext _refactoringContext;
		/// <summary>
		/// Set on the first WM_PAINT; nothing here sets it back to false.
		/// </summary>
		private bool _bViewOpened;
		/// <summary>
		/// When the project structure supports transactions, its TransactionCompleted event
		/// replaces the adapter's object update events. AttachToEvents and DetachFromEvents choose
		/// the same branch from this field.
		/// </summary>
		private IProjectStructure2 _projectStructure2;
		private OnlineValuesTable _ovTable;
		public bool _bFlowControlEnabled;
		private bool _ignoreSuspendedOnlineVariables;
		private static readonly bool s_bShowCellRects;
		private LDictionary<long, bool> _symbolInfoValid;
		private LDictionary<long, bool> _bSafetyInfoSet;
		public static Guid _guidBeginDragObj;
		private bool _bNeighborHandlerRecursion;
		private bool _bInTextChange;
		/// <summary>
		/// ObjectGuid, GetObjectToRead and the adapter's initialization all read this field.
		/// </summary>
		private IEditor _pouEditor;
		private INWLImplementationObjectProvider _implObjectProvider;

		private MonitoringHelper _monitor = new MonitoringHelper(null, null);
		private NWLDisplayMode _dmView = NWLDisplayMode.FBD;
		/// <summary>
		/// Cleared by Reload, then cleared and set to null when the handle is destroyed, so calls
		/// on it use the null-conditional operator.
		/// </summary>
		private IUndoManager _undoMgr = APEnvironment.CreateUndoMgr();
		/// <summary>
		/// -1 in both bounds means no visible network range is known.
		/// </summary>
		private int _nVisibleNetworkFirst = -1;
		private int _nVisibleNetworkLast = -1;
		/// <summary>
		/// Returned by GetSelection instead of the live selection while an update is pending and
		/// the selection changed during it.
		/// </summary>
		private long _nPositionDeferred = -1L;
		private int _nLengthDeferred = -1;
		private int _xWindowWidth = -1;
		private string _stLastAutoName = string.Empty;
		/// <summary>
		/// -1 while no network is being painted.
		/// </summary>
		internal int _nCurrentlyPaintedNetwork = -1;
		private bool _bSetSelectionOnText = true;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Holds the Update, SelectionChangedWhileUpdating, UpdateSymbols and DuringAutoDeclare
		/// flags that Reload, SaveItself and GetSelection read and set.
		/// </summary>
		public State State { get; private set; }

		public MessageIndicationController MessageIndicationController { get; private set; }

		public STSnippetsHelper STSnippetsHelper { get; private set; }

		public bool SuppressUpdate { get; internal set; }

		/// <summary>
		/// gets the adapter, creating and initializing it on first use
		/// </summary>
		public IAdapter Adapter
		{
			// The adapter receives the _pouEditor and _implObjectProvider values held at the first
			// read; later changes to those fields do not reach it through this getter.
			get
			{
				if (_adapter == null)
				{
					_adapter = new Adapter();
					_adapter.Initialize(this, _pouEditor, _implObjectProvider);
				}
				return _adapter;
			}
		}

		public Icon SmallIcon
		{
			get { return this.Adapter.EditorIcon; }
		}

		internal GfxEdControl GfxEdControl
		{
			get { return _gfxEdControl; }
		}

		internal GfxCell DraggedCell { get; set; }

		public Guid ObjectGuid
		{
			// Throws the adapter's not-initialized exception while no POU editor is attached.
			get
			{
				if (_pouEditor == null)
				{
					throw this.Adapter.EditorNotInitializedException();
				}
				return _pouEditor.ObjectGuid;
			}
		}

		public int ProjectHandle
		{
			// Reads _pouEditor directly, without the initialization check that ObjectGuid makes.
			get { return _pouEditor.ProjectHandle; }
		}

		#endregion Properties

		#region Construction and disposal

		/// <summary>
		/// Creates the graphics control and docks it to fill this control. Its selection and
		/// neighbor handlers stay null until the constructor assigns them.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NWLEditor));
			this._gfxEdControl = new GfxEdControl();
			this.SuspendLayout();
			// 
			// _gfxEdControl
			// 
			this._gfxEdControl.AllowDrop = true;
			resources.ApplyResources(this._gfxEdControl, "_gfxEdControl");
			this._gfxEdControl.AutoUpdateCanvasSize = true;
			this._gfxEdControl.BackColor = SystemColors.Window;
			this._gfxEdControl.CanvasSize = new Size(32, 32);
			this._gfxEdControl.CellSelectionHandler = null;
			this._gfxEdControl.CenterPoint = new Point(148, 156);
			this._gfxEdControl.DanglingCellsArea = null;
			this._gfxEdControl.Dock = DockStyle.Fill;
			this._gfxEdControl.FocusedCell = null;
			this._gfxEdControl.MinimumCanvasSize = new Size(0, 0);
			this._gfxEdControl.MouseTool = default(MouseTool);
			this._gfxEdControl.Name = "_gfxEdControl";
			this._gfxEdControl.NeighborCellHandler = null;
			this._gfxEdControl.ZoomButtonVisible = true;
			this._gfxEdControl.ZoomFactor = 1F;
			// 
			// NWLEditor
			// 
			this.Controls.Add(this._gfxEdControl);
			this.Name = "NWLEditor";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}

		public NWLEditor()
		{
			// Must run first, because the handlers below are set on the control it creates; event
			// subscriptions wait until the handle exists.
			InitializeComponent();
			_gfxEdControl.CellSelectionHandler = new CellSelectionHandler(CellSelectionHandler);
			_gfxEdControl.NeighborCellHandler = new NeighborCellHandler(HandleNeighborCell);
			this.MessageIndicationController = new MessageIndicationController(this);
			STSnippetsHelper = new STSnippetsHelper(_gfxEdControl);
			this.State = new State();
			_ovTable = new OnlineValuesTable();
			_symbolInfoValid = new LDictionary<long, bool>();
			_bSafetyInfoSet = new LDictionary<long, bool>();
		}

		protected override void Dispose(bool disposing)
		{
			// Destroying the handle first runs the handle-destroyed teardown while _gfxEdControl
			// still exists.
			if (disposing)
			{
				if (IsHandleCreated)
				{
					DestroyHandle();
				}
				if (_gfxEdControl != null)
				{
					// Each snippet cell is disposed and its list slot set to null, walking from
					// the last index to the first, before the surface that holds them is disposed.
					IList<NWLSTSnippetCell> snippetCells = Common.CollectCells<NWLSTSnippetCell>(_gfxEdControl.Cells);
					if (snippetCells != null && snippetCells.Any())
					{
						int index = snippetCells.Count;
						while (index-- > 0)
						{
							snippetCells[index].Dispose();
							snippetCells[index] = null;
						}
					}
					_gfxEdControl.Dispose();
					_gfxEdControl = null;
				}
				if (_updateTimer != null)
				{
					_updateTimer.Dispose();
					_updateTimer = null;
				}
			}
			base.Dispose(disposing);
		}

		#endregion Construction and disposal

		#region Control overrides

		/// <summary>
		/// The timer is created before AttachToEvents because that method sets its interval and
		/// tick handler. Any exception during setup is caught, and the remaining steps in the block
		/// are then not run.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			try
			{
				_updateTimer = new System.Windows.Forms.Timer();
				// Becomes null when the opened view is not an IToolBoxView.
				_toolBoxView = APEnvironment.Engine.Frame.OpenView(Common.GUID_TOOLBOXVIEWFACTORY, null) as IToolBoxView;
				_win32windowEdControl = _gfxEdControl;
				_controlToolTip = new ToolTip();
				_baseGenericInterfaceExtensionProvider = APEnvironment.TryCreateGenericInterfaceExtensionProviderImpl();
				this.MessageIndicationController.Initialize();
				// Reads ProjectHandle, so _pouEditor has to be set before the handle is created.
				AttachToEvents(ProjectHandle);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reverses OnHandleCreated: messages are uninitialized and monitoring is stopped before
		/// events are detached, then the undo history is cleared and dropped.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			try
			{
				this.MessageIndicationController.Uninitialize();
				_monitor.Dispose();
				this.Adapter.StopMonitoring();
				DetachFromEvents(ProjectHandle);
				_undoMgr?.Clear();
				_undoMgr = null;
				base.OnHandleDestroyed(e);
			}
			catch
			{
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Restores the zoom factor stored in the editor options for this object. It goes
			// through ObjectGuid, so it throws if no POU editor is attached.
			_gfxEdControl.ZoomFactor = OptionsEditorView.GetZoomFactor(ObjectGuid);
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// On destroy, the tooltip is emptied, deactivated and disposed before the base class
			// handles the message.
			if (m.Msg == WM_DESTROY)
			{
				RemoveToolTip();
				_controlToolTip.RemoveAll();
				_controlToolTip.Active = false;
				_controlToolTip.Dispose();
				_win32windowEdControl = null;
			}
			// The first paint sets the flag; later paints leave it unchanged.
			if (m.Msg == WM_PAINT && !_bViewOpened)
			{
				_bViewOpened = true;
			}
			base.WndProc(ref m);
		}

		#endregion Control overrides

		#region Events

		/// <summary>
		/// Every subscription here has a matching removal in DetachFromEvents under the same
		/// conditions, so a handler added here must be removed there the same way.
		/// </summary>
		private void AttachToEvents(int nProjectHandle)
		{
			_updateTimer.Interval = 300;
			_updateTimer.Tick += new EventHandler(OnUpdateTick);
			_updateTimer.Enabled = true;
			_gfxEdControl.MouseDown += new MouseEventHandler(OnControlMouseDown);
			_gfxEdControl.MouseUp += new MouseEventHandler(OnControlMouseUp);
			_gfxEdControl.MouseMove += new MouseEventHandler(OnControlMouseMove);
			_gfxEdControl.MouseLeave += new EventHandler(OnControlMouseLeave);
			_gfxEdControl.DragEnter += new DragEventHandler(OnDragEnter);
			_gfxEdControl.DragLeave += new EventHandler(OnDragLeave);
			_gfxEdControl.DragDrop += new DragEventHandler(OnDragDrop);
			_gfxEdControl.DragOver += new DragEventHandler(OnDragOver);
			_gfxEdControl.Leave += new EventHandler(OnLeaveFocus);
			_gfxEdControl.SelectionChanged += new EventHandler(OnSelectionChanged);
			_gfxEdControl.Click += new EventHandler(OnGfxEdControlClick);
			APEnvironment.BookmarkMgr.BookmarkSet += new BookmarkEventHandler(OnBookmarkSet);
			APEnvironment.BookmarkMgr.BookmarkCleared += new BookmarkEventHandler(OnBookmarkCleared);
			this.Adapter.AttachBreakpointManagerEvents();
			this.Adapter.AttachOnlineManagerEvents();
			// KeyPress and compiler version changes are subscribed only when IsSafetyEditor is
			// false, and the same test guards their removal.
			if (!Ad.IsSafetyEditor)
			{
				APEnvironment.CompilerVersionMgr.CompilerVersionChanged += new CompilerVersionChangedEventHandler(OnCompilerVersionChanged);
				_gfxEdControl.KeyPress += new KeyPressEventHandler(OnKeyPress);
			}
			_gfxEdControl.KeyDown += new KeyEventHandler(OnKeyDown);
			APEnvironment.OptionStorage.OptionChanged += new OptionEventHandler(OnOptionChanged);
			APEnvironment.Engine.Frame.ViewOpened += new ViewEventHandler(OnFrameViewOpened);
			APEnvironment.Engine.Frame.ViewClosed += new ViewEventHandler(OnFrameViewClosed);
			// Only frames implementing IFrame4 expose ViewClosing.
			if (APEnvironment.Engine.Frame is IFrame4)
			{
				((IFrame4)APEnvironment.Engine.Frame).ViewClosing += new ViewCancelEventHandler(OnFrameViewClosing);
			}
			// If the structure does not implement IProjectStructure2, the adapter's object update
			// events are used instead.
			_projectStructure2 = APEnvironment.ObjectMgr.GetProjectStructure(nProjectHandle) as IProjectStructure2;
			if (_projectStructure2 != null)
			{
				_projectStructure2.TransactionCompleted += new EventHandler<PSChangedEventArgs>(OnTransactionCompleted);
			}
			else
			{
				this.Adapter.AttachObjectUpdateEvents();
			}
			_gfxEdControl.ZoomFactorChanged += new EventHandler(OnZoomFactorChanged);
			_gfxEdControl.PaintOverlay += new PaintEventHandler(OnPaintOverlay);
			this.SizeChanged += new EventHandler(OnSizeChanged);
			this.Scroll += new ScrollEventHandler(OnScroll);
		}

		/// <summary>
		/// Acts only when the closing view is an editor for this editor's object. A text cell still
		/// in edit mode has its editor saved through the editor manager. The event is never
		/// cancelled here, and exceptions are caught.
		/// </summary>
		private void OnFrameViewClosing(object sender, ViewCancelEventArgs e)
		{
			IEditor closingEditor = e.View as IEditor;
			if (closingEditor == null)
			{
				return;
			}
			try
			{
				if (_pouEditor.ObjectGuid == closingEditor.ObjectGuid)
				{
					GeneralActionsBeforeCommand(true);
					NWLTextCell textCell = FocusedCell as NWLTextCell;
					if (textCell != null && textCell.IsInEditMode)
					{
						APEnvironment.Engine.EditorManager.SaveEditor(_pouEditor, true);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removing a freshly created delegate works because delegates compare equal by target and
		/// method, so each line removes the handler added in AttachToEvents.
		/// </summary>
		private void DetachFromEvents(int nProjectHandle)
		{
			_updateTimer.Enabled = false;
			_updateTimer.Tick -= new EventHandler(OnUpdateTick);
			_gfxEdControl.MouseDown -= new MouseEventHandler(OnControlMouseDown);
			_gfxEdControl.MouseUp -= new MouseEventHandler(OnControlMouseUp);
			_gfxEdControl.MouseMove -= new MouseEventHandler(OnControlMouseMove);
			_gfxEdControl.MouseLeave -= new EventHandler(OnControlMouseLeave);
			_gfxEdControl.DragEnter -= new DragEventHandler(OnDragEnter);
			_gfxEdControl.DragLeave -= new EventHandler(OnDragLeave);
			_gfxEdControl.DragDrop -= new DragEventHandler(OnDragDrop);
			_gfxEdControl.DragOver -= new DragEventHandler(OnDragOver);
			_gfxEdControl.Leave -= new EventHandler(OnLeaveFocus);
			_gfxEdControl.SelectionChanged -= new EventHandler(OnSelectionChanged);
			_gfxEdControl.Click -= new EventHandler(OnGfxEdControlClick);
			APEnvironment.BookmarkMgr.BookmarkSet -= new BookmarkEventHandler(OnBookmarkSet);
			APEnvironment.BookmarkMgr.BookmarkCleared -= new BookmarkEventHandler(OnBookmarkCleared);
			this.Adapter.DetachBreakpointManagerEvents();
			this.Adapter.DetachOnlineManagerEvents();
			if (!Ad.IsSafetyEditor)
			{
				APEnvironment.CompilerVersionMgr.CompilerVersionChanged -= new CompilerVersionChangedEventHandler(OnCompilerVersionChanged);
				_gfxEdControl.KeyPress -= new KeyPressEventHandler(OnKeyPress);
			}
			_gfxEdControl.KeyDown -= new KeyEventHandler(OnKeyDown);
			APEnvironment.OptionStorage.OptionChanged -= new OptionEventHandler(OnOptionChanged);
			APEnvironment.Engine.Frame.ViewOpened -= new ViewEventHandler(OnFrameViewOpened);
			APEnvironment.Engine.Frame.ViewClosed -= new ViewEventHandler(OnFrameViewClosed);
			if (APEnvironment.Engine.Frame is IFrame4)
			{
				((IFrame4)APEnvironment.Engine.Frame).ViewClosing -= new ViewCancelEventHandler(OnFrameViewClosing);
			}
			if (_projectStructure2 != null)
			{
				_projectStructure2.TransactionCompleted -= new EventHandler<PSChangedEventArgs>(OnTransactionCompleted);
				_projectStructure2 = null;
			}
			else
			{
				this.Adapter.DetachObjectUpdateEvents();
			}
			_gfxEdControl.ZoomFactorChanged -= new EventHandler(OnZoomFactorChanged);
			_gfxEdControl.PaintOverlay -= new PaintEventHandler(OnPaintOverlay);
			this.SizeChanged -= new EventHandler(OnSizeChanged);
			this.Scroll -= new ScrollEventHandler(OnScroll);
		}

		/// <summary>
		/// NetworkEventArgs2 carries a network id; plain arguments pass -1L in its place.
		/// </summary>
		public void OnObjectChanged(object sender, NetworkEventArgs e)
		{
			GeneralActionsBeforeCommand(true);
			NetworkEventArgs2 args2 = e as NetworkEventArgs2;
			if (args2 != null)
			{
				UpdateEditorContent(e.Index, args2.NetworkID, e.Operation);
				return;
			}
			UpdateEditorContent(e.Index, -1L, e.Operation);
		}

		#endregion Events

		#region Methods

		/// <summary>
		/// returns the position of the network containing the given position, or the position itself if no network contains it
		/// </summary>
		public long ModifyPositionForBookmark(long nPosition)
		{
			// Positions pack an item id and a short offset through PositionHelper. The first
			// network cell whose subtree contains the id decides the result. For example, an
			// element inside the network tagged 7 gives CombinePosition(7, 0).
			GfxCell foundCell = null;
			GfxCellCollection cells = _gfxEdControl.Cells;
			for (int i = 0; i < cells.Count; i++)
			{
				NWLNetworkCell networkCell = cells[i] as NWLNetworkCell;
				if (foundCell == null && networkCell != null)
				{
					// The cells are tagged with item ids; the bookmark is kept at the network's position
					// (its id with offset 0), as the network cells are built and bookmark events compared.
					long nId;
					short nOffset;
					PositionHelper.SplitPosition(nPosition, out nId, out nOffset);
					foundCell = FindCell(nId, networkCell);
					if (foundCell != null)
					{
						return PositionHelper.CombinePosition((long)networkCell.Tag, 0);
					}
				}
			}
			return nPosition;
		}

		/// <summary>
		/// A toolbox item in the data takes precedence. Otherwise a string payload is scanned and
		/// parsed as one statement, and anything else yields null.
		/// </summary>
		private static object GetDragInfo(IDataObject dataObject)
		{
			if (dataObject == null)
			{
				return null;
			}
			object toolBoxItem = Tools.ToolBoxItemFromDataObject(dataObject);
			if (toolBoxItem != null)
			{
				return toolBoxItem;
			}
			string text = dataObject.GetData(typeof(string)) as string;
			if (text != null)
			{
				IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(text, false, false, false, false);
				return APEnvironment.LanguageModelMgr.CreateParser(scanner).ParseStatement();
			}
			return null;
		}

		public IMetaObject GetObjectToRead()
		{
			if (_pouEditor == null)
			{
				throw this.Adapter.EditorNotInitializedException();
			}
			// An empty object guid yields null instead of asking the POU editor.
			if (_pouEditor.ObjectGuid == Guid.Empty)
			{
				return null;
			}
			return _pouEditor.GetObjectToRead();
		}

		public IMetaObject GetObjectToModify()
		{
			return _pouEditor.GetObjectToModify();
		}

		/// <summary>
		/// The adapter saves first; the caller's request to update symbol information is then
		/// recorded in State.
		/// </summary>
		public void SaveItself(bool bCommit, bool bUpdateSymbolInfo)
		{
			this.Adapter.SaveItself(bCommit);
			this.State.UpdateSymbols = bUpdateSymbolInfo;
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
		}

		public void Reload()
		{
			// Skipped while auto-declare runs. Otherwise the undo history is discarded and
			// State.Update is set, which also makes GetSelection return the deferred position if
			// the selection changes before the update.
			if (!this.State.DuringAutoDeclare)
			{
				bool bNoSnippetSelected = !_gfxEdControl.SelectedCells.Any(cell => cell is NWLSTSnippetCell);
				GeneralActionsBeforeCommand(bNoSnippetSelected);
				_undoMgr?.Clear();
				this.State.Update = true;
			}
		}

		public void Save(bool bCommit)
		{
			this.Adapter.Save(bCommit);
		}

		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			if (uiServices == null)
			{
				throw new ArgumentNullException("uiServices");
			}
			// Delegates to the UI services with the project handle and object guid taken from
			// Editor.
			return uiServices.SelectOnlineState(Editor.ProjectHandle, Editor.ObjectGuid, out onlineState);
		}

		/// <summary>
		/// Results are tried in order: the deferred selection during an update, the snippet
		/// helper's selection, the focused cell's own selection, then the cell position. A focused
		/// cell without a long tag leaves 0 and 0. For example, a text cell tagged 42 with
		/// selection start 5 and length 3 gives CombinePosition(42, 5) and length 3.
		/// </summary>
		public void GetSelection(out long nPosition, out int nLength)
		{
			nPosition = 0L;
			nLength = 0;
			if (this.State.Update && this.State.SelectionChangedWhileUpdating)
			{
				nPosition = _nPositionDeferred;
				nLength = _nLengthDeferred;
				return;
			}
			GfxCell focusedCell = _gfxEdControl.FocusedCell;
			if (STSnippetsHelper != null && STSnippetsHelper.GetSelection(out nPosition, out nLength))
			{
				return;
			}
			if (focusedCell == null || !(focusedCell.Tag is long))
			{
				return;
			}
			long cellPosition = (long)focusedCell.Tag;
			NWLTextCell textCell = focusedCell as NWLTextCell;
			NWLSTSnippetCell snippetCell = textCell as NWLSTSnippetCell;
			if (snippetCell != null && snippetCell.STSnippetControl != null)
			{
				((IEditorView)snippetCell.STSnippetControl.Editor).GetSelection(out nPosition, out nLength);
				return;
			}
			if (textCell != null)
			{
				nLength = textCell.SelectionLength;
				// A selection start of -1 (none) becomes offset 0.
				short offset = textCell.SelectionStart != -1 ? (short)textCell.SelectionStart : (short)0;
				nPosition = PositionHelper.CombinePosition(cellPosition, offset);
				return;
			}
			if (focusedCell is NWLOperandConnectorCell || focusedCell is NWLBoxCell)
			{
				// _curSel is built from the current selection arguments and the implementation
				// object, and kept for later calls.
				if (_curSel == null)
				{
					string[] args = GetSelectionAsArgument(new LList<string>(), false);
					INWLImplementationObject impl = GetImplementationObject(false);
					if (impl != null)
					{
						_curSel = new NWLCurrentSelection(args, 0, impl, false);
					}
				}
				if (_curSel != null)
				{
					long itemId;
					long subId;
					// The tag is split into item and sub ids, and the item is looked up in the
					// current network. An operand's length is its expression length; a box's
					// length is its type name length.
					NWLElementPosition.Split(cellPosition, out itemId, out subId);
					INWLItem item = _curSel.CurrentNetwork?.GetItemById(itemId);
					IOperand operand = item as IOperand;
					IBoxTreeBox box = item as IBoxTreeBox;
					if (operand != null)
					{
						nLength = operand.OperandExpr.Length;
					}
					else if (box != null)
					{
						nLength = box.BoxType.Length;
					}
				}
			}
			// Reached for box, connector and other long-tagged cells, all with offset 0.
			nPosition = PositionHelper.CombinePosition(cellPosition, (short)0);
		}

		/// <summary>
		/// fills the argument list with the network, the focused element and the selected cells and returns it as array
		/// </summary>
		internal string[] GetSelectionAsArgument(LList<string> arguments, bool bReplaceCell = false)
		{
			// With no focused cell, the first two entries are "-1" and "-1,None".
			long networkId = -1L;
			long elementId = -1L;
			GfxCell topLevelCell = null;
			Pos position = Pos.None;
			GfxCell focusedCell = _gfxEdControl.FocusedCell;
			if (focusedCell != null)
			{
				NWLNavigationConnectorCell navigationCell = focusedCell as NWLNavigationConnectorCell;
				NWLBoxConnectorCell boxConnectorCell = focusedCell as NWLBoxConnectorCell;
				// A navigation connector supplies its own position. With bReplaceCell, focus moves
				// to its main cell, so the element id comes from that cell.
				if (navigationCell != null)
				{
					position = navigationCell.Position;
					if (bReplaceCell)
					{
						focusedCell = navigationCell.MainCell;
					}
				}
				else if (boxConnectorCell != null && !boxConnectorCell.Input)
				{
					position = Pos.Right;
				}
				else if (arguments.Count == 5 || arguments.Count == 6)
				{
					if (arguments[3] == "eneno")
					{
						position = Common.ToPosition(arguments[4]);
					}
				}
				topLevelCell = focusedCell.TopLevelParent;
				// The top-level network cell is expected to carry a long tag.
				networkId = (long)topLevelCell.Tag;
				if (focusedCell.Tag is long)
				{
					elementId = (long)focusedCell.Tag;
				}
				else if (focusedCell.Tag is string)
				{
					string tag = (string)focusedCell.Tag;
					elementId = long.Parse(tag.Substring(1, tag.Length - 1));
				}
				// If the tag gives no id, the cell's own item id is used.
				if (elementId == -1L)
				{
					AbstractNWLCell nwlCell = focusedCell as AbstractNWLCell;
					if (nwlCell != null)
					{
						elementId = nwlCell.GetItemId;
					}
				}
			}
			arguments.Add(networkId.ToString());
			arguments.Add(elementId.ToString() + "," + position.ToString());

			StringBuilder selectedNetworks = new StringBuilder();
			// Tags of the selected top-level cells are joined with trailing spaces.
			foreach (GfxCell cell in _gfxEdControl.Cells)
			{
				if (cell.Selected)
				{
					selectedNetworks.Append(((long)cell.Tag).ToString());
					selectedNetworks.Append(" ");
				}
			}
			arguments.Add(selectedNetworks.ToString());

			StringBuilder selectedElements = new StringBuilder();
			foreach (GfxCell cell in _gfxEdControl.SelectedCells)
			{
				// Unselectable text cells, the network cell itself, cells in other networks and
				// untagged cells are skipped. Each remaining cell adds "id,position " to the list.
				if (!(cell is NWLUnselectableTextCell) && cell != topLevelCell && cell.TopLevelParent == topLevelCell && cell.Tag != null)
				{
					Pos cellPosition = Pos.None;
					NWLNavigationConnectorCell navigationCell = cell as NWLNavigationConnectorCell;
					NWLBoxConnectorCell boxConnectorCell = cell as NWLBoxConnectorCell;
					if (navigationCell != null)
					{
						cellPosition = navigationCell.Position;
					}
					else if (boxConnectorCell != null && !boxConnectorCell.Input)
					{
						cellPosition = Pos.Right;
					}
					if (cell.Tag is long)
					{
						selectedElements.Append(((long)cell.Tag).ToString() + "," + cellPosition.ToString() + " ");
					}
					else if (cell.Tag is string)
					{
						string tag = (string)cell.Tag;
						selectedElements.Append(tag.Substring(1, tag.Length - 1) + "," + cellPosition.ToString() + " ");
					}
				}
			}
			arguments.Add(selectedElements.ToString());
			return arguments.ToArray();
		}

		#endregion Methods
	}
}
