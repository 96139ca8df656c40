using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>Helperclass that distributes the events from the underlying IOnlineVarRef's to the GfxCells of the corresponding networks</summary>
    public class MonitoringHelper : IDisposable
    {
        /// <summary>Dict that maps an OnlineVarRef to a GfxCell in this network</summary>
        LDictionary<IOnlineVarRef, GfxCell> _onlineVarRefToCell = new LDictionary<IOnlineVarRef, GfxCell>();
        /// <summary>
        /// Second map for EN variables; they get their own handler, but follow the same pending and
        /// area rules as the normal variables.
        /// </summary>
        LDictionary<IOnlineVarRef, GfxCell> _onlineEnVarRefToCell = new LDictionary<IOnlineVarRef, GfxCell>();

        /// <summary>List of pending variables: monitoring is not resumed on network display. But after network is displayed monitoring is resumed</summary>
        private LList<IOnlineVarRef> _pendingVars = new LList<IOnlineVarRef>();
        /// <summary>
        /// Variables stay here until InvokePending subscribes them; both maps and lists are filled
        /// together by AddMonitorVariable and AddMonitorEnVariable.
        /// </summary>
        private LList<IOnlineVarRef> _pendingEnVars = new LList<IOnlineVarRef>();

        /// <summary>Event handlers for Monitoring events to be passed</summary>
        private OnlineVarRefEventHandler _ehOnlineVarRef, _ehOnlineEnVarRef;

        public MonitoringHelper (OnlineVarRefEventHandler ehOnlineVarRef, OnlineVarRefEventHandler ehOnlineENVarRef)
        {
            _ehOnlineVarRef = ehOnlineVarRef;
            _ehOnlineEnVarRef = ehOnlineENVarRef;
        }

        #region IDisposable Members
        ~MonitoringHelper()
        {
            Dispose(false);
        }

        /// <summary>Implements IDisposable</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _bDisposed;
        /// <summary>Allow Dispose to be called more than once.</summary>
        private void Dispose(bool bDisposing)
        {
            // Releasing the var refs is only done on explicit Dispose; the finalizer must not
            // touch other managed objects, which may already be collected.
            if (bDisposing && !_bDisposed)
                UninstallAll();
            _bDisposed = true;
        }
        #endregion

        #region Methods

        internal void UninstallAll()
        {
            // Each handler is removed before Release so no change event reaches a cell after the
            // reference is given back.
            foreach (IOnlineVarRef ovr in _onlineVarRefToCell.Keys)
            {
                ovr.Changed -= _ehOnlineVarRef;
                ovr.Release();
            }
            _onlineVarRefToCell.Clear();

            foreach (IOnlineVarRef ovr in _onlineEnVarRefToCell.Keys)
            {
                ovr.Changed -= _ehOnlineEnVarRef;
                ovr.Release();
            }
            _onlineEnVarRefToCell.Clear();
        }

        internal GfxCell GetCell(IOnlineVarRef varRef)
        {
            GfxCell cell = null;
            _onlineVarRefToCell.TryGetValue(varRef, out cell);
            return cell;
        }

        internal IEnumerable<GfxCell> GetAllCellsForNetwork (GfxCell networkCell)
        {
            foreach (GfxCell c in _onlineVarRefToCell.Values)
            {
                if (c.TopLevelParent == networkCell)
                    yield return c;
            }
        }

        /// <summary>
        /// Unlike GetCell, this indexer access throws when the var ref was never registered.
        /// </summary>
        internal GfxCell GetENCell(IOnlineVarRef varRef)
        {
            return _onlineEnVarRefToCell[varRef];
        }

        /// <summary>Registers an online variable reference for the evaluation of the CodeGenerator<br></br>
        /// and a cell that must be invalidated/updated when the online variable changes</summary>
        internal void AddMonitorVariable(IOnlineVarRef onlineVarRef, GfxCell cell)
        {
            Debug.Assert(cell != null);
            // Registering the same var ref again replaces its cell, but it is queued again and
            // would then be subscribed twice.
            _onlineVarRefToCell[onlineVarRef] = cell;
            _pendingVars.Add(onlineVarRef);
        }

        internal void AddMonitorEnVariable(IOnlineVarRef onlineEnVarRef, GfxCell cell)
        {
            Debug.Assert(cell != null);
            _onlineEnVarRefToCell[onlineEnVarRef] = cell;
            _pendingEnVars.Add(onlineEnVarRef);

        }

        /// <summary>Gets changedvalues for variables and sets cells to invalid where no valid values are present</summary>
        internal void InvokePending()
        {
            foreach (IOnlineVarRef ovr in _pendingVars)
            {
                object[] args = new object[] { ovr };
                // Monitoring starts suspended; SetMonitoringArea resumes it only for networks in
                // the visible range.
                ovr.SuspendMonitoring();
                ovr.Changed += _ehOnlineVarRef;
                // The handler is called once at once with the var ref so the cell shows the
                // present state before any change event arrives.
                _ehOnlineVarRef.DynamicInvoke(args);
            }
            _pendingVars.Clear();

            foreach (IOnlineVarRef ovr in _pendingEnVars)
            {
                object[] args = new object[] { ovr };
                ovr.SuspendMonitoring();
                ovr.Changed += _ehOnlineEnVarRef;
                _ehOnlineEnVarRef.DynamicInvoke(args);
            }
            _pendingEnVars.Clear();
        }


        /// <summary>Resumes monitoring on all variables of the networks in the given range and suspends it on all others</summary>
        public void SetMonitoringArea(int iStart, int iEnd)
        {
            if (_onlineVarRefToCell != null)
            {
                foreach (KeyValuePair<IOnlineVarRef, GfxCell> kvp in _onlineVarRefToCell)
                {
                    NWLNetworkCell net = kvp.Value.TopLevelParent as NWLNetworkCell;
                    if (net != null)
                    {
                        // Network numbers start at 1 while the range starts at 0; example: iStart
                        // 0 and iEnd 2 cover networks 1 to 3, both ends included. Cells outside
                        // any NWLNetworkCell are left as they are.
                        if ((net.Number - 1) >= iStart && (net.Number - 1) <= iEnd)
                            kvp.Key.ResumeMonitoring();
                        else {
                            kvp.Key.SuspendMonitoring();
                        }
                    }
                }
            }

            if (_onlineEnVarRefToCell != null)
            {
                foreach (KeyValuePair<IOnlineVarRef, GfxCell> kvp in _onlineEnVarRefToCell)
                {
                    NWLNetworkCell net = kvp.Value.TopLevelParent as NWLNetworkCell;
                    if (net != null)
                    {
                        if ((net.Number - 1) >= iStart && (net.Number - 1) <= iEnd)
                            kvp.Key.ResumeMonitoring();
                        else {
                            kvp.Key.SuspendMonitoring();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
