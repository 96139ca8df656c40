/*
 * Bit flags for a resize grip: edges, corners or SizeAll, combinable with OR.
 */
#region CmpGuiCtrl
using System;

namespace PELTELOR.ElreVia.NWLEditor
{
	[Flags]
	public enum ResizablePosition
	{
		Left = 1,
		Right = 2,
		Bottom = 4,
		Top = 8,
		TopLeft = 16,
		TopRight = 32,
		BottomLeft = 64,
		BottomRight = 128,
		SizeAll = 256
	}
}
#endregion
