/*
 * Gathers the static helpers that the network editor shares. It holds command and option
 * identifiers and looks up signatures, variables and applications through APEnvironment's language
 * model manager and object manager. It derives pin types, pin groups and element positions from
 * box trees, and tracks branches between subnetworks. It also draws small cell decorations and
 * formats values for online monitoring. Several lookups retry once after ForceLoad finishes
 * loading the primary project and the queued library contexts, so an empty first answer can
 * trigger a slow load. Box helpers build on each other: a box name is resolved with
 * FindSignatureByBoxName or FindSignaturesByName, its variables come ordered from
 * LMM4_GetAllVariables, and the pin and data-flow helpers consume that list.
 */
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
    #region Common
    /// <summary><see cref="Common">Common</see> class contains common methods for the NWL editor.</summary>
    internal abstract partial class Common
    {
        #region static members

        #region CommandGuids
        /// <summary>
        /// Identifiers under which the editor's commands are fetched from the command manager;
        /// ExecuteInsertInputCommand, for example, asks for GUID_COMMANDINSERTINPUT. A command is
        /// found again only by its Guid, so these values must stay fixed once anything refers to
        /// them.
        /// </summary>
        public static readonly Guid GUID_COMMANDINSERTNETWORK = new Guid("{30E83EE9-FC64-4a97-894A-C861B60334D1}");
        public static readonly Guid GUID_COMMANDINSERTBOX = new Guid("{1A674948-25A4-4420-8669-3660B1B9B51D}");
        public static readonly Guid GUID_COMMANDINSERTEMPTYBOX = new Guid("{5BA28864-E061-472b-86EB-6E056F990F09}");
        public static readonly Guid GUID_COMMANDINSERTEMPTYENENOBOX = new Guid("{3E1A1CDE-F53D-4761-A144-AEB0D3089786}");
        public static readonly Guid GUID_COMMANDINSERTEXECUTEBOX = new Guid("{133C60C9-905C-48D2-A19F-E99A38954BA9}");
        public static readonly Guid GUID_COMMANDINSERTCONVERSIONBOX = new Guid("{E73ED671-B674-4513-8B07-2EC380AB02B9}");
        public static readonly Guid GUID_COMMANDINSERTASSIGN = new Guid("{03D27E8B-F285-4463-A986-F5E9B262338D}");
        public static readonly Guid GUID_COMMANDINSERTINPUT = new Guid("{971EEAC5-E8E6-45ae-8C70-1C657E4EF38B}");
        public static readonly Guid GUID_COMMANDSETOUTPUT = new Guid("{97FF5A07-94E9-4e01-B9F1-B40929FB83AD}");
        public static readonly Guid GUID_COMMANDNEGATE = new Guid("{F749F995-845E-440c-985B-D5D96480AEC2}");
        public static readonly Guid GUID_COMMANDTRIGGER = new Guid("{BBEFD975-2BCE-4e70-959F-8FF2D29E9D96}");
        public static readonly Guid GUID_COMMANDSETRESET = new Guid("{EB93457F-CA4E-4454-9227-26FBA297A10D}");
        public static readonly Guid GUID_COMMANDINSERTBRANCH = new Guid("{D56FEFD5-F979-4f09-8D4E-51F1B6ECB70A}");
        public static readonly Guid GUID_COMMANDCONNECT = new Guid("{0032F780-19A7-48fc-A425-875F7A94FF52}");
        public static readonly Guid GUID_COMMANDDISCONNECT = new Guid("{08A9F07B-0F74-4cc0-8686-085BA3D5F8A4}");
        public static readonly Guid GUID_COMMANDINSERTJUMP = new Guid("{075B228E-F28A-4cb0-8D71-818E86CB9213}");
        public static readonly Guid GUID_COMMANDINSERTRETURN = new Guid("{855887F9-51C7-4517-A9E1-C844E9DC040F}");
        public static readonly Guid GUID_COMMANDINSERTCONTACT = new Guid("{0F4655B0-906C-4c58-8C20-47417AF9A4A4}");
        public static readonly Guid GUID_COMMANDINSERTCONTACTPARALLEL = new Guid("{57F76100-3AFA-4631-8D4C-244C02D4EED2}");
        public static readonly Guid GUID_COMMANDTOGGLENETWORKCOMMENTSTATE = new Guid("{147C903A-E420-40b4-9146-8A8B043E907E}");
        public static readonly Guid GUID_COMMANDUPDATEPARAMS = new Guid("{E52C8A1C-6CD3-4215-A65C-3CA0B0FCF8DC}");
        public static readonly Guid GUID_COMMANDINSERTILLINE = new Guid("{E0A53B0F-161C-4119-93D8-FFBEEC57EE63}");
        public static readonly Guid GUID_COMMANDDELETEILLINE = new Guid("{ED36BE20-2E35-46de-A1E9-939C104BE5B5}");
        public static readonly Guid GUID_COMMANDVIEWASFBD = new Guid("{13E3C3BF-8A66-4bf3-AFDE-69E6A3B09C53}");
        public static readonly Guid GUID_COMMANDVIEWASLD = new Guid("{E3245D0E-49BC-4272-9D6A-A49C7C65FBD9}");
        public static readonly Guid GUID_COMMANDVIEWASIL = new Guid("{F2D9D994-7393-43c4-9283-538C8F219761}");
        public static readonly Guid GUID_COMMANDREMOVEUNUSEDPARAMS = new Guid("{8EE67F5C-1758-405c-B94C-60B2577D2364}");
        public static readonly Guid GUID_COMMANDSETPARALLELBRANCHPOINT = new Guid("{8559F03A-8929-4CE9-8C8E-0289960B9342}");

        /// <summary>
        /// More identifiers: a property, a go-to-definition command, a toolbox view factory and the
        /// standard edit commands, which are labelled by their trailing remarks.
        /// </summary>
        public static readonly Guid GUID_POUIMAGEPROPERTY = new Guid("{BB741845-1EC5-4be9-BB0D-2CF7058AF574}");
        public static readonly Guid GUID_COMMAND_GOTODEFINITION = new Guid("{D19A9182-FC62-4EA5-BD01-CAD58E092281}");
        public static readonly Guid GUID_TOOLBOXVIEWFACTORY = new Guid("{1C243B97-28C7-494b-BF6C-4B158342FA86}");
        /// <summary>
        /// Holds the same Guid as GUID_COMMANDINSERTINPUT. Static fields initialize in declaration
        /// order, and that field is declared above, so it already has its value here; moving this
        /// declaration above it would copy Guid.Empty instead.
        /// </summary>
        public static readonly Guid GUID_COMMAND_INSERTINPUT = Common.GUID_COMMANDINSERTINPUT;
        public static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}"); //undo command from comand manager object
        public static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}"); //redo command from comand manager object
        public static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}"); //edit cut command bar item
        public static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}"); //edit copy command bar item
        public static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}"); //edit paste command bar item
        public static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}"); //edit delete command bar item
        public static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}"); //edit selectall command bar item
        #endregion

        #region Versions
        public static readonly Version V3_4_4_0 = new Version(3, 4, 4, 0);
        public static readonly Version V3_4_5_0 = new Version(3, 4, 5, 0);
        public static readonly Version V3_5_0_0 = new Version(3, 5, 0, 0);
        public static readonly Version V3_5_1_0 = new Version(3, 5, 1, 0);
        public static readonly Version V3_5_2_0 = new Version(3, 5, 2, 0);
        #endregion

        public static readonly string EXECUTEBOX_TYPE = "EXECUTE";
        /// <summary>
        /// Variable attribute names read by GetDefaultNumber; a parsable minimal_number takes
        /// precedence over default_number.
        /// </summary>
        public static readonly string ST_MINIMAL_NUMBER = "minimal_number";
        public static readonly string ST_DEFAULT_NUMBER = "default_number";
        /// <summary>
        /// Signature attributes that hold a comma-separated pin order, one for inputs and one for
        /// outputs, read by GetPinOrderFromAttribute and applied in LMM4_GetAllVariables.
        /// </summary>
        private static readonly string ATTRIBUTE_PIN_PRESENTATION_ORDER_INPUTS = "pin_presentation_order_inputs";
        private static readonly string ATTRIBUTE_PIN_PRESENTATION_ORDER_OUTPUTS = "pin_presentation_order_outputs";
        /// <summary>
        /// Used as a list entry of its own, e.g. "C, *, A": at that point all variables whose names
        /// the list does not mention are inserted.
        /// </summary>
        private static readonly char ATTRIBUTE_PIN_ORDER_SEPERATOR = '*';

        // Drop-point captions of the older cells (GfxNWLBoxCell, NWLCell), read from the Strings resources.
        internal static string s_stReplace => Strings.Replace;
        internal static string s_stAppendInput => Strings.AppendInput;
        internal static string s_stStartHere => Strings.StartHere;
        internal static string s_stConvertToContact => Strings.ConvertToContact;
        internal static string s_stAddOutput => Strings.AddOutput;
        internal static string s_stConvertToCoil => Strings.ConvertToCoil;

        // Contains all available conversion operators of the language (IL and FBD).
        internal static LDictionary<string, LList<string>> s_ConversionOperators;

        #region BranchHelper

        /// <summary>
        /// Created on the first read of Value. A Lazy&lt;T&gt; built with only a factory uses the
        /// thread-safe default mode, so concurrent first reads still share one BranchHelper.
        /// </summary>
        internal static Lazy<BranchHelper> BranchHelper = new Lazy<BranchHelper>(() => new BranchHelper());

        #endregion

        #region WaitForMessage

        /// <summary>
        /// Native call that blocks the calling thread until a new message arrives in its queue;
        /// WaitForCondition calls it so that its loop sleeps between messages instead of spinning.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool WaitMessage();
        #endregion
        #endregion static members

        #region properties

        public static bool AreCommentsVisible
        {
            get
            {
                // True if either symbol comments or operand comments are switched on; read from
                // the options singleton on every access, so a changed option shows at once.
                return Options.Singleton.ShowSymbolComment || Options.Singleton.ShowOperandComment;
            }
        }

        /// <summary>Checks global option and project setting if IL is enabled.</summary>
        /// <param name="bByHook">Out parameter: True, if option can be changed (or no NWL option)</param>
        /// <returns>True, if IL is disabled</returns>
        public static bool IsILDisabled(out bool bByHook)
        {
            // An OEM customization entry, when present, decides alone and the user's EnableIL
            // option is ignored; bByHook is true exactly when that entry exists. Without the entry
            // the result is the inverse of EnableIL.
            bool bILDisabled = false;
            if (APEnvironment.Engine.OEMCustomization.HasValue("NWL", "ImplementationDisabledIL"))
            {
                bILDisabled = APEnvironment.Engine.OEMCustomization.GetBoolValue("NWL", "ImplementationDisabledIL");
                bByHook = true;
            }
            // Get state from global option
            else
            {
                bILDisabled = !Options.Singleton.EnableIL;
                bByHook = false;
            }
            return bILDisabled;
        }

        internal static IPreCompileContext GetPrecompileContext(Guid applicationGuid)
        {
            // Requires the language model manager to implement ILanguageModelManager21; otherwise
            // the as-cast gives null and the call throws NullReferenceException.
            return (APEnvironment.LanguageModelMgr as ILanguageModelManager21).GetPrecompileContext(applicationGuid);
        }

        public static bool InVersionsRangeA(Version version)
        {
            if (version < V3_4_5_0 || version >= V3_5_0_0 && version < V3_5_2_0)
                return true;
            return false;
        }

        public static bool CompilerVersionInVersionsRangeB()
        {
            // (V3.4.5.0 <= CompilerVersion < V3.5.0.0) or (CompilerVersion >= V3.5.2.0)
            if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 5, 0) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 0, 0) ||
                APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 2, 0))
                return true;
            return false;
        }

        public static bool NewSemantics
        {
            // Nothing is cached: each read asks the compiler version manager again.
            get { return CompilerVersionInVersionsRangeB(); }
        }

        public static NWLEditor FocusedNWLEditor
        {
            get
            {
                // First focused UI element that is an NWLEditor, which need not be the editor in
                // front.
                return UIHelper.GetFirstFocusedUiElement<NWLEditor>();
            }
        }

        public static NWLEditor NWLEditorInFront
        {
            get
            {
                // Returns the first pane of the front editor view that is an NWLEditor, or null
                // when there is no frame, no front view, no pane list or no such pane. Unlike
                // EditedNWLObject and IsEditingNWLObject, this getter checks Engine.Frame for null
                // first.
                if (APEnvironment.Engine.Frame == null)
                {
                    return null;
                }

                IEditorView editorInFront = APEnvironment.Engine.Frame.EditorViewInFront;
                if (editorInFront != null && editorInFront.Panes != null)
                {
                    foreach (Control edit in editorInFront.Panes)
                    {
                        if (edit is NWLEditor)
                            return edit as NWLEditor;
                    }
                }
                return null;
            }
        }

        public static INWLImplementationObject EditedNWLObject
        {
            get
            {
                // Reads the object of the front editor and returns the first of its embedded
                // objects that implements INWLImplementationObject. The result is null when there
                // is no front view, no embedded objects or no match; Engine.Frame must exist.
                IEditorView editorInFront = APEnvironment.Engine.Frame.EditorViewInFront;
                if (editorInFront != null)
                {
                    IMetaObject impl = APEnvironment.ObjectMgr.GetObjectToRead(editorInFront.Editor.ProjectHandle, editorInFront.Editor.ObjectGuid);
                    Debug.Assert(impl != null);
                    IEmbeddedObject[] embObjs = impl.Object.EmbeddedObjects;
                    if (embObjs != null)
                    {
                        foreach (IEmbeddedObject obj in embObjs)
                        {
                            if (obj is INWLImplementationObject)
                                return (INWLImplementationObject)obj;
                        }
                    }
                }
                return null;
            }
        }

        public static bool IsEditingNWLObject
        {
            get
            {
                // Works from the meta object stub and its embedded object types, without calling
                // GetObjectToRead, after checking that the object exists. True as soon as any
                // embedded type is assignable to ObjectTypes.ImplementationObjectType.
                IEditorView editorInFront = APEnvironment.Engine.Frame.EditorViewInFront;
                if (editorInFront != null
                 && APEnvironment.ObjectMgr.ExistsObject(editorInFront.Editor.ProjectHandle, editorInFront.Editor.ObjectGuid))
                {
                    IMetaObjectStub impl = APEnvironment.ObjectMgr.GetMetaObjectStub(editorInFront.Editor.ProjectHandle, editorInFront.Editor.ObjectGuid);
                    Debug.Assert(impl != null);
                    Type[] embObjs = impl.EmbeddedObjectTypes;
                    if (embObjs != null)
                    {
                        foreach (Type obj in embObjs)
                        {
                            if (ObjectTypes.ImplementationObjectType.IsAssignableFrom(obj))
                                return true;
                        }
                    }
                }
                return false;
            }
        }
        #endregion properties

        #region methods

        /// <summary>Gets the actual variable: Type and variable name</summary>
        /// <remarks>
        /// Examples :
        /// X: BOOL
        /// Z: fbControl
        /// Z: ST_Controller
        /// X := TRUE;
        /// Hugo.Wert: INT = 25;
        /// W.X := Y.Z;
        /// </remarks>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="guidObject">Guid of actual object.</param>
        /// <param name="stDroppedText">Text to analyze.</param>
        /// <param name="type">Gets the actual type.</param>
        /// <returns>Gets the actual variable.</returns>
        public static string GetVariableToDeclare(int nProjectHandle, Guid guidObject, string stDroppedText, out IType type)
        {
            // The text is trimmed and one trailing semicolon is removed, so " X : INT; " is
            // scanned as "X : INT".
            type = null;
            string stVarText = stDroppedText.Trim();
            if (stVarText.EndsWith(";"))
            {
                stVarText = stVarText.Remove(stVarText.Length - 1);
            }
            // Scanning has two outcomes: a first token that is not an identifier gives an empty
            // result at once, and whether a second token follows decides between the declaration
            // path and the lookup of an existing name.
            IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(stVarText, false, false, false, false);
            IToken tok;

            var tokType = scanner.GetNext(out tok);
            type = null;
            var stVariableName = scanner.GetTokenText(tok);

            if (tokType != TokenType.Identifier)
                return string.Empty;

            // Any second token other than TokenType.Unknown sends the text down the declaration
            // path, e.g. the ':' in "X : BOOL".
            if (scanner.GetNext(out tok) != TokenType.Unknown)
            {
                // A declaration is specified. Create an expression to get the type of the variable.
                scanner = APEnvironment.LanguageModelMgr.CreateScanner(stVarText + ";", false, false, false, false);
                IParser3 parser = APEnvironment.LanguageModelMgr.CreateParser(scanner) as IParser3;
                if (parser != null)
                {
                    ISequenceStatement seqStat = parser.ParseVariableDeclarationList() as ISequenceStatement;
                    if (seqStat != null && seqStat.Statements.Length == 1)
                    {
                        IVariableDeclarationStatement varDeclStat = seqStat.Statements[0] as IVariableDeclarationStatement;
                        if (varDeclStat != null)
                        {
                            // The type is set as soon as a declaration statement is found, so for
                            // "A, B : INT" type is INT although the name check below fails and an
                            // empty string is returned.
                            type = varDeclStat.DeclaredType;
                            IExpression[] varNames = varDeclStat.VariableNames;
                            if (varNames != null && varNames.Length == 1)
                            {
                                IVariableExpression varExpr = varNames[0] as IVariableExpression;
                                if (varExpr != null)
                                    return varExpr.Name;  // return name without the type
                            }
                        }
                    }
                }
            }
            else // the variable is already declared ( X   or   VarA.VarX )
            {
                // Looking up an existing name needs the object Guid; with Guid.Empty the result is
                // empty and type stays null.
                if (guidObject == Guid.Empty)
                    return string.Empty; // No valid ObjectGuid of editor.

                // try if the text is an identifier -> return its properties if found; otherwise empty string
                IPreCompileContext[] pccs = APEnvironment.LanguageModelMgr.AllPreCompileContexts(true, false);
                if (pccs != null)
                {
                    foreach (IPreCompileContext pcc in pccs)
                    {
                        if (pcc.GetSignature(guidObject) != null)
                        {
                            IVariable var;
                            ISignature declSig;
                            IPrecompileScope scope;
                            if (pcc.CreatePrecompileScope(guidObject).FindDeclaration(stVariableName, out var, out declSig, out scope))
                            {
                                if (var != null)
                                {
                                    type = var.Type;
                                    return var.OrgName;
                                }
                            }
                            break;
                        }
                    }
                }

                // Use the precompile context of the guidObject.
                IPreCompileContext pcc2 = GetPrecompileContext(GetApplication(guidObject, nProjectHandle));
                if (pcc2 != null)
                {
                    IIdentifierInfo[] iiArr = pcc2.GetIdentifierInfo(guidObject, stDroppedText);
                    if (iiArr != null && iiArr.Length >= 1 && iiArr[0] != null && iiArr[0].Type != null)
                    {
                        type = iiArr[0].Type;
                        return "???"; // no name (cannot be empty because empty is invalid answer ...) 
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>Gets the appropriate signature by the calling object and the type string.</summary>
        /// <remarks>Examples: functionblock or structure name oder constants</remarks>
        /// <param name="stType">Box type to search the signature for.</param>
        /// <param name="bForceLoadLibraries">Specifies if libraries will be force loaded without finding appropriate signature.</param>
        /// <returns>Gets the appropriate signature if found; otherwise NULL.</returns>
        public static ISignature2 FindSignatureByBoxName(int ProjectHandle, Guid ObjectGuid, string stType, out Operator opCallType, out Operator opCallTypePOU, out Instance instance, bool bForceLoadLibraries, bool bUseAppGuid)
        {
            // All outputs are set before any work, so every return path leaves defined values:
            // call type 0 and Instance.NotRequired. With an empty ObjectGuid the method returns
            // null at once.
            ISignature sigFound = null;
            opCallType = 0;
            opCallTypePOU = 0;
            instance = Instance.NotRequired;
            if (ObjectGuid != Guid.Empty)
            {
                // The name is upper-cased before the search; only the first match, sigs[0],
                // decides call type and instance requirement.
                string stTypeUpper = stType.ToUpperInvariant();
                ISignature[] sigs = FindSignaturesByName(ProjectHandle, ObjectGuid, stTypeUpper, bForceLoadLibraries, bUseAppGuid);
                Debug.Assert(sigs != null);
                if (sigs.Length > 0)
                {

                    ISignature sig = sigs[0];
                    sigFound = sig;
                    // Functions need no instance, function blocks always need one, and VarStep
                    // needs none. Methods and properties depend on where the caller sits relative
                    // to the member's owner, decided below. Actions and unknown kinds fall to
                    // NotRequired.
                    switch (sig.POUType)
                    {
                        case Operator.FunctionCall: //Function
                            opCallType = Operator.FunctionCall;
                            instance = Instance.NotRequired;
                            break;
                        case Operator.FuncBlockCall: //Function Block
                            opCallType = Operator.FuncBlockCall;
                            instance = Instance.Required;
                            break;
                        case Operator.MethodCall: //Method
                        case Operator.PropertyCall: //Property
                            {
                                opCallType = sig.POUType;
                                bool isInParallelMethod = false,
                                isInParallelFB = false,
                                withClassInstance = false;
                                bool isPropertyCall = sig.POUType == Operator.PropertyCall;
                                ISignature tempSig2 = null;
                                ISignature tempSig3 = null;
                                ISignature tempSig4 = null;
                                IPreCompileContext tempPCC;
                                // tempSig3 is the signature of the member's owner and tempSig4
                                // that of the calling object; both are looked up without forcing
                                // libraries to load.
                                tempSig3 = FindSignature(sig.ParentObjectGuid, out tempPCC, false);
                                Debug.Assert(tempSig3 != null);
                                tempSig4 = FindSignature(ObjectGuid, out tempPCC, false);

                                if (tempSig4 != null)
                                {
                                    // A caller that is a function block may qualify the member
                                    // with its own name, e.g. "FB_A.M" typed inside FB_A. The
                                    // prefix is stripped and "M" looked up again; if the first hit
                                    // is the same member, withClassInstance is set.
                                    if (tempSig4.POUType == Operator.FuncBlockCall)
                                    {
                                        if (stTypeUpper.Contains(tempSig4.Name + '.'))
                                        {
                                            string stNewType = stTypeUpper.Replace(tempSig4.Name + '.', "");
                                            ISignature[] tempSigs = FindSignaturesByName(ProjectHandle, ObjectGuid, stNewType, bForceLoadLibraries, bUseAppGuid);
                                            Debug.Assert(tempSigs != null);
                                            if (tempSigs.Length != 0 && tempSigs[0].ObjectGuid == sig.ObjectGuid)
                                            {
                                                withClassInstance = true;
                                            }
                                        }

                                        // Next, the base function block of the caller is checked.
                                        // If any signature found for the name belongs to that
                                        // base, the member counts as inherited: isInParallelMethod
                                        // is set and tempSig2 keeps that signature.
                                        ISignature tempBaseSig = APEnvironment.LanguageModelMgr.GetBaseSignature(tempSig4 as ISignature2);
                                        if (tempBaseSig != null)
                                        {

                                            ISignature[] baseSigs = FindSignaturesByName(ProjectHandle, tempBaseSig.ObjectGuid, stTypeUpper, bForceLoadLibraries, bUseAppGuid);
                                            if (baseSigs != null && baseSigs.Length > 0)
                                            {
                                                foreach (ISignature sigFB in sigs)
                                                {
                                                    if (sigFB.ParentObjectGuid == tempBaseSig.ObjectGuid)
                                                    {
                                                        isInParallelMethod = true;
                                                        tempSig2 = sigFB;
                                                        break;
                                                    }
                                                }

                                            }
                                            // Qualification with the base name, e.g. "FB_BASE.M",
                                            // is stripped the same way. Because sig is sigs[0],
                                            // the loop below sets withClassInstance whenever the
                                            // stripped name resolves at all.
                                            if (stTypeUpper.Contains(tempBaseSig.Name + '.'))
                                            {
                                                string stNewType = stTypeUpper.Replace(tempBaseSig.Name + '.', "");
                                                ISignature[] tempSigs = FindSignaturesByName(ProjectHandle, ObjectGuid, stNewType, bForceLoadLibraries, bUseAppGuid);
                                                Debug.Assert(tempSigs != null);
                                                if (tempSigs.Length != 0)
                                                {
                                                    foreach (ISignature signParent in sigs)
                                                    {
                                                        if (signParent.ObjectGuid == sig.ObjectGuid)
                                                        {
                                                            withClassInstance = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    else if (sig.POUType == Operator.MethodCall && tempSig4 != null)
                                    {
                                        // For a method called from a caller that is not a function
                                        // block, isInParallelMethod means the caller and the
                                        // method share the same owner, e.g. two methods of one
                                        // function block.
                                        isInParallelMethod = sig.ParentObjectGuid == tempSig4.ParentObjectGuid;
                                    }
                                }
                                // True when the member's owner is the calling object itself, e.g.
                                // a method of FB_A used inside FB_A's body.
                                isInParallelFB = tempSig3.ObjectGuid == ObjectGuid;

                                // Priority order: a VarStep owner needs no instance; an explicit
                                // qualification and "same owner and inherited" need one. Inside
                                // the owner itself a property may omit the instance (CanBeEmpty)
                                // and a method needs none. An inherited member behaves alike but
                                // returns the base signature. Anything else, such as a method of
                                // another function block, needs an instance.
                                if (tempSig3.POUType == Operator.VarStep)
                                {
                                    instance = Instance.NotRequired;
                                }
                                else if (withClassInstance)
                                {
                                    instance = Instance.Required;
                                }
                                else if (isInParallelMethod && isInParallelFB)
                                {
                                    instance = Instance.Required;
                                }
                                else if (isInParallelFB)
                                {
                                    if (isPropertyCall)
                                    {
                                        instance = Instance.CanBeEmpty;
                                    }
                                    else
                                    {
                                        instance = Instance.NotRequired;
                                    }
                                }
                                else if (isInParallelMethod)
                                {
                                    // For an inherited member the signature found through the base
                                    // function block replaces sigs[0] as the result.
                                    sigFound = tempSig2;
                                    if (isPropertyCall)
                                    {
                                        instance = Instance.CanBeEmpty;
                                    }
                                    else
                                    {
                                        instance = Instance.NotRequired;
                                    }
                                }
                                else
                                {
                                    instance = Instance.Required;
                                }

                                break;
                            }
                        case Operator.VarStep: // VarStep
                            opCallType = Operator.VarStep;
                            instance = Instance.NotRequired;
                            break;
                        // An action yields call type 0 with no instance.
                        case Operator.ActionCall: // Action
                            System.Diagnostics.Debug.Fail("Not implemented yet.");
                            instance = Instance.NotRequired;
                            break;
                        default:
                            opCallType = 0;
                            instance = Instance.NotRequired;
                            break;
                    }
                }
            }
            // The as-cast gives null when the found signature does not implement ISignature2.
            return sigFound as ISignature2;
        }

        /// <summary>Gets all signatures by stName starting from an explicative position in the POU.</summary>
        /// <remarks>The function finds all signatures by name starting from the actual implementation object. No namespaces or instance paths are considered.</remarks>
        /// <param name="nProjectHandle">The project handle.</param>
        /// <param name="callingObjectGuid">The actual object to start from.</param>
        /// <param name="stName">The name of the signatures such as FunctionBlockName.MethodName.</param>
        /// <returns>Gets the signature value.</returns>
        internal static ISignature[] FindSignaturesByName(int nProjectHandle, Guid callingObjectGuid, string stName,
                                                          bool bForceLoadLibraries, bool bUseAppGuid)
        {
            ISignature[] sigs = null;
            // bUseAppGuid selects the overload that takes one more Guid, passed here as
            // Guid.Empty.
            if (bUseAppGuid)
            {
                sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, Guid.Empty, callingObjectGuid, stName);
            }
            else
            {
                sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, callingObjectGuid, stName);
            }
            // With no match for a dotted name, the part before the last dot is taken as an
            // instance path and replaced by its type text from GetTypePrefix. Example: "fbInst.M"
            // with fbInst of type FB_A becomes "FB_A.M". A leading dot (position 0) skips this
            // step.
            int InstanceStringPos = stName.LastIndexOf('.');
            if (sigs == null || sigs.Length == 0)
            {
                if (InstanceStringPos > 0)
                {
                    // Exceptions in this fallback are swallowed, leaving sigs as it was when the
                    // exception occurred.
                    try
                    {
                        string stInstanceString = stName.Substring(0, InstanceStringPos);
                        string stNewType = string.Empty;
                        string stPlaceHolder = GetTypePrefix(stName, callingObjectGuid);
                        if (!string.IsNullOrEmpty(stPlaceHolder))
                        {
                            stNewType = stName.Replace(stInstanceString, stPlaceHolder);
                            sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, callingObjectGuid, stNewType);
                            // The app-Guid overload is retried only when the plain lookup of the
                            // rewritten name finds nothing and bUseAppGuid is set.
                            if ((sigs == null || sigs.Length == 0) & bUseAppGuid)
                            {
                                sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, Guid.Empty, callingObjectGuid, stNewType);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // The retry after ForceLoad uses the plain overload with the original name, not the
            // rewritten one.
            if ((sigs == null || sigs.Length == 0) & bForceLoadLibraries)
            {
                // do not find the sigs => force lib load and try again
                ForceLoad();

                // try again
                sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, callingObjectGuid, stName);
            }
            return sigs;
        }

        /// <summary>Gets the symbols name or raw type from a passed name of a element and its calling object.</summary>
        /// <param name="stTypeString">The name to split.</param>
        /// <param name="callingObjectGuid">The calling object.</param>
        /// <returns>Gets the divided type; otherwise empty string.</returns>
        internal static string GetTypePrefix(string stTypeString, Guid callingObjectGuid)
        {
            // Example: for "fbInst.M" identifier info for "fbInst" is asked in the calling
            // object's precompile context, and the ToString() of its type is returned. Undotted
            // names, a leading dot, an unknown instance or a missing context all yield an empty
            // string.
            string stTypePrefix = string.Empty;
            int InstanceStringPos = stTypeString.LastIndexOf('.');
            if (InstanceStringPos > 0)
            {
                string stInstanceString = stTypeString.Substring(0, InstanceStringPos);

                IPreCompileContext precompile = null;
                APEnvironment.LanguageModelMgr.FindSignature(callingObjectGuid, out precompile);
                if (precompile != null)
                {
                    IIdentifierInfo[] iis = precompile.GetIdentifierInfo(callingObjectGuid, stInstanceString);
                    if (iis != null && iis.Length > 0)
                    {
                        IIdentifierInfo res = iis[0];
                        if (res != null && res.Type != null)
                        {
                            stTypePrefix = res.Type.ToString();
                        }
                    }
                }
            }
            return stTypePrefix;
        }

        /// <summary>Tries to find a signature object in the language model.</summary>
        /// <param name="guidObject">GUID of a object.</param>
        /// <param name="precom">
        /// It returns the <see cref="IPreCompileContext">pre compile environment</see> where the signature is created in.
        /// </param>
        /// <param name="bForceLoadLibraries">If true and there is no signature found, load all libraries and search again.</param>
        /// <returns>If a signature is found it returns the <see cref="ISignature">appropriate signature</see>; otherwise null .</returns>
        /// <see cref="ISignature">ISignature</see>
        internal static ISignature FindSignature(Guid guidObject, out IPreCompileContext precom, bool bForceLoadLibraries)
        {
            // The retry runs only when nothing is found and bForceLoadLibraries is set; precom is
            // overwritten by the second call.
            ISignature sign = (APEnvironment.LanguageModelMgr.FindSignature(guidObject, out precom));
            if (sign == null & bForceLoadLibraries)
            {
                // do not find the sign => force lib load and try again
                ForceLoad();

                // try again
                sign = (APEnvironment.LanguageModelMgr.FindSignature(guidObject, out precom));
            }
            return sign;
        }

        /// <summary>Gets the application GUID of a specified project and an element of the project.</summary>
        /// <param name="nProjectHandle">The handle of the project.</param>
        /// <param name="objectGuid">The GUID of the project element.</param>
        /// <returns>Returns the GUID of the application in which the element belongs to.</returns>
        internal static Guid GetApplication(Guid objectGuid, int nProjectHandle)
        {
            // Walks up from objectGuid through parent Guids until it meets an object whose type
            // implements IApplicationObject. The object itself counts, so an application's own
            // Guid is returned unchanged. Reaching Guid.Empty without such an ancestor returns
            // Guid.Empty.
            Guid appGuid = Guid.Empty;
            Guid guid = objectGuid;
            while (guid != Guid.Empty)
            {
                IMetaObjectStub metaObject = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid); //guid of childobject
                Debug.Assert(metaObject != null);
                if (typeof(IApplicationObject).IsAssignableFrom(metaObject.ObjectType))
                {
                    appGuid = guid;
                    break;
                }
                guid = metaObject.ParentObjectGuid; //guid of parentobject
            }
            return appGuid;
        }

        /// <summary>Finds the all variables of a signature in the language model.</summary>
        internal static IVariable2[] LMM4_GetAllVariables(int nProjectHandle, Guid guidObject, ISignature2 sign, bool bForceLoadLibraries)
        {
            // With an application found, variables are asked in that application's context; the
            // ForceLoad retry uses the overload without it.
            Guid appGuid = GetApplication(guidObject, nProjectHandle);
            IVariable2[] vars;
            if (appGuid == Guid.Empty)
            {
                vars = APEnvironment.LanguageModelMgr.GetAllVariables(sign);
            }
            else
            {
                vars = APEnvironment.LanguageModelMgr.GetAllVariables(sign, appGuid);
            }
            if ((vars == null || vars.Length == 0) & bForceLoadLibraries)
            {
                ForceLoad();
                vars = APEnvironment.LanguageModelMgr.GetAllVariables(sign);
            }

            // Null becomes an empty array and duplicates, as judged by VariableComparer, are
            // removed; LINQ Distinct keeps the first occurrence and the original order.
            vars = (vars ?? new IVariable2[0]).Distinct(new VariableComparer()).ToArray();

            string[] keys = new[] { ATTRIBUTE_PIN_PRESENTATION_ORDER_INPUTS, ATTRIBUTE_PIN_PRESENTATION_ORDER_OUTPUTS };
            // Reordering happens only when no variable carries a "pingroup" attribute; otherwise
            // the deduplicated array is returned in model order.
            if (vars != null && vars.Any(p => p.HasAttribute("pingroup")) == false)
            {
                LList<IVariable2> orderedResult = new LList<IVariable2>(vars.Length);
                // The reordered result holds the matching inputs (VAR_INPUT or VAR_IN_OUT)
                // followed by the matching outputs; variables that match neither filter are left
                // out of it.
                IEnumerable<IVariable2> inputs = vars.Where(p => p.GetFlag(VarFlag.VAR_INPUT) || p.GetFlag(VarFlag.VAR_IN_OUT));
                IEnumerable<IVariable2> outputs = vars.Where(p => p.GetFlag(VarFlag.VAR_OUTPUT));

                foreach (string key in keys)
                {
                    // inputs or outputs
                    IEnumerable<IVariable2> all = key == ATTRIBUTE_PIN_PRESENTATION_ORDER_INPUTS ? inputs : outputs;

                    IList<string> orderedNames;
                    // Example: inputs A, B, C, D with attribute "C, *, A" give C, then B and D at
                    // the '*' position, then A. "C, A" without '*' gives C, A, then B and D
                    // appended. Listed names that match no variable are skipped, and names are
                    // compared case-insensitively.
                    if (GetPinOrderFromAttribute(sign, key, out orderedNames))
                    {
                        foreach (string variableName in orderedNames)
                        {
                            if (variableName == ATTRIBUTE_PIN_ORDER_SEPERATOR.ToString())
                            {
                                InsertUndefinedVariables(orderedResult, all, orderedNames);
                                continue;
                            }

                            IVariable2 current = all.FirstOrDefault(p => p.OrgName.Equals(variableName, StringComparison.InvariantCultureIgnoreCase));
                            if (current != null)
                                orderedResult.Add(current);
                        }

                        // no marker '*' found => not all variables are managed in attribute
                        if (orderedNames.IndexOf(ATTRIBUTE_PIN_ORDER_SEPERATOR.ToString()) < 0)
                        {
                            InsertUndefinedVariables(orderedResult, all, orderedNames);
                        }
                    }
                    else
                    {
                        // no attribute found => use the original order
                        orderedResult.AddRange(all);
                    }
                }
                return orderedResult.ToArray();
            }
            return vars;
        }

        private static void InsertUndefinedVariables(LList<IVariable2> orderedResult, IEnumerable<IVariable2> allVariables, IList<string> orderedNames)
        {
            // Appends, in their original order, the variables whose OrgName equals no entry of
            // orderedNames, compared case-insensitively.
            orderedResult.AddRange(allVariables.Where(p => !orderedNames.Any(q => q.Equals(p.OrgName, StringComparison.InvariantCultureIgnoreCase))));
        }

        internal static bool GetPinOrderFromAttribute(ISignature sign, string stAttributeName, out IList<string> orderedNames)
        {
            // orderedNames is never null on return and stays empty when false is returned. Entries
            // are trimmed but empty ones are kept: "A,,B" gives "A", "", "B". A null attribute
            // value makes Split throw, which is caught and reported as false.
            orderedNames = new LList<string>();
            if (sign == null || !sign.HasAttribute(stAttributeName))
                return false;

            string stOrder = sign.GetAttributeValue(stAttributeName);
            try
            {
                // expected syntax: Name1, Name2 [, "*"]
                foreach (string name in stOrder.Split(','))
                {
                    orderedNames.Add(name.Trim());
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>Helper method to force load all libraries.</summary>
        private static void ForceLoad()
        {
            // Always finishes the primary project, whatever project handle the caller searched in,
            // and then processes the queued library precompile contexts. Callers use it only after
            // a lookup came back empty.
            APEnvironment.ObjectMgr.FinishLoadProject(APEnvironment.Engine.Projects.PrimaryProject.Handle);
            APEnvironment.LanguageModelMgr.ProcessQueuedLibraryPreCompileContexts(true);
        }

        /// <summary>Find a variable in a variable declaration by an IEC input expression.</summary>
        /// <param name="pcc">The pccc where the variable may belong to.</param>
        /// <param name="stExpressionText">The IEC formatted expression for the variable (eg. structName.varName).</param>
        /// <param name="signature">The output parameter for the found signature.</param>
        /// <returns>The variable if found; otherwise null.</returns>
        public static IVariable FindVariableByExpressionText(Guid objectGuid, IPreCompileContext pcc, string stExpressionText, out ISignature signature)
        {
            // Only the first identifier info is used; signature stays null when nothing is found.
            // Variable is returned as stored, so callers still check it for null.
            signature = null;
            IIdentifierInfo[] iii = pcc.GetIdentifierInfo(objectGuid, stExpressionText);
            if (iii == null || iii.Length == 0)
                return null;

            signature = iii[0].Signature;
            return iii[0].Variable;
        }

        /// <summary>Gets the icon from the variable or signature by its type.</summary>
        /// <param name="iii">IIdentifierInfo structure of the variable or signature.</param>
        public static Icon GetIcon(IIdentifierInfo iii)
        {
            // The Variable flag is checked before the Signature flag, so an entry with both gets
            // the variable icon; neither flag gives null.
            if (iii == null)
                throw new ArgumentNullException("iii");

            if ((iii.Flags & IdentifierInfoFlags.Variable) != 0)
                return GetIcon(iii.Variable);

            if ((iii.Flags & IdentifierInfoFlags.Signature) != 0)
                return GetIcon(iii.Signature);

            return null;
        }

        private static Icon GetIcon(ISignature signature)
        {
            if (signature == null)
                return null;

            // The icon comes from the meta object stub in the project that owns the signature. A
            // context without a LibraryPath belongs to the primary project, otherwise the library
            // project is looked up.
            IPreCompileContext pr;
            APEnvironment.LanguageModelMgr.FindSignature(signature.ObjectGuid, out pr);

            if (pr == null)
                return null;

            // If the library project is not found the handle stays -1. Any exception from the stub
            // or icon lookup yields null.
            int nHandle = -1;
            string stLibId = pr.LibraryPath;
            if (stLibId == null || stLibId.Length == 0)
                nHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            else
            {
                IProject library = LibManHelper.GetProjectByLibraryId(stLibId);
                if (library != null)
                    nHandle = library.Handle;
            }

            try
            {
                IMetaObjectStub stubSig = APEnvironment.ObjectMgr.GetMetaObjectStub(nHandle, signature.ObjectGuid);
                Debug.Assert(stubSig != null);
                Icon icon = APEnvironment.Engine.Frame.GetIconForObject(stubSig, false);
                if (icon == null)
                    icon = APEnvironment.Engine.Frame.GetIconForObject(stubSig, true);
                return icon;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Gets the icon from a variable by its variable flag (e.g. Input, Output, InOut ..)</summary>
        private static Icon GetIcon(IVariable variable)
        {
            if (variable == null)
                return null;

            // The first matching flag decides, in the order input, output, in/out, static, temp,
            // constant; a variable with both input and constant flags gets the input icon.
            if (variable.GetFlag(VarFlag.VAR_INPUT))
                return Icons.VarInputSmall;
            if (variable.GetFlag(VarFlag.VAR_OUTPUT))
                return Icons.VarOutputSmall;
            if (variable.GetFlag(VarFlag.VAR_IN_OUT))
                return Icons.VarInOutSmall;
            if (variable.GetFlag(VarFlag.VAR_STAT))
                return Icons.VarStatSmall;
            if (variable.GetFlag(VarFlag.VAR_TEMP))
                return Icons.VarTempSmall;
            if (variable.GetFlag(VarFlag.VAR_CONSTANT))
                return Icons.EnumSmall;

            // Property attributes are examined only when none of the flags above is set; a
            // property also marked as transition gets the transition icon.
            if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
                {
                    return Icons.TransitionSmall;
                }
                return Icons.PropertySmall;
            }

            return Icons.VarSmall;
        }

        /// <summary>Gets the name of the parent POU of a given object (excluding the own object even if it is a POU.</summary>
        /// <remarks>The method return empty string if there is no POU parent.</remarks>
        public static string GetAncestorPOUName(IMetaObjectStub metaObject)
        {
            // The search starts at the parent, so the object itself is skipped even if it is a
            // POU. Example: for a method below FB_A it returns "FB_A". Reaching a root without a
            // POU gives an empty string.
            while (metaObject.ParentObjectGuid != Guid.Empty)
            {
                metaObject = APEnvironment.ObjectMgr.GetMetaObjectStub(metaObject.ProjectHandle, metaObject.ParentObjectGuid);
                if (typeof(IPOUObject).IsAssignableFrom(metaObject.ObjectType))
                {
                    return metaObject.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>Gets the name of a POU or a POU method.</summary>
        /// <param name="projectHandle">Handle of the project.</param>
        /// <param name="objectGuid">The guid of the searching object.</param>
        /// <returns>The name of the object.</returns>
        internal static string GetPOUName(int projectHandle, Guid objectGuid)
        {
            // Returns the stub name of objectGuid itself, whatever kind of object it is.
            IMetaObjectStub metaObject = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
            Debug.Assert(metaObject != null);
            return metaObject.Name;
        }

        public static Operator GetOperator(string stString)
        {
            // At most three tokens are read, and scanning stops at the first Unknown token.
            IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(stString, false, false, false, false);
            IToken tok;
            IToken tokSecond = null, tokThird = null;
            scanner.GetNext(out tok);
            if (tok.Type != TokenType.Unknown)
            {
                scanner.GetNext(out tokSecond);
                if (tokSecond.Type != TokenType.Unknown)
                {
                    scanner.GetNext(out tokThird);
                }
            }

            // The operator is returned only for a single operator token other than Dot, or for Dot
            // followed by a Qualifier operator and nothing else. Anything longer, or a plain
            // identifier, falls through to the conversion test.
            if (tok.Type == TokenType.Operator &&
                scanner.GetOperator(tok) != Operator.Dot &&
                tokSecond != null && tokSecond.Type == TokenType.Unknown
                ||
                tok.Type == TokenType.Operator &&
                scanner.GetOperator(tok) == Operator.Dot &&
                tokSecond != null && tokSecond.Type == TokenType.Operator &&
                scanner.GetOperator(tokSecond) == Operator.Qualifier &&
                tokThird != null && tokThird.Type == TokenType.Unknown)
            {
                return scanner.GetOperator(tok);
            }

            // not qualified name or conversion found. Is it a conversion operator?
            if (IsConversionOperator(stString))
            {
                return Operator.Conversion;
            }
            return 0;
        }

        /// <summary>Is a given string representing a conversion operator like "test_to_test"</summary>
        /// <param name="stType">Name to determine.</param>
        /// <returns>True if the given string represents a conversion operator syntax.</returns>
        public static bool IsConversionOperator(string stType)
        {
            // The upper-case "_TO_" must occur in the untrimmed text, so "int_to_real" in lower
            // case is rejected here. Example: "INT_TO_REAL" splits into "int" and "real" and is
            // true when the table maps int to real.
            if (stType.IndexOf("_TO_") >= 0)
            {
                // Exactly two parts are required, so "A_TO_B_TO_C" is false. For a known source,
                // "???" is accepted as target.
                string[] conversionOperator = stType.Trim().ToLowerInvariant().Split(new string[] { "_to_" }, StringSplitOptions.None);
                if (conversionOperator.Length == 2)
                {
                    LList<string> values = null;
                    if (ConversionOperators.TryGetValue(conversionOperator[0], out values))
                    {
                        if (values.Contains(conversionOperator[1]) || conversionOperator[1] == "???")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static string GetInstanceInitialization(Guid objGuid, string stInstanceName, string stComponent)
        {
            // Looks up the instance name, or the component when no instance name is given, in the
            // object's precompile context, and returns the text of its initial value. The result
            // is empty when stComponent is null, no context exists or no variable is found.
            string stInitialization = string.Empty;
            if (stComponent != null)
            {
                IPreCompileContext tempPCC = null;
                APEnvironment.LanguageModelMgr.FindSignature(objGuid, out tempPCC);
                if (tempPCC != null)
                {
                    string sTemp = null;
                    if (string.IsNullOrEmpty(stInstanceName))
                    {
                        sTemp = stComponent;
                    }
                    else
                    {
                        sTemp = stInstanceName;
                    }
                    ISignature sign;
                    IVariable var = FindVariableByExpressionText(objGuid, tempPCC, sTemp, out sign);
                    if (var != null)
                    {
                        stInitialization = GetInitialization(var.Initial, stInstanceName, stComponent);
                    }
                }
            }
            return stInitialization;
        }

        /// <summary>
        /// Text of the initial value of the variable found for an instance or component, empty
        /// when it has none.
        /// </summary>
        private static string GetInitialization(IExpression initial, string stInstanceName, string stComponent)
        {
            return initial != null ? initial.ToString() : string.Empty;
        }

        /// <summary>Gets the index position of the main output.</summary>
        /// <param name="ibtb">The <see cref="IBoxTreeBox">box tree</see> to search in.</param>
        /// <returns>The index position if a main output is found; otherwise null.</returns>
        public static int? GetBoxMainOutputIndex(IBoxTreeBox ibtb)
        {
            // The main output is a null entry in Outputs.List; the index of the first null slot is
            // returned. Examples: [op0, null, op2] gives 1, and a list without nulls gives null.
            IOperand[] iopAr = ibtb.Outputs.List;
            if (iopAr.Length == 0) return null;

            for (int i = 0; i < iopAr.Length; i++)
            {
                if (iopAr[i] == null) return i;
            }

            return null;
        }

        /// <summary>Changes the main output of a <see cref="IBoxTreeBox">box tree</see>.</summary>
        /// <param name="ibtb">The <see cref="IBoxTreeBox">box tree</see> to change.</param>
        /// <param name="iop">The <see cref="IOperand">new output</see>.</param>
        /// <param name="nIndex">The <u>index position</u> of the output/</param>
        public static void ChangeBoxMainOutputIndex(IBoxTreeBox ibtb, IOperand iop, int nIndex)
        {
            // Moves the null main-output marker: the current null slot receives iop, then slot
            // nIndex is replaced by null. Example: [null, x] with iop y and nIndex 1 becomes [y,
            // null]. nIndex past the end changes nothing; without a null slot iop is not inserted,
            // yet slot nIndex is still set to null.
            IOperand[] iopAr = ibtb.Outputs.List;
            if (nIndex >= iopAr.Length) return;
            for (int i = 0; i < iopAr.Length; i++)
            {
                if (iopAr[i] == null)
                {
                    ibtb.Outputs.RemoveOutputItem(i);
                    ibtb.Outputs.InsertOutputItem(i, iop);
                    break;
                }
            }
            ibtb.Outputs.RemoveOutputItem(nIndex);
            ibtb.Outputs.InsertOutputItem(nIndex, null);
        }

        /// <summary>Helper method to parse string into a pre-defined position of a mouse or paste/ drag/ drop operation.</summary>
        /// <param name="stPosition">The string to parse.</param>
        /// <returns>Gets the position if the input string is valid; otherwise <see cref="Pos.None">empty position</see></returns>
        public static Pos ToPosition(string stPosition)
        {
            // Enum.IsDefined compares names case-sensitively, so only an exact Pos member name
            // passes; anything else gives Pos.None. A null string makes IsDefined throw.
            Pos nPos = Pos.None;
            if (Enum.IsDefined(typeof(Pos), stPosition))
                nPos = (Pos)Enum.Parse(typeof(Pos), stPosition, true);
            return nPos;
        }

        public static bool IsLDBoxItem(object o)
        {
            // Only toolbox items are checked against the fixed set of arithmetic, comparison,
            // trigger, flip-flop, timer, counter and move entries; any other object gives false.
            if (o is IToolBoxItem)
            {
                IToolBoxItem item = (IToolBoxItem)o;
                return
                    item == NWLToolBoxItem.Add2 ||
                    item == NWLToolBoxItem.Add3 ||
                    item == NWLToolBoxItem.Sub ||
                    item == NWLToolBoxItem.Mul ||
                    item == NWLToolBoxItem.Div ||
                    item == NWLToolBoxItem.Eq ||
                    item == NWLToolBoxItem.Ne ||
                    item == NWLToolBoxItem.Lt ||
                    item == NWLToolBoxItem.Le ||
                    item == NWLToolBoxItem.Gt ||
                    item == NWLToolBoxItem.Ge ||
                    item == NWLToolBoxItem.Rtrig ||
                    item == NWLToolBoxItem.Ftrig ||
                    item == NWLToolBoxItem.Rs ||
                    item == NWLToolBoxItem.Sr ||
                    item == NWLToolBoxItem.Ton ||
                    item == NWLToolBoxItem.Tof ||
                    item == NWLToolBoxItem.LDTon ||
                    item == NWLToolBoxItem.LDTof ||
                    item == NWLToolBoxItem.LDCtu ||
                    item == NWLToolBoxItem.LDCtd ||
                    item == NWLToolBoxItem.LDMove ||
                    item == NWLToolBoxItem.Ctu ||
                    item == NWLToolBoxItem.Ctd;
            }
            return false;
        }

        public static bool IsBooleanOperatorsBoxItem(object o)
        {
            // Besides the five AND, OR and XOR toolbox entries, a string naming the bare operator
            // matches in any case: "and" is true, while "AND2" or " AND" is false.
            if (o is IToolBoxItem)
            {
                IToolBoxItem item = (IToolBoxItem)o;
                return
                    item == NWLToolBoxItem.And2 ||
                    item == NWLToolBoxItem.And3 ||
                    item == NWLToolBoxItem.Or2 ||
                    item == NWLToolBoxItem.Or3 ||
                    item == NWLToolBoxItem.Xor2;
            }
            if (o is string)
            {
                string bc = o.ToString().ToUpper();
                return bc == "AND" || bc == "OR" || bc == "XOR";
            }
            return false;
        }

        /// <summary>Gets the element
        /// of a tree.</summary>
        /// <param name="nProjectHandle">The project handle.</param>
        /// <param name="guidObject">The guid of the object which belongs the tree.</param>
        /// <param name="dm">Defines the view LD or FBD.</param>
        /// <param name="ibt">The tree to analyze.</param>
        /// <param name="nPos">A possible position in the tree (input parameter starting with 0, -1 = no position).</param>
        /// <param name="bInput">True if the input element is addressed.</param>
        /// <param name="bPreferBoxed">True if a box is to prefer.</param>
        /// <param name="bText">True if we address the text of the element. False if we are interested at its graphical representation.</param>
        /// <returns>Gets the element in one of the following priorities (dependent of the given input boolean values) or if NOT found -1:
        /// <list type="bullet">
        /// <item><u>1</u>: Graphical box at nPos.</item>
        /// <item><u>2</u>: Graphical connection at nPos.</item>
        /// <item><u>3</u>: Text at nPos.</item>
        /// <item><u>4</u>: Graphical box of the given IBoxTree ibt.</item>
        /// <item><u>5</u>: Graphical connection of the given IBoxTree ibt.</item>
        /// <item><u>6</u>: Text at nPos.</item>
        /// </list>
        /// </returns>
        internal static long GetVisibleElementOfTree(int nProjectHandle, Guid guidObject, NWLDisplayMode dm, IBoxTree ibt, int nPos, bool bInput, bool bPreferBoxed, bool bText)
        {
            // Tree kinds not handled below, or a box that is no IBoxTreeBox4, return -1.
            long nElementPosition = -1;
            if (ibt is IBoxTreeBox)
            {
                // For an AND or OR box that the type provider reports as wired in the given mode,
                // an input is addressed as a Box element, or its text, instead of an
                // InputConnector.
                bool bInputIsVisible = true;
                IBoxTreeBox ibtb = ibt as IBoxTreeBox4;
                INWLTypeProvider tp = APEnvironment.CreateTypeProvider();
                tp.Initialize(nProjectHandle, guidObject);
                // The type provider is initialized for the project and object before Wired is
                // asked, in Visible handling mode.
                bool bWired = tp.Wired(ibtb, (NWLObject.NWLDisplayMode)dm, TypeHandlingMode.Visible, true, null);
                string stBoxType = ibtb.BoxType.ToUpperInvariant().Trim();
                if (bWired && (stBoxType == "AND" || stBoxType == "OR"))
                {
                    bInputIsVisible = false;
                }
                if (bInputIsVisible)
                {
                    if (bInput)
                    {
                        if (bPreferBoxed)
                        {
                            // With bPreferBoxed the box itself, or its text, is returned; nPos is
                            // ignored.
                            nElementPosition = NWLElementPosition.Combine(ibtb.Id, bText ? (long)NWLElementTypes.Text : (long)NWLElementTypes.Box);
                        }
                        else
                        {
                            // An index of -1 or an index past the end selects the last input. With
                            // no inputs the index stays -1 and the box itself is returned.
                            // Example: with 3 inputs and nPos 7, input 2 is used.
                            if (nPos == -1 || nPos >= ibtb.InputItemList.Length)
                            {
                                nPos = ibtb.InputItemList.Length - 1;
                            }

                            if (nPos == -1)
                            {
                                nElementPosition = NWLElementPosition.Combine(ibtb.Id, (long)NWLElementTypes.Box);
                            }
                            else
                            {
                                nElementPosition = NWLElementPosition.Combine(ibtb.InputItemList[nPos].Id, bText ? (long)NWLElementTypes.Text : (long)NWLElementTypes.InputConnector);
                            }
                        }
                    }
                    else
                    {
                        // Outputs are clamped the same way: with 2 outputs, nPos -1 or 5 selects
                        // output 1, and a box without outputs returns the box.
                        if (nPos == -1 || nPos >= ibtb.Outputs.List.Length)
                        {
                            nPos = ibtb.Outputs.List.Length - 1;
                        }

                        if (nPos == -1)
                        {
                            nElementPosition = NWLElementPosition.Combine(ibtb.Id, (long)NWLElementTypes.Box);
                        }
                        else
                        {
                            nElementPosition = NWLElementPosition.Combine(ibtb.Outputs.List[nPos].Id, bText ? (long)NWLElementTypes.Text : (long)NWLElementTypes.OutputConnector);
                        }
                    }
                }
                else
                {
                    // Same clamping for the wired AND/OR case: nPos -1 or 9 on 3 inputs selects
                    // input 2, and without inputs the box is returned.
                    if (nPos == -1 || nPos >= ibtb.InputItemList.Length)
                    {
                        nPos = ibtb.InputItemList.Length - 1;
                    }

                    if (nPos == -1)
                    {
                        nElementPosition = NWLElementPosition.Combine(ibtb.Id, (long)NWLElementTypes.Box);
                    }
                    else
                    {
                        nElementPosition = NWLElementPosition.Combine(ibtb.InputItemList[nPos].Id, bText ? (long)NWLElementTypes.Text : (long)NWLElementTypes.Box);
                    }
                }

            }
            else if (ibt is IBoxTreeAssign)
            {
                // nPos is clamped to the last output as for boxes.
                IBoxTreeAssign ibta = ibt as IBoxTreeAssign;
                if (nPos == -1 || nPos >= ibta.Outputs.List.Length)
                {
                    nPos = ibta.Outputs.List.Length - 1;
                }
                IOperand iop = ibta.Outputs.List[nPos];
                // A BOOL or SAFEBOOL output in LD, or a return or jump output in either mode, is
                // addressed as a Box; other outputs as an assignment connector or its text.
                if (dm == NWLDisplayMode.LD
                    && (iop.Type == "BOOL" || iop.Type == "SAFEBOOL")
                    || iop.Flags.Return
                    || iop.Flags.Jump)
                {
                    nElementPosition = NWLElementPosition.Combine(iop.Id, (long)NWLElementTypes.Box);
                }
                else
                {
                    nElementPosition = NWLElementPosition.Combine(iop.Id, bText ? (long)NWLElementTypes.Text : (long)NWLElementTypes.AssignmentConnector);
                }
            }
            else if (ibt is IBoxTreeOperand)
            {
                // Whether the operand is Boolean comes from IOperand2.Boolean when available,
                // otherwise from its type name. Boolean operands are addressed as boxes, an empty
                // operand expression gets element type 0, and any other operand is addressed as a
                // Variable.
                bool isBoolean = false;
                IBoxTreeOperand ibto = (ibt as IBoxTreeOperand);

                if (ibto.Operand is IOperand2)
                {
                    isBoolean = (ibto.Operand as IOperand2).Boolean;
                }
                else
                {
                    isBoolean = ibto.Operand.Type == "BOOL" || ibto.Operand.Type == "SAFEBOOL";
                }
                if (isBoolean)
                {
                    nElementPosition = NWLElementPosition.Combine(ibto.Id, bText ? (long)NWLElementTypes.Text : (long)NWLElementTypes.Box);
                }
                else if (string.IsNullOrEmpty(ibto.Operand.OperandExpr))
                {
                    nElementPosition = NWLElementPosition.Combine(ibto.Id, 0);
                }
                else
                {
                    nElementPosition = NWLElementPosition.Combine(ibto.Id, bText ? (long)NWLElementTypes.Text : (long)NWLElementTypes.Variable);
                }
            }
            else if (ibt is IBoxTreeDemux)
            {
                // The result of GetElementPos is passed as the object id to Combine, with element
                // type 0.
                nElementPosition = NWLElementPosition.Combine(GetElementPos(ibt, dm), 0);
            }
            return nElementPosition;
        }

        /// <summary>Gets the EN flag of a box by a yet defined non null operand EN on the input item/ parameter list.</summary>
        /// <param name="ibtb">The box to analyze.</param>
        /// <returns>True if a non negated EN flag could be pre determined; otherwise false.</returns>
        internal static bool GetEnByPropertyOrParam(IBoxTreeBox ibtb)
        {
            // IBoxTreeBox5.En, when it has a value, decides. Otherwise EN counts as present when
            // the first input parameter name equals "EN" exactly.
            if (ibtb is IBoxTreeBox5)
            {
                bool? bEn = (ibtb as IBoxTreeBox5).En;
                if (bEn.HasValue)
                {
                    bEn = (ibtb as IBoxTreeBox5).En;
                    return bEn.Value;
                }
            }

            string[] astNames = ibtb.InputParams.Names;
            return astNames.Length >= 1 && astNames[0] == "EN";
        }

        /// <summary>Gets the ENO flag of a box by a yet defined non null operand ENO on the output item/ parameter list.</summary>
        /// <param name="ibtb">The box to analyze.</param>
        /// <returns>True if a non negated ENO flag could be pre determined; otherwise false.</returns>
        internal static bool GetEnoByPropertyOrParam(IBoxTreeBox ibtb)
        {
            // IBoxTreeBox5.Eno, when it has a value, decides. Otherwise ENO counts as present when
            // the first output parameter name equals "ENO" exactly.
            if (ibtb is IBoxTreeBox5)
            {
                bool? bEno = (ibtb as IBoxTreeBox5).Eno;
                if (bEno.HasValue)
                {
                    bEno = (ibtb as IBoxTreeBox5).Eno;
                    return bEno.Value;
                }
            }

            string[] astNames = ibtb.OutputParams.Names;
            return astNames.Length >= 1 && astNames[0] == "ENO";
        }

        internal static string[] CreateAndStuff(string stString, int nCount)
        {
            // Returns nCount copies of stString; 0 gives an empty array, and a negative count
            // throws when the array is allocated.
            string[] ast = new string[nCount];
            for (int i = 0; i < nCount; i++)
            {
                ast[i] = stString;
            }
            return ast;
        }

        /// <summary>Gets all types of a given box.</summary>
        /// <param name="ibtb">The box to analyze.</param>
        /// <param name="stInputTypes">Out parameter: All input types.</param>
        /// <param name="stOutputTypes">Out parameter: All output types.</param>
        internal static void GetBoxTypes(IBoxTreeBox ibtb, Guid objectGuid, out string[] stInputTypes, out string[] stOutputTypes)
        {
            LList<string> inputTypes = new LList<string>();
            LList<string> outputTypes = new LList<string>();
            // Both results start as empty arrays and are replaced only when at least one type was
            // collected.
            stInputTypes = new string[0];
            stOutputTypes = new string[0];

            bool bEn = GetEnByPropertyOrParam(ibtb);
            bool bEno = GetEnoByPropertyOrParam(ibtb);

            // Operator boxes get placeholder types from the table below; all other boxes take the
            // types from their input and output parameter lists.
            if (GetOperator(ibtb.BoxType) != 0)
            {
                if (bEn)
                {
                    inputTypes.Add("BOOL");
                }

                if (bEno)
                {
                    outputTypes.Add("BOOL");
                }

                // Counts operands without EN. Example: an ADD box whose InputItemList holds EN
                // plus two operands gives nIn 2, so the inputs become BOOL, INT, INT.
                int nIn = bEn ? ibtb.InputItemList.Length - 1 : ibtb.InputItemList.Length;

                IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(ibtb.BoxType, false, false, false, false);
                IToken tok;
                Operator opFrom = 0, opTo = 0;
                scanner.GetNext(out tok);
                // A conversion operator contributes its source type as input and its target type
                // as output, both upper-cased; an operator part that is 0 adds nothing.
                if (tok.Type == TokenType.Operator && scanner.GetOperator(tok) == Operator.Conversion)
                {
                    scanner.GetConversion(tok, out opFrom, out opTo);
                    if (opFrom != 0)
                        inputTypes.Add(scanner.GetOperatorText(opFrom).ToUpperInvariant());
                    if (opTo != 0)
                        outputTypes.Add(scanner.GetOperatorText(opTo).ToUpperInvariant());
                }
                else if (tok.Type == TokenType.Operator && scanner.GetOperator(tok) == Operator.Contact)
                {
                    // For a contact the input is INT, and the output takes the type of the first
                    // non-EN input when that input is an operand tree, otherwise INT.
                    inputTypes.Add("INT");
                    if (ibtb.InputItemList[bEn ? 1 : 0].IsOperand())
                    {
                        outputTypes.Add((ibtb.InputItemList[bEn ? 1 : 0] as IBoxTreeOperand).Operand.Type);
                    }
                    else
                    {
                        outputTypes.Add("INT");
                    }
                }
                else
                {
                    // The names are compared upper-cased and trimmed. Types are placeholders: INT
                    // for arithmetic and comparison operands, LREAL for math functions, BYTE for
                    // shifts and rotations; unlisted operators get BOOL in and out.
                    switch (ibtb.BoxType.ToUpperInvariant().Trim())
                    {
                        case "ADD":
                        case "MUL":
                        case "MIN":
                        case "MAX":
                            // Extensible operators get one type per operand (nIn); the fixed-arity
                            // cases below add a fixed list whatever the box's input count.
                            inputTypes.AddRange(CreateAndStuff("INT", nIn));
                            outputTypes.Add("INT");
                            break;
                        case "AND":
                        case "OR":
                        case "XOR":
                        case "AND_THEN":
                        case "OR_ELSE":
                            inputTypes.AddRange(CreateAndStuff("BOOL", nIn));
                            outputTypes.Add("BOOL");
                            break;
                        case "MUX":
                            inputTypes.AddRange(CreateAndStuff("INT", nIn));
                            outputTypes.Add("INT");
                            break;
                        case "SUB":
                        case "DIV":
                        case "+":
                        case "-":
                        case "*":
                        case "/":
                        case "ABS":
                        case "MOD":
                            inputTypes.Add("INT");
                            inputTypes.Add("INT");
                            outputTypes.Add("INT");
                            break;
                        case "EXPT":
                            inputTypes.Add("INT");
                            inputTypes.Add("INT");
                            outputTypes.Add("REAL");
                            break;
                        case "EQ":
                        case "NE":
                        case "GT":
                        case "GE":
                        case "LT":
                        case "LE":
                        case "=":
                        case "<>":
                        case ">":
                        case ">=":
                        case "<":
                        case "<=":
                            inputTypes.Add("INT");
                            inputTypes.Add("INT");
                            outputTypes.Add("BOOL");
                            break;
                        case "ANDN":
                        case "ORN":
                        case "XORN":
                        case "NOT":
                        case "&":
                        case "|":
                            inputTypes.Add("BOOL");
                            outputTypes.Add("BOOL");
                            break;
                        case "ASIN":
                        case "ACOS":
                        case "ATAN":
                        case "SQRT":
                        case "SIN":
                        case "COS":
                        case "TAN":
                        case "EXP":
                        case "LOG":
                        case "LN":
                            inputTypes.Add("LREAL");
                            outputTypes.Add("LREAL");
                            break;
                        case "ROL":
                        case "ROR":
                        case "SHL":
                        case "SHR":
                            inputTypes.Add("BYTE");
                            inputTypes.Add("BYTE");
                            outputTypes.Add("BYTE");
                            break;
                        case "BITADR":
                            inputTypes.Add("BOOL");
                            outputTypes.Add("DWORD");
                            break;
                        case "SEL":
                            inputTypes.Add("BOOL");
                            inputTypes.Add("INT");
                            inputTypes.Add("INT");
                            outputTypes.Add("INT");
                            break;
                        case "LIMIT":
                            inputTypes.Add("INT");
                            inputTypes.Add("INT");
                            inputTypes.Add("INT");
                            outputTypes.Add("INT");
                            break;
                        case "SIZEOF":
                            inputTypes.Add("INT");
                            outputTypes.Add("INT");
                            break;
                        case "XSIZEOF":
                            inputTypes.Add("UDINT");
                            outputTypes.Add("UDINT");
                            break;
                        case "TRUNC":
                            inputTypes.Add("REAL");
                            outputTypes.Add("DINT");
                            break;
                        case "TRUNC_INT":
                            inputTypes.Add("REAL");
                            outputTypes.Add("INT");
                            break;
                        // TIME and LTIME add an output type only.
                        case "TIME":
                            outputTypes.Add("TIME");
                            break;
                        case "LTIME":
                            outputTypes.Add("LTIME");
                            break;
                        default:
                            inputTypes.Add("BOOL");
                            outputTypes.Add("BOOL");
                            break;
                    } // switch (ibtb.BoxType.ToUpperInvariant().Trim())
                }
            } // if(GetOperator(ibtb.BoxType) != 0)
            else
            {
                // EN and ENO are not prepended here; the parameter lists are used as they are.
                inputTypes.AddRange(ibtb.InputParams.Types);
                outputTypes.AddRange(ibtb.OutputParams.Types);
            }
            if (inputTypes.Count > 0)
                stInputTypes = inputTypes.ToArray();
            if (outputTypes.Count > 0)
                stOutputTypes = outputTypes.ToArray();
        }

        /// <summary>Gets the the corresponding branch to a subnetwork.</summary>
        /// <param name="branches">The parenting dictionary.</param>
        /// <param name="nSubNetwork">The subnetork to search for.</param>
        /// <returns>The output <see cref="BranchInformation">branch</see> if found; otherwise -1.</returns>
        public static int GetOutputBranch(LDictionary<int, BranchInformation> branches, int nSubNetwork)
        {
            // Keys are branch numbers; the key of the first branch, in enumeration order, whose
            // Source equals nSubNetwork is returned. A null dictionary or no match gives -1.
            if (branches != null)
            {
                foreach (KeyValuePair<int, BranchInformation> info in branches)
                {
                    if (info.Value.Source == nSubNetwork)
                        return info.Key;
                }
            }
            return -1;
        }

        /// <summary>Gets the the corresponding output branch to a subnetwork.</summary>
        /// <param name="iSubnetwork">The subnetork to search for.</param>
        /// <returns>The output <see cref="BranchInformation">branch</see> if found; otherwise null.</returns>
        public static BranchInformation GetOutputBranchBySource(LDictionary<int, BranchInformation> branches, int iSubnetwork)
        {
            // Like GetOutputBranch but returns the BranchInformation itself, or null.
            if (branches != null)
            {
                foreach (BranchInformation info in branches.Values)
                {
                    if (info.Source == iSubnetwork)
                        return info;
                }
            }
            return null;
        }

        /// <summary>Gets the corresponding branch to a subnetwork.</summary>
        /// <param name="nSubnetwork">The subnetork to search for.</param>
        /// <returns>The input <see cref="BranchInformation">branch</see> if found; otherwise -1.</returns>
        public static int GetInputBranch(LDictionary<int, BranchInformation> branches, int nSubnetwork)
        {
            // Returns the key of the first branch that lists nSubnetwork among its Destinations,
            // or -1.
            if (branches != null)
            {
                foreach (KeyValuePair<int, BranchInformation> info in branches)
                {
                    foreach (int dest in info.Value.Destinations)
                    {
                        if (dest == nSubnetwork)
                            return info.Key;
                    }
                }
            }
            return -1;
        }

        /// <summary>Gets the the corresponding input branch to a subnetwork.</summary>
        /// <param name="nSubnetwork">The subnetork to search for.</param>
        /// <returns>The input <see cref="BranchInformation">branch</see> if found; otherwise null.</returns>
        public static BranchInformation GetInputBranchBySource(LDictionary<int, BranchInformation> branches, int nSubnetwork)
        {
            // Matches nSubnetwork against Destinations, not Source, and returns the branch that
            // feeds it, or null.
            if (branches != null)
            {
                foreach (BranchInformation info in branches.Values)
                {
                    foreach (int dest in info.Destinations)
                    {
                        if (dest == nSubnetwork)
                            return info;
                    }
                }
            }
            return null;
        }

        /// <summary>Normalizes a network oder FBD in LD parallel lines, if syntactic allowed.</summary>
        public static void NormalizeNetwork(INetwork inw)
        {
            // BranchExplorer analyses the network once; the sorted list is read before any change
            // is made.
            BranchExplorer be = new BranchExplorer(inw);
            LList<BranchInformation> branchList = be.SortedList;

            // Entries are handled from last to first, and only branches with exactly one
            // destination are collapsed; branches fanning out to several destinations stay.
            for (int i = branchList.Count - 1; i >= 0; i--)
            {
                BranchInformation info = branchList[i];
                if (info.Destinations.Length == 1)
                {
                    IBoxTree ibt = inw.GetTree(info.Source);
                    IBoxTree ibtDest = inw.GetTree(info.Destinations[0]);

                    Debug.Assert(ibt is IBoxTreeDemux, "Demultiplexer expected in the end of source network");
                    Debug.Assert((ibt as IBoxTreeDemux).Input != null, "Input tree expected");

                    // When the destination starts with a demux of the same variable, the source
                    // keeps only its demux's input tree and the destination item is removed,
                    // joining both parts into one tree.
                    if (ibtDest is IBoxTreeDemux && (ibtDest as IBoxTreeDemux).VarId == (ibt as IBoxTreeDemux).VarId)
                    {
                        inw.SetTree(info.Source, (ibt as IBoxTreeDemux).Input);
                        inw.RemoveNetworkItem(info.Destinations[0]);

                    }
                    else
                    {
                        // Otherwise BranchParentFinder locates where the destination tree takes
                        // its branch input. That input is replaced by the source demux's input
                        // tree, the destination tree moves into the source slot, and the
                        // destination item is removed. Without a parent the branch is left alone.
                        ibt = (ibt as IBoxTreeDemux).Input;
                        BranchParentFinder bpf = new BranchParentFinder();
                        ibtDest.Visit(bpf);
                        if (bpf.Parent != null)
                        {
                            bpf.Parent.SetInputTree(bpf.IndexInParent, ibt);
                            inw.SetTree(info.Source, ibtDest);
                            inw.RemoveNetworkItem(info.Destinations[0]);
                        }
                    }
                }
            }
        }

        public static bool IsBoolean(IOperand iop)
        {
            // Null is not Boolean; the type names must match exactly in upper case.
            return iop != null && (iop.Type == "BOOL" || iop.Type == "SAFEBOOL");
        }

        public static long GetElementPos(IBoxTree ibt, NWLDisplayMode dmView)
        {
            // An assign maps to its first output's assignment connector, a box to Box, a demux to
            // AssignmentOutput, and terminators and parallels to type 0. A Boolean operand in LD
            // maps to Box; any other tree maps to OutputConnector.
            if (ibt is IBoxTreeAssign)
            {
                return NWLElementPosition.Combine(((ibt as IBoxTreeAssign).Outputs.List[0]).Id, (long)NWLElementTypes.AssignmentConnector);
            }
            else if (ibt is IBoxTreeBox)
            {
                return NWLElementPosition.Combine(ibt.Id, (long)NWLElementTypes.Box);
            }
            else if (ibt is IBoxTreeDemux)
            {
                return NWLElementPosition.Combine(ibt.Id, (long)NWLElementTypes.AssignmentOutput);
            }
            else if (ibt is IBoxTreeTerminator)
            {
                return NWLElementPosition.Combine(ibt.Id, 0);
            }
            else if (ibt is IBoxTreeParallel)
            {
                return NWLElementPosition.Combine(ibt.Id, 0);
            }
            else
            {
                if (dmView == NWLDisplayMode.LD &&
                    ibt is IBoxTreeOperand &&
                    ((ibt as IBoxTreeOperand).Operand.Type == "BOOL" ||
                     (ibt as IBoxTreeOperand).Operand.Type == "SAFEBOOL"))
                {
                    return NWLElementPosition.Combine(ibt.Id, (long)NWLElementTypes.Box);
                }
                else
                {
                    return NWLElementPosition.Combine(ibt.Id, (long)NWLElementTypes.OutputConnector);
                }
            }
        }

        /// <summary>Checks the negation modifier of an operand.</summary>
        /// <param name="flags">The flags of IEC61131-3 operand.</param>
        /// <returns><c>True</c> if it is negated; otherwise <c>false</c>.</returns>
        public static bool IsNegated(IFlags flags)
        {
            // IFlags2 exposes the modifier directly; with older flags an operand counts as negated
            // only when Negation is set without Set.
            if (flags is IFlags2)
                return (flags as IFlags2).Modifier == FlagsModifier.ModNegated;
            else
                return flags.Negation && !flags.Set;
        }

        public static void ReplaceBoxInput(IBoxTreeBox ibtb, int nIndex, IBoxTree ibt)
        {
            // IBoxTreeBox6 replaces the input in one call; older boxes remove and insert at the
            // same index, so the input keeps its position.
            Debug.Assert(ibtb != null);
            IBoxTreeBox6 tmp = ibtb as IBoxTreeBox6;
            if (tmp != null)
            {
                tmp.ReplaceInput(nIndex, ibt);
            }
            else
            {
                ibtb.RemoveInputItem(nIndex);
                ibtb.InsertInputItem(nIndex, ibt);
            }
        }
        #region DataFlows

        /// <summary>Checks if the signature of a box contains a variable with the given flag which supports a data flow.</summary>
        /// <param name="box">The code box to analyze.</param>
        /// <param name="varflag">The flag the variable must have.</param>
        /// <returns>True if such a variable is found; otherwise false.</returns>
        public static bool SignatureContainsDataFlowAttribute(IBoxTreeBox box, int nProjectHandle, Guid guidObject, VarFlag varflag)
        {
            // Exactly one signature must match the box type; an unknown or ambiguous name gives
            // false, and no libraries are force-loaded.
            if (box == null)
                return false;

            ISignature2 sig = null;

            ISignature[] sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, guidObject, box.BoxType);
            if (sigs != null && sigs.Length == 1)
                sig = sigs[0] as ISignature2;

            if (sig != null)
            {
                IVariable[] aVars = Common.LMM4_GetAllVariables(nProjectHandle, guidObject, sig, false);
                foreach (IVariable v in aVars)
                {
                    if (v.HasFlag(varflag) && v.HasAttribute("dataflow"))
                        return true;
                }
            }
            return false;
        }

        /// <summary>Searches in a <see cref="ISignature2">boxes signature</see> the index of the input which supports the data flow and the index of a result
        /// in the <see cref="IBoxTree">boxes output</see> which also supports a data flow.</summary>
        /// <param name="ibtbToInsert">The box which will be inserted in the <see cref="IBoxTreeAssign">assign input row</see>.</param>
        /// <param name="ibtbInput">The box the assign belongs to.</param>
        /// <param name="nIndexToInsert">Out paramater for the index to insert the <see cref="IBoxTree">new input</see>.</param>
        /// <param name="nIndexInInput">Out paramater for the index of the dataflow <see cref="IBoxTree">output</see> where the new element is inserted.</param>
        public static void GetIndicesToConnect(IBoxTreeBox ibtbToInsert, IBoxTreeBox ibtbInput, int nProjectHandle, Guid objectGuid, INWLImplementationObject impl, out int nIndexToInsert, out int nIndexInInput)
        {
            if (ibtbToInsert == null)
                throw new ArgumentNullException("ibtbToInsert");

            // Both indices start at -1, and each box's signature is used only when its type
            // resolves to exactly one signature.
            ISignature2 sigInsert = null, sigInput = null;
            nIndexInInput = -1;
            nIndexToInsert = -1;
            string type = null;

            ISignature[] sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, objectGuid, ibtbToInsert.BoxType);
            if (sigs != null && sigs.Length == 1)
                sigInsert = sigs[0] as ISignature2;

            if (ibtbInput != null)
            {
                sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, objectGuid, ibtbInput.BoxType);
                if (sigs != null && sigs.Length == 1)
                    sigInput = sigs[0] as ISignature2;
            }

            // in/ out parameter
            if (sigInput != null && sigInput is ISignature2)
            {
                // With a known signature for the input box, nIndexInInput is the first output
                // parameter whose variable is an output, not in/out, and carries "dataflow". Names
                // are compared case-sensitively.
                IVariable[] aVars = LMM4_GetAllVariables(nProjectHandle, objectGuid, sigInput as ISignature2, false);
                // outputs
                for (int i = 0; i < ibtbInput.OutputParams.Names.Length; i++)
                {
                    string stVarName = ibtbInput.OutputParams.Names[i];
                    IVariable v = aVars.FirstOrDefault(p => p.OrgName == stVarName);
                    if (v != null && v.HasFlag(VarFlag.VAR_OUTPUT) && !(v.HasFlag(VarFlag.VAR_IN_OUT)) && v.HasAttribute("dataflow"))
                    {
                        nIndexInInput = i;
                        break;
                    }
                }
            }
            else if (ibtbInput is IBoxTree2)
            {
                // dropped to non box such as variables or contacts
                string snippet = ((IBoxTree2)ibtbInput).GetLanguageModelSnippet(impl);
                // The snippet's type class, from Class.ToString(), is kept in type and later
                // compared with the inserted box's input type names.
                IPreCompileContext pcc;
                APEnvironment.LanguageModelMgr.FindSignature(objectGuid, out pcc);
                if (pcc != null)
                {
                    IIdentifierInfo[] iis = pcc.GetIdentifierInfo(objectGuid, snippet);
                    if (iis != null && iis.Length > 0 && iis[0].Type != null)
                        type = iis[0].Type.Class.ToString();
                }
            }
            else if (ibtbInput != null)
            {
                // For a box without a single signature and without IBoxTree2, the main output
                // index is used, or -1 when there is none.
                nIndexInInput = GetBoxMainOutputIndex(ibtbInput).HasValue ? GetBoxMainOutputIndex(ibtbInput).Value : -1;
            }

            // inout parameter
            if (sigInsert != null && sigInsert is ISignature2)
            {
                {
                    // In the inserted box, the first input parameter whose variable passes HasFlag
                    // for VAR_INPUT | VAR_IN_OUT and carries "dataflow" gives nIndexToInsert.
                    IVariable[] aVars = LMM4_GetAllVariables(nProjectHandle, objectGuid, sigInsert as ISignature2, false);

                    // inputs
                    for (int i = 0; i < ibtbToInsert.InputParams.Names.Length; i++)
                    {
                        string stVarName = ibtbToInsert.InputParams.Names[i];
                        IVariable v = aVars.FirstOrDefault(p => p.OrgName == stVarName);
                        if (v != null && v.HasFlag(VarFlag.VAR_INPUT | VarFlag.VAR_IN_OUT) && v.HasAttribute("dataflow"))
                        {
                            nIndexToInsert = i;
                            break;
                        }
                    }
                }
            }
            // An input box that has no data-flow output falls back to its main output.
            if (nIndexInInput < 0 && ibtbInput != null)
            {
                int? ind = GetBoxMainOutputIndex(ibtbInput);
                if (ind.HasValue)
                {
                    nIndexInInput = ind.Value;
                }
            }

            // fallback: assist does not know the signature; determine candidate among parameters based on type
            if (ibtbInput != null && nIndexToInsert < 0
                && ibtbInput.OutputParams.Types != null
                && ibtbInput.OutputParams.Types.Count() > 0)
            {
                // The type is normally set from the main output found just above; without one no
                // input matches.
                if (string.IsNullOrEmpty(type) && nIndexInInput >= 0)
                    type = ibtbInput.OutputParams.Types[nIndexInInput];

                // find all suitable input parameters
                LList<int> candidates = new LList<int>();
                // Input types are compared with type case-insensitively, and the first match wins;
                // with no match the first input, index 0, is used. Example: type "INT" against
                // inputs BOOL, INT, INT gives 1.
                for (int i = 0; i < ibtbToInsert.InputParams.Types.Length; i++)
                {
                    if (type != null && type.Equals(ibtbToInsert.InputParams.Types[i], StringComparison.InvariantCultureIgnoreCase))
                        candidates.Add(i);
                }
                if (candidates.Any())
                    nIndexToInsert = candidates.First();
                else
                    nIndexToInsert = 0;
            }

            // fallback of fallback ;) edge case: nothing connected to input but box type contains no data flow information
            if (nIndexInInput == -1 && nIndexToInsert == -1)
            {
                // With neither index found, the first output connects to the first input.
                nIndexInInput = 0;
                nIndexToInsert = 0;
            }
        }
        #endregion

        #region MoveCells
        /// <summary>Moves x position of cells.</summary>
        /// <param name="cellParent">Parent cell of the cells to move.</param>
        /// <param name="xOffset">Offset to move in x direction.</param>
        public static void MoveCells(GfxCell cellParent, int iStart, int iEnd, int xOffset, int yOffset)
        {
            // Shifts the children from iStart up to, but excluding, iEnd: iStart 2 and iEnd 5 move
            // cells 2, 3 and 4.
            for (int i = iStart; i < iEnd; i++)
            {
                GfxCell c = cellParent.Cells[i];
                c.Location = new Point(c.Location.X + xOffset, c.Location.Y + yOffset);
            }
        }

        public static void MoveCells(long? nNetworkId, GfxCell cellParent, int xOffset, int yOffset)
        {
            // Every child moves unless its Tag is a long position on nNetworkId with element type
            // AssignmentOutput, InputConnector or OutputConnector. With a null nNetworkId, or a
            // Tag that is not a long, the cell always moves.
            foreach (GfxCell c in cellParent.Cells)
            {
                if (nNetworkId != null && c.Tag is long)
                {
                    long nObjectId; long nPosition;
                    NWLElementPosition.Split((long)c.Tag, out nObjectId, out nPosition);
                    if (nNetworkId.Value == nObjectId && (nPosition == (long)NWLElementTypes.AssignmentOutput ||
                                                          nPosition == (long)NWLElementTypes.InputConnector ||
                                                          nPosition == (long)NWLElementTypes.OutputConnector))
                    {
                        continue;
                    }
                }
                c.Location = new Point(c.Location.X + xOffset, c.Location.Y + yOffset);
            }
        }
        #endregion

        internal static Rectangle DrawParenthesis(Graphics graphics, int nExtensibleInputs, int nYTop, int nYBottom, int x, int xRight)
        {
            // With more than one extensible input a bracket 8 pixels wide is drawn from nYTop to
            // nYBottom, and xRight moves to its right edge. The plus sign below is drawn in every
            // case.
            Rectangle rFlip = Rectangle.Empty;
            if (nExtensibleInputs > 1)
            {
                xRight = x + 8;

                Point p1 = new Point(x, nYTop);
                Point p2 = new Point(xRight, nYTop);
                Point p3 = new Point(xRight, nYBottom);
                Point p4 = new Point(x, nYBottom);
                graphics.DrawLines(Pens.Black, new Point[] { p1, p2, p3, p4 });
            }

            // The plus sign has arms of 5 pixels and is centred 10 pixels right of xRight; its
            // 10x10 bounds are returned. Example: x 100, two inputs, nYTop 20, nYBottom 40 give
            // xRight 108, centre (118, 30) and rectangle (113, 25, 10, 10).
            const int nLength = 5;
            Point center = new Point(xRight + nLength + 5, (nYTop + nYBottom) / 2);
            Point pLeft = new Point(center.X - nLength, center.Y);   // -
            Point pRight = new Point(center.X + nLength, center.Y);  // + 
            Point pTop = new Point(center.X, center.Y - nLength);    // | 
            Point pBottom = new Point(center.X, center.Y + nLength); // --+--

            rFlip = new Rectangle(pLeft.X, pTop.Y, nLength * 2, nLength * 2);
            graphics.DrawLine(Pens.Black, pLeft, pRight);
            graphics.DrawLine(Pens.Black, pTop, pBottom);
            return rFlip;
        }


        /// <summary>Executes the insert input command.</summary>
        internal static void ExecuteInsertInputCommand()
        {
            // Runs the insert-input command in batch mode with the arguments the command builds
            // itself; nothing happens if the command is not found or is not an IStandardCommand.
            ICommandManager2 cmdMngr = APEnvironment.Engine.CommandManager as ICommandManager2;
            Debug.Assert(cmdMngr != null);
            IStandardCommand insertInputCmd = cmdMngr.GetCommand(GUID_COMMANDINSERTINPUT) as IStandardCommand;
            if (insertInputCmd != null)
            {
                string[] stRes = insertInputCmd.CreateBatchArguments();
                insertInputCmd.ExecuteBatch(stRes);
            }
        }

        internal static PrimaryPinGroup CreateMainPinGroup(IBoxTreeBox ibtb)
        {
            // Builds one pin per input item and one per output that has an output parameter name;
            // the pin group is keyed by the box id.
            PrimaryPinGroup ppg = new PrimaryPinGroup(ibtb.Id);

            IBoxTree[] ibts = ibtb.InputItemList;
            IBoxTreeBox6 ibtb6 = ibtb as IBoxTreeBox6;
            IOperand[] iops = ibtb.Outputs.List;
            IParamList inParamList = ibtb.InputParams;
            IParamList outParamList = ibtb.OutputParams;

            bool bEn = Common.GetEnByPropertyOrParam(ibtb);
            bool bEno = Common.GetEnoByPropertyOrParam(ibtb);

            LList<string> inputNames = null;
            LList<string> inputTypes = null;
            LList<string> inputHints = null;

            string stGenericType = Strings.AnyType;

            // MUX, SEL and LIMIT get fixed names, types and hints that override the parameter data
            // by position; EN, when present, is inserted in front and shifts them by one.
            if (ibtb.CallType == Operator.Mux)
            {
                inputNames = new LList<string>() { "K" };
                inputTypes = new LList<string>() { stGenericType };
                inputHints = new LList<string>() { Strings.HintOperatorMuxK };
            }
            else if (ibtb.CallType == Operator.Sel)
            {
                inputNames = new LList<string>() { "G", "IN0", "IN1" };
                inputTypes = new LList<string>() { "BOOL", stGenericType, stGenericType };
                inputHints = new LList<string>() { Strings.HintOperatorSelG, Strings.HintOperatorSelIn0, Strings.HintOperatorSelIn1 };
            }
            else if (ibtb.CallType == Operator.Limit)
            {
                inputNames = new LList<string>() { "MN", "IN", "MX" };
                inputTypes = new LList<string>() { stGenericType, stGenericType, stGenericType };
                inputHints = new LList<string>() { Strings.HintOperatorLimitMn, Strings.HintOperatorLimitIn, Strings.HintOperatorLimitMx };
            }

            // Example: SEL with EN gives the fixed names EN, G, IN0, IN1, with types BOOL, BOOL,
            // any, any.
            if (bEn)
            {
                if (inputNames == null)
                {
                    inputNames = new LList<string>();
                }
                inputNames.Insert(0, "EN");
                if (inputTypes == null)
                {
                    inputTypes = new LList<string>();
                }
                inputTypes.Insert(0, "BOOL");
                if (inputHints == null)
                {
                    inputHints = new LList<string>();
                }
                inputHints.Insert(0, string.Empty);
            }

            // Create the operator input pins.
            for (int i = 0; i < ibtb.InputItemList.Length; ++i)
            {
                // Inputs beyond both the parameter list and the fixed list get an empty name, type
                // and hint. A non-empty hint is shown after the type and a line break, e.g. "BOOL"
                // then the G hint for SEL.
                string stName, stType, stHint;
                if (i < inParamList.Names.Length)
                {
                    stName = inParamList.Names[i];
                    stType = inParamList.Types[i];
                    stHint = string.Empty;
                }
                else
                {
                    stType = stHint = stName = string.Empty;
                }

                if (inputNames != null && i < inputNames.Count)
                {
                    stName = inputNames[i];
                    stType = inputTypes[i];
                    stHint = inputHints[i];
                }
                if (!string.IsNullOrEmpty(stHint))
                {
                    stHint = stType + "\r\n" + stHint;
                }

                // Input flags are taken by index from IBoxTreeBox6, otherwise none. Pin 0 is
                // marked En when the box has EN.
                InputPin ip = new InputPin(stName, stType, stHint, i, ibts[i], ibtb6 != null ? ibtb6.InputFlags[i] : null);
                if (bEn && i == 0)
                {
                    ip.PinAttribute |= PinAttribute.En;
                }

                ppg.AddPin(ip);
            }

            // Create the pins of the output parameter list.
            for (int i = 0; i < iops.Length; ++i)
            {
                string stName, stType, stHint;
                IOperand opOutput = iops[i];
                // An output without a matching output parameter name gets no pin. A null operand
                // marks the main output, and pin 0 also gets Eno when the box has ENO.
                if (i < outParamList.Names.Length)
                {
                    stName = outParamList.Names[i];
                    stType = outParamList.Types[i];
                    stHint = string.Empty;

                    OutputPin op = new OutputPin(stName, stType, stHint, i, opOutput);
                    if (opOutput == null)
                    {
                        op.PinAttribute |= PinAttribute.MainOutput;
                    }
                    if (bEno && i == 0)
                    {
                        op.PinAttribute |= PinAttribute.Eno;
                    }

                    ppg.AddPin(op);
                }
            }

            // An unnamed main output is added when the box has no outputs, or has one output with
            // EN, no ENO and no output names. Function block, step, method and Dot calls never get
            // this extra pin.
            if (iops.Length == 0 || (iops.Length == 1 && bEn && !bEno && outParamList.Names.Length == 0))
            {
                if (ibtb.CallType != Operator.FuncBlockCall &&
                    ibtb.CallType != Operator.VarStep &&
                    ibtb.CallType != Operator.MethodCall &&
                    ibtb.CallType != Operator.Dot)
                {
                    OutputPin op = new OutputPin(string.Empty, string.Empty, string.Empty, 0, null);
                    op.PinAttribute |= PinAttribute.MainOutput;
                    ppg.AddPin(op);
                }
            }

            return ppg;
        }

        /// <summary>Finds an IBoxTreeBase oder IItem object by an ID inside the visible tree in the implementation object.</summary>
        /// <param name="implObj">The implementation object to search in.</param>
        /// <param name="nIdToFind">The object id to search.</param>
        /// <returns>Returns the item if found; otherwise null.</returns>
        internal static INWLItem FindItem(INWLImplementationObject implObj, long nIdToFind)
        {
            // Searches the networks in list order and returns the first hit; a null implObj, or an
            // id no network knows, gives null.
            if (implObj == null)
            {
                return null;
            }

            INWLItem inw = null;
            foreach (INetwork n in implObj.NetworkList)
            {
                inw = n.GetItemById(nIdToFind);
                if (inw != null)
                {
                    break;
                }
            }
            return inw;
        }

        internal static IList<T> CollectCells<T>(GfxCellCollection cells)
        {
            // Collects depth-first with parents before their children. GetType must equal T
            // exactly, so subclasses of T are not collected, though their children are still
            // searched; a T not derived from GfxCell gives an empty list.
            LList<T> lCells = new LList<T>();
            if (typeof(GfxCell).IsAssignableFrom(typeof(T)))
            {
                foreach (GfxCell cell in cells)
                {
                    if (cell.GetType().Equals(typeof(T)))
                        lCells.Add((T)(object)cell);
                    GfxCellCollection collChildren = cell.Cells;
                    if (collChildren != null && collChildren.Any())
                        lCells.AddRange(CollectCells<T>(collChildren));
                }
            }
            return lCells;
        }

        /// <summary>Is a given position affected by a ST snippet (i.e. represented in the ST text).</summary>
        /// <param name="cell">The displayed ST cell.</param>
        /// <param name="nPosition">The network element position which shall be checked.</param>
        /// <returns>True if the element is affected by the ST cell.</returns>
        internal static bool IsCellAffectedByPosition(NWLSTSnippetCell cell, long nPosition)
        {
            // True if any line of the snippet's text document carries nPosition as its line id.
            ISTImplementationObject stImplObj = cell.STImplementationObject;
            for (int i = 0; i < stImplObj.TextDocument.LineCount; ++i)
            {
                if (stImplObj.TextDocument.GetLineId(i) == nPosition)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Just some defined delimiters which shall be required for tokenizer</summary>
        internal static char[] TokenDelimiters
        {
            // ToCharArray builds a new array on every access, so a caller may change it without
            // affecting others.
            get { return (".[]()").ToCharArray(); }
        }
        internal static IList<long> CellAffectedPositions(NWLSTSnippetCell cell)
        {
            // Null for a missing cell or ST object; otherwise one id per text line in line order,
            // duplicates included.
            if (cell == null || cell.STImplementationObject == null)
                return null;

            LList<long> liPositions = new LList<long>();
            ISTImplementationObject stImplObj = cell.STImplementationObject;
            for (int i = 0; i < stImplObj.TextDocument.LineCount; ++i)
            {
                long id = stImplObj.TextDocument.GetLineId(i);
                liPositions.Add(id);
            }
            return liPositions;
        }

        internal static void DrawPageBreakLabel(Graphics g, string stPageBreakLabel, Point ptPageBreak, bool bLeftToRight)
        {
            // The stock brushes from Brushes are shared and not disposed; only the 6-point Arial
            // font is disposed at the end of the using block.
            Brush brwhite = Brushes.White;
            Brush brgray = Brushes.DarkGray;
            using (Font arial6 = new Font("Arial", 6))
            {
                // Measure string.
                SizeF stringSize = g.MeasureString(stPageBreakLabel, arial6);
                int nHeight = (int)stringSize.Height;
                int nWidth = (int)stringSize.Width;

                Point ptLabel = Point.Empty;
                Rectangle rLabel = Rectangle.Empty;
                // Draw triangle.
                Point[] ptTriangle = new Point[3];
                // The label sits above and to the left of the break point when bLeftToRight,
                // otherwise above and to the right. Example, left to right, text 40x10 at (200,
                // 100): triangle (190, 85), (195, 90), (190, 95) and label rectangle (150, 85, 40,
                // 10).
                if (bLeftToRight)
                {
                    ptTriangle[0].X = ptPageBreak.X - nHeight;
                    ptTriangle[0].Y = (int)(ptPageBreak.Y - nHeight * 1.5);

                    ptTriangle[1].X = (int)(ptPageBreak.X - nHeight * 0.5);
                    ptTriangle[1].Y = (int)(ptPageBreak.Y - stringSize.Height);

                    ptTriangle[2].X = ptPageBreak.X - nHeight;
                    ptTriangle[2].Y = (int)(ptPageBreak.Y - nHeight * 0.5);

                    ptLabel = new Point(ptPageBreak.X - nWidth - nHeight, (int)(ptPageBreak.Y - nHeight * 1.5));
                    rLabel = new Rectangle(ptPageBreak.X - nWidth - nHeight, (int)(ptPageBreak.Y - nHeight * 1.5), nWidth, nHeight);
                }
                else
                {
                    ptTriangle[0].X = ptPageBreak.X + nHeight;
                    ptTriangle[0].Y = (int)(ptPageBreak.Y - nHeight * 1.5);

                    ptTriangle[1].X = (int)(ptPageBreak.X + nHeight * 0.5);
                    ptTriangle[1].Y = (int)(ptPageBreak.Y - stringSize.Height);

                    ptTriangle[2].X = ptPageBreak.X + nHeight;
                    ptTriangle[2].Y = (int)(ptPageBreak.Y - nHeight * 0.5);

                    ptLabel.X = ptPageBreak.X + nHeight;
                    ptLabel.Y = ptPageBreak.Y - (int)(stringSize.Height * 1.5f);
                    rLabel = new Rectangle(ptPageBreak.X + nHeight, (int)(ptPageBreak.Y - nHeight * 1.5f), nWidth, nHeight);
                }

                // Draw the background.
                g.FillRectangle(brgray, rLabel);
                g.FillPolygon(brgray, ptTriangle);
                // Draw the label.
                g.DrawString(stPageBreakLabel, arial6, brwhite, ptLabel);
            }
        }

        /// <summary>Checks if a il statement ist empty or not.</summary>
        /// <param name="ilStatement">Statement ist il statement.</param>
        /// <returns>True if statement ist empty, otherwise false.</returns>
        internal static bool IsEmptyStatement(IILStatement ilStatement)
        {
            // Empty only when operator, operand expression and prefix are all null, empty or
            // whitespace. Operand must not be null once the operator is blank.
            if (string.IsNullOrEmpty(ilStatement.Operator) || string.IsNullOrEmpty(ilStatement.Operator.Trim()))
            {
                if (string.IsNullOrEmpty(ilStatement.Operand.OperandExpr) || string.IsNullOrEmpty(ilStatement.Operand.OperandExpr.Trim()))
                {
                    if (string.IsNullOrEmpty(ilStatement.PreFix) || string.IsNullOrEmpty(ilStatement.PreFix.Trim()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>This determines if the input type is a safety type or not. It is important for the Tooltip as the safety types have more Information.<param name="stType">The Type to be tested.</param></summary>
        public static bool IsSafeType(string stType)
        {
            // all safety types start with "SAFE"
            if (!string.IsNullOrEmpty(stType) && stType.StartsWith("SAFE", StringComparison.OrdinalIgnoreCase))
                return true;

            // Exact comparison with the SafetyTypes names, reached only when the case-insensitive
            // "SAFE" prefix did not match.
            if (stType == SafetyTypes.stSAFEBOOL || stType == SafetyTypes.stSAFEBYTE || stType == SafetyTypes.stSAFEINT || stType == SafetyTypes.stSAFEWORD || stType == SafetyTypes.stSAFEDWORD || stType == SafetyTypes.stSAFEDINT || stType == SafetyTypes.stSAFETIME)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tells whether the clipboard holds data in this format; an empty clipboard holds none.
        /// </summary>
        public static bool IsFormatInClipboard(string stFormat)
        {
            return System.Windows.Forms.Clipboard.ContainsData(stFormat);
        }

        public static bool IsShortened(INWLOnlineValue onlineValue, object value, IConverterToIEC converter)
        {
            // GetTextDisplay is called with bShorten set to true, and the value it leaves is
            // reported; any exception, e.g. from a missing VarRef or watch type, gives false.
            try
            {
                bool isShorten = true;

                Common.GetTextDisplay(value, onlineValue.VarRef.WatchExpression.Type, onlineValue, converter, ref isShorten);

                return isShorten;
            }
            catch
            {
                return false;
            }
        }

        public static string GetValueDisplay(IVarRef varRef, IConverterToIEC converter, object value)
        {
            try
            {
                // Subranges are shown with their base type's class, and a missing watch type
                // leaves TypeClass.None. Any exception from the converter gives "???".
                TypeClass tc = TypeClass.None;
                if (varRef.WatchExpression.Type != null)
                {
                    if (varRef.WatchExpression.Type.Class == TypeClass.Subrange)
                        tc = varRef.WatchExpression.Type.BaseType.Class;
                    else
                        tc = varRef.WatchExpression.Type.Class;
                }
                return converter.GetLiteralText(value, tc);
            }
            catch
            {
                return "???"; 
            }
        }

        /// <summary>
        /// Always call with shorten = true. If string is too long, shorten is returned as false
        /// </summary>
        public static string GetTextDisplay(object value, ICompiledType type, INWLOnlineValue inwlOnlineValue, IConverterToIEC converter, ref bool bShorten)
        {
            string stValue;
            // References and subranges are formatted by the class of their dereferenced type.
            TypeClass tc = type.Class;
            if (tc == TypeClass.Reference || tc == TypeClass.Subrange)
            {
                tc = type.DeRefType.Class;
            }
            try
            {
                switch (tc)
                {
                    case TypeClass.Real:
                    case TypeClass.LReal:
                        {
                            if (value is float)
                            {
                                // Float and double values use G format with the configured
                                // precision and the invariant culture. bShorten reports whether
                                // the result differs from the converter's full literal: with
                                // precision 3, 3.14159 becomes "3.14", which differs from
                                // "3.14159", so bShorten is true.
                                stValue = ((float)value).ToString("G" + Options.Singleton.MonitoringFloatPrecision, NumberFormatInfo.InvariantInfo);
                            }
                            else if (value is double)
                            {
                                stValue = ((double)value).ToString("G" + Options.Singleton.MonitoringFloatPrecision, NumberFormatInfo.InvariantInfo);
                            }
                            else
                            {
                                stValue = converter.GetLiteralText(value, tc);
                            }

                            string stLiteralText = converter.GetLiteralText(value, tc);
                            bShorten = stValue != stLiteralText;
                            return stValue;
                        }
                    case TypeClass.String:
                    case TypeClass.WString:
                        {
                            // STRING uses single quotes and WSTRING double quotes. With bShorten
                            // true on entry and a value longer than MonitoringStringLength, the
                            // text is cut and the closing quote left off, which marks the cut.
                            // Example: limit 5 and "abcdefgh" give 'abcde without a closing quote
                            // and bShorten true, while "abc" gives 'abc' and bShorten false.
                            stValue = (string)value;
                            char cDelimiter = tc == TypeClass.String ? '\'' : '"';
                            if (stValue.Length > Options.Singleton.MonitoringStringLength && bShorten)
                                stValue = stValue.Substring(0, Options.Singleton.MonitoringStringLength);
                            else
                                bShorten = false;
                            stValue = cDelimiter + stValue;
                            if (!bShorten)
                                stValue = stValue + cDelimiter;
                            return stValue;
                        }
                    default:
                        {
                            // For an NWLConstantOnlineValue the value is also stored as a uint for
                            // bool and for integer types of 32 bits or less; negative values wrap,
                            // so int -1 becomes 4294967295. Other types mark it invalid with value
                            // 0.
                            stValue = converter.GetLiteralText(value, tc);
                            if (inwlOnlineValue != null)
                            {
                                NWLConstantOnlineValue noc = inwlOnlineValue as NWLConstantOnlineValue;
                                if (noc != null)
                                {
                                    noc.Valid = true;
                                    if (value is bool)
                                        noc.Value = (uint)(((bool)value) ? 1 : 0);
                                    else if (value is int)
                                        noc.Value = (uint)(((int)value));
                                    else if (value is Int16)
                                        noc.Value = (uint)(((Int16)value));
                                    else if (value is SByte)
                                        noc.Value = (uint)(((SByte)value));
                                    else if (value is UInt32)
                                        noc.Value = ((UInt32)value);
                                    else if (value is UInt16)
                                        noc.Value = (uint)(((UInt16)value));
                                    else if (value is byte)
                                        noc.Value = (uint)(((byte)value));
                                    else
                                    {
                                        noc.Value = 0;
                                        noc.Valid = false;
                                    }
                                }
                            }
                            bShorten = false;
                            return stValue;
                        }
                    case TypeClass.Enum:
                        {
                            // When the value's text parses as a decimal and the converter supports
                            // enums, the converter's enum literal is shown; a literal longer than
                            // MonitoringStringLength + 3 is replaced by the raw text and bShorten
                            // set.
                            stValue = value.ToString();
                            bShorten = false;
                            IConverterToIEC4 converter4 = converter as IConverterToIEC4;
                            decimal deci;
                            if (converter4 != null && type.BaseType != null && Decimal.TryParse(stValue, out deci)) //indicates default literal
                            {
                                stValue = converter4.GetLiteralTextForEnum(value, type.BaseType.Class);
                                if (stValue.Length > Options.Singleton.MonitoringStringLength + 3)
                                {
                                    stValue = value.ToString();
                                    bShorten = true;
                                }
                            }
                            else
                            {
                                // Otherwise only the part after the last dot is kept
                                // ("E_COLOR.RED" gives "RED"), cut to MonitoringStringLength with
                                // bShorten set.
                                int dot = stValue.LastIndexOf('.');
                                if (dot >= 0)
                                    stValue = stValue.Substring(dot + 1);
                                if (stValue.Length > Options.Singleton.MonitoringStringLength)
                                {
                                    stValue = stValue.Substring(0, Options.Singleton.MonitoringStringLength);
                                    bShorten = true;
                                }
                            }
                            return stValue;
                        }
                }
            }
            catch
            {
                // Any formatting error shows the literal text "Exception" and reports nothing
                // shortened.
                bShorten = false;
                return "Exception";
            }
        }

        public static bool IsHidden(IVariable variable)
        {
            // A null variable counts as hidden.
            if (variable == null)
                return true;

            return variable.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE);
        }

        internal static string GetVariableType(IVariable ivar)
        {
            // For a type text starting with "PARAMS" in any case and containing ')', the text from
            // five characters after the last ')' is returned. Example: with the last ')' at index
            // 8 of a 16-character text, characters 13 to 15 remain. When that start would lie past
            // the end, the full text stays.
            string sVariableType = ivar.Type.ToString();
            try
            {
                if (sVariableType.StartsWith("PARAMS", StringComparison.InvariantCultureIgnoreCase)
                    && sVariableType.LastIndexOf(")") > 0)
                {
                    if (sVariableType.LastIndexOf(")") + 5 <= sVariableType.Length)
                    {
                        sVariableType = sVariableType.Substring(sVariableType.LastIndexOf(")") + 5);
                    }
                    else
                    {
                        sVariableType = ivar.Type.ToString();
                    }
                }
            }
            catch (Exception)
            {
                sVariableType = ivar.Type.ToString();
            }
            return sVariableType;
        }

        internal static LDictionary<string, LList<string>> ConversionOperators
        {
            get
            {
                // Built once on first access from the scanner's conversion operator names,
                // lower-cased and split at "_to_". Each source maps to all its targets:
                // "int_to_real" and "int_to_dint" give int mapped to [real, dint]. Names that do
                // not split into exactly two parts are skipped.
                if (s_ConversionOperators == null)
                {
                    s_ConversionOperators = new LDictionary<string, LList<string>>();
                    IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);
                    foreach (string conversionOP in scanner.GetConversionOperators())
                    {
                        string[] afrom_to = conversionOP.ToLowerInvariant().Split(new string[] { "_to_" }, StringSplitOptions.None);
                        if (afrom_to.Length == 2)
                        {
                            LList<string> values = null;
                            if (!s_ConversionOperators.TryGetValue(afrom_to[0], out values))
                            {
                                values = new LList<string>();
                                s_ConversionOperators.Add(afrom_to[0], values);
                            }
                            values.Add(afrom_to[1]);
                        }
                    }
                }
                return s_ConversionOperators;
            }
        }

        internal static IOnlineVarRef GetOnlineVarRef(IVarRef varRef)
        {
            // Any exception from CreateWatch gives null.
            IOnlineVarRef onlineWatch = null;

            try
            {
                onlineWatch = APEnvironment.OnlineMgr.CreateWatch(varRef);
            }
            catch
            {
                // ignore it
            }

            return onlineWatch;
        }

        internal static IVarRef GetVarRef(OnlineState onlineState, string stExpression, long lPosition, int nProjectHandle, Guid objGuid, bool bUnflow = false)
        {
            // Returns null for an empty expression or an online state without an instance path.
            if (string.IsNullOrEmpty(stExpression))
            {
                return null;
            }

            if (onlineState.InstancePath == null)
            {
                return null;
            }

            // Get a absolute reference (with valid address info).
            IVarRef varRef = null;
            try
            {
                IOnlineApplication12 app = APEnvironment.OnlineMgr.GetApplication(onlineState.OnlineApplication) as IOnlineApplication12;
                // With flow control enabled on the online application and bUnflow false, a flow
                // reference at lPosition is requested; otherwise an instance-path reference. Only
                // references that pass IsValidVarRef are returned here.
                if (app != null && app.FlowControlEnabled && !bUnflow)
                {
                    varRef = APEnvironment.LanguageModelMgr.GetFlowVarReference(stExpression, onlineState.InstancePath, lPosition);
                }
                else
                {
                    varRef = APEnvironment.LanguageModelMgr.GetVarReference(onlineState.OnlineApplication, onlineState.InstancePath, stExpression, nProjectHandle, objGuid);
                }

                if (!IsValidVarRef(varRef))
                {
                    varRef = null;
                }
                
                if (varRef != null) // valid adress
                {
                    return varRef;
                }

                // If not found with instance path go on ...
                varRef = APEnvironment.LanguageModelMgr.GetVarReference(onlineState.OnlineApplication, stExpression);

                // This second attempt looks the expression up by name alone in the online
                // application. An exception anywhere ends the search and returns whatever varRef
                // holds at that moment.
                if (!IsValidVarRef(varRef))
                {
                    varRef = null;
                }
            }
            catch
            {
                // We ignore this exception because a "Alias" without PI will throw one.
            }

            // We return this reference with PI.
            return varRef;
        }

        static internal bool IsValidVarRef(IVarRef varRef)
        {
            // Requires a non-null reference that is not hidden and has address info.
            if (varRef == null)
                return false;

            // referenced variable has to be complete visible, i.e. instance has to be online-visible!
            if (varRef.GetFlag(VarRefFlag.VAR_REF_HIDDEN))
            {
                return false;
            }

            if (varRef.AddressInfo == null)
            {
                return false;
            }

            // For absolute addresses, neither Area nor Offset may be -1; other kinds of address
            // info pass without further checks.
            IAbsoluteAddressInfo addrInfo = varRef.AddressInfo as IAbsoluteAddressInfo;
            if (addrInfo != null)
            {
                if (addrInfo.Area == -1 || addrInfo.Offset == -1)
                {
                    return false;
                }
            }

            return true;
        }

        internal static void WaitForCondition(Func<bool> condition, int timeout)
        {
            // Pending messages are processed first, and the method returns at once if condition
            // already holds. condition is called repeatedly, so it should be cheap.
            Application.DoEvents();
            if (condition()) return;
            bool bHaveToWait = true;
            // A Windows Forms timer with an interval of timeout milliseconds ends the wait; its
            // Tick arrives as a message, so this must run on a thread with a message loop, and
            // timeout must be at least 1. TimeoutException is thrown if condition is still false
            // after the wait.
            using (Timer timer = new Timer())
            {
                timer.Interval = timeout;
                timer.Tick += (c, e) => { timer.Stop(); bHaveToWait = false; };
                timer.Start();
                while (bHaveToWait && !condition())
                {
                    WaitMessage();
                    Application.DoEvents();
                }
            }
            if (!condition())
                throw new TimeoutException();
        }

        internal static string DetermineInsertiontextForItem(IInputAssistantItem2 item)
        {
            // Prefixes are added only for a GVL item flagged to use its GVL prefix, giving
            // Namespace.GVLPrefix.Name, or GVLPrefix.Name without a namespace; a namespace alone
            // is never prepended. Example: namespace "Lib", prefix "GVL" and name "x" give
            // "Lib.GVL.x".
            string stInsertiontext = item.Name;

            string stNamespace = null;
            bool bUseGVLPrefix = false;

            IInputAssistantItem5 item5 = item as IInputAssistantItem5;
            if (item5 != null)
            {
                if (!string.IsNullOrEmpty(item5.Namespace))
                {
                    stNamespace = item5.Namespace;
                }
                //GVL prefix only on full namespaces
                if (item5.GetFlag(ItemFlags.IF_IS_GVL) && item5.GetFlag(ItemFlags.IF_USE_GVL_PREFIX))
                {
                    bUseGVLPrefix = true;
                    if (!string.IsNullOrEmpty(stNamespace))
                    {
                        stNamespace = stNamespace + "." + item5.GVLPrefix;
                    }
                    else
                    {
                        stNamespace = item5.GVLPrefix;
                    }
                }
            }

            if (bUseGVLPrefix && !string.IsNullOrEmpty(stNamespace))
            {
                stInsertiontext = stNamespace + "." + stInsertiontext;
            }
            return stInsertiontext;
        }

        public static int GetDefaultNumber(IVariable ivar)
        {
            // A parsable minimal_number wins; otherwise default_number when present, otherwise 1.
            // int.TryParse writes 0 on failure, so an unparsable minimal_number without
            // default_number gives 0, as does an unparsable default_number.
            int nRes = 1;

            if (!ivar.HasAttribute(ST_MINIMAL_NUMBER) || !int.TryParse(ivar.GetAttributeValue(ST_MINIMAL_NUMBER), out nRes))
            {
                if (ivar.HasAttribute(ST_DEFAULT_NUMBER))
                {
                    int.TryParse(ivar.GetAttributeValue(ST_DEFAULT_NUMBER), out nRes);
                }
            }

            return nRes;
        }


        /// <summary>
        /// Gets the parametername of the ivar. If the parameter has the name of a function box, blanks are used
        /// </summary>
        /// <param name="ibtb">Box to add</param>
        /// <param name="ivar">A parameter already present in an existing Box</param>
        /// <param name="opCallType">Operator CallType</param>
        /// <returns>Returns the name</returns>
        internal static string GetParameterName(IBoxTreeBox ibtb, IVariable2 ivar, Operator opCallType)
        {
            // Only for function calls is a parameter named like the box type, compared
            // upper-cased, shown as three blanks: a function MYFUNC with an input named MyFunc
            // gets the blanks. Other call types keep OrgName.
            string stParameterName = ivar.OrgName;
            if (ivar.OrgName.ToUpperInvariant() == ibtb.BoxType.ToUpperInvariant() && opCallType == Operator.FunctionCall)
            {
                stParameterName = "   ";
            }
            return stParameterName;
        }
        #endregion methods

    } 
    #endregion class Common
} // namespace PELTELOR.ElreVia.NWLEditor
