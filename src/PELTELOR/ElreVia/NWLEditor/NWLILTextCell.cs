/*
 * Shows one instruction-list text line and routes keys from its inline text box to the surrounding
 * NWLEditor. Painting fills the cell, light gray when the editor reports it under the mouse, then
 * draws the text, a coloured status frame, the focus mark and message indication. Navigation keys
 * first end the inline edit and then call the matching editor move.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.BasicNWLEditor;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.NWLEditor
{
    class NWLILTextCell : NWLTextCell
    {
        /// <summary>
        /// Stored and returned only; nothing in this class reads it.
        /// </summary>
        int _iLineNum;

        public int LineNum
        {
            set { _iLineNum = value; }
            get { return _iLineNum; }
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            Color color = ForeColor;
            // A transparent back colour stays transparent even when selected; otherwise selection
            // uses the same pink as box cells.
            Color backColor = (BackColor == Color.Transparent) ? 
                              Color.Transparent :
                              (Selected ? Color.FromArgb(247, 226, 234) : BackColor);
            InitFormat();
            Brush brush = PaintObjects.GetBrush(color);
            if (Control.Parent is NWLEditor)
            {
                if((Control.Parent as NWLEditor).CellUnderMouse == this)
                    e.Graphics.FillRectangle(Brushes.LightGray,AbsoluteBounds);
                else
                    e.Graphics.FillRectangle(PaintObjects.GetBrush(backColor), AbsoluteBounds);
            }
            else
                e.Graphics.FillRectangle(PaintObjects.GetBrush(backColor), AbsoluteBounds);
            e.Graphics.DrawString(Text, Font, brush, AbsoluteBounds, _format);
            // Fixed status colours, chosen in the order added, deleted, changed, accepted;
            // Transparent means no frame. The frame is shrunk 1 px at top and bottom so it stays
            // within the line.
            Color cAddDelCh = Color.Transparent;
            if (_bAdded)
                cAddDelCh = Color.Green;
            else if (_bDeleted)
                cAddDelCh = Color.Blue;
            else if (_bChanged)
                cAddDelCh = Color.Red;
            else if (_bAccepted)
                cAddDelCh = Color.Gold;
            if (cAddDelCh != Color.Transparent)
            {
                Rectangle rect = AbsoluteBounds;
                rect.Inflate(0, -1);
                e.Graphics.DrawRectangle(PaintObjects.GetThickPen(cAddDelCh), rect);
            }

            if (Focused)
            {
                Rectangle rect = AbsoluteBounds;
                rect.Inflate(-1, -1);
                ControlPaint.DrawFocusRectangle(e.Graphics, rect, color, backColor);
            }

            DrawMessageIndication(e.Graphics);
        }

        protected override void OnInlineTextBoxKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The editor is three Parent steps above the inline text box that raises the event.
            NWLEditor editor = (sender as Control).Parent.Parent.Parent as NWLEditor;
            // Ctrl+Return ends the edit and inserts a new line, passing the current selection as
            // arguments after a leading "Down".
            if (e.KeyCode == Keys.Return && e.Control)
            {
                EndEdit(false);
                LList<String> args = new LList<string>();
                editor.GetSelectionAsArgument(args, false);                
                args.Insert(0, Pos.Down.ToString());                
                editor.InsertILLine(args.ToArray());                
            }
            else if (e.KeyCode == Keys.Down)
            {
                // Down leaves the cell only for single-line text, an active selection, or when no
                // line break follows the caret, i.e. on the last line.
                if (!_bMultiLine || 
                    SelectionLength != 0 ||
                    _textEditor.Text.IndexOf("\r\n", SelectionStart) < 0)
                {
                    EndEdit(false);
                    editor.MoveDown();
                }
            }
            else if (e.KeyCode == Keys.Up)
            {
                // Up leaves when the first break at or after the caret is the text's first break,
                // i.e. the caret is on the first line; in "a\r\nb" a caret at 0 moves up, one at 3
                // stays.
                if (!_bMultiLine || 
                    SelectionLength != 0 ||
                    _textEditor.Text.IndexOf("\r\n", SelectionStart) == _textEditor.Text.IndexOf("\r\n"))
                {
                    EndEdit(false);
                    editor.MoveUp();
                }
            }
            else if (e.KeyCode == Keys.Tab && !e.Shift)
            {
                EndEdit(false);
                editor.MoveRight();
            }
            else if (e.KeyCode == Keys.Tab && e.Shift)
            {
                EndEdit(false);
                editor.MoveLeft();
            }
            else if (e.KeyCode == Keys.Left)
            {
                // Left and Right leave the cell only at the very start or end of the text;
                // otherwise the caret moves within the text.
                if (SelectionStart == 0)
                {
                    EndEdit(false);
                    editor.MoveLeft();
                }
            }
            else if (e.KeyCode == Keys.Right)
            {
                if (SelectionStart + SelectionLength == TextLength)
                {
                    EndEdit(false);
                    editor.MoveRight();
                }
            }
            else if (e.KeyCode == Keys.Prior && !e.Control && !e.Shift)
            {
                // Page and document jumps fire only without the modifiers that extend a selection;
                // other keys are not handled here.
                EndEdit(false);
                editor.PageUp();
            }
            else if (e.KeyCode == Keys.Next && !e.Control && !e.Shift)
            {
                EndEdit(false);
                editor.PageDown();
            }
            else if (e.KeyCode == Keys.Home && e.Control && !e.Shift)
            {
                EndEdit(false);
                editor.BeginOfDocument();
            }
            else if (e.KeyCode == Keys.End && e.Control && !e.Shift)
            {
                EndEdit(false);
                editor.EndOfDocument();
            }
        }
    }
}
