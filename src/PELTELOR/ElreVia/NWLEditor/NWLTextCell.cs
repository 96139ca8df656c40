/*
 * Shows one text cell of a network editor and lets the user edit it in place. Painting draws the
 * background, change markers and text, the text either plain or split into syntax-coloured chunks.
 * It also draws drop targets, focus and page-break labels. BeginEdit lays a panel over the cell
 * with a single-line IEC editor or a multiline TextBox, plus an optional input-assistant button.
 * Key, focus and user-input callbacks all end the session through EndEdit, which removes the
 * panel, raises the after-edit event and writes the edited text back into the cell. Drag and drop,
 * IntelliSense item lists and the link to a monitoring cell are also handled here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;

using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;

using Common = PELTELOR.ElreVia.NWLEditor.Common;
using System.Linq;
using System.Globalization;
using PELTELOR.ElreVia.Utilities;
using _ = PELTELOR.ElreVia.Core.Localization.Localizer;
using PELTELOR.ElreVia.Core.Object;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Standard Text cell
    /// </summary>
    class NWLTextCell : AbstractNWLTextCell, INWLDragCell, INWLDropCell, IHasRelatedCell, IHasRelatedMonitoringCell
    {
        /// <summary>
        /// Exists only while an edit session is open; it holds the edit control and optional
        /// button, and EndEdit disposes it and sets it back to null.
        /// </summary>
        private Panel _panel;
        /// <summary>
        /// Single-line editor used when _bMultiLine is false; created in BeginEdit and disposed in
        /// EndEdit.
        /// </summary>
        private ISingleLineIECTextEditor2 _editor;
        /// <summary>
        /// Supplies the input-assistant settings, categories, project handle and object guid; may
        /// be null, in which case no assistant button or IntelliSense is set up.
        /// </summary>
        private TextCellContext _context;
        /// <summary>
        /// Input-assistant button; it is disposed and recreated on every BeginEdit, so handlers
        /// from an earlier session never pile up.
        /// </summary>
        private Button _button;

        /// <summary>
        /// Chooses between the multiline TextBox and the single-line editor the next time BeginEdit
        /// runs.
        /// </summary>
        protected bool _bMultiLine = false;
        protected TextBox _textEditor = null;
        /// <summary>
        /// Whichever edit control is active (the TextBox or the single-line editor's control);
        /// ResizeEditControl and the focus handlers work through it.
        /// </summary>
        private Control _control;
        /// <summary>
        /// Height of one text line, taken at BeginEdit from the cell height divided by its line
        /// count; ResizeEditControl uses it to grow multiline editors.
        /// </summary>
        private int _iHeight;
        private bool _bIsILLine = false;
        /// <summary>
        /// Shared format: centred both ways, no wrapping, no clipping and no hotkey underlines;
        /// used by PreferredSize and by per-chunk drawing.
        /// </summary>
        private static readonly StringFormat s_stringFormat;
        private static readonly string ST_BUTTONTEXT;
        public string FormattedText { get; set; }

        // static ctor
        static NWLTextCell()
        {
            // Caption of the input-assistant button; its measured width also sets the button's
            // square size.
            ST_BUTTONTEXT = Char.ToString('…');

            // create a format description for this cell
            s_stringFormat = new StringFormat(StringFormat.GenericDefault);
            s_stringFormat.Alignment = StringAlignment.Center;
            s_stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            s_stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            s_stringFormat.LineAlignment = StringAlignment.Center;
            s_stringFormat.Trimming = StringTrimming.None;
        }

        /// <summary>
        /// Labels drawn below the cell at the end of each paint; entries are only ever added.
        /// </summary>
        private LList<PageBreakLabel> _pageBreakLabels = new LList<PageBreakLabel>();

        /// <summary>
        /// Constructor
        /// </summary>
        public NWLTextCell()
        {
        }

        /// <summary>
        /// Passes the graphic attributes through to the base cell.
        /// </summary>
        public NWLTextCell(GfxCellAttributes attributes)
            : base(attributes)
        {
        }

        public void AddPageBreakLabel(PageBreakLabel pBL)
        {
            _pageBreakLabels.Add(pBL);
        }

        /// <summary>
        /// Content is currently edited
        /// </summary>
        public bool IsInEditMode
        {
            get;
            protected set;
        }

        /// <summary>
        /// Should be called before BeginEdit, because BeginEdit reads the context to decide on the
        /// assistant button and IntelliSense.
        /// </summary>
        public void SetContext(TextCellContext context)
        {
            _context = context;
        } // SetContext


        public override void GetLineByPosition(long nPosition, out int nLine, out int nLineStartOffset)
        {
            nLine = 0;
            nLineStartOffset = -1;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // The base click has already run, so only a click on a cell that is already selected
            // opens the editor; the first click just selects.
            if (this.Selected)
                BeginEdit();
        } // OnClick


        /// <summary>
        /// Local coordinates: the origin is always (0,0) with the cell's size, unlike
        /// AbsoluteBounds.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get { return new Rectangle(Point.Empty, this.Size); }
        }

        public override bool UserCanSelect
        {
            get { return true; }
        }

        public override Size PreferredSize
        {
            get
            {
                // Without a host control there are no Graphics to measure with, so the current
                // Size is returned unchanged.
                GfxEdControl myControl = this.Control;

                if (myControl != null)
                {
                    using (Graphics g = myControl.CreateGraphics())
                    {
                        // Measured with the shared no-wrap format, so multi-word text stays on one
                        // line; 5 px are then added for margins, e.g. a 40 px text gives 45 px.
                        SizeF measuredSize = g.MeasureString(this.Text, this.Font, -1, s_stringFormat);
                        Size preferredSize = measuredSize.ToSize();
                        // add space for left/right margin + appropriate offsets
                        int widthForAppropriateOffsets = 5;
                        preferredSize.Width += widthForAppropriateOffsets;
                        return preferredSize;
                    }
                }
                return Size;
            }
        }

        /// <summary>
        /// Same width rule as PreferredSize, but it measures with the caller's Graphics and the
        /// default format; a null Graphics throws.
        /// </summary>
        public override Size GetPreferredSize(Graphics measurementGraphics)
        {
            if (measurementGraphics == null)
                throw new ArgumentNullException("measurementGraphics");

            Size preferredSize = measurementGraphics.MeasureString(this.Text, this.Font).ToSize();
            // add space for left/right margin + appropriate offsets
            int widthForAppropriateOffsets = 5;
            preferredSize.Width += widthForAppropriateOffsets;

            return preferredSize;
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            // Null text paints as empty, so the later Any and DrawString calls never see null.
            string st = Text ?? string.Empty;
            // A cell whose background is the safety red counts as a jump cell; its text turns red
            // while hovered.
            bool IsJumpCell = BackColor == CommonDefinitions.SafetyRed;
            Color drawColor = this.ForeColor;
            // Selected cells get a fixed light pink background instead of their own BackColor.
            Color bkColor = Selected ? Color.FromArgb(247, 226, 234) : this.BackColor;
            // The highlight outline is drawn first, so the background fill below paints over it
            // inside AbsoluteBounds.
            if (!Focused && _bHighlight)
                e.Graphics.DrawRectangle(PaintObjects.GetAnyPen(Color.Lavender, 1), this.AbsoluteBounds);


            // InitFormat is expected to prepare _format, which the chunk and plain text branches
            // use.
            InitFormat();

            Brush brush_text = PaintObjects.GetBrush(drawColor);
            // IsJumpCell is a special instance 
            if (((Control)this.Control).Parent is NWLEditor && ((NWLEditor)((Control)this.Control).Parent).CellUnderMouse == this)
            {
                // Hover wins over selection: the background is replaced with light grey when the
                // parent editor reports this cell under the mouse.
                bkColor = Color.LightGray;
                if (IsJumpCell)
                    brush_text = PaintObjects.GetBrush(Color.Red);
            }

            // The background is filled before anything else, so borders, drop markers and text
            // stay on top of it.
            e.Graphics.FillRectangle(PaintObjects.GetBrush(bkColor), this.AbsoluteBounds);

            // The cell is assumed to sit inside a network cell; the drop object and point kept
            // there decide whether drop markers are painted.
            NWLNetworkCell currentnwlNetwork = this.TopLevelParent as NWLNetworkCell;
            Debug.Assert(currentnwlNetwork != null);
            if (currentnwlNetwork.DropObject != null)
                PaintDropPositions(e, currentnwlNetwork.DropObject, currentnwlNetwork.DropPoint);


            Rectangle rc = AbsoluteBounds;

            // Only one of three borders is drawn: changed beats inserted, and the dark yellow
            // border is drawn only for the standard yellow safety background.
            if (Changed)
            {
                Pen ThickPen = PaintObjects.GetThickPen(NWLOptions.Changed);
                e.Graphics.DrawRectangle(ThickPen, rc);
            }
            else if (Inserted)
            {
                Pen ThickPen = PaintObjects.GetThickPen(NWLOptions.Inserted);
                e.Graphics.DrawRectangle(ThickPen, rc);
            }
            else if (this.BackColor == CommonDefinitions.SafetyStandardYellow)
                ControlPaint.DrawBorder(e.Graphics, AbsoluteBounds, CommonDefinitions.SafetyDarkYellow, ButtonBorderStyle.Solid);

            // Text with any Unicode OtherLetter character (such as CJK ideographs) is drawn in one
            // plain call, because chunk measuring is skipped for it.
            bool hasChinesECharacters = st.Any(ch => { return char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter; });

            // Three text modes follow: plain drawing into the rectangle, syntax-coloured chunks
            // for operands, and otherwise FormattedText (when set) with _format.
            if ((_bIgnoreStringFormat) || hasChinesECharacters)
            {
                //Apply Own Format for Labels, IgnoreStringFormat because of more than one Keyword with different Colors
                e.Graphics.DrawString(st, this.Font, brush_text, rc);
            }
            else if (this.Attrs == Attr.Operand && Chunks != null && Chunks.Count < 32)
            {
                // Apply custom painting for Operands, their contain syntax-colored parts - Draw chunk and chunk according syntax highlighting
                LList<CharacterRange> charRanges = new LList<CharacterRange>();
                // GDI+ accepts at most 32 measurable character ranges, which is why the branch
                // needs fewer than 32 chunks.
                int idx = 0;
                // Ranges are running offsets over the chunk lengths; chunks "x", ":=", "5" give
                // (0,1), (1,2) and (3,1).
                foreach (NWLSynChunk synChunk in Chunks)
                {
                    CharacterRange charRange = new CharacterRange(idx, synChunk.Text.Length);
                    idx += synChunk.Text.Length;
                    charRanges.Add(charRange);
                }
                // All ranges are measured in one MeasureCharacterRanges call, which returns one
                // region per range in the same order.
                _format.SetMeasurableCharacterRanges(charRanges.ToArray());
                RectangleF displayRect = rc;
                Region[] regions = e.Graphics.MeasureCharacterRanges(st, this.Font, displayRect, _format);

                int regionIndex = 0;
                foreach (NWLSynChunk synChunk in Chunks)
                {
                    // Each chunk id picks a theme colour and unknown ids fall back to black;
                    // chunks are drawn one at a time, so each keeps its own colour.
                    switch (synChunk.Id)
                    {
                        case 10:
                            drawColor = ThemeHelper.DefaultBooleanForegroundColor;
                            break;
                        case 11:
                            drawColor = ThemeHelper.DefaultDateForegroundColor;
                            break;
                        case 12:
                            drawColor = ThemeHelper.DefaultDateAndTimeForegroundColor;
                            break;
                        case 13:
                            drawColor = ThemeHelper.DefaultDurationForegroundColor;
                            break;
                        case 14:
                            drawColor = ThemeHelper.DefaultTimeOfDayForegroundColor;
                            break;
                        case 15:
                            drawColor = ThemeHelper.DefaultDoubleByteStringForegroundColor;
                            break;
                        case 16:
                            drawColor = ThemeHelper.DefaultSingleByteStringForegroundColor;
                            break;
                        case 17:
                            drawColor = ThemeHelper.DefaultIntegerForegroundColor;
                            break;
                        case 18:
                            drawColor = ThemeHelper.DefaultRealForegroundColor;
                            break;
                        case 19:
                            drawColor = ThemeHelper.DefaultCommentForegroundColor;
                            break;
                        case 25:
                            drawColor = ThemeHelper.DefaultDocCommentForegroundColor;
                            break;
                        case 20:
                            drawColor = ThemeHelper.DefaultPragmaForegroundColor;
                            break;
                        case 26:
                            drawColor = ThemeHelper.DefaultRegionPragmaForegroundColor;
                            break;
                        case 21:
                            drawColor = ThemeHelper.DefaultDirectVariableForegroundColor;
                            break;
                        case 22:
                            drawColor = ThemeHelper.DefaultIdentifierForegroundColor;
                            break;
                        case 23:
                            drawColor = ThemeHelper.DefaultOperatorForegroundColor;
                            break;
                        case 24:
                            drawColor = ThemeHelper.DefaultKeywordForegroundColor;
                            break;
                        case 100:
                            drawColor = ThemeHelper.DefaultErrorForegroundColor;
                            break;
                        default:
                            drawColor = Color.Black;
                            break;
                    }

                    brush_text = PaintObjects.GetBrush(drawColor);
                    // regionIndex walks the regions alongside the chunks, so chunk n is drawn into
                    // the bounds measured for range n.
                    RectangleF layoutRect = regions[regionIndex].GetBounds(e.Graphics);
                    e.Graphics.DrawString(synChunk.Text, this.Font, brush_text, layoutRect, s_stringFormat);
                    regionIndex++;
                }
            }
            else
            {
                // Ignore synchunk-colors
                e.Graphics.DrawString(this.FormattedText == null ? st : this.FormattedText, this.Font, brush_text, rc, _format);
            }
            
            // Logik for drawing a border around the control used by modified infastructure
            Color drawColor1 = Color.Transparent;
            // Modification-state border: the first set flag wins, in the order added, inserted,
            // deleted, changed, accepted; with no flag nothing is drawn.
            if(_bAdded)
            {
                drawColor1 = this.Adapter.ColorAdded;
            }
            else if (_bInserted)
            {
                drawColor1 = this.Adapter.ColorInserted;
            }
            else if (_bDeleted)
            {
                drawColor1 = this.Adapter.ColorDeleted;
            }
            else if (_bChanged)
            {
                drawColor1 = this.Adapter.ColorChanged;
            }
            else if (_bAccepted)
            {
                drawColor1 = Color.Gold;
            }

            if (drawColor1 != Color.Transparent)
            {
                Rectangle rct = this.AbsoluteBounds;
                // Shrinking by 1 px at top and bottom keeps the thick pen inside the row next to
                // neighbouring cells.
                rct.Inflate(0,-1);
                e.Graphics.DrawRectangle(PaintObjects.GetThickPen(drawColor1), rct);
            }

            // The focus rectangle sits 1 px inside the bounds and uses the current text and
            // background colours for contrast.
            if (Focused)
            {
                Rectangle focusrc = this.AbsoluteBounds;
                focusrc.Inflate(-1, -1);
                ControlPaint.DrawFocusRectangle(e.Graphics, focusrc, drawColor, bkColor);
                if (IsJumpCell)
                    brush_text = PaintObjects.GetBrush(Color.Red);
            }
            DrawMessageIndication(e.Graphics);
            // Each page-break label is drawn at its stored x position along the cell's bottom
            // edge.
            foreach (PageBreakLabel _pbl in _pageBreakLabels)
            {
                Common.DrawPageBreakLabel(e.Graphics, _pbl._stLabel, new Point(_pbl._iPosition, AbsoluteBounds.Top + AbsoluteBounds.Height), _pbl._bLeftToRight);
            }

        } // OnPaintCellLayer

        /// <summary>
        /// Counts lines by CRLF pairs only, with a minimum of 1; null gives 1 and "a\r\nb\r\n"
        /// gives 3. The result is used as a divisor, so it must never be 0.
        /// </summary>
        private int CountLines(string st)
        {
            if (st == null)
                return 1;
            // The next search starts at idx + 1, so each CRLF is counted once.
            int idx = st.IndexOf("\r\n", 0);
            int count = 1;
            while (idx >= 0)
            {
                count++;
                idx = st.IndexOf("\r\n", idx + 1);
            }
            return count;
        } //CountLines

        #region editing logic
        /// <summary>
        /// Opens an inline edit session; returns false when a running edit cannot be closed, the
        /// cell is not editable, a before-edit handler cancels, or there is no host control.
        /// </summary>
        public override bool BeginEdit()
        {
            // Any running session is committed first; if its after-edit handler rejects the text,
            // no new session starts.
            if (!EndEdit(false))
                return false;

            if (Editable)
            {
                CancelEventArgs ceaBeforEdit = new CancelEventArgs();

                OnBeforeEdit(ceaBeforEdit);

                if (ceaBeforEdit.Cancel)
                    return false;

                // Edit mode is set only once the host control exists, so a failed start leaves
                // IsInEditMode unchanged.
                if (this.Control != null)
                {
                    IsInEditMode = true;

                    // The assistant button is shown only when a context exists, input assistance
                    // is on and the help button is not suppressed.
                    bool bDrawInputAssistenceButton =
                        _context != null && _context.bInputAssistant && !_context._bNoHelpButton;

                    if (bDrawInputAssistenceButton && _context is LabelTextCellContext)
                    {
                        // For label contexts with the assistant button, the parent editor saves
                        // itself before the editor opens.
                        NWLEditor nwlEditor = ((Control)this.Control).Parent as NWLEditor;
                        if (nwlEditor != null)
                            nwlEditor.SaveItself(true, false);
                    }

                    //create panel which is exactly at the same position as the text
                    Rectangle controlRc = this.Control.RectangleToControl(this.AbsoluteBounds);
                    // Stores the height of one line, e.g. a 45 px cell with 3 lines gives 15 px,
                    // which ResizeEditControl uses later.
                    _iHeight = this.AbsoluteBounds.Height / CountLines(this.Text);

                    _panel = new Panel();
                    Font font = this.Font;
                    // At a zoom other than 1 the edit font is scaled, e.g. 8 pt at zoom 1.5
                    // becomes 12 pt, so the editor matches the zoomed drawing.
                    if (this.Control.ZoomFactor != 1)
                        font = new Font(this.Font.FontFamily, this.Font.Size * Control.ZoomFactor, this.Font.Style);
                    int iButtonheight;
                    using (Graphics g = Control.CreateGraphics())
                    {
                        // The button is square: ellipsis width plus 10 px padding, scaled when
                        // zoom is below 1. An ellipsis 12 px wide gives 22 px at zoom 1.
                        iButtonheight = (int)g.MeasureString(NWLTextCell.ST_BUTTONTEXT, font).Width + (Control.ZoomFactor < 1 ? (int)(10 * Control.ZoomFactor) : 10);
                    }
                    // The panel is at least as tall as the button, so the button is never clipped
                    // on low rows.
                    int iHeight = Math.Max(controlRc.Height + 1, iButtonheight);

                    // The panel sits 2 px above the cell; with the button it is widened by the
                    // button width plus 6 px (scaled by zoom) to make room.
                    if (bDrawInputAssistenceButton)
                    {
                        _panel.Bounds = new Rectangle(controlRc.X - 0, controlRc.Y - 2,
                            controlRc.Width + iButtonheight + (int)(6 * Control.ZoomFactor), iHeight);
                    }
                    else
                    {
                        _panel.Bounds = new Rectangle(controlRc.X - 0, controlRc.Y - 2, controlRc.Width, iHeight);
                    }

                    // When the panel itself gets focus, it is passed on to the inner edit control.
                    _panel.GotFocus += new EventHandler(OnPanelGotFocus);

                    // Any old button is unhooked and disposed before a new session creates its
                    // own.
                    if (_button != null)
                    {
                        _button.Click -= new EventHandler(OnButtonClick);
                            // for safety, cancel any possibly existing registration.
                        _button.Dispose();
                    }
                    _button = null;


                    //create button, if InputAssist is supported
                    if (bDrawInputAssistenceButton)
                    {
                        _button = new Button();
                        _button.FlatStyle = FlatStyle.Standard;

                        _button.Text = NWLTextCell.ST_BUTTONTEXT;

                        // The button is placed flush with the panel's right edge, next to the
                        // editor.
                        _button.Size = new Size(iButtonheight, iButtonheight);
                        _button.Location = new Point(_panel.Bounds.Width - _button.Size.Width, 0);
                        _button.Font = font;

                        _button.Click += new EventHandler(OnButtonClick);
                    }

                    // The multiline path uses a plain TextBox filling the panel; a transparent
                    // cell background becomes white so the box stays opaque.
                    if (_bMultiLine)
                    {
                        _textEditor = new TextBox();
                        _textEditor.BackColor = BackColor == Color.Transparent ? Color.White : BackColor;
                        _textEditor.Font = font;
                        _textEditor.ForeColor = ForeColor;
                        _textEditor.Multiline = true;
                        _textEditor.BorderStyle = BorderStyle.None;
                        _textEditor.Dock = DockStyle.Fill;
                        if (this.Text == null)
                            _textEditor.Text = "";
                        else
                            _textEditor.Text = this.Text;
                        _control = _textEditor;
                        _textEditor.SelectAll();
                        _textEditor.KeyDown += new KeyEventHandler(this.OnInlineTextBoxKeyDown);
                        _control.TextChanged += new EventHandler(OnTextChanged);
                    }
                    else
                    {
                        // The single-line editor's features are switched on by checking which
                        // interface versions it implements.
                        _editor = APEnvironment.CreateSingleLineIECTextEditor();
                        Debug.Assert(_editor != null);

                        if (_editor is ISingleLineIECTextEditor4)
                        {
                            NWLArgumentFormatter argFormatter = new NWLArgumentFormatter();

                            (_editor as ISingleLineIECTextEditor4).SetInputAssistantArgumentsFormatters(argFormatter, argFormatter, argFormatter, argFormatter, argFormatter);
                        }

                        // IntelliSense options are honoured only by editors that implement the
                        // version-8 interface.
                        if (_editor is ISingleLineIECTextEditor8)
                            (_editor as ISingleLineIECTextEditor8).ConsiderIntelliSenseOptions = true;

                        if (_context != null && _context.bInputAssistant)
                        {
                            _editor.InputAssistantCategories = this._context.InputAssistantCategories;
                        }

                        // With the button, the editor's width leaves room for the button.
                        if (bDrawInputAssistenceButton)
                        {
                            _editor.Bounds = new Rectangle(0, 1, _panel.Bounds.Width - _button.Bounds.Width,
                                _panel.Bounds.Height);
                        }
                        else
                            _editor.Bounds = new Rectangle(0, 1, _panel.Bounds.Width, _panel.Bounds.Height);

                        _editor.BackColor = BackColor == Color.Transparent ? Color.White : BackColor;
                        _editor.Font = font;
                        _editor.ForeColor = ForeColor;
                        if (this.Text == null)
                            _editor.Text = "";
                        else
                            _editor.Text = this.Text;

                        // Version-11 editors get the callback that also returns insertion texts;
                        // older ones get the variant without them.
                        if (_context != null && _context.bInputAssistant)
                        {
                            if (_editor is ISingleLineIECTextEditor11)
                            {
                                (_editor as ISingleLineIECTextEditor11).SetIntelliSenseItemsCallback(EditorIntelliSenseItemsCallback);
                            }
                            else
                            {
                                _editor.SetIntelliSenseItemsCallback(EditorIntelliSenseItemsCallbackUnqualifiedText);
                            }
                        }
                        // The user-input callback handles line feed and escape, so those
                        // characters commit or cancel the edit.
                        _editor.SetUserInputCallback(EditorUserInputCallback);

                        _control = _editor.Control;

                        _editor.SelectAll();

                        _editor.KeyDown += new KeyEventHandler(OnInlineTextBoxKeyDown);
                        _editor.KeyUp += new KeyEventHandler(OnKeyUp);
                    }

                    // The panel's Tag and the button's Tag give event handlers access to the edit
                    // control and the editor.
                    _panel.Tag = _control;

                    //subscribe to panel.parent.ControlRemoved
                    //not neccessary, because EndEdit is only called in a certain case when control is removed
                    ((Control)Control).Controls.Add(_panel);

                    // The panel is added to the host before the edit control is added to the
                    // panel, so the control is created inside an attached parent.
                    _panel.Controls.Add(_control);

                    if (_button != null)
                    {
                        // The button's Tag is the single-line editor, or null in multiline mode;
                        // OnButtonClick returns early when it is null.
                        _button.Tag = _editor;

                        _panel.Controls.Add(_button);
                    }

                    //handle for focus changed of parent control
                    Control.FocusChanged += new EventHandler(OnControlFocusChanged);

                    // set focus immediately
                    _control.Select();
                    // If focus cannot be taken now, for example because the window is not ready, a
                    // 20 ms timer tries once more.
                    if (!_control.Focus())
                    {
                        // didn't work: try it a little bit later
                        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 20};
                        // OnUpdateFocus detaches itself on its first tick, so the retry runs only
                        // once.
                        timer.Tick += OnUpdateFocus;
                        timer.Enabled = true;
                    }

                    return true;
                }
            }
            return false;

        } // BeginEdit

        /// <summary>
        /// Focus retry from BeginEdit; it does nothing if the session ended in the meantime.
        /// </summary>
        private void OnUpdateFocus(object sender, EventArgs e)
        {
            if (_control != null)
                _control.Focus();
            ((System.Windows.Forms.Timer)sender).Tick -= OnUpdateFocus;
        }


        /// <summary>
        /// Each key release in the single-line editor may widen the panel to fit the text.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            this.ResizeEditControl();
        }


        private void OnTextChanged(object sender, EventArgs e)
        {
           this.ResizeEditControl();
        }

        /// <summary>
        /// Starts editing with the text replaced by the typed character and the caret after it,
        /// e.g. typing 'x' gives "x" with the caret at 1; any exception gives false.
        /// </summary>
        public bool BeginEdit(char cInitial)
        {
            try
            {
                if (this.BeginEdit())
                {
                    Debug.Assert(InlineEditor != null || _textEditor != null);
                    // InlineEditor is non-null only in single-line mode while the panel exists;
                    // otherwise the multiline TextBox is used.
                    if (InlineEditor != null)
                    {
                        InlineEditor.Text = new string(cInitial, 1);
                        InlineEditor.Select(1, 0);
                    }
                    else
                    {
                        this._textEditor.Text = new string(cInitial, 1);
                        this._textEditor.Select(1, 0);
                    }
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        } // BeginEdit

        /// <summary>
        /// Starts editing and applies the given selection; out-of-range values that throw are
        /// caught and return false.
        /// </summary>
        public virtual bool BeginEdit(int nSelectionStart, int nSelectionLength)
        {
            try
            {
                if (this.BeginEdit())
                {
                    Debug.Assert(InlineEditor != null || _textEditor != null);
                    if (InlineEditor != null)
                    {
                        InlineEditor.Select(nSelectionStart, nSelectionLength);
                    }
                    else
                    {
                        this._textEditor.Select(nSelectionStart, nSelectionLength);
                    }
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }

        } // BeginEdit

        // edits are ended on cancel or by losing focus of the editor; in both cases, focus is switched elsewhere,
        //   but the sequence of events is different;
        // * if edit is cancelled, focus is switched _before_ the panel with the editor editor is closed down
        // * if edit is ended by loss of focus, focus is switched _after_ the panel with the editor editor is closed down
        // numerous dummy switches of focus are performed to be sure that editing is ended correctly in both cases
        public virtual bool EndEdit(bool bCancel)
        {
            // Stays null when no session is open, so a plain call only runs the cancel or
            // auto-name handling below.
            string stModifiedText = null;

            if (_panel != null && this.Control != null)
            {
                // Layout is suspended and auto-scroll turned off while the panel is removed, so
                // the host does not scroll or relayout part-way through.
                this.Control.SuspendLayout();

                this.Control.AutoScroll = false;

                // The text is read and the key handlers removed before the controls are disposed.
                if (!_bMultiLine && _editor != null)
                {
                    stModifiedText = InlineEditor.Text;
                    _editor.KeyDown -= new KeyEventHandler(OnInlineTextBoxKeyDown);
                    _editor.KeyUp -= new KeyEventHandler(OnKeyUp);
                }
                else if (_bMultiLine && _textEditor != null)
                {
                    stModifiedText = _textEditor.Text;
                    _textEditor.KeyDown -= new KeyEventHandler(OnInlineTextBoxKeyDown);
                    _textEditor.TextChanged -= new EventHandler(OnTextChanged);
                }

                // Panel removal, disposal and refocusing of the host happen before the after-edit
                // event, so handlers see a closed session.
                GfxEdControl myControl = this.Control;
                Debug.Assert(myControl != null);
                myControl.FocusChanged -= new EventHandler(OnControlFocusChanged);

                myControl.Controls.Remove(_panel);

                _panel.GotFocus -= new EventHandler(OnPanelGotFocus);
                _panel.Dispose();

                _panel = null;

                // Moving focus back to the host keeps focus from staying on a disposed control.
                myControl.Focus();

                if (_bMultiLine && _textEditor != null)
                {
                    _textEditor.Multiline = false;
                }
                _control = null;

                if (_editor is IDisposable)
                    (_editor as IDisposable).Dispose();

                _editor = null;
                _textEditor = null;

                // When committing, after-edit handlers may reject the new text through Cancel.
                if (!bCancel)
                {
                    AfterEditCancelEventArgs eaAfterEdit = new AfterEditCancelEventArgs(stModifiedText);

                    OnAfterEdit(eaAfterEdit);
                    // test if the after edit notification rejects the changes
                    if (eaAfterEdit.Cancel)
                    {
                        // A rejected edit restores layout and reopens an editor holding the cell's
                        // current text, then returns false.
                        myControl.AutoScroll = true;
                        myControl.ResumeLayout();
                        BeginEdit();
                        IsInEditMode = false;

                        return false;
                    }
                }

                this.Control.AutoScroll = true;
                this.Control.ResumeLayout();
            }
            // On cancel with a prepared auto-name in the parent editor (and no language model
            // update in progress), the cell returns to "???" and the auto-name state is cleared.
            if (bCancel)
            {
                if (((Control)this.Control).Parent is NWLEditor)
                {
                    NWLEditor nwlEditor = ((Control)this.Control).Parent as NWLEditor;
                    if (nwlEditor.LastAutoName != string.Empty && _bAutoTextPrepared && !nwlEditor.MessageIndicationController.DuringUpdateLanguageModel)
                    {
                        Chunks = null;
                        this.Text = "???";
                        nwlEditor.LastAutoName = string.Empty;
                        _bAutoTextPrepared = false;
                    }
                }
            }
            else if (stModifiedText != null)
            {
                // Changed text drops the syntax chunks, so painting uses the plain branch until
                // chunks are set again; unchanged text keeps them.
                if (stModifiedText != this.Text)
                    this.Chunks = null;
                this.Text = stModifiedText;
            }

            IsInEditMode = false;

            return true;
        } // EndEdit
        /// <summary>
        /// Edits in code: opens the editor, puts in the text and commits through EndEdit(false), so
        /// after-edit handlers still run.
        /// </summary>
        public void DoEdit(string stNewText)
        {
            if (!this.BeginEdit())
                return;
            // Exactly one of the two edit controls must exist, depending on multiline mode.
            Debug.Assert(_bMultiLine == false && InlineEditor != null || _bMultiLine == true && _textEditor != null);

            if (InlineEditor != null)
            {
                InlineEditor.Text = stNewText;
            }
            else if (_textEditor != null)
            {
                _textEditor.Text = stNewText;
            }

            this.EndEdit(false);
        }
        /// <summary>
        /// While editing, reports the length of the editor's live text; otherwise the length of the
        /// cell's Text.
        /// </summary>
        public int TextLength
        {
            get {

                if (InlineEditor != null && !_bMultiLine)
                    return InlineEditor.Text.Length;
                else if (_textEditor != null && _bMultiLine)
                    return _textEditor.Text.Length;

                return this.Text.Length;
            }
        }

        /// <summary>
        /// Outside editing the selection starts at 0.
        /// </summary>
        public int SelectionStart
        {
            get
            {
                if (InlineEditor != null && !_bMultiLine)
                    return InlineEditor.SelectionStart;
                else if (_textEditor != null && _bMultiLine)
                    return _textEditor.SelectionStart;

                return 0;
            }
        }

        public int SelectionLength
        {
            get
            {
                if (InlineEditor != null && !_bMultiLine)
                    return InlineEditor.SelectionLength;
                else if (_textEditor != null && _bMultiLine)
                    return _textEditor.SelectionLength;

                // Outside editing the whole text counts as selected, so start 0 and this length
                // cover all of it.
                return this.Text.Length;
            }
        }

        /// <summary>
        /// A change only affects the next BeginEdit; a session already open keeps its editor.
        /// </summary>
        public bool MultiLine
        {
            get { return _bMultiLine; }
            set
            {
                _bMultiLine = value;
            }
        }
        #endregion

        /// <summary>
        /// Gives the single-line editor only while an edit panel exists, so callers can tell if a
        /// single-line session is active.
        /// </summary>
        private ISingleLineIECTextEditor InlineEditor
        {
            get
            {
                if (_panel == null)
                    return null;

                return _editor;
            }
        }

        /// <summary>
        /// Handles one host focus change: it unsubscribes itself first and then decides whether and
        /// how to end the edit.
        /// </summary>
        private void OnControlFocusChanged(object sender, EventArgs e)
        {
            this.Control.FocusChanged -= OnControlFocusChanged;
            NWLEditor _nwlEditor = ((Control)this.Control).Parent as NWLEditor;
            // With a prepared auto-name, focus moving to another cell leaves the edit open.
            // Otherwise the edit is cancelled during drag and drop and committed at other times.
            if (_bAutoTextPrepared && _nwlEditor != null && !string.IsNullOrEmpty(_nwlEditor.LastAutoName))
            {
                if (this.Control.FocusedCell != null)
                    return;
                EndEdit(_nwlEditor.State.DuringDragAndDrop);
                return;
            }
            // In the normal case the edit is committed only when this cell no longer has focus.
            if (!this.Focused)
            {
                EndEdit(false);
            }
        }

        /// <summary>
        /// Grows the edit panel to fit the text and never shrinks it.
        /// </summary>
        private void ResizeEditControl()
        {
            if (_control != null)
            {
                int iWidth = 0;
                int iHeight = 0;
                using (Graphics g = _control.CreateGraphics())
                {
                    Size measuredSize = g.MeasureString(_control.Text, _control.Font).ToSize();
                    iWidth = measuredSize.Width;
                    // Height is line count times the stored line height plus 1 px; 3 lines at 15
                    // px give 46 px.
                    iHeight = this.CountLines(_control.Text) * this._iHeight + 1; // +1...Text from Inlineeditor at the Moment is couped
                }
                // Width growth moves the button by the same amount so it stays at the right edge,
                // e.g. 80 px of text in a 60 px control widens both by 20.
                if (iWidth > _control.Width)
                {
                    _panel.Width += iWidth - _control.Width;

                    if (_button != null)
                        _button.Location = new Point(_button.Location.X + iWidth - _control.Width, _button.Location.Y);

                    _control.Width = iWidth;
                }
                // Height grows only for multiline editors; the single-line editor keeps its
                // height.
                if (_bMultiLine && iHeight > _panel.Height)
                {
                    _panel.Height = iHeight;
                    _control.Height = iHeight;
                }
            }
        } //resize Textfield

        //Control inside the _panel 
        protected virtual void OnInlineTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Walks up from the sender through the panel and the host control to the NWLEditor
            // that handles moving between cells.
            var c = sender as Control;
            var control = c.Parent;
#pragma warning disable 168, 219
            var panel = control.Parent;
#pragma warning restore 168, 219
            var editor = control.Parent.Parent as NWLEditor;

            // Escape cancels the edit and keeps the old text.
            if (e.KeyCode == Keys.Escape)
                // Finish edit without changing anything
                EndEdit(true);

            if (e.KeyCode == Keys.Down)
            {
                // Down leaves the cell when single-line, when text is selected, or when no CRLF
                // follows the caret (caret on the last line); otherwise the TextBox moves down a
                // line itself.
                if (!_bMultiLine || SelectionLength != 0 || _textEditor.Text.IndexOf("\r\n", SelectionStart) < 0)
                {
                    // With a prepared auto-name the edit is cancelled, not committed, before
                    // moving.
                    if (editor.LastAutoName != string.Empty && _bAutoTextPrepared)
                    {
                        EndEdit(true);
                    }
                    else
                    {
                        // Finish edit by changing the text
                        EndEdit(false);
                    }
                    editor.MoveDown();
                }
                return;
            }
            if (e.KeyCode == Keys.Up)
            {
                // Up leaves when the first CRLF after the caret is the text's first CRLF, i.e. the
                // caret is on the first line. For "a\r\nb", caret 0 finds index 1 both ways and
                // leaves; caret 3 finds -1 and stays.
                if (!_bMultiLine || SelectionLength != 0 || _textEditor.Text.IndexOf("\r\n", SelectionStart) == _textEditor.Text.IndexOf("\r\n"))
                {
                    if (editor.LastAutoName != string.Empty && _bAutoTextPrepared)
                    {
                        EndEdit(true);
                    }
                    else
                    {
                        EndEdit(false);
                    }
                    editor.MoveUp();
                }
            }
        }

        /// <summary>
        /// Focus that reaches the panel is forwarded to the edit control so typing goes to the
        /// editor.
        /// </summary>
        private void OnPanelGotFocus(object sender, EventArgs e)
        {
            if (_control != null)
                _control.Focus();
        }

        /// <summary>
        /// Opens the input assistant for the editor stored in the button's Tag, puts a non-null
        /// result into it and returns focus to the editor.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            ISingleLineIECTextEditor editor = (sender as Control).Tag as ISingleLineIECTextEditor;

            // Returns early when the Tag is not a single-line editor or the cell has no text.
            if (editor == null || this.Text == null)
                return;

            IInputAssistantService ias = APEnvironment.CreateInputAssistantService();
            Debug.Assert(ias != null);
            NWLArgumentFormatter argFormatter = new NWLArgumentFormatter();

            // The same formatter object fills all five argument-formatter slots, matching the
            // setup in BeginEdit.
            string st = ias.Invoke(
                this._context.InputAssistantCategories,
                argFormatter, argFormatter, argFormatter, argFormatter, argFormatter,
                _context.ProjectHandle, _context.ObjectGuid, sender as IWin32Window);

            if (st != null)
            {
                editor.Text = st;
            }

            editor.Control.Focus();
        }

        /// <summary>
        /// Adapter for older editors: runs the full callback and drops the insertion texts.
        /// </summary>
        private void EditorIntelliSenseItemsCallbackUnqualifiedText(
            string stAccessPath,
            out Icon[] icons,
            out string[] texts,
            out string[] descriptions,
            out bool bIncludeKeywordsIfAppropriate)
        {
            string[] insertionText;
            this.EditorIntelliSenseItemsCallback(stAccessPath, out icons, out texts, out insertionText, out descriptions, out bIncludeKeywordsIfAppropriate);
        }

        /// <summary>
        /// Chooses between a full item list and access-path items; insertion texts stay null and
        /// keywords are never offered, unless the no-path branch fills them in.
        /// </summary>
        private void EditorIntelliSenseItemsCallback(
            string stAccessPath,
            out Icon[] icons,
            out string[] texts,
            out string[] insertionTexts,
            out string[] descriptions,
            out bool bIncludeKeywordsIfAppropriate)
        {
            insertionTexts = null;
            bIncludeKeywordsIfAppropriate = false;

            // Null, blank or a lone "." counts as no access path.
            if ((stAccessPath == null) || (stAccessPath.Trim().Length == 0) || (stAccessPath == "."))
            {
                // there's no access path: offer all items from all configured input assistant categories as a list
                this.EditorIntelliSenseItemsCallbackNoAccessPath(out icons, out texts, out insertionTexts, out descriptions);
            }
            else
            {
                // there's an access path: offer qualified items (e.g. fields of struct, left or right side of assignment...)
                this.EditorIntelliSenseItemsCallbackWithAccessPath(stAccessPath, out icons, out texts, out descriptions);
            }
        }

        /// <summary>
        /// Builds four parallel arrays, one entry per item from the configured categories; a null
        /// comment becomes an empty description.
        /// </summary>
        private void EditorIntelliSenseItemsCallbackNoAccessPath(
            out Icon[] icons,
            out string[] texts, 
            out string[] insertionTexts,
            out string[] descriptions)
        {
            IInputAssistantCategory[] categories = _context.InputAssistantCategories;

            IIntelliSenseBuilder isb = APEnvironment.CreateIntelliSenseBuilder();
            isb.Categories = categories;

            // An empty prefix asks for every item of the categories in this project and object.
            IInputAssistantItem[] items = isb.GetItems("", _context.ProjectHandle, _context.ObjectGuid);
            int iItems = items.Length;
            icons = new Icon[iItems];
            texts = new string[iItems];
            insertionTexts = new string[iItems];
            descriptions = new string[iItems];

            for (int iItem = 0; iItem < iItems; iItem++)
            {
                // Each item is read through the IInputAssistantItem2 interface to get its icon,
                // name, insertion text and comment.
                var item = items[iItem] as IInputAssistantItem2;
                icons[iItem] = item.Icon;
                texts[iItem] = item.Name;
                insertionTexts[iItem] = Common.DetermineInsertiontextForItem(item);
                if (item.Comment != null)
                {
                    descriptions[iItem] = item.Comment;
                }
                else
                {
                    descriptions[iItem] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Lists sub-elements of the access path; if the lookup finds nothing, all three outputs
        /// stay null.
        /// </summary>
        private void EditorIntelliSenseItemsCallbackWithAccessPath(
            string stAccessPath,
            out Icon[] icons,
            out string[] texts,
            out string[] descriptions)
        {
            icons = null;
            texts = null;
            descriptions = null;

            // get possibly some more items because of the access path
            IIdentifierInfo[] elements;
            bool bDummy;
            // The precompile context is fetched with an empty guid, and the sub-element lookup is
            // scoped to this cell's object guid.
            IPrecompileContext context = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).GetPrecompileContext(Guid.Empty);
            elements = context.FindSubelements(
                _context.ObjectGuid,
                stAccessPath,
                (FindSubelementsFlags)8,
                out bDummy);

            // True when the access path is not the whole cell text; only then are elements of type
            // class 25 let past the box-type filter.
            bool bEnforceCheckAssignmentRight = this.Text != stAccessPath;


            if (elements != null)
            {
                ICompiledType2 type = null;
                // Instance cells of a box filter the list to elements of the box's filtered type.
                if (_context is BoxInstanceTextCellContext)
                {
                    type = (_context as BoxInstanceTextCellContext).FilteredBoxType as ICompiledType2;
                }

                List<Icon> alIcons = new List<Icon>();
                List<string> alTexts = new List<string>();
                List<string> alDescriptions = new List<string>();
                for (int i = 0; i < elements.Length; ++i)
                {
                    // An element is kept when no filter type exists, when it has no type, when its
                    // type equals the filter type, or through the class-25 rule above.
                    if (type == null || elements[i].Type == null || type.IsEqual(elements[i].Type as ICompiledType2)
                        || (bEnforceCheckAssignmentRight && elements[i].Type.Class == (TypeClass)25))
                    {
                        alIcons.Add(Common.GetIcon(elements[i]));
                        alTexts.Add(elements[i].Name);
                        if (elements[i].Comment != null)
                        {
                            alDescriptions.Add(elements[i].Comment);
                        }
                        else
                        {
                            alDescriptions.Add(string.Empty);
                        }
                    }
                }
                // The filtered lists are copied into arrays of matching length for the editor.
                icons = new Icon[alIcons.Count];
                texts = new string[alTexts.Count];
                descriptions = new string[alDescriptions.Count];
                alIcons.CopyTo(icons);
                alTexts.CopyTo(texts);
                alDescriptions.CopyTo(descriptions);
            }
        }

        /// <summary>
        /// Returns true when it handles the character itself: line feed commits and escape cancels;
        /// any other character goes back to the editor.
        /// </summary>
        private bool EditorUserInputCallback(char c)
        {
            switch ((int)c)
            {
                // After committing, if the new text equals the editor's pending auto-name, the
                // flag is cleared and the editor declares that name.
                case 10:
                    this.EndEdit(false);
                    if ((this.Control as Control).Parent is NWLEditor)
                    {
                        NWLEditor nwlEditor = (this.Control as Control).Parent as NWLEditor;
                        if (nwlEditor.LastAutoName == this.Text)
                        {
                            this.AutoTextPrepared = false;
                            nwlEditor.DeclareAutoname();
                        }
                    }
                    return true;
                // Escape (27) ends the session and discards the typed text.
                case 27:
                    // Finish edit specifying that the current text is to be discarded
                    this.EndEdit(true);
                    return true;
                default:
                    return false;
            }
        }

        public bool IsILLine
        {
            get { return _bIsILLine; }
            set { _bIsILLine = value; }
        }

        /// <summary>
        /// Set by callers; while the cell is not focused, painting adds a lavender outline.
        /// </summary>
        private bool _bHighlight;
        public bool Highlight
        {
            get
            {
                return _bHighlight;
            }
            set
            {
                _bHighlight = value;
            }
        }

        #region INWLDropCell Members


        /// <summary>
        /// Inside is reported only when the object is acceptable and the point lies within the cell
        /// bounds; everything else is None.
        /// </summary>
        public Pos GetDropPosition(object objectToDrop, Point p)
        {
            if (objectToDrop == null)
                return Pos.None;

            bool b = this.AcceptDropAt(objectToDrop, Pos.Inside);
            Rectangle r;
            bool bInside = this.Contains(Pos.Inside, p, out r);


            if (b && bInside)
                return Pos.Inside;

            return Pos.None;
        }

        /// <summary>
        /// Accepts only trimmed strings dropped inside a cell whose Tag is an Int64 position, and
        /// never for three excluded position types.
        /// </summary>
        public bool AcceptDropAt(object o, Pos pos)
        {
            if (o != null)
            {
                NWLEditor editor = (this.Control as Control).Parent as NWLEditor;

                // A null editor falls back to project handle 0 and an empty guid for the variable
                // lookup.
                if (o is string && this.Tag is Int64)
                {
                    Int64 position = NWLElementPosition.GetPositionType((Int64)this.Tag);
                    IType type;
                    string str = (o as string).Trim();
                    // Text that yields no variable to declare must pass a token check; text that
                    // yields one skips it.
                    if (string.IsNullOrEmpty(Common.GetVariableToDeclare(editor == null ? 0 : editor.ProjectHandle, editor == null ? Guid.Empty : editor.ObjectGuid, str, out type)))
                    {
                        // check that o is an operand
                        IScanner scanner = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).CreateScanner(str, false, false, false, false);
                        IToken token;
                        // The scanner is advanced twice: the first token must not be of type 15
                        // and the second must be of type 21.
                        if (scanner.GetNext(out token) == (TokenType)15)
                        {
                            return false;
                        }
                        if (scanner.GetNext(out token) != (TokenType)21)
                        {
                            return false;
                        }
                        else
                        {
                            // Even when the tokens pass, Pos.Inside and a position type outside
                            // the three excluded values are still required.
                            if (pos == Pos.Inside && position != 17592186044416L && position != 35184372088832L && position != 123145302310912L)
                                return true;
                        }
                    }
                    else
                    {
                        if (pos == Pos.Inside && position != 17592186044416L && position != 35184372088832L && position != 123145302310912L)
                            return true;
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// This cell never offers a hidden insertion position, and values assigned are ignored.
        /// </summary>
        public Pos HiddenInsertion
        {
            get
            {
                return Pos.None;
            }
            set
            {
            }
        }

        /// <summary>
        /// Marks a drop target: light grey when the object is acceptable, light green and 1 px
        /// larger when the drop point is inside.
        /// </summary>
        public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
        {
            if (AcceptDropAt(dropObj, Pos.Inside))
            {
                Rectangle r;
                bool bInside = Contains(Pos.Inside, dropPoint, out r);
                // r was filled by Contains, so the marker covers the cell bounds.
                if (bInside)
                    r.Inflate(1, 1);
                Brush myBrush = System.Drawing.Brushes.LightGray;
                if (bInside)
                    myBrush = System.Drawing.Brushes.LightGreen;

                e.Graphics.FillRectangle(myBrush, r);
                e.Graphics.DrawRectangle(System.Drawing.Pens.Black, r);
            }

        }

        /// <summary>
        /// Only Pos.Inside is supported; any other position gives an empty rectangle and false.
        /// </summary>
        public bool Contains(Pos position, Point p, out Rectangle r)
        {
            if (position == Pos.Inside)
            {
                r = AbsoluteBounds;
                return r.Contains(p);
            }
            else
            {
                r = new Rectangle();
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Link to the monitoring cell that belongs to this cell; only stored here.
        /// </summary>
        private NWLMonitoringTextCell _monitoringTextCell = null;
        public NWLMonitoringTextCell MonitoringCell
        {
            get { return _monitoringTextCell; }
            set { _monitoringTextCell = value; }
        }

        public AbstractNWLCell MainRelatedCell
        {
            get;
            set;
        }

        #region INWLDragCell Members


        /// <summary>
        /// The point is ignored: any text cell whose host sits directly in an NWLEditor can be
        /// dragged.
        /// </summary>
        public virtual bool CanBeginDrag(Point p)
        {
            if (((Control)this.Control).Parent is NWLEditor)
                return true; // in NWLEditor all Textcells should be draggable

            return false;
        }

        #endregion

        /// <summary>
        /// Set when an auto-name is pending for this cell; cancel and arrow-key handling then reset
        /// the text or cancel instead of committing.
        /// </summary>
        private bool _bAutoTextPrepared = false;
        public bool AutoTextPrepared
        {
            get { return _bAutoTextPrepared; }
            set { _bAutoTextPrepared = value; }
        }

        /// <summary>
        /// True only when a context is set and it is a box-instance context.
        /// </summary>
        public bool IsInstanceTextCell
        {
            get
            {
                return _context != null && _context is BoxInstanceTextCellContext;
            }
        }
    } // NWLTextCell
}
