using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// This class represents the number converter table for the LiveMonitoring in the NWL Editor
    /// It is needed to save the converter for every instance of the NWLViewControl
    /// </summary>
    public class ConverterTable
    {
        /// <summary>
        /// Created lazily on first access with no locking, so the singleton assumes use from a
        /// single (UI) thread.
        /// </summary>
        private static ConverterTable _instance = null;

        public static ConverterTable Singleton
        {
            get
            {
                if (_instance == null)
                    _instance = new ConverterTable();
                return _instance;
            }
        }
        /// <summary>
        /// This table stores all DisplayModes, where a Pragma was found
        /// </summary>
        private LDictionary<IOnlineVarRef, DisplayMode> _onlineVarRefToDisplayMode = new LDictionary<IOnlineVarRef, DisplayMode>();
        /// <summary>
        /// This table stores all DisplayModes, where NO Pragma was found
        /// </summary>
        private LDictionary<IOnlineVarRef, object> _onlineVarRefsWithoutPragma = new LDictionary<IOnlineVarRef, object>();

        /// <summary>
        /// The three converters are built once when the type is initialised, so every caller shares
        /// the same instances.
        /// </summary>
        private static readonly IConverterToIEC s_binaryConverter = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).GetConverterToIEC(true, true, DisplayMode.Binary);
        private static readonly IConverterToIEC s_decimalConverter = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).GetConverterToIEC(true, true, DisplayMode.Decimal);
        private static readonly IConverterToIEC s_hexadecimalConverter = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

        /// <summary>
        /// This method returns the number converter for the displaymode within the pragma of the named variable.
        /// If there is no pragma, the converter from the global options is returned.
        /// </summary>
        /// <param name="varRef">The variable reference is has the displaymode</param>
        /// <param name="onlineApplication">The current online application (Guid of it)</param>
        /// <returns>The number converter with the correct displaymode</returns>
        internal IConverterToIEC GetConverter(IOnlineVarRef varRef, Guid onlineApplication)
        {
            // Any mode other than binary or hexadecimal falls through to the decimal converter.
            switch(GetDisplayMode(varRef, onlineApplication)) 
            { 
                case DisplayMode.Binary:
                    return s_binaryConverter;
                default:
                case DisplayMode.Decimal:
                    return s_decimalConverter;
                case DisplayMode.Hexadecimal:
                    return s_hexadecimalConverter;
            }
        }
        /// <summary>
        /// This method is identical to the method GetConverter(IOnlineVarRef varRef), except
        /// that it directly returns the global displaymode
        /// </summary>
        /// <returns>A converter with global display mode</returns>
        internal IConverterToIEC GetConverter()
        {
            switch(GetGlobalDisplayMode()) 
            { 
                case DisplayMode.Binary:
                    return s_binaryConverter;
                default:
                case DisplayMode.Decimal:
                    return s_decimalConverter;
                case DisplayMode.Hexadecimal:
                    return s_hexadecimalConverter;
            }
        }
        /// <summary>
        /// Returns the global displaymode from the global options
        /// </summary>
        /// <returns>The global displaymode from the global options</returns>
        internal DisplayMode GetGlobalDisplayMode()
        {
            // The global option is an integer code: 0 binary, 1 decimal, 2 hexadecimal; any other
            // value yields decimal.
            switch (OnlineOptionsHelper.DisplayMode)
            {
                case 0:
                    return DisplayMode.Binary;
                case 1:
                    return DisplayMode.Decimal;
                case 2:
                    return DisplayMode.Hexadecimal;
            }
            return DisplayMode.Decimal;
        }
        /// <summary>
        /// Cleares the memory of the table
        /// </summary>
        internal void Clear()
        {
            // Both caches must be emptied together, otherwise a variable could keep a stale
            // attribute result or stay marked as having none.
            _onlineVarRefToDisplayMode.Clear();
            _onlineVarRefsWithoutPragma.Clear();
        }
        /// <summary>
        /// Checks the variable and the icon for the the displaymode and returns it.
        /// If there is no pragma, null is returned
        /// </summary>
        /// <param name="varRef">The IOnlineVarRef, which should be converted</param>
        /// <param name="onlineApplication">The current online application (Guid of it)</param>
        /// <returns>The displaymode of the variable. If there is no displaymode, null is returned</returns>
        private DisplayMode? GetDisplayModeFromPragma(IOnlineVarRef varRef, Guid onlineApplication)
        {
            // Any exception while resolving the variable is swallowed and treated as "no
            // attribute", so the caller falls back to the global mode.
            try
            {
                if (varRef == null)
                    return null;
                IExpression3 exp = varRef.Expression as IExpression3;
                if (exp == null)
                    return null;
                // The variable is resolved against the global scope of the given application's
                // compile context; a missing context or scope means no attribute.
                ICompileContext cc = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).GetCompileContext(onlineApplication);
                if (cc == null)
                    return null;
                IScope glob = cc.CreateGlobalIScope();
                if (glob == null)
                    return null;

                IVariable ivar = exp.GetVariable(glob);
                if (ivar == null)
                    return null;

                string s = ivar.GetAttributeValue("displaymode");
                if (s == null)
                {
                    // When the variable has no attribute, a user-defined type whose signature is
                    // flagged IsFBApplication can supply the attribute instead.
                    if (ivar.OriginalType != null && ivar.OriginalType.Class == TypeClass.UserDefined)
                    {
                        IUserdefType iut = ivar.OriginalType as IUserdefType;
                        ISignature isig = glob[iut.SignatureId];
                        if (isig != null && isig.GetFlag(SignatureFlag.IsFBApplication))
                        {
                            s = isig.GetAttributeValue("displaymode");
                        }
                    }
                }
                if (s == null)
                    return null;

                DisplayMode mode;
                // Matching ignores case and accepts both short and long names, for example "HEX"
                // or "Hexadecimal"; unknown text counts as no attribute.
                switch (s.ToLowerInvariant())
                {
                    case "bin":
                    case "binary":
                        mode = DisplayMode.Binary;
                        return mode;
                    case "dec":
                    case "decimal":
                        mode = DisplayMode.Decimal;
                        return mode;
                    case "hex":
                    case "hexadecimal":
                        mode = DisplayMode.Hexadecimal;
                        return mode;
                    default:
                        return null;
                }
            } catch { }
            return null;
        }//method
        /// <summary>
        /// This method returns the displaymode for the named IOnlineVarRef and the appropiate online application.
        /// The caller doesn't need to take care if the return value is null or the global displaymode, the method
        /// always returns valid values.
        /// </summary>
        /// <param name="varRef">The IOnlineVarRef, of which the displaymode should be calculated</param>
        /// <param name="onlineApplication">the corresponding online application of varRef (a guid of it)</param>
        /// <returns>A displaymode
        /// First it is searched in a table, if the wanted displaymode was already calculated
        /// If that is not the case the pragma is checked and the found pragma is stored in the displaymode table,
        /// so that may be done only once for each varRef
        /// If no pragma is found on the varRef, the global displaymode is returned and noted in the object
        /// table, so that may be done only once
        /// </returns>
        internal DisplayMode GetDisplayMode(IOnlineVarRef varRef, Guid onlineApplication)
        {
            //See if this varRef may have a pragma at all
            if (_onlineVarRefsWithoutPragma.ContainsKey(varRef))
            {
                // The global mode is read again on every call rather than cached, so a later
                // change of the global option is picked up for variables without an attribute.
                return GetGlobalDisplayMode();
            }
            //See if there is already a determment displaymode and return it
            DisplayMode disM;
            // An attribute result is cached per varRef and is not re-read until Clear is called,
            // so attribute edits need a Clear to take effect.
            if (this._onlineVarRefToDisplayMode.TryGetValue(varRef, out disM))
            {
                return disM;
            }

            //If there is no displaymode in the table, determin it
            DisplayMode? i = GetDisplayModeFromPragma(varRef, onlineApplication);

            //If a pragma is found, return the displaymode and take
            //it into the table
            if (i != null)
            {
                _onlineVarRefToDisplayMode[varRef] = (DisplayMode)i.Value;
                return (DisplayMode)i;
            }
            
            // Storing null only marks the varRef; once marked, the attribute lookup is skipped for
            // it until Clear.
            _onlineVarRefsWithoutPragma[varRef] = null;
            //If no pragma is found, return the global displaymode
            return GetGlobalDisplayMode();
        }
    }
}
