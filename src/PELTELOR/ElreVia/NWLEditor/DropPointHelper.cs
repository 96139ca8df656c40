/*
 * Derives drop-target points: a truncated mean of points, a rectangle's center, and string entries
 * for a cell's set drop points.
 */
#region CmpGuiCtrl
using System.Drawing;

namespace PELTELOR.ElreVia.NWLEditor
{
	using PELTELOR.ElreVia.Controls;

	internal static class DropPointHelper
	{
		/// <summary>
		/// Integer division truncates: (1,2),(2,3) sum to (3,5), giving (1,2); an empty array
		/// divides by zero and throws.
		/// </summary>
		public static System.Drawing.Point Average(Point[] points)
		{
			int x = 0;
			int y = 0;
			foreach (Point pt in points)
			{
				x += pt.X;
				y += pt.Y;
			}
			return new Point(x / points.Length, y / points.Length);
		}

		/// <summary>
		/// Size 5x7 at (10,20) gives (12,23), since the halves truncate.
		/// </summary>
		public static System.Drawing.Point RectangleCenter(Rectangle rect)
		{
			return new Point(rect.X + (rect.Width / 2), rect.Y + (rect.Height / 2));
		}

		/// <summary>
		/// Point.Empty counts as unset, so a drop point at (0,0) is skipped; Add throws if a key is
		/// already present.
		/// </summary>
		public static void UpdateDropPointUIA(INWLDropCell cell, ref System.Collections.Generic.Dictionary<string, string> property)
		{
			if(cell.LeftDropPoint != Point.Empty)
			property.Add("LeftDropPoint", cell.LeftDropPoint.ToString());
			if (cell.RightDropPoint != Point.Empty)
				property.Add("RightDropPoint", cell.RightDropPoint.ToString());
			if (cell.UpDropPoint != Point.Empty)
				property.Add("UpDropPoint", cell.UpDropPoint.ToString());
			if (cell.DownDropPoint != Point.Empty)
				property.Add("DownDropPoint", cell.DownDropPoint.ToString());
			if (cell.InsideDropPoint != Point.Empty)
				property.Add("InsideDropPoint", cell.InsideDropPoint.ToString());

		}
	}
}
#endregion
