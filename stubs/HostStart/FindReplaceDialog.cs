// Stand-in host program: the host's find/replace. It searches the texts of the object's elements (operands,
// box types, IL lines) and drives the editor through IEditorBasedFindReplace (Select, GetSelection, Mark,
// UnmarkAll, UndoableReplace).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.HostStart
{
	public class FindReplaceDialog : Form
	{
		private static readonly object MarkTag = new object();
		private readonly Func<PELTELOR.ElreVia.NWLEditor.NWLEditor> _editor;
		private readonly TextBox _findText = new TextBox();
		private readonly TextBox _replaceText = new TextBox();
		private readonly Label _result = new Label();

		public FindReplaceDialog(Func<PELTELOR.ElreVia.NWLEditor.NWLEditor> editor)
		{
			_editor = editor;
			Text = "Find/Replace";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ClientSize = new Size(420, 130);
			StartPosition = FormStartPosition.Manual;
			Location = new Point(700, 80);
			ShowInTaskbar = false;
			Controls.Add(new Label { Text = "Find:", Left = 8, Top = 12, Width = 60 });
			Controls.Add(new Label { Text = "Replace:", Left = 8, Top = 42, Width = 60 });
			_findText.SetBounds(70, 8, 200, 22);
			_replaceText.SetBounds(70, 38, 200, 22);
			_result.SetBounds(8, 100, 270, 22);
			Controls.Add(_findText);
			Controls.Add(_replaceText);
			Controls.Add(_result);
			AddButton("Find next", 8, (s, e) => FindNext());
			AddButton("Replace", 40, (s, e) => Replace());
			AddButton("Replace all", 72, (s, e) => ReplaceAll());
			AddButton("Mark all", 104, (s, e) => MarkAll());
			AcceptButton = (Button)Controls[Controls.Count - 4];
		}

		private void AddButton(string stText, int nTop, EventHandler click)
		{
			Button button = new Button { Text = stText, Left = 290, Top = nTop, Width = 120, Height = 26 };
			button.Click += click;
			Controls.Add(button);
		}

		public string FindText
		{
			get { return _findText.Text; }
			set { _findText.Text = value; }
		}

		public string ReplaceText
		{
			get { return _replaceText.Text; }
			set { _replaceText.Text = value; }
		}

		public string Result
		{
			get { return _result.Text; }
		}

		/// <summary>The matches in the object, network after network: (position, length).</summary>
		public List<KeyValuePair<long, int>> FindAll()
		{
			List<KeyValuePair<long, int>> matches = new List<KeyValuePair<long, int>>();
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = _editor();
			string stFind = _findText.Text;
			if (editor == null || stFind.Length == 0)
			{
				return matches;
			}
			foreach (INWLItem item in NWLModelHelper.AllItems(Implementation(editor).NetworkList))
			{
				string stText = TextOf(item);
				for (int i = stText.IndexOf(stFind, StringComparison.OrdinalIgnoreCase); i >= 0; i = stText.IndexOf(stFind, i + stFind.Length, StringComparison.OrdinalIgnoreCase))
				{
					matches.Add(new KeyValuePair<long, int>(PositionHelper.CombinePosition(item.Id, (short)i), stFind.Length));
				}
			}
			return matches;
		}

		private static string TextOf(INWLItem item)
		{
			IOperand operand = item as IOperand;
			if (operand != null)
			{
				return operand.OperandExpr ?? string.Empty;
			}
			IBoxTreeBox box = item as IBoxTreeBox;
			if (box != null)
			{
				return box.BoxType ?? string.Empty;
			}
			return string.Empty;
		}

		private static INWLImplementationObject Implementation(IEditor editor)
		{
			PELTELOR.ElreVia.POUObject.IPOUObject pou = editor.GetObjectToRead().Object as PELTELOR.ElreVia.POUObject.IPOUObject;
			return pou != null ? pou.Implementation as INWLImplementationObject : editor.GetObjectToRead().Object as INWLImplementationObject;
		}

		/// <summary>Selects the first match after the editor's selection (wrapping round).</summary>
		public bool FindNext()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = _editor();
			List<KeyValuePair<long, int>> matches = FindAll();
			if (editor == null || matches.Count == 0)
			{
				_result.Text = "Not found: " + _findText.Text;
				return false;
			}
			long nPosition;
			int nLength;
			editor.GetSelection(out nPosition, out nLength);
			int nIndex = (matches.FindIndex(m => m.Key == nPosition) + 1) % matches.Count;
			KeyValuePair<long, int> match = matches[nIndex];
			editor.Select(match.Key, match.Value);
			_result.Text = "Found " + (matches.IndexOf(match) + 1) + " of " + matches.Count;
			return true;
		}

		/// <summary>Replaces the selected match (if the selection is one) and goes to the next.</summary>
		public bool Replace()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = _editor();
			if (editor == null)
			{
				return false;
			}
			long nPosition;
			int nLength;
			editor.GetSelection(out nPosition, out nLength);
			bool bReplaced = false;
			foreach (KeyValuePair<long, int> match in FindAll())
			{
				if (match.Key == nPosition)
				{
					bReplaced = editor.UndoableReplace(match.Key, match.Value, _replaceText.Text);
					break;
				}
			}
			FindNext();
			return bReplaced;
		}

		/// <summary>Replaces every match, last first so that earlier positions stay valid.</summary>
		public int ReplaceAll()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = _editor();
			List<KeyValuePair<long, int>> matches = FindAll();
			int nCount = 0;
			for (int i = matches.Count - 1; i >= 0 && editor != null; i--)
			{
				if (editor.UndoableReplace(matches[i].Key, matches[i].Value, _replaceText.Text))
				{
					nCount++;
				}
			}
			_result.Text = "Replaced " + nCount;
			return nCount;
		}

		/// <summary>Marks every match in the editor (the marks of an earlier search are removed).</summary>
		public int MarkAll()
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = _editor();
			if (editor == null)
			{
				return 0;
			}
			editor.UnmarkAll(MarkTag);
			List<KeyValuePair<long, int>> matches = FindAll();
			foreach (KeyValuePair<long, int> match in matches)
			{
				editor.Mark(match.Key, match.Value, MarkTag);
			}
			_result.Text = "Marked " + matches.Count;
			return matches.Count;
		}
	}
}
