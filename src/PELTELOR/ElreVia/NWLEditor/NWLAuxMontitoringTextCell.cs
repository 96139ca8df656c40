/*
 * A read-only companion cell that mirrors a primary monitoring cell. It takes the primary cell's
 * online value when it is built. When painted, it draws its text only once a prepared value is
 * set, and it adds an "F" or "C" badge from the primary cell's Forced and Constant state. A
 * double-click passes the cell to the hosting editor's PrepareValue.
 */
using PELTELOR.ElreVia.NWLObject;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class NWLAuxMontitoringTextCell : NWLTextCell, IHasOnlineValue
	{
		private NWLMonitoringTextCell _primaryMonitoringCell;
		private object _objPrepared = null;
		private INWLOnlineValue _online = null;

		/// <summary>
		/// Online is copied from the primary cell only here, so later changes to the primary's
		/// Online reach this cell only through its own setter.
		/// </summary>
		public NWLAuxMontitoringTextCell(NWLMonitoringTextCell primaryMonitoringCell)
		{
			_primaryMonitoringCell = primaryMonitoringCell;
			this.Editable = false;
			_online = _primaryMonitoringCell.Online;
		}

		/// <summary>
		/// The preferred size is always the current size, whatever the text.
		/// </summary>
		public override Size PreferredSize { get { return this.Size; } }
		public Size SizeOriginal { get; set; }
		/// <summary>
		/// Selection is turned off for both mouse and keyboard.
		/// </summary>
		public override bool UserCanSelect { get { return false; } }
		public override bool UserCanSelectByKeyboard { get { return false; } }

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			Color colStroke = this.ForeColor;
			Color colFill = this.BackColor;

			Color colDarkerFill = ControlPaint.Dark(colFill);

			Rectangle rect = this.AbsoluteBounds;

			// The format is built once, on the first paint with none set, and takes _alignment as
			// it stands then.
			if (_format == null)
			{
				_format = new StringFormat(StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.LineAlignment = StringAlignment.Center;
			}
			// Background, darker frame and text appear only while a prepared value is set;
			// otherwise only a badge, if any, is painted.
			if (_objPrepared != null)
			{
				Brush brText = PaintObjects.GetBrush(colStroke);
				e.Graphics.FillRectangle(PaintObjects.GetBrush(this.BackColor), rect);
				Pen pn = PaintObjects.GetPen(colDarkerFill);
				e.Graphics.DrawRectangle(pn, rect);
				Rectangle r = rect;
				// The text rectangle is widened by 5 units to the right of the cell bounds.
				r.Width = r.Width + 5;
				e.Graphics.DrawString(this.Text, this.Font, brText, r, _format);
			}
			// Forced wins over Constant. The badge is a square of side rect.Height at the top-left
			// corner, so an 18-high cell gets an 18x18 badge.
			if (_primaryMonitoringCell.Forced)
			{
				Rectangle rectOverlay = new Rectangle(new Point(this.AbsoluteBounds.Left, this.AbsoluteBounds.Top), new Size(rect.Height, rect.Height));
				e.Graphics.FillRectangle(Brushes.DarkRed, rectOverlay);
				e.Graphics.DrawString("F", this.Font, Brushes.White, rectOverlay, _format);
			}
			else if (_primaryMonitoringCell.Constant)
			{
				Rectangle rectOverlay = new Rectangle(new Point(this.AbsoluteBounds.Left, this.AbsoluteBounds.Top), new Size(rect.Height, rect.Height));
				e.Graphics.FillRectangle(Brushes.DarkGreen, rectOverlay);
				e.Graphics.DrawString("C", this.Font, Brushes.White, rectOverlay, _format);
			}
		}
		public object Prepared
		{
			get
			{
				return _objPrepared;
			}
			set
			{
				_objPrepared = value;
			}
		}

		protected override void OnDoubleClick(System.EventArgs e)
		{
			base.OnDoubleClick(e);

			// If the control's parent is not an NWLEditor, a double-click does nothing beyond the
			// base handling.
			NWLEditor nwlEditor = this.Control.Parent as NWLEditor;
			if (nwlEditor != null)
				nwlEditor.PrepareValue(this);
		}
		#region IHasOnlineValue Members

		public INWLOnlineValue Online
		{
			get
			{
				return _online;
			}
			set
			{
				_online = value;
			}
		}

		#endregion
	}
}
