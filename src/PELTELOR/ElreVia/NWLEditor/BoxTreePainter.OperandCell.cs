/*
 * Builds one container cell for an operand, stacking rows from top to bottom: an optional operand
 * comment, symbol comment and symbol address, then the operand text. In online view it also adds
 * monitoring cells beside the text, including one cell per non-numeric index inside the first
 * bracket pair. Widths and heights are summed as rows are added, then every row is re-aligned
 * horizontally against the widest one. The method reads painter state (_metrics, _hStd,
 * _iFixedOperandWidth, the online, print and read-only flags) and adds cells under _containerCell.
 * It leaves the last row cell in _inLeftSideCell and _inRightSideCell.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
	using System.Drawing;
	using System;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.NWLObject;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Help;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.Engine;
	using PELTELOR.ElreVia.Controls.Interfaces;
	using PELTELOR.ElreVia.Core.Objects.Kernel;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Compiler;
	using System.Linq;
	
	partial class BoxTreePainter: IBoxTreeVisitor4
	{
		#region Assistance Methods
		
		/// <summary>
		/// Returns null for a null operand; otherwise returns the sized container. It hands out the
		/// operand text cell (null for return and jump operands), the main monitoring cell, and the
		/// extra height that wrapped comment rows need beyond one standard row each.
		/// </summary>
		private GfxCell CreateOperandCell(IOperand operand, StringAlignment align, bool bNegation, NWLContactCell contact, 
			string stMonitoringComponent, TextCellContext context, IFormation parentFormation, 
			bool bSourceIsSafe, out NWLTextCell text, out NWLMonitoringTextCell monitoringTextCell, out int nDeltaAutoSizeHeight,
			long? correctedPosition = null)
		{
			// The out parameters are set before the null check, so the early return still leaves
			// them defined.
			text = null;
			monitoringTextCell = null;
			nDeltaAutoSizeHeight = 0;
			
			if (operand == null)
				return null;
			
			IOperand5 operand5 = operand as IOperand5;
			bool bEmptyOperand = string.IsNullOrWhiteSpace(operand.OperandExpr);
			
			// The container starts at zero size and is given its final size only at the end, from
			// the accumulated width and height.
			GfxCell containercell = new GfxContainerCell(Attr.OperandContainer);
			containercell.Width = containercell.Height = 0;
			containercell.Tag = NWLElementPosition.Combine(operand.Id, 211106232532992L);
			AddCell(containercell, _containerCell, parentFormation);
			
			int fullWidth = 0;
			int iFullHeight = 0;
			
			INeighborCells lastCell = null;

			NWLTextCell cellComment = null;
			NWLTextCell cellSymbolComment = null;
			NWLTextCell cellSymbolAddress = null;

			int iOffsetComment = 0;
			int iOffsetSymbolComment = 0;
			int iOffsetSymbolAddress = 0;
			int iOffsetOperand = 0;

			string stComment, stSymbolComment, stOperand;
			this.GetOperandStrings(operand, out stComment, out stSymbolComment, out stOperand);

			int iColumnWidth = 0;
			Size sizeOperand = _metrics.GetSize(operand.OperandExpr, Attr.Operand);

			// The column width caps comment rows. Example: an operand narrower than
			// DEFAULT_COMMENT_WIDTH with no comment and no symbol comment gets
			// DEFAULT_LEGACY_COMMENT_WIDTH. A wider operand makes the column its own width. A
			// fixed operand width overrides both.
			if (_iFixedOperandWidth == -1) {
				if (sizeOperand.Width < DEFAULT_COMMENT_WIDTH) {
					if (String.IsNullOrEmpty (stComment) && String.IsNullOrEmpty (stSymbolComment)) {
						iColumnWidth = DEFAULT_LEGACY_COMMENT_WIDTH;
					} else {
						iColumnWidth = DEFAULT_COMMENT_WIDTH;
					}
				} else {
					iColumnWidth = sizeOperand.Width;
				}
			} else {
				// construction of a cell with fixed width
				iColumnWidth = _iFixedOperandWidth;
			}
			
			iOffsetOperand = iFullHeight;
			
			// Operand comment:
			if (Options.Singleton.ShowOperandComment && !bEmptyOperand)
			{
				// The width of the raw comment decides whether the row wraps, while the cell
				// displays stComment.
				int iCommentWidth = _metrics.GetSize(operand.Comment, Attr.Comment).Width;

				cellComment = new NWLTextCell();
				AddCell(cellComment, containercell, null);
				cellComment.Location = new Point(0, iFullHeight);
				cellComment.Text = stComment;
				cellComment.Attrs = Attr.Comment;
				cellComment.Tag = NWLElementPosition.Combine(operand.Id, 123145302310912L);

				cellComment.Editable = (!_bInOnlineView && !_bReadOnly);
				cellComment.TextChanged += _ehHelper.TextChangedHandler;

				// Without a fixed width, a comment at least as wide as the column is measured
				// wrapped to the column width. The row width is then forced to the column width
				// either way.
				if (_iFixedOperandWidth == -1) {
					if (iCommentWidth < iColumnWidth) {
						cellComment.Size = _metrics.GetSize (cellComment);
					} else {
						cellComment.Size = _metrics.GetSize (cellComment, iColumnWidth);
					}
				} else {
					cellComment.Size = _metrics.GetSize(cellComment);
				}

				// Empty text measures to zero height, so the row keeps at least one standard row
				// height.
				if (cellComment.Height == 0) {
					cellComment.Height = _hStd;
				}

				cellComment.Width = iColumnWidth;
				cellComment.Alignment = align;
				iFullHeight += cellComment.Size.Height;
				
				// Only the height above one standard row counts as extra. Example: with _hStd 16
				// and a 40-pixel wrapped comment, 24 is added.
				if (cellComment.Size.Height > _hStd)
				{
					nDeltaAutoSizeHeight += (cellComment.Size.Height - _hStd);
				}
				fullWidth = Math.Max(fullWidth, cellComment.Width);
				lastCell = cellComment;
			}

			iOffsetSymbolComment = iFullHeight;
			
			// Symbol comment:
			if (Options.Singleton.ShowSymbolComment && !bEmptyOperand
			    && !operand.Flags.Return && !operand.Flags.Jump)
			{
				int iSymbolCommentWidth = _metrics.GetSize(stSymbolComment, Attr.SymbolComment).Width;

				cellSymbolComment = new NWLTextCell();

				AddCell(cellSymbolComment, containercell, null);
				cellSymbolComment.Location = new Point(0, iFullHeight);
				cellSymbolComment.Text = stSymbolComment;
				cellSymbolComment.Tag = NWLElementPosition.Combine(operand.Id, 140737488355328L);
				cellSymbolComment.Attrs = Attr.SymbolComment;
				cellSymbolComment.Editable = false;
				
				if (_iFixedOperandWidth == -1) {
					if (iSymbolCommentWidth < iColumnWidth) {
						cellSymbolComment.Size = _metrics.GetSize (cellSymbolComment);
					} else {
						cellSymbolComment.Size = _metrics.GetSize (cellSymbolComment, iColumnWidth);
					}
				} else {
					cellSymbolComment.Size = _metrics.GetSize(cellSymbolComment);
				}

				if (cellSymbolComment.Height == 0) {
					cellSymbolComment.Height = _hStd;
				}
				
				cellSymbolComment.Width = iColumnWidth;
				cellSymbolComment.Alignment = align;
				iFullHeight += cellSymbolComment.Size.Height;

				if (cellSymbolComment.Size.Height > _hStd)
				{
					nDeltaAutoSizeHeight += (cellSymbolComment.Size.Height - _hStd);
				}

				fullWidth = Math.Max(fullWidth, cellSymbolComment.Width);

				// Links this row vertically to the row above it. lastCell is null when this is the
				// first row.
				SetMutualVerticalNeighborLinks(cellSymbolComment, lastCell);
				lastCell = cellSymbolComment;
			}

			iOffsetSymbolAddress = iFullHeight;
			
			// Symbol address:
			if (Options.Singleton.ShowSymbolAddress && !bEmptyOperand
			    && !operand.Flags.Return && !operand.Flags.Jump)
			{
				string stAddress = "";
				
				// IOperand5 operands take their address from TheAddress, others from Address. A
				// null or empty value leaves the row text empty.
				if (operand5 != null)
				{
					if (operand5.TheAddress != null && operand5.TheAddress.Length > 0)
					{
						stAddress = operand5.TheAddress;
					}
				}
				else
				{
					if (operand.Address != null && operand.Address.Length > 0)
					{
						stAddress = operand.Address;
					}
				}
				
				cellSymbolAddress = new NWLTextCell();
				
				AddCell(cellSymbolAddress, containercell, null);
				cellSymbolAddress.Location = new Point(0, iFullHeight);
				cellSymbolAddress.Text = stAddress;
				cellSymbolAddress.Tag = NWLElementPosition.Combine(operand.Id, 158329674399744L);
				cellSymbolAddress.Attrs = Attr.Address;
				cellSymbolAddress.Editable = false;
				cellSymbolAddress.Size = _metrics.GetSize(cellSymbolAddress);
				
				// The address row is at least four standard heights wide. Example: _hStd 16 gives
				// 64 pixels.
				if (cellSymbolAddress.Width < (4 * _hStd))
				{
					cellSymbolAddress.Width = 4 * _hStd;
				}

				// A fixed operand width replaces the measured width and the minimum. Alignment is
				// only set in that case.
				if (_iFixedOperandWidth != -1) {
					cellSymbolAddress.Width = _iFixedOperandWidth;
					cellSymbolAddress.Alignment = align;
				}

				fullWidth = Math.Max(fullWidth, cellSymbolAddress.Width);

				SetMutualVerticalNeighborLinks(cellSymbolAddress, lastCell);
				
				lastCell = cellSymbolAddress;
				// The address row always adds exactly one standard height and never adds to
				// nDeltaAutoSizeHeight.
				iFullHeight += _hStd;
			}

			// Return and jump operands get no text row. The operand offset simply sits below the
			// rows above.
			if(operand.Flags.Return || operand.Flags.Jump){
				iOffsetOperand = iFullHeight;
			}else{
				text = new NWLTextCell();

				LList<NWLComplexMonitoringTextCell> listCompMonitCell = null;
				// In online view an empty operand still gets a text cell for layout, but the cell
				// is not added to the container.
				if (!(bEmptyOperand && _bInOnlineView))
				{
					text.SetContext(context);
					AddCell(text, containercell, null);
					text.Editable = !_bInOnlineView && !_bReadOnly;
				}
				text.Location = new Point(0, iFullHeight);

				string stText_Raw = _adapter.GetNeutralString(operand, stOperand);
				long id = 0;
				
				// In online, non-print views the first '[' and the first ']' are split into
				// comma-separated indices. Each non-numeric index gets its own monitoring cell.
				// Example: "a[i].x" gives a cell with LeftPart "[i" and RightPart "].x", and the
				// text is cut to "a".
				if (_bInOnlineView && !_bPrint && stText_Raw.Contains ("[") && stText_Raw.Contains ("]")) 
				{
					int iPosBracketOpen = stText_Raw.IndexOf ("[");
					int iPosBracketClose = stText_Raw.IndexOf ("]");

					if (iPosBracketOpen + 1 < iPosBracketClose) {
						string stInsideBrackets = stText_Raw.Substring (iPosBracketOpen + 1, iPosBracketClose - iPosBracketOpen - 1);
						string[] splittedBrackets = stInsideBrackets.Split (new char[] {','});
						for (int i = 0; i < splittedBrackets.Length; ++i) {
							string temp_stExpr = splittedBrackets [i];

							if (!MetricsHelper.IsNumber (temp_stExpr)) {
								NWLComplexMonitoringTextCell monCell = GetComplexMonitoringTextCell (temp_stExpr, operand.Id, stText_Raw.Length - iPosBracketOpen);

								if (monCell != null) {
									if (listCompMonitCell == null) {
										listCompMonitCell = new LList<NWLComplexMonitoringTextCell> ();
									}

									int iPosOfStExpr = stInsideBrackets.IndexOf (temp_stExpr);

									string stLeft = string.Empty;

									// Only the first index carries the opening bracket. Indices
									// before the last get ", " on the right, and the last one gets
									// "]".
									if (i == 0) {
										stLeft += "[" + temp_stExpr;
									} else {
										stLeft += temp_stExpr;
									}

									if (splittedBrackets.Length == 1) {
										stLeft += stInsideBrackets.Substring (0, iPosOfStExpr);
									}

									string stRight = string.Empty;

									if (i < splittedBrackets.Length - 1) {
										stRight += ", ";
									}

									if (i == splittedBrackets.Length - 1) {
										stRight += "]";
									}

									monCell.LeftPart = stLeft;                                                  
									monCell.RightPart = stRight;

									// Text after the closing bracket moves onto the last cell, and
									// the text keeps only what precedes the '['.
									if (i == splittedBrackets.Length - 1) {
										if (stText_Raw.Length > iPosBracketClose + 1) {
											monCell.RightPart += stText_Raw.Substring (iPosBracketClose + 1);
										}
										stText_Raw = stText_Raw.Substring (0, iPosBracketOpen);
									}

									listCompMonitCell.Add (monCell);
								}

							}
						}
					}
				}

				// Apply localization for text translation
                text.Text = (APEnvironment.LocalizationManagerOrNull != null && APEnvironment.LocalizationManagerOrNull.IsLocalizationActive) ? APEnvironment.LocalizationManagerOrNull.GetLocalizedExpression(stText_Raw) : stText_Raw;

				// Text chunks come from the raw OperandExpr. They are only built for
				// non-fixed-size, non-blank operands without bracket cells, and are skipped when
				// printing with PrintAvoidElementsCut.
				if (!Options.Singleton.FixedSizeOperand && !string.IsNullOrWhiteSpace(text.Text) && listCompMonitCell == null) {
					if (!_bPrint || !Options.Singleton.PrintAvoidElementsCut) {
	                    TextChunkTokenizer tokenizer = new TextChunkTokenizer(operand.OperandExpr);
	                    text.Chunks = tokenizer.Chunks;
					}
                }
                
                id = 0;
				text.Tag = NWLElementPosition.Combine (operand.Id, id);
				// Only the first set modification flag is applied, in the order Added, Deleted,
				// Changed, Accepted, Inserted.
				IModification2 modif = operand as IModification2;

				if (modif.Added) {
					text.Added = true;
				} else if (modif.Deleted) {
					text.Deleted = true;
				} else if (modif.Changed) {
					text.Changed = true;
				} else if (modif.Accepted) {
					text.Accepted = true;
				} else if (modif.Inserted) {
					text.Inserted = true;
				}
				
				// A safe item is styled by whether its source is safe. A literal TRUE or FALSE,
				// compared trimmed and upper-cased, overrides this style below.
				if (_adapter.GetItemSafe(operand))
				{
					if (bSourceIsSafe)
					{
						text.Attrs = Attr.SafeOperand;
					}
					else
					{
						text.Attrs = Attr.SafeOperandIncorrect;
					}
				}
				else
				{
					text.Attrs = Attr.Operand;
				}
				
				string operandText = operand.OperandExpr != null ? operand.OperandExpr.ToUpperInvariant().Trim() : null;
				
				if (operandText == "FALSE" || operandText == "TRUE")
				{
					// Change text format for literal FALSE/TRUE
					if (Ad.IsSafetyEditor)
					{
						text.Attrs = Attr.SafeBooleanLiteral;
					}
					else
					{
						text.Attrs = Attr.BooleanLiteral;
					}
				}
				
				// Highlight empty operand text cells (not for online mode)
				if (bEmptyOperand && !_bInOnlineView && !_bPrint)
				{
					text.Highlight = true;
				}
				
				text.TextChanged += _ehHelper.TextChangedHandler;
                text.Size = _metrics.GetSize(text);

				// This is computed before the width is forced to the fixed width, so it records
				// that the measured text was narrower. The 3-pixel trim at the end of layout
				// depends on it.
				bool bMovedDueToRightAlign = align == StringAlignment.Far && _iFixedOperandWidth != -1 && text.Width < _iFixedOperandWidth;

				if (_iFixedOperandWidth != -1) {
					text.Width = _iFixedOperandWidth;
					text.Alignment = align;
					
					if (text.Text == "") {
						text.Height = _hStd - 3;
					}
				}

				// Text narrower than one standard height is widened to it. In online mode only the
				// height is reduced and the width is kept.
				if (text.Width < _hStd) {
					if (!_bInOnlineView) {
						text.Size = new Size(_hStd, _hStd - 3);
					} else { // unreliable width in online mode
						text.Size = new Size(text.Size.Width, _hStd - 3);
					}
				}

				SetMutualVerticalNeighborLinks(text, lastCell);
				lastCell = text;
				
				bool isSpecialContact = contact != null;
				
				// iOperandWidth collects the width of the whole operand row: the text plus any
				// monitoring cells beside it. Highlighting adds 3 pixels.
				int iOperandWidth = text.Width;
				
				if (isSpecialContact && listCompMonitCell != null) {
					listCompMonitCell.ForEach (delegate(NWLComplexMonitoringTextCell cell) {
						iOperandWidth += cell.Width;
					}
					);
				}
				
				if (text.Highlight) {
					iOperandWidth += 3;
				}

				// In a box instance context no monitoring cell is made; a resolved variable
				// reference only marks the network as reached by flow. Elsewhere a non-blank
				// expression, or a missing monitoring component, monitors the expression itself.
				// Otherwise the component is monitored, wrapped in NOT(...) when negated, at
				// position -1.
				if (context is BoxInstanceTextCellContext) {
					if (_bFlowControlEnabled && ((operand.OperandExpr != null && operand.OperandExpr.Trim ().Length > 0) || stMonitoringComponent == null)) {
						string stExpr = _adapter.GetNeutralString (operand, operand.OperandExpr);
						// When correctedPosition is given, it replaces operand.Id as the position
						// used for lookup.
						IVarRef varRef = Common.GetVarRef (_onlineState, stExpr, correctedPosition.HasValue ? correctedPosition.Value : operand.Id, _nProjectHandle, _guidObject, false);
						if(varRef != null){
							if(_containerCell is NWLNetworkCell 
								&& varRef.GetFlag(VarRefFlag.CallHasPos))
							{
								((NWLNetworkCell)_containerCell).FlowReached = true;
							}
						}					
					}
				}
				else if ((operand.OperandExpr != null && operand.OperandExpr.Trim ().Length > 0) || stMonitoringComponent == null) {
						string stExpr = _adapter.GetNeutralString (operand, operand.OperandExpr);
						monitoringTextCell = GetMonitoringTextCell(stExpr, bNegation, isSpecialContact, correctedPosition.HasValue ? correctedPosition.Value : operand.Id);
						// With flow control on, a constant online value marks the network as
						// reached.
						if(_bFlowControlEnabled && monitoringTextCell != null
							&& monitoringTextCell.Online is NWLConstantOnlineValue
							&& _containerCell is NWLNetworkCell)
						{
							((NWLNetworkCell)_containerCell).FlowReached = true;
						}
					} else {
						if (bNegation) {
							stMonitoringComponent = "NOT(" + stMonitoringComponent + ")";
						}
						monitoringTextCell = GetMonitoringTextCell(stMonitoringComponent, false, isSpecialContact, -1L);
					}

				if (isSpecialContact)
				{
					text.MainRelatedCell = contact;
				}

				if (listCompMonitCell != null) {
					listCompMonitCell.ForEach (delegate(NWLComplexMonitoringTextCell cell) {
						AddCell (cell, containercell, null);
						cell.Register (_monitor);
					}
					);
				}

				if (monitoringTextCell != null) {
					AddCell (monitoringTextCell, containercell, null);
					monitoringTextCell.RelatedContact = contact;
					if (contact != null) {
						contact.MonitoringCell = monitoringTextCell;
						text.MonitoringCell = monitoringTextCell;

						// Only one contact modifier is shown, by priority: R for reset, S for set,
						// P for rising edge, N for falling edge, then '/' for negation.
						IFlags2 flags2 = operand.Flags as IFlags2;
						if (flags2.Reset) {
							monitoringTextCell.ContactModifier = 'R';
						} else if (flags2.Set2) {
							monitoringTextCell.ContactModifier = 'S';
						} else if (flags2.Rtrig) {
							monitoringTextCell.ContactModifier = 'P';
						} else if (flags2.Ftrig) {
							monitoringTextCell.ContactModifier = 'N';
						} else if (bNegation) {
							monitoringTextCell.ContactModifier = '/';
						}
					}

					// The monitoring cell starts 2 pixels right of the text. The alignment steps
					// below may move it.
					monitoringTextCell.Location = new Point (text.Right + 2, text.Top);

					if (monitoringTextCell.AuxMonitoringCell != null) {
						AddCell (monitoringTextCell.AuxMonitoringCell, containercell, null);
					}
					monitoringTextCell.Register (_monitor);

					// For non-contact operands the row widens by the monitoring cell plus a _hStd2
					// gap, and by each bracket cell plus the same gap.
					if (!isSpecialContact) {
						iOperandWidth += monitoringTextCell.Width + _hStd2;
						if (listCompMonitCell != null) {
							listCompMonitCell.ForEach (delegate(NWLComplexMonitoringTextCell cell) {
								iOperandWidth += cell.Width + _hStd2;
							}
							);
						}
					}
				}
				else if (listCompMonitCell == null)
				{	
					// With no monitoring at all, the text goes back to the raw expression. The
					// change handler is detached during the swap so that editing handlers do not
					// see it. The row width follows the change. Example: 40 to 55 pixels adds 15.
					text.TextChanged -= _ehHelper.TextChangedHandler;
					int original = text.Width;
					text.Text = operand.OperandExpr;

					if (!_bPrint) {
                        text.FormattedText = stOperand;
					}

					text.TextChanged += _ehHelper.TextChangedHandler;
					if (!text.Highlight && !bEmptyOperand && !Options.Singleton.FixedSizeOperand) {
						text.Size = _metrics.GetSize(text);
					}
					iOperandWidth += text.Width - original;
					if (!isSpecialContact && listCompMonitCell != null) {
						listCompMonitCell.ForEach (delegate(NWLComplexMonitoringTextCell cell) {
							iOperandWidth += cell.Width + _hStd2;
						}
						);
					}
				}
				else
				{
					// Bracket cells without a main monitoring cell add their widths with no gaps.
					listCompMonitCell.ForEach (delegate(NWLComplexMonitoringTextCell cell) {
						iOperandWidth += cell.Width;
					}
				);
				}

				fullWidth = Math.Max(fullWidth, iOperandWidth);

				// A comment narrower than 5 pixels is stretched to the full width and matched to
				// the text height.
				if (cellComment != null && cellComment.Width < 5) {
					cellComment.Width = fullWidth;
					cellComment.Height = text.Height;
				}

				if (bMovedDueToRightAlign) {
					text.Width = text.Width - 3;
				}

				// Align cells
				if (align == StringAlignment.Far)
				{
					if (cellComment != null) {
						cellComment.Location = new Point(fullWidth - cellComment.Width, cellComment.Top);
					}
					if (cellSymbolComment != null) {
						cellSymbolComment.Location = new Point(fullWidth - cellSymbolComment.Width, cellSymbolComment.Top);
					}
					if (cellSymbolAddress != null) {
						cellSymbolAddress.Location = new Point(fullWidth - cellSymbolAddress.Width, cellSymbolAddress.Top);
					}
					if (monitoringTextCell != null)
					{												
						int moncellleft = bEmptyOperand ? _hStd2 : fullWidth - monitoringTextCell.Width;
						monitoringTextCell.Location = new Point(moncellleft, monitoringTextCell.Top);
						
						text.Location = new Point(monitoringTextCell.Left - text.Width, text.Top);
					}
					else if (listCompMonitCell != null)
					{
						int left = 0;
						foreach (NWLComplexMonitoringTextCell cell in listCompMonitCell){
							left = bEmptyOperand ? _hStd2 : fullWidth - cell.Width;
							cell.Location = new Point(left, cell.Top);
						}
						
						// The text follows the bracket cells only when there is exactly one.
						if (listCompMonitCell.Count == 1) {
							text.Location = new Point (listCompMonitCell.First().Left - text.Width, text.Top);
						}
					}
					else
					{
						text.Location = new Point(fullWidth - text.Width, text.Top);
					}
				}
				else if (align == StringAlignment.Center)
				{
					if (cellComment != null) {
						cellComment.Location = new Point((fullWidth - cellComment.Width) / 2, cellComment.Top);
					}
					if (cellSymbolComment != null) {
						cellSymbolComment.Location = new Point((fullWidth - cellSymbolComment.Width) / 2, cellSymbolComment.Top);
					}
					if (cellSymbolAddress != null) {
						cellSymbolAddress.Location = new Point((fullWidth - cellSymbolAddress.Width) / 2, cellSymbolAddress.Top);
					}
					if (monitoringTextCell != null) {
						// For a contact the text is centered together with its bracket cells, and
						// the monitoring cell becomes a narrow marker below the text near the
						// horizontal center. The aux cell sits up and to the right of the marker.
						if (isSpecialContact) {
							text.Location = new Point ((fullWidth - (text.Width + (listCompMonitCell != null ? listCompMonitCell.Sum (cell => cell.Width) : 0))) / 2, text.Top);
							monitoringTextCell.Width = _iConnectorWidth + 1;
							monitoringTextCell.Height += 3;
							Point coordinates = new Point (((fullWidth / 2) - (_hStd / 4) - 1), text.Bottom + _hStd - monitoringTextCell.Height + 1);
							monitoringTextCell.Location = coordinates;
							monitoringTextCell.SizeOriginal = monitoringTextCell.Size;

							if (monitoringTextCell.AuxMonitoringCell != null) {
								monitoringTextCell.AuxMonitoringCell.Location = new Point (coordinates.X + _hStd - 1, coordinates.Y - _hStd2);
							}
						} else {
							text.Location = new Point((fullWidth - text.Width - monitoringTextCell.Width) / 2, text.Top);
							monitoringTextCell.Location = new Point(text.Bounds.Right, monitoringTextCell.Top);
						
						}
					}
					else
					{
						text.Location = new Point((fullWidth - text.Width) / 2, text.Top);
					}
				}

				// For contacts the marker width and position are recomputed after any alignment.
				// Example: _hStd 16 and fullWidth 100 give width 7 at x = 46.
				if (isSpecialContact && monitoringTextCell != null) {
					monitoringTextCell.Width = _hStd / 2 - 1;
					Point oPointToSet = new Point (((fullWidth / 2) - (_hStd / 4)), text.Bottom + _hStd - monitoringTextCell.Height + 1);
					monitoringTextCell.Location = oPointToSet;
				}

				if (listCompMonitCell != null && monitoringTextCell != null)
				{
					// Contacts chain bracket cells from 4 pixels inside the text's right edge, one
					// pixel lower.
					if (isSpecialContact) {
						int width = 0;
						foreach(NWLComplexMonitoringTextCell cell in listCompMonitCell) {
							Point oPointToSet = new Point ((text.Right - 4 + width), text.Top + 1);
							cell.Location = oPointToSet;
							width += cell.Width;
						}
					} else if (align == StringAlignment.Far)
					{
						int width = 0;
						int listCount = listCompMonitCell.Count;
						// Walking from the last bracket cell back to the first stacks them
						// leftwards from the monitoring cell, and the text shifts left by their
						// total width. Example: widths 20 and 30 with the monitoring cell at 80
						// put the last at 48 and the first at 28.
						while (listCount-- > 0) {
							NWLComplexMonitoringTextCell cell = listCompMonitCell [listCount];
							width += cell.Width;
							cell.Location = new Point (monitoringTextCell.Location.X - width - 2, monitoringTextCell.Location.Y);
						}
						
						text.Location = new Point(text.Location.X - width + 2, text.Location.Y);
					} else {
						int width = 0;
						foreach (NWLComplexMonitoringTextCell cell in listCompMonitCell) {
							cell.Location = new Point (text.Location.X + text.Width - 2 + width, monitoringTextCell.Location.Y);
							width += cell.Width;
						}
						
						// The bracket cells follow the text, and the monitoring cell moves to just
						// after them.
						monitoringTextCell.Location = new Point (listCompMonitCell.First().Location.X + listCompMonitCell.Sum(p => p.Width), monitoringTextCell.Location.Y);
					}
				}
				else if (listCompMonitCell != null)
				{
					if (isSpecialContact) {
						int width = 0;
						foreach(NWLComplexMonitoringTextCell cell in listCompMonitCell) {
							Point oPointToSet = new Point ((text.Right - 4 + width), text.Top + 1);
							cell.Location = oPointToSet;
							width += cell.Width;
						}
					} else {
						int width = 0;
						foreach (NWLComplexMonitoringTextCell cell in listCompMonitCell) {
							cell.Location = new Point (text.Bounds.Right + width, text.Location.Y);
							width += cell.Width;
						}
					}
				}
				// The final height is the bottom of the text row, which replaces the running sum.
				iFullHeight = text.Bottom;
			}

			// Rows were placed from x 0 and y 0 inside the container, so these totals enclose
			// them.
			containercell.Height = iFullHeight;
			containercell.Width = fullWidth;
			
			// Both side links get the bottom-most row created. They are null when no row exists,
			// as for a return or jump operand with all optional rows turned off.
			_inLeftSideCell = _inRightSideCell = lastCell;
			return containercell;
		}
		#endregion
	}
}
