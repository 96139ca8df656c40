namespace PELTELOR.ElreVia.NWLEditor {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.NWLEditor.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Icon BookmarkSmall {
            get {
                object obj = ResourceManager.GetObject("BookmarkSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ConversionOperatorSmall {
            get {
                object obj = ResourceManager.GetObject("ConversionOperatorSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon EnumSmall {
            get {
                object obj = ResourceManager.GetObject("EnumSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ILActionSmall {
            get {
                object obj = ResourceManager.GetObject("ILActionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ILMethodSmall {
            get {
                object obj = ResourceManager.GetObject("ILMethodSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ILPropertySmall {
            get {
                object obj = ResourceManager.GetObject("ILPropertySmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ILSmall {
            get {
                object obj = ResourceManager.GetObject("ILSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ILTransitionSmall {
            get {
                object obj = ResourceManager.GetObject("ILTransitionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon InfoWarning {
            get {
                object obj = ResourceManager.GetObject("InfoWarning", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon KeywordsSmall {
            get {
                object obj = ResourceManager.GetObject("KeywordsSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon LDActionSmall {
            get {
                object obj = ResourceManager.GetObject("LDActionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon LDMethodSmall {
            get {
                object obj = ResourceManager.GetObject("LDMethodSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon LDPropertySmall {
            get {
                object obj = ResourceManager.GetObject("LDPropertySmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon LDSmall {
            get {
                object obj = ResourceManager.GetObject("LDSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon LDTransitionSmall {
            get {
                object obj = ResourceManager.GetObject("LDTransitionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon Minus {
            get {
                object obj = ResourceManager.GetObject("Minus", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLActionSmall {
            get {
                object obj = ResourceManager.GetObject("NWLActionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLAdd2Small {
            get {
                object obj = ResourceManager.GetObject("NWLAdd2Small", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLAdd3Small {
            get {
                object obj = ResourceManager.GetObject("NWLAdd3Small", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLAddENSmall {
            get {
                object obj = ResourceManager.GetObject("NWLAddENSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLAnd2Small {
            get {
                object obj = ResourceManager.GetObject("NWLAnd2Small", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLAnd3Small {
            get {
                object obj = ResourceManager.GetObject("NWLAnd3Small", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLAssignSmall {
            get {
                object obj = ResourceManager.GetObject("NWLAssignSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxConversionSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBoxConversionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxCustomSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBoxCustomSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxEmptyEnEnoSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBoxEmptyEnEnoSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxEmptySmall {
            get {
                object obj = ResourceManager.GetObject("NWLBoxEmptySmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxEnEnoSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBoxEnEnoSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxExecute {
            get {
                object obj = ResourceManager.GetObject("NWLBoxExecute", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxParallelBelowSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBoxParallelBelowSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBoxSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBoxSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBranchAboveSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBranchAboveSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBranchBelowSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBranchBelowSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBranchEndPointSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBranchEndPointSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBranchPointSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBranchPointSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBranchSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBranchSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLBranchStartPointSmall {
            get {
                object obj = ResourceManager.GetObject("NWLBranchStartPointSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLChangeTextSmall {
            get {
                object obj = ResourceManager.GetObject("NWLChangeTextSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLCoilResetSmall {
            get {
                object obj = ResourceManager.GetObject("NWLCoilResetSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLCoilSetSmall {
            get {
                object obj = ResourceManager.GetObject("NWLCoilSetSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLCoilSmall {
            get {
                object obj = ResourceManager.GetObject("NWLCoilSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLCommentOutSmall {
            get {
                object obj = ResourceManager.GetObject("NWLCommentOutSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLConnectSmall {
            get {
                object obj = ResourceManager.GetObject("NWLConnectSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLContactNegatedSmall {
            get {
                object obj = ResourceManager.GetObject("NWLContactNegatedSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLContactParallelBelowSmall {
            get {
                object obj = ResourceManager.GetObject("NWLContactParallelBelowSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLContactParallelNegatedSmall {
            get {
                object obj = ResourceManager.GetObject("NWLContactParallelNegatedSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLContactParallelSmall {
            get {
                object obj = ResourceManager.GetObject("NWLContactParallelSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLContactRightSmall {
            get {
                object obj = ResourceManager.GetObject("NWLContactRightSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLContactSmall {
            get {
                object obj = ResourceManager.GetObject("NWLContactSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLCtdSmall {
            get {
                object obj = ResourceManager.GetObject("NWLCtdSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLCtudSmall {
            get {
                object obj = ResourceManager.GetObject("NWLCtudSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLCtuSmall {
            get {
                object obj = ResourceManager.GetObject("NWLCtuSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLDeleteILLineSmall {
            get {
                object obj = ResourceManager.GetObject("NWLDeleteILLineSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLDisconnectSmall {
            get {
                object obj = ResourceManager.GetObject("NWLDisconnectSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLDivSmall {
            get {
                object obj = ResourceManager.GetObject("NWLDivSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLEqSmall {
            get {
                object obj = ResourceManager.GetObject("NWLEqSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLFtrigSmall {
            get {
                object obj = ResourceManager.GetObject("NWLFtrigSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLGeSmall {
            get {
                object obj = ResourceManager.GetObject("NWLGeSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLGoToSmall {
            get {
                object obj = ResourceManager.GetObject("NWLGoToSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLGtSmall {
            get {
                object obj = ResourceManager.GetObject("NWLGtSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLInsertILLineSmall {
            get {
                object obj = ResourceManager.GetObject("NWLInsertILLineSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLInsertInputSmall {
            get {
                object obj = ResourceManager.GetObject("NWLInsertInputSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLInsertNetworkAfterSmall {
            get {
                object obj = ResourceManager.GetObject("NWLInsertNetworkAfterSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLInsertNetworkSmall {
            get {
                object obj = ResourceManager.GetObject("NWLInsertNetworkSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLJumpSmall {
            get {
                object obj = ResourceManager.GetObject("NWLJumpSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLLabelSmall {
            get {
                object obj = ResourceManager.GetObject("NWLLabelSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLLDNegateSmall {
            get {
                object obj = ResourceManager.GetObject("NWLLDNegateSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLLDTriggerSmall {
            get {
                object obj = ResourceManager.GetObject("NWLLDTriggerSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLLeSmall {
            get {
                object obj = ResourceManager.GetObject("NWLLeSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLLimitSmall {
            get {
                object obj = ResourceManager.GetObject("NWLLimitSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLLtSmall {
            get {
                object obj = ResourceManager.GetObject("NWLLtSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLMethodSmall {
            get {
                object obj = ResourceManager.GetObject("NWLMethodSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLMoveSmall {
            get {
                object obj = ResourceManager.GetObject("NWLMoveSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLMulSmall {
            get {
                object obj = ResourceManager.GetObject("NWLMulSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLMuxSmall {
            get {
                object obj = ResourceManager.GetObject("NWLMuxSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLNegateSmall {
            get {
                object obj = ResourceManager.GetObject("NWLNegateSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLNeSmall {
            get {
                object obj = ResourceManager.GetObject("NWLNeSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLNormalizeNetworkSmall {
            get {
                object obj = ResourceManager.GetObject("NWLNormalizeNetworkSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLNotSmall {
            get {
                object obj = ResourceManager.GetObject("NWLNotSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLOr2Small {
            get {
                object obj = ResourceManager.GetObject("NWLOr2Small", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLOr3Small {
            get {
                object obj = ResourceManager.GetObject("NWLOr3Small", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLPointerSmall {
            get {
                object obj = ResourceManager.GetObject("NWLPointerSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLPropertySmall {
            get {
                object obj = ResourceManager.GetObject("NWLPropertySmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLRemoveUnusedParamSmall {
            get {
                object obj = ResourceManager.GetObject("NWLRemoveUnusedParamSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLRepairSmall {
            get {
                object obj = ResourceManager.GetObject("NWLRepairSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLReturnSmall {
            get {
                object obj = ResourceManager.GetObject("NWLReturnSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLRsSmall {
            get {
                object obj = ResourceManager.GetObject("NWLRsSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLRtrigSmall {
            get {
                object obj = ResourceManager.GetObject("NWLRtrigSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSafetyBasicSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSafetyBasicSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSafetyExtendedSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSafetyExtendedSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSafetySmall {
            get {
                object obj = ResourceManager.GetObject("NWLSafetySmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSelSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSelSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSetOutputSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSetOutputSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSetResetSetSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSetResetSetSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSrSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSrSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLSubSmall {
            get {
                object obj = ResourceManager.GetObject("NWLSubSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLTofSmall {
            get {
                object obj = ResourceManager.GetObject("NWLTofSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLTonSmall {
            get {
                object obj = ResourceManager.GetObject("NWLTonSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLTpSmall {
            get {
                object obj = ResourceManager.GetObject("NWLTpSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLTransitionSmall {
            get {
                object obj = ResourceManager.GetObject("NWLTransitionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLTriggerSmall {
            get {
                object obj = ResourceManager.GetObject("NWLTriggerSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLUpdateAllParamSmall {
            get {
                object obj = ResourceManager.GetObject("NWLUpdateAllParamSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLUpdateParamSmall {
            get {
                object obj = ResourceManager.GetObject("NWLUpdateParamSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLUserPOUSmall {
            get {
                object obj = ResourceManager.GetObject("NWLUserPOUSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon NWLXor2Small {
            get {
                object obj = ResourceManager.GetObject("NWLXor2Small", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorAddBig {
            get {
                object obj = ResourceManager.GetObject("OperatorAddBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorAddGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorAddGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorAndBig {
            get {
                object obj = ResourceManager.GetObject("OperatorAndBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorAndGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorAndGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorDivBig {
            get {
                object obj = ResourceManager.GetObject("OperatorDivBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorDivGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorDivGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorEqBig {
            get {
                object obj = ResourceManager.GetObject("OperatorEqBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorEqGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorEqGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorGeBig {
            get {
                object obj = ResourceManager.GetObject("OperatorGeBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorGeGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorGeGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorGtBig {
            get {
                object obj = ResourceManager.GetObject("OperatorGtBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorGtGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorGtGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorLeBig {
            get {
                object obj = ResourceManager.GetObject("OperatorLeBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorLeGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorLeGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorLtBig {
            get {
                object obj = ResourceManager.GetObject("OperatorLtBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorLtGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorLtGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorMulBig {
            get {
                object obj = ResourceManager.GetObject("OperatorMulBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorMulGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorMulGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorNeBig {
            get {
                object obj = ResourceManager.GetObject("OperatorNeBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorNeGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorNeGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorOrBig {
            get {
                object obj = ResourceManager.GetObject("OperatorOrBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorOrGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorOrGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorSubBig {
            get {
                object obj = ResourceManager.GetObject("OperatorSubBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorSubGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorSubGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorXorBig {
            get {
                object obj = ResourceManager.GetObject("OperatorXorBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon OperatorXorGrayBig {
            get {
                object obj = ResourceManager.GetObject("OperatorXorGrayBig", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon Plus {
            get {
                object obj = ResourceManager.GetObject("Plus", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon PrintPoster {
            get {
                object obj = ResourceManager.GetObject("PrintPoster", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon PrintShrink {
            get {
                object obj = ResourceManager.GetObject("PrintShrink", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon PropertySmall {
            get {
                object obj = ResourceManager.GetObject("PropertySmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon TransitionSmall {
            get {
                object obj = ResourceManager.GetObject("TransitionSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon VarInOutSmall {
            get {
                object obj = ResourceManager.GetObject("VarInOutSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon VarInputSmall {
            get {
                object obj = ResourceManager.GetObject("VarInputSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon VarOutputSmall {
            get {
                object obj = ResourceManager.GetObject("VarOutputSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon VarSmall {
            get {
                object obj = ResourceManager.GetObject("VarSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon VarStatSmall {
            get {
                object obj = ResourceManager.GetObject("VarStatSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon VarTempSmall {
            get {
                object obj = ResourceManager.GetObject("VarTempSmall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon CollapseAll {
            get {
                object obj = ResourceManager.GetObject("CollapseAll", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ExpandAll {
            get {
                object obj = ResourceManager.GetObject("ExpandAll", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string CollapseAllNetworks {
            get {
                return ResourceManager.GetString("CollapseAllNetworks", resourceCulture);
            }
        }
        
        internal static string CollapseAllNetworksCommand_Description {
            get {
                return ResourceManager.GetString("CollapseAllNetworksCommand_Description", resourceCulture);
            }
        }
        
        internal static string ExpandAllNetworks {
            get {
                return ResourceManager.GetString("ExpandAllNetworks", resourceCulture);
            }
        }
        
        internal static string ExpandAllNetworksCommand_Description {
            get {
                return ResourceManager.GetString("ExpandAllNetworksCommand_Description", resourceCulture);
            }
        }
    }
}
