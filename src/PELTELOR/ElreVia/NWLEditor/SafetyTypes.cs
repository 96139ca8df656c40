/*
 * Holds the spellings of the standard data types and their safety forms as shared strings, plus
 * one marker string for a type that is outside those pairs.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Names of the standard data types and their safety counterparts, each plain type listed next
    /// to its SAFE form.
    /// </summary>
    public static class SafetyTypes
    {
        #region standard-types

        /// <summary>
        /// These are static readonly fields, not const, so callers read the value at run time
        /// rather than copying it in at compile time.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stBOOL = "BOOL";
        /// <summary>
        /// Each safety name is the plain name with "SAFE" put in front, so "BOOL" pairs with
        /// "SAFEBOOL", and every pair below follows the same spelling rule.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stSAFEBOOL = "SAFEBOOL";

        /// <summary>
        /// All names are upper case, so a case-sensitive comparison against these fields matches
        /// only the upper-case spelling; "byte" would not equal stBYTE.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stBYTE = "BYTE";
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stSAFEBYTE = "SAFEBYTE";

        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stWORD = "WORD";
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stSAFEWORD = "SAFEWORD";

        /// <summary>
        /// "DWORD" ends with "WORD" and "SAFEDWORD" contains it, so a suffix or substring test
        /// against stWORD would also match the double-word names; only whole-string equality tells
        /// them apart.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stDWORD = "DWORD";
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stSAFEDWORD = "SAFEDWORD";

        /// <summary>
        /// The same overlap holds here: "DINT" ends with "INT" and "SAFEINT" contains it, so stINT
        /// must be matched as a whole string to avoid also catching the double-integer names.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stINT = "INT";
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stSAFEINT = "SAFEINT";
        /// <summary>
        /// The time pair sits in the same region as the integer and bit-string pairs, since the
        /// region collects every standard type regardless of its kind.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stTIME = "TIME";
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stSAFETIME = "SAFETIME";

        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stDINT = "DINT";
        /// <summary>
        /// Because these fields are readonly rather than const, they cannot be used as case labels
        /// in a switch statement, so code matching a type name against them needs equality tests
        /// instead.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stSAFEDINT = "SAFEDINT";
        #endregion

        #region non-standard-types
        /// <summary>
        /// Marks a type that fits none of the pairs above.
        /// </summary>
        [SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
        public static readonly string stILLEGAL = "ILLEGAL";
        #endregion
    }
}
