/*
 * Lays out one box node of a box tree as editor cells and records the resulting geometry,
 * neighbour links and online values in shared painter fields. A wired AND is drawn as its inputs
 * placed side by side from right to left and collected into a FormationAND. A wired OR is drawn as
 * its inputs stacked vertically between a left and a right brace connector cell, with a computed
 * OR online value, and collected into a FormationOR. Any other box becomes a box cell holding its
 * type text, optional instance, pin groups, EN monitoring and ST snippet, collected into a
 * Cluster. Each child input is visited recursively through Visit(this), and its results are read
 * back from _formationLast, _rect, _CurrentLocation, _inLeftSideCell, _inRightSideCell and
 * _onlinePredecessor. Some context flags are saved on entry and restored at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.CodeGeneration;
using PELTELOR.ElreVia.Core.AutoDeclare;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.BreakpointsObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	#region Painting Helper Classes

	partial class BoxTreePainter : IBoxTreeVisitor4
	{
		#region IBoxTreeVisitor4 Members

		/// <summary>
		/// Returns nothing. The caller reads the result from _formationLast (the formation just
		/// built), _rect (its extent), _inLeftSideCell and _inRightSideCell (its outer connector
		/// cells) and _onlinePredecessor (its online output).
		/// </summary>
		public void VisitBox(IBoxTreeBox ibtb)
		{
			_bSafeFeedback = true;

			IBoxTree[] aibtInputs = ibtb.InputItemList;
			IBoxTreeOutputs boxoutputs = ibtb.Outputs;
			IBoxTreeOutput boxoutputMain = boxoutputs.List;

			// determine if paint pseudo input
			bool bPseudoOutput = false;
			// Without a type provider bPseudoOutput stays false, so the box is always painted as a
			// normal box cell.
			if (_typeProvider != null)
				bPseudoOutput = _typeProvider.Wired(ibtb, (NWLObject.NWLDisplayMode)_dm, TypeHandlingMode.Standard, true, _stLegacyBranches);

			// Looks for the first input that is a demux with no input of its own, which is treated
			// as a cross connection. Only the first such input is recorded, and -1 means there is
			// none.
			int indexCrossConnection = -1;
			for (int i = 0; i < aibtInputs.Length; i++)
			{
				if (aibtInputs[i] is IBoxTreeDemux
					&& (aibtInputs[i] as IBoxTreeDemux).Input == null)
				{
					indexCrossConnection = i;
					break;
				}
			}


			INWLOnlineValue olvPrevious;
			// When a cross connection exists in an online view that is not commented out, both the
			// local and the shared predecessor become the online value of that branch. Otherwise
			// the inputs continue from the current predecessor.
			if (indexCrossConnection > -1
				&& _bInOnlineView
				&& !_bOutCommented)
			{
				IBoxTreeDemux ibtDemux
					= aibtInputs[indexCrossConnection] as IBoxTreeDemux;
				INWLOnlineValue olvThisBranch = GetBranchOnlineValue(ibtDemux);

				olvPrevious = _onlinePredecessor = olvThisBranch;
			}
			else
				olvPrevious = _onlinePredecessor;

			// Remember our "state".
			bool bIsTopLevelPrevious = _bTopLevel;        // Remember, because it's going to be reset in VisitBox()
			// True when the box type maps to an operator. It later decides CanUpdate and whether
			// the EN pin is monitored.
			bool bWantOperans = Common.GetOperator(ibtb.BoxType) != Operator.None;
			// Only _bFirstAnd, _bInsideOrBrace and _bInLadder are restored at the end. The saved
			// top-level flag is passed to PaintPinGroup, and the saved parallel-branch flag is
			// handed on to the first AND input only.
			bool bInLadderPrevious = _bInLadder;
			bool bInsideOrBracePrevious = _bInsideOrBrace;
			bool bFirstAndPrevious = _bFirstAnd;
			bool bMayBeConnectedToParallelBranchPrevius = _bMayBeConnectedToParallelBranch;

			// suppress pseudo input
			if (bPseudoOutput && indexCrossConnection > -1)
			{
				// Box type checks upper-case and trim the text, so values such as "or " and "Or"
				// also match.
				if (ibtb.BoxType.ToUpperInvariant().Trim() == "OR")
					bPseudoOutput = false; // suppress
			}

			// suppress pseudo output
			if (bPseudoOutput && ibtb.BoxType.ToUpperInvariant().Trim() == "AND" && aibtInputs.Length == 1)
			{
				bPseudoOutput = false;
			}

			if (bPseudoOutput)
			{

				if (ibtb.BoxType.ToUpperInvariant().Trim() == "AND")
				{
					// handle inner inputs of AND
					//
					int iInputYOffset = 0; // Y offset of AND inputs compared to this box y-coordinate
					// The offset is the tallest operand cell among the inputs, measured with
					// DryCreateOperandCell. If any input is not an operand, the offset drops to 0
					// and the loop stops. It is only computed when the current Y is above 0.
					if (_CurrentLocation.Y > 0)
					{
						for (int i = 0; i < aibtInputs.Length; i++)
						{
							IBoxTreeOperand ibtOperand = ibtb.InputItemList[i] as IBoxTreeOperand;

							if (ibtOperand != null)
							{
								int iHeight;
								DryCreateOperandCell(ibtOperand.Operand, StringAlignment.Center, out iHeight);
								iInputYOffset = Math.Max(iInputYOffset, iHeight);
							}
							else
							{
								// inputs of AND are NOT operands! ==> no mirrored cell height
								iInputYOffset = 0;
								break;
							}
						}
					}

					// For example, operand heights of 20 and 28 give an offset of 28, so Y moves
					// down by 31. An offset of 0 leaves Y unchanged.
					_CurrentLocation.Y += iInputYOffset > 0 ? iInputYOffset + 3 : 0;

					Rectangle rect = Rectangle.Empty;
					Point currLocation = _CurrentLocation;
					// The cell count before the inputs marks where this AND's cells begin in the
					// container. Earlier inputs' cells are shifted by index from here.
					int iGfxCellCountBefore = _containerCell.Cells.Count;


					FormationAND and = new FormationAND();

					INeighborCells innerLeftIn = _inLeftSideCell;
					INeighborCells innerRightIn = _inRightSideCell;
					INeighborCells innerLeft = null;
					INeighborCells innerRight = null;
					for (int i = 0; i < aibtInputs.Length; i++)
					{
						int iGfxCellCountBefore2 = _containerCell.Cells.Count;

						// True only for the first input, and only when this AND is not already
						// inside a ladder or is itself the first element of an AND chain.
						_bFirstAnd = (i == 0 && (!_bInLadder || _bFirstAnd));
						_bInLadder = true;
						_bTopLevel = false;
						// Operand splitting is allowed only for operand inputs of a box that
						// BranchHelper records as connected, possibly indirectly, to a source
						// demux.
						_bAllowOperandSplitting = Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(ibtb.Id) && aibtInputs[i].IsOperand();
						// A local power rail starts only at the first input of a first AND that is
						// not the cross connection, not in the initial subnetwork, not inside an
						// OR brace and not in a parallel branch.
						_bCreateLocalPowerRail = i != indexCrossConnection && !_bInitialSubnetwork && _bFirstAnd && !_bInsideOrBrace && !_bInParallelBranch;
						// Only the first input inherits the caller's parallel-branch flag.
						_bMayBeConnectedToParallelBranch = bMayBeConnectedToParallelBranchPrevius && i == 0;
						// An OR child moves _CurrentLocation.Y downward, so after the visit the
						// saved location takes the new Y. The AND then ends at the level the OR
						// left.
						_bAdjustYCoordinate = aibtInputs[i] is IBoxTreeBox && (((IBoxTreeBox)aibtInputs[i]).BoxType == "OR");
						aibtInputs[i].Visit(this);
						if (_bAdjustYCoordinate)
						{
							currLocation.Y = _CurrentLocation.Y;

						}
						_bAdjustYCoordinate = false;
						// The child's source-demux connection result is stored under this box's
						// id. It is read back after the loop, and at the next input's start, to
						// decide operand splitting.
						Common.BranchHelper.Value.SetConnectedToSourceDemuxMayBeIndirect(ibtb.Id, _bConnectedToSourceDemux);

						and.AddElement(_formationLast);

						// The first input's left cell becomes the AND's left end. Each later
						// input's left cell is linked both ways with the previous input's right
						// cell, chaining the inputs horizontally.
						if (i == 0)
							innerLeft = _inLeftSideCell;

						if (i > 0)
							SetMutualHorizontalNeighborLinks(innerRight, _inLeftSideCell);

						innerLeftIn = _inLeftSideCell;
						innerRight = _inRightSideCell;

						// With more than one input this holds for every input after the first.
						// Cells of all earlier inputs are shifted left by the width of the input
						// just painted. For widths 40, 50 and 60, the first input ends up shifted
						// 110 left and the second 60 left.
						if ((i == aibtInputs.Length - 1) || (i != 0))
						{
							for (int j = iGfxCellCountBefore; j < iGfxCellCountBefore2; j++)
							{
								GfxCell g = _containerCell.Cells[j];
								g.Location = new Point(g.Location.X - _rect.Width, g.Location.Y);		// correct cell locations (paint from right to left)
							}
						}

						// The cross-connection input does not count toward the AND's extent. Other
						// inputs extend rect leftward: rect at X=100 with width 40 plus an input
						// of width 50 becomes X=50 with width 90, and height is the larger of the
						// two.
						if (i != indexCrossConnection)
						{
							if (rect.IsEmpty)
								rect = _rect;
							else
							{
								rect.Width += _rect.Width;
								rect.X -= _rect.Width;
								if (_rect.Height > rect.Height) rect.Height = _rect.Height;
							}
						}
					}

					// Operand splitting is cleared so that elements painted after this AND do not
					// inherit it.
					_bConnectedToSourceDemux = Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(ibtb.Id);
					_bAllowOperandSplitting = false;

					// restore global left "to-be-connected" cell pointer to the left of the VisitBox() executed first
					_inLeftSideCell = innerLeft;

					// The AND's output is the last element's output, moved by that element's
					// offset inside the AND bounds. InvalidateBounds must run first so the AND
					// bounding box covers all elements.
					and.Input = and.Elements[0].Input;

					Point outAnd = and.Elements[and.Elements.Length - 1].Output;
					and.InvalidateBounds();

					Point inAnd = Point.Subtract(and.Elements[and.Elements.Length - 1].BoundingBox.Location, new Size(and.BoundingBox.Location));
					inAnd.Offset(outAnd);
					and.Output = inAnd;

					// The AND's online value is the last element's value, since the signal leaves
					// the chain there.
					and.Online = ((and.Elements[and.Elements.Length - 1]) as AbstractFormation).Online;

					_formationLast = and;

					// The caller continues from the starting position, with Y possibly taken from
					// an OR child. rect spans every input except the cross connection.
					_CurrentLocation = currLocation;
					_rect = rect;
				}
				else if (ibtb.BoxType.ToUpperInvariant().Trim() == "OR")
				{
					// handle OR inputs
					//

					Rectangle rect = Rectangle.Empty;
					Point currLocation = _CurrentLocation;
					// Per-input arrays are indexed by input position and used after the loop to
					// pad each OR row to the widest row.
					NWLConnectionCell[] aOrConnectionCell = new NWLConnectionCell[aibtInputs.Length];
					int[] aiCellCountBeforeInput = new int[aibtInputs.Length];
					int[] aiCellCountAfterInput = new int[aibtInputs.Length];
					int[] aiOrWidthWithoutRightVarComments = new int[aibtInputs.Length]; // needed to replace right VarComment cell by connector cell

					// The true and false arguments create the left and the right brace cell of
					// this OR respectively. Every input attaches between them.
					NWLBraceConnectorCell ocleft = new NWLBraceConnectorCell(ibtb.Id, true);
					NWLBraceConnectorCell ocright = new NWLBraceConnectorCell(ibtb.Id, false);

					// The legacy-wired flag is set when the tree being painted is a box of call
					// type 127 in a ladder whose last input is this OR, or a box of call type 129
					// with this OR's id. It later lets the right brace accept an assignment.
					bool bIsLegacyWired = false;
					if (this._ibt is IBoxTreeBox
						&& (_ibt as IBoxTreeBox).CallType == (Operator)127 //=
						&& _bInLadder)
					{
						IBoxTreeBox wireBox = _ibt as IBoxTreeBox;
						IBoxTreeBox orBox = wireBox.InputItemList[wireBox.InputItemList.Length - 1] as IBoxTreeBox;

						bIsLegacyWired = orBox != null && orBox.Id == ibtb.Id;
					}
					else
						bIsLegacyWired =
							this._ibt is IBoxTreeBox
							&& ((_ibt as IBoxTreeBox).CallType == (Operator)129)//:=
							&& _ibt.Id == ibtb.Id;

					int[] rightInCount = new int[aibtInputs.Length];
					int[] rightInIndex = new int[aibtInputs.Length];
					NWLCalculatedOnlineValue olvOr = null;
					// The OR online value has one input slot per OR input. It exists only in an
					// online view that is not commented out.
					if (_bInOnlineView && !_bOutCommented)
						olvOr = new NWLCalculatedOnlineValue(aibtInputs.Length, "OR", ibtb.Id,
							_ovTable, _bFlowControlEnabled);

					FormationOR or = new FormationOR();

					// Nested elements see that they are inside an OR brace. This affects their
					// power-rail decision, and the flag is cleared after the loop.
					_bInsideOrBrace = true;

					INeighborCells innerLeft = _inLeftSideCell, innerRight = _inRightSideCell;
					_inCellLeftOrBrace = ocleft; // 1st Or element heads down to left-brace cell
					int iLegacyOffset = -1;
					for (int i = 0; i < aibtInputs.Length; i++)
					{
						// Every OR input starts from the same predecessor online value because the
						// inputs run in parallel.
						_onlinePredecessor = olvPrevious;

						bool bNoBoxDropPrev = _bNoBoxDrop;
						_bInLadder = true;
						_bNoBoxDrop = _bNoBoxDrop || !_bFirstAnd;          // box dropping above 'OR' element may happen
																			// if not the first in the chain of elements.
						aiCellCountBeforeInput[i] = _containerCell.Cells.Count;
						_bTopLevel = false;

						bool bIsFirstAndBool = false;
						// In LD, only a BOOL or SAFEBOOL operand input may start a local power
						// rail. Other inputs never do.
						if (aibtInputs[i].IsOperand())
						{
							IOperand inOp = (aibtInputs[i] as IBoxTreeOperand).Operand;
							// In LD a BOOL or SAFEBOOL operand is the only kind of
							// OR input that may start a local power rail.
							bIsFirstAndBool = _dm == NWLDisplayMode.LD
								&& (inOp.Type == "BOOL" || inOp.Type == "SAFEBOOL");
						}

						// Each input is visited with both brace cells as its outer neighbours, so
						// its end cells link to the braces.
						_inCellLeftOrBrace = ocleft;
						_inLeftSideCell = ocleft;
						_inRightSideCell = ocright;
						_bFirstInWiredOr = i == 0;
						_bCreateLocalPowerRail = bIsFirstAndBool && !_bInitialSubnetwork && indexCrossConnection == -1 && _bFirstAnd && !_bInParallelBranch;
						// Evaluates to true for every input after the first, so those inputs
						// adjust their Y coordinate.
						_bAdjustYCoordinate = ((i > 0 && !(aibtInputs[i] is IBoxTreeOperand)) || (i > 0));
						aibtInputs[i].Visit(this);
						_bAdjustYCoordinate = false;
						Common.BranchHelper.Value.SetConnectedToSourceDemuxMayBeIndirect(ibtb.Id, _bConnectedToSourceDemux);

						#region Set link between right brace and OR inputs
						// Links the input's resulting online value and the OR value in both
						// directions, with input i filling slot i.
						if (_onlinePredecessor != null && olvOr != null)
						{
							_onlinePredecessor.WiredOr = olvOr;
							olvOr.SetInput(i, _onlinePredecessor);
						}
						#endregion
						aiCellCountAfterInput[i] = _containerCell.Cells.Count;

						_bNoBoxDrop = bNoBoxDropPrev;

						or.AddElement(_formationLast);

						// Each input gets a connector cell at its own row. Its width and X
						// position are set after the loop, once the widest row is known.
						aOrConnectionCell[i] = new NWLConnectionCell();
						aOrConnectionCell[i].Location = new Point(111, _CurrentLocation.Y + _hStd2 - 2);
						aOrConnectionCell[i].Height = 0;
						aOrConnectionCell[i].Attrs = Attr.Connector;
						aOrConnectionCell[i].Online = olvOr;

						// The next input is stacked below this one's bounding box, with a gap of
						// _hStepLD.
						_CurrentLocation.Y = _formationLast.BoundingBox.Bottom + _hStepLD;
						// The unpadded width of each row is kept so its gap to the widest row can
						// be filled later.
						aiOrWidthWithoutRightVarComments[i] = _formationLast.BoundingBox.Width;

						if (rect.IsEmpty)
							rect = _formationLast.BoundingBox;
						else
							rect = Rectangle.Union(rect, _formationLast.BoundingBox);

						// _sni._yOutLevel as left by the first input is saved and restored after
						// the loop, so later inputs do not change it.
						if (i == 0)
						{
							iLegacyOffset = _sni._yOutLevel;
						}


						// Only the first input's right cell becomes the right brace's left
						// neighbour. Every input's right cell points right to the brace.
						if (i == 0)
						{ocright.LeftCell = _inRightSideCell as GfxCell;}

						_inRightSideCell.RightCell = ocright;

						innerLeft = ocleft;
						innerRight = ocright;
					}
					_bInsideOrBrace = false;

					// restore global left and right connector cell references to the left of the VisitBox() executed first
					_inLeftSideCell = ocleft;
					_inRightSideCell = ocright;

					_sni._yOutLevel = iLegacyOffset;

					// Encapsulate Or inputs by Formation element
					Formation auxilary = new Formation();
					or.Auxiliary = auxilary;

					// add line elements (FormationOR provides Or elements with 'null' auxilary elements)
					Formation strings = new Formation();
					or.Strings = strings;


					// adjust connection cells at FlowLines (left-alignment in wired-or-expressions: right boundaries of WireOr outputs are drawn evenly)
					for (int i = 0; i < aibtInputs.Length; i++)
					{
						// For example, with rect width 120 and a row width 80, the gap is 40. That
						// row's cells move 40 to the left, and a 40-wide connector at rect.Right -
						// 40 fills the gap.
						int iWidthDiff = rect.Width - aiOrWidthWithoutRightVarComments[i];
						aOrConnectionCell[i].Width = iWidthDiff;
						aOrConnectionCell[i].Location = new Point(rect.Right - iWidthDiff, aOrConnectionCell[i].Location.Y);

						if (iWidthDiff > 0)
						{
							// alle cells von aiOrConnectCellsCount[i] bis aiOrConnectCellsCount[i+1]-1 um iWidthDiff nach rechts verschieben
							for (int j = aiCellCountBeforeInput[i]; j < aiCellCountAfterInput[i]; j++)
							{
								GfxCell g = _containerCell.Cells[j];
								g.Location = new Point(g.Location.X - iWidthDiff, g.Location.Y);
							}
							AddCell(aOrConnectionCell[i], _containerCell, strings, null);
						}
						else
						{
							// A null element keeps strings aligned by index with the OR inputs
							// when a row needs no padding.
							strings.AddElement(null);
						}

					} // end: adjust connection cells at FlowLines

					_bConnectedToSourceDemux = Common.BranchHelper.Value.ConnectedToSourceDemuxMayBeIndirect(ibtb.Id);


					// adjust brace connector cells
					//
					int braceHeigth = aOrConnectionCell[aOrConnectionCell.Length - 1].Top - aOrConnectionCell[0].Top;

					// left brace = AND element
					ocleft.Tag = NWLElementPosition.Combine(ibtb.Id, 0x8000L << 32);
					// The left brace is centred on the left edge of the OR extent, at the first
					// row's connection level.
					ocleft.Location = new Point(currLocation.X - rect.Width - _iConnectorWidth / 2, currLocation.Y + _hStd2 - 2 + _iMainBoxOutputConnectionOffset);
					ocleft.Width = _iConnectorWidth;
					ocleft.Height = braceHeigth;
					// The left brace is drawn with zero height when the local power rail flag is
					// set at this point.
					if (_bCreateLocalPowerRail) ocleft.Height = 0;
					ocleft.Attrs = Attr.Connector;

					NWLCalculatedOnlineValue olvFirstAnd = null;
					if (_bInOnlineView && !_bOutCommented)
					{
						// The left brace's online value is an AND of the incoming predecessor
						// value and the power rail value.
						olvFirstAnd = new NWLCalculatedOnlineValue(2, "AND", -1, _ovTable, _bFlowControlEnabled);
						olvFirstAnd.SetInput(0, olvPrevious);
						olvFirstAnd.SetInput(1, _onlinePowerRail);
					}
					ocleft.Online = olvFirstAnd;

					AddCell(ocleft, _containerCell, auxilary, null);

					// right brace = OR element
					ocright.Tag = NWLElementPosition.Combine(ibtb.Id, 0x9000L << 32);
					ocright.Location = new Point(currLocation.X - _iConnectorWidth / 2, currLocation.Y + _hStd2 - 2 + _iMainBoxOutputConnectionOffset);
					ocright.Width = _iConnectorWidth;
					ocright.Height = braceHeigth;
					ocright.Attrs = Attr.Connector;
					ocright.Online = olvOr;
					AddCell(ocright, _containerCell, auxilary, null);

					// The right brace accepts dropped boxes. It also accepts branches, but only
					// outside a parallel branch.
					if (!_bInsideOrBrace)
					{
						// allow box accept for the OR element below the first box output
						// on this level
						ocright.Accepts = Accepts.Box;
						if (!_bInParallelBranch)
							ocright.Accepts |= Accepts.Branch;
					}

					// A legacy-wired OR lets its right brace take an assignment. It also becomes
					// the network's last navigation cell, unless one is already set.
					if (bIsLegacyWired)
					{
						ocright.AcceptsAssignment = true;
						if (_containerCell is NWLNetworkCell
							&& ((_containerCell as NWLNetworkCell).NavigationLastCell == null))
						{
							(_containerCell as NWLNetworkCell).NavigationLastCell = ocright;
						}
					}


					// store right brace constant for the box this OR brace feeds into,
					// so this box may draw its VarComment lines after OR
					_sni.CellConnectedToOutBranch = ocright;


					// Bounds are recomputed before the output is derived. _onlinePredecessor
					// becomes the OR value, so the next element reads the OR result.
					or.InvalidateBounds();
					or.Online = olvOr;
					_onlinePredecessor = olvOr;

					_CurrentLocation = currLocation;

					rect.Height += _hVarComment; // just to simulate other AbstractFormations that incorporate VarComments
					_rect = rect;

					or.Input = or.Elements[0].Input;
					// The output is at the right edge of the OR extent, on the first row's output
					// level.
					or.Output = new Point(rect.Width, or.Elements[0].Output.Y);

					_formationLast = or;
				}

				// Set after either wired form, marking the painted result as Boolean.
				_bBoolean = true;


			}
			else
			{
				// paint normal box (not OR)

				bool bEnabled = Common.GetEnByPropertyOrParam(ibtb);
				bool bEnO = Common.GetEnoByPropertyOrParam(ibtb);
				bool bCreateSafeBox = _adapter.PaintBoxSafe(ibtb);

				#region Pin group initialization
				// Pin groups come from the per-object map keyed by box id when that map exists.
				// Otherwise only a main group is built from the box.
				BoxPinGroups pinGroups;
				PrimaryPinGroup mainGroup;
				if (_pinGroupsOfObject != null)
				{
					pinGroups = _pinGroupsOfObject[ibtb.Id];
					mainGroup = pinGroups.PrimaryPinGroup;
				}
				else
				{
					mainGroup = Common.CreateMainPinGroup(ibtb);
					pinGroups = new BoxPinGroups(mainGroup);
				}
				// When named pin groups exist, the main group contributes only its inputs height
				// to the box height.
				bool bPinGroupsAllowed = pinGroups.NamedPinGroups.Any();
				#endregion


				// Cell for Operand Box Types
				//

				bool bIsInstanceCellAndOnlineGenlocs = ibtb.Instance != null && ibtb.Instance.OperandExpr != null;
				BoxInstanceTextCellContext pContextInstance = null;
				BoxTypeTextCellContext pContextType = null;
				if (_contexts != null)
				{
					pContextType = _contexts.Create(ContextType.BoxType) as BoxTypeTextCellContext;
					// Marked function-block-only when the instance has an expression other than
					// "???".
					pContextType.FunctionBlockOnly = bIsInstanceCellAndOnlineGenlocs && ibtb.Instance.OperandExpr != "???";

					pContextInstance = _contexts.Create(ContextType.BoxInstance) as BoxInstanceTextCellContext;
					if (bIsInstanceCellAndOnlineGenlocs)
					{
						// The box type text is parsed as a type declaration to filter what the
						// instance text cell offers.
						IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(ibtb.BoxType, false, false, false, false);
						ICompiledType ctBoxType = APEnvironment.LanguageModelMgr.CreateParser(scanner).ParseTypeDeclaration();

						pContextInstance.FilteredBoxType = ctBoxType;
					}
				}

				// paint monitoring cell for en flag
				NWLMonitoringTextCell enMonitoringCell = null;
				Point locationBackup = _CurrentLocation;		//save to preserve state for returning from function in all cases

				NWLBoxCell boxCell = new NWLBoxCell(ibtb.Id);
				boxCell.Tag = NWLElementPosition.Combine(ibtb.Id, 0x6000L << 32);
				if (bCreateSafeBox)
					boxCell.Attrs = Attr.SafeBox;
				else
					boxCell.Attrs = Attr.Box;

				if (Options.Singleton.ShowBoxIcon)
				{
					if (ibtb is IBoxTreeBox3)
						boxCell.Image = (ibtb as IBoxTreeBox3).Image;
				}

				// The box cell itself carries a constant online value of 1 in online view.
				if (_bInOnlineView && !_bOutCommented)
					boxCell.Online = new NWLConstantOnlineValue(1u);

				if (_ehHelper.DoubleClickHandler != null)
					boxCell.DoubleClick += _ehHelper.DoubleClickHandler;


				// The box cell is the main Atom of a Cluster. Its Strings formation later collects
				// the connecting cells drawn by PaintPinGroup.
				Atom boxMain = new Atom();
				AddCell(boxCell, _containerCell, boxMain, ibtb);

				Cluster boxMainCluster = new Cluster();
				boxMainCluster.Main = boxMain;
				Formation strings = new Formation();
				boxMainCluster.Strings = strings;

				// Logical operators can be expanded. Set the "extensible" flag accordingly.
				string boxtypeTrimmed = ibtb.BoxType.ToUpperInvariant().Trim();
				// Logical and arithmetic operator boxes, and any box whose adapter reports
				// extensible inputs, can be expanded with more inputs.
				boxCell.Extensible = (boxtypeTrimmed == "AND" || boxtypeTrimmed == "&" || boxtypeTrimmed == "OR"
									   || boxtypeTrimmed == "|" || boxtypeTrimmed == "XOR" || boxtypeTrimmed == "AND_THEN"
										|| boxtypeTrimmed == "OR_ELSE" || boxtypeTrimmed == "ADD" || boxtypeTrimmed == "+"
										|| boxtypeTrimmed == "MUL" || boxtypeTrimmed == "*"
										|| boxtypeTrimmed == "MIN" || boxtypeTrimmed == "MAX" || boxtypeTrimmed == "MUX"
										|| _adapter.ContainsExtensibleInputs(ibtb));

				// Indicate if a box call has been changed or is to be deleted
				IModification2 mod = ibtb as IModification2;
				if (mod.Added)
				{ boxCell.Added = true; }
				else if (mod.Deleted) { boxCell.Deleted = true; }
				else if (mod.Changed) { boxCell.Changed = true; }
				else if (mod.Accepted) { boxCell.Accepted = true; }

				boxCell.Changed = mod.Changed;
				boxCell.Inserted = mod.Inserted;

				// Introduced to handle parallel links to FBs
				boxCell.AllowParallelBranch = true;
				// Parallel branches are allowed only when every input after the first is an
				// operand. A box with zero or one input keeps true.
				for (int i = 1; i < aibtInputs.Length; i++)
				{
					if (!aibtInputs[i].IsOperand())
						boxCell.AllowParallelBranch = false;
				}

				if (!bWantOperans) //no program operator call possible
					boxCell.CanUpdate = true;

				NWLTextCell textBoxType = new NWLTextCell();

				if (pContextType != null)
				{
					textBoxType.SetContext(pContextType);
				}

				textBoxType.Text = ibtb.BoxType;
				// The initial width is the default label width and is replaced once the box width
				// is known.
				textBoxType.Bounds = new Rectangle(2, 2, _iNetworkLabelWidth, _hStd - 2);
				textBoxType.Editable = !_bInOnlineView && !_bReadOnly;
				textBoxType.TextChanged += _ehHelper.TextChangedHandler;
				textBoxType.Tag = NWLElementPosition.Combine(ibtb.Id, 0);
				textBoxType.Attrs = Attr.BoxType;
				AddCell(textBoxType, boxCell, null, null);

				GfxCell operandInstance = null;
				bool skipOperandInsertion = false;

				// An instance cell is created above the box. If there is none and the left cell is
				// already an instance text cell, the type text is not linked vertically to it.
				if (bIsInstanceCellAndOnlineGenlocs)
				{
					NWLTextCell nwlInstace;
					NWLMonitoringTextCell instanceMonitoringCell;
					int instanceHeight;
					operandInstance = CreateOperandCell(ibtb.Instance, StringAlignment.Center, false
						, null, null, pContextInstance, boxMain, false, out nwlInstace, out instanceMonitoringCell
						, out instanceHeight, null);
				}
				else if (_inLeftSideCell is NWLTextCell && (_inLeftSideCell as NWLTextCell).IsInstanceTextCell)
					skipOperandInsertion = true;

				if (!skipOperandInsertion)
					SetMutualVerticalNeighborLinks(textBoxType, _inLeftSideCell);

				SetMutualVerticalNeighborLinks(boxCell, textBoxType);

				// coordinates set in CreateGroupCells (via PaintPinGroup)
				foreach (IPinGroup pinGroupX in pinGroups.AllPinGroups)
				{
					CreateGroupCells(pinGroupX, ibtb, boxMain);
				}


				// Now, _CurrentLocation ought to be appropriate for paint next input lines



				// pin groups
				// quick and dirty calculation of box cell size
				int miainboutputs = mainGroup.TotalHeight;
				int maxStandardHeight = _metrics.StandardHeight;
				int maxNetworkLabelWidth = _iNetworkLabelWidth;
				// For example, a main group TotalHeight of 3 with _hVarComment 15 and _hStd 20
				// gives 2*15 + 40 = 70.
				int maxHeight = (miainboutputs - 1) * _hVarComment + 2 * _hStd;

				// adjust width for program operand instance text cells
				if (operandInstance != null)
					maxNetworkLabelWidth = Math.Max(maxNetworkLabelWidth, operandInstance.Width + _hStd);

				// adjust height and network label width if in image-mode
				if (boxCell.Image != null)
				{
					// In image mode the icon side is the standard height minus a ninth, doubled.
					// For example, 27 gives (27 - 3) * 2 = 48.
					maxStandardHeight = (_metrics.StandardHeight - _metrics.StandardHeight / 9) * 2;
					maxNetworkLabelWidth = Math.Max(maxNetworkLabelWidth,
						Math.Max(mainGroup.InputNameCellsWidth, mainGroup.OutputNameCellsWidth) * 2
						+ maxStandardHeight);
					maxHeight = Math.Max(maxHeight, maxStandardHeight + _metrics.StandardHeight);

					// Centres the icon horizontally in the label width, one standard height below
					// the top.
					int boxIconLocX =  // center-aligned
						maxNetworkLabelWidth / 2 - maxStandardHeight / 2;

					boxCell.ImageLocation = new Rectangle(boxIconLocX, _hStd, maxStandardHeight, maxStandardHeight);
				}

				int outputItemsMaxWithOfMainGroup = mainGroup.OutputItemsCellsWidth;
				int requiredGroupWidth = 0; // max width used
				int requiredGroupHeight = 0; //total height used

				// calc width of containing box cell
				foreach (NamedPinGroup pinGroupX in pinGroups.NamedPinGroups)
				{
					int requiredPinWidth = 0;
					int requiredPinHeight = 0;

					// Expanded groups need room for both name columns and their title, while
					// collapsed groups need only one title row. Any other state adds nothing.
					// Widths take the maximum and heights add up.
					if (pinGroupX.State == GroupState.Expanded)
					{
						requiredPinWidth = pinGroupX.InputNameCellsWidth + pinGroupX.OutputNameCellsWidth + _hStd2;
						requiredPinWidth = Math.Max(requiredPinWidth, pinGroupX.PinGroupCell.GroupNameTextCell.Width + _hStd2);
						requiredPinHeight = (pinGroupX.TotalHeight - 1) * _hVarComment + 2 * _hStd;
						outputItemsMaxWithOfMainGroup = Math.Max(outputItemsMaxWithOfMainGroup, pinGroupX.OutputItemsCellsWidth);
					}
					else if (pinGroupX.State == GroupState.Collapsed)
					{
						requiredPinWidth = pinGroupX.PinGroupCell.GroupNameTextCell.Width + _hStd2;
						requiredPinHeight = _hStd;
					}

					requiredGroupWidth = Math.Max(requiredGroupWidth, requiredPinWidth);
					requiredGroupHeight += requiredPinHeight;
				}

				maxNetworkLabelWidth = Math.Max(maxNetworkLabelWidth, mainGroup.InputNameCellsWidth + mainGroup.OutputNameCellsWidth + maxStandardHeight);
				maxNetworkLabelWidth = Math.Max(maxNetworkLabelWidth, _metrics.GetSize(textBoxType).Width + maxStandardHeight);
				maxNetworkLabelWidth = Math.Max(maxNetworkLabelWidth, requiredGroupWidth);

				maxHeight += requiredGroupHeight;
				// The box is never shorter than two standard heights.
				maxHeight = Math.Max(2 * _hStd, maxHeight);

				// Handle en monitoring here as the required width is limited by the outer left connection
				int lastX = outputItemsMaxWithOfMainGroup;		// x-coordinate of output right connection
				lastX += _iConnectorWidth;						// space reserved for connection

				int spaceForEn = 0;
				// EN is monitored only in online view, not commented out, when the EN flag is off
				// and the call type qualifies. The cell takes up width only when its value type is
				// known, but it is registered with the monitor whenever it has an online value.
				if (_bInOnlineView && !_bOutCommented && !bEnabled)
				{
					if ((bWantOperans && ibtb.CallType != (Operator)153) || ibtb.CallType == (Operator)87)
					{
						string snippet = GetBoxSnippet(ibtb);
						enMonitoringCell = GetMonitoringTextCell(snippet, false, false, ibtb.Id);

						if (enMonitoringCell != null && enMonitoringCell.Online != null)
						{
							if (enMonitoringCell.Online.Type != NWLOnlineValueType.typeUnknown)
							{
								AddCell(enMonitoringCell, _containerCell, boxMain, null);
								spaceForEn = enMonitoringCell.Width;
								enMonitoringCell.Location = new Point(_CurrentLocation.X - enMonitoringCell.Width, _CurrentLocation.Y);
							}
							enMonitoringCell.Register(_monitor);
						}
					}
				}

				lastX += spaceForEn;

				// Moves the current X left past outputs, connector and EN cell, so the box's right
				// edge lands at the correct place.
				_CurrentLocation.X -= lastX;        // needed for correct left box cell location

				// paint ST-Snippet
				NWLSTSnippetCell nwlSTSnippetCell = null;
				if (_adapter.ProvidesSTSnippet(ibtb))
				{
					nwlSTSnippetCell = new NWLSTSnippetCell(_guidObject,
						((IBoxTreeBox7)ibtb).STSnippet.Snippet,
						(_implObj as IEmbeddedObject).OwnerObject != null ? (_implObj as IEmbeddedObject).OwnerObject.UniqueIdGenerator : null);
					nwlSTSnippetCell.Location = new Point(2, 35);
					nwlSTSnippetCell.Text = ((IBoxTreeBox7)ibtb).STSnippet != null && String.IsNullOrEmpty(((IBoxTreeBox7)ibtb).STSnippet.Snippet.TextDocument.Text) ? Strings.NWLStSnippetCellDefaultText : ((IBoxTreeBox7)ibtb).STSnippet.Snippet.TextDocument.Text;
					nwlSTSnippetCell.Attrs = Attr.STSnippet;
					nwlSTSnippetCell.Tag = ((IBoxTreeBox7)ibtb).STSnippet.Id;
					nwlSTSnippetCell.Editable = !_bInOnlineView && !_bReadOnly;
					nwlSTSnippetCell.TextChanged += _ehHelper.TextChangedHandler;
					Size snippetPrefSize = nwlSTSnippetCell.GetPreferredSize(boxCell.Control.CreateGraphics(), -1);
					nwlSTSnippetCell.Size = snippetPrefSize;
					// The snippet adds its height plus 20 to the box. If it is wider than the
					// label, the width becomes snippet width + 3, so 200 against 150 gives 203.
					// Otherwise the snippet is stretched to the label width minus 3.
					maxHeight += snippetPrefSize.Height + 20;
					if (snippetPrefSize.Width > maxNetworkLabelWidth)
						maxNetworkLabelWidth += snippetPrefSize.Width + 3 - maxNetworkLabelWidth;
					else
						nwlSTSnippetCell.Size = new Size(maxNetworkLabelWidth - 3, snippetPrefSize.Height);
					AddCell(nwlSTSnippetCell, boxCell, null, null);
				}

				// The box lies entirely to the left of the current X, with its top one standard
				// height above the current Y.
				boxCell.Location = new Point(_CurrentLocation.X - maxNetworkLabelWidth, _CurrentLocation.Y - _hStd);
				boxCell.Size = new Size(maxNetworkLabelWidth, maxHeight);

				// center-align instance in box width
				if (operandInstance != null)
				{
					// The instance is centred over the box, 3 pixels above its top.
					operandInstance.Location = new Point((boxCell.Bounds.Left + boxCell.Bounds.Right - operandInstance.Width) / 2, boxCell.Bounds.Top - operandInstance.Height - 3);
				}

				// set initial width of type box - height is set after all inputs are processed
				textBoxType.Width = boxCell.Width - 3;

				// Adjust Y Coordinate for parameter output sets
				//
				int componentHeight = 0, iMainBoxOutputConnectionOffset = 0;
				// The main group is painted first with a component height of 0. Named groups are
				// then stacked below it using the height accumulated here.
				PaintPinGroup(mainGroup, ibtb, bEnabled, bEnO, bWantOperans, boxCell, enMonitoringCell, boxMainCluster, boxMain, strings, operandInstance, bIsTopLevelPrevious, textBoxType, olvPrevious, bCreateSafeBox, lastX, componentHeight, locationBackup);

				Rectangle bb = mainGroup.BoundingBoxOverall;

				int iHeightOfBox = mainGroup.BoundingBoxOverall.Height;
				if (bPinGroupsAllowed)
				{
					iHeightOfBox = mainGroup.InputsHeight;
					bb.Height = iHeightOfBox;
				}

				// After the main group, componentHeight holds its height plus half a standard
				// height. This is the offset at which the first named group starts.
				componentHeight += iHeightOfBox + _hStd2;


				iMainBoxOutputConnectionOffset = _iMainBoxOutputConnectionOffset;

				// correct adjustments to fit unique inputs besides set of bottom sides (depends on output attachment line count of margin inputs)

				Debug.Assert(boxCell.Cells.Count > 0);
				Rectangle rectDynamic = boxCell.Cells[0].Bounds;
				// Compares the first child cell's top with the main group bounds. If the child is
				// lower, one standard height is added; otherwise the difference plus 2 is added,
				// so tops of 90 and 100 add 12.
				if (rectDynamic.Top > bb.Top)
				{
					// adjust after top upper extension of inputs aligned on left
					bb.Height += _hStd;
				}
				else
				{
					// minimal correction if the top extensions of regular inputs are higher than top extension of none regular inputs
					bb.Height += bb.Top - rectDynamic.Top + 2;
				}
				bb.Y = rectDynamic.Top;
				boxCell.Height = bb.Height + _hStd2;

				if (nwlSTSnippetCell != null) boxCell.Height += nwlSTSnippetCell.Height;

				// paint pingroups
				//
				foreach (NamedPinGroup pinGroupX in pinGroups.NamedPinGroups)
				{
					PaintPinGroup(pinGroupX, ibtb, bEnabled, bEnO, bWantOperans, boxCell, enMonitoringCell, boxMainCluster, boxMain, strings, operandInstance, bIsTopLevelPrevious, textBoxType, olvPrevious, bCreateSafeBox, lastX, componentHeight, locationBackup);

					bb = pinGroupX.BoundingBoxOverall;
					boxCell.Height += bb.Height;
					componentHeight += bb.Height;
					iMainBoxOutputConnectionOffset = Math.Max(iMainBoxOutputConnectionOffset, _iMainBoxOutputConnectionOffset);
				}


				boxMain.InvalidateBounds();
				_iMainBoxOutputConnectionOffset = iMainBoxOutputConnectionOffset;

				// monitor EN pin
				if (bEnO)
				{
					IOnlineVarRef iEnable = SetENMonitor(ibtb, mainGroup.InputPins[0].NameCell);
					if (iEnable != null)
						_monitor.AddMonitorEnVariable(iEnable, mainGroup.InputPins[0].NameCell);
				}

				// _rect grows only when the box is taller than the current extent. Its height is
				// then adjusted by display mode, cluster height and comment visibility.
				if (_rect.Height < boxCell.Height)
				{
					_rect = Rectangle.Union(_rect, boxCell.Bounds);

					if (Options.Singleton.DisplayStraightConnections && _dm == (NWLDisplayMode)1)
					{
						_rect.Height -= _hStd;
					}
					else if (boxMainCluster.BoundingBox.Height < boxCell.Bounds.Height)
						_rect.Height += _hStd;
					else _rect.Height += Options.Singleton.FixedSizeOperand ? 0 :
						(Common.AreCommentsVisible ? _hVarComment : _hStd);

				}

				SetVerticalNeighborLinksForBoxConnectors(pinGroups);

				OutputPin mainOutputPin = pinGroups.MainOutput;
				// The main output's connector becomes the right end for the element that follows.
				if (mainOutputPin != null)
					_inRightSideCell = mainOutputPin.ConnectorCell;

				// Make output relative to formation
				boxMainCluster.Output = System.Drawing.Point.Subtract(boxMainCluster.Output, new Size(boxMainCluster.BoundingBox.Location));
				if (boxMainCluster.Elements.Length > 0)
					boxMainCluster.Input = Point.Add(
						Point.Subtract(boxMainCluster.Elements[0].BoundingBox.Location, new Size(boxMainCluster.BoundingBox.Location)),
						new Size(boxMainCluster.Elements[0].Input));

				_formationLast = boxMainCluster;
				// The caller sees its position unchanged. The box extent is reported only through
				// _rect.
				_CurrentLocation = locationBackup;

				// A top-level function block call with no inputs gets an auxiliary monitoring
				// cell. Any exception raised while adding it is ignored, so painting continues.
				if (_ibt == ibtb && ibtb.InputItemList.Count() == 0)
				{
					if (ibtb.CallType == Operator.FunctionBlockCall)
					{
						try
						{
							AddAuxilaryMonitoringCell(ibtb);
						}
						catch { }

					}
				}


			}


			// Restore "state".
			_bFirstAnd = bFirstAndPrevious;
			_bInsideOrBrace = bInsideOrBracePrevious;
			_bInLadder = bInLadderPrevious;

		}

		#endregion
	}
	#endregion
}
