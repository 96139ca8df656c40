/*
 * Compares two network items field by field for a diff, branching on whether they are operands, IL
 * statements or box-tree nodes. The three flags relax the check: whitespace makes texts compare
 * trimmed, comments skips comment texts, and properties skips ids, addresses, types and call
 * types. Flags, expressions and parameter names are compared regardless. Nested operands, parallel
 * branches and terminator inputs are compared by recursing into Equals with the same flags.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class NetworkComparer : IDiffComparer
	{
		/// <summary>
		/// Shared instance; the comparer holds no state.
		/// </summary>
		internal static readonly NetworkComparer Singleton = new NetworkComparer();

		/// <summary>
		/// Null and empty count as equal, and trimmed texts must always match. "a " against "a"
		/// gives true when whitespace is ignored and false otherwise, because the untrimmed texts
		/// differ.
		/// </summary>
		private bool TextsEqual(string stLeft, string stRight, bool bIgnoreWhitespace)
		{
			if (String.IsNullOrEmpty(stLeft) && !String.IsNullOrEmpty(stRight) ||
				!String.IsNullOrEmpty(stLeft) && String.IsNullOrEmpty(stRight))
				return false;
			if (String.IsNullOrEmpty(stLeft) && String.IsNullOrEmpty(stRight)) return true;
			if (stLeft == null && stRight != null || stLeft != null && stRight == null) return false;
			if (stLeft.Trim() != stRight.Trim()) return false;
			if (stLeft != stRight && !bIgnoreWhitespace) return false;

			return true;
		}

		public bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			// A non-INWLItem argument makes the cast throw InvalidCastException, while a null
			// argument passes the cast and reaches the exception below.
			INWLItem leftNWLItem = (INWLItem)leftItem;
			INWLItem rightNWLItem = (INWLItem)rightItem;
			if (leftNWLItem == null || rightNWLItem == null)
				throw new Exception("not NWLItems");

			// The runtime types must match, which lets each branch cast the right item the same
			// way as the left.
			if (leftItem.GetType() != rightItem.GetType())
				return false;

			// For operands, the expression is always compared, address, type and id unless
			// properties are ignored, and both comment texts unless comments are ignored.
			if (leftItem is IOperand)
			{
				IOperand leftOperand = leftItem as IOperand;
				IOperand rightOperand = rightItem as IOperand;

				if (!TextsEqual(leftOperand.OperandExpr, rightOperand.OperandExpr, bIgnoreWhitespace))
					return false;
				if (leftOperand.Address != rightOperand.Address && !bIgnoreProperties)
					return false;
				if (leftOperand.Type != rightOperand.Type && !bIgnoreProperties)
					return false;
				if (leftOperand.Id != rightOperand.Id && !bIgnoreProperties)
					return false;
				if (!TextsEqual(leftOperand.Comment, rightOperand.Comment, bIgnoreWhitespace) && !bIgnoreComments)
					return false;
				if (!TextsEqual(leftOperand.SymbolComment, rightOperand.SymbolComment, bIgnoreWhitespace) && !bIgnoreComments)
					return false;
				if (!leftOperand.Flags.Equals(rightOperand.Flags))
					return false;
			}
			else if (leftItem is IILStatement)
			{
				IILStatement leftStmt = leftItem as IILStatement;
				IILStatement rightStmt = rightItem as IILStatement;

				if (!TextsEqual(leftStmt.Operator, rightStmt.Operator, bIgnoreWhitespace))
					return false;
				if (!TextsEqual(leftStmt.PostFix, rightStmt.PostFix, bIgnoreWhitespace))
					return false;
				if (!TextsEqual(leftStmt.PreFix, rightStmt.PreFix, bIgnoreWhitespace))
					return false;
				if (leftStmt.Id != rightStmt.Id && !bIgnoreProperties)
					return false;
			}
			else if (leftItem is IBoxTree)
			{
				IBoxTree leftTree = leftItem as IBoxTree;
				IBoxTree rightTree = rightItem as IBoxTree;

				// A box-tree operand compares its id and flags and recurses into the wrapped
				// operand.
				if (leftTree is IBoxTreeOperand)
				{
					IBoxTreeOperand leftOperand = leftItem as IBoxTreeOperand;
					IBoxTreeOperand rightOperand = rightItem as IBoxTreeOperand;

					if (leftOperand.Id != rightOperand.Id && !bIgnoreProperties)
						return false;
					if (!Equals(leftOperand.Operand, rightOperand.Operand, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
					if (!leftOperand.Flags.Equals(rightOperand.Flags))
						return false;
				}
				else if (leftTree is IBoxTreeBox)
				{
					IBoxTreeBox leftBox = leftItem as IBoxTreeBox;
					IBoxTreeBox rightBox = rightItem as IBoxTreeBox;

					if (!TextsEqual(leftBox.BoxType, rightBox.BoxType, bIgnoreWhitespace))
						return false;
					if (leftBox.Id != rightBox.Id && !bIgnoreProperties)
						return false;
					if (leftBox.CallType != rightBox.CallType && !bIgnoreProperties)
						return false;
					if (!leftBox.Flags.Equals(rightBox.Flags))
						return false;

					// Parameter counts and names must always match; parameter types are skipped
					// when properties are ignored.
					if (leftBox.InputParams.Names.Length != rightBox.InputParams.Names.Length)
						return false;
					for (int i = 0; i < leftBox.InputParams.Names.Length; i++)
					{
						if (!TextsEqual(leftBox.InputParams.Names[i], rightBox.InputParams.Names[i], bIgnoreWhitespace))
							return false;
						if (!TextsEqual(leftBox.InputParams.Types[i], rightBox.InputParams.Types[i], bIgnoreWhitespace) && !bIgnoreProperties)
							return false;
					}

					if (leftBox.OutputParams.Names.Length != rightBox.OutputParams.Names.Length)
						return false;
					for (int i = 0; i < leftBox.OutputParams.Names.Length; i++)
					{
						if (!TextsEqual(leftBox.OutputParams.Names[i], rightBox.OutputParams.Names[i], bIgnoreWhitespace))
							return false;
						if (!TextsEqual(leftBox.OutputParams.Types[i], rightBox.OutputParams.Types[i], bIgnoreWhitespace) && !bIgnoreProperties)
							return false;
					}

					// Input flags are compared only up to the shorter input list, so extra inputs
					// on one side do not make the items unequal here.
					int iMax = System.Math.Min(leftBox.InputItemList.Length, rightBox.InputItemList.Length);
					for (int i = 0; i < iMax; i++)
					{
						IFlags2 leftInputFlags = (leftBox as IBoxTreeBox6).InputFlags[i];
						IFlags2 rightInputFlags = (rightItem as IBoxTreeBox6).InputFlags[i];
						if (!leftInputFlags.Equals(rightInputFlags))
							return false;
					}
				}
				else if (leftTree is IBoxTreeAssign)
				{
					// For an assign, only id and flags are compared, not its outputs or right-hand
					// value.
					IBoxTreeAssign leftAssign = leftItem as IBoxTreeAssign;
					IBoxTreeAssign rightAssign = rightItem as IBoxTreeAssign;

					if (leftAssign.Id != rightAssign.Id && !bIgnoreProperties)
						return false;
					if (!leftAssign.Flags.Equals(rightAssign.Flags))
						return false;
				}
				else if (leftTree is IBoxTreeDemux)
				{
					// For a demux, only flags and id are compared; its input is not examined.
					IBoxTreeDemux leftDemux = leftItem as IBoxTreeDemux;
					IBoxTreeDemux rightDemux = rightItem as IBoxTreeDemux;

					if (!leftDemux.Flags.Equals(rightDemux.Flags))
						return false;
					if (leftDemux.Id != rightDemux.Id && !bIgnoreProperties)
						return false;
				}
				else if (leftTree is IBoxTreeParallel)
				{
					IBoxTreeParallel leftParallel = leftItem as IBoxTreeParallel;
					IBoxTreeParallel rightParallel = rightItem as IBoxTreeParallel;

					// For a parallel, the mode and branch count must match, then each branch is
					// compared in order. The parallel's input and id are not compared.
					if (leftParallel.Mode != rightParallel.Mode)
						return false;

					if (leftParallel.Trees.Length != rightParallel.Trees.Length)
						return false;

					for (int i = 0; i < leftParallel.Trees.Length; i++)
					{
						IBoxTree childLeft = leftParallel.Trees[i];
						IBoxTree childRight = rightParallel.Trees[i];

						if (!Equals(childLeft, childRight, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
							return false;
					}
				}
				else if (leftTree is IBoxTreeTerminator)
				{
					IBoxTreeTerminator leftTerminator = leftItem as IBoxTreeTerminator;
					IBoxTreeTerminator rightTerminator = rightItem as IBoxTreeTerminator;

					// Two terminators without input are equal, a terminator with input never
					// equals one without, and two inputs are compared recursively.
					if (leftTerminator.Input == null && rightTerminator.Input != null ||
						leftTerminator.Input != null && rightTerminator.Input == null)
						return false;

					if (leftTerminator.Input != null && rightTerminator.Input != null &&
						!Equals(leftTerminator.Input, rightTerminator.Input, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
				}
				else
					throw new Exception("Unknown NWLItem");
			}
			// An item that is none of IOperand, IILStatement or IBoxTree passes the type check and
			// counts as equal with no field checks.
			return true;
		}

		public int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			// Every item gets the same hash, whatever the flags.
			return 0;
		}
	}
}
