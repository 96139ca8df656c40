/*
 * Placeholder online value that stands in until the real value is known. Every property returns a
 * fixed result and every setter ignores its value. Holders subscribe to LazyResolved and receive
 * the real value through RaiseLazyResolved.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>Online value that stands in for a value which is resolved later</summary>
    public class NWLLazyOnlineValue : INWLOnlineValue
    {
        public event EventHandler<LazyResolvedEventArgs> LazyResolved;

        public FlowControlState FlowState
        {
            get { return FlowControlState.Monitored; }
            set { }
        }

        public NWLOnlineValueType Type
        {
            get { return NWLOnlineValueType.typeBool; }
        }

        public bool Valid
        {
            get { return false; }
        }

        public uint? Value
        {
            get { return 0; }
        }

        public IVarRef VarRef
        {
            get { return null; }
        }

        public INWLOnlineValue WiredOr
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Every property is constant, so any two instances compare equal and have the same hash
        /// code.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode() ^ Type.GetHashCode() ^ Valid.GetHashCode() ^ FlowState.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            NWLLazyOnlineValue other = obj as NWLLazyOnlineValue;
            if (other == null)
                return false;
            return Value.Value == other.Value && Type == other.Type && Valid == other.Valid && FlowState == other.FlowState;
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void RaiseLazyResolved(LazyResolvedEventArgs e)
        {
            if (LazyResolved != null)
                LazyResolved(this, e);
        }
    }

    /// <summary>
    /// Carries the resolved value, which is set only through the constructor.
    /// </summary>
    public class LazyResolvedEventArgs : EventArgs
    {
        public INWLOnlineValue ResolvedOnlineValue { get; private set; }

        public LazyResolvedEventArgs(INWLOnlineValue resolvedValue)
        {
            ResolvedOnlineValue = resolvedValue;
        }
    }
}
