/*
 * Paints a filled, bordered text box for a monitored variable or expression. A red corner triangle
 * at the top left marks Forced and a cyan one at the bottom left marks Prepared. A non-zero
 * ContactModifier adds either a character or, for GfxNegatingMonitoringTextCell, a diagonal
 * stroke. Each cell is built around either a variable reference or an expression, and Register
 * hands the one that is set to a MonitoringHelper. GfxNWLUnselectableTextCell forwards focus and
 * clicks to its parent, so interacting with it selects the enclosing cell.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
	public class GfxMonitoringTextCell : GfxFramedTextCell, IOnlineValue
	{
		bool m_bForced;
		bool m_bPrepared;
		bool _bILAccu;

		INWLOnlineValue m_onlineValue;

		IOnlineVarRef m_onlineVarRef;
		IOnlineExpression m_onlineExpression;

		GfxContactCell m_relatedContact;

		char m_cModifier;

		/// <summary>
		/// Each constructor sets only one of the two monitoring sources, which is the one Register
		/// picks up.
		/// </summary>
		public GfxMonitoringTextCell(IOnlineVarRef onlineVarRef)
			: base()
		{
			m_onlineVarRef = onlineVarRef;
		}

		public GfxMonitoringTextCell(IOnlineExpression onlineExpression)
			: base()
		{
			m_onlineExpression = onlineExpression;
		}

		public IOnlineVarRef OnlineVarRef
		{
			get
			{
				return m_onlineVarRef;
			}
		}

		public IOnlineExpression OnlineExpression
		{
			get
			{
				return m_onlineExpression;
			}
		}

		public char ContactModifier
		{
			get
			{
				return m_cModifier;
			}
			set
			{
				m_cModifier = value;
			}
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			#region Color the background of the cell
            Color cFore = this.ForeColor;
            Color cBorder = ControlPaint.Dark(this.BackColor);
            Color cModifier = ControlPaint.Dark(this.BackColor);

            // Red or cyan text also colours the border; any other text colour gives a border in a
            // darker shade of the background.
            if (cFore == Color.Red || cFore == Color.Cyan)
				cBorder = cFore;

			// Built on first paint from _alignment, with vertical centring.
			if (_format == null)
			{
				_format = new StringFormat(StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.LineAlignment = StringAlignment.Center;
			}

			Brush br = PaintObjects.GetBrush(cFore);
			e.Graphics.FillRectangle(PaintObjects.GetBrush(this.BackColor), this.AbsoluteBounds);

			Pen pen = PaintObjects.GetPen(cBorder);
			e.Graphics.DrawRectangle(pen, this.AbsoluteBounds);
			#endregion

			#region Forced
			if (m_bForced == true)
			{
				// Legs are half the cell height, e.g. 10 px for a 20 px tall cell.
				int width = this.AbsoluteBounds.Height / 2;
				Point[] pnts = new Point[3];
				pnts[0].X = this.AbsoluteBounds.Left; pnts[0].Y = this.AbsoluteBounds.Top;
				pnts[1].X = pnts[0].X + width; pnts[1].Y = pnts[0].Y;
				pnts[2].X = pnts[0].X; pnts[2].Y = pnts[0].Y + width;

				e.Graphics.FillPolygon(Brushes.Red, pnts);
			}
			#endregion

			#region Prepared
			if (m_bPrepared == true)
			{
				int width = this.AbsoluteBounds.Height / 2;
				Point[] pnts = new Point[3];
				// Anchored one pixel below the bottom edge and pointing upward.
				pnts[0].X = this.AbsoluteBounds.Left; pnts[0].Y = this.AbsoluteBounds.Bottom + 1;
				pnts[1].X = pnts[0].X + width; pnts[1].Y = pnts[0].Y;
				pnts[2].X = pnts[0].X; pnts[2].Y = pnts[0].Y - width;

				e.Graphics.FillPolygon(Brushes.Cyan, pnts);
			}
			#endregion

			Rectangle rText = this.AbsoluteBounds;
            // The text rectangle reaches 5 px past the right edge of the cell.
            rText.Width += 5;                                       // Bei Rahmen auf -1, wenn normal +5
            e.Graphics.DrawString(this.Text, this.Font, br, rText, _format);

			#region Modifier
			if (m_cModifier != 0)
			{
				// Uses the same centred square and "R" offset as the contact cell, so the
				// character lands in the same place.
				Size szMods = e.Graphics.MeasureString("R", Font).ToSize();
				Rectangle rBorder = this.AbsoluteBounds;
				rBorder.X = (rBorder.Left + rBorder.Right - rBorder.Height) / 2;
				rBorder.Width = rBorder.Height;
				rBorder.Inflate(-1, -1);
				rBorder.Width -= szMods.Width;
				rBorder.Height -= szMods.Height;
				Point pt = new Point((rBorder.Left + rBorder.Right + 1) / 2, (rBorder.Top + rBorder.Bottom + 1) / 2);

				// White on blue or black and black on white; any other background keeps the darker
				// shade.
				if (this.BackColor == Color.Blue || this.BackColor == Color.Black)
				{
					cModifier = Color.White;
				}
				else if (this.BackColor == Color.White)
				{
					cModifier = Color.Black;
				}

				// The negating subclass draws a bottom-left to top-right diagonal instead of the
				// character, and only when a modifier is set.
				if (this is GfxNegatingMonitoringTextCell)
				{
					Pen pen1 = PaintObjects.GetPen(cModifier);
					e.Graphics.DrawLine(pen1, this.AbsoluteBounds.Left, this.AbsoluteBounds.Bottom, this.AbsoluteBounds.Right, this.AbsoluteBounds.Top);
				}
				else
				{
					using (Brush b = new SolidBrush(cModifier))
						e.Graphics.DrawString(m_cModifier.ToString(), Font, b, pt);
				}
			}
			#endregion
		}

		public bool Forced
		{
			get
			{
				return m_bForced;
			}
			set
			{
				m_bForced = value;
			}
		}

		public bool Prepared
		{
			get
			{
				return m_bPrepared;
			}
			set
			{
				m_bPrepared = value;
			}
		}

		#region IOnlineValue Members

		public INWLOnlineValue OnlineValue
		{
			get
			{
				return m_onlineValue;
			}
			set
			{
				m_onlineValue = value;
			}
		}

		#endregion

		/// <summary>
		/// The expression takes precedence; with neither source set, nothing is registered.
		/// </summary>
		internal void Register(MonitoringHelper monitor)
		{
			if (m_onlineExpression != null)
			{
				monitor.AddMonitorExpression(m_onlineExpression, this);
			}
			else if (m_onlineVarRef != null)
			{
				monitor.AddMonitorVariable(m_onlineVarRef, this);
			}
		}

		public GfxContactCell RelatedContact
		{
			get
			{
				return m_relatedContact;
			}
			set
			{
				m_relatedContact = value;
			}
		}

		internal bool ILAccu
		{
			get
			{
				return _bILAccu;
			}

			set
			{
				_bILAccu = value;
			}
		}
	}

	/// <summary>
	/// Differs from its base only by type, which the paint code tests to draw the diagonal.
	/// </summary>
	class GfxNegatingMonitoringTextCell : GfxMonitoringTextCell
	{
		public GfxNegatingMonitoringTextCell(IOnlineVarRef onlineVarRef)
			: base(onlineVarRef)
		{
		}

		public GfxNegatingMonitoringTextCell(IOnlineExpression onlineExpr)
			: base(onlineExpr)
		{
		}
	}

	class GfxNWLUnselectableTextCell : BaseNWLTextCell
	{
		public override bool UserCanSelect
		{
			get
			{
				return true; 
			}
		}

		/// <summary>
		/// Hands focus to the parent and marks it selected; Parent must be non-null.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			this.Parent.Focus();
			this.Parent.Selected = true;
		}

		/// <summary>
		/// Selects the parent through the owning control rather than the cell itself.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			Controls.Controls.GfxEdControl ctrl = this.Control;
			ctrl.SelectCell(this.Parent, true);
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Brush br = PaintObjects.GetBrush(this.ForeColor);
			e.Graphics.FillRectangle(PaintObjects.GetBrush(this.BackColor), this.AbsoluteBounds);
			e.Graphics.DrawString(this.Text, Font, br, this.AbsoluteBounds, _format);
		}

		public override Size GetPreferredSize(Graphics measurementGraphics)
		{
			Size sz = base.GetPreferredSize(measurementGraphics);
			sz.Width += 1;											//<<- wg. Umbruch unten
			return sz;
		}
	}
}
