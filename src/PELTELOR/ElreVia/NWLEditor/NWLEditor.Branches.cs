/*
 * Adds branches to the networks of an NWL implementation by reshaping their box trees.
 * InsertBranch moves the selected box tree or operand behind a newly generated name: it inserts a
 * split point carrying that name and an assign that feeds the name back to the old consumer.
 * InsertParallel puts the selected box or operand side by side with a new operand or empty box in
 * a parallel tree. It rearranges the surrounding AND inputs so the parallel takes the original
 * slot. Both methods read the selection from the command arguments through NWLCurrentSelection and
 * change selection.CurrentNetwork in place. Both then hand that network to PerformAction inside a
 * ReplaceNetworkAction.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows.Forms;
	using System.Diagnostics.CodeAnalysis;
    using System.Linq;
	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Actions;
	using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Core.Printing;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.NWLObject;
	using PELTELOR.ElreVia.POUObject;
	using PELTELOR.ElreVia.Printing;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.ToolBox;
	using PELTELOR.ElreVia.Breakpoints;
	using PELTELOR.ElreVia.Bookmarks;
	using PELTELOR.ElreVia.Refactoring;
	using PELTELOR.ElreVia.ProjectLocalization;

    /// <content>
    /// Editor/vewer for NWL. 
    /// </content>
	public partial class NWLEditor
        : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic,
		  IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, IEditor, INWLEditorView, IHasOnlineMode, IHasOnlineMode2, IHasOnlineMode3,
          ILocalizableEditor, ISupportOnlineInstancePreselection
	{
        #region NWL-Manipulation

        #region Commands

        /// <summary>Inserts a new branch.</summary>
        internal void InsertBranch ( string[] arguments )
		{
			// Fetched with false only to check that an implementation object exists; the branch
			// counter is later drawn from the object returned by the call with true.
			INWLImplementationObject nwlobj = GetImplementationObject ( false );
			if ( nwlobj != null )
			{
				var selection = new NWLCurrentSelection ( arguments, 1, nwlobj, true ); // containt network, too

				//---Background only !
				if ( selection.IndexCurrentNetwork == -1 )
					return;

				if ( selection.WorkObject == null )
					return;

				// At most one of bto and operand is set, depending on the interface the selected
				// element implements; both stay null for any other element.
				IBoxTree bto = selection.WorkObject is IBoxTree ? selection.WorkObject as IBoxTree : null;
				IOperand operand = selection.WorkObject is IOperand ? selection.WorkObject as IOperand : null;
				IBoxTree parent = selection.Parent;
				int indexInParent = selection.IndexInParent;

				// For this focused-element type, a selected box-tree operand is only branched when
				// it sits at position 1 or later inside an AND box. The inputs before it move into
				// a new nested AND box at input 0, which becomes the tree to branch. Example:
				// AND(a,b,c) with c selected (index 2) becomes AND(AND(a,b),c) with indexInParent
				// 0.
				if ( selection.WorkObject is IBoxTreeOperand && selection.TypeOfFocusedElement == 105553116266496L )
				{
					IBoxTreeBox parentBox = parent as IBoxTreeBox;
					if ( parentBox != null && parentBox.BoxType.ToUpperInvariant ( ).Trim ( ) == "AND" && indexInParent > 0 )
					{
						IBoxTree[] inputParams = parentBox.InputItemList;
						IBoxTreeBox newParentBox = APEnvironment.CreateBoxTreeBox ( );
						newParentBox.BoxType = "AND";
						for ( int i = 0; i < indexInParent; i++ )
						{
							newParentBox.AppendInputItem ( inputParams[i] );
							// Inputs are taken from inputParams by i, while the parent always
							// drops its current first input, so the first indexInParent inputs are
							// moved in order.
							parentBox.RemoveInputItem ( 0 );
						}
						bto = newParentBox;
						parentBox.InsertInputItem ( 0, ( IBoxTree ) newParentBox );
						indexInParent = 0;
					}
					else
                        return;
				}

				// Work only proceeds for a box tree, or for an operand that is a direct input of a
				// box; anything else leaves the network untouched.
				if ( bto != null || ( operand != null && parent is IBoxTreeBox ) )
				{
					//---Generate new Name
					INWLImplementationObject nwlimpobj = GetImplementationObject ( true );
					if ( nwlimpobj == null )
						return;

					// Stays "???" when a box tree is branched, because only the operand case has
					// an old name to carry over.
					string operandName = "???";
					long branchBranch = nwlimpobj.GetNextBranchCounter ( );
					// The custom format keeps "_B" literal and pads to four digits, so counter 7
					// gives "_B0007" and 12345 gives "_B12345".
					string newName = branchBranch.ToString ( "_B0000" );

					//---Get Assign/Decompose
					IOperand newOperand;
					IBoxTreeAssign newAssign;
					IBoxTree newChainTree = null;

					//---Split?
					if ( bto != null )
					{
						//------- Replace
						//--- New connection operator polarity decompose.
						newOperand = APEnvironment.CreateOperand ( );
						// The selected tree becomes the right side of an assign that writes the
						// new name. The whole network item is saved as newChainTree, and the
						// assign takes its place. InsertTree shifts the old item to index + 1,
						// which is why that index is removed.
						newOperand.OperandExpr = newName;
						newAssign = APEnvironment.CreateBoxTreeAssign ( );
						newAssign.Outputs.AppendOutputItem ( newOperand );
						//--- New connection operator polarity decompose.
						newAssign.RValue = bto;

						//---Get chain
						newChainTree = selection.CurrentNetwork.GetTree ( selection.IndexNetworkItem );

						//--- Replace point with assign
						selection.CurrentNetwork.InsertTree ( selection.IndexNetworkItem, ( IBoxTree ) newAssign );
						//--- Remove point chain
						selection.CurrentNetwork.RemoveNetworkItem ( selection.IndexNetworkItem + 1 );
					}
					else
					{
						// The operand is renamed to the branch name in place, and its former
						// expression is kept for the closing assign.
						operandName = operand.OperandExpr;
						operand.OperandExpr = newName;
					}

					//---Index more than the current: Name Referenz
					int searchIndex = selection.IndexNetworkItem + 1;
					// In FBD mode the split point goes just before the next existing split point
					// after the current item, or at the end of the network; other modes place it
					// right after the current item.
					if ( this._dmView == NWLDisplayMode.FBD )
					{
						while ( searchIndex < selection.CurrentNetwork.NetworkItemCount )
						{
							if ( selection.CurrentNetwork.GetSplitPoint ( searchIndex ) != null )
								break;
							searchIndex++;
						}
					}

					//--- Insert split point after the current 
					newOperand = APEnvironment.CreateOperand ( );
					newOperand.OperandExpr = newName;
					// The split point publishes the new name, so later items can read it.
					selection.CurrentNetwork.InsertSplitPoint ( searchIndex, newOperand );

					//--- New connection operator Variable
					IBoxTreeOperand operandTree = APEnvironment.CreateBoxTreeOperand ( );
					operandTree.Operand.OperandExpr = newName;

					// The slot the cut-out tree held is refilled with an operand reading the new
					// name, whether that slot is a box input or an assign's right side.
					if ( bto != null && parent != null )
					{
						var boxParent = parent as IBoxTreeBox;
						if ( boxParent != null )
						{
							Common.ReplaceBoxInput ( boxParent, indexInParent, operandTree );
						}
						else
						{
							IBoxTreeAssign parentAssign = parent as IBoxTreeAssign;
							if ( parentAssign != null )
							{
								parentAssign.RValue = operandTree;
							}
							else
								Debug.Assert ( false, "No parent found" );
						}
					}

					//---Difference Mode
					if ( _dmView == NWLDisplayMode.FBD )
					{
						//---Find the next impoint
						while ( searchIndex < selection.CurrentNetwork.NetworkItemCount )
						{
							// In FBD mode this skips forward to the first tree after the split
							// point.
							if ( selection.CurrentNetwork.GetTree ( searchIndex ) != null )
								break;
							searchIndex++;
						}
						//---Skip the following trees
						while ( searchIndex < selection.CurrentNetwork.NetworkItemCount )
						{
							// Then it steps past the whole run of consecutive trees, so the
							// closing assign lands after that group; other modes just step one
							// past the split point.
							if ( selection.CurrentNetwork.GetTree ( searchIndex ) == null )
								break;
							searchIndex++;
						}
					}
					else
                        searchIndex++;

					//---Migrate Chain to replace
					if ( newChainTree != null && parent != null )
					{
						//---Insert new chain
						selection.CurrentNetwork.InsertTree ( searchIndex, newChainTree );
						// The saved chain is reinserted only when the cut tree had a parent, and
						// the closing assign follows it.
						searchIndex++;
					}

					//---Generate assign
					newAssign = APEnvironment.CreateBoxTreeAssign ( );

					//--- New operator
					operandTree = APEnvironment.CreateBoxTreeOperand ( );
					operandTree.Operand.OperandExpr = newName;

					//--- New output operator
					newOperand = APEnvironment.CreateOperand ( );
					//--- Transfer the old name
					if ( operand != null )
						newOperand.OperandExpr = operandName;

					// For an operand branch the output takes the operand's old name, so the
					// original consumer still gets its value through the new name. For a box-tree
					// branch the output keeps whatever expression CreateOperand gives it.
					newAssign.Outputs.AppendOutputItem ( newOperand );
					newAssign.RValue = operandTree;

					//--- Insert the assign
					selection.CurrentNetwork.InsertTree ( searchIndex, newAssign );

					// Sorting happens before the replace action, so the network recorded by the
					// action is already ordered.
					SortBranches ( selection.CurrentNetwork );
					PerformAction ( new ReplaceNetworkAction ( this, selection.IndexCurrentNetwork, selection.CurrentNetwork ) );
				}
			}
		}

		/// <summary>Inserts a parallel branch.</summary>
		internal long InsertParallel ( string[] arguments )
		{
			// Returns the new tree's Id, or -1 when there is no implementation object or no
			// current network.
			INWLImplementationObject nwlobj = GetImplementationObject ( false );
			if ( nwlobj != null )
			{
				// The selection is read from argument position 3. arguments[0] is the negation
				// flag, arguments[2] the up/down position, and an eighth argument equal to
				// "EmptyBox" asks for a box instead of an operand.
				var selection = new NWLCurrentSelection ( arguments, 3, nwlobj, true );

				//---Background only !
				if ( selection.IndexCurrentNetwork == -1 )
					return -1;

				// Only a numeric value of exactly 1 negates; a non-numeric string makes
				// Convert.ToInt32 throw.
				bool negated = Convert.ToInt32 ( arguments[0] ) == 1;

				//---Create the new tree
				IBoxTree newTree = null;
				// The empty box gets placeholder type and instance, two inputs and one BOOL
				// output. Input 0 is then replaced by a terminator so the box's first input is
				// left open. With the EmptyFBPins option the input operands carry empty
				// expressions.
				if ( arguments.Length == 8 && arguments[7] == "EmptyBox" )
				{
					IBoxTreeBox newBox = APEnvironment.CreateBoxTreeBox ( );
					newBox.BoxType = "???";
					newBox.Instance.OperandExpr = "???";
					newTree = newBox;
					newBox.CallType = Operator.Call;
					for ( int ix = 0; ix < 2; ++ix )
					{
						IBoxTreeOperand newOper = APEnvironment.CreateBoxTreeOperand ( );
						if (Options.Singleton.EmptyFBPins)
							newOper.Operand.OperandExpr = string.Empty;
						newBox.AppendInputItem ( newOper );
					}
					newBox.Outputs.AppendOutputItem ( null );
					newBox.OutputParams.AppendParam ( "", "BOOL" );

					newBox.SetInputTree ( 0, APEnvironment.CreateBoxTreeTerminator ( ) );
				}
				else
				{
					// The negation is only applied when the operand's flags implement IFlags2.
					IBoxTreeOperand newOper = APEnvironment.CreateBoxTreeOperand ( );
					newOper.Operand.OperandExpr = "???";
					newOper.Operand.Type = "BOOL";

					if ( newOper.Flags is IFlags2 )
						( newOper.Flags as IFlags2 ).Negation2 = negated;
					newTree = newOper;
				}

				// Pos.Up puts the new tree first in the parallel; any other position puts it after
				// the selected element.
				Pos insertPos = Common.ToPosition ( arguments[2] ); // parallel branch position

				//---Connection operator/Mode
				if ( selection.WorkObject is IBoxTreeBox )
				{
					IBoxTreeBox workbox = selection.WorkObject as IBoxTreeBox;
					// A box only gets a parallel when it has inputs and its input 0 is connected.
					// That input becomes the OR parallel's input, and the box gets a terminator
					// instead. Example: X feeding box B becomes X feeding OR(new, B) for Up.
					if ( workbox.InputItemList.Length > 0 ) //---No It/Out/InOut
					{
						IBoxTree input = workbox.InputItemList[0];
						IBoxTree parent = selection.Parent;

						//--- Connected?
						if ( input != null )
						{
							IBoxTreeParallel parallelTree = APEnvironment.CreateBoxTreeParallel ( );
							parallelTree.Mode = OperationMode.OR;

							// Due to migration the unconnected input might be not the name
							IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator ( );
							terminator.SetInputTree ( 0, null );
							workbox.SetInputTree ( 0, terminator );

							//---Inserts AS BranchTree 
							if ( insertPos == Pos.Up ) //---Up
							{
								parallelTree.Append ( newTree );
								parallelTree.Append ( workbox );
							}
							else //---Down
							{
								parallelTree.Append ( workbox );
								parallelTree.Append ( newTree );
							}
							parallelTree.SetInputTree ( 0, input );

							//---Inserts the new tee into
							if ( parent is IBoxTreeAssign )
								( parent as IBoxTreeAssign ).SetInputTree ( 0, parallelTree );
							else if ( parent is IBoxTreeBox )
							{
								var nrs = new BoxTreeRangeSelection ( selection );

								if ( nrs.Ranges?.Count == 1 )
								{
									BoxTreeRange activRange = nrs.Ranges[0];

									if ( activRange.Parent != null && activRange.Parent is IBoxTreeBox )
									{
										IBoxTreeBox boxtree = activRange.Parent as IBoxTreeBox;

										if ( boxtree.BoxType.ToUpperInvariant ( ).Trim ( ) == "AND" )
											boxtree.SetInputTree ( activRange.StartIndex, parallelTree );
										else
											boxtree.SetInputTree ( activRange.StartIndex, parallelTree );
									}
								}
							}
							else if ( parent is IBoxTreeDemux )
								( parent as IBoxTreeDemux ).SetInputTree ( 0, parallelTree );
							else if ( parent is IBoxTreeParallel )
							{
								//--- As predecessor?
								IBoxTreeParallel owner = parent as IBoxTreeParallel;
								// An index of -1 means the box is the parallel's input rather than
								// one of its branches.
								if ( selection.IndexInParent == -1 )
									owner.SetInputTree ( -1, parallelTree );
								else
									owner.Set ( selection.IndexInParent, parallelTree );
							}
							else if ( parent == null )
								selection.CurrentNetwork.SetTree ( selection.IndexNetworkItem, parallelTree );

							//----------
							PerformAction ( new ReplaceNetworkAction ( this, selection.IndexCurrentNetwork, selection.CurrentNetwork ) );

							// select the new box
							Select ( PositionHelper.CombinePosition ( NWLElementPosition.Combine ( newTree.Id, 105553116266496L ), 0 ), -1 );
						}
					}
				}
				else if ( selection.WorkObject is IBoxTreeOperand )
				{
					IBoxTreeBox parentBox = selection.Parent as IBoxTreeBox;
					int indexInParent = selection.IndexInParent;

					IBoxTreeParallel workParallel = selection.WorkObject as IBoxTreeParallel;
					// Test if it is a range: insert in sub-range
					BoxTreeRangeSelection nwrs = new BoxTreeRangeSelection ( selection );
					if ( nwrs.Ranges?.Count == 1 )
					{
						BoxTreeRange activRange = nwrs.Ranges[0];
						// For a range of several elements, when the selected element is not itself
						// a parallel, the parent box is taken from the range: either the box
						// itself or the right side of an assign.
						if ( workParallel == null && activRange.StartIndex != activRange.EndIndex ) // no parallel alredy?
						{
							if ( activRange.Parent is IBoxTreeAssign )
								parentBox = ( activRange.Parent as IBoxTreeAssign ).RValue as IBoxTreeBox;
							else
								parentBox = activRange.Parent as IBoxTreeBox;
						}

						if ( parentBox != null )
						{
							// The range inputs move into a copy of the parent box with the same
							// type and call type. Example: AND(a,b,c,d) with range 1..2 gives
							// newBox2 AND(b,c) and leaves the parent as AND(a,d).
							indexInParent = activRange.StartIndex;

							IBoxTreeBox newBox2 = APEnvironment.CreateBoxTreeBox ( );
							newBox2.BoxType = parentBox.BoxType;
							newBox2.CallType = parentBox.CallType;
							newBox2.Instance.OperandExpr = null;

							// Indexed by iPrex while the parent always removes at StartIndex, so
							// StartIndex holds the current range element when the flags are
							// copied.
							IBoxTree[] inputParams = parentBox.InputItemList;

							var parentBox6 = parentBox as IBoxTreeBox6;
							var newBox6 = newBox2 as IBoxTreeBox6;

							for ( int iPrex = activRange.StartIndex; iPrex <= activRange.EndIndex; iPrex++ )
							{
								newBox2.AppendInputItem ( inputParams[iPrex] );

								if ( parentBox6 != null && newBox6 != null )
									CopyFlags ( newBox6.InputFlags[newBox6.InputFlags.Length - 1], parentBox6.InputFlags[activRange.StartIndex] );

                                parentBox.RemoveInputItem ( activRange.StartIndex );
							} // for

							/// --- Create the AND-Box
							IBoxTreeBox newBox = APEnvironment.CreateBoxTreeBox ( );
							newBox.BoxType = "AND";
							newBox.CallType = Operator.CloseParenthesis;
							newBox.Instance.OperandExpr = null;

							// The inputs before the range are gathered into a closing-parenthesis
							// AND box that becomes the parallel's input. They are removed from the
							// parent after the parallel is inserted.
							for ( int ia = 0; ia < indexInParent; ia++ )
							{
								 newBox.AppendInputItem ( parentBox.InputItemList[ia] );
							}

							// --- 1.Parallel-Tree erstellen
							IBoxTreeParallel newParallelTree = APEnvironment.CreateBoxTreeParallel ( );
							newParallelTree.Mode = OperationMode.AND;

							// Due to migration the unconnected input might be not the name
							IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator ( );
							terminator.SetInputTree ( 0, null );

							//---Inserts AS BranchTree 
							if ( insertPos == Pos.Up ) //---Up
							{
								newParallelTree.Append ( newTree );
								newParallelTree.Append ( newBox2 );
							}
							else //---Down
							{
								newParallelTree.Append ( newBox2 );
								newParallelTree.Append ( newTree );
							}
							newParallelTree.SetInputTree ( 0, newBox );
							// --- 2.Parallel-Tree erstellen
							parentBox.InsertInputItem ( indexInParent, ( IBoxTree ) newParallelTree );
							// Counting down keeps the remaining indices valid; continuing the
							// example, AND(a,P,d) becomes AND(P,d).
							for ( int ia = indexInParent; ia-- > 0; )
								parentBox.RemoveInputItem ( ia );

							PerformAction ( new ReplaceNetworkAction ( this, selection.IndexCurrentNetwork, selection.CurrentNetwork ) );
						}
					}
					else if ( parentBox != null )
					{
						/// --- Create the AND-Box
						IBoxTreeBox newBox = APEnvironment.CreateBoxTreeBox ( );
						newBox.BoxType = "AND";
						newBox.CallType = Operator.CloseParenthesis;
						newBox.Instance.OperandExpr = null;
						// The predecessor of the new parallel is chosen by position. At index 1 an
						// existing box at input 0 is reused. At index 0 there is no predecessor.
						// Otherwise the preceding inputs go into a new AND box; for example,
						// selecting c in AND(a,b,c) yields AND(P) with P fed by AND(a,b).
						if ( indexInParent == 1 && parentBox.InputItemList[0] is IBoxTreeBox )
							newBox = parentBox.InputItemList[0] as IBoxTreeBox;
						else if ( indexInParent == 0 )
							newBox = null;
						else
						{
							for ( int i = 0; i < indexInParent; i++ )
							{
								newBox.AppendInputItem ( parentBox.InputItemList[i] );
							}
						}

						// --- 1.Parallel-Tree erstellen
						IBoxTreeParallel newParallelTree = APEnvironment.CreateBoxTreeParallel ( );
						newParallelTree.Mode = OperationMode.AND;

						// Due to migration the unconnected input might be not the name
						IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator ( );
						terminator.SetInputTree ( 0, null );
						// The slot holds a terminator while the operand is moved into the
						// parallel, and ReplaceBoxInput then puts the parallel in that slot.
						parentBox.SetInputTree ( indexInParent, terminator );

						//---Inserts AS BranchTree 
						if ( insertPos == Pos.Up ) //---Up
						{
							newParallelTree.Append ( newTree );
							newParallelTree.Append ( selection.WorkObject as IBoxTree );
						}
						else //---Down
						{
							newParallelTree.Append ( selection.WorkObject as IBoxTree );
							newParallelTree.Append ( newTree );
						}
						newParallelTree.SetInputTree ( 0, newBox );

						// --- 2.Parallel-Tree erstellen
						Common.ReplaceBoxInput ( parentBox, indexInParent, newParallelTree );

						for ( int i = indexInParent; i-- > 0; )
							parentBox.RemoveInputItem ( i );

						// When the parent box ends with a single input and the grandparent is a
						// parallel, the new parallel takes the box's place in the grandparent.
						if ( selection.ParentParent is IBoxTreeParallel && parentBox.InputItemList.Length == 1 ) //Cascade
							( selection.ParentParent as IBoxTreeParallel ).Set ( selection.IndexInParentParent, newParallelTree );

						// The network item's tree is normalized before the replace action records
						// the network.
						NormalizeBoxTree ( selection.CurrentNetwork.GetTree ( selection.IndexNetworkItem ), false );
						PerformAction ( new ReplaceNetworkAction ( this, selection.IndexCurrentNetwork, selection.CurrentNetwork ) );
					}
					else if ( parentBox == null && selection.Parent is IBoxTreeParallel ) //Cascade ->
					{
						IBoxTreeParallel owner = selection.Parent as IBoxTreeParallel;
						// --- 1.Parallel-Tree erstellen
						IBoxTreeParallel newParallelTree = APEnvironment.CreateBoxTreeParallel ( );
						newParallelTree.Mode = OperationMode.AND;

						// Due to migration the unconnected input might be not the name
						IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator ( );
						terminator.SetInputTree ( 0, null );

						// An index below 0 means the operand is the owning parallel's input;
						// otherwise it is the branch at that index. The slot is terminated first
						// and then filled with the new AND parallel, which gets no input tree of
						// its own.
						if ( indexInParent < 0 )
							owner.SetInputTree ( 0, terminator );
						else
							owner.Set ( indexInParent, terminator );

						//---Inserts AS BranchTree 
						if ( insertPos == Pos.Up ) //---Up
						{
							newParallelTree.Append ( newTree );
							newParallelTree.Append ( selection.WorkObject as IBoxTree );
						}
						else //---Down
						{
							newParallelTree.Append ( selection.WorkObject as IBoxTree );
							newParallelTree.Append ( newTree );
						}

						// --- 2.Parallel-Tree erstellen
						if ( indexInParent < 0 )
							owner.SetInputTree ( 0, newParallelTree );
						else
							owner.Set ( selection.IndexInParent, newParallelTree );

						NormalizeBoxTree ( selection.CurrentNetwork.GetTree ( selection.IndexNetworkItem ), false );
						PerformAction ( new ReplaceNetworkAction ( this, selection.IndexCurrentNetwork, selection.CurrentNetwork ) );
					}
				}

				// The Id is returned whenever a network was found, including cases where none of
				// the branches above changed the network.
				return newTree.Id;
			}

			return -1;
		}

		#endregion

		#endregion
	}
}
