using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// BoxTreeVisitor for painting 
	/// BoxTree is constructed by ElreVia Compiler
	/// </summary>
	internal partial class BoxTreePainter : IBoxTreeVisitor4
	{
		private IOnlineVarRef SetENMonitor(IBoxTreeBox ibtb, GfxCell cell)
		{
			if (_bInOnlineView && !_bOutCommented)
			{
				string stPropName;
				// The monitor variable name depends on the compiler version. From 3.5.11 it is
				// "__", then the action name, then "ENENO", then the id. Older versions put the id
				// and then the action name after the prefix.
				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 11, 0))
					stPropName = string.Format("__{0}ENENO{1}", _stActionName, ibtb.Id.ToString());
				else
				{
					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 4, 0))
						stPropName = "__ENENO";
					else
						stPropName = "_ENENO";
					// add id or action name
					if (_stActionName != null)
						stPropName += ibtb.Id.ToString() + "_" + _stActionName;
					else
						stPropName += ibtb.Id.ToString();
				}
				IVarRef varRef = Common.GetVarRef(_onlineState, stPropName, -1, _nProjectHandle, _guidObject, false);
				if (Common.IsValidVarRef(varRef))
				{
					IOnlineVarRef onlineVarRef = Common.GetOnlineVarRef(varRef);
					if (onlineVarRef != null)
						onlineVarRef.SuspendMonitoring();
					return onlineVarRef;
				}
			}
			return null;
		}

		private bool FbContainsDataFlowAttribut(IBoxTreeBox ibtb, Guid guidObject)
		{
			bool bContDataFlowAttr = false;
			if (APEnvironment.Engine.Projects.PrimaryProject == null)
				return false;
			if (ibtb.CallType == Operator.Call)
			{
				ISignature[] aSignature = APEnvironment.LanguageModelMgr.FindSignaturesByName(_nProjectHandle, guidObject, ibtb.BoxType);
				// An ambiguous name with more than one signature is treated as having no dataflow
				// inputs.
				if (aSignature != null && aSignature.Length == 1)
				{
					ISignature2 sign2 = aSignature[0] as ISignature2;
					if (sign2 != null)
					{
						IVariable2[] aVariables = Common.LMM4_GetAllVariables(_nProjectHandle, guidObject, sign2, false);
						if (aVariables != null)
							bContDataFlowAttr = aVariables.Any(v => v.HasFlag(VarFlag.VAR_INPUT) && v.HasAttribute("dataflow"));
					}
				}
			}
			return bContDataFlowAttr;
		}

		/// <summary>
		/// Calculates the required connector cell to the input according to this object's flags.
		/// </summary>
		/// <seealso cref="IFlags.Set"/>
		/// <seealso cref="IFlags.Negation"/>
		/// <seealso cref="IFlags.Rtrig"/>
		/// <seealso cref="IFlags.Ftrig"/>
		private void ApplyFlags(AbstractNWLConnectorCell connectorCell, IFlags flags)
		{
			IFlags2 flags2 = flags as IFlags2;
			if (flags2 != null)
			{
				// Set/reset and negation come from the modifier. Rising and falling edges are only
				// checked when there is no modifier, and a rising edge takes precedence over a
				// falling one. Flags that do not implement IFlags2 leave the cell unchanged.
				switch (flags2.Modifier)
				{
					case FlagsModifier.ModSetResetNegated:
						connectorCell.Set = true;
						connectorCell.Negation = true;
						break;
					case FlagsModifier.ModSetReset:
						connectorCell.Set = true;
						break;
					case FlagsModifier.ModNegated:
						connectorCell.Negation = true;
						break;
					default:
						if (flags.Rtrig)
							connectorCell.Rtrig = true;
						else
						{
							if (flags.Ftrig)
								connectorCell.Ftrig = true;
						}
						break;
				}
			}
		}

		#region IBoxTreeVisitor Members

		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			if (ibtdm.Input != null)
			{
				// The demux that has an input is the branch source. It records its out level and
				// stores the predecessor's online value under VarId, so that demuxes without an
				// input that share the VarId can take it over.
				_bTopLevel = false;
				_sni._lOutId = ibtdm.Id;
				ibtdm.Input.Visit(this);
				// -1 means that no element in the input set the out level, so the connector's
				// middle is used instead.
				if (_sni._yOutLevel == -1)
					_sni._yOutLevel = _CurrentLocation.Y + _iConnectorHeight / 2;
				Debug.Assert(_branches != null);
				BranchInformation branchInfo = _branches[ibtdm.VarId];
				Debug.Assert(branchInfo != null);
				branchInfo.Online = _onlinePredecessor;
				_sni.OutputIsBoolean = _bBoolean;
			}
			else
			{
				// A demux without an input continues a branch whose value was stored earlier by
				// the demux that has the input.
				_bConnectedToSourceDemux = true;
				_sni._yInLevel = _CurrentLocation.Y + _iConnectorHeight / 2;
				_sni._lInId = ibtdm.Id;

				_bBoolean = _sni.InputIsBoolean;
				Neutrino neutrino = new Neutrino();
				_formationLast = neutrino;
				if (_branches != null)
				{
					if (_branches.ContainsKey(ibtdm.VarId))
					{
						_onlinePredecessor = GetBranchOnlineValue(ibtdm);
						// Increase Height
						if(_bInsideOrBrace)
							_rect.Height += _hVarComment + 2 * _hStd;

						// All left neighbors are done.
						_inRightSideCell = null;
					}
				}
				else if (!_bInOnlineView)
				{
					// Programming: Error display
					NWLInformationCell errorCell = new NWLInformationCell();
					errorCell.Icon = Icons.InfoWarning;
					errorCell.Text = string.Format(Strings.NWLWarnCorruptedNetwork, Strings.NWLWarnStandaloneBranchConnector) + "\r\n\r\n" + Strings.NWLNetworkReadOnly;
					errorCell.OfferAutoRepair = false;
					((NWLNetworkCell)_containerCell).ReadOnly = true;
					errorCell.Location = new Point(_CurrentLocation.X, _CurrentLocation.Y - _hStd2 - 1);
					errorCell.Size = new Size(16, 16);
					((NWLNetworkCell)_containerCell).Cells.Add(errorCell);
				}
			}
		}

		public void VisitMux(IBoxTreeMux ibtm)
		{
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
			if (_dm == NWLDisplayMode.LD)
			{
				Atom atom = new Atom();
				NWLTerminatorConnectorCell connectorCell = new NWLTerminatorConnectorCell(ibtt.Id);
				connectorCell.Attrs = Attr.Connector;
				connectorCell.Width = _iConnectorWidth;
				connectorCell.Height = _iConnectorHeight;
				connectorCell.Accepts = Accepts.Contact | Accepts.Box;
				connectorCell.AcceptsBranch = _bInitialSubnetwork && !_bInParallelBranch;
				connectorCell.Location = new Point(_CurrentLocation.X - _iConnectorWidth, _CurrentLocation.Y);
				connectorCell.Boolean = true;

				NWLCalculatedOnlineValue onlineValue = null;
				if (_bInOnlineView && !_bOutCommented)
				{
					// The coil connector is shown as the predecessor AND the power rail.
					onlineValue = new NWLCalculatedOnlineValue(2, "AND", ibtt.Id, _ovTable, _bFlowControlEnabled);
					onlineValue.SetInput(0, _onlinePredecessor);
					onlineValue.SetInput(1, _onlinePowerRail);
				}
				connectorCell.Online = onlineValue;
				_onlinePredecessor = onlineValue;

				// cannot delete a coil connected to parallel or mux/demux
				if (!_bInParallelBranch)
					connectorCell.CanDelete = true;

				AddCell(connectorCell, _containerCell, atom, ibtt);
				// The bounding box is three connector heights tall so there is room for the
				// terminator's rail and coil area.
				Rectangle bb = new Rectangle(connectorCell.Location, new Size(connectorCell.Width, connectorCell.Height * 3));

				// Copied from VisitBox
				if (_bCreateLocalPowerRail)
				{
					// Cell 2: Rail r
					NWLConnectionCell connection = new NWLConnectionCell();
					connection.Attrs = Attr.Connector;
					connection.Tag = "P0";
					// It's 1 pixels wide, so that the whole cell must be 3 pixels wide
					connection.Location = new Point(_CurrentLocation.X - _iConnectorWidth, _CurrentLocation.Y - 2 * _hStd2 - 2);
					connection.Size = new Size(3, _hStd * 3);
					connection.Online = _onlinePowerRail;
					AddCell(connection, _containerCell, atom, null);
				}

				_inLeftSideCell = _inRightSideCell = connectorCell;
				if (_bInitialSubnetwork &&  _containerCell is NWLNetworkCell && ((NWLNetworkCell)_containerCell).NavigationFirstCell == null)
				{
					((NWLNetworkCell)_containerCell).NavigationFirstCell = connectorCell;
				}
				// Let's go for a simple work around: Tweak IFormation.Bounding
				_rect = bb;
				atom.Input = new Point(0, _iConnectorHeight / 2);
				atom.Output = new Point(_iConnectorWidth, _iConnectorHeight / 2);
				_formationLast = atom;
			}
			else	// Statment List
			{
				// Annahme: Terminatoren gibt es nur in letztem Tree.Wäre eine mögliche
				// Fehlerquelle. VisitTerminator sollte nur von Paralles aufgerufen werden,
				// in deren Output kein Demux eingehängt ist.
				// Die Statt List Element-Baumstruktur ist effektiv beschränkt auf einen 
				// Terminator pro Network (der verbunden ist).

				IBoxTreeOperand operand = APEnvironment.CreateBoxTreeOperand();
				operand.Id = ibtt.Id;
				operand.Operand.Id = ibtt.Id;
				operand.Operand.OperandExpr = "TRUE";

				bool bPrevReadOnly = _bReadOnly;
				// _bReadOnly is forced on during the visit and then restored, because VisitOperand
				// would otherwise throw for this synthetic operand.
				_bReadOnly = true; // überschreiben, da sonst Fehler geworfen wird
				VisitOperand(operand);
				_bReadOnly = bPrevReadOnly;

				if (_lastConnectorCell != null)
				{
					// The TRUE operand stands for the terminator, so it cannot be deleted.
					_lastConnectorCell.CanDelete = false;
					_lastConnectorCell.AcceptsBranch = !_bInParallelBranch;
					if (_bInitialSubnetwork && _containerCell is NWLNetworkCell
						&& ((NWLNetworkCell)_containerCell).NavigationFirstCell == null)
					{
						((NWLNetworkCell)_containerCell).NavigationFirstCell = _lastConnectorCell;
					}
				}
			}
		}

		private bool UseParallelLines(IBoxTreeParallel ibtp)
		{
			if (_bAlwaysSingleBranchLine)
				return false;
			// Series mode always draws a single brace line, even when single lines are not forced.
			if (ibtp.Mode == OperationMode.Series)
				return false;
			return true;
		}

		public void Visit(IBoxTreeParallel ibtp)
		{

			// Eigene Cell Klasse.
			// Größe: Ist ein Cell-verpackes Rechteck.Platzierung in anderer Klasse (IECPainter)
			Point orgLoc = _CurrentLocation;
			
			// The local power rail is used by the parallel's own input box, not by the branches,
			// so it is switched off while the branches are visited and restored before the input
			// is visited.
			bool bUsePowerRailForBox = _bCreateLocalPowerRail;
			_bCreateLocalPowerRail = false;
			INWLOnlineValue orgOnlinePredecessor = _onlinePredecessor;
			NWLBraceConnectorCell rightBrace = null;
			// the comment space:
			int commentSpace = Common.AreCommentsVisible ? 5 : 0;
			// extra offset for a parallel. This is used to put a line on the right side
			// of subnetworks to left sibling networks. This percolates to the left side.
			int parallelMargin = 2;

			bool bParallelLines = UseParallelLines(ibtp);

			bool bInLadderOld = _bInLadder;

			_bThereIsClosedBranch = true;

			// This is the top level formation having two children: A network indicator left and
			// the or braces area.
			FormationAND formation = new FormationAND();

			// This formation describes the contents of the or braces area. It can arrange single
			// network rows for ladder - which are arranged in a special network board - or any
			// vertical network board, subnetworks etc. This level is missing actually.
			FormationOR formatBraced = new FormationOR();

			// The external or braces are another level which contains this formation AND separate
			// appearances of left and right brace. This formation is to hold all visuals except
			// the subnetwork indicator and the right brace.
			Formation formatMisc = new Formation();
			formatBraced.Auxiliary = formatMisc;
			formation.AddElement(formatBraced);

			// the _formatting_ or formation
			Formation format = new Formation();
			formatBraced.Strings = format;

			// Right or brace
			rightBrace = new NWLBraceConnectorCell(ibtp.Id, false);
			rightBrace.Doubled = bParallelLines;
			// Both braces share ibtp.Id, so the constant passed to Combine is what keeps the right
			// and left brace tags apart; the left brace uses a different constant.
			rightBrace.Tag = NWLElementPosition.Combine(ibtp.Id, 158329674399744L);
			rightBrace.Width = parallelMargin;
			rightBrace.Attrs = Attr.Connector;
			rightBrace.Location = new Point(_CurrentLocation.X - parallelMargin / 2,
				orgLoc.Y + _iConnectorHeight / 2);
			rightBrace.AllowParallelConversion = true;
			AddCell(rightBrace, _containerCell, formatMisc, null);
			// Left or brace
			NWLBraceConnectorCell leftBrace = new NWLBraceConnectorCell(ibtp.Id, true);
			leftBrace.Doubled = bParallelLines;
			leftBrace.Tag = NWLElementPosition.Combine(ibtp.Id, 140737488355328L);
			leftBrace.Width = parallelMargin;

			leftBrace.Attrs = Attr.Connector;
			leftBrace.AllowParallelConversion = true;
			// leftBrace size not computable until visit completed.

			int maxTreeWidth = 0;
			int rightYEnd = orgLoc.Y;
			bool first = true;

			bool bInParallelBranchOld = _bInParallelBranch;
			_bInParallelBranch = true;

			// falls Parallel-Name online verfügbar ist (vom Compiler in den Imp-Code eingefügt):
			// Dann von der IB für dieses Parallel bereitgestellten Wert lesen.
			IVarRef varRef = null;
			IOnlineVarRef onlineVarRef = null;
			INWLOnlineValue onlineParallelOutput = null;
			GetOnlineVarRef("__" + _stActionName + "P_IN" + ibtp.Id.ToString(), ibtp.Id,
				out varRef, out onlineVarRef);
			if (onlineVarRef != null)
				onlineParallelOutput = new NWLVarRefOnlineValue(varRef, onlineVarRef);

			// Without an input and without a compiler-provided "P_IN" variable, every branch
			// starts from the power rail.
			if (ibtp.Input == null && onlineParallelOutput == null)
				onlineParallelOutput = _onlinePowerRail;
			NWLLazyOnlineValue lazyLastPredecessorOnlineValue = null;
			// With an input, the branch value is only known after ibtp.Input is visited further
			// down, so a lazy placeholder is handed to the branches now and resolved once the
			// input has been visited.
			if (ibtp.Input != null && onlineParallelOutput == null && _onlinePowerRail != null)
			{
				lazyLastPredecessorOnlineValue = new NWLLazyOnlineValue();
				onlineParallelOutput = lazyLastPredecessorOnlineValue;
			}

			int topLeftY = 0;
			int modYCurrent = _CurrentLocation.Y;
			int treeCnt = 0;

			Rectangle rectTemp = _rect;
			foreach (IBoxTree ibt in ibtp.Trees)
			{
				// Only the first branch is shifted left by the comment space, which leaves room
				// for the spacer that centres the brace in the comment area.
				_CurrentLocation.X = orgLoc.X - (treeCnt == 0 ? commentSpace : 0);
				_CurrentLocation.Y = rightYEnd;
				_bInLadder = false;

				_onlinePredecessor = onlineParallelOutput;
				_bMayBeConnectedToParallelBranch = true;
				_bAdjustYCoordinate = false;

				ibt.Visit(this);
				_bAdjustYCoordinate = false;

				Rectangle rect = _formationLast.BoundingBox;

				formatBraced.AddElement(_formationLast);
				if (first)
				{
					first = false;
					topLeftY = rect.Top;
					SetMutualHorizontalNeighborLinks(_inRightSideCell, rightBrace);
					SetMutualHorizontalNeighborLinks(leftBrace, _inLeftSideCell);
					// Only the first branch sets the output level; the level is restored after
					// visiting the input, because visiting it may overwrite _sni.
					modYCurrent = _sni._yOutLevel;
				}
				else
				{
					// Not updated: _yOutLevel !!
					_inRightSideCell.RightCell = rightBrace;
					_inLeftSideCell.LeftCell = leftBrace;
				}
				// Align every subtree below the preceeding one
				int addY = 0;
				if (treeCnt > 0)
				{
					// Each branch after the first is moved so that its top lies _hSpacer below the
					// bottom of the previous branch. For example, a previous bottom of 40, a new
					// top of 10 and a _hSpacer of 4 give a shift of 34.
					addY = formatBraced.Elements[treeCnt - 1].BoundingBox.Bottom
						- _formationLast.BoundingBox.Top;
					// Added a minimum height border
					addY += _hSpacer; 
					_formationLast.Move(0, addY);
				}

				// This uses rect, which is taken before the Move, so rightYEnd is the unshifted
				// bottom that places the next branch.
				rightYEnd = rect.Bottom;

				NWLConnectionCell leftConnector = new NWLConnectionCell();
				leftConnector.Height = 0;
				// This connector runs from the branch's right edge to the right brace and is never
				// negative, so the widest branch gets a zero-width connector.
				leftConnector.Width = Math.Max(0, rightBrace.Left - rect.Right);
				leftConnector.Attrs = Attr.Connector;
				leftConnector.Online = _onlinePredecessor;
				Point pt = ((AbstractFormation)_formationLast).OutputAbsolute;
				leftConnector.Location = new Point(pt.X, pt.Y);
				AddCell(leftConnector, _containerCell, format, null);

				maxTreeWidth = Math.Max(maxTreeWidth, rect.Width);
				++treeCnt;
			}

			_iMainBoxOutputConnectionOffset = 0;

			_bInParallelBranch = bInParallelBranchOld;
			_bMayBeConnectedToParallelBranch = false;

			// Set up height of connectors
			leftBrace.Height = ((AbstractFormation)_formationLast).InputAbsolute.Y - _iConnectorHeight / 2 - orgLoc.Y;
			rightBrace.Height = ((AbstractFormation)_formationLast).OutputAbsolute.Y - _iConnectorHeight / 2 - orgLoc.Y;

			// Linke Klammer. Geht, da minmale Zeichenbreite == maximale Trenner-Breite
			int posLeft = rightBrace.Location.X - maxTreeWidth
					  - leftBrace.Width / 2;
			leftBrace.Location = new Point(posLeft, orgLoc.Y + _iConnectorHeight / 2);
			AddCell(leftBrace, _containerCell, formatMisc, null);

			// Rechteck: BBox einer Parallel-Struktur
			_rect = rectTemp;
			_CurrentLocation = orgLoc;
			_CurrentLocation.X = (leftBrace.Right + leftBrace.Left - (Common.AreCommentsVisible ? 3 : 0)) / 2 - 1;
			_inRightSideCell = leftBrace;

			// Create a spacer connector which places the brace in the middle of the comment area.
			if (commentSpace > 0)
			{
				NWLConnectionCell parallelSpacer = new NWLConnectionCell();
				parallelSpacer.Height = 0;
				parallelSpacer.Width = commentSpace + 1;
				parallelSpacer.Attrs = Attr.Connector;
				parallelSpacer.Online = orgOnlinePredecessor;
				parallelSpacer.Location = new Point(leftBrace.Location.X - commentSpace, leftBrace.Location.Y);
				AddCell(parallelSpacer, _containerCell, formation, null);
			}

			Rectangle rect2 = new Rectangle(new Point(_CurrentLocation.X, topLeftY),
				new Size(rightBrace.Location.X - leftBrace.Location.X, rightYEnd - orgLoc.Y));

			_bCreateLocalPowerRail = bUsePowerRailForBox;

			INWLOnlineValue braceInputOnline;
			if (ibtp.Input != null)
			{
				_bInLadder = false;
				_onlinePredecessor = orgOnlinePredecessor;
				Formation formatInput = new Formation();
				formation.InsertElement(formatInput, 0);
				ibtp.Input.Visit(this);
				formatInput.AddElement(_formationLast);
				formatInput.Input = _formationLast.Input;
				Point dist = Point.Subtract(formatInput.BoundingBox.Location,
					new Size(formation.BoundingBox.Location));
				dist.Offset(formatInput.Input);
				formation.Input = dist;
				SetMutualHorizontalNeighborLinks(_inRightSideCell, leftBrace);
				braceInputOnline = _onlinePredecessor;
				// Resolving the lazy value here completes the values the branches already hold.
				// Skipping this would leave every branch whose predecessor is the placeholder
				// without an input value.
				if (lazyLastPredecessorOnlineValue != null)
					lazyLastPredecessorOnlineValue.RaiseLazyResolved(new LazyResolvedEventArgs(braceInputOnline));
			}

			else
			{
				formation.Input = formatBraced.Elements[0].Input;
				braceInputOnline = _onlinePowerRail;
				if (lazyLastPredecessorOnlineValue != null)
					lazyLastPredecessorOnlineValue.RaiseLazyResolved(new LazyResolvedEventArgs(braceInputOnline));
			}
			Rectangle rectOld = _rect;
			// In case of an input, we must take the full bounding rect,
			// and a Union from rect2 is not possible here. Formatting asserts ...'
			_rect = ibtp.Input != null ? Rectangle.Union(rectOld, rect2) : rect2;

			// The extra connector height keeps the formation taller than its branches.
			_rect.Height += _iConnectorHeight;
			_CurrentLocation.X += rect2.Width;
			_inRightSideCell = rightBrace;
			_bInLadder = bInLadderOld;

			// Wichtig für Szenarien, wenn Eingang in letzer Subnetzwerksebene
			_sni._yOutLevel = modYCurrent;

			if (_bInOnlineView && !_bOutCommented)
			{
				leftBrace.Online = braceInputOnline;
				varRef = null;
				onlineVarRef = null;
				INWLOnlineValue onlineValue = null;
				GetOnlineVarRef("__" + _stActionName + "P_OUT" + ibtp.Id.ToString(), ibtp.Id,
					out varRef, out onlineVarRef);
				if (onlineVarRef != null)
					onlineValue = new NWLVarRefOnlineValue(varRef, onlineVarRef);

				try
				{
					// Der Wert gelesen ist vom OS erstellt, wenn der Öffner folgenden Wert 
					// hat: Oder _lokal_ hat jedes Nebenzweig gelesen und wenn ALLE, die nur
					// einen (Side-)Boxwert haben, Boolean sind.
					if (onlineValue == null)
					{
						// Ermüde den Compiler nicht
						LStringBuilder ss = new LStringBuilder();
						bool bParseErrorOccured = false;
						for (int i = 0; i < ibtp.Trees.Length; i++)
						{
							IBoxTreeBox branchBox = ibtp.Trees[i] as IBoxTreeBox;
							IBoxTreeOperand branchOperand = ibtp.Trees[i] as IBoxTreeOperand;

							if (branchBox != null)
							{
								string snippet = GetBoxSnippet(branchBox);
								// The trailing statement terminator is cut off so the snippet can
								// be nested inside the OR expression.
								int semi = snippet.LastIndexOf(';');
								if (semi >= 0)
									snippet = snippet.Remove(semi);
								ss.Append("(" + snippet + ")");
							}
							else if (branchOperand != null)
							{
								ss.Append("(" + branchOperand.Operand.OperandExpr + ")");
							}
							else
							{
								bParseErrorOccured = true;
								break;
							}
							if (i < ibtp.Trees.Length - 1)
								ss.Append(" OR ");
						}
						if (!bParseErrorOccured)
						{
							GetOnlineVarRef(ss.ToString(), ibtp.Id,
								out varRef, out onlineVarRef);
							if (onlineVarRef != null)
							{
								var calc = new NWLCalculatedOnlineValue(2, "AND", ibtp.Id, _ovTable, _bFlowControlEnabled);
								calc.SetInput(0, braceInputOnline);
								calc.SetInput(1, new NWLVarRefOnlineValue(varRef, onlineVarRef));
								onlineValue = calc;
							}
						}
					}
				}
				catch (Exception)
				{
					onlineValue = null;
				}
				rightBrace.Online = onlineValue;
				_onlinePredecessor = onlineValue;
			}

			formatBraced.Output = formatBraced.Elements[0].Output;
			formatBraced.Input = formatBraced.Elements[0].Input;

			formation.InvalidateBounds();
			formation.Output = new Point(formation.BoundingBox.Width, formatBraced.Elements[0].Output.Y);
			_formationLast = formation;
			_sni.CellConnectedToOutBranch = rightBrace;
		}

		/// <summary>
		/// Returns the online state of "left" branch of the demux' parent parallel.
		/// </summary>
		private INWLOnlineValue GetBranchOnlineValue(IBoxTreeDemux ibtdm)
		{
			INWLOnlineValue onlineValue = null;
			if (ibtdm != null && ibtdm.Input == null)
			{
				Debug.Assert(_branches != null);
				BranchInformation branchInfo;
				if (_branches.TryGetValue(ibtdm.VarId, out branchInfo))
				{
					Debug.Assert(branchInfo != null);
					onlineValue = branchInfo.Online;
				}
			}
			return onlineValue;
		}

		private bool CanInsertInput(IBoxTreeBox ibtb, int nInputIndex)
		{
			// Check for EN/ENO
			bool bENActive = Common.GetEnByPropertyOrParam(ibtb);
			// When EN is active, input 0 is EN and no input can be inserted before it.
			if (bENActive && nInputIndex == 0)
				return false;
				
			string boxName = ibtb.BoxType.ToUpperInvariant().Trim();
			if (boxName == "AND" || boxName == "OR" || boxName == "XOR" || boxName == "AND_THEN"
				|| boxName == "OR_ELSE" || boxName == "ADD" || boxName == "MUL"
				|| boxName == "MIN" || boxName == "MAX")
				return true;
			if (boxName == "MUX")
			{
				// das erste Element ist der Selektor: Die Mux-Eingänge haben einen 
				// um 1 höheren Index als dem Code-Verständnis enspricht.
				if (nInputIndex > (bENActive ? 1 : 0))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns a snippet of the given box.
		/// </summary>
		private string GetBoxSnippet(IBoxTreeBox ibtb)
		{
			// ValueFlow.OperationString needs the input's
			// snippets which are initialized always by a call
			// to ToStringVisitor.VisitBox as side effect.
			if (ibtb.InputItemList.Length > 0)
			{
				IBoxTreeBox firstInput = ibtb.InputItemList[0] as IBoxTreeBox;
				// If the first input is a box with ENO, the snippet is its ENENO variable, negated
				// if that input is negated, instead of the box expression.
				if (firstInput != null && Common.GetEnoByPropertyOrParam(firstInput))
				{
					// EN/ENO gefunden...					
					string enoName;
					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 11, 0))
						enoName = string.Format("__{0}ENENO{1}", _stActionName, firstInput.Id.ToString());
					else
					{
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 4, 0))
							enoName = "__ENENO";
						else
							enoName = "_ENENO";
						if (_stActionName != null)
							enoName += firstInput.Id.ToString() + "_" + _stActionName;
						else
							enoName += firstInput.Id.ToString();
					}
					if (Common.IsNegated(firstInput.Flags))
						return "NOT(" + enoName + ")";
					else
						return enoName;
				}
			}
			bool noRVal = false;
			foreach (IBoxTree ibt in ibtb.InputItemList)
			{
				// An assignment among the inputs means the snippet is an assignment statement, so
				// only its right-hand side is monitored further down.
				if (ibt is IBoxTreeAssign)
				{
					noRVal = true;
					break;
				}
			}

			string snippet = String.Empty;
			try
			{
				var snipHelper = APEnvironment.CreateSnippetHelper();
				Debug.Assert(snipHelper != null);
				snipHelper.SetImplObject(_implObj);
				snippet = snipHelper.GetSnippet(ibtb, false, false, noRVal, true, true);

				// Test for equality comparisons (which have an interface to
				// the function GLTEST and an optimization to LTEST ...
				if (noRVal)
				{
					IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(snippet.Trim(), false, false, false, false);
					scanner.AllowMultipleUnderlines = true;
					Debug.Assert(scanner != null);
					IParser parser = APEnvironment.LanguageModelMgr.CreateParser(scanner);
					Debug.Assert(parser != null);
					ISequenceStatement sequence = parser.ParseStatement();
					if (sequence != null)
					{
						IStatement statement = null;
						// UPDATE: Netwerk 8/8h sieht so aus:
						// NOT(M01_AI_RAW_LESS101BAD := (16#CCCD > M_RAW) OR (M_RAW > 16#FFFF));
						// Das zweite Teil, UNTER der OR-Box NICHT support'ed, invertierte
						// Vergleiche
						bool bNegated = false;
						if (sequence.Statements.Length == 1)
							statement = sequence.Statements[0];
						else if (snippet.StartsWith("NOT(") && sequence.Statements.Length == 4)
						{
							statement = sequence.Statements.FirstOrDefault(st => st is IExpressionStatement);
							bNegated = true;
						}
						// UPDATE END

						if (statement is IExpressionStatement)
						{
							IExpression expr = ((IExpressionStatement)statement).Expr;
							if (expr is IAssignmentExpression)
							{
								snippet = ((IAssignmentExpression)expr).RValue.ToString();
								if(bNegated)
									snippet = "NOT(" + snippet + ")";
							}
						}
					}
				}
			}
			catch
			{
				// Hier ist keine Fehlerbehandlung nötig.
			}
			return snippet;
		}

		/// <summary>
		/// Adds a monitor to the cell. Monitor is of the form ibox.en or const.x
		/// 
		/// Returns the online value of the monitoring string to
		/// allow curve drawing on the cell.
		/// </summary>
		/// <param name="ibtb"></param>
		/// <param name="cell"></param>
		private NWLVarRefOnlineValue SetBoxOutputMonitor(IBoxTreeBox ibtb, GfxCell cell)
		{
			NWLVarRefOnlineValue onlineValue = null;
			// Cells that cannot hold an online value never get a monitor, even in online view.
			if (!(cell is IHasOnlineValue))
				return null;	// Ignore encapsulated boxes
			if (_bInOnlineView && !_bOutCommented)
			{
				string snippet = GetBoxSnippet(ibtb);
				if (!String.IsNullOrEmpty(snippet))
				{
					IVarRef varRef = Common.GetVarRef(_onlineState, snippet, ibtb.Id, _nProjectHandle, _guidObject, false);
					IOnlineVarRef onlineVarRef = null;
					if (varRef != null)
						onlineVarRef = Common.GetOnlineVarRef(varRef);
					if (onlineVarRef != null)
					{
						onlineVarRef.SuspendMonitoring();
						onlineValue = new NWLVarRefOnlineValue(varRef, onlineVarRef);
						((IHasOnlineValue)cell).Online = onlineValue;
						// The variable is registered with the monitor while still suspended, and
						// the cell is registered with it so the cell can be updated later.
						_monitor.AddMonitorVariable(onlineVarRef, cell);
					}
				}
			}
			return onlineValue;
		}

		#endregion
	}
}
