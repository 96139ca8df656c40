/*
 * Walks a box tree and writes a Safe flag on each visited operand, box, assignment, parallel,
 * terminator and demux node. The result depends on declared type names and on identifier types
 * looked up in the precompile context. The visit methods pass a "safe feedback" flag down the
 * recursion through _bSafeFeedback: each parent sets it before visiting a child and restores it
 * afterwards. A node counts as safe only if its own value is safe and this feedback allows it.
 * _bTopLevel is set true only in the constructor and cleared by the first box or assignment
 * visited, so only the outermost assignment skips the caller's feedback.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core.LanguageModel;
namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Visits all BoxTree elements and sets the safety information flags considering the precompile context.
	/// </summary>
	public class BoxTreeSafetySetter: IBoxTreeVisitor4
	{
		private ISignature _isign;
		private IPreCompileContext _precom;
		private bool _bTopLevel;
		private INetwork _inw;
		private int _iSubNetworkIndex;
		/// <summary>
		/// Shared between visit methods: the callee reads it, and callers save and restore it
		/// around child visits.
		/// </summary>
		private bool _bSafeFeedback=true;
		public BoxTreeSafetySetter(ISignature isign, IPreCompileContext precom, INetwork inw, int iSubNetworkIndex)
		{
			_isign=isign;
			_precom=precom;
			_bTopLevel=true;
			_inw=inw;
			_iSubNetworkIndex=iSubNetworkIndex;
		}
		public void SetOperandSafeInfo(IOperand iop)
		{
			_bSafeFeedback=true;
			if(iop==null) return;
			bool bSafe=false;
			if(_precom!=null && _isign!=null && iop.OperandExpr!=null)
			{
				// A safe declared type name is enough; otherwise the first identifier info found
				// decides, and the operand's Type string is overwritten with the looked-up type.
				bSafe=Common.IsSafeType(iop.Type);
				if(!bSafe)
				{
					IIdentifierInfo[] idis=_precom.GetIdentifierInfo(_isign.ObjectGuid,iop.OperandExpr);
					if(idis!=null && idis.Length>0 && idis[0]!=null && idis[0].Type!=null)
					{
						iop.Type=idis[0].Type.ToString();
						bSafe=idis[0].Type is ISafetyType;
					}
				}
				
			}
			(iop as ISafetyNWLItem).Safe=bSafe;
		}
		public void VisitOperand(IBoxTreeOperand ibto)
		{
			_bSafeFeedback=true;
			SetOperandSafeInfo(ibto.Operand);
			(ibto as ISafetyNWLItem).Safe=(ibto.Operand as ISafetyNWLItem).Safe;

			
		}
		public void VisitBox(IBoxTreeBox ibtb)
		{
			string[] inputTypes=ibtb.InputParams.Types;
			string[] outputTypes=ibtb.OutputParams.Types;
			bool bInstance= ibtb.Instance!=null && ibtb.Instance.OperandExpr!=null;
			bool bOperator=Common.GetOperator(ibtb.BoxType)!= Operator.Undefined;
			bool bAllSafeIn=true;
			bool bOneSafeIn=false;
			bool bCumulatedFeedback=_bSafeFeedback;
			_bSafeFeedback=true;
			IBoxTree[] inputs=ibtb.InputItemList;
			IOperand[] outputs=ibtb.Outputs.List;
			int nReturnVariable=-1;
			_bTopLevel=false;
			for(int n=0;n<outputs.Length;n++)
			{
				// A null output slot marks the return variable; if several are null, the last one
				// wins. SetOperandSafeInfo ignores null.
				if(outputs[n]==null) nReturnVariable=n;
				SetOperandSafeInfo(outputs[n]);
			}
			for(int n=0;n<inputs.Length;n++)
			{
				bool byParam=inputTypes!=null && inputTypes.Length>n && Common.IsSafeType(inputTypes[n]);
				// An input gets feedback if its parameter type is safe, or if the box is an
				// operator and the caller's feedback was set.
				_bSafeFeedback=byParam || (bOperator && bCumulatedFeedback);
				bool bOldSafeFeedback=_bSafeFeedback;
				inputs[n].Visit(this);
				// Undoes any change the child made, so bThisSafe uses the feedback chosen for this
				// input.
				_bSafeFeedback=bOldSafeFeedback;
				bool bThisSafe=(inputs[n] as ISafetyNWLItem).Safe && _bSafeFeedback;
				bAllSafeIn=bAllSafeIn && bThisSafe;
				bOneSafeIn=bOneSafeIn || bThisSafe;
			}
			bool bSafeBox=false;
			if(nReturnVariable>-1  && !bOperator)
			{
				// "box becomes safe if the return variable is" (as a function output is a function call)
				if(ibtb.OutputParams.Types.Length>nReturnVariable)
					(ibtb as ISafetyNWLItem).Safe=Common.IsSafeType(ibtb.OutputParams.Types[nReturnVariable]);
				
			}
			else if(ibtb.CallType==Operator.RET_t|| ibtb.CallType==Operator.RETC_t || ibtb.CallType==Operator.JMP || ibtb.CallType==Operator.JMPC)
			{
				(ibtb as ISafetyNWLItem).Safe=false;
			}
			else if(bOperator)
			{
				// For example, AND with inputs safe and unsafe is safe, while OR or ADD with the
				// same inputs is unsafe.
				if(ibtb.BoxType=="AND") bSafeBox=bOneSafeIn;
				else bSafeBox=bAllSafeIn;
				(ibtb as ISafetyNWLItem).Safe=bSafeBox;
			}
			// A non-operator box without a usable return type, and not a return or jump, keeps its
			// earlier Safe value.
			_bSafeFeedback=bCumulatedFeedback;
		}
		public void VisitAssign(IBoxTreeAssign ibta)
		{
			bool bCallerFeedback=_bSafeFeedback;
			_bSafeFeedback=true;
			bool bFeedback=false;
			IOperand[] outputs=ibta.Outputs.List;
			for(int n=0;n<outputs.Length;n++)
			{
				IOperand iop=outputs[n];
				// Return and jump targets always give feedback to the right-hand side.
				if(iop.Flags.Return || iop.Flags.Jump) bFeedback=true;
				SetOperandSafeInfo(iop);
				bFeedback=bFeedback || (iop as ISafetyNWLItem).Safe;
			}
			if(!_bTopLevel)
				bFeedback=bFeedback || bCallerFeedback; // asign is not just an output assign
			_bSafeFeedback=bFeedback;
			_bTopLevel=false;
			ibta.RValue.Visit(this);
			(ibta as ISafetyNWLItem).Safe=(ibta.RValue as ISafetyNWLItem).Safe && bFeedback;
			// Return and jump targets take the assignment's combined result.
			for(int n=0;n<outputs.Length;n++)
			{
				
				IOperand iop=outputs[n];
				if(iop.Flags.Return || iop.Flags.Jump)
					(iop as ISafetyNWLItem).Safe=(ibta as ISafetyNWLItem).Safe;
			}
		}
		
		public void Visit(IBoxTreeParallel ibtp)
		{
			bool bSafeInput=false;
			if(ibtp.Input!=null)
			{
				ibtp.Input.Visit(this);
				bSafeInput=(ibtp.Input as ISafetyNWLItem).Safe;
			}
			bool bEmpty=true;
			bool bAllSafe=true;
			foreach(IBoxTree ibt in ibtp.Trees)
			{
				bEmpty=false;
				ibt.Visit(this);
				bool bThisTreeSafe=(ibt as ISafetyNWLItem).Safe;
				bAllSafe=bAllSafe && bThisTreeSafe;
			}
			// With no child trees, the input's safety is used; otherwise only the child trees
			// count and the input is ignored.
			if(bEmpty) (ibtp as ISafetyNWLItem).Safe=bSafeInput;
			else (ibtp as ISafetyNWLItem).Safe=bAllSafe;
		}
		
		public void Visit(IBoxTreeTerminator ibtt)
		{
			// Reads the parallel's input flag without visiting it, so that input must already have
			// been visited.
			if(ibtt.Input!=null && ibtt.Input is IBoxTreeParallel)
				(ibtt as ISafetyNWLItem).Safe=((ibtt.Input as IBoxTreeParallel).Input as ISafetyNWLItem).Safe;
		}
		
		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			if(ibtdm.Input!=null)
			{
				ibtdm.Input.Visit(this);
				(ibtdm as ISafetyNWLItem).Safe=(ibtdm.Input as ISafetyNWLItem).Safe;
				return;
			}
			// Without an input, the flag is copied from the tree feeding this subnetwork index;
			// that tree is not visited here.
			if(_inw!=null)
			{
				BranchExplorer be=new BranchExplorer(_inw);
				if(be.Branches!=null)
				{
					BranchInformation bi = Common.GetInputBranchBySource(be.Branches, _iSubNetworkIndex);
					if(bi!=null)
					{
						IBoxTree ibt=_inw.GetTree(bi.Source);
						(ibtdm as ISafetyNWLItem).Safe=(ibt as ISafetyNWLItem).Safe;
					}
				}
			}
		}
		
		/// <summary>
		/// Mux nodes keep their current Safe value.
		/// </summary>
		public void VisitMux(IBoxTreeMux ibtm)
		{
		}
	}
}
