/*
 * Draws and edits one text cell of a network editor grid. Painting shows selection, hover,
 * drop-target and added/deleted/changed/accepted markers. BeginEdit lays a Panel over the cell
 * that holds either a multi-line TextBox or a single-line editor made by a component, plus an
 * optional "..." helper button. EndEdit removes that overlay, raises the after-edit event and
 * writes the edited text back into Text, reopening the editor when a handler cancels. Key, focus
 * and editor callbacks all lead into EndEdit, and the drop methods accept only strings at
 * positions that the cell's Tag permits.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Plugin;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region GfxNWLTextCell class

	internal class GfxNWLTextCell : GfxTextCell, INWLDropCell, IModificationCell, INeighborCells
	{
		/// <summary>
		/// Component ids passed to ComponentManager.Singleton.CreateInstance: the input-assistant
		/// service is used on a button click, the single-line editor in BeginEdit and the
		/// IntelliSense builder for the global completion list.
		/// </summary>
		private static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_SINGLELINEIECTEXTEDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
		private static readonly Guid GUID_INTELLISENSEBUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");

		/// <summary>
		/// Non-null only while an edit is open; EndEdit and InlineEditor use it as the "editing"
		/// flag.
		/// </summary>
		private Panel _panel = null;
		private ISingleLineIECTextEditor2 _editor = null;
		private	TextCellContext _context = null;
		private	Button _button = null;
		protected bool _bMultiLine = false;
		protected TextBox _textEditor = null;
		/// <summary>
		/// Whichever edit control is hosted in _panel: _textEditor in multi-line mode, otherwise
		/// the single-line editor's Control.
		/// </summary>
		private Control _control = null;		// text editor / text box
		/// <summary>
		/// Height of one text line, set in BeginEdit: a 40-pixel cell whose Text holds one "\r\n"
		/// gives 40 / 2 = 20, and ResizeEditControl multiplies it by the line count.
		/// </summary>
		private int _iHeight;
		private bool _bIsILLine = false;
		protected bool _bAdded;
		protected bool _bDeleted;
		protected bool _bChanged;
		protected bool _bAccepted;
		private GfxCell _cellLeftNeighbor;
		private GfxCell _cellRightNeighbor;
		private GfxCell _cellUpperNeighbor;
		private GfxCell _cellLowerNeighbor;
		private bool _bHighlight = false;

		public void SetContext(TextCellContext context)
		{
			_context = context;
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			// Losing focus commits the edit rather than cancelling it.
			EndEdit(false);
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Color tcolor = this.ForeColor;
			// A fixed RGB colour marks selection in place of the system highlight colour.
			Color bcolor = this.Selected ? Color.FromArgb(247, 226, 234) // not SystemColors.Highlight
				: this.BackColor;

			// The lavender outline marks a highlighted cell only while the cell is not focused.
			if (!base.Focused && this._bHighlight)
			{
				e.Graphics.DrawRectangle(PaintObjects.GetAnyPen(Color.Lavender, 1), base.AbsoluteBounds);
			}

			// paint text-cell
			base.InitFormat();
			Brush fbrush = PaintObjects.GetBrush(tcolor);

			// Hover wins over selection: when the grid is an NWLEditor and the mouse is over this
			// cell, the fill turns light gray.
			if (base.Control.Parent is NWLEditor
				&& (base.Control.Parent as NWLEditor).CellUnderMouse == this)
			{
				bcolor = Color.LightGray;
			}

			e.Graphics.FillRectangle(PaintObjects.GetBrush(bcolor), this.AbsoluteBounds);

			GfxNetworkCell netTopLevelParent = TopLevelParent as GfxNetworkCell;
			// The #define DEBUG at the top keeps Debug.Assert compiled in this file even in
			// release builds; the cell must sit under a GfxNetworkCell, or the next line throws.
			Debug.Assert(netTopLevelParent != null);

			// While something is dragged over the network, this cell draws its own drop-target
			// box.
			if (netTopLevelParent.DropObject != null)
			{
				PaintDropPositions(e, netTopLevelParent.DropObject, netTopLevelParent.DropPoint);	// xy-coordinates in Container
			}

			Rectangle pr = this.AbsoluteBounds;
			if (_bMultiLine)
			{
				e.Graphics.DrawString(base.Text, base.Font, fbrush, pr, _format);
			}
			else
			{
				e.Graphics.DrawString(base.Text, base.Font, fbrush, pr, _format);
			}

			// Only one marker is drawn, in priority order Added, Deleted, Changed, Accepted;
			// Transparent means no flag is set.
			Color ecolor = Color.Transparent;
			if (_bAdded)
			{
				ecolor = Color.Green;
			}
			else if (_bDeleted)
			{
				ecolor = Color.Blue;
			}
			else if (_bChanged)
			{
				ecolor = Color.Red;
			}
			else if (_bAccepted)
			{
				ecolor = Color.Gold;
			}

			if (ecolor != Color.Transparent)
			{
				Rectangle r = this.AbsoluteBounds;
				// Shrinking by one pixel vertically keeps the thick pen inside the row instead of
				// over the neighbouring rows.
				r.Inflate(0, -1);
				e.Graphics.DrawRectangle(PaintObjects.GetThickPen(ecolor), r);
			}

			if (this.Focused)
			{
				Rectangle r = this.AbsoluteBounds;
				r.Inflate(-1, -1);
				// The focus rectangle is inset one pixel so that it sits inside the marker border.
				ControlPaint.DrawFocusRectangle(e.Graphics, r, tcolor, bcolor);
			}
		}

		public override Size GetPreferredSize(Graphics measurementGraphics)
		{
			Size size = base.GetPreferredSize(measurementGraphics);
			// Five extra pixels of width; PreferredSize below adds the same amount, so layout
			// agrees whichever size path is used.
			size.Width += 5;
			return size;
		}

		public override Size PreferredSize
		{
			get
			{
				Size size = base.PreferredSize;
				size.Width += 5;
				return size;
			}
		}

		/// <summary>
		/// Counts "\r\n" pairs plus one: null gives 1, "a\r\nb" gives 2, and a lone "\n" is not
		/// counted; each search restarts one character after the previous hit.
		/// </summary>
		private int CountLines(string st)
		{
			if (st == null)
				return 1;

			int p = st.IndexOf("\r\n", 0);
			int count = 1;
			while (p >= 0)
			{
				count += 1;
				p = st.IndexOf("\r\n", p + 1);
			}
			return count;
		}

		/// <summary>
		/// Commits any open edit first and gives up if that commit is vetoed; returns true only
		/// when the overlay was built and shown.
		/// </summary>
		public override bool BeginEdit()
		{
			if (!EndEdit(false))
			{
				return false;
			}

			if (base.Editable)
			{
				System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
				// Subscribers to the before-edit event can veto editing through args.Cancel.
				OnBeforeEdit(args);

				if (args.Cancel)
				{
					return false;
				}

				if (base.Control != null)
				{
					bool bInputAssistant = false; ;

					// The helper button appears only when the context asks for input assistance
					// and does not suppress the button.
					if (_context != null && _context.bInputAssistant)
					{
						if (!_context._bNoHelpButton)
						{
							bInputAssistant = true;
						}
					}

					if (bInputAssistant)
					{
						if (_context is LabelTextCellContext)
						{
							NWLEditor nwlEditor = base.Control.Parent as NWLEditor;
							if (nwlEditor != null)
							{
								nwlEditor.SaveItself(true, false);
							}
						}
					}

					Rectangle clientRect = base.Control.RectangleToControl(this.AbsoluteBounds);
					// Per-line height derived from the current text, which ResizeEditControl uses
					// to grow a multi-line editor.
					_iHeight = this.AbsoluteBounds.Height / CountLines(Text);

					_panel = new Panel();

					int buttonSize = 32;

					Font f = Font;

					// Zoom scales both the font and the button, e.g. a zoom of 1.5 makes the
					// button 48 pixels instead of 32.
					if (base.Control.ZoomFactor != 1.0f)
					{
						f = new Font(Font.FontFamily, Font.Size * base.Control.ZoomFactor, Font.Style);
						buttonSize = (int)(((float)(buttonSize)) * base.Control.ZoomFactor);
					}

					if (bInputAssistant)
					{
						// With a button, the panel is widened by the button size plus a 6-pixel
						// gap scaled by zoom; both variants add one pixel of height.
						_panel.Bounds = new Rectangle(clientRect.X, clientRect.Y, clientRect.Width + buttonSize + (int)((float)6 * base.Control.ZoomFactor), clientRect.Height + 1);
					}
					else
					{
						_panel.Bounds = new Rectangle(clientRect.X, clientRect.Y, clientRect.Width, clientRect.Height + 1);
					}

					_panel.GotFocus += new EventHandler(OnPanelGotFocus);

					// helper button if bInputAssistant
					_button = null;

					if (bInputAssistant)
					{
						_button = new Button();
						_button.FlatStyle = FlatStyle.System;
						_button.Text = "...";
						_button.Size = new Size(buttonSize, _panel.Bounds.Height);
						// The button is right-aligned in the panel and spans its full height.
						_button.Location = new Point(_panel.Bounds.Width - _button.Size.Width, 0);
						_button.Font = f;
						_button.Click += new EventHandler(OnButtonClick);
					}

					NWLArgumentFormatter argFormatter;

					// text editor or text box
					if (_bMultiLine)
					{
						_textEditor = new TextBox();
						_textEditor.BackColor = (this.BackColor == System.Drawing.Color.Transparent) ?
							System.Drawing.Color.White : this.BackColor;
						_textEditor.Font = f;
						_textEditor.ForeColor = this.ForeColor;
						_textEditor.Multiline = true;
						_textEditor.BorderStyle = System.Windows.Forms.BorderStyle.None;

						_textEditor.Dock = DockStyle.Fill;

						if (Text == null)
						{
							_textEditor.Text = "";
						}
						else
						{
							_textEditor.Text = Text;
						}

						_control = _textEditor;

						_textEditor.SelectAll();

						_textEditor.KeyDown += new KeyEventHandler(OnInlineTextBoxKeyDown);
						_control.TextChanged += new EventHandler(OnTextChanged);
					}
					else
					{
						// A direct cast: a component that does not implement
						// ISingleLineIECTextEditor2 throws here, while a null result reaches the
						// assert.
						_editor = (ISingleLineIECTextEditor2)ComponentManager.Singleton.CreateInstance(GUID_SINGLELINEIECTEXTEDITOR);
						Debug.Assert(_editor != null);

						if (_editor is ISingleLineIECTextEditor4)
						{
							// One formatter instance serves all five argument-formatter slots.
							argFormatter = new NWLArgumentFormatter();
							(_editor as ISingleLineIECTextEditor4).SetInputAssistantArgumentsFormatters(
								argFormatter,
								argFormatter, argFormatter, argFormatter, argFormatter);
						}

						if (_context != null && _context.bInputAssistant)
						{
							_editor.InputAssistantCategories = _context.InputAssistantCategories;
						}

						if (bInputAssistant)
						{
							// _button is non-null in this branch because bInputAssistant is true,
							// so the editor leaves room for it on the right.
							_editor.Bounds = new Rectangle(0, 0, _panel.Bounds.Width - _button.Bounds.Width, _panel.Bounds.Height);
						}
						else
						{
							_editor.Bounds = new Rectangle(0, 0, _panel.Bounds.Width, _panel.Bounds.Height);
						}

						_editor.BackColor = (this.BackColor == System.Drawing.Color.Transparent) ?
							System.Drawing.Color.White : this.BackColor;
						_editor.Font = f;
						_editor.ForeColor = this.ForeColor;

						if (Text == null)
						{
							_editor.Text = "";
						}
						else
						{
							_editor.Text = Text;
						}

						if (_context != null && _context.bInputAssistant)
						{
							// Completion lists depend only on bInputAssistant, so they stay active
							// even when _bNoHelpButton hides the button.
							_editor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));
						}

						// Enter and Escape typed into the editor reach EditorUserInputCallback,
						// which commits or cancels.
						_editor.SetUserInputCallback(new UserInputCallback(EditorUserInputCallback));

						_control = _editor.Control;

						_editor.SelectAll();

						_editor.KeyDown += new KeyEventHandler(OnInlineTextBoxKeyDown);
						_editor.KeyUp += new KeyEventHandler(OnKeyUp);
					}

					// Panel needed:
					// - collect command button plus edit control
					// - panel gets the focus
					_panel.Tag = _control;

					// The panel goes into the grid control first and the edit control into the
					// panel; the button's Tag carries the editor so that OnButtonClick can find
					// it.
					base.Control.Controls.Add(_panel);
					_panel.Controls.Add(_control);
					if (_button != null)
					{
						_button.Tag = _editor;
						_panel.Controls.Add(_button);
					}

					// Focus leaving the cell commits the edit; EndEdit removes this handler again.
					base.Control.FocusChanged += new EventHandler(OnControlFocusChanged);

					_control.Select();
					bool bFocusDone = _control.Focus();

					// Hack because of control focus problems, maybe the control gets focused
					// later on.
					if (!bFocusDone)
					{
						// Retries focusing the edit control every 20 ms through OnUpdateFocus.
						Timer timer = new Timer();
						timer.Interval = 20;
						timer.Tick += new EventHandler(OnUpdateFocus);
						timer.Enabled = true;
					}

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Focuses the edit control if an edit is still open, then detaches itself from the timer's
		/// Tick.
		/// </summary>
		private void OnUpdateFocus(object sender, EventArgs e)
		{
			if (_control != null)
			{
				_control.Focus();
			}
			Timer timer = sender as Timer;
			timer.Tick-=new EventHandler(OnUpdateFocus);
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			ResizeEditControl();
		}

		private void OnTextChanged(object sender, EventArgs e)
		{
			ResizeEditControl();
		}

		/// <summary>
		/// Starts editing when a character is typed: the whole text becomes that one character with
		/// the caret after it; any exception yields false.
		/// </summary>
		public bool BeginEdit(char cInitial)
		{
			try
			{
				if (BeginEdit())
				{
					Debug.Assert(InlineEditor != null || _textEditor != null);
					if (InlineEditor != null)
					{
						InlineEditor.Text = new string(cInitial, 1);
						InlineEditor.Select(1, 0);
					}
					else
					{
						_textEditor.Text = new string(cInitial, 1);
						_textEditor.Select(1, 0);
					}
					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Starts editing with a given selection; an exception, for example from a negative start,
		/// yields false instead of propagating.
		/// </summary>
		public bool BeginEdit(int nSelectionStart, int nSelectionLength)
		{
			try
			{
				if (BeginEdit())
				{
					Debug.Assert(InlineEditor != null || _textEditor != null);
					if (InlineEditor != null)
					{
						InlineEditor.Select(nSelectionStart, nSelectionLength);
					}
					else
					{
						_textEditor.Select(nSelectionStart, nSelectionLength);
					}
					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// Commits (bCancel false) or discards the edit; returns false only when an after-edit
		/// handler cancels, in which case editing is reopened. With no open edit it does nothing
		/// and returns true.
		/// </summary>
		public bool EndEdit(bool bCancel)
		{
			string stSaveText = null;

			if (_panel != null && base.Control != null)
			{
				base.Control.SuspendLayout();
				// otherwise col width will be changed
				base.Control.AutoScroll = false;

				if (!_bMultiLine && _editor != null)
				{
					// InlineEditor still returns the editor here because _panel is cleared only
					// further down.
					stSaveText = InlineEditor.Text;

					_editor.KeyDown -= new KeyEventHandler(OnInlineTextBoxKeyDown);
					_editor.KeyUp -= new KeyEventHandler(OnKeyUp);
				}
				else if (_bMultiLine && _textEditor != null)
				{					 
					stSaveText = _textEditor.Text;
					_textEditor.KeyDown -= new KeyEventHandler(OnInlineTextBoxKeyDown);
					_textEditor.TextChanged -= new EventHandler(OnTextChanged);
					_textEditor.Multiline = false;
				}

				// Clearing these before removing the panel makes InlineEditor and the selection
				// properties fall back to the cell's Text from now on.
				_control = null;
				_editor = null;
				_textEditor = null;

				GfxEdControl ec = base.Control;
				Debug.Assert(ec != null);
				ec.FocusChanged -= new EventHandler(OnControlFocusChanged);
				ec.Controls.Remove(_panel);
				
				_panel = null;

				// Focus returns to the grid control that hosts the cell.
				ec.Focus();

				if (!bCancel)
				{
					AfterEditCancelEventArgs args = new AfterEditCancelEventArgs(stSaveText);
					OnAfterEdit(args);

					// A rejected value is never written to Text; the reopened editor is loaded
					// from the unchanged Text.
					if (args.Cancel)
					{
						ec.AutoScroll = true;
						ec.ResumeLayout();
						BeginEdit();
						return false;
					}
				}

				base.Control.AutoScroll = true;
				base.Control.ResumeLayout();
			}

			// Text changes only on a commit; Escape or bCancel throws the typed text away.
			if (stSaveText != null && !bCancel)
			{
				Text = stSaveText;
			}

			return true;
		}

		/// <summary>
		/// Sets text as if the user typed it: opens an edit, replaces the text and commits, so the
		/// before- and after-edit events still fire.
		/// </summary>
		public void DoEdit(string stNewText)
		{
			if (!BeginEdit())
			{
				return;
			}

			Debug.Assert(!_bMultiLine && InlineEditor != null || _bMultiLine && _textEditor != null);

			if (InlineEditor != null)
			{
				InlineEditor.Text = stNewText;
			}
			else if (_textEditor != null)
			{
				_textEditor.Text = stNewText;
			}

			EndEdit(false);
		}

		/// <summary>
		/// Length of the live editor text during an edit, otherwise of the cell's Text.
		/// </summary>
		public int TextLength
		{
			get
			{
				if (InlineEditor != null && !_bMultiLine)
				{
					return InlineEditor.Text.Length;
				}
				else if (_textEditor != null && _bMultiLine)
				{
					return _textEditor.Text.Length;
				}
				else
				{
					return Text.Length;
				}
			}
		}

		public int SelectionStart
		{
			get
			{
				if (InlineEditor != null && !_bMultiLine)
				{
					return InlineEditor.SelectionStart;
				}
				else if (_textEditor != null && _bMultiLine)
				{
					return _textEditor.SelectionStart;
				}
				else
				{
					// With no open edit the start is 0 and SelectionLength reports Text.Length, so
					// the whole text counts as selected.
					return 0;
				}
			}
		}

		public int SelectionLength
		{
			get
			{
				if (InlineEditor != null && !_bMultiLine)
				{
					return InlineEditor.SelectionLength;
				}
				else if (_textEditor != null && _bMultiLine)
				{
					return _textEditor.SelectionLength;
				}
				else
				{
					return Text.Length;
				}
			}
		}

		public bool MultiLine
		{
			get
			{
				return _bMultiLine;
			}
			set
			{	// only possible if cell is not yet assigned to a container
				// and does not yet contain any lines
				_bMultiLine = value;
			}
		}

		private ISingleLineIECTextEditor InlineEditor
		{
			get
			{
				if (_panel == null)
				{
					return null;
				}
				else
				{
					return _editor;
				}
			}
		}

		/// <summary>
		/// Commits the edit once the grid's focus has moved away from this cell.
		/// </summary>
		private void OnControlFocusChanged(object sender, EventArgs e)
		{
			if (!this.Focused)
			{
				EndEdit(false);
			}
		}

		/// <summary>
		/// Only grows the editor, never shrinks it: text measuring 120 pixels in a 100-pixel
		/// control widens the panel by 20, shifts the button 20 to the right and sets the control
		/// to 120; in multi-line mode 3 lines at _iHeight 20 give a height of 61.
		/// </summary>
		private void ResizeEditControl()
		{
			if (_control != null)
			{
				int nWidth = 0;
				int nHeight = 0;

				using (Graphics g = _control.CreateGraphics())
				{
					Size size = g.MeasureString(_control.Text, _control.Font).ToSize();
					nWidth = size.Width;
					nHeight = CountLines(_control.Text) * _iHeight + 1;	// == row height
				}

				if (nWidth > _control.Width)
				{
					_panel.Width += nWidth - _control.Width;
					if (_button != null)
					{
						_button.Location = new Point(_button.Location.X + nWidth - (_control.Width), _button.Location.Y);
					}
					_control.Width = nWidth;
				}

				if (_bMultiLine && nHeight > _panel.Height)
				{
					_panel.Height = nHeight;
					_control.Height = nHeight;
				}
			}
		}

		protected virtual void OnInlineTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			Control ctrlSender = sender as Control;
			Control ctrlPanel = ctrlSender.Parent as Control;
			// The sender's parent is the panel, whose parent is the grid control, and the
			// NWLEditor is that control's parent.
			NWLEditor nwlEditor = ctrlPanel.Parent.Parent as NWLEditor;

			if (e.KeyCode == Keys.Escape)
			{
				EndEdit(true);
			}

			// Down leaves the cell in single-line mode, when text is selected, or when no "\r\n"
			// follows the caret, meaning the caret is on the last line.
			if (e.KeyCode == Keys.Down &&
				(!_bMultiLine ||
					SelectionLength != 0 || _textEditor.Text.IndexOf("\r\n", SelectionStart) < 0))
			{
				EndEdit(false);
				nwlEditor.MoveDown();
			}

			if (e.KeyCode == Keys.Up && 
				(!_bMultiLine || 
					SelectionLength != 0 || _textEditor.Text.IndexOf("\r\n", SelectionStart) == _textEditor.Text.IndexOf("\r\n")))
			{
				EndEdit(false);
				nwlEditor.MoveUp();
			}
		}

		private void OnPanelGotFocus(object sender, EventArgs e)
		{
			// because control does not really have the focus
			// despite this control has called g.Focus() explicitly
			if (_control != null)
			{
				_control.Focus();
			}
		}

		private void OnButtonClick(object sender, EventArgs e)
		{
			// The sender is the button, whose Tag BeginEdit set to the single-line editor.
			ISingleLineIECTextEditor ie = (sender as Control).Tag as ISingleLineIECTextEditor;

			if (ie == null || Text == null)
			{	// button clicked, but editor seems to be already removed
				return;
			}

			IInputAssistantService iservice =
				(IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
			Debug.Assert(iservice != null);

			NWLArgumentFormatter argFormatter = new NWLArgumentFormatter();

			// The service returns null or new text; new text replaces the whole editor content,
			// and focus returns to the editor in both cases.
			string textAdded =
				iservice.Invoke(_context.InputAssistantCategories,
					argFormatter,
					argFormatter, argFormatter, argFormatter, argFormatter,
					_context.ProjectHandle,
					_context.ObjectGuid,
					sender as IWin32Window);
			if (textAdded != null)
			{
				ie.Text = textAdded;
			}
			ie.Control.Focus();
		}

		/// <summary>
		/// Supplies completion entries for an access path: a null, blank or "." path lists global
		/// items from the IntelliSense builder, while any other path lists the resolved subelements
		/// of that path. Keywords are never requested.
		/// </summary>
		private void EditorIntelliSenseItemsCallback(
			string stAccessPath,
			out Icon[] icons,
			out string[] texts,
			out string[] descriptions,
			out bool bIncludeKeywordsIfAppropriate)
		{
			icons = null;
			texts = null;
			descriptions = null;
			bIncludeKeywordsIfAppropriate = false;

			if (stAccessPath == null || (stAccessPath.Trim().Length == 0 || stAccessPath == "."))
			{
				// global
				IInputAssistantCategory[] categories = _context.InputAssistantCategories;
				IIntelliSenseBuilder isb = (IIntelliSenseBuilder)
					ComponentManager.Singleton.CreateInstance(GUID_INTELLISENSEBUILDER);

				isb.Categories = categories;

				IInputAssistantItem[] ail = isb.GetItems("",
					_context.ProjectHandle,
					_context.ObjectGuid);

				int iCount = ail.Length;
				icons = new Icon[iCount];
				texts = new string[iCount];
				descriptions = new string[iCount];

				for (int i = 0; i < iCount; i++)
				{
					// Null comments become empty strings so that the three output arrays stay
					// parallel and of equal length.
					IInputAssistantItem2 iai = ail[i] as IInputAssistantItem2;

					icons[i] = iai.Icon;
					texts[i] = iai.Name;
					if (iai.Comment != null)
					{
						descriptions[i] = iai.Comment;
					}
					else
					{
						descriptions[i] = string.Empty;
					}
				}
			}
			else
			{	// struct
				IPreCompileContext precompileContext = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
				LateResolvingEvents levents;
				IIdentifierInfo[] arIdentifierInfo = precompileContext.FindSubelements(_context.ObjectGuid,
					stAccessPath, FindSubelementsFlags.ResolveAlias,
					out levents);

				// When nothing resolves, all three arrays stay null.
				if (arIdentifierInfo != null)
				{
					icons = new Icon[arIdentifierInfo.Length];
					texts = new string[arIdentifierInfo.Length];
					descriptions = new string[arIdentifierInfo.Length];

					for (int i = 0; i < arIdentifierInfo.Length; i++)
					{
						icons[i] = Common.GetIcon(arIdentifierInfo[i]);
						texts[i] = arIdentifierInfo[i].Name;
						if (arIdentifierInfo[i].Comment != null)
						{
							descriptions[i] = arIdentifierInfo[i].Comment;
						}
						else
						{
							descriptions[i] = string.Empty;
						}
					}
				}
			}
		}

		/// <summary>
		/// A line feed commits and Escape cancels, and both return true; every other character
		/// returns false.
		/// </summary>
		private bool EditorUserInputCallback(char c)
		{
			switch ((int)c)
			{
				case '\x000a':
					EndEdit(false);
					return true;
				case '\x001b':
					EndEdit(true);
					return true;
				default:
					return false;
			}
		}

		public bool IsILLine
		{
			get
			{
				return _bIsILLine;
			}
			set
			{
				_bIsILLine = value; // IL line marker
			}
		}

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

		public bool Added
		{
			get
			{
				return _bAdded;
			}
			set
			{
				_bAdded = value;
			}
		}

		public bool Deleted
		{
			get
			{
				return _bDeleted;
			}
			set
			{
				_bDeleted = value;
			}
		}

		public bool Changed
		{
			get
			{
				return _bChanged;
			}
			set
			{
				_bChanged = value;
			}
		}

		public bool Accepted
		{
			get
			{
				return _bAccepted;
			}
			set
			{
				_bAccepted = value;
			}
		}

		public bool DeletedAfter
		{
			get
			{
				return false;
			}
			set
			{
				// stub method
			}
		}

		public bool DeletedBefore
		{
			get
			{
				return false;
			}
			set
			{
				// stub method
			}
		}

		public bool Inserted
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		/// <summary>
		/// Returns Inside only when AcceptDropAt allows it and the point lies inside the cell's
		/// AbsoluteBounds, otherwise None; a null object always gives None.
		/// </summary>
		public Pos GetDropPosition(object objectToDrop, Point p)
		{
			if (objectToDrop == null)
			{
				return Pos.None;
			}

			Rectangle r;

			bool b = AcceptDropAt(objectToDrop, Pos.Inside);
			bool bInClickTarget = Contains(Pos.Inside, p, out r);

			if (b && bInClickTarget)
			{
				return Pos.Inside;
			}
			else
			{
				return Pos.None;
			}
		}

		/// <summary>
		/// Accepts only string objects, only at Pos.Inside, and only when the position type taken
		/// from Tag is none of the three listed values; Tag must hold a boxed long or the cast
		/// throws.
		/// </summary>
		public bool AcceptDropAt(object o, Pos pos)
		{
			if (o == null || !(o is string))
			{	// the obj to drop is always a string
				return false;
			}

			long pid = NWLElementPosition.GetPositionType((long)Tag);

			if (  (pos == Pos.Inside && pid != 17592186044416L)
				&& pid != 35184372088832L
				&& pid != 123145302310912L)
			{	// place for places where drop is allowed
				return true;
			}
			else
			{
				return false;
			}
		}

		public Pos HiddenInsertion
		{
			get
			{
				return Pos.None;
			}
			set
			{
				// stub method
			}
		}

		/// <summary>
		/// A gray box marks an acceptable target, turning light green and one pixel larger when the
		/// drop point is inside the cell.
		/// </summary>
		public void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			if (AcceptDropAt(dropObj, Pos.Inside))
			{
				Rectangle r;
				bool bInClickTarget = Contains(Pos.Inside, dropPoint, out r);

				if (bInClickTarget)
				{
					r.Inflate(1, 1);
				}
			
				Brush bBrush = Brushes.LightGray;
				if (bInClickTarget)
				{
					bBrush = Brushes.LightGreen;
				}
				e.Graphics.FillRectangle(bBrush, r);
				e.Graphics.DrawRectangle(Pens.Black, r);
			}
		}

		/// <summary>
		/// Only Inside is hit-tested, against AbsoluteBounds; other positions return an empty
		/// rectangle and false.
		/// </summary>
		public bool Contains(Pos position, Point p, out Rectangle r)
		{
			if (position == Pos.Inside)
			{
				r = this.AbsoluteBounds;
				bool ret = r.Contains(p);
				return ret;
			}
			else
			{
				r = new Rectangle();
				return false;
			}
		}

		/// <summary>
		/// Neighbour links are kept only as assigned from outside; this class never sets them
		/// itself.
		/// </summary>
		public GfxCell LeftCell
		{
			get
			{
				return _cellLeftNeighbor;
			}
			set
			{
				_cellLeftNeighbor = value;
			}
		}

		public GfxCell RightCell
		{
			get
			{
				return _cellRightNeighbor;
			}
			set
			{
				_cellRightNeighbor = value;
			}
		}

		public GfxCell UpperCell
		{
			get
			{
				return _cellUpperNeighbor;
			}
			set
			{
				_cellUpperNeighbor = value;
			}
		}

		public GfxCell LowerCell
		{
			get
			{
				return _cellLowerNeighbor;
			}
			set
			{
				_cellLowerNeighbor = value;
			}
		}
	}
	#endregion
}
