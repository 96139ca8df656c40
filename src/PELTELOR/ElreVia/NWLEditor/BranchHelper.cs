/*
 * Records, per box id, whether the box may be connected to a source demux, possibly indirectly.
 * The stored flag can only be raised, never lowered, until Clear empties the whole table.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System.Collections.Generic;
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.Utilities;

    internal class BranchHelper
    {
        internal void Clear()
        {
            _dictBoxConnectedToSourceDemuxMayBeIndirect.Clear();
        }

        /// <summary>
        /// TryGetValue leaves the local false when the id was never set, so an unknown box reports
        /// false.
        /// </summary>
        internal bool ConnectedToSourceDemuxMayBeIndirect(long nBoxId)
        {
            bool bConnectedToSourceDemuxMayBeIndirect = false;
            _dictBoxConnectedToSourceDemuxMayBeIndirect.TryGetValue(nBoxId,
                                                                    out bConnectedToSourceDemuxMayBeIndirect);
            return bConnectedToSourceDemuxMayBeIndirect;
        }

        /// <summary>
        /// A repeated call ORs the new value into the stored one. Setting true and then false keeps
        /// true, and setting false and then true gives true.
        /// </summary>
        internal void SetConnectedToSourceDemuxMayBeIndirect(long nBoxId, bool bBoxConnectedToSourceDemuxMayBeIndirect)
        {
            bool bConnectedToSourceDemuxMayBeIndirect;
            if (_dictBoxConnectedToSourceDemuxMayBeIndirect.TryGetValue(nBoxId, out bConnectedToSourceDemuxMayBeIndirect))
            {
                bConnectedToSourceDemuxMayBeIndirect |= bBoxConnectedToSourceDemuxMayBeIndirect;
                _dictBoxConnectedToSourceDemuxMayBeIndirect[nBoxId] = bConnectedToSourceDemuxMayBeIndirect;
            }
            else
            {
                _dictBoxConnectedToSourceDemuxMayBeIndirect.Add(nBoxId, bBoxConnectedToSourceDemuxMayBeIndirect);
            }
        }

        #region fields

        private IDictionary<long, bool> _dictBoxConnectedToSourceDemuxMayBeIndirect = new LDictionary<long, bool>();

        #endregion
    }
}
