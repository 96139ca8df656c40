/*
 * Moves the connections of an existing box onto the new box that replaces it, all from the
 * constructor. The constructor first prepares the new box (instance expression, flags, parameter
 * name snapshots). It then maps pins by name when both boxes are the same kind of call and share a
 * pin name, and by position otherwise. Both paths rewrite the input items, input flags and output
 * list of the inserted box in place. The name path also reports through the shared Context whether
 * the old main output disappears.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;


namespace PELTELOR.ElreVia.NWLEditor
{
	public class ReplaceBox
	{
		private readonly string[] _stNewInputParams;
		private readonly string[] _stOldInputParams;
		private readonly string[] _stNewOutputParams;
		private readonly string[] _stOldOutputParams;
		private readonly IBoxTreeBox6 _ibtbToInsert;
		private readonly IBoxTreeBox6 _ibtbToReplace;
		private readonly NWLEditor _editor;
		private readonly Context _context;

		public ReplaceBox(IBoxTreeBox ibtbToInsert, IBoxTreeBox ibtbToReplace, NWLEditor editor, Context context)
		{
			_ibtbToInsert = ibtbToInsert as IBoxTreeBox6;
			_ibtbToReplace = ibtbToReplace as IBoxTreeBox6;
			_editor = editor;
			_context = context;
			// A new box whose instance is still the "???" placeholder takes over the old box's
			// instance expression, but only if that expression is non-blank.
			if (ibtbToInsert.Instance != null && ibtbToInsert.Instance.OperandExpr == "???")
			{
				if (ibtbToReplace.Instance != null &&
					ibtbToReplace.Instance.OperandExpr != null &&
					ibtbToReplace.Instance.OperandExpr.Trim().Length > 0)
					ibtbToInsert.Instance.OperandExpr = ibtbToReplace.Instance.OperandExpr;
			}
			editor.CopyFlags(ibtbToInsert.Flags, ibtbToReplace.Flags);
			// These name arrays are read once here and reused by every mapping step below.
			_stNewInputParams = ibtbToInsert.InputParams.Names;
			_stOldInputParams = ibtbToReplace.InputParams.Names;
			_stNewOutputParams = ibtbToInsert.OutputParams.Names;
			_stOldOutputParams = ibtbToReplace.OutputParams.Names;
			if (_stNewOutputParams.Length == 0)
			{
				while (ibtbToInsert.Outputs.List.Length != 0)
					ibtbToInsert.Outputs.RemoveOutputItem(0);
			}
			if (UseNameBasedMapping(ibtbToInsert, ibtbToReplace))
				ByName();
			else
				ByPosition();
		}

		/// <summary>
		/// Name mapping needs all of these: the same box type (ignoring case and surrounding
		/// spaces), a function, function block, program, operator or method call on the old box, no
		/// extensible inputs on the new box, a known box, and one shared input or output name
		/// ignoring case. For example, old inputs IN, PT and new inputs in, ET share IN, so this
		/// returns true.
		/// </summary>
		private bool UseNameBasedMapping(IBoxTreeBox ibtbToInsert, IBoxTreeBox ibtbToReplace)
		{
			if (ibtbToReplace.BoxType.ToUpperInvariant().Trim() != ibtbToInsert.BoxType.ToUpperInvariant().Trim())
				return false;
			if (ibtbToReplace.CallType != Operator.CALL_FUNCTION &&
				ibtbToReplace.CallType != Operator.CALL_FUNCTIONBLOCK &&
				ibtbToReplace.CallType != Operator.CALL_PROGRAM &&
				ibtbToReplace.CallType != Operator.CALL_OPERATOR &&
				ibtbToReplace.CallType != Operator.CALL_METHOD)
				return false;
			if (_editor.Adapter.ContainsExtensibleInputs(ibtbToInsert))
				return false;
			if (_context.UnknownBox)
				return false;
			var inties = _stNewInputParams.Select(st => st.ToUpperInvariant()).Intersect(_stOldInputParams.Select(o => o.ToUpperInvariant())).ToArray();
			var outies = _stNewOutputParams.Select(st => st.ToUpperInvariant()).Intersect(_stOldOutputParams.Select(o => o.ToUpperInvariant())).ToArray();
			if ((inties.Length + outies.Length) == 0)
				return false;
			return true;
		}

		/// <summary>
		/// Copies each old input onto the new input position with the same name. This match is
		/// case-sensitive, although UseNameBasedMapping compared names ignoring case. New inputs
		/// without a match keep their own items.
		/// </summary>
		private void ByName()
		{
			int iOldInputs = _ibtbToReplace.InputItemList.Length;

			for (int i = 0; i < Math.Max(_stOldInputParams.Length, _stNewInputParams.Length); i++)
			{
				if (i < _stNewInputParams.Length)
				{
					var st = _stNewInputParams[i];
					for (int j = 0; j < iOldInputs; j++)
					{
						if (j < _stOldInputParams.Length && st == _stOldInputParams[j])
						{
							// Inserting at i shifts the current item to i+1, and removing i+1
							// drops it, so the item is replaced in place and later indices stay
							// aligned.
							_ibtbToInsert.InsertInputItem(i, _ibtbToReplace.InputItemList[j]);
							_ibtbToInsert.SetInputFlag(i, _ibtbToReplace.InputFlags[j]);
							_ibtbToInsert.RemoveInputItem(i + 1);		// yes, +1 (!)
							break;
						}
					}
				}
			}

			// outputs
			ByNameOutputs();

			// mainoutput
			if (Common.GetEnoByPropertyOrParam(_ibtbToInsert))
			{
				var iMainOutput = Common.GetBoxMainOutputIndex(_ibtbToInsert);
				if (iMainOutput != null && iMainOutput != 0)
				{
					_ibtbToInsert.Outputs.RemoveOutputItem(iMainOutput.Value);
					_ibtbToInsert.Outputs.InsertOutputItem(0, null);
				}
			}

			// The flag is set only when the old main output index is known and lies within the old
			// names. For example, old outputs Q, ET with main index 0 and new outputs ET, CV give
			// true, because Q is gone.
			int? iMainOutputOfReplacedBox = Common.GetBoxMainOutputIndex(_ibtbToReplace);
			if (iMainOutputOfReplacedBox != null && iMainOutputOfReplacedBox < _stOldOutputParams.Length)
			{
				var stOldOutputParam = _stOldOutputParams[iMainOutputOfReplacedBox.Value];
				_context.BoxLosesMainOutput = !_stNewOutputParams.Any(p => p == stOldOutputParam);
			}
		}

		/// <summary>
		/// Uses the same insert-then-remove pattern as the inputs, so the count does not change.
		/// </summary>
		private void ReplaceOutput(int nIndex,IOperand iop)
		{
			_ibtbToInsert.Outputs.InsertOutputItem(nIndex, iop);
			_ibtbToInsert.Outputs.RemoveOutputItem(nIndex + 1);
		}

		/// <summary>
		/// Fills every empty output slot except i with a fresh operand, so once the caller puts an
		/// empty slot at i, it is the only empty one.
		/// </summary>
		private void ReplaceOutput(int i)
		{
			for (int j = 0; j < _ibtbToInsert.Outputs.List.Length; j++)
			{
				if (_ibtbToInsert.Outputs.List[j] == null && j != i)
					ReplaceOutput(j, (IOperand)APEnvironment.CreateOperand());
			}
		}

		/// <summary>
		/// For each new output name, each equal old name (case-sensitive) copies the old output
		/// across. An empty old slot first clears the other empty slots, so only one empty slot
		/// remains.
		/// </summary>
		private void ByNameOutputs()
		{
			if (_ibtbToReplace.Outputs.List.Length == 0)
				return;

			for (int i = 0; i < _stNewOutputParams.Length; i++)
			{
				var stNew = _stNewOutputParams[i];
				for (int j = 0; j < _stOldOutputParams.Length; j++)
				{
					if (stNew == _stOldOutputParams[j])
					{
						if (_ibtbToReplace.Outputs.List[j] == null)
							ReplaceOutput(i);
						ReplaceOutput(i, _ibtbToReplace.Outputs.List[j]);
					}
				}
			}
		}

		/// <summary>
		/// Inputs are copied index for index. Old inputs beyond the new count are appended only
		/// while DoNotConsiderAdditionalInputs is off and the index is below MaxInputPinCount. For
		/// example, with 4 old inputs, 2 new ones and a maximum of 3, indexes 0 and 1 are replaced,
		/// 2 is appended and 3 is dropped.
		/// </summary>
		private void ByPosition()
		{
			int iNewInputs = _ibtbToInsert.InputItemList.Length;
			for (int i = 0; i < _ibtbToReplace.InputItemList.Length; i++)
			{
				if (i < iNewInputs)
				{
					Common.ReplaceBoxInput(_ibtbToInsert, i, _ibtbToReplace.InputItemList[i]);
					_ibtbToInsert.SetInputFlag(i, _ibtbToReplace.InputFlags[i]);					
				}
				else if (!_editor.State.DoNotConsiderAdditionalInputs && (i < _ibtbToInsert.MaxInputPinCount))
				{
					_ibtbToInsert.AppendInputItem(_ibtbToReplace.InputItemList[i]);
					_ibtbToInsert.SetInputFlag(i, _ibtbToReplace.InputFlags[i]);
				}
				
			}

			ByPositionOutputs();
			{
				// Trims outputs from the end down to the new box's declared output count.
				int iDesired = _ibtbToInsert.OutputParams.Names.Length;
				for (int i = _ibtbToInsert.Outputs.List.Length - 1; i >= iDesired; i--)
					_ibtbToInsert.Outputs.RemoveOutputItem(i);
			}
			{
				// Pads inputs with fresh operands up to the new box's declared input count.
				int iDesired = _ibtbToInsert.InputParams.Names.Length;
				for (int i = _ibtbToInsert.InputItemList.Length; i < iDesired; i++)
					_ibtbToInsert.AppendInputItem(APEnvironment.CreateBoxTreeOperand());
			}
		}

		private void ByPositionOutputs()
		{
			// Within the new output count a slot is removed and refilled at the same index; beyond
			// that count, old outputs are appended.
			IOperand[] list = _ibtbToReplace.Outputs.List;
			int iNewOutputs = _ibtbToInsert.Outputs.List.Length;
			for (int i = 0; i < list.Length; i++)
			{
				if (i < iNewOutputs)
					_ibtbToInsert.Outputs.RemoveOutputItem(i);
				IOperand iop = list[i];
				// An empty old slot stays empty only if no empty slot is left after the removal
				// above. Otherwise a fresh operand is used, so the list never gains a second empty
				// slot.
				if (iop == null)
				{
					if (_ibtbToInsert.Outputs.List.Any(p => p == null))
						iop = APEnvironment.CreateOperand();
				}
				if (i < iNewOutputs)
					_ibtbToInsert.Outputs.InsertOutputItem(i, iop);
				else
					_ibtbToInsert.Outputs.AppendOutputItem(iop);
			}
		}
	}

}
