// Stand-in for the host's IEC text editors and text documents (IECTextEditor, TextDocument, STObject): plain
// text-box-based controls holding the text of an ST snippet or of a single operand line, and line-addressed documents.
namespace PELTELOR.ElreVia.TextDocument
{
	using System;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Core.Objects;

	public interface ITextDocument
	{
		string Text { get; set; }
		int LineCount { get; }
		void SetUniqueIdGenerator(IUniqueIdGenerator idGenerator);
		string GetLineText(int nLine);
		long GetLineId(int nLine);
		int FindLineById(long lId);
		int FindLineByOffset(int nOffset);
		int GetLineStartOffset(int nLine);
	}

	/// <summary>A text split into lines ("\n" separated); every line keeps an id while it stays at its index.</summary>
	public class PlainTextDocument : ITextDocument
	{
		private static long s_nNextId = 1;
		private readonly List<string> _lines = new List<string> { string.Empty };
		private readonly List<long> _ids = new List<long> { s_nNextId++ };
		private IUniqueIdGenerator _idGenerator;

		public string Text
		{
			get { return string.Join("\n", _lines); }
			set
			{
				string[] lines = (value ?? string.Empty).Replace("\r\n", "\n").Split('\n');
				_lines.Clear();
				_lines.AddRange(lines);
				while (_ids.Count > _lines.Count)
				{
					_ids.RemoveAt(_ids.Count - 1);
				}
				while (_ids.Count < _lines.Count)
				{
					_ids.Add(s_nNextId++);
				}
			}
		}

		public int LineCount
		{
			get { return _lines.Count; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return _idGenerator; }
		}

		public void SetUniqueIdGenerator(IUniqueIdGenerator idGenerator)
		{
			_idGenerator = idGenerator;
		}

		public string GetLineText(int nLine)
		{
			return _lines[nLine];
		}

		public long GetLineId(int nLine)
		{
			return _ids[nLine];
		}

		public int FindLineById(long lId)
		{
			return _ids.IndexOf(lId);
		}

		public int FindLineByOffset(int nOffset)
		{
			int nStart = 0;
			for (int i = 0; i < _lines.Count; i++)
			{
				int nEnd = nStart + _lines[i].Length;
				if (nOffset <= nEnd)
				{
					return i;
				}
				nStart = nEnd + 1;
			}
			return _lines.Count - 1;
		}

		public int GetLineStartOffset(int nLine)
		{
			int nStart = 0;
			for (int i = 0; i < nLine && i < _lines.Count; i++)
			{
				nStart += _lines[i].Length + 1;
			}
			return nStart;
		}
	}
}

namespace PELTELOR.ElreVia.STObject
{
	using PELTELOR.ElreVia.TextDocument;

	public interface ISTImplementationObject
	{
		ITextDocument TextDocument { get; }
	}

	public class STImplementationObject : ISTImplementationObject
	{
		private readonly PlainTextDocument _document = new PlainTextDocument();

		public ITextDocument TextDocument
		{
			get { return _document; }
		}
	}
}

namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.InputAssistant;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.TextDocument;

	public enum MonitoringMode
	{
		Disabled,
		AttachedOnline
	}

	public interface ITextDocumentProvider
	{
		ITextDocument GetTextDocument(IObject obj);
	}

	public interface IIECTextEditor
	{
		Control Control { get; }
		int ProjectHandle { get; }
		Guid ObjectGuid { get; }
		void Initialize(IEditor editor, object declarationEditor, object reserved, ITextDocumentProvider textDocumentProvider, MonitoringMode monitoringMode, bool bEmbedded);
		void Reload();
		void Select(long nPosition, int nLength);
		void GetSelection(out long nPosition, out int nLength);
	}

	public interface IIECTextEditor2 : IIECTextEditor
	{
		bool ReadOnly { get; set; }
	}

	/// <summary>
	/// A multi-line text box showing the text document the provider gives for the editor's object;
	/// edits are written back into the document of the object to modify. Positions are
	/// (line id, offset) pairs combined by PositionHelper.
	/// </summary>
	public class IECTextEditor : IIECTextEditor2, IIECTextEditor7, IHasOnlineMode
	{
		private readonly UserControl _control = new UserControl();
		private readonly TextBox _textBox = new TextBox();
		private IEditor _editor;
		private ITextDocumentProvider _provider;
		private bool _bReloading;

		public IECTextEditor()
		{
			_textBox.Multiline = true;
			_textBox.AcceptsTab = true;
			_textBox.AcceptsReturn = true;
			_textBox.ScrollBars = ScrollBars.Both;
			_textBox.WordWrap = false;
			_textBox.Dock = DockStyle.Fill;
			_textBox.Font = new Font(FontFamily.GenericMonospace, 9f);
			_control.Controls.Add(_textBox);
			// mono gives the text box a one-line height when its window is made: lay it out again
			_textBox.HandleCreated += (s, e) => _control.PerformLayout();
			_textBox.TextChanged += OnTextBoxTextChanged;
			_textBox.KeyDown += (s, e) => { if (KeyDown != null) KeyDown(this, e); };
			_textBox.KeyUp += (s, e) => { if (KeyUp != null) KeyUp(this, e); };
		}

		public event EventHandler TextChanged;
		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;

		public Control Control
		{
			get { return _control; }
		}

		public int ProjectHandle
		{
			get { return _editor != null ? _editor.ProjectHandle : -1; }
		}

		public Guid ObjectGuid
		{
			get { return _editor != null ? _editor.ObjectGuid : Guid.Empty; }
		}

		public bool ReadOnly
		{
			get { return _textBox.ReadOnly; }
			set { _textBox.ReadOnly = value; }
		}

		public OnlineState OnlineState { get; set; }

		/// <summary>True once the embedding editor asked not to show the implicit return at the end of the text.</summary>
		public bool ImplicitReturnDisabled { get; private set; }

		public void DisableImplicitReturn()
		{
			ImplicitReturnDisabled = true;
		}

		public void Initialize(IEditor editor, object declarationEditor, object reserved, ITextDocumentProvider textDocumentProvider, MonitoringMode monitoringMode, bool bEmbedded)
		{
			_editor = editor;
			_provider = textDocumentProvider;
		}

		public void Reload()
		{
			ITextDocument document = GetDocument(false);
			_bReloading = true;
			try
			{
				_textBox.Text = document != null ? document.Text.Replace("\n", "\r\n") : string.Empty;
			}
			finally
			{
				_bReloading = false;
			}
		}

		public void Select(long nPosition, int nLength)
		{
			ITextDocument document = GetDocument(false);
			if (document == null)
			{
				return;
			}
			long lLineId;
			short nOffset;
			PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(nPosition, out lLineId, out nOffset);
			int nLine = document.FindLineById(lLineId);
			if (nLine < 0)
			{
				return;
			}
			// the text box counts "\r\n" per line break, the document "\n"
			int nStart = document.GetLineStartOffset(nLine) + nLine + nOffset;
			_textBox.Select(Math.Min(nStart, _textBox.TextLength), Math.Max(0, nLength));
			_textBox.ScrollToCaret();
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			ITextDocument document = GetDocument(false);
			nPosition = -1;
			nLength = _textBox.SelectionLength;
			if (document == null)
			{
				return;
			}
			string stBefore = _textBox.Text.Substring(0, Math.Min(_textBox.SelectionStart, _textBox.TextLength));
			int nLine = stBefore.Split('\n').Length - 1;
			int nOffset = stBefore.Length - (stBefore.LastIndexOf('\n') + 1);
			nPosition = PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(document.GetLineId(nLine), (short)nOffset);
		}

		private ITextDocument GetDocument(bool bToModify)
		{
			if (_editor == null || _provider == null)
			{
				return null;
			}
			IMetaObject mo = bToModify ? _editor.GetObjectToModify() : _editor.GetObjectToRead();
			return mo != null ? _provider.GetTextDocument(mo.Object) : null;
		}

		private void OnTextBoxTextChanged(object sender, EventArgs e)
		{
			if (_bReloading)
			{
				return;
			}
			ITextDocument document = GetDocument(true);
			if (document != null)
			{
				document.Text = _textBox.Text.Replace("\r\n", "\n");
			}
			if (TextChanged != null)
			{
				// a change of the text itself (not of its look)
				TextChanged(this, new PELTELOR.ElreVia.Controls.Controls.ContentChangedEventArgs());
			}
		}
	}

	public interface ISingleLineIECTextEditor
	{
		Control Control { get; }
		string Text { get; set; }
		int SelectionStart { get; }
		int SelectionLength { get; }
		void Select(int nStart, int nLength);
	}

	public interface ISingleLineIECTextEditor2 : ISingleLineIECTextEditor
	{
		IInputAssistantCategory[] InputAssistantCategories { get; set; }
		Rectangle Bounds { get; set; }
		Color BackColor { get; set; }
		Font Font { get; set; }
		Color ForeColor { get; set; }
		event KeyEventHandler KeyDown;
		event KeyEventHandler KeyUp;
		void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback callback);
		void SetUserInputCallback(UserInputCallback callback);
		void SelectAll();
	}

	public interface ISingleLineIECTextEditor4 : ISingleLineIECTextEditor2
	{
		void SetInputAssistantArgumentsFormatters(IInputAssistantArgumentsFormatter functionFormatter, IInputAssistantArgumentsFormatter functionBlockFormatter, IInputAssistantArgumentsFormatter methodFormatter, IInputAssistantArgumentsFormatter programFormatter, IInputAssistantArgumentsFormatter actionFormatter);
	}

	public interface ISingleLineIECTextEditor8 : ISingleLineIECTextEditor4
	{
		bool ConsiderIntelliSenseOptions { get; set; }
	}

	public interface ISingleLineIECTextEditor11 : ISingleLineIECTextEditor8
	{
		void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback2 callback);
	}

	/// <summary>
	/// A one-line text box. Typed characters go first to the user input callback (Enter as '\n',
	/// Escape as 27); '.' and Ctrl+Space list the items the IntelliSense callback gives for the
	/// access path before the caret.
	/// </summary>
	[TypeGuid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}")]
	public class SingleLineIECTextEditor : ISingleLineIECTextEditor11
	{
		private readonly TextBox _textBox = new TextBox();
		private IntelliSenseItemsCallback _itemsCallback;
		private IntelliSenseItemsCallback2 _itemsCallback2;
		private UserInputCallback _userInputCallback;

		public SingleLineIECTextEditor()
		{
			_textBox.BorderStyle = BorderStyle.None;
			_textBox.KeyDown += OnKeyDown;
			_textBox.KeyUp += (s, e) => { if (KeyUp != null) KeyUp(s, e); };
			_textBox.KeyPress += OnKeyPress;
		}

		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;

		public Control Control
		{
			get { return _textBox; }
		}

		public string Text
		{
			get { return _textBox.Text; }
			set { _textBox.Text = value; }
		}

		public int SelectionStart
		{
			get { return _textBox.SelectionStart; }
		}

		public int SelectionLength
		{
			get { return _textBox.SelectionLength; }
		}

		public IInputAssistantCategory[] InputAssistantCategories { get; set; }

		public Rectangle Bounds
		{
			get { return _textBox.Bounds; }
			set { _textBox.Bounds = value; }
		}

		public Color BackColor
		{
			get { return _textBox.BackColor; }
			set { _textBox.BackColor = value; }
		}

		public Font Font
		{
			get { return _textBox.Font; }
			set { _textBox.Font = value; }
		}

		public Color ForeColor
		{
			get { return _textBox.ForeColor; }
			set { _textBox.ForeColor = value; }
		}

		public bool ConsiderIntelliSenseOptions { get; set; }

		/// <summary>Formatters for function, function block, method, program and action calls; this plain editor inserts names only.</summary>
		private IInputAssistantArgumentsFormatter[] _argumentsFormatters;

		public void Select(int nStart, int nLength)
		{
			_textBox.Select(nStart, nLength);
		}

		public void SelectAll()
		{
			_textBox.SelectAll();
		}

		public void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback callback)
		{
			_itemsCallback = callback;
		}

		public void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback2 callback)
		{
			_itemsCallback2 = callback;
		}

		public void SetUserInputCallback(UserInputCallback callback)
		{
			_userInputCallback = callback;
		}

		public void SetInputAssistantArgumentsFormatters(IInputAssistantArgumentsFormatter functionFormatter, IInputAssistantArgumentsFormatter functionBlockFormatter, IInputAssistantArgumentsFormatter methodFormatter, IInputAssistantArgumentsFormatter programFormatter, IInputAssistantArgumentsFormatter actionFormatter)
		{
			_argumentsFormatters = new[] { functionFormatter, functionBlockFormatter, methodFormatter, programFormatter, actionFormatter };
		}

		/// <summary>The key events come from the editor's control (the cell's key handler finds its panel through it).</summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// The handlers find the edited cell's panel and editor from the text box (the sender).
			if (KeyDown != null)
			{
				KeyDown(sender, e);
			}
			if (!e.Handled && e.Control && e.KeyCode == Keys.Space)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				ShowItems(false);
			}
		}

		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			char c = e.KeyChar == '\r' ? '\n' : e.KeyChar;
			if (_userInputCallback != null && _userInputCallback(c))
			{
				e.Handled = true;
				return;
			}
			if (c == '.')
			{
				_textBox.SelectedText = ".";
				e.Handled = true;
				ShowItems(true);
			}
		}

		/// <summary>Lists the items for the access path before the caret; choosing one replaces the partial name.</summary>
		private void ShowItems(bool bAfterDot)
		{
			if (_itemsCallback == null && _itemsCallback2 == null)
			{
				return;
			}
			string stBefore = _textBox.Text.Substring(0, _textBox.SelectionStart);
			int nStart = stBefore.Length;
			while (nStart > 0 && (char.IsLetterOrDigit(stBefore[nStart - 1]) || stBefore[nStart - 1] == '_'))
			{
				nStart--;
			}
			int nPathStart = nStart;
			while (nPathStart > 0 && (char.IsLetterOrDigit(stBefore[nPathStart - 1]) || stBefore[nPathStart - 1] == '_' || stBefore[nPathStart - 1] == '.'))
			{
				nPathStart--;
			}
			string stAccessPath = stBefore.Substring(nPathStart, nStart - nPathStart).TrimEnd('.');
			string stPartial = stBefore.Substring(nStart);
			Icon[] icons;
			string[] texts;
			string[] insertionTexts = null;
			string[] descriptions;
			bool bKeywords;
			if (_itemsCallback2 != null)
			{
				_itemsCallback2(stAccessPath, out icons, out texts, out insertionTexts, out descriptions, out bKeywords);
			}
			else
			{
				_itemsCallback(stAccessPath, out icons, out texts, out descriptions, out bKeywords);
			}
			if (texts == null || texts.Length == 0)
			{
				return;
			}
			ContextMenuStrip menu = new ContextMenuStrip();
			for (int i = 0; i < texts.Length; i++)
			{
				if (!texts[i].StartsWith(stPartial, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string stInsert = insertionTexts != null && insertionTexts[i] != null ? insertionTexts[i] : texts[i];
				ToolStripMenuItem item = new ToolStripMenuItem(texts[i], icons != null && icons[i] != null ? icons[i].ToBitmap() : null);
				item.ToolTipText = descriptions != null ? descriptions[i] : null;
				item.Click += (s, e) =>
				{
					_textBox.Select(nStart, stPartial.Length);
					_textBox.SelectedText = stInsert;
				};
				menu.Items.Add(item);
			}
			if (menu.Items.Count > 0)
			{
				menu.Show(_textBox, new Point(0, _textBox.Height));
			}
		}
	}
}
