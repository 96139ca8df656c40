/*
 * Compares the network lists of two implementation objects and turns the result into the rows of a
 * side-by-side view, one virtual line per diff item. Calculate runs the diff engine once, lazily,
 * and caches the diff items, a parallel array of accept states, and the counts of inserts, deletes
 * and changes. The virtual getters then choose, for each row, which network each side shows, based
 * on its diff state and accept state. As a side effect they set modification flags on those shared
 * network objects. RejectCompare marks the whole compare as failed, which keeps Calculate from
 * running.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using System.Collections.ObjectModel;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.ProjectCompare;
    using PELTELOR.ElreVia.Utilities;
    using System.Diagnostics;

    internal class NWLDiff
    {
        /// <summary>
        /// Implementationsobjecte, denen diese klasse als Comparer gilt.
        /// </summary>
        INWLImplementationObject _implObjLeft, _implObjRight;

        /// <summary>
        /// Ignores Whitespace in the Body of a network while comparing.
        /// </summary>
        bool _bIgnoreWhitespace;

        /// <summary>
        /// Ignores comments(outside of the declaration) while comparing.
        /// </summary>
        bool _bIgnoreComments;

        /// <summary>
        /// When set, it is passed to the diff engine. It also makes the virtual implementation
        /// objects mark details inside each open changed network through NetworkDiff.
        /// </summary>
        bool _bOpposeChanges;

        /// <summary>
        /// Results of the compare
        /// </summary>
        IDiffItem[] _diffItems;

        /// <summary>
        /// States of accepted changes in the compare-result e.g.
        /// </summary>
        AcceptState[] _acceptStates;

        /// <summary>
        /// Anzahl der Ergebnisse vom Typ DiffState.Insert
        /// </summary>
        int _nAdditionsCount;

        /// <summary>
        /// Anzahl der Ergebnisse vom Typ DiffState.Delete
        /// </summary>
        int _nDeletionsCount;

        /// <summary>
        /// Anzahl der Ergebnisse vom Typ DiffState.Change
        /// </summary>
        int _nChangesCount;

        /// <summary>
        /// Ist das Flag gesetzt, so gilt der ganze Vergleich als gescheitert.
        /// </summary>
        bool _bRejectCompare;

        // -------------- konstruktur -----------------------
        internal NWLDiff(INWLImplementationObject implObjLeft, INWLImplementationObject implObjRight, bool bIgnoreWhitespace, bool bIgnoreComments, bool bOpposeChanges)
        {
            // Construction only stores the inputs; no comparing happens until a member that calls
            // Calculate is used.
            if (null == implObjLeft)
                throw new ArgumentNullException("implObjLeft");
            if (null == implObjRight)
                throw new ArgumentNullException("implObjRight");

            _implObjLeft = implObjLeft;
            _implObjRight = implObjRight;

            _bIgnoreWhitespace = bIgnoreWhitespace;
            _bIgnoreComments = bIgnoreComments;
            _bOpposeChanges = bOpposeChanges;
        }

        /// <summary>
        /// Does not call Calculate, so the diff must already exist through a count,
        /// GetVirtualNetworkCount or a virtual getter. nVirtualLine must be below
        /// GetVirtualNetworkCount.
        /// </summary>
        internal DiffState GetDiffState(int nVirtualLine)
        {
            return _diffItems[nVirtualLine].DiffState;
        }

        /// <summary>
        /// Has the same precondition as GetDiffState, because the accept array exists only after
        /// Calculate has run.
        /// </summary>
        internal AcceptState GetAcceptState(int nVirtualLine)
        {
            return _acceptStates[nVirtualLine];
        }

        /// <summary>
        /// Does not call Calculate either. The new state only affects what later calls of the
        /// virtual getters return. Before it is stored, a left network of the row goes through
        /// ModificationsClearer, as in the accepted-change branch of GetVirtualLeftNetwork.
        /// </summary>
        internal void SetAcceptState(int nVirtualLine, AcceptState acceptState)
        {
            IDiffItem diffItem = _diffItems[nVirtualLine];

            if(diffItem.LeftItem is INetwork)
            {
                new ModificationsClearer(diffItem.LeftItem as INetwork); // all delete and insert modifications because it is confusing to display only one modificationtyp
            }

            _acceptStates[nVirtualLine] = acceptState;
        }

        /// <summary>
        /// Each count getter triggers the one-time Calculate, so reading any count makes the row
        /// accessors usable.
        /// </summary>
        internal int AdditionsCount
        {
            get { Calculate(); return _nAdditionsCount; }
        }

        internal int DeletionsCount
        {
            get { Calculate(); return _nDeletionsCount; }
        }

        internal int ChangesCount
        {
            get
            {
                // A rejected compare reports exactly one change without calculating. The other two
                // counts stay zero unless a calculation ran before the rejection.
                if (_bRejectCompare)
                {
                    return 1;
                }
                Calculate();
                return _nChangesCount;
            }
        }

        /// <summary>
        /// Once set, the flag is never cleared for this instance.
        /// </summary>
        internal void RejectCompare()
        {
            _bRejectCompare = true;
        }

        /// <summary>
        /// computes the Differences.
        /// </summary>
        private void Calculate()
        {
            // Both arrays are assigned together, so this caches the first successful run. Later
            // edits to the implementation objects are not picked up by this instance.
            if (null != _diffItems && null != _acceptStates)
            {
                return;
            }

            // A compare rejected before the first run leaves both arrays null.
            if (_bRejectCompare)
            {
                return;
            }

            // Network umsortieren
            ReadOnlyCollection<INetwork> lstNetworksOld = SeparateNetworks(_implObjLeft);
            ReadOnlyCollection<INetwork> lstNetworksNew = SeparateNetworks(_implObjRight);

            // Vergleiche
            IDiffEngine engine = APEnvironment.CreateDiffEngine();
            IDiffComparer comparer = APEnvironment.CreateNWLItemsComparer();
            // The left object is passed as old and the right as new. The order of the result
            // defines the virtual line numbers used by every other member.
            _diffItems = engine.Compare(lstNetworksOld, lstNetworksNew, comparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges);
            // Every row's accept state starts at the enum's default value.
            _acceptStates = new AcceptState[_diffItems.Length];

            // Anzahl der Ergebnisse pro Typ zählen
            _nAdditionsCount = 0;
            _nDeletionsCount = 0;
            _nChangesCount = 0;

            // Equal items are not counted. For example, the states Equal, Insert, Change, Insert
            // give two additions, zero deletions and one change.
            foreach (IDiffItem item in _diffItems)
            {
                switch (item.DiffState)
                {
                    case DiffState.Insert:
                        _nAdditionsCount += 1;
                        break;

                    case DiffState.Delete:
                        _nDeletionsCount += 1;
                        break;

                    case DiffState.Change:
                        _nChangesCount += 1;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fetches all Networks from a POU-Implementation-Object
        /// </summary>
        /// <param name="implObj"></param>
        /// <returns></returns>
        
        private ReadOnlyCollection<INetwork> SeparateNetworks(INWLImplementationObject implObj)
        {
            // Collects the object's NetworkList into a new list and hands it out read-only, the
            // form passed to the engine's Compare.
            LList<INetwork> nwList = new LList<INetwork>();
            nwList.AddRange(implObj.NetworkList);
            return nwList.AsReadOnly();
        }

        internal int GetVirtualNetworkCount()
        {
            Calculate();
            // The row count equals the number of diff items, which is also the network count of
            // both virtual implementation objects.
            return _diffItems.Length;
        }

        /// <summary>
        /// Erzeugt ein virtuelles NWL-Implementationsobjekt.
        /// </summary>
        /// <returns></returns>
        /// 
        internal INWLImplementationObject GetVirtualLeftNWLImplementationObject()
        {
            Calculate();

            // The result is a new object with the left side's owner, holding exactly one network
            // per row.
            INWLImplementationObject rval = APEnvironment.CreateNWLImplementationObject();
            if (null != _implObjLeft)
            {
                rval.OwnerObject = _implObjLeft.OwnerObject;
            }
            // Calling GetVirtualLeftNetwork for each row also sets the modification flags that the
            // view shows.
            for (int iNet = 0; iNet < _diffItems.Length; ++iNet)
            {
                INetwork nw = GetVirtualLeftNetwork(iNet);
                // A row with nothing to show on the left still gets an empty network. This keeps
                // network index iNet aligned with virtual line iNet on both sides.
                if (null == nw)
                {
                    nw = APEnvironment.CreateNetwork();
                }
                
                if(_bOpposeChanges)
                {
                    // Only rows that are still open changes, with networks on both sides, get
                    // markings inside the network; accepted rows already show the right network.
                    if (_diffItems[iNet].DiffState == DiffState.Change && _acceptStates[iNet] == AcceptState.Open)
                    {
                        if (_diffItems[iNet].LeftItem != null && _diffItems[iNet].RightItem != null)
                        {
                            NetworkDiff nwDiff = new NetworkDiff(_diffItems[iNet].LeftItem as INetwork, _diffItems[iNet].RightItem as INetwork, _bIgnoreWhitespace, _bIgnoreComments, _bOpposeChanges);
                            // The right-side builder runs the same NetworkDiff steps; only this
                            // left call receives the row index.
                            nwDiff.Calculate();
                            nwDiff.ShowChangesLeftNetwork(nw, iNet);
                        }
                    }
                }
                
                rval.AppendNetwork(nw);
            }
            return rval;
        }
        
        
        /// <summary>
        /// Erzeugt ein virtuelles NWL-Implementationsobjekt.
        /// </summary>
        /// <returns></returns>
        /// 
        internal INWLImplementationObject GetVirtualRightNWLImplementationObject()
        {
            Calculate();

            // Mirrors the left builder with the right side's owner and networks. Row alignment and
            // padding with empty networks work the same way.
            INWLImplementationObject rval = APEnvironment.CreateNWLImplementationObject();
            if (null != _implObjRight)
            {
                rval.OwnerObject = _implObjRight.OwnerObject;
            }
            for (int iNet = 0; iNet < _diffItems.Length; ++iNet)
            {
                // Each call also clears and resets flags on the row's right network; see
                // GetVirtualRightNetwork.
                INetwork nw = GetVirtualRightNetwork(iNet);
                if (null == nw)
                {
                    nw = APEnvironment.CreateNetwork();
                }
                
                if(_bOpposeChanges)
                {
                    if (_diffItems[iNet].DiffState == DiffState.Change && _acceptStates[iNet] == AcceptState.Open)
                    {
                        if (_diffItems[iNet].LeftItem != null && _diffItems[iNet].RightItem != null)
                        {
                            NetworkDiff nwDiff = new NetworkDiff(_diffItems[iNet].LeftItem as INetwork, _diffItems[iNet].RightItem as INetwork, _bIgnoreWhitespace, _bIgnoreComments, _bOpposeChanges);
                            nwDiff.Calculate();
                            nwDiff.ShowChangesRightNetwork(nw);
                        }
                    }
                }

                rval.AppendNetwork(nw);
            }
            return rval;
        }

        /// <summary>
        /// Get the left network visualizing diff-markups.
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        internal INetwork GetVirtualLeftNetwork(int nIndex)
        {
            Calculate();

            IDiffItem diffItem = _diffItems[nIndex];

            // Each row maps to left-side content as follows. An open insert shows the left item
            // marked Added; an accepted insert shows nothing. An open change shows the left item
            // marked Changed. An accepted change and an accepted delete both show the right item.
            // An open delete shows nothing, and an equal row shows the left item. Accepting a row
            // therefore makes the left column match the right.
            switch (diffItem.DiffState)
            {
                case DiffState.Insert:      // Network-Insert
                    switch (_acceptStates[nIndex])
                    {
                        case AcceptState.Open:
                            // Insert rows are expected to carry a network on the left, and the
                            // cast assumes it also implements IModification.
                            IModification modification = (IModification)diffItem.LeftItem;
                            modification.Added = true;
                            return (INetwork)diffItem.LeftItem;

                        case AcceptState.Accepted:
                            return null;

                        default:
                            Debug.Fail("Unexpected accept-state");
                            return null;
                    }

                case DiffState.Change:      // Network-Change
                    switch (_acceptStates[nIndex])
                    {
                        case AcceptState.Open:
                            // A changed row with no left network shows nothing on this side.
                            if (null != diffItem.LeftItem)
                            {
                                IModification modificationLeft = (IModification)diffItem.LeftItem;
                                modificationLeft.Changed = true;
                                return (INetwork)diffItem.LeftItem;
                            }
                            else
                            {
                                return null;
                            }

                        // Both sides are flagged Accepted. The right network, passed through
                        // ModificationsClearer first, becomes the content of the left side.
                        case AcceptState.Accepted:
                            if (null != diffItem.LeftItem)
                            {
                                IModification modificationLeft = (IModification)diffItem.LeftItem;
                                modificationLeft.Accepted = true;
                            }
                            if (null != diffItem.RightItem)
                            {
                                if (diffItem.RightItem is INetwork)
                                {
                                    new ModificationsClearer(diffItem.RightItem as INetwork); // all delete and insert modifications because it is confusing to display only one modificationtyp
                                }
                                if (diffItem.LeftItem is Network)
                                {
                                    new ModificationsClearer(diffItem.LeftItem as INetwork); // all delete and insert modifications because it is confusing to display only one modificationtyp
                                }
                                
                                IModification modificationRight = (IModification)diffItem.RightItem;
                                modificationRight.Accepted = true;
                                
                                return (INetwork)diffItem.RightItem;
                            }
                            return null;

                        default:
                            Debug.Fail("Unexpected accept-state");
                            return null;
                    }

                case DiffState.Delete:      // Network-Delete
                    switch (_acceptStates[nIndex])
                    {
                        case AcceptState.Open:
                            return null;

                        case AcceptState.Accepted:
                            // An accepted delete shows the right network on the left too, so both
                            // sides match.
                            INetwork network = (INetwork)diffItem.RightItem;
                            return network;

                        default:
                            Debug.Fail("Unexpected accept-state");
                            return null;
                    }

                case DiffState.Equal:      // Equal Networks
                    // Equal rows set no flags on the left side.
                    return (INetwork)diffItem.LeftItem;

                default:
                    Debug.Fail("Unexpected diff-state");
                    return null;
            }
        }

        /// <summary>
        /// Get the right network visualizing diff-markups.
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        internal INetwork GetVirtualRightNetwork(int nIndex)
        {
            Calculate();

            IDiffItem diffItem = _diffItems[nIndex];
            // Runs before the switch on every call, so the flags set below are applied after it.
            ModificationsClearer.ClearModification(diffItem.RightItem as IModification);

            // Right-side content is chosen as follows. An insert shows nothing. A delete shows the
            // right item marked Deleted. An equal row shows the right item. A change shows the
            // right item, marked Deleted when the row is open with no left item, and with both
            // sides flagged Accepted once it is accepted.
            switch (diffItem.DiffState)
            {
                case DiffState.Insert:      // Network-Insert
                    return null;

                case DiffState.Delete:      // Network-Delete
                    if (null != diffItem.RightItem)
                    {
                        (diffItem.RightItem as IModification).Deleted = true;
                        return (INetwork)diffItem.RightItem;
                    }
                    else
                    {
                        return null;
                    }

                case DiffState.Equal:      // Equal Networks
                    if (null == diffItem.RightItem)
                    {
                        return null;
                    }
                    return (INetwork)diffItem.RightItem;

                case DiffState.Change:      // Network-Change
                    switch (_acceptStates[nIndex])
                    {
                        case AcceptState.Open:
                            // An open change without a left network is shown like a deletion.
                            if((null == diffItem.LeftItem) && (null != diffItem.RightItem))
                            {
                                (diffItem.RightItem as IModification).Deleted = true;
                            }
                            if (null != diffItem.RightItem)
                            {
                                return (INetwork)diffItem.RightItem;
                            }
                            else
                            {
                                return null;
                            }

                        case AcceptState.Accepted:
                            if (null != diffItem.LeftItem)
                            {
                                IModification modificationLeft = (IModification)diffItem.LeftItem;
                                modificationLeft.Accepted = true;
                            }
                            if (null != diffItem.RightItem)
                            {
                                IModification modificationRight = (IModification)diffItem.RightItem;
                                modificationRight.Accepted = true;

                                return (INetwork)diffItem.RightItem;
                            }
                            return null;

                        default:
                            Debug.Fail("Unexpected accept-state");
                            return null;
                    }

                default:
                    Debug.Fail("Unexpected diff-state");
                    return null;
            }
        }
    }
}
