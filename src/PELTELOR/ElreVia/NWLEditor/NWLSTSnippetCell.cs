/*
 * Hosts an embedded structured-text snippet editor for a box inside the network editor, and
 * follows two paths. In edit mode, BeginEdit backs up the text and places a freshly built snippet
 * control over the cell. EndEdit removes the control, then either restores the backup on cancel or
 * copies the edited content into the cell text. In online mode, when an instance path is set, a
 * plus or minus icon toggles an expanded control that shows the online state. InitSnippetControl
 * builds and disposes the shared control, and handlers for commands, focus, keys and text changes
 * drive the transitions between the states.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.OnlineUI;

using PELTELOR.ElreVia.BasicNWLEditor;

using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.NWLEditor.EditorCommon;


namespace PELTELOR.ElreVia.NWLEditor
{
    internal class NWLSTSnippetCell : NWLTextCell, IDisposable
    {
        public NWLSTSnippetCell(Guid guidObject, ISTImplementationObject implObj, IUniqueIdGenerator idGenerator)
            : base()
        {
            _guidObject = guidObject;

            _alignment = StringAlignment.Near;
            _implObj = implObj;

            _bIgnoreStringFormat = true;
            // With DEBUG defined at the top of this file, Debug.Assert is compiled in here
            // regardless of the build configuration.
            Debug.Assert(idGenerator != null);
            _idGenerator = idGenerator;

            _controlState = STSnippetControlState.None;
        }


        internal event EventHandler<STSnippeltControlEventArgs> SnippetControlCreated;
        protected virtual void OnSnippetControlCreated(STSnippetControl control)
        {
            // The delegate is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot null it.
            EventHandler<STSnippeltControlEventArgs> handler = SnippetControlCreated;
            if (handler != null)
                handler(this, new STSnippeltControlEventArgs(control));
        }

        private void InitSnippetControl(bool bIncludeEvents)
        {
            // While editing, a live control is reused. This is how ToggleSnippetControl keeps the
            // control it already has, because it sets edit mode before InitWithOnlineState.
            if (this.IsInEditMode && _stSnippetControl != null && !_stSnippetControl.IsDisposed)
                return;

            if (_stSnippetControl != null)
            {
                _stSnippetControl.TextChanged -= OnStSnippetControlTextChanged;
                _stSnippetControl.KeyDown -= OnStSnippetControlKeyDown;

                _stSnippetControl.Dispose();
                _stSnippetControl = null;
            }

            bool bLocalizationActive = false;
            if (this.Control.Parent is NWLEditor)
                bLocalizationActive = (this.Control.Parent as NWLEditor).Adapter.IsLocalizationActive;
            _stSnippetControl = new STSnippetControl(_guidObject, _implObj, _idGenerator, bLocalizationActive);
            // Resetting to -1 makes the next content change record a baseline line count instead
            // of pushing the language model.
            _nCurrentControlLineCount = -1;

            // BeginEdit passes true. GetLineByPosition and InitWithOnlineState pass false, so
            // their controls raise no edit events into this cell.
            if (bIncludeEvents)
            {
                _stSnippetControl.TextChanged += OnStSnippetControlTextChanged;
                _stSnippetControl.KeyDown += OnStSnippetControlKeyDown;
            }
        }

        /// <summary>
        /// Releases the snippet editor control; its handlers are detached first, as in InitSnippetControl.
        /// </summary>
        public void Dispose()
        {
            if (_stSnippetControl != null)
            {
                _stSnippetControl.TextChanged -= OnStSnippetControlTextChanged;
                _stSnippetControl.KeyDown -= OnStSnippetControlKeyDown;
                _stSnippetControl.Dispose();
                _stSnippetControl = null;
            }
        }
        // location is sensitive, knows about cell lcoations, HostEditorGfx
        private Rectangle PlusMinusBounds
        {
            get
            {
                Point pCanvas = AbsoluteBounds.Location;
                // The icon is a 9 by 9 square placed 13 pixels left of the cell's top-left corner.
                // For example, a cell at (100, 40) gives (87, 40, 9, 9).
                Rectangle rect = new Rectangle(pCanvas.X - 13, pCanvas.Y, 9, 9);
                return rect;
            }
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);

            // The icon exists only in online mode, and clearing it outside that mode also disables
            // the mouse toggle in OnControlMouseDown.
            if (_onlineState.InstancePath != null)
            {
                if (_controlState == STSnippetControlState.Collapsed || _controlState == STSnippetControlState.None)
                    _icon = Icons.Plus;
                else if (_controlState == STSnippetControlState.Expanded)
                    _icon = Icons.Minus;

                Rectangle rect = this.PlusMinusBounds;

                if (_icon != null)
                    e.Graphics.DrawIcon(_icon, rect.Left + (rect.Width - 9) / 2, rect.Top + (rect.Height - 9) / 2);
            }
            else
                _icon = null;

        }


        private void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            if (_stSnippetControl != null)
            {
                // Only reacts when the editor in front is this snippet's project and object.
                if (_stSnippetControl.Editor.ProjectHandle == APEnvironment.Engine.Frame.EditorViewInFront.Editor.ProjectHandle
                && _stSnippetControl.Editor.ObjectGuid == APEnvironment.Engine.Frame.EditorViewInFront.Editor.ObjectGuid)
                {
                    if (e.CommandGuid == GUID_AUTODECLARECOMMAND)
                    {
                        (this.Control.Parent as NWLEditor).State.DuringAutoDeclare = false;
                        // Re-hooks the focus handler that OnCommandExecuting removed, so the focus
                        // moves during auto-declare do not end the edit.
                        this.Control.FocusChanged += OnControlFocusChanged;
                    }
                }
            }
        }

        private void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
        {
            if (_stSnippetControl != null)
            {
                if (_stSnippetControl.Editor.ProjectHandle == APEnvironment.Engine.Frame.EditorViewInFront.Editor.ProjectHandle
                    && _stSnippetControl.Editor.ObjectGuid == APEnvironment.Engine.Frame.EditorViewInFront.Editor.ObjectGuid)
                {
                    if (e.CommandGuid == GUID_AUTODECLARECOMMAND)
                    {
                        // The language model is pushed before auto-declare runs, and the focus
                        // handler is detached for the duration of the command.
                        this.PutLanguageModel();
                        (this.Control.Parent as NWLEditor).State.DuringAutoDeclare = true;
                        this.Control.FocusChanged -= OnControlFocusChanged;
                    }
                    else if (e.CommandGuid == GUID_LOGINACTIVEAPP_COMMAND || e.CommandGuid == GUID_GENERATECODE_COMMAND)
                    {
                        // write changes in language model before sending the project to the device
                        this.EndEdit(false);
                    }
                }
            }
        }
        private void OnControlMouseDown(object sender, MouseEventArgs e)
        {
            if (_icon != null)
            {
                // The canvas bounds are converted to control coordinates because the mouse
                // location arrives in control coordinates.
                if (this.Control.RectangleToControl(this.PlusMinusBounds).Contains(e.Location))
                {
                    this.ToggleSnippetControl(true);
                }
            }

        }

        internal void ToggleSnippetControl()
        {
            this.ToggleSnippetControl(false);
        }

        private void ToggleSnippetControl(bool bByUser)
        {
            // The user flag is sticky: once set, it stays true until the control is collapsed.
            if (!_bToggledByUser)
                _bToggledByUser = bByUser;
            if (_controlState != STSnippetControlState.Expanded)
            {
                // Expanding registers the cell with the adapter, enters edit mode, and then lets
                // InitWithOnlineState configure the control.
                _controlState = STSnippetControlState.Expanded;
                (this.Control.Parent as NWLEditor).Adapter.RegisterSTCell(this);
                this.IsInEditMode = true;
                this.InitWithOnlineState();
                if (_stSnippetControl != null)
                {
                    _stSnippetControl.Visible = true;
                }
            }
            else
            {
                _controlState = STSnippetControlState.Collapsed;
                _bToggledByUser = false;
                if (_stSnippetControl != null)
                {
                    _stSnippetControl.Visible = false;
                }
                this.IsInEditMode = false;
            }
        }

        internal STSnippetControlState SnippetControlState
        {
            get
            {
                return _controlState;
            }
        }

        internal bool ToggledByUser
        {
            get
            {
                return _bToggledByUser;
            }
        }

        public override void GetLineByPosition(long nPosition, out int nLine, out int nLineStartOffset)
        {
            nLineStartOffset = -1;

            // This can rebuild the control when not editing. The line is found by its id; nLine
            // stays -1 when no line matches, and the offset is set only for lines that start with
            // a tab.
            this.InitSnippetControl(false);

            nLine = _implObj.TextDocument.FindLineById(nPosition);

            if (nLine > -1 && _implObj.TextDocument.GetLineText(nLine).StartsWith("\t"))
            {
                nLineStartOffset = _implObj.TextDocument.GetLineStartOffset(nLine);
            }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                return new Rectangle(0, 0, this.Width, this.Height);
            }
        }

        internal STSnippetControl STSnippetControl
        {
            get
            {
                return _stSnippetControl;
            }
        }

        /// <summary>
        /// Shows the snippet editor control over the cell; EndEdit hands its text on as the cell text.
        /// </summary>
        public override bool BeginEdit()
        {
            // Returns the current state without changes when already editing, not editable, or
            // without a host control.
            if (this.IsInEditMode || !this.Editable || this.Control == null)
                return this.IsInEditMode;
            _stTextBackup = _implObj.TextDocument.Text;
            this.InitSnippetControl(true);
            this.IsInEditMode = true;
            _contentChanged = false;
            ((Control)this.Control).Controls.Add(_stSnippetControl);
            // The control is at least as wide as the cell is on screen.
            _stSnippetControl.Width = Math.Max(_stSnippetControl.Width, this.Control.RectangleToControl(this.AbsoluteBounds).Width);
            Point p = this.GetLocation(this.AbsoluteBounds);
            // The auto-scroll position moves the control along with the scrolled canvas.
            p.Offset(this.Control.AutoScrollPosition);
            _stSnippetControl.Location = p;
            _stSnippetControl.Focus();
            this.Control.FocusChanged += OnControlFocusChanged;
            return true;
        }

        public override bool EndEdit(bool bCancel)
        {
            // Outside this cell's own edit session, the base behaviour applies.
            if (!this.IsInEditMode || _stTextBackup == null || _stSnippetControl == null)
                return base.EndEdit(bCancel);
            this.Control.FocusChanged -= OnControlFocusChanged;
            ((Control)this.Control).Controls.Remove(_stSnippetControl);
            this.IsInEditMode = false;
            // The content is read before a cancel restores the backup text.
            string stText = _stSnippetControl.STContent;
            if (bCancel)
                _implObj.TextDocument.Text = _stTextBackup;
            _stTextBackup = null;
            // On commit, the text is replaced only when a content-changed event was seen, so an
            // unchanged edit leaves Text alone.
            if (!bCancel && _contentChanged)
                this.Text = stText;
            return true;
        }

        public override bool BeginEdit(int nSelectionStart, int nSelectionLength)
        {
            // This overload only selects the cell and does not open the snippet editor.
            this.Selected = true;
            return true;
        }

        private Point GetLocation(Rectangle boundsCell)
        {

            Point p = boundsCell.Location.Scale(this.Control.ZoomFactor);

            // The clip area runs from the origin to the bottom-right of the host's last cell and
            // is scaled by the zoom factor.
            Rectangle boundsLastCell = this.Control.Cells[this.Control.Cells.Count - 1].AbsoluteBounds;
            Rectangle clipBounds = new Rectangle(0, 0, boundsLastCell.Right, boundsLastCell.Bottom);
            clipBounds = clipBounds.Scale(this.Control.ZoomFactor);

            Rectangle rectSTSnippetControl = new Rectangle(p, _stSnippetControl.Size);
            int nOffset = 0;
            if (!clipBounds.Contains(rectSTSnippetControl))
                nOffset = clipBounds.Bottom - rectSTSnippetControl.Bottom;

            // The upward shift applies only if the top would stay below zero, so the control never
            // moves above the canvas top.
            if (nOffset < 0 && p.Y + nOffset > 0)
                p.Offset(0, nOffset);
            Rectangle visibleRect = this.Control.RectangleToCanvas(this.Control.ClientRectangle).Scale(this.Control.ZoomFactor);
            if (!visibleRect.Contains(p))
                p.Offset(0, visibleRect.Y - (int)(boundsCell.Y * this.Control.ZoomFactor) + 10);

            return p;
        }

        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            if (_stSnippetControl != null)
            {
                if (e.ProjectHandle == _stSnippetControl.Editor.ProjectHandle
                    && e.ObjectGuid == _stSnippetControl.Editor.ObjectGuid)
                {
                    // Changes made while editing do not reload the control under the user.
                    if (this.IsInEditMode)
                        return;

                    INWLImplementationObject nwlImplObj = (this.Control.Parent as NWLEditor).GetImplementationObject(false);
                    NWLBoxCell boxCell = this.Parent as NWLBoxCell;
                    if (boxCell != null)
                    {
                        long boxId = boxCell.GetItemId;
                        INWLItem nwlItem = Common.FindItem(nwlImplObj, boxId);

                        // The snippet is refreshed only when the parent is a box cell and its item
                        // carries an ST snippet.
                        if (nwlItem is IBoxTreeBox7)
                        {
                            if ((nwlItem as IBoxTreeBox7).STSnippet != null)
                            {
                                _implObj = (nwlItem as IBoxTreeBox7).STSnippet.Snippet;
                                _stSnippetControl.UpdateImplementation(_implObj);
                            }
                        }
                    }
                }
            }
        }

        #region Auxiliaries for EtherCAT diagnosis addition

        public void SetOnlineStateToEditor(OnlineState onlineState)
        {
            // A non-null instance path turns on the plus or minus icon and the online control.
            _onlineState = onlineState;
        }

        public void SubscribeToMouseDownEvent()
        {
            // Subscribe and unsubscribe must be paired. Delegates created for the same target and
            // method compare equal, so the removal below finds this handler.
            this.Control.MouseDown += new MouseEventHandler(this.OnControlMouseDown);
        }

        public void UnsubscribeFromMouseDownEvent()
        {
            this.Control.MouseDown -= new MouseEventHandler(this.OnControlMouseDown);
        }
        #endregion

        private void InitWithOnlineState()
        {
            // Comment cells never get an online control.
            if (_onlineState.InstancePath != null && this.Attrs != Attr.Comment)
            {
                InitSnippetControl(false);

                _stSnippetControl.Location = base.Control.RectangleToControl(base.AbsoluteBounds).Location;
                // The height is the cell's preferred height plus room for two horizontal scroll
                // bars.
                _stSnippetControl.Size = new System.Drawing.Size(this._stSnippetControl.PreferredSize.Width, this.PreferredSize.Height + 2 * SystemInformation.HorizontalScrollBarHeight);

                _stSnippetControl.AutoScroll = false;
                _stSnippetControl.Select();
                _stSnippetControl.Focus();
                // The control is shown only when the user toggled it; otherwise it is created but
                // stays hidden and the state becomes Collapsed.
                _stSnippetControl.Visible = _bToggledByUser;
                if (_stSnippetControl.Editor is IIECTextEditor7)
                {
                    (_stSnippetControl.Editor as IIECTextEditor7).DisableImplicitReturn();
                }
                if (_stSnippetControl.Editor is IHasOnlineMode)
                {
                    // Our online state is applied only when the editor has no instance path yet.
                    if ((_stSnippetControl.Editor as IHasOnlineMode).OnlineState.InstancePath == null) // no online mode is active
                        _stSnippetControl.SetOnlineState(_onlineState);
                }
                _controlState = _bToggledByUser ? STSnippetControlState.Expanded : STSnippetControlState.Collapsed;
                OnSnippetControlCreated(_stSnippetControl);
            }
        }

        void OnStSnippetControlKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl alone with Enter commits, so Ctrl+Shift+Enter does not, while Escape
            // cancels.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Return)
                this.EndEdit(false);
            else if (e.KeyCode == Keys.Escape)
                this.EndEdit(true);

        }

        private void OnStSnippetControlTextChanged(object sender, EventArgs e)
        {
            if (_stSnippetControl != null)
            {
                // Make sure, that the contol is wide enough
                Size szPreferred = this.PreferredSize;
                // Widens the control to the cell's preferred width so the content is not cut off.
                if (szPreferred.Width > _stSnippetControl.Width)
                    _stSnippetControl.Width = szPreferred.Width;

                if (this.IsContentChangedEventArgsByReflection(e))
                {
                    _contentChanged = true;
                    // The first change only records the baseline. Later changes push the language
                    // model when the line count moves, for example from 3 lines to 4, after which
                    // 4 becomes the new baseline.
                    if (_nCurrentControlLineCount < 0)
                    {
                        _nCurrentControlLineCount = this._implObj.TextDocument.LineCount;
                        return;
                    }
                    else if (_nCurrentControlLineCount > -1 && _nCurrentControlLineCount != this._implObj.TextDocument.LineCount)
                    {
                        PutLanguageModel();
                        _nCurrentControlLineCount = this._implObj.TextDocument.LineCount;
                    }

                }
            }
        }

        private bool IsContentChangedEventArgsByReflection(EventArgs e)
        {
            // workaround if the controls type comes from a different version
            if (e is ContentChangedEventArgs)
                return true;
            if (e?.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.ContentChangedEventArgs")
                return true;
            return false;
        }

        private void PutLanguageModel()
        {
            // The object is fetched before the null check, and any failure in pushing the language
            // model is swallowed.
            IMetaObject metaObj = APEnvironment.ObjectMgr.GetObjectToRead(this._stSnippetControl.Editor.ProjectHandle, _stSnippetControl.Editor.ObjectGuid);
            try
            {
                if (_stSnippetControl != null)
                {
                    APEnvironment.LanguageModelMgr.PutLanguageModel(metaObj.Object as ILanguageModelProvider, false);
                }
            }
            catch
            {
            }
        }


        public override Size PreferredSize
        {
            get
            {
                if (_stSnippetControl != null)
                {
                    Graphics graphics = _stSnippetControl.CreateGraphics();
                    // The content is measured with the cell's font up to a width of 32767. Without
                    // a control the size is Size.Empty.
                    SizeF sz = graphics.MeasureString(_stSnippetControl.STContent, this.Font, 32767, _format);

                    // add space for parenthesis
                    sz.Width += 10;
                    return sz.ToSize();
                }
                return Size.Empty;
            }
        }

        private void OnControlFocusChanged(object sender, EventArgs e)
        {
            // The handler is one-shot: it detaches itself and then commits the edit if the cell
            // has lost focus.
            this.Control.FocusChanged -= OnControlFocusChanged;
            if (!this.Focused)
                this.EndEdit(false);
        }

        public override bool CanBeginDrag(Point p)
        {
            // Snippet cells never start a drag.
            return false;
        }

        private static readonly Guid GUID_AUTODECLARECOMMAND = new Guid("{A0D49995-418D-4935-BF03-7803E7D1EC06}");
        private static readonly Guid GUID_GENERATECODE_COMMAND = new Guid("{095eb048-7e69-4a49-8c7c-3b3efb494bc5}");
        private static readonly Guid GUID_LOGINACTIVEAPP_COMMAND = new Guid("{c7a2dcea-d175-45b1-a85b-4d589bcdbcbe}");
        private STSnippetControl _stSnippetControl;

        public STObject.ISTImplementationObject STImplementationObject
        {
            get { return _implObj; }
            set { _implObj = value; }
        }

        private Guid _guidObject;
        private ISTImplementationObject _implObj;
        private ISTImplementationObject _impObjBackup;
        private string _stTextBackup;
        private STSnippetControlState _controlState;
        private bool _bToggledByUser;
        private Icon _icon;
        private bool _contentChanged;
        private IUniqueIdGenerator _idGenerator;
        protected override IList<long> AssociatedPositions
        {
            get
            {
                // Without an implementation object the cell reports no associated positions.
                if (_implObj == null)
                {
                    return null;
                }

                return Common.CellAffectedPositions(this);
            }
        }
        private OnlineState _onlineState;
        /// <summary>
        /// -1 means no baseline line count has been recorded yet for the current control.
        /// </summary>
        private int _nCurrentControlLineCount = -1;

    }
}
