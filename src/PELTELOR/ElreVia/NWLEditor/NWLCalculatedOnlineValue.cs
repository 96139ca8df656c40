/*
 * Online value that combines several input values with "AND" or "OR" and reports the result as a 0
 * or 1 boolean. Inputs are set by index. A lazy placeholder input is swapped for its real value
 * when it raises LazyResolved. Value, Valid and FlowState each check the shared OnlineValuesTable
 * under this value's id first and store what they compute there. Any other operation string gives
 * no value and is never valid.
 */
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.NWLEditor
{
    internal class NWLCalculatedOnlineValue : AbstractNWLOnlineValue
    {
        private INWLOnlineValue[] _valueInputs;
        private string _stOperation;
        private bool _bFlowControlActive = false;
        protected OnlineValuesTable _ovTable = null;
        private long _lId;

        /// <summary>
        /// All nInputs slots start as null, and a null slot counts as an unknown input.
        /// </summary>
        public NWLCalculatedOnlineValue(int nInputs, string stOperation, long lId, OnlineValuesTable ovTable, bool bFlowControlModeActive)
        {
            _valueInputs = new INWLOnlineValue[nInputs];
            _stOperation = stOperation;
            _lId = lId;
            _ovTable = ovTable;
            _bFlowControlActive = bFlowControlModeActive;
        }

        /// <summary>
        /// For "OR" the wired-or value is passed on to the inputs that are set at that moment;
        /// inputs added later with SetInput do not receive it.
        /// </summary>
        public override INWLOnlineValue WiredOr
        {
            get { return _ovWiredOr; }
            set {
                _ovWiredOr = value;
                if (_stOperation == "OR") {
                    for (int i = 0; i < _valueInputs.Length; i++) {
                        if (_valueInputs[i] != null)
                            _valueInputs[i].WiredOr = value;
                    }
                }
            }
        }

        /// <summary>
        /// The index is checked only by Debug.Assert; in release builds an index out of range
        /// throws from the array access.
        /// </summary>
        public void SetInput(int i, INWLOnlineValue _input)
        {
            Debug.Assert(i < _valueInputs.Length);
            _valueInputs[i] = _input;
            if (_input is NWLLazyOnlineValue)
                ((NWLLazyOnlineValue)_input).LazyResolved += OnLazyResolved;
        }

        /// <summary>
        /// Looks up the sender with Array.IndexOf, unsubscribes, and puts the resolved value in
        /// that slot.
        /// </summary>
        private void OnLazyResolved(object sender, LazyResolvedEventArgs e) {
            var lazyValue = sender as NWLLazyOnlineValue;
            if (lazyValue != null) {
                int i = Array.IndexOf(_valueInputs, lazyValue);
                if (i > -1) {
                    lazyValue.LazyResolved -= OnLazyResolved;
                    _valueInputs[i] = e.ResolvedOnlineValue;
                    }
            }
        }

        public INWLOnlineValue GetInput(int i)
        {
            Debug.Assert(i < _valueInputs.Length);
            return _valueInputs[i];
        }

        /// <summary>Returns the logical state (0|1) of the ouput, when the operation is an "and" or "or", if one or more input is not yet (0|1), no valid state can be returned </summary>
        public override uint? Value
        {
            get {
                // An id of -1 is never cached: the table skips that key when the results are
                // added below.
                if (_lId != -1 && _ovTable.ValueExists(_lId))
                    return _ovTable.GetValue(_lId);

                bool bRet;

                #region Auswertung aller Inputs

                // No short-circuit is taken: every input is read, so one unknown input makes the
                // result null even when another input is already 0. For example, 1, 0, null gives
                // null rather than 0. With zero inputs AND gives 1 and OR gives 0.
                if (_stOperation == "AND")
                {
                    bRet = true;
                    for (int i = 0; i < _valueInputs.Length; i++)
                    {
                        uint? value = _valueInputs[i] == null ? null : _valueInputs[i].Value;
                        if (value != null)
                            bRet = bRet && (value != 0);
                        else
                        {
                            // The unknown result is also cached, so later reads return null from
                            // the table.
                            _ovTable.AddValue(_lId, null);
                            return null;
                        }
                    }
                }
                else if (_stOperation == "OR")
                {
                    bRet = false;
                    for (int i = 0; i < _valueInputs.Length; i++)
                    {
                        uint? value = _valueInputs[i] == null ? null : _valueInputs[i].Value;
                        if (value != null)
                            bRet = bRet || (value != 0);
                        else
                        {
                            _ovTable.AddValue(_lId, null);
                            return null;
                        }
                    }
                }
                else
                    return null;
                #endregion

                _ovTable.AddValue(_lId, (uint)(bRet ? 1 : 0));
                return (uint)(bRet ? 1 : 0);
            }
        }

        public override bool Valid
        {
            get
            {
                // Unknown operations are rejected before the cache is checked, so nothing is
                // stored for them.
                if (_stOperation != "AND" && _stOperation != "OR")
                    return false;

                if (_ovTable.ValidExists(_lId))
                    return _ovTable.GetValid(_lId);

                // The value is valid only when every slot is filled and every input reports Valid.
                // An empty input array is therefore valid.
                for (int i = 0; i < _valueInputs.Length; i++)
                {
                    if (_valueInputs[i] == null || _valueInputs[i].Valid == false)
                    {
                        _ovTable.AddValid(_lId, false);
                        return false;
                    }
                }
                _ovTable.AddValid(_lId, true);
                return true;
            }
        }

        public override NWLOnlineValueType Type
        {
            get
            {
                return NWLOnlineValueType.typeBool;
            }
        }


        public override FlowControlState FlowState
        {
            get
            {
                FlowControlState fcRet;

                // When flow control is off, the value always counts as Monitored.
                if (!_bFlowControlActive)
                    return FlowControlState.Monitored;

                if (_ovTable.FlowStateExists(_lId))
                {
                    FlowControlState? flowState = _ovTable.GetFlowControlState(_lId);
                    if (flowState != null)
                        return flowState.Value;
                }

                // Scans the inputs in order and stops at the first one that is unset, has no
                // value, or reports FlowNotReached (result FlowNotReached) or Monitored (result
                // Monitored). Any other input state keeps the scan going, so the result stays
                // FlowReached only if no input stops it.
                fcRet = FlowControlState.FlowReached;
                for (int i = 0; i < _valueInputs.Length; i++)
                {
                    if (_valueInputs[i] != null && _valueInputs[i].Value != null)
                    {
                        FlowControlState fcInState = _valueInputs[i].FlowState;
                        if (fcInState == FlowControlState.FlowNotReached)
                        {
                            fcRet = FlowControlState.FlowNotReached;
                            break;
                        }
                        else if (fcInState == FlowControlState.Monitored) //transition (and flow control) is not active -> no FlowControl!
                        {
                            fcRet = FlowControlState.Monitored;
                            break;
                        }
                    }
                    else
                    {
                        fcRet = FlowControlState.FlowNotReached;
                        break;
                    }
                }
                // FlowNotReached is never cached, so it is computed again on each read until a
                // cached state is available.
                if (_stOperation == "AND" || _stOperation == "OR")
                {
                    if (fcRet != FlowControlState.FlowNotReached)
                        _ovTable.AddFlowState(_lId, fcRet);
                }

                return fcRet;
            }
            set
            {
                base.FlowState = value;
            }
        }
    }
}
