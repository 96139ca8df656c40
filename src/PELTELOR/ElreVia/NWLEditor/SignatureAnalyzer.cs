/*
 * Looks up the signature behind a box type and builds the box's parameters and pins from it. The
 * constructor resolves the signature and its variables once. ProcessAll then runs AddInputs, sets
 * the call type and instance expression, runs AddOutputs, and finally runs Process3, which uses
 * the SAFEBOOL output index that AddOutputs found. Facts other steps need are written to the
 * shared Context or editor state rather than returned: DefaultInput, SignatureEn, SignatureEno and
 * DoNotConsiderAdditionalInputs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.NWLEditor.EditorCommon;


namespace PELTELOR.ElreVia.NWLEditor
{
	public class SignatureAnalyzer
	{
		#region Useful Properties ================================================================================

		public ISignature2 Signature => _sign;

		#endregion ===============================================================================================
		#region Members ==========================================================================================

		private readonly ISignature2 _sign;
		private readonly Operator _opCallType;
		private readonly Instance _instance;
		private readonly IVariable2[] _vars;

		#endregion ===============================================================================================
		#region Constructor and Destructor =======================================================================

		public SignatureAnalyzer(int nProjectHandle, Guid objGuid, string stBoxType, bool bExcludedFromBuild)
		{
			// Starts empty, so the Add methods add no pins when no signature is found.
			_vars = new IVariable2[0];
			_sign = Common.FindSignatureByBoxName(nProjectHandle, objGuid, stBoxType, out _opCallType, out Operator opObjectKind, out _instance, Common.GetOperator(stBoxType) == Operator.NONE, true);
			// A non-operator box type with no signature gets a second lookup with other search
			// flags, but only when the caller marks it excluded from build.
			if ((_sign == null) && (Common.GetOperator(stBoxType) == Operator.NONE))
			{
				if (bExcludedFromBuild)
					_sign = Common.FindSignatureByBoxName(nProjectHandle, objGuid, stBoxType, out _opCallType, out opObjectKind, out _instance, true, false);
			}
			// For a method that needs an instance, the signature of its parent object (found by
			// ParentObjectGuid) replaces the method signature, so the variables below come from
			// the parent. The Debug.Assert runs only in debug builds.
			if (_opCallType == Operator.CALL_METHOD && _instance == Instance.Required)
			{
				_sign = Common.FindSignature(_sign.ParentObjectGuid, out IPreCompileContext pcc, false) as ISignature2;
				Debug.Assert(_sign != null);
			}
			if (_sign != null)
			{
				_vars = Common.LMM4_GetAllVariables(nProjectHandle, objGuid, _sign, true);
			}
		}

		#endregion ===============================================================================================
		#region Methods ===========================================================================================

		/// <summary>
		/// Returns true for every variable whenever a params update runs with an old signature, so
		/// AddInputs and AddOutputs skip all of them. As a side effect, it sets
		/// DoNotConsiderAdditionalInputs when the variable is missing from the replaced box's
		/// inputs but present in the old signature's inputs (both compared ignoring case).
		/// ReplaceBox.ByPosition then stops appending surplus old inputs.
		/// </summary>
		private bool InRefactoringOperation(IVariable2 ivar, NWLEditor editor, Context context)
		{
			if (context.UpdateParamsCommand &&
				editor.RefactoringContext != null &&
				editor.RefactoringContext.OldSignature != null)
			{
					if (context.BoxToReplace.InputParams.Names.Any(
													p => p.Equals(
														ivar.OrgName, 
														StringComparison.InvariantCultureIgnoreCase)) == false &&
						editor.RefactoringContext.OldSignature.AllInputs.Any(
													p => p.OrgName.Equals(
														ivar.OrgName, 
														StringComparison.InvariantCultureIgnoreCase)))
					{
						editor.State.DoNotConsiderAdditionalInputs = true;
					}
					return true;
			}
			return false;
		}

		/// <summary>
		/// Appends one parameter and operand per variable. An OrWithParam variable of a function or
		/// operator on an IBoxTreeBox8 instead gets GetDefaultNumber pins, and the box and each new
		/// pin's flag are marked extensible. i starts at the current parameter count, so it indexes
		/// the pin just appended.
		/// </summary>
		private void GetDefaultPinNumber(IBoxTreeBox ibtb, IVariable2 ivar, NWLEditor editor)
		{
			int i = ibtb.InputParams.Names.Length;
			int iDefaultNumber = 1;
			bool isOrWithParams = false;

			if (editor.Adapter.IsIBoxTreeBox8(ibtb))
				if ((_sign.POUType == Operator.CALL_FUNCTION) || 
					(_sign.POUType == Operator.CALL_OPERATOR))
					if (ivar.HasFlag(VarFlag.OrWithParam))
					{
						editor.Adapter.SetContainsExtensibleInputs(ibtb, true);
						isOrWithParams = true;
						iDefaultNumber = Common.GetDefaultNumber(ivar);
					}

			string stType = Common.GetVariableType(ivar);
			for (int j = 0; j < iDefaultNumber; j++)
			{
				// The type is reset from stType on each pass, so "[REF]" is added once per pin
				// rather than accumulating.
				string stRefType = stType;
				if (ivar.GetFlag(VarFlag.InOut))
					stRefType += "[REF]";
				ibtb.InputParams.AppendParam(ivar.OrgName, stRefType);
				IBoxTreeOperand ibto = APEnvironment.CreateBoxTreeOperand();
				if (Options.Singleton.EmptyFBPins)
				{
					ibto.Operand.OperandExpr = string.Empty;
				}
				// A BOOL pin's Boolean flag is true in FBD view and false in every other view.
				if (ibto.Operand is IOperand2 && ivar.Type.Class == TypeClass.BOOL)
					(ibto.Operand as IOperand2).Boolean = (editor.View == NWLDisplayMode.FBD);
				editor.Adapter.SetOperandEmptyPin(ibto.Operand, String.Empty == NWLOptions.EmptyOperand);
				ibtb.AppendInputItem(ibto);
				if(isOrWithParams && ((IBoxTreeBox6)ibtb).InputFlags != null)
				{
					IFlags2 flags = ((IBoxTreeBox6)ibtb).InputFlags[i];
					editor.Adapter.SetFlagExtensible(flags, true);
					((IBoxTreeBox6)ibtb).SetInputFlag(i, flags);
				}
				i++;
			}
		}

		public void ProcessAll(IBoxTreeBox ibtb, NWLEditor editor, Context context)
		{
			AddInputs(ibtb, editor, context);
			ibtb.CallType = _opCallType;
			// Sets the instance expression by call type. Operators get " " when the instance can
			// be empty and null when it is not required. Function blocks keep theirs. Methods lose
			// it only when it is not required. Any other call type loses it. The position of the
			// default label does not affect matching.
			switch (_opCallType)
			{
				case Operator.CALL_OPERATOR:
					if (_instance == Instance.CanBeEmpty)
					{
						ibtb.Instance.OperandExpr = " ";
					}
					if (_instance == Instance.NotRequired)
					{
						ibtb.Instance.OperandExpr = null;
					}
					break;
				case Operator.CALL_FUNCTIONBLOCK:
					break;
				default:
					ibtb.Instance.OperandExpr = null;
					//any other operator => no instance
					break;
				case Operator.CALL_METHOD:
					if (_instance == Instance.NotRequired)
						ibtb.Instance.OperandExpr = null; //static methods have no instance, but they have signatures ...
					break;
			}
			int iDefaultOutput = -1;
			AddOutputs(ibtb, editor, context, ref iDefaultOutput);
			Process3(ibtb, context, iDefaultOutput);
		}

		public void AddInputs(IBoxTreeBox ibtb, NWLEditor editor, Context context)
		{
			// Static methods get no input pins unless a params update is running.
			if (_opCallType == Operator.CALL_METHOD && _instance == Instance.NotRequired && !context.UpdateParamsCommand)
				return;//static methods have no input parameters ...

			foreach (IVariable2 v in _vars)
			{
				if ((Common.IsHidden(v) == false) && v.HasFlag(VarFlag.In | VarFlag.InOut))
				{
					if (InRefactoringOperation(v, editor, context))
						continue;

					GetDefaultPinNumber(ibtb, v, editor);

					// Records the parameter index of the first SAFEBOOL input. For an extensible
					// group this is the group's last pin: three pins appended after two existing
					// params give 4.
					if (context.DefaultInput == -1 && v.Type.ToString() == SafetyTypes.stSAFEBOOL)
					{
						context.DefaultInput = ibtb.InputParams.Names.Length - 1;
					}
				}
			}
		}

		public void AddOutputs(IBoxTreeBox ibtb, NWLEditor editor, Context context, ref int iDefaultOutput)
		{
			if (_opCallType == Operator.CALL_METHOD && _instance == Instance.NotRequired && !context.UpdateParamsCommand)
				return;//static methods have no output parameters ...

			bool bFirstOutputIsDataflow = false;
			bool bIsMainOutput = true;

			// Outputs are variables flagged Out but not InOut, not hidden, and not skipped by
			// InRefactoringOperation.
			var outputs = _vars.Where(v => v.HasFlag(VarFlag.Out) && 
											!v.HasFlag(VarFlag.InOut) &&
											!Common.IsHidden(v) &&
											!InRefactoringOperation(v, editor, context)).ToList();

			foreach (IVariable2 v in outputs)
			{
				ibtb.OutputParams.AppendParam(Common.GetParameterName(ibtb, v, _opCallType), (v.Type).ToString());
				if (iDefaultOutput == -1 && v.Type.ToString() == SafetyTypes.stSAFEBOOL)
				{
					iDefaultOutput = ibtb.OutputParams.Names.Length - 1;
				}

				// A function block's main output is its first output with the "dataflow"
				// attribute; every other output gets an appended operand. For other call types,
				// the first output becomes the main one.
				if (_opCallType == Operator.CALL_FUNCTIONBLOCK)
				{
					if (v.HasAttribute("dataflow") && !bFirstOutputIsDataflow)
					{
						bFirstOutputIsDataflow = true;
						ibtb.AddMainOutput();
					}
					else
					{
						AppendOutput(editor, ibtb);
					}
				}
				else
				{
					if (bIsMainOutput)
						ibtb.AddMainOutput();
					else
						AppendOutput(editor, ibtb);
				}
				bIsMainOutput = false;
			}

			// A function block without a dataflow output has its first output as an ordinary
			// operand, so it is replaced by an empty slot. For example, outputs Q, ET become
			// [empty, operand].
			if (_opCallType == Operator.CALL_FUNCTIONBLOCK && ibtb.Outputs.List.Any() && !bFirstOutputIsDataflow)
			{
				ibtb.Outputs.RemoveOutputItem(0);
				ibtb.Outputs.InsertOutputItem(0, null);
			}
		}

		/// <summary>
		/// Creates the operand for a non-main output. EmptyFBPins clears its expression, and it is
		/// marked as an empty pin when NWLOptions.EmptyOperand is empty.
		/// </summary>
		private void AppendOutput(NWLEditor editor, IBoxTreeBox ibtb)
		{
			IOperand iop = APEnvironment.CreateOperand();
			if (Options.Singleton.EmptyFBPins)
			{
				iop.OperandExpr = string.Empty;
			}
			editor.Adapter.SetOperandEmptyPin(iop, String.Empty == NWLOptions.EmptyOperand);
			ibtb.Outputs.AppendOutputItem(iop);
		}

		public void Process3(IBoxTreeBox ibtb, Context context, int iDefaultOutput)
		{
			// Sets SignatureEn or SignatureEno when the first declared input is EN or the first
			// output is ENO, ignoring case and surrounding spaces.
			IVariable[] rgInputs = _sign.AllInputs;
			IVariable[] rgOutputs = _sign.Outputs;
			if (0 != rgInputs.Length && rgInputs[0].OrgName.ToUpperInvariant().Trim() == "EN")
				context.SignatureEn = true;
			if (0 != rgOutputs.Length && rgOutputs[0].OrgName.ToUpperInvariant().Trim() == "ENO")
				context.SignatureEno = true;

			// The safety editor moves the empty main slot to the first SAFEBOOL output; a box
			// without one keeps its slot.
			if (Ad.IsSafetyEditor && iDefaultOutput != -1)
			{
				// For example, outputs [x0, x1, x2, x3] with iDefaultOutput 2 become [x1, x2, x3]
				// after the removal, then [x1, x2, empty, x3], so the empty slot sits at the
				// SAFEBOOL parameter's index.
				ibtb.Outputs.RemoveOutputItem(0);
				ibtb.Outputs.InsertOutputItem(iDefaultOutput, null);
			}
		}

		#endregion ===============================================================================================
	}
}
