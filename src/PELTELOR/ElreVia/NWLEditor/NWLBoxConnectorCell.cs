using System;
using System.Drawing;
using System.Windows.Forms;

using NWLObject = PELTELOR.ElreVia.NWLObject;
using ToolBox = PELTELOR.ElreVia.ToolBox;
using LanguageModel = PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// This class provides the connector for box in- and outputs
	/// </summary>
	internal class NWLBoxConnectorCell : AbstractNWLConnectorCell, INWLDragCell
	{
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="lItemId">Item id</param>
		/// <param name="bInput">true, if connector cell is an input</param>
		/// <param name="nIndex">Index</param>
		public NWLBoxConnectorCell(long lItemId, bool bInput, int nIndex)
			: base(lItemId, bInput, nIndex)
		{
		}
		#endregion
			#region public overwrites

		/// <summary>
		/// Manipulate accept flags
		/// </summary>
		public override bool CanDelete
		{
			get { return _bCanDelete; }
			set { _bCanDelete = value; }
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Get/Set "allow input before" flag
		/// </summary>
		public bool AllowInputBefore { get; set; }

		/// <summary>
		/// Get/Set "allow set output after" flag
		/// </summary>
		public bool AllowSetOutput { get; set; }
		#endregion

		/// <summary>
		/// Get the drop position
		/// </summary>
		/// <param name="objectToDrop">Item to drop</param>
		/// <param name="p">Overall drop point</param>
		/// <returns>Drop position</returns>
		public override Pos GetDropPosition(object objectToDrop, Point p)
		{
			// check insert position: object can be dropped
			// only if accepted on the given position
			if (objectToDrop == null)
				return Pos.None;

			// Up - allow to delete existing entries
			Rectangle r;
			// Only Up (extra input before) and Inside are tested; side positions are never offered
			// on box connectors.
			if (AcceptDropAt(objectToDrop, Pos.Up) && Contains(Pos.Up, p, out r))
				return Pos.Up;
			else if (AcceptDropAt(objectToDrop, Pos.Inside) && Contains(Pos.Inside, p, out r))
				return Pos.Inside;
			else
				return Pos.None;
		}

		/// <summary>
		/// Called, when a drag begins
		/// </summary>
		/// <param name="p">The point (relative to the control), which is dragged</param>
		/// <returns>true: can be dragged, false: not</returns>
		public bool CanBeginDrag(Point p)
		{
			return AbsoluteBounds.Contains(p);
		}

		/// <summary>
		/// Highlight the given drop position
		/// </summary>
		/// <param name="e">Paint region</param>
		/// <param name="dropObj">The object, which is dropped</param>
		/// <param name="dropPoint">The overall drop point</param>
		public override void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint)
		{
			Point[] points;
			Rectangle r;
			int d = AbsoluteBounds.Height / 4 + 2;

			if (AcceptDropAt(dropObj, Pos.Up))
			{
				d = AbsoluteBounds.Height / 6 + 1;
				bool bInsert = Contains(Pos.Up, dropPoint, out r);
				if (bInsert)
					d++;

				points = new Point[3];
				points[0].X = r.Left + 2; if (bInsert) points[0].X -= 1;
				points[0].Y = r.Bottom - 2;
				points[1].X = points[0].X + d;
				points[1].Y = points[0].Y - 2 * d;
				points[2].X = points[1].X + d;
				points[2].Y = points[0].Y;
				Brush brush = Brushes.LightGray;
				if (bInsert)
				{
					d--;
					brush = Brushes.LightGreen;
				}

				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
			if (AcceptDropAt(dropObj, Pos.Inside))
			{
				d = AbsoluteBounds.Height / 4 + 1;
				bool bInsert = Contains(Pos.Inside, dropPoint, out r);
				if (bInsert)
					d++;

				points = new Point[4];
				points[0].X = r.Left; if (bInsert) points[0].X -= 1;
				points[0].Y = r.Top + r.Height / 2;
				points[1].X = points[0].X + d;
				points[1].Y = points[0].Y - d;
				points[2].X = points[1].X + d;
				points[2].Y = points[0].Y;
				points[3].X = points[1].X;
				points[3].Y = points[0].Y + d;
				Color col = Color.LightGray;
				if (bInsert)
				{
					col = Color.LightGreen;
				}

				Brush brush = PaintObjects.GetBrush(col);
				e.Graphics.FillPolygon(brush, points);
				e.Graphics.DrawPolygon(Pens.Black, points);
			}
		}

		/// <summary>
		/// Overwrite this method to check accept state
		/// </summary>
		/// <param name="o">Object to drop</param>
		/// <param name="pos">Position in cell to drop</param>
		/// <returns>true if cell acccepts this object at given position</returns>
		public override bool AcceptDropAt(object o, Pos pos)
		{
			if (o != null)
			{
				NWLEditor editor = Control.Parent as NWLEditor;
				// only for toolbox items
				if (o is ToolBox.IToolBoxItem)
				{
					// Other IToolBoxItem types are refused here; only NWLToolBoxItem is handled.
					NWLToolBoxItem item = o as NWLToolBoxItem;
					if (item == null)
						return false;

					if (pos == Pos.Inside)
					{
						// branch
						if (item == NWLToolBoxItem.Branch || item == NWLToolBoxItem.LDBranch)
							if (!((TopLevelParent as NWLNetworkCell).ReadOnly) && !_bInput && this.AcceptsBranch)
								return true;
					}

					// box
					if (pos == Pos.Inside && this.AcceptsBox && item.IsBox)
						return true;

					// accepted items
					if (pos == Pos.Inside && AcceptsAssignment && item == NWLToolBoxItem.Assignment)
						return true;

					// coil
					if (pos == Pos.Inside && AcceptsCoil && (item == NWLToolBoxItem.Coil ||
						item == NWLToolBoxItem.CoilReset || item == NWLToolBoxItem.CoilSet))
						return true;

					// contact: only boolean items
					if (pos == Pos.Inside && AcceptsContact && Boolean != null &&
						Boolean.Value == true && (item == NWLToolBoxItem.Contact || item == NWLToolBoxItem.ContactNegated))
						return true;

					// additional input
					if (pos == Pos.Up && item == NWLToolBoxItem.Input && AllowInputBefore)
						return true;

					if (pos == Pos.Inside &&  o == NWLToolBoxItem.LDBranchPoint && editor != null)
					{
						// With no branch started, the cell may be a start point; after that only
						// cells marked as possible end points that accept an end qualify.
						if (editor.BranchStartPoint == null)
							return this.AcceptsBranchStart;
						else if (!PossibleEndPoint)
							return false;
						else if (AcceptsBranchEnd)
							return true;
					}
				}
					// for tree cells 
					// check only operands and boxes
				else if (o is NWLObject.IBoxTree)
				{
					NWLObject.IBoxTree treecell = o as NWLObject.IBoxTree;
					// Dragging one connector onto another of the same box, same side and a
					// different index; outputs also need AllowSetOutput.
					if (editor != null && editor.DraggedCell is NWLBoxConnectorCell)
					{
						NWLBoxConnectorCell draggedCell = (editor.DraggedCell as NWLBoxConnectorCell);

						if (draggedCell.GetItemId == this.GetItemId && draggedCell.Input == this.Input &&
							draggedCell.Index != this.Index && pos == Pos.Inside)
						{
							if (this.Input)
								return true;
							else
								return this.AllowSetOutput;
						}
					}
					else if (treecell is NWLObject.IBoxTreeOperand)
					{
						// only operands
						if (pos == Pos.Inside && this.AcceptsContact)
							return true;
					}
					else if (treecell is NWLObject.IBoxTreeBox && pos == Pos.Inside && this.AcceptsBox)
					{
						return true;
					}
				}
					// variable
				else if (o is string)
				{
					LanguageModel.IType type;
					// Without an editor, handle 0 and an empty Guid are passed when resolving the
					// variable.
					string sOut = Common.GetVariableToDeclare(
							editor == null ? 0 : editor.ProjectHandle,
							editor == null ? Guid.Empty : editor.ObjectGuid,
							o as string, out type);
					if(!String.IsNullOrEmpty(sOut) && type != null)
					{
						// User-defined types are box instances, so they need the box flag, not the
						// contact flag.
						if (type.Class == LanguageModel.TypeClass.Userdef) // box
						{
							if (pos == Pos.Inside && this.AcceptsBox)
								return true;
						}
						else if (type.Class == LanguageModel.TypeClass.Bool // boolean input
							&& this.Input && pos == Pos.Inside
							&& editor != null && editor.View == NWLDisplayMode.LD)
							return true;
					}
				}
			}
			return false;
		}
	}
}
