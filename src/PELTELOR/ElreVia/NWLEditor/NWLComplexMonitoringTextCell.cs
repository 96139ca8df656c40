/*
 * Paints read-only monitoring cells that show an online value in the NWL editor, and connects them
 * to monitoring. NWLMonitoringTextCell fills and frames its bounds, draws an F or C badge when no
 * auxiliary cell is attached, then draws the value text, an optional modifier glyph or diagonal,
 * and a triangle marker when Shortened is set. NWLComplexMonitoringTextCell replaces that painting
 * with a three-part layout: left and right labels in the network font around a framed, centred
 * value box in the monitoring font. Register extracts the variable reference from the online
 * value, directly or through a negation, and adds the cell to a MonitoringHelper. Double-clicking
 * a plain monitoring cell asks the parent NWLEditor to prepare a value, while the complex cell
 * ignores double-clicks.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.SelectionFilters;
using PELTELOR.ElreVia.Controls.ChoiceFilters;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class NWLComplexMonitoringTextCell : NWLMonitoringTextCell, IHasOnlineValue
	{
		#region fields
		/// <summary>
		/// Label texts drawn to the left and right of the middle value box; both start as empty
		/// strings.
		/// </summary>
		private string _stLeftPart = string.Empty;
		private string _stRightPart = string.Empty;
		#endregion

		public NWLComplexMonitoringTextCell(INWLOnlineValue onlineValue)
			: base(onlineValue)
		{
		}
		#region properties
		public string LeftPart
		{
			set
			{ _stLeftPart = value; }
			get
			{ return _stLeftPart; }
		}

		public string RightPart
		{
			set
			{ _stRightPart = value; }
			get
			{ return _stRightPart; }
		}

		#endregion

		#region methodss
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Color foreColor = this.ForeColor;
			// Colour for the box frame and the triangle marker: the darkened background, or the
			// fore colour itself when it is red or cyan.
			Color pen = ControlPaint.Dark(this.BackColor);
			Rectangle bounds = this.AbsoluteBounds;
			if ((foreColor == Color.Red) || (foreColor == Color.Cyan))
				pen = foreColor;

			// The shared _format is created once, and its Alignment is changed in place during
			// painting (Near for the labels, Center for the value), so each paint sets it again
			// before drawing.
			if (_format == null)
			{
				_format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
				_format.Alignment = StringAlignment.Near;
				_format.LineAlignment = StringAlignment.Center;
			}

			int leftOffset = (int)e.Graphics.MeasureString(_stLeftPart, Attr.FontNetwork).Width;
			int rightOffset = (int)e.Graphics.MeasureString(_stRightPart, Attr.FontNetwork).Width;
			SizeF textSize = e.Graphics.MeasureString(this.Text, Attr.FontMonitoring);
			// The value box gets whatever width the labels leave, e.g. cell width 100, left label
			// 20, right label 15 gives 65; it can go negative when the labels are wider than the
			// cell.
			int middleWidth = AbsoluteBounds.Width - leftOffset - rightOffset;

			using (System.Drawing.Brush textBrush = new SolidBrush(foreColor))
			{
				_format.Alignment = StringAlignment.Near;
				// The left label rectangle is two pixels wider than the measured text and one
				// pixel taller than the cell.
				bounds = new Rectangle(new Point(this.AbsoluteBounds.Left, this.AbsoluteBounds.Top),
					new Size(leftOffset + 2, bounds.Height + 1));
				e.Graphics.DrawString(_stLeftPart, Attr.FontNetwork, textBrush, bounds, _format);
				// Starts at Left + leftOffset + middleWidth, which equals the cell's right edge
				// minus rightOffset (0 + 20 + 65 = 85 = 100 - 15). The height comes from the left
				// rectangle, so it is also one pixel taller than the cell.
				bounds = new Rectangle(new Point(this.AbsoluteBounds.Left + middleWidth + leftOffset, this.AbsoluteBounds.Top),
					new Size(rightOffset + 2, bounds.Height));
				e.Graphics.DrawString(_stRightPart, Attr.FontNetwork, textBrush, bounds, _format);
			}
			_format.Alignment = StringAlignment.Center;
			// The value box is only as tall as the measured text and is centred vertically, e.g.
			// cell height 20 and text height 13 give a top offset of (20 - 13) / 2 = 3.
			bounds = new Rectangle(
			  new Point(this.AbsoluteBounds.Left + leftOffset,
				this.AbsoluteBounds.Top + (this.AbsoluteBounds.Height - (int)textSize.Height) / 2),
				new Size(middleWidth, (int)textSize.Height));
			System.Drawing.Brush tb = PaintObjects.GetBrush(foreColor);
			System.Drawing.Pen pn = PaintObjects.GetPen(pen);

			e.Graphics.FillRectangle(PaintObjects.GetBrush(this.BackColor), bounds);
			e.Graphics.DrawRectangle(pn, bounds);


			// ReachedOnly blanks the value but still draws the frame and, when applicable, the
			// triangle.
			String stText = ReachedOnly ? string.Empty : this.Text;

			// When the cell is marked shortened or the value does not fit, only the first seven
			// characters are drawn, left-aligned ("1234567890" becomes "1234567"), followed by a
			// triangle marker.
			if (Shortened || textSize.Width >= middleWidth)
			{
				_format.Alignment = StringAlignment.Near;
				e.Graphics.DrawString(stText.Substring(0, (stText.Length) < (7) ? stText.Length : 7),
					Attr.FontMonitoring, tb, bounds, _format);

				Point[] TriPoints = new Point[3];

				// The triangle points right. It is 4 px wide and 8 px tall, centred one pixel
				// below the box middle, with its tip 2 px inside the right edge.
				int yCenter = bounds.Top + bounds.Height / 2 + 1;
				int yUpper = yCenter - 4;
				int YLower = yCenter + 4;
				int XLeft = bounds.Right - 6;
				int XRight = XLeft + 4;

				TriPoints[0].X = XLeft;
				TriPoints[0].Y = yUpper;
				TriPoints[1].X = XRight;
				TriPoints[1].Y = yCenter;
				TriPoints[2].X = XLeft;
				TriPoints[2].Y = YLower;

				e.Graphics.FillPolygon(PaintObjects.GetBrush(pen), TriPoints);
			}
			else
			{
				e.Graphics.DrawString(stText, Attr.FontMonitoring, tb, bounds, _format);
			}
		}

		/// <summary>
		/// Empty override without a base call, so double-clicking a complex cell never reaches
		/// PrepareValue.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
		}
		#endregion
	}

	internal class NWLMonitoringTextCell : NWLTextCell, IHasOnlineValue
	{
		#region fields
		private Object _objPrepared;
		private bool _bILAccu = false;
		private INWLOnlineValue _online = null;
		private NWLContactCell _relatedContact = null;
		private bool _bShortened = false;
		/// <summary>
		/// '\0' means no modifier. Any other character is painted over the cell, and '/' is drawn
		/// as a diagonal line.
		/// </summary>
		private char _cModifier = '\0';
		#endregion

		public NWLMonitoringTextCell(INWLOnlineValue onlineValue)
		{
			_online = onlineValue;
		}
		#region properties
		public Boolean Shortened
		{
			set
			{ _bShortened = value; }
			get
			{ return _bShortened; }
		}

		public Char ContactModifier
		{
			set
			{ _cModifier = value; }
			get
			{ return _cModifier; }
		}

		public String HintText
		{
			set;
			get;
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Color foreColor = this.ForeColor;
			Color CellBorderColor = ControlPaint.Dark(this.BackColor);
			// Kept separate from CellBorderColor because the modifier code below may switch it to
			// white or black, while the border still follows the red/cyan rule.
			Color lineColor = ControlPaint.Dark(this.BackColor);

			Rectangle bounds = this.AbsoluteBounds;

			if ((foreColor == Color.Red) || (foreColor == Color.Cyan))
				CellBorderColor = foreColor;

			if ((_format == null))
			{
				_format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
				// Unlike the complex cell, this keeps the cell's own _alignment and never changes
				// it afterwards.
				_format.Alignment = _alignment;
				_format.LineAlignment = StringAlignment.Center;
			}

			System.Drawing.Brush tb = PaintObjects.GetBrush(foreColor);

			e.Graphics.FillRectangle(PaintObjects.GetBrush(this.BackColor), this.AbsoluteBounds);
			System.Drawing.Pen pn = PaintObjects.GetPen(CellBorderColor);
			e.Graphics.DrawRectangle(pn, this.AbsoluteBounds);

			// Badges appear only when no auxiliary monitoring cell is attached. Forced wins over
			// Constant, and each badge is a square as wide as the cell is high, at the left edge.
			if (this.AuxMonitoringCell == null)
			{
				if (Forced)
				{
					// print "Force"
					Rectangle forceRect = new Rectangle(new Point(this.AbsoluteBounds.Left, this.AbsoluteBounds.Top),
						new Size(this.AbsoluteBounds.Height, this.AbsoluteBounds.Height));
					e.Graphics.FillRectangle(Brushes.DarkRed, forceRect);
					e.Graphics.DrawString("F", this.Font, Brushes.White, forceRect, _format);
				}
				else if (Constant)
				{
					// print "Constant"
					Rectangle constRect = new Rectangle(new Point(this.AbsoluteBounds.Left, this.AbsoluteBounds.Top),
						new Size(this.AbsoluteBounds.Height, this.AbsoluteBounds.Height));
					e.Graphics.FillRectangle(Brushes.DarkGreen, constRect);
					e.Graphics.DrawString("C", this.Font, Brushes.White, constRect, _format);
				}
			}


			Rectangle tr = bounds;
			String stText = ReachedOnly ? string.Empty : this.Text;
			e.Graphics.DrawString(stText, this.Font, tb, tr, _format);
			// The modifier is placed in a square of side bounds.Height centred horizontally,
			// shrunk by one pixel per side and then by the size of an "R". Its centre becomes the
			// top-left point of the glyph, e.g. bounds 0..100 and height 20 give X = (0 + 100 -
			// 20) / 2 = 40.
			if (_cModifier != '\0')
			{
				Size r = e.Graphics.MeasureString("R", this.Font).ToSize();
				Rectangle rect2 = bounds;
				rect2.X = (bounds.Left + bounds.Right - bounds.Height) / 2;
				rect2.Width = bounds.Height;
				rect2.Inflate(-1, -1);
				rect2.Width -= r.Width;
				rect2.Height -= r.Height;
				System.Drawing.Point rectCenter = new System.Drawing.Point((rect2.Left + rect2.Right + 1) / 2, (rect2.Top + rect2.Bottom + 1) / 2);
				// The line and glyph colour is white on blue or black, black on white, and
				// otherwise the darkened background.
				if (BackColor == System.Drawing.Color.Blue || BackColor == System.Drawing.Color.Black)
					lineColor = System.Drawing.Color.White;
				else if (BackColor == System.Drawing.Color.White)
					lineColor = System.Drawing.Color.Black;
				// '/' draws a diagonal across the whole cell, from bottom-left to top-right,
				// instead of a character.
				if (_cModifier == '/')
				{
					System.Drawing.Pen lp = PaintObjects.GetPen(lineColor);
					e.Graphics.DrawLine(lp, bounds.Left, bounds.Bottom, bounds.Right, bounds.Top);
				}
				else
				{
					using (System.Drawing.Brush lb = new SolidBrush(lineColor))
					{
						e.Graphics.DrawString(_cModifier.ToString(), this.Font, lb, rectCenter);
					}
				}
			}
			// Same right-pointing triangle as the complex cell, filled in the border colour.
			if (_bShortened)
			{
				System.Drawing.Point[] TriPoints = new System.Drawing.Point[3];

				int yCenter = bounds.Top + bounds.Height / 2 + 1;
				int yUpper = yCenter - 4;
				int YLower = yCenter + 4;
				int XLeft = bounds.Right - 6;
				int XRight = XLeft + 4;

				TriPoints[0].X = XLeft;
				TriPoints[0].Y = yUpper;
				TriPoints[1].X = XRight;
				TriPoints[1].Y = yCenter;
				TriPoints[2].X = XLeft;
				TriPoints[2].Y = YLower;

				e.Graphics.FillPolygon(PaintObjects.GetBrush(CellBorderColor), TriPoints);
			}
			DrawMessageIndication(e.Graphics);
		}

		public Size SizeOriginal
		{
			set;
			get;

		}

		public Boolean Forced
		{
			set;
			get;
		}

		public Boolean Constant
		{
			set;
			get;
		}

		public Object Prepared
		{
			set
			{ _objPrepared = value; }
			get
			{ return _objPrepared; }
		}

		public INWLOnlineValue Online
		{
			set
			{ _online = value; }
			get
			{ return _online; }
		}

		/// <summary>
		/// Only a variable-reference value, or a negation whose OriginalValue is one, is
		/// registered. A negated value is monitored through its inner variable, and a null or other
		/// kind of online value leaves the cell unregistered.
		/// </summary>
		internal void Register(MonitoringHelper monitor)
		{
			if (_online != null)
			{
				NWLVarRefOnlineValue varRef = _online as NWLVarRefOnlineValue;
				if (varRef != null)
				{
					monitor.AddMonitorVariable(varRef.OnlineVarRef, this);
					return;
				}
				NWLNegatedOnlineValue negated = _online as NWLNegatedOnlineValue;
				if (negated != null)
				{
					NWLVarRefOnlineValue varRef2 = negated.OriginalValue as NWLVarRefOnlineValue;
					if (varRef2 != null)
					{
						monitor.AddMonitorVariable(varRef2.OnlineVarRef, this);
						return;
					}
				}
			}

		}
		public NWLContactCell RelatedContact
		{
			set
			{ _relatedContact = value; }
			get
			{ return _relatedContact; }
		}

		internal bool ILAccu
		{
			set
			{ _bILAccu = value; }
			get
			{ return _bILAccu; }
		}

		#endregion
		#region methodss
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			// Prepares a value only when the hosting control's parent is an NWLEditor; otherwise
			// the double-click does nothing beyond the base handling.
			NWLEditor nwl = ((System.Windows.Forms.Control)this.Control).Parent as NWLEditor;
			if (nwl != null)
				nwl.PrepareValue(this);
		}
		#endregion

		/// <summary>
		/// Monitoring cells are never editable, and the setter discards the assigned value.
		/// </summary>
		public override bool Editable
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public NWLAuxMonitoringTextCell AuxMonitoringCell { get; set; }

		public bool ReachedOnly { get; set; }
	}
}
