using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Type of online value
    /// </summary>
    public enum NWLOnlineValueType
    {
        /// <summary>
        /// The kind of online value, from Boolean, signed or unsigned integer; typeUnknown covers
        /// anything else.
        /// </summary>
        typeBool,
        typeSigned,
        typeUnsigned,
        typeUnknown
    }
}
