// Stand-in for the host's utility library: collections over the framework ones, position packing,
// text measuring for the cell layout, UI focus helper.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Utilities
{
	public class LList<T> : List<T>
	{
		public LList()
		{
		}

		public LList(int nCapacity)
			: base(nCapacity)
		{
		}

		public LList(IEnumerable<T> collection)
			: base(collection)
		{
		}
	}

	public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public LDictionary()
		{
		}

		public LDictionary(int nCapacity)
			: base(nCapacity)
		{
		}

		public LDictionary(IEqualityComparer<TKey> comparer)
			: base(comparer)
		{
		}

		public LDictionary(IDictionary<TKey, TValue> dictionary)
			: base(dictionary)
		{
		}
	}

	public class LHashSet<T> : HashSet<T>
	{
		public LHashSet()
		{
		}

		public LHashSet(IEnumerable<T> collection)
			: base(collection)
		{
		}
	}

	public static class LCollectionExtensions
	{
		public static LList<T> ToLList<T>(this IEnumerable<T> source)
		{
			return new LList<T>(source);
		}
	}

	public static class StringHelperMethods
	{
	}

	/// <summary>
	/// A position inside an object packs an item id (upper 48 bits) with a 16-bit offset inside
	/// the item.
	/// </summary>
	public static class PositionHelper
	{
		public static long CombinePosition(long nId, short nOffset)
		{
			return (nId << 16) | (ushort)nOffset;
		}

		public static void SplitPosition(long nPosition, out long nId, out short nOffset)
		{
			nId = nPosition >> 16;
			nOffset = unchecked((short)(nPosition & 0xFFFF));
		}
	}

	public static class UIHelper
	{
		/// <summary>The focused control or the nearest of its parents that is a T; null if none.</summary>
		public static T GetFirstFocusedUiElement<T>() where T : Control
		{
			foreach (Form form in System.Windows.Forms.Application.OpenForms)
			{
				if (!form.ContainsFocus)
					continue;
				Control focused = form;
				ContainerControl container = form;
				while (container != null && container.ActiveControl != null)
				{
					focused = container.ActiveControl;
					container = focused as ContainerControl;
				}
				for (Control c = focused; c != null; c = c.Parent)
				{
					T t = c as T;
					if (t != null)
						return t;
				}
			}
			return null;
		}
	}

	/// <summary>Measures texts and cells with the Graphics it gets, in the font of the given cell attributes.</summary>
	public class MetricsHelper
	{
		private readonly Graphics _graphics;
		private readonly GfxCellAttributes _attributes;

		public MetricsHelper(Graphics graphics, GfxCellAttributes attributes)
		{
			if (graphics == null)
				throw new ArgumentNullException("graphics");
			_graphics = graphics;
			_attributes = attributes;
			TextHeight = (int)Math.Ceiling(BaseFont.GetHeight(graphics));
			// A standard row holds one text line and one pixel of border above and below it,
			// plus one pixel of spacing on each side.
			StandardHeight = TextHeight + 4;
			NetworkLabelWidth = GetSize("00000").Width + StandardHeight;
			VariableOperandHeight = StandardHeight;
			OtherOperandHeight = StandardHeight;
			MaxOperandHeight = StandardHeight;
		}

		public Graphics Graphics
		{
			get { return _graphics; }
		}

		public int TextHeight { get; private set; }

		public int StandardHeight { get; private set; }

		public int NetworkLabelWidth { get; set; }

		public int VariableOperandHeight { get; set; }

		public int OtherOperandHeight { get; set; }

		public int MaxOperandHeight { get; set; }

		private Font BaseFont
		{
			get { return FontOf(_attributes); }
		}

		private static Font FontOf(GfxCellAttributes attributes)
		{
			Font font = attributes != null ? attributes[StandardCellAttributes.FONT] as Font : null;
			return font ?? Control.DefaultFont;
		}

		public Size GetSize(string stText)
		{
			return Measure(stText, BaseFont, 0);
		}

		public Size GetSize(string stText, GfxCellAttributes attributes)
		{
			return Measure(stText, FontOf(attributes), 0);
		}

		public Size GetSize(GfxCell cell)
		{
			return Measure(cell.Text, cell.Font, 0);
		}

		/// <summary>Size of the cell's text wrapped to the width.</summary>
		public Size GetSize(GfxCell cell, int nWidth)
		{
			return Measure(cell.Text, cell.Font, nWidth);
		}

		private Size Measure(string stText, Font font, int nWidth)
		{
			if (string.IsNullOrEmpty(stText))
				return new Size(0, (int)Math.Ceiling(font.GetHeight(_graphics)));
			SizeF size = nWidth > 0 ? _graphics.MeasureString(stText, font, nWidth) : _graphics.MeasureString(stText, font);
			return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
		}

		/// <summary>True when the text is an integer or real number literal.</summary>
		public static bool IsNumber(string stText)
		{
			if (string.IsNullOrEmpty(stText))
				return false;
			double d;
			return double.TryParse(stText.Trim().Replace("_", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		}
	}
}
