/*
 * Records one branch of a network: an integer source, a list of integer destinations and an online
 * value that the editor can attach. Destinations are added one at a time, with or without a
 * duplicate check, and read back as an array.
 */
using System;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.NWLEditor
{
    using PELTELOR.ElreVia.Utilities;

    public class BranchInformation : IHasOnlineValue
    {
        private readonly LList<int> _destinations = new LList<int>();

        /// <summary>
        /// Source value of a branch that has no input subnetwork.
        /// </summary>
        public const int NO_INPUT_BRANCH = -1;

        public BranchInformation()
        {
        }

        public int Source
        {
            get
            {
                return _nSource;
            }
            set
            {
                _nSource = value;
            }
        }

        public int[] Destinations
        {
            get
            {
                return _destinations.ToArray();
            }
        }

        /// <summary>
        /// Throws ArgumentException when nNetwork is already listed, so destinations added only
        /// through this method stay unique.
        /// </summary>
        public void AddDestination(int nNetwork)
        {
            if (_destinations.Contains(nNetwork))
            {
                throw new ArgumentException("Network is already in the destinations list");
            }
            _destinations.Add(nNetwork);
        }

        /// <summary>
        /// Appends without the Contains test, so the same network can appear more than once.
        /// </summary>
        public void AddDestinationNoCheck(int nNetwork)
        {
            _destinations.Add(nNetwork);
        }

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

        /// <summary>
        /// Starts at 0, not NO_INPUT_BRANCH, until Source is set.
        /// </summary>
        private int _nSource;

        private INWLOnlineValue _online;
    }
}
