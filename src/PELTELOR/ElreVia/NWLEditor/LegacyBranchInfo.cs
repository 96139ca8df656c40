/*
 * Plain data holder describing a named branch: its source tree, network item and subnetwork, its
 * from-operands, destination trees and destination indices. Destination indices can only be added
 * through AddDestination and are read back as an array through Destinations.
 */
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.NWLEditor
{
	internal class LegacyBranchInfo
	{
		public string _stName;
		public int _index;
		public IOperand _iopTo;
		public string _stReplaceOperand;
		public IBoxTree _ibtSource;
		public long _idSourceNetworkItem;
		public int _iSourceSubnetwork;
		public LList<IOperand> _opFrom = new LList<IOperand>();
		public LList<IBoxTree> _ibtDestination = new LList<IBoxTree>();
		private LList<int> _nDestinations = new LList<int>();
		public int[] Destinations
		{
			get
			{
				return _nDestinations.ToArray();
			}
		}
		public void AddDestination(int i)
		{
			_nDestinations.Add(i);
		}
	}
}
