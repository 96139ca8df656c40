/*
 * Gives the editor one static place to read its icons, each held in a static readonly Icon field
 * that copies the matching property of Resources. Every field is set by a static field
 * initializer, so each value is read from Resources once, when the runtime initializes Icons
 * before its first field is used. After that the value stays fixed for the life of the process.
 * Callers read Icons.Name instead of Resources.Name, and all of them then share the same Icon
 * reference. Nothing here creates, replaces or disposes an icon.
 */
using System.Drawing;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// A static class cannot be created or inherited, and every member is internal, so only this
	/// assembly sees these fields. No static constructor is declared, so C# lets the runtime run
	/// the initializers at any point before the first field access; code must not depend on the
	/// exact moment the resources are read. If any Resources property throws while the initializers
	/// run, the first access raises TypeInitializationException. Every later access to any field of
	/// Icons then fails the same way, not only the broken one.
	/// </summary>
	internal static class Icons
	{
		/// <summary>
		/// Initializers run top to bottom in textual order. A new field set from another field of
		/// Icons must therefore sit below that field; if it sits above, it reads the default null
		/// instead of the icon. This first group pairs the NWL prefix with the Action, Method,
		/// Transition and Property kinds, and the LD and IL groups below repeat those kinds.
		/// </summary>
		internal static readonly Icon NWLActionSmall                    = Resources.NWLActionSmall;                 
		internal static readonly Icon NWLSmall                          = Resources.NWLSmall;                       
		internal static readonly Icon NWLMethodSmall                    = Resources.NWLMethodSmall;
		internal static readonly Icon NWLTransitionSmall                = Resources.NWLTransitionSmall;         
		internal static readonly Icon NWLPropertySmall                  = Resources.NWLPropertySmall;              
                                                                                                    
		/// <summary>
		/// Same four kinds as the NWL group above, under the LD prefix. Each field names its own
		/// Resources property, so a kind added to one prefix does not appear under the others; each
		/// prefix needs its own resource and field.
		/// </summary>
		internal static readonly Icon LDActionSmall                     = Resources.LDActionSmall;                  
		internal static readonly Icon LDMethodSmall                     = Resources.LDMethodSmall;
		internal static readonly Icon LDTransitionSmall                 = Resources.LDTransitionSmall;          
		internal static readonly Icon LDPropertySmall                   = Resources.LDPropertySmall;               
                                                                                                    
		/// <summary>
		/// IL counterpart of the two groups above, in the same Action, Method, Transition, Property
		/// order.
		/// </summary>
		internal static readonly Icon ILActionSmall                     = Resources.ILActionSmall;                  
		internal static readonly Icon ILMethodSmall                     = Resources.ILMethodSmall;
		internal static readonly Icon ILTransitionSmall                 = Resources.ILTransitionSmall;          
		internal static readonly Icon ILPropertySmall                   = Resources.ILPropertySmall;               
                                                                                                    
		/// <summary>
		/// The plain IL and LD icons sit here, apart from their groups, while the NWL one,
		/// NWLSmall, sits inside the first group. Search by name rather than by position when
		/// looking for a prefix's icons.
		/// </summary>
		internal static readonly Icon ILSmall                           = Resources.ILSmall;                        
		internal static readonly Icon LDSmall                           = Resources.LDSmall;                        
                                                                                                    
		/// <summary>
		/// These names carry no NWL, LD or IL prefix. VarSmall, TransitionSmall and PropertySmall
		/// are resources separate from the prefixed Transition and Property icons above, so
		/// swapping one for the other changes which image is shown.
		/// </summary>
		internal static readonly Icon VarInputSmall                     = Resources.VarInputSmall;                  
		internal static readonly Icon VarOutputSmall                    = Resources.VarOutputSmall;                 
		internal static readonly Icon VarInOutSmall                     = Resources.VarInOutSmall;                  
		internal static readonly Icon VarStatSmall                      = Resources.VarStatSmall;                   
		internal static readonly Icon VarTempSmall                      = Resources.VarTempSmall;                   
		internal static readonly Icon EnumSmall                         = Resources.EnumSmall;                      
		internal static readonly Icon TransitionSmall                   = Resources.TransitionSmall;                
		internal static readonly Icon PropertySmall                     = Resources.PropertySmall;                 
		internal static readonly Icon VarSmall                          = Resources.VarSmall;                       
			                                                                                             
		/// <summary>
		/// Two print-related icons, read from Resources like every other field here.
		/// </summary>
		internal static readonly Icon PrintPoster                       = Resources.PrintPoster;                    
		internal static readonly Icon PrintShrink                       = Resources.PrintShrink;                    
			                                                                                             
		/// <summary>
		/// Comparison operators come in pairs, with the Gray variant listed before the plain one.
		/// The Big suffix is part of the resource name only: the field holds whatever size the
		/// resource carries, and nothing here resizes it.
		/// </summary>
		internal static readonly Icon OperatorEqGrayBig                 = Resources.OperatorEqGrayBig;              
		internal static readonly Icon OperatorEqBig                     = Resources.OperatorEqBig;                  
		internal static readonly Icon OperatorNeGrayBig                 = Resources.OperatorNeGrayBig;              
		internal static readonly Icon OperatorNeBig                     = Resources.OperatorNeBig;                  
		internal static readonly Icon OperatorLtGrayBig                 = Resources.OperatorLtGrayBig;              
		internal static readonly Icon OperatorLtBig                     = Resources.OperatorLtBig;                  
		internal static readonly Icon OperatorGtGrayBig                 = Resources.OperatorGtGrayBig;              
		internal static readonly Icon OperatorGtBig                     = Resources.OperatorGtBig;                  
		internal static readonly Icon OperatorLeGrayBig                 = Resources.OperatorLeGrayBig;              
		internal static readonly Icon OperatorLeBig                     = Resources.OperatorLeBig;                  
		internal static readonly Icon OperatorGeGrayBig                 = Resources.OperatorGeGrayBig;              
		internal static readonly Icon OperatorGeBig                     = Resources.OperatorGeBig;                  
                                             	                                                     
		/// <summary>
		/// Logic operators And, Or and Xor use the same Gray-then-plain pairing as the comparisons.
		/// A caller picking between the two variants has to choose the field itself, since no
		/// lookup maps an operator to its pair.
		/// </summary>
		internal static readonly Icon OperatorAndGrayBig                = Resources.OperatorAndGrayBig;             
		internal static readonly Icon OperatorAndBig                    = Resources.OperatorAndBig;                 
		internal static readonly Icon OperatorOrGrayBig                 = Resources.OperatorOrGrayBig;              
		internal static readonly Icon OperatorOrBig                     = Resources.OperatorOrBig;                  
		internal static readonly Icon OperatorXorGrayBig                = Resources.OperatorXorGrayBig;             
		internal static readonly Icon OperatorXorBig                    = Resources.OperatorXorBig;                 
                                             	                                                     
		/// <summary>
		/// Arithmetic operators Add, Sub, Mul and Div finish the Big operator set with the same
		/// pairing. Each of the four needs both fields present for a caller that shows either
		/// variant.
		/// </summary>
		internal static readonly Icon OperatorAddGrayBig                = Resources.OperatorAddGrayBig;             
		internal static readonly Icon OperatorAddBig                    = Resources.OperatorAddBig;                 
		internal static readonly Icon OperatorSubGrayBig                = Resources.OperatorSubGrayBig;             
		internal static readonly Icon OperatorSubBig                    = Resources.OperatorSubBig;                 
		internal static readonly Icon OperatorMulGrayBig                = Resources.OperatorMulGrayBig;             
		internal static readonly Icon OperatorMulBig                    = Resources.OperatorMulBig;                 
		internal static readonly Icon OperatorDivGrayBig                = Resources.OperatorDivGrayBig;             
		internal static readonly Icon OperatorDivBig                    = Resources.OperatorDivBig;

		/// <summary>
		/// A long run of NWL Small icons. Some names end in a digit, such as NWLAnd2Small and
		/// NWLAnd3Small, and each of those is a separate resource. No icon is built from a count,
		/// so a new count needs its own resource and field.
		/// </summary>
		internal static readonly Icon NWLInsertNetworkSmall             = Resources.NWLInsertNetworkSmall;
		internal static readonly Icon NWLAssignSmall                    = Resources.NWLAssignSmall;
		internal static readonly Icon NWLJumpSmall                      = Resources.NWLJumpSmall;
		internal static readonly Icon NWLReturnSmall                    = Resources.NWLReturnSmall;
		internal static readonly Icon NWLInsertInputSmall               = Resources.NWLInsertInputSmall;
		internal static readonly Icon NWLBoxEmptySmall                  = Resources.NWLBoxEmptySmall;
		internal static readonly Icon NWLBoxEmptyEnEnoSmall             = Resources.NWLBoxEmptyEnEnoSmall;
		internal static readonly Icon NWLBranchSmall                    = Resources.NWLBranchSmall;
		internal static readonly Icon NWLAnd2Small                      = Resources.NWLAnd2Small;
		internal static readonly Icon NWLAnd3Small                      = Resources.NWLAnd3Small;
		internal static readonly Icon NWLOr2Small                       = Resources.NWLOr2Small;
		internal static readonly Icon NWLOr3Small                       = Resources.NWLOr3Small;
		internal static readonly Icon NWLXor2Small                      = Resources.NWLXor2Small;
		internal static readonly Icon NWLAdd2Small                      = Resources.NWLAdd2Small;
		internal static readonly Icon NWLAdd3Small                      = Resources.NWLAdd3Small;
		internal static readonly Icon NWLSubSmall                       = Resources.NWLSubSmall;
		internal static readonly Icon NWLMulSmall                       = Resources.NWLMulSmall;
		internal static readonly Icon NWLDivSmall                       = Resources.NWLDivSmall;
		internal static readonly Icon NWLEqSmall                        = Resources.NWLEqSmall;
		internal static readonly Icon NWLNeSmall                        = Resources.NWLNeSmall;
		internal static readonly Icon NWLLtSmall                        = Resources.NWLLtSmall;
		internal static readonly Icon NWLLeSmall                        = Resources.NWLLeSmall;
		internal static readonly Icon NWLGtSmall                        = Resources.NWLGtSmall;
		internal static readonly Icon NWLGeSmall                        = Resources.NWLGeSmall;
		internal static readonly Icon NWLSelSmall                       = Resources.NWLSelSmall;
		internal static readonly Icon NWLMuxSmall                       = Resources.NWLMuxSmall;
		internal static readonly Icon NWLLimitSmall                     = Resources.NWLLimitSmall;
		internal static readonly Icon NWLBoxConversionSmall             = Resources.NWLBoxConversionSmall;
		internal static readonly Icon NWLRtrigSmall                     = Resources.NWLRtrigSmall;
		internal static readonly Icon NWLFtrigSmall                     = Resources.NWLFtrigSmall;
		internal static readonly Icon NWLRsSmall                        = Resources.NWLRsSmall;
		internal static readonly Icon NWLSrSmall                        = Resources.NWLSrSmall;
		internal static readonly Icon NWLTonSmall                       = Resources.NWLTonSmall;
		internal static readonly Icon NWLTofSmall                       = Resources.NWLTofSmall;
		internal static readonly Icon NWLCtuSmall                       = Resources.NWLCtuSmall;
		internal static readonly Icon NWLCtdSmall                       = Resources.NWLCtdSmall;
		internal static readonly Icon NWLMoveSmall                      = Resources.NWLMoveSmall;
		internal static readonly Icon NWLContactSmall                   = Resources.NWLContactSmall;
		internal static readonly Icon NWLContactNegatedSmall            = Resources.NWLContactNegatedSmall;
		internal static readonly Icon NWLContactParallelBelowSmall      = Resources.NWLContactParallelBelowSmall;
		internal static readonly Icon NWLContactParallelNegatedSmall    = Resources.NWLContactParallelNegatedSmall;
		internal static readonly Icon NWLCoilSmall                      = Resources.NWLCoilSmall;
		internal static readonly Icon NWLCoilSetSmall                   = Resources.NWLCoilSetSmall;
		internal static readonly Icon NWLCoilResetSmall                 = Resources.NWLCoilResetSmall;
		internal static readonly Icon NWLBranchPointSmall               = Resources.NWLBranchPointSmall;
		/// <summary>
		/// This name has no Small suffix, unlike its neighbours; callers must use it exactly as
		/// written, since Icons offers no lookup by pattern.
		/// </summary>
		internal static readonly Icon NWLBoxExecute                     = Resources.NWLBoxExecute;
		internal static readonly Icon NWLNotSmall                       = Resources.NWLNotSmall;
		internal static readonly Icon NWLSafetySmall                    = Resources.NWLSafetySmall;
		internal static readonly Icon NWLCtudSmall                      = Resources.NWLCtudSmall;
		internal static readonly Icon NWLTpSmall                        = Resources.NWLTpSmall;
		/// <summary>
		/// Plus, Minus and InfoWarning carry neither a prefix nor a size suffix, yet they are set
		/// up in the same way as the rest.
		/// </summary>
		internal static readonly Icon Plus                              = Resources.Plus;
		internal static readonly Icon Minus                             = Resources.Minus;
		internal static readonly Icon InfoWarning                       = Resources.InfoWarning;

		/// <summary>
		/// A second NWL batch. Several names sit close to ones in the first batch, such as
		/// NWLContactParallelSmall here against NWLContactParallelBelowSmall above, or NWLBoxSmall
		/// against NWLBoxEmptySmall. Each is its own resource, so the exact name decides the image.
		/// </summary>
		internal static readonly Icon NWLUserPOUSmall                   = Resources.NWLUserPOUSmall;
		internal static readonly Icon NWLUpdateParamSmall               = Resources.NWLUpdateParamSmall;
		internal static readonly Icon NWLTriggerSmall                   = Resources.NWLTriggerSmall;
		internal static readonly Icon NWLLDTriggerSmall                 = Resources.NWLLDTriggerSmall;
		internal static readonly Icon NWLSetResetSetSmall               = Resources.NWLSetResetSetSmall;
		internal static readonly Icon NWLSetOutputSmall                 = Resources.NWLSetOutputSmall;
		internal static readonly Icon NWLSafetyBasicSmall               = Resources.NWLSafetyBasicSmall;
		internal static readonly Icon NWLSafetyExtendedSmall            = Resources.NWLSafetyExtendedSmall;
		internal static readonly Icon NWLRepairSmall                    = Resources.NWLRepairSmall;
		internal static readonly Icon NWLRemoveUnusedParamSmall         = Resources.NWLRemoveUnusedParamSmall;
		internal static readonly Icon NWLNegateSmall                    = Resources.NWLNegateSmall;
		internal static readonly Icon NWLLDNegateSmall                  = Resources.NWLLDNegateSmall;
		internal static readonly Icon NWLInsertNetworkAfterSmall        = Resources.NWLInsertNetworkAfterSmall;
		internal static readonly Icon NWLLabelSmall                     = Resources.NWLLabelSmall;
		internal static readonly Icon NWLInsertILLineSmall              = Resources.NWLInsertILLineSmall;
		internal static readonly Icon NWLGoToSmall                      = Resources.NWLGoToSmall;
		internal static readonly Icon NWLDeleteILLineSmall              = Resources.NWLDeleteILLineSmall;
		internal static readonly Icon NWLContactRightSmall              = Resources.NWLContactRightSmall;
		internal static readonly Icon NWLContactParallelSmall           = Resources.NWLContactParallelSmall;
		internal static readonly Icon NWLCommentOutSmall                = Resources.NWLCommentOutSmall;
		internal static readonly Icon NWLChangeTextSmall                = Resources.NWLChangeTextSmall;
		internal static readonly Icon NWLBranchEndPointSmall            = Resources.NWLBranchEndPointSmall;
		internal static readonly Icon NWLBranchStartPointSmall          = Resources.NWLBranchStartPointSmall;
		internal static readonly Icon NWLBranchBelowSmall               = Resources.NWLBranchBelowSmall;
		internal static readonly Icon NWLBranchAboveSmall               = Resources.NWLBranchAboveSmall;
		internal static readonly Icon NWLBoxSmall                       = Resources.NWLBoxSmall;
		internal static readonly Icon NWLBoxParallelBelowSmall          = Resources.NWLBoxParallelBelowSmall;
		internal static readonly Icon NWLBoxEnEnoSmall                  = Resources.NWLBoxEnEnoSmall;
		internal static readonly Icon NWLBoxCustomSmall                 = Resources.NWLBoxCustomSmall;
		internal static readonly Icon NWLAddENSmall                     = Resources.NWLAddENSmall;
		/// <summary>
		/// BookmarkSmall closes the list. Icon is IDisposable, and every field here is readonly and
		/// shared by all callers. If any caller disposes one, that field keeps pointing at a
		/// disposed icon that cannot be replaced, and every other user of that field is affected.
		/// Callers therefore must not dispose these instances.
		/// </summary>
		internal static readonly Icon BookmarkSmall                     = Resources.BookmarkSmall;
		
	}
}
