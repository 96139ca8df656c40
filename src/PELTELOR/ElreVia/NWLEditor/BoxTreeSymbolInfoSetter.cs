/*
 * Fills in the type, comment and address of each operand in a network's box trees, and rebuilds
 * the pin groups of every box it visits. It also provides two helpers: one removes dangling
 * branches from a network and one reorders its subnetworks along the branch flow.
 * BoxTreeSymbolInfoSetter is a visitor. VisitBox and VisitAssign work out a fallback type, store
 * it in the shared _stGuessType field just before calling SetOperandInfo or visiting a child, and
 * clear it right after. Change flags build up across all visits and are read afterwards through
 * AttributeChange and LayoutChangeRequired. DanglingBranchRemover does all its work in its
 * constructor. SubnetworkSorter builds an emptied clone of the network and appends the trees in
 * depth-first order of the branch destinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Compiler;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ObjectsObject;
using System.Reflection;
using PELTELOR.ElreVia.POUEditorAp;
using PELTELOR.ElreVia.POUImage;
using PELTELOR.ElreVia.Utilities.ScintillaLex;
using PELTELOR.ElreVia.NWLEditor;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Visitor that resolves operands against their declarations through the type provider and
    /// regroups box pins from the box signature. One instance builds up its change flags over every
    /// tree it visits; only the constructor resets them.
    /// </summary>
    class BoxTreeSymbolInfoSetter : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
    {
        #region [attributes]


        /// <summary>
        /// Signature of the edited object; its ObjectGuid scopes the type provider, the precompile
        /// scope and the signature lookups. GetBoxSignature reads it without a null check, so a
        /// caller that passes a precompile context is expected to pass a signature as well.
        /// </summary>
        private ISignature _isign;
        private IPreCompileContext _precom;
        /// <summary>
        /// Created only when both a precompile context and a signature are given, otherwise null;
        /// the "as" cast also leaves it null if the created scope lacks that interface.
        /// </summary>
        private IPrecompileScope5 _prescope;
        private static string[] stDelimiters;

        /// <summary>
        /// Fallback type for the next operand to be resolved, used for "???" placeholders and for
        /// declarations that have no type. Callers set it just before a call and reset it to null
        /// just after, so a guess does not reach an unrelated operand.
        /// </summary>
        private string _stGuessType;
        /// <summary>
        /// Raised with |= while operands are resolved and never cleared after construction, so it
        /// reports whether any operand since construction got a new comment, address or type.
        /// </summary>
        private bool _bAttributeChanged;
        private bool _bTypeChanged;
        /// <summary>
        /// Also cumulative; it reports that comment or address lengths changed, or that an operand
        /// flipped between BOOL and non-BOOL in LD mode.
        /// </summary>
        private bool _bSizeChanged;
        /// <summary>
        /// Selects the faded POU image or the gray operator icons in GetBoxImage.
        /// </summary>
        private bool _bOutCommented;
        private int _nProjectHandle;
        private Guid _objGuid;
        /// <summary>
        /// In LD mode an unresolved operand loses its type, and a BOOL/non-BOOL switch counts as a
        /// size change.
        /// </summary>
        private NWLDisplayMode _dm;
        private bool _bIsExcludedFromBuild;
        private INWLTypeProvider _typeProvider = null;

        /// <summary>
        /// Pin groups keyed by box Id. VisitBox replaces the entry of each box it visits, and the
        /// dictionary is created lazily if the constructor got null.
        /// </summary>
        private Utilities.LDictionary<long, BoxPinGroups> _pinGroupsOfObject;
        public Utilities.LDictionary<long, BoxPinGroups> PinGroupsOfObject { get { return _pinGroupsOfObject; } }

        private IAdapter _adapter;

        /// <summary>
        /// Handler attached to StateToggled of each NamedPinGroup that VisitBox creates; it is read
        /// only when a group is created.
        /// </summary>
        private event EventHandler<BoxPinGroupEventArgs> _ehBoxPinGroupStateToggled;

        #endregion [attributes]


        #region [constructors&destructor]

        /// <summary>
        /// konstruktor des Boxvisitors
        /// </summary>
        public BoxTreeSymbolInfoSetter(
            int nProjectHandle,
            Guid objGuid,
            IAdapter adapter,
            ISignature isign,
            IPreCompileContext precom,
            NWLDisplayMode dm,
            bool bIsExcludedFromBuild,
            Utilities.LDictionary<long, BoxPinGroups> pinGroupsOfObject)
        {
            // Static, so it is filled once on first construction and shared by all instances.
            if (stDelimiters == null)
            {
                stDelimiters = new string[1];
                stDelimiters[0] = "\r\n";
            }
            _isign = isign;
            _precom = precom;
            if (_precom != null && isign != null) {
                _prescope = precom.CreatePrecompileScope(isign.ObjectGuid) as IPrecompileScope5;
            }
            _bAttributeChanged = false; //false
            _bTypeChanged = false;
            _bSizeChanged = false;

            _nProjectHandle = nProjectHandle;
            _objGuid = objGuid;
            _dm = dm;
            _bIsExcludedFromBuild = bIsExcludedFromBuild;
            // A type provider is always created, but it is initialized for the object only when a
            // signature is present.
            _typeProvider = APEnvironment.CreateTypeProvider();

            if(isign != null)
            {
                _typeProvider.Initialize(nProjectHandle, isign.ObjectGuid);
            }

            _pinGroupsOfObject = pinGroupsOfObject;
            _adapter = adapter;
        }

        #endregion [constructors&destructor]

        /// <summary>
        /// Only stores the handler. It reaches groups created by later VisitBox calls, so call this
        /// before visiting; groups that already exist keep the handler they were given.
        /// </summary>
        public void TogglePinGroupState(EventHandler<BoxPinGroupEventArgs> ehBoxPinGroupStateToggled)
        {
            _ehBoxPinGroupStateToggled = ehBoxPinGroupStateToggled;
        }

        #region IBoxTreeVisitor-Interface
        #region [properties]

        public bool OutCommented
        {
            get { return _bOutCommented; }
            set { _bOutCommented = value; }
        }
        #endregion [properties]

        #region [methods]
        /// <summary>
        /// Setzen der Information an einem Operanden aus der Declaration
        /// </summary>
        /// <param name="iop">besagter Operand</param>
        public void SetOperandInfo(IOperand iop)
        {
            // Resolution order: a SAFEBOOL literal, then a "???" placeholder with a guess, then
            // the first declaration from the type provider, then the guess for a declaration
            // without a type. The original comment and address are kept in locals so the change
            // flags can compare against them.
            if (iop == null) return;

            // When the operand offers IOperand5, its TheSymbolComment/TheAddress are read and
            // written instead of SymbolComment/Address; both paths mirror each other throughout.
            IOperand5 op5 = iop as IOperand5;

            string stSymbolComment = op5 != null ? op5.TheSymbolComment : iop.SymbolComment;
            string stAddress = op5 != null ? op5.TheAddress : iop.Address;

            if (iop.OperandExpr != null)
            {
                // Trimming lets the literal comparisons below also match operands entered with
                // surrounding spaces, such as " ??? ".
                iop.OperandExpr = iop.OperandExpr.Trim();
            }
            // Clearing before the lookup means an operand that no longer resolves does not keep a
            // stale comment or address.
            if (op5 != null)
            {
                op5.TheSymbolComment = "";
                op5.TheAddress = "";
            }
            else
            {
                iop.SymbolComment = "";
                iop.Address = "";
            }

            // These early returns skip the change-flag updates at the end, so clearing the comment
            // or address of a literal or placeholder raises no flag.
            if (iop.OperandExpr == "SAFEBOOL#TRUE" || iop.OperandExpr == "SAFEBOOL#FALSE")
            {
                iop.Type = SafetyTypes.stSAFEBOOL;
                return;
            }

            // A "???" placeholder takes the caller's guess, for example the declared type of the
            // box input it is wired to.
            if (iop.OperandExpr == "???" && _stGuessType != null)
            {
                iop.Type = _stGuessType;
                return;
            }

            if(_typeProvider != null)
            {
                string stType;
                bool iTypeChanged = false;

                // Only the first returned declaration is used, and only when it has a type.
                IIdentifierInfo[] ms = _typeProvider.GetOperandDeclarationInfo(iop);                
                if (ms != null && ms.Length >= 1 && ms[0] != null && ms[0].Type != null)
                {
                    stType = ms[0].Type.ToString();
                    string stNewComment = ms[0].Comment;
                    string stNewAddress = ms[0].Variable != null && ms[0].Variable.Address != null ? ms[0].Variable.Address.ToString() : String.Empty;


                    // Only in LD display mode, a switch between BOOL and a non-BOOL type
                    // counts as a size change, because the operand is drawn differently.
                    if (iop.Type != stType && _dm == NWLDisplayMode.LD)
                    {
                        // Example in LD mode: "INT" to "BOOL" sets iTypeChanged, while "INT" to
                        // "DINT" does not, because only the BOOL state changes how the operand is
                        // drawn.
                        if ((iop.Type == "BOOL" && stType != "BOOL") || (iop.Type != "BOOL" && stType == "BOOL"))
                            iTypeChanged = true;
                    }

                    iop.Type = stType;
                    _bTypeChanged = true;

                    if (op5 != null)
                    {
                        op5.TheSymbolComment = stNewComment;
                        op5.TheAddress = stNewAddress;
                    }
                    else
                    {
                        iop.SymbolComment = stNewComment;
                        iop.Address = stNewAddress;
                    }

                    // _bTypeChanged has just been set, so this raises the attribute flag whenever
                    // a declaration with a type is found, even if nothing visible changed.
                    _bAttributeChanged |= (stNewAddress != stAddress || stNewComment != stSymbolComment) || _bTypeChanged;

                    // The size flag is raised when the length of the address or comment changed
                    // or the BOOL state flipped.
                    _bSizeChanged |= ((stNewAddress.Length != (stAddress ?? "").Length || stNewComment.Length != (stSymbolComment ?? "").Length))
                        || iTypeChanged;

                    return;
                }
                else
                {
                    // With no declaration, LD clears the type so that no outdated
                    // type is shown.
                    if(_dm == NWLDisplayMode.LD)
                    {
                        iop.Type = null;
                    }

                    // A boolean operand makes BOOL the guess and overrides the caller's guess. The
                    // value stays in _stGuessType until the caller resets it.
                    if (iop is IOperand2 && (iop as IOperand2).Boolean)
                    {
                        _stGuessType = "BOOL";
                    }
                    // A declaration was found but its type is unresolved, so the guess is used.
                    // With no declaration at all (null or empty result), the code falls through
                    // and keeps the current type, or the null type set in LD mode.
                    if (ms != null && ms.Length != 0 && ms[0] != null && ms[0].Type == null)
                    {
                        if (_stGuessType != null)
                        {
                            iop.Type = _stGuessType;
                            return;
                        }
                    }
                }
            }

            // Both values were cleared above and not refilled on this path, so this compares the
            // cleared values with the originals.
            _bAttributeChanged |= (op5 != null ? op5.TheAddress : iop.Address) != stAddress || (op5 != null ? op5.TheSymbolComment : iop.SymbolComment) != stSymbolComment;
        }


        #region IBoxTreeVisitor-Members

        /// <summary>
        /// A leaf operand uses whatever guess the enclosing visit has set.
        /// </summary>
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            SetOperandInfo(ibto.Operand);
        }

        /// <summary>
        /// Order: rebuild the pin groups and parameter types from the signature, resolve the
        /// outputs with the output types as guesses, mark the outputs as lvalues, resolve the
        /// instance with the box type as guess, visit the inputs with the input types as guesses,
        /// and then set Ordinary.
        /// </summary>
        public void VisitBox(IBoxTreeBox ibtb)
        {	       
            IBoxTree[] its = ibtb.InputItemList;
            IOperand[] ios = ibtb.Outputs.List;

            ISignature2 sig = null;

            // Captured before any operand is touched, so later changes to the instance expression
            // do not affect this decision.
            bool hasInstance = ibtb.Instance != null && ibtb.Instance.OperandExpr != null;

            Common.GetEnByPropertyOrParam(ibtb);

            PrimaryPinGroup pg = null; ;
            BoxPinGroups bpgs = null;
            if (_pinGroupsOfObject == null)
            {
                _pinGroupsOfObject = new LDictionary<long, BoxPinGroups>();
            }

            // Any previous entry for this box is dropped, so the groups are rebuilt from scratch
            // on every visit and the entry added at the end does not collide with an old key.
            _pinGroupsOfObject.Remove(ibtb.Id);

            // The main group starts with the box's pins; named groups below take pins moved out of
            // it.
            pg = Common.CreateMainPinGroup(ibtb);

            bpgs = new BoxPinGroups(pg);

            // Without a precompile context there is no signature lookup and no icon, and the box
            // keeps only its main pin group.
            if (_precom != null)
            {

                // Die Signatur des Blockes laden:
                sig = GetBoxSignature(ibtb.BoxType);

                if (sig != null)
                {
                    
                    IVariable2[] vars = APEnvironment.LanguageModelMgr.GetAllVariables(sig, _precom.ApplicationGuid);
                    // Removes duplicate variables as judged by VariableComparer, so each pin is
                    // grouped and typed once.
                    vars = vars.Distinct(new VariableComparer()).ToArray();

                    //save group state
                    Utilities.LList<string> lstRemovedGroup = new Utilities.LList<string>(PinGroupStateOption.GetAllPinGroupsOfBox(_objGuid, ibtb.Id)); // Initally all existing
                    
                    for (var iVar = 0; iVar < vars.Length; iVar++)
                    {
                        var ivar = vars[iVar];

                        // Variables that are not parameters on this particular box are skipped for
                        // both grouping and typing.
                        if (!ibtb.InputParams.Names.Contains(ivar.OrgName) && !ibtb.OutputParams.Names.Contains(ivar.OrgName))
                            continue;

                        // The input typing further down sits inside this branch, so only inputs
                        // with a "pingroup" attribute get their types set in this loop.
                        if (ivar.HasAttribute("pingroup"))
                        {
                            int iRepetitionCount = 1;

                            bool isIecFcRepeatablePin = false;
                            // Repeatable IEC pins apply only to boxes the adapter recognizes and
                            // to function blocks or IEC functions.
                            if (_adapter != null && _adapter.IsIBoxTreeBox8(ibtb))
                            {
                                if (sig.POUType == Operator.FunctionBlock || sig.POUType == Operator.IecFunction)
                                {
                                    if (ivar.HasFlag(VarFlag.IecRepeatable))
                                    {
                                        isIecFcRepeatablePin = true ;
                                        iRepetitionCount = Common.GetDefaultNumber(ivar);
                                        // Example: the default number is 2 but the box carries
                                        // three inputs named IN (compared case-insensitively), so
                                        // the loop runs three times to match the pins really
                                        // present.
                                        int iCountRealDefined = ibtb.InputParams.Names.Count(p => p.Equals(ivar.OrgName, StringComparison.InvariantCultureIgnoreCase));
                                        if(iCountRealDefined != iRepetitionCount)
                                        {
                                            // display the really defined pin count if iec fc input resize is triggered but not confirmed
                                            iRepetitionCount = iCountRealDefined;
                                        }
                                    }
                                }
                            }

                            // Each iteration handles the same variable again; for a repeatable
                            // pin, every pass takes one of the equally named pins.
                            for (int iRepeat = 0; iRepeat < iRepetitionCount; iRepeat++)
                            {
                                string stPinGroup = ivar.GetAttributeValue("pingroup");
                                bool isInputPin = ivar.GetFlag(VarFlag.Input) || ivar.GetFlag(VarFlag.InOut);
                                bool isOutputPin = ivar.GetFlag(VarFlag.Output);

                                // The name is struck off even when it is blank, before the
                                // validity check below.
                                lstRemovedGroup.Remove(stPinGroup); // group is still there, remove its name from the "to remove" list                               

                                // A blank group name, or a variable that is neither input nor
                                // output, adds no group.
                                if (!string.IsNullOrWhiteSpace(stPinGroup) && (isInputPin | isOutputPin))
                                {
                                    // Variables that share a group name end up in the same
                                    // NamedPinGroup of this box.
                                    NamedPinGroup np = bpgs.GetPinGroup(stPinGroup);
                                    if (np == null)
                                    {                                       
                                        np = new NamedPinGroup(stPinGroup, ibtb.Id);
                                        bpgs.AddPinGroup(np);
                                        if (np != null)
                                        {                                           
                                            // The expanded or collapsed state is restored from the
                                            // stored option, keyed by object, box Id and group
                                            // name.
                                            bool isExpanded = PinGroupStateOption.GetExpanded(_objGuid, ibtb.Id, stPinGroup);
                                            np.SetState(isExpanded ? GroupState.Expanded : GroupState.Collapsed);
                                        }
                                        np.StateToggled += _ehBoxPinGroupStateToggled;
                                    }

                                    string stPinName = ivar.OrgName;
                                    // A pin already in the main group is moved into the named
                                    // group; otherwise a new input pin (for Input or InOut) or
                                    // output pin is created there.
                                    AbstractPin op = pg.GetPin(stPinName);
                                    if (op != null)
                                    {
                                        pg.Move(op, np, !isIecFcRepeatablePin);
                                    }
                                    else
                                    {
                                        if (isInputPin)
                                        {
                                            op = new InputPin(stPinName);
                                        }
                                        else
                                        {
                                            op = new OutputPin(stPinName);
                                        }

                                        np.AddPin(op);
                                    }
                                }

                                // Set Types of existing Parameters
                                if (ivar.GetFlag(VarFlag.Input) || ivar.GetFlag(VarFlag.InOut))
                                {
                                    string stVarTypeForNwl = Common.GetVariableType(ivar);
                                    if (ivar.GetFlag(VarFlag.InOut))
                                    {
                                        // InOut parameters are marked as references; for example,
                                        // "INT" becomes "INT[REF]".
                                        stVarTypeForNwl += "[REF]";
                                    }


                                    // Der Block hat diese Variable gesetzt:
                                    ibtb.InputParams.SetType(ivar.OrgName, stVarTypeForNwl);
                                    // The pin object gets the same type, so the grouped display
                                    // matches the parameter list.
                                    AbstractPin op2 = bpgs.FindPinByName(ivar.OrgName);
                                    if (op2 != null) op2.Type = stVarTypeForNwl;
                                }
                            }
                        }
                    }

                    // removed groups are sored in removedGroups list; delete from option
                    foreach (string stRemove in lstRemovedGroup)
                    {
                        // Drops the stored state of groups that the signature no longer declares.
                        PinGroupStateOption.RemovePinGroupOfBox(_objGuid, ibtb.Id, stRemove);
                    }

                    // set output type
                    for (var iVar = 0; iVar < vars.Length; iVar++)
                    {
                        // This loop types every output variable of the signature, whether or not
                        // it has a "pingroup" attribute.
                        if (vars[iVar].GetFlag(VarFlag.Output))
                        {
                            var ivar = vars[iVar];
                            // Der Block hat diese Variable gesetzt:
                            ibtb.OutputParams.SetType(ivar.OrgName, ivar.Type.ToString());
                            AbstractPin op2 = bpgs.FindPinByName(ivar.OrgName);
                            if (op2 != null) op2.Type = ivar.Type.ToString(); // Added for the DefPragma's
                        }
                    }


                }

                // Runs even when no signature was found; GetBoxImage then falls back to the
                // operator icons.
                if (Options.Singleton.ShowBoxIcon)
                {
                    GetBoxImage(ibtb, sig);
                }
            }
            // Stored even without a precompile context, in which case it holds only the main
            // group.
            _pinGroupsOfObject.Add(ibtb.Id, bpgs);

            
            if (sig != null)
            {
                // Output i is guessed from OutputParams.Types[i]; outputs beyond the end of that
                // list get no guess. The guess is reset after each output.
                string[] types = ibtb.OutputParams.Types;
                for (int i = 0; i < ios.Length; i++)
                {
                    if(types.Length > i)
                    {
                        _stGuessType = types[i];
                    }
                    else
                    {
                        _stGuessType = null;
                    }

                    SetOperandInfo(ios[i]);

                    _stGuessType = null;                    
                }
            }
            else
            {
                // Without a signature the guess is left as the caller set it; for a box on an
                // assignment's right side, this is the assignment target's type.
                for (int i = 0; i < ios.Length; i++)
                {
                    SetOperandInfo(ios[i]);
                }
            }
            for (int i = 0; i < ios.Length; i++)
            {
                // Box outputs are written by the box, so each one is flagged as an lvalue.
                if (ios[i] is IOperand2)
                {
                    (ios[i] as IOperand2).IsLValue = true;
                }
            }
            if (hasInstance)
            {
                // A "???" instance takes the box type itself as its type, for example the name of
                // the function block.
                _stGuessType = ibtb.BoxType;

                SetOperandInfo(ibtb.Instance);
            }

            // Reset so the instance guess does not reach the first input.
            _stGuessType = null;
            string[] types1 = ibtb.InputParams.Types;
            // Input i is guessed from InputParams.Types[i], which the loop above may have just
            // set, including the "[REF]" suffix. Nested subtrees run the same logic recursively
            // and reset the guess on their way.
            for (int i = 0; i < its.Length; i++)
            {
                if (types1.Length > i)
                {
                    _stGuessType = types1[i];
                }
                its[i].Visit(this);

                _stGuessType = null;

            }
            bool wired = false;
            if (_typeProvider != null) {
                wired = _typeProvider.Wired(ibtb, (NWLObject.NWLDisplayMode)_dm, TypeHandlingMode.PropertyOnly, true, null);
            }

            // AND and OR boxes that the type provider reports as wired are marked not ordinary;
            // every other box is marked ordinary. The box is assumed to support IBoxTreeBox4.
            string stUpperBoxType = ibtb.BoxType.ToUpperInvariant().Trim();
            if (wired && (stUpperBoxType == "AND" || stUpperBoxType == "OR"))
            {
                (ibtb as IBoxTreeBox4).Ordinary = false;
            }
            else
            {
                (ibtb as IBoxTreeBox4).Ordinary = true;
            }

        }
        #endregion [methods]

        #endregion IBoxTreeVisitor-Interface

        /// <summary>
        /// Picks a guess for the assignment target, resolves all targets with it, and then visits
        /// the right side with the target's resolved type as its guess.
        /// </summary>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            IOperand[] ios = ibta.Outputs.List;

            if (ios.Length > 0 && ios[0] != null)
            {
                // A "???" target that is already BOOL keeps BOOL as its guess.
                if (ios[0].OperandExpr == "???" && ios[0].Type == "BOOL")
                {
                    _stGuessType = "BOOL";
                }
                else
                {
                    // A "???" target with a leftover non-BOOL type is cleared so it can be worked
                    // out again.
                    if (!String.IsNullOrEmpty(ios[0].Type) && (ios[0].OperandExpr == "???" && ios[0].Type != "BOOL"))
                    {
                        ios[0].Type = String.Empty;
                    }

                    // By operator precedence this is true for any box, or for an operand that
                    // already has a type; an operand right side only gets the BOOL default below.
                    if (ibta.RValue is IBoxTreeBox || ibta.RValue is IBoxTreeOperand && !String.IsNullOrEmpty((ibta.RValue as IBoxTreeOperand).Operand.Type))
                    {
                        // Hack, since we currently cannot get types of a box.
                        IBoxTreeBox ibb = ibta.RValue as IBoxTreeBox;

                        if(ibb != null && _precom != null)
                        {
                            if(GetBoxSignature(ibb.BoxType) != null)
                            {
                                // Finds the first empty output slot of the box, the slot the
                                // assignment hangs on. Example: outputs [Q1, null] give index 1,
                                // and the guess is OutputParams.Types[1].
                                int iAppendIndex = -1;
                                for (int i = 0; i < ibb.Outputs.List.Length; i++)
                                {
                                    if(ibb.Outputs.List[i] == null)
                                    {
                                        iAppendIndex = i;
                                        break;
                                    }
                                }

                                if (iAppendIndex != -1 && ibb.OutputParams.Types.Length > iAppendIndex)
                                {
                                    _stGuessType = ibb.OutputParams.Types[iAppendIndex];
                                }
                            }
                            else
                            {
                                // Boxes without a signature, such as built-in operators, use the
                                // last entry of the second list from Common.GetBoxTypes as the
                                // guess.
                                string[] s;
                                string[] s2;
                                Common.GetBoxTypes(ibb, Guid.Empty, out s, out s2);

                                if (s2.Length != 0)
                                {
                                    _stGuessType = s2[s2.Length - 1];
                                }
                            }
                        }
                        
                        // Falls back to BOOL when nothing more specific was found.
                        if(_stGuessType == null)
                        {
                            _stGuessType = "BOOL";
                        }

                        
                    }
                }
            }

            // Every target gets the same guess and is flagged as an lvalue.
            for (int i = 0; i < ios.Length; i++)
            {
                SetOperandInfo(ios[i]);

                if (ios[i] is IOperand2)
                {
                    (ios[i] as IOperand2).IsLValue = true;
                }
            }

            if (ios.Length > 0 && ios[0] != null)
            {
                // The right side inherits the target's resolved type, so a "???" operand there
                // takes that type.
                _stGuessType = ios[0].Type;
            }

            ibta.RValue.Visit(this);
            
            _stGuessType = null;
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // Only the demux input carries operands to resolve.
            if (ibtdm.Input != null) ibtdm.Input.Visit(this);
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        public void Visit(IBoxTreeTerminator ibtt)
        {
        }

        /// <summary>
        /// Parallel branches are visited first, then the shared input, all with the guess that was
        /// active on entry.
        /// </summary>
        public void Visit(IBoxTreeParallel ibtp)
        {
            foreach (IBoxTree it in ibtp.Trees)
            {
                it.Visit(this);
            }
            if (ibtp.Input != null) ibtp.Input.Visit(this);
        }

        #endregion IBoxTreeVisitor-Interface

        #region [privatemethods]
        /// <summary>
        /// Gibt die Signatur, einer Boxen zurueck
        /// </summary>
        /// <param name="stBoxType">(Non upper case) Boxname</param>
        /// <returns></returns>
        private ISignature2 GetBoxSignature(string stBoxType)
        {
            // Names that Common.GetOperator recognizes as built-in operators get no signature, so
            // they get no named pin groups or signature types and use the operator icons.
            if (Common.GetOperator(stBoxType) != Operator.empty) return null;

            ISignature2 isig = null;

            // Search for a function block first
            Operator findOperator;
            Operator operatorAmbiguous;
            Instance instance;

            isig = Common.FindSignatureByBoxName(_nProjectHandle, _isign.ObjectGuid, stBoxType, out findOperator, out operatorAmbiguous, out instance, false, false);
            // The second search passes true as its last argument and runs only for objects
            // excluded from build.
            if (isig == null && Common.GetOperator(stBoxType) == Operator.empty && _bIsExcludedFromBuild)
            {
                // Search for a function block, in case is excluded-from-build (library managed object)
                isig = Common.FindSignatureByBoxName(_nProjectHandle, _isign.ObjectGuid, stBoxType, out findOperator, out operatorAmbiguous, out instance, false, true);
            }

            return isig;
        }

        private void GetBoxImage(IBoxTreeBox ibtb, ISignature signature)
        {
            // Stays -1 when the signature comes from a library that cannot be resolved to a
            // project, which leads to the fallback icons below.
            int iSignatureProjectHandle = -1;
            Guid signatureGuid = Guid.Empty;

            if (signature != null)
            {
                // A signature without a library path belongs to the primary project.
                if (String.IsNullOrEmpty(signature.LibraryPath))
                {
                    iSignatureProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                }
                else
                {
                    IProject project = LibManHelper.GetProjectByLibraryId(signature.LibraryPath);

                    if (project != null)
                    {
                        iSignatureProjectHandle = project.Handle;
                    }
                }

                signatureGuid = signature.ObjectGuid;
            }

            if (iSignatureProjectHandle >= 0 && signatureGuid != Guid.Empty && APEnvironment.ObjectMgr.ExistsObject(iSignatureProjectHandle, signatureGuid))
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(iSignatureProjectHandle, signatureGuid);
                System.Diagnostics.Debug.Assert(mo != null);

                IPOUImageProperty2 prop = mo.GetProperty(Common.GUID_POUIMAGEPROPERTY) as IPOUImageProperty2;

                // If the object has no image property or no rendered image, the box image is left
                // as it was rather than cleared.
                if (prop != null)
                {
                    if (prop.RenderedImage != null)
                    {
                        if (_bOutCommented)
                        {
                            (ibtb as IBoxTreeBox3).Image = prop.FadedImage;
                        }
                        else
                        {
                            (ibtb as IBoxTreeBox3).Image = prop.RenderedImage;
                        }
                    }
                }
            }
            else
            {
                Icon icon = null;

                // The operator name is matched case-insensitively after trimming; names not listed
                // leave icon null and clear the box image.
                switch (ibtb.BoxType.ToUpperInvariant().Trim())
                {
                    case "EQ":
                        icon = _bOutCommented ? Icons.OperatorEqGrayBig : Icons.OperatorEqBig;
                        break;
                    case "NE":
                        icon = _bOutCommented ? Icons.OperatorNeGrayBig : Icons.OperatorNeBig;
                        break;
                    case "LT":
                        icon = _bOutCommented ? Icons.OperatorLtGrayBig : Icons.OperatorLtBig;
                        break;
                    case "GT":
                        icon = _bOutCommented ? Icons.OperatorGtGrayBig : Icons.OperatorGtBig;
                        break;
                    case "LE":
                        icon = _bOutCommented ? Icons.OperatorLeGrayBig : Icons.OperatorLeBig;
                        break;
                    case "GE":
                        icon = _bOutCommented ? Icons.OperatorGeGrayBig : Icons.OperatorGeBig;
                        break;
                    case "AND":
                        icon = _bOutCommented ? Icons.OperatorAndGrayBig : Icons.OperatorAndBig;
                        break;
                    case "OR":
                        icon = _bOutCommented ? Icons.OperatorOrGrayBig : Icons.OperatorOrBig;
                        break;
                    case "XOR":
                        icon = _bOutCommented ? Icons.OperatorXorGrayBig : Icons.OperatorXorBig;
                        break;
                    case "ADD":
                        icon = _bOutCommented ? Icons.OperatorAddGrayBig : Icons.OperatorAddBig;
                        break;
                    case "SUB":
                        icon = _bOutCommented ? Icons.OperatorSubGrayBig : Icons.OperatorSubBig;
                        break;
                    case "MUL":
                        icon = _bOutCommented ? Icons.OperatorMulGrayBig : Icons.OperatorMulBig;
                        break;
                    case "DIV":
                        icon = _bOutCommented ? Icons.OperatorDivGrayBig : Icons.OperatorDivBig;
                        break;
                }

                if (icon != null)
                {
                    Bitmap bmp = icon.ToBitmap();
                    // White is made transparent, and the result is copied into a new Bitmap that
                    // is assigned to the box.
                    bmp.MakeTransparent(Color.White);
                    Image image = new Bitmap(bmp);
                    (ibtb as IBoxTreeBox3).Image = image;
                }
                else
                {
                    (ibtb as IBoxTreeBox3).Image = null;
                }
            }
        }
        #endregion [privatemethods]

        /// <summary>
        /// Reports whether any operand resolved since construction changed its comment or address,
        /// or received a type from a declaration.
        /// </summary>
        public bool AttributeChange
        {
            get { return _bAttributeChanged; }
        }

        /// <summary>
        /// Reports whether any resolution since construction changed comment or address lengths, or
        /// flipped the BOOL state in LD mode.
        /// </summary>
        public bool LayoutChangeRequired
        {
            get { return _bSizeChanged; }
        }
    }

    /// <summary>
    /// Helfer für ITypes
    /// </summary>
    class ItemInfo
    {
        /// <summary>
        /// Both fields are readonly and set only by the constructor.
        /// </summary>
        internal readonly string Info;
        internal readonly PELTELOR.ElreVia.Core.LanguageModel.IType Type;

        internal ItemInfo(string stInfo, PELTELOR.ElreVia.Core.LanguageModel.IType stType)
        {
            Info = stInfo;
            Type = stType;
        }
    }

    /// <summary>
    /// Entfernung "haengender" Abzweigungen aus einem Netzwerk
    /// </summary>
    public class DanglingBranchRemover :
        IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
    {
        #region [attributes]
        /// <summary>
        /// Does all its work in the constructor: every subnetwork is visited, branch references
        /// without a split point become "???", and subnetworks whose demux has no known branch are
        /// removed.
        /// </summary>
        private INetwork _inw;
        /// <summary>
        /// Branch information from BranchExplorer, keyed by the variable Id that VisitDemux
        /// compares with.
        /// </summary>
        private Utilities.LDictionary<int, BranchInformation> _branches;
        /// <summary>
        /// Index of the subnetwork being visited; VisitDemux removes the subnetwork at this index.
        /// </summary>
        private int _iSubNetwork; // Walker
        #endregion [attributes]

        #region [constructors&destructor]
        #endregion [constructors&destructor]

        public DanglingBranchRemover(INetwork inw)
        {
            _inw = inw;
            BranchExplorer be = new BranchExplorer(_inw);
            _branches = be.Branches;

            // NetworkItemCount is read again on every pass, because visits can shrink the network.
            for (_iSubNetwork = 0; _iSubNetwork < _inw.NetworkItemCount; _iSubNetwork++)
            {
                IBoxTree ibt = _inw.GetTree(_iSubNetwork);
                if (ibt != null)
                {
                    int nCountBefore = _inw.NetworkItemCount;
                    ibt.Visit(this);
                    // After a removal the next item slides into the current slot, so the index
                    // steps back to visit that slot again. Example: with items 0 to 3, removing
                    // item 1 moves item 2 into slot 1, and the index goes from 1 to 0 and back up
                    // to 1.
                    if (_inw.NetworkItemCount < nCountBefore)
                    {
                        _iSubNetwork--;
                    }
                }
            }
        }

        #region IBoxTreeVisitor-Interface
        #region IBoxTreeVisitor-Members
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            // An expression longer than four characters that starts with "_B0" is treated as a
            // branch reference. It is kept only if some subnetwork's split point has exactly the
            // same expression; otherwise it becomes "???".
            if (ibto.Operand.OperandExpr.Length > 4 && ibto.Operand.OperandExpr.Substring(0, 3) == "_B0")// B0001__
            {
                // Das ist eine Abzweigung:
                for (int i = 0; i < _inw.NetworkItemCount; i++)
                {
                    IOperand op = _inw.GetSplitPoint(i);
                    if (op != null && op.OperandExpr == ibto.Operand.OperandExpr)
                    {
                        return;
                    }
                }
                ibto.Operand.OperandExpr = "???";
            }
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            // Only the inputs of a box are checked; its outputs and instance are left alone.
            if (ibtb == null)
            {
                return;
            }
            foreach (IBoxTree it in ibtb.InputItemList)
            {
                it.Visit(this);
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            // Only the right side can hold branch references; the targets are not checked.
            ibta.RValue.Visit(this);
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            bool bFound = false;
            // With no branch information at all, every demux removes its subnetwork.
            if (_branches != null)
            {
                foreach (KeyValuePair<int, BranchInformation> kvp in _branches)
                {
                    if (kvp.Key == ibtdm.VarId)
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            if (!bFound)
            {
                // The whole current subnetwork is removed, and the demux input is not visited.
                _inw.RemoveNetworkItem(_iSubNetwork);
            }
            else
            {
                if (ibtdm.Input != null) ibtdm.Input.Visit(this);
            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        public void Visit(IBoxTreeTerminator ibtt)
        {
        }

        /// <summary>
        /// Trees inside a parallel node are not descended into, so branch references there are left
        /// unchanged.
        /// </summary>
        public void Visit(IBoxTreeParallel ibtp)
        {
        }
        #endregion IBoxTreeVisitor-Members

        #endregion IBoxTreeVisitor-Interface
    }

    /// <summary>
    /// Sortierer für Subnetworks in einem Netzwerk. 
    /// Netzwerke sind sortiert, wenn die Netzwerkelemente von Ursprung bis Anzahl in streng aufsteigender Reihenfolge stehen.
    /// Wichtig ist hierbei nicht die Position, sondern die Reihenfolge der Elemente in der Subnetwork-Liste.
    /// </summary>
    public class SubnetworkSorter
    {
        /// <summary>
        /// Network being sorted; it is only read, and the sorted result is a separate clone.
        /// </summary>
        private INetwork _inw;
        private Utilities.LDictionary<int, BranchInformation> _branchInformations;
        /// <summary>
        /// Slot k holds the source index of the tree placed at position k of the sorted network.
        /// </summary>
        private int[] _sortIndices;
        /// <summary>
        /// Next free slot in _sortIndices, shared across the recursive ProcessBranch calls.
        /// </summary>
        private int iWalker;

        /// <summary>
        /// Konstruktor des SubnetworkSorters
        /// </summary>
        /// <param name="inw"></param>
        public SubnetworkSorter(INetwork inw)
        {
            _inw = inw;
        }

        /// <summary>
        /// Herausgabe des sortierten Netzwerkes
        /// </summary>
        /// <returns></returns>
        public INetwork GetSortedNetwork()
        {
            INetwork iSortedNetwork;

            // Cloning and then removing every item keeps the network's own settings while starting
            // with no trees; the network must support ICloneable.
            ICloneable ics = _inw as ICloneable;
            System.Diagnostics.Debug.Assert(ics != null);
            iSortedNetwork = (ics.Clone() as INetwork);

            while (iSortedNetwork.NetworkItemCount > 0)
            {
                iSortedNetwork.RemoveNetworkItem(0);
            }

            int iItemCount = _inw.NetworkItemCount;
            _sortIndices = new int[iItemCount];

            BranchExplorer be = new BranchExplorer(_inw);
            _branchInformations = be.Branches;

            // When no branch information is available, the emptied clone is returned as is.
            if (_branchInformations != null)
            {
                iWalker = 0;
                // Starts from the branch whose source is subnetwork 0, places InitialSubnetwork
                // first, and then follows destinations depth-first. Example: with
                // InitialSubnetwork 0 and branches 0→{2,1} and 2→{3}, the order is 0, 2, 3, 1.
                BranchInformation bi = Common.GetOutputBranchBySource(_branchInformations, iWalker);
                if (bi != null)
                {
                    _sortIndices[iWalker++] = be.InitialSubnetwork;
                    ProcessBranch(bi);
                }

                for (int i = 0; i < iItemCount; i++)
                {
                    int i2 = _sortIndices[i];

                    IBoxTree tree = _inw.GetTree(i2);
                    iSortedNetwork.AppendTree(tree);
                }
            }
            return iSortedNetwork;
        }
        /// <summary>
        /// Each destination is placed, and its own outgoing branch is followed before the next
        /// sibling, giving a depth-first order.
        /// </summary>
        private void ProcessBranch(BranchInformation branchInformation)
        {
            foreach (int i in branchInformation.Destinations)
            {
                _sortIndices[iWalker++] = i;
                BranchInformation bi2 = Common.GetOutputBranchBySource(_branchInformations, i);
                if (bi2 != null)
                {
                    ProcessBranch(bi2);
                }
            }
        }
    }
}
