/*
 * Declares operand position codes, the online-value accessor for cells, and a by-reference
 * command-flags accessor.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
	public enum OperandPosition
	{
		None		= 0,
		BoxInput	= 1,
		BoxOutput	= 2,
		BoxInstance	= 3
	};

	public interface IOnlineValue
	{
		INWLOnlineValue OnlineValue
		{
			get;
			set;
		}
	}
	internal interface HasCommandFlags
	{
		ref CommandFlags CommandFlags{get;}
	}
}
