/*
 * Plain data holder for a named from-cell, its list of to-cells, a flag, and an online value
 * exposed through IHasOnlineValue.
 */
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.NWLEditor
{
	internal class LegacyBranchCellsInfo : IHasOnlineValue
	{
		public string _stName;
		public LList<AbstractNWLCell> _listCellsTo = new LList<AbstractNWLCell>();
		public bool _bSafe;
		public AbstractNWLCell _cellFrom;
		private INWLOnlineValue _online;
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
	}
}
