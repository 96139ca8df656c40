// Stand-in for the host's graphical cell controls (Controls.Controls): the text, box, container and framed text cells.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>
	/// A cell that shows its text and edits it in place: BeginEdit opens a text box over the cell,
	/// Enter (or leaving the box) commits, Esc cancels.
	/// </summary>
	public class GfxTextCell : GfxCell
	{
		protected StringFormat _format;
		protected StringAlignment _alignment = StringAlignment.Center;
		private bool _bEditable = true;
		private TextBox _editBox;

		public GfxTextCell()
		{
		}

		public GfxTextCell(GfxCellAttributes attributes)
			: base(attributes)
		{
		}

		public virtual bool Editable
		{
			get { return _bEditable; }
			set { _bEditable = value; }
		}

		protected void InitFormat()
		{
			if (_format == null)
			{
				_format = new StringFormat(StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.LineAlignment = StringAlignment.Center;
				_format.Trimming = StringTrimming.EllipsisCharacter;
			}
		}

		protected virtual void OnBeforeEdit(CancelEventArgs e)
		{
		}

		/// <summary>
		/// Called with the pending text before it is taken over; cancelling keeps the edit open.
		/// </summary>
		protected virtual void OnAfterEdit(CancelEventArgs e)
		{
		}

		public virtual bool BeginEdit()
		{
			if (_editBox != null)
			{
				return true;
			}
			GfxEdControl control = Control;
			if (!Editable || control == null)
			{
				return false;
			}
			CancelEventArgs args = new CancelEventArgs();
			OnBeforeEdit(args);
			if (args.Cancel)
			{
				return false;
			}
			Rectangle r = control.RectangleToControl(AbsoluteBounds);
			Font font = Font;
			if (control.ZoomFactor != 1.0f)
			{
				font = new Font(font.FontFamily, font.Size * control.ZoomFactor, font.Style);
			}
			_editBox = new TextBox();
			_editBox.BorderStyle = BorderStyle.FixedSingle;
			_editBox.Font = font;
			_editBox.ForeColor = ForeColor;
			_editBox.BackColor = BackColor == Color.Transparent ? Color.White : BackColor;
			_editBox.Bounds = new Rectangle(r.X, r.Y, Math.Max(r.Width, 20), r.Height);
			_editBox.Text = Text;
			_editBox.KeyDown += OnEditBoxKeyDown;
			_editBox.Leave += OnEditBoxLeave;
			control.Controls.Add(_editBox);
			_editBox.SelectAll();
			_editBox.Focus();
			return true;
		}

		private void OnEditBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				FinishEdit(false);
			}
			else if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				FinishEdit(true);
			}
		}

		private void OnEditBoxLeave(object sender, EventArgs e)
		{
			FinishEdit(false);
		}

		/// <summary>
		/// Closes the edit box. Unless cancelled, the text is taken over, which raises TextChanged.
		/// </summary>
		private bool FinishEdit(bool bCancel)
		{
			TextBox box = _editBox;
			if (box == null)
			{
				return true;
			}
			string stText = box.Text;
			if (!bCancel)
			{
				CancelEventArgs args = new CancelEventArgs();
				OnAfterEdit(args);
				if (args.Cancel)
				{
					return false;
				}
			}
			_editBox = null;
			box.KeyDown -= OnEditBoxKeyDown;
			box.Leave -= OnEditBoxLeave;
			GfxEdControl control = Control;
			if (control != null)
			{
				control.Controls.Remove(box);
				control.Focus();
			}
			box.Dispose();
			if (!bCancel)
			{
				Text = stText;
			}
			Invalidate();
			return true;
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			// A click on the cell that already had the focus starts editing.
			if (Control != null && Control.ClickedCellWasFocused == this && Focused)
			{
				BeginEdit();
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			FinishEdit(false);
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			InitFormat();
			Rectangle r = AbsoluteBounds;
			Color back = Selected ? SystemColors.Highlight : BackColor;
			Color fore = Selected ? SystemColors.HighlightText : ForeColor;
			if (back != Color.Transparent)
			{
				using (Brush b = new SolidBrush(back))
				{
					e.Graphics.FillRectangle(b, r);
				}
			}
			using (Brush b = new SolidBrush(fore))
			{
				e.Graphics.DrawString(Text, Font, b, r, _format);
			}
			if (Focused)
			{
				Rectangle f = r;
				f.Inflate(-1, -1);
				ControlPaint.DrawFocusRectangle(e.Graphics, f, fore, back == Color.Transparent ? Color.White : back);
			}
		}

		public override Size GetPreferredSize(Graphics measurementGraphics)
		{
			InitFormat();
			string st = string.IsNullOrEmpty(Text) ? " " : Text;
			SizeF size = measurementGraphics.MeasureString(st, Font, new SizeF(32767f, 32767f), _format);
			return new Size((int)Math.Ceiling(size.Width) + 4, (int)Math.Ceiling(size.Height) + 2);
		}
	}

	/// <summary>
	/// A framed box: filled with the back colour and outlined with the fore colour; the focus frame is
	/// drawn above the cells.
	/// </summary>
	public class GfxBoxCell : GfxCell
	{
		public GfxBoxCell()
		{
		}

		public GfxBoxCell(GfxCellAttributes attributes)
			: base(attributes)
		{
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Rectangle r = AbsoluteBounds;
			Color back = BackColor;
			if (back != Color.Transparent)
			{
				using (Brush b = new SolidBrush(back))
				{
					e.Graphics.FillRectangle(b, r);
				}
			}
			using (Pen p = new Pen(Selected ? SystemColors.Highlight : ForeColor, Selected ? 2 : 1))
			{
				e.Graphics.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}

		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			if (Focused)
			{
				Rectangle r = AbsoluteBounds;
				r.Inflate(1, 1);
				ControlPaint.DrawFocusRectangle(e.Graphics, r);
			}
		}
	}

	/// <summary>
	/// A cell that groups child cells; it paints only its back colour.
	/// </summary>
	public class GfxContainerCell : GfxCell
	{
		public GfxContainerCell()
		{
		}

		public GfxContainerCell(GfxCellAttributes attributes)
			: base(attributes)
		{
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Color back = BackColor;
			if (back != Color.Transparent)
			{
				using (Brush b = new SolidBrush(back))
				{
					e.Graphics.FillRectangle(b, AbsoluteBounds);
				}
			}
		}
	}

	/// <summary>
	/// A read-only text in a frame.
	/// </summary>
	public class GfxFramedTextCell : GfxCell
	{
		protected StringFormat _format;
		protected StringAlignment _alignment = StringAlignment.Center;

		public GfxFramedTextCell()
		{
		}

		public GfxFramedTextCell(GfxCellAttributes attributes)
			: base(attributes)
		{
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			if (_format == null)
			{
				_format = new StringFormat(StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.LineAlignment = StringAlignment.Center;
			}
			Rectangle r = AbsoluteBounds;
			if (BackColor != Color.Transparent)
			{
				using (Brush b = new SolidBrush(BackColor))
				{
					e.Graphics.FillRectangle(b, r);
				}
			}
			using (Brush b = new SolidBrush(ForeColor))
			{
				e.Graphics.DrawString(Text, Font, b, r, _format);
			}
			using (Pen p = new Pen(ForeColor))
			{
				e.Graphics.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}

		public override Size GetPreferredSize(Graphics measurementGraphics)
		{
			string st = string.IsNullOrEmpty(Text) ? " " : Text;
			SizeF size = measurementGraphics.MeasureString(st, Font);
			return new Size((int)Math.Ceiling(size.Width) + 6, (int)Math.Ceiling(size.Height) + 4);
		}
	}
}
