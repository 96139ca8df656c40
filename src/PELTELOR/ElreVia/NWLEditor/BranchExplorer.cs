using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Builds branch data for one network. Each top-level demux with an input is a branch source,
	/// keyed by its VarId. Every demux read found while visiting a subnetwork adds that subnetwork
	/// as a destination. The constructor also collects floating subnetworks and a path of source
	/// subnetworks for each index.
	/// </summary>
	internal class BranchExplorer : NWLObject.IBoxTreeVisitor4
	{
		LDictionary<int, BranchInformation> _BranchInformations;
		LDictionary<int, LList<int>> _rootPaths;
		int _iSubNetwork;
		int _iInitialSubnetwork = -1;
		LList<int> listFloatingSubnetworks;
		bool _bFloatingSubnetwork;

		public BranchExplorer(NWLObject.INetwork inw)
		{
			_BranchInformations = new LDictionary<int, BranchInformation>();
			for (int n = 0; n < inw.NetworkItemCount; n++)
			{
				IBoxTreeDemux d = inw.GetTree(n) as IBoxTreeDemux;
				if (d != null && d.Input != null)
				{
					BranchInformation bi = new BranchInformation();
					bi.Source = n;
					// Keyed by VarId, so a later top-level demux with the same VarId replaces the
					// earlier entry and its source index.
					_BranchInformations[d.VarId] = bi;
				}
			}
			_iSubNetwork = 0;
			while (_iSubNetwork < inw.NetworkItemCount)
			{
				IBoxTree bt = inw.GetTree(_iSubNetwork);
				if (bt != null)
				{
					//Last Added ... to go about floating subnetworks without info
					_bFloatingSubnetwork = true;
					IBoxTreeDemux btd = bt as IBoxTreeDemux;
					if (btd != null)
					{
						_bFloatingSubnetwork = false;
						// A demux with an input is itself a branch source, so only its input is
						// walked for nested branch reads. A demux without an input reads a branch
						// and makes this subnetwork a destination of that branch.
						if (btd.Input != null)
						{
							btd.Input.Visit(this);
						}
						else
						{
							BranchInformation br;
							if (_BranchInformations.TryGetValue(btd.VarId, out br))
								br.AddDestination(_iSubNetwork);
						}
					}
					else
					{	
						// Walking the whole tree reaches VisitDemux for any branch read nested in
						// boxes, assignments or parallels.
						bt.Visit(this);
					}
				}
				// The flag is set to true before a non-null tree is visited and cleared only by a
				// demux, either at the top level or inside the tree. A tree that reads and writes
				// no branch is therefore listed as floating.
				if (_bFloatingSubnetwork)
				{
					if (listFloatingSubnetworks == null)
					{
						listFloatingSubnetworks = new LList<int>();
					}
					listFloatingSubnetworks.Add(_iSubNetwork);
				}
				_iSubNetwork++;
			}
			//now we have all information and are able to create the path list
			if (_BranchInformations != null)
			{
				_rootPaths = new LDictionary<int, LList<int>>();
				//Path does not really help when we have loops. While we have no info if there is a loop
				//when we display the Branch List, we dont want to add to much overhead to create the list
				//and therefor will start with the network that has no input branch
				for (int n = 0; n < inw.NetworkItemCount; n++)
				{
					LList<int> path = new LList<int>();
					// Only the first subnetwork without an input branch becomes the initial one.
					// Its path holds the single marker -1, and every other subnetwork gets the
					// chain of its sources.
					if (Common.GetInputBranch(_BranchInformations, n) == -1 && _iInitialSubnetwork == -1)
					{
						//we start just with this one.
						_iInitialSubnetwork = n;
						path.Add(-1);
					}
					else
					{
						CollectInputs(_BranchInformations, n, path);
					}
					_rootPaths.Add(n, path);
				}
			}
		}

        /// <summary>
        /// Recurses before adding, so the most distant source lands first in the list and the
        /// direct source last. Nothing is added when no input branch is found.
        /// </summary>
        private void CollectInputs(LDictionary<int, BranchInformation> branches, int nSubnetwork, LList<int> list)
        {
            List<int> visited = new List<int>();
            visited.Add(nSubnetwork);
            CollectInputs(branches, nSubnetwork, list, visited);
        }

        private void CollectInputs(LDictionary<int, BranchInformation> branches, int nSubnetwork, LList<int> list, List<int> visited)
        {
            //works with Branches
            BranchInformation bi = Common.GetInputBranchBySource(branches, nSubnetwork);
            if (bi != null && !visited.Contains(bi.Source))
            {
                int nDestinationNetwork = bi.Source;
                    visited.Add(nDestinationNetwork);
                    CollectInputs(branches, nDestinationNetwork, list, visited);
                    list.Add(nDestinationNetwork);
            }
        }

		#region IBoxVisitor Members

		public void Visit(IBoxTreeTerminator ibtt)
		{
			//Do nothing
		}

		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			// Only top-level demuxes may carry an input. A nested one with an input breaks the
			// branch model and aborts the whole exploration.
			if (ibtdm.Input != null)
				throw new Exception("Non-toplevel demux may not have source");
			_bFloatingSubnetwork = false;
			BranchInformation bi;
			if (_BranchInformations.TryGetValue(ibtdm.VarId, out bi))
			{
				bi.AddDestination(_iSubNetwork);
			}
		}

		public void VisitMux(IBoxTreeMux ibtm)
		{
			//Do nothing
		}

		public void VisitOperand(IBoxTreeOperand ibto)
		{
			//Do nothing
		}

		public void VisitBox(IBoxTreeBox ibtb)
		{
			//Visit inputs
			foreach (IBoxTree ibt in ibtb.InputItemList)
			{
				ibt.Visit(this);
			}
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			//Visit right side
			ibta.RValue.Visit(this);
		}

		#endregion

		#region IBoxVisitor2 Members

		public void Visit(IBoxTreeParallel ibtp)
		{
			if (ibtp.Input != null)
			{
				ibtp.Input.Visit(this);
			}
		}

		#endregion

		#region Properties

		public LDictionary<int, BranchInformation> Branches
		{
            get
            {
				// Callers get null rather than an empty dictionary when the network has no
				// branches.
				if (_BranchInformations.Count == 0)
					return null;
				else
					return _BranchInformations;
			}
		}

		public int InitialSubnetwork
		{
			get { return _iInitialSubnetwork; }
		}

		public int[] FloatingSubnetworks
		{
			get
			{
				// Null, not an empty array, when no floating subnetwork was found.
				if (listFloatingSubnetworks == null)
					return null;
				else
					return listFloatingSubnetworks.ToArray();
			}
		}

		#region IBoxVisitor4 Members

		public LList<BranchInformation> SortedList
		{
			get
			{
				LList<BranchInformation> list = new LList<BranchInformation>();
				if (_BranchInformations != null)
				{
					// Starts at the initial subnetwork. If it has no output branch, or no initial
					// subnetwork exists, the list stays empty.
					int nFirstBranch = Common.GetOutputBranch(_BranchInformations, _iInitialSubnetwork);
					if (nFirstBranch != -1)
					{
						BranchInformation bc = _BranchInformations[nFirstBranch];
						list.Add(bc);
						AddDestinations(list, bc);
					}
				}
				return list;
			}
		}

		void AddDestinations(LList<BranchInformation> list, BranchInformation branch)
		{
			AddDestinations(list, branch, new List<BranchInformation>());
		}

		private void AddDestinations(LList<BranchInformation> list, BranchInformation branch, List<BranchInformation> path)
		{
			// Depth first in destination order. A branch reachable from two destinations is added
			// once for each path. A branch already on the current path is not followed again.
			path.Add(branch);
			foreach (int nDestinationNetwork in branch.Destinations)
			{
				int nNextBranch = Common.GetOutputBranch(_BranchInformations, nDestinationNetwork);
				if (nNextBranch != -1 && !path.Contains(_BranchInformations[nNextBranch]))
				{
					BranchInformation bi = _BranchInformations[nNextBranch];
						list.Add(bi);
					AddDestinations(list, bi, path);
				}
			}
			path.Remove(branch);
		}
		#endregion

		public LDictionary<int, LList<int>> RootPaths
		{
			get { return _rootPaths; }
		}
		#endregion
	}

	public static class SubnetworksHelper
	{
		#region Public static methods
		/// <summary>
		/// Collects all enabled subnetworks starting from the subnetwork defined by index
		/// </summary>
		/// <param name="branches"></param>
		/// <param name="nNetwork">Index of subnetwork</param>
		/// <param name="destinations">list to hold the collected subnetworks</param>
		public static void CollectDestinations(LDictionary<int, BranchInformation> branches, int nNetwork, LList<int> destinations)
		{
			if (branches != null)
			{
				//works with Branches
				BranchInformation bi = Common.GetOutputBranchBySource(branches, nNetwork);
				if (bi != null)
				{
					foreach (int nDestinationNetwork in bi.Destinations)
					{
						// The Contains check stops a subnetwork from being visited twice, so
						// branch loops end. The list accumulates across the recursion.
						if (!destinations.Contains(nDestinationNetwork))
						{
							destinations.Add(nDestinationNetwork);
							BranchInformation bi1 = Common.GetOutputBranchBySource(branches, nDestinationNetwork);
							CollectDestinations(branches, nDestinationNetwork, destinations);
						}
					}
				}
			}
		}

		public static void CollectSources(LDictionary<int, BranchInformation> branches, int nNetwork, LList<int> sources)
		{
			if (branches != null)
			{
				//works with Branches
				BranchInformation bi = Common.GetInputBranchBySource(branches, nNetwork);
				if (bi != null)
				{
					foreach (int nDestinationNetwork in bi.Destinations)
					{
						//to prevent endless recursion if there are enpty networks with multiple input branches
						if (nDestinationNetwork != nNetwork)
						{
							if (!sources.Contains(nDestinationNetwork))
							{
								sources.Add(nDestinationNetwork);
							}
							CollectDestinations(branches, nDestinationNetwork, sources);
						}
					}
					// Adds the branch source after its destinations, then climbs further upstream
					// from that source.
					if (!sources.Contains(bi.Source))
					{
						sources.Add(bi.Source);
						CollectSources(branches, bi.Source, sources);
					}
				}
			}
		}
		#endregion
	}
}
