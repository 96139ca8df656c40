/*
 * Label cells for the NWL editor that redirect focus to their parent cell and paint themselves
 * directly. NWLUnselectableTextCell selects its parent when clicked and adds a dark yellow border
 * on a safety-yellow background. NWLPinGroupNameTextCell draws a plus/minus box in a square at its
 * left edge that reflects the group's collapsed state, and passes only clicks inside that square
 * on to the base click handling.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Actions;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class NWLUnselectableTextCell : NWLTextCell
	{
		#region properties
		public Boolean Extensible { get; set; }

		public override bool UserCanSelect
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Pads the base preferred width by 5 px.
		/// </summary>
		public override System.Drawing.Size PreferredSize
		{
			get
			{
				Size size = base.PreferredSize;
				size.Width += 5;
				return size;
			}
		}

		public override Rectangle DisplayRectangle
		{
			get
			{
				return new Rectangle(0, 0, Width, Height);
			}
		}

		#endregion
		#region methodss
		/// <summary>
		/// Focus is redirected to the parent, which is also marked as selected.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			Parent.Focus();
			Parent.Selected = true;
		}

		protected override void OnClick(EventArgs e)
		{
			this.Control.SelectCell(this.Parent, true);
		}
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			if ((_format == null))
			{
				_format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.LineAlignment = StringAlignment.Center;
			}
			System.Drawing.Brush tb = PaintObjects.GetBrush(ForeColor);
			e.Graphics.FillRectangle(PaintObjects.GetBrush(BackColor), AbsoluteBounds);
			// A safety-yellow background gets a solid dark yellow border.
			if (BackColor == CommonDefinitions.SafetyStandardYellow)
				ControlPaint.DrawBorder(e.Graphics, AbsoluteBounds, CommonDefinitions.SafetyDarkYellow, ButtonBorderStyle.Solid);
			e.Graphics.DrawString(Text, Font, tb, AbsoluteBounds, _format);

			DrawMessageIndication(e.Graphics);
		}

		/// <summary>
		/// Calls the overload with -1 and adds one pixel to the width.
		/// </summary>
		public override Size GetPreferredSize(System.Drawing.Graphics measurementGraphics)
		{
			Size LabelSize = GetPreferredSize(measurementGraphics, -1);
			LabelSize.Width += 1;
			return LabelSize;
		}
		#endregion
	}

	internal class NWLPinGroupNameTextCell : NWLTextCell
	{
		#region fields
		private GroupState _groupState;
		#endregion
		#region constructors
		public NWLPinGroupNameTextCell(String stText, GroupState groupState)
		{
			Text = stText;
			_groupState = groupState;
		}

		public override bool UserCanSelect
		{
			get
			{
				return true;
			}
		}

		public override System.Drawing.Size PreferredSize
		{
			get
			{
				Size size = base.PreferredSize;
				size.Width += 5;
				return size;
			}
		}

		public override Rectangle DisplayRectangle
		{
			get
			{
				return new Rectangle(0, 0, Width, Height);
			}
		}

		#endregion
		#region methodss
		protected override void OnGotFocus(EventArgs e)
		{
			Parent.Focus();
			Parent.Selected = true;
		}

		protected override void OnClick(EventArgs e)
		{
			MouseEventArgs _e = e as MouseEventArgs;
			if (_e != null)
			{
				// Only mouse clicks whose cell-relative X is less than Height reach the base
				// handler, i.e. clicks inside the left square box. With Height 18, x = 10 passes
				// and x = 30 is ignored, and non-mouse clicks are ignored too.
				if (Control.PointToCell(this, new Point(_e.X, _e.Y)).X < Height)
					base.OnClick(e);
			}
		}
		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			if ((_format == null))
			{
				_format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.LineAlignment = StringAlignment.Center;
			}
			System.Drawing.Brush tb = PaintObjects.GetBrush(ForeColor);
			e.Graphics.FillRectangle(PaintObjects.GetBrush(BackColor), AbsoluteBounds);
			e.Graphics.DrawString(Text, Font, tb, AbsoluteBounds, _format);
			System.Drawing.Pen pn = PaintObjects.GetPen(ControlPaint.Light(ForeColor));
			// The box starts as a Height × Height square at the cell's left edge, is inset 3 px
			// per side and then trimmed by 1, e.g. 18 → 12 → 11.
			var square = new Rectangle(AbsoluteLocation, new Size(Height, Height));
			square.Inflate(-3, -3);
			--square.Height;
			--square.Width;
			e.Graphics.DrawRectangle(pn, square); // Box around [+|-]
			e.Graphics.DrawLine(pn, square.Left, (square.Top + square.Bottom) / 2, square.Right, (square.Top + square.Bottom) / 2); // '-'
			// A collapsed group gets an added vertical stroke, turning the minus into a plus.
			if (_groupState == GroupState.Collapsed)
				e.Graphics.DrawLine(pn, (square.Left + square.Right) / 2, square.Top, (square.Left + square.Right) / 2, square.Bottom); // Make -|+
			DrawMessageIndication(e.Graphics);
		}

		public override Size GetPreferredSize(System.Drawing.Graphics measurementGraphics)
		{
			Size LabelSize = GetPreferredSize(measurementGraphics, -1);
			LabelSize.Width += 1;
			return LabelSize;
		}
		#endregion
	}
}
