/*
 * A 64-bit mask of the editor operations a cell permits, with one OPF_ constant per bit, tested
 * and changed with bitwise operators. Every constant is a distinct power of two, so several can be
 * combined with | and passed to a method at once. The values 16 to 128 are not assigned to any
 * flag.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    public struct CommandFlags
    {
        /// <summary>
        /// Declared static readonly rather than const, so these values can't appear in switch case
        /// labels or attribute arguments.
        /// </summary>
        public static readonly long OPF_CUT = 1L;
        public static readonly long OPF_COPY = 2L;
        public static readonly long OPF_PASTE = 4L;
        public static readonly long OPF_DELETE = 8L;
        public static readonly long OPF_INSERTNETWORK = 256L;
        public static readonly long OPF_INSERTBOX = 512L;
        public static readonly long OPF_INSERTASSIGN = 1024L;
        public static readonly long OPF_INSERTINPUT = 2048L;
        public static readonly long OPF_INSERTBRANCH = 4096L;
        public static readonly long OPF_INSERTCONTACT = 8192L;
        public static readonly long OPF_INSERTCONTACTPARALLEL = 16384L;
        public static readonly long OPF_INSERTCONTACTRIGHT = 32768L;
        public static readonly long OPF_INSERTEMPTYBOX = 65536L;
        public static readonly long OPF_INSERTJUMP = 131072L;
        public static readonly long OPF_INSERTLABEL = 262144L;
        public static readonly long OPF_INSERTILLINE = 524288L;
        public static readonly long OPF_INSERTCOIL = 1048576L;
        public static readonly long OPF_INSERTSETCOIL = 2097152L;
        public static readonly long OPF_INSERTRESETCOIL = 4194304L;
        public static readonly long OPF_INSERTNETWORKBELOW = 8388608L;
        public static readonly long OPF_INSERTNEGATEDCONTACT = 16777216L;
        public static readonly long OPF_INSERTNECATEDCONTACTBELOW = 33554432L;
        public static readonly long OPF_TRIGGER = 67108864L;
        public static readonly long OPF_UPDATEPARAMS = 134217728L;
        public static readonly long OPF_ADDEN = 268435456L;
        public static readonly long OPF_CHANGETEXT = 536870912L;
        public static readonly long OPF_CONNECT = 1073741824L;
        /// <summary>
        /// 2147483648 is 2^31 and already exceeds int, which is why every flag is a long; the
        /// highest flag, 2^39, fits easily.
        /// </summary>
        public static readonly long OPF_DELETEILLINE = 2147483648L;
        public static readonly long OPF_DISCONNECT = 4294967296L;
        public static readonly long OPF_NEGATE = 8589934592L;
        public static readonly long OPF_PASTEABOVE = 17179869184L;
        public static readonly long OPF_PASTEBELOW = 34359738368L;
        public static readonly long OPF_PASTERIGHT = 68719476736L;
        public static readonly long OPF_REMOVEUSEDPARAM = 137438953472L;
        public static readonly long OPF_SETOUTPUT = 274877906944L;
        public static readonly long OPF_TOGGLENETWORKCOMMENTSTATE = 549755813888L;

        /// <summary>
        /// Zero by default, meaning no operation is allowed.
        /// </summary>
        private long _ulOperations;

        public long Operations
        {
            get
            {
                return _ulOperations;
            }
            set
            {
                _ulOperations = value;
            }
        }

        /// <summary>
        /// True if any bit of the argument is set, not only when all of them are. For example, with
        /// only copy enabled, CanDoOperation(OPF_CUT | OPF_COPY) is true. Passing 0 always gives
        /// false.
        /// </summary>
        public bool CanDoOperation(long ulOperation)
        {
            return (ulOperation & _ulOperations) != 0;
        }

        /// <summary>
        /// Sets the given bits and keeps the others; enabling a flag that is already on leaves the
        /// mask unchanged.
        /// </summary>
        public void EnableOperation(long ulOperation)
        {
            _ulOperations = _ulOperations | ulOperation;
        }

        /// <summary>
        /// Clears only the given bits: with mask 3 (cut and copy), DisableOperation(OPF_CUT) leaves
        /// 2. Being a struct method, it changes only the instance it is called on.
        /// </summary>
        public void DisableOperation(long ulOperation)
        {
            _ulOperations = _ulOperations & ~ulOperation;
        }
    }
}
