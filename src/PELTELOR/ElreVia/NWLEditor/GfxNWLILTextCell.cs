/*
 * Text cell for instruction-list lines. It paints its text with hover, selection and
 * modification-state highlighting. During inline editing it turns navigation keys into editor
 * moves. Each handled key calls EndEdit(false) before asking the editor to act, and keys not
 * matched fall through untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class GfxNWLILTextCell : GfxNWLTextCell
	{
		private int _iLineNum;
		public int LineNum {
			get { return _iLineNum; }
			set { _iLineNum = value; }
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Color foreColor = base.ForeColor;
			// A transparent background stays transparent even when the cell is selected.
			Color backColor = (base.BackColor == Color.Transparent) ? Color.Transparent : (base.Selected ? Color.FromArgb(247, 226, 234) : base.BackColor);
			base.InitFormat();
			Brush textBrush = PaintObjects.GetBrush(foreColor);
			// A hovered cell gets light gray instead of its background.
			if(base.Control.Parent is NWLEditor && ((NWLEditor)base.Control.Parent).CellUnderMouse == this)
			{
				e.Graphics.FillRectangle(Brushes.LightGray, AbsoluteBounds);
			}
			else
			{
				e.Graphics.FillRectangle(PaintObjects.GetBrush(backColor), AbsoluteBounds);
			}			
			e.Graphics.DrawString(Text, Font, textBrush, AbsoluteBounds, _format);
			// Outline priority is added, deleted, changed, accepted; only one color is drawn.
			Color outlineColor = Color.Transparent;
			if(_bAdded)
			{
				outlineColor = Color.Green;
			}
			else if(_bDeleted)
			{
				outlineColor = Color.Blue;
			}
			else if(_bChanged)
			{
				outlineColor = Color.Red;
			}
			else if(_bAccepted)
			{
				outlineColor = Color.Gold;
			}
			if(outlineColor != Color.Transparent)
			{
				Rectangle outlineRect = AbsoluteBounds;
				// Pulls top and bottom in by one pixel so the thick pen stays within the line
				// height.
				outlineRect.Inflate(0, -1);
				e.Graphics.DrawRectangle(PaintObjects.GetThickPen(outlineColor), outlineRect);
			}
			if(Focused)
			{
				Rectangle rect = AbsoluteBounds;
				rect.Inflate(-1, -1);
				ControlPaint.DrawFocusRectangle(e.Graphics, rect, foreColor, backColor);
			}
		}
		protected override void OnInlineTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			Control ctrl = sender as Control;
			Control p = ctrl.Parent;
			// The editor is expected two levels above the text box's parent; a different nesting
			// gives null here.
			NWLEditor ed = p.Parent.Parent as NWLEditor;
			if(e.KeyCode == Keys.Return && e.Control)
			{
				EndEdit(false);
				// Ctrl+Return inserts a new instruction-list line below this one.
				ed.ExecuteCommand(Common.GUID_COMMANDINSERTILLINE, new string[] { Pos.Down.ToString(), null });
			}
			else if(e.KeyCode == Keys.Down && (!_bMultiLine || SelectionLength != 0 || _textEditor.Text.IndexOf("\r\n", SelectionStart) < 0))
			{
				// Down leaves the cell only when the caret cannot move down in the text:
				// single-line, text selected, or no line break after the caret.
				EndEdit(false);
				ed.MoveDown();
			}
			else if(e.KeyCode == Keys.Up && (!_bMultiLine || SelectionLength != 0 || _textEditor.Text.IndexOf("\r\n", SelectionStart) == _textEditor.Text.IndexOf("\r\n")))
			{
				// Up leaves when the first line break after the caret is the text's first one,
				// meaning the caret is on the first line.
				EndEdit(false);
				ed.MoveUp();
			}
			else if(e.KeyCode == Keys.Tab && !e.Shift)
			{
				EndEdit(false);
				ed.MoveRight();
			}
			else if(e.KeyCode == Keys.Tab && e.Shift)
			{
				EndEdit(false);
				ed.MoveLeft();
			}
			else if(e.KeyCode == Keys.Left && SelectionStart == 0)
			{
				// Left leaves only at the start of the text, and Right only when the selection
				// ends at the last character.
				EndEdit(false);
				ed.MoveLeft();
			}
			else if(e.KeyCode == Keys.Right && SelectionStart + SelectionLength == TextLength)
			{
				EndEdit(false);
				ed.MoveRight();
			}
			else if(e.KeyCode == Keys.Prior && !e.Control && !e.Shift)
			{
				EndEdit(false);
				ed.PageUp();
			}
			else if(e.KeyCode == Keys.Next && !e.Control && !e.Shift)
			{
				EndEdit(false);
				ed.PageDown();
			}
			else if(e.KeyCode == Keys.Home && e.Control && !e.Shift)
			{
				// Ctrl+Home and Ctrl+End jump to the document start or end; Shift combinations are
				// left to the text box.
				EndEdit(false);
				ed.BeginOfDocument();
			}
			else if(e.KeyCode == Keys.End && e.Control && !e.Shift)
			{
				EndEdit(false);
				ed.EndOfDocument();
			}
		}
	}
}
