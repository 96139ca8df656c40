/*
 * Lazily creates and caches GDI+ brushes and pens per color in static dictionaries, one dictionary
 * per pen width, so repeated paints reuse the same objects.
 */
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Cache of brushes and pens used for painting the NWL editor.
	/// </summary>
	internal class PaintObjects
	{
		private static LDictionary<Color, Brush> s_Brushes = new LDictionary<Color, Brush>();
		private static LDictionary<Color, Pen> s_Pens = new LDictionary<Color, Pen>();
		private static LDictionary<Color, Pen> s_ThickPens = new LDictionary<Color, Pen>();
		private static LDictionary<Color, Pen> s_MediumPens = new LDictionary<Color, Pen>();

		public static Brush GetBrush(Color color)
		{
			Brush foundBrush;
			// Because the same instance is returned for every later request with this color,
			// disposing or changing it affects all callers.
			if (!s_Brushes.TryGetValue(color, out foundBrush))
				s_Brushes.Add(color, foundBrush = new SolidBrush(color));
			return foundBrush;
		}

		/// <summary>
		/// Maps a width to a cache: 1 gives the 1-pixel pen, 3 the 3-pixel pen, and every other
		/// width, such as 2 or 5, the 2-pixel pen.
		/// </summary>
		public static Pen GetAnyPen(Color color, int iWidth)
		{
			if (iWidth == 1)
				return GetPen(color);
			else if (iWidth == 3)
				return GetThickPen(color);
			else
				return GetMediumPen(color);
		}

		public static Pen GetPen(Color color)
		{
			Pen foundPen;
			if (!s_Pens.TryGetValue(color, out foundPen))
				s_Pens.Add(color, foundPen = new Pen(color));
			return foundPen;
		}

		public static Pen GetThickPen(Color color)
		{
			Pen foundPen;
			if (!s_ThickPens.TryGetValue(color, out foundPen))
				s_ThickPens.Add(color, foundPen = new Pen(color, 3f));
			return foundPen;
		}

		public static Pen GetMediumPen(Color color)
		{
			Pen foundPen;
			if (!s_MediumPens.TryGetValue(color, out foundPen))
				s_MediumPens.Add(color, foundPen = new Pen(color, 2f));
			return foundPen;
		}
	}
}
