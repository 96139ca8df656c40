/*
 * Turns a text edit into undoable changes on the network model, and also picks where keyboard
 * navigation moves and how drag-and-drop behaves. ChangeText takes an argument array whose first
 * element is the new text and whose remaining elements describe the selection. It builds a
 * selection snapshot from those elements. Depending on what is selected (the network itself, an
 * operand, a box, an ST snippet or an IL line), it issues ChangeTextAction steps through
 * PerformAction or re-issues the edit as an InsertBox call, often followed by auto-declaration.
 * HandleNeighborCell chooses the target cell for a cursor move, using direct neighbors first, then
 * geometric searches, then the graphics control under a recursion flag. The drag handlers refuse
 * drops while online and otherwise defer to the network cells.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using IOperand = PELTELOR.ElreVia.NWLObject.IOperand;

namespace PELTELOR.ElreVia.NWLEditor {
  public partial class NWLEditor : UserControl {

    /// <summary>
    /// Returns false without editing when no implementation object is found or the selection has no
    /// network index. If the lookup with true fails after the one with false succeeded, the element
    /// is refreshed and false is returned. Every other path returns true.
    /// </summary>
    internal bool ChangeText(string[] arguments, bool bSuppressAutoDeclare = false) {
      INWLImplementationObject networkObject = GetImplementationObject(false);
      if (networkObject == null) return false;

      // Parsing starts at index 1 because arguments[0] is the new text, not part of the position.
      NWLCurrentSelection currentSelection = new NWLCurrentSelection(arguments, 1, networkObject, true);
      if (currentSelection.IndexCurrentNetwork == -1) return false;
      if (GetImplementationObject(true) == null) {
        GeneralActionsBeforeCommand(true);
        UpdateElementContent(currentSelection.IndexCurrentNetwork, -1);
        return false;
      }
      // With no work object, the focus is on the network itself, and the focused-element code
      // picks which network text is replaced: title, label or network comment.
      if (currentSelection.WorkObject == null && currentSelection.CurrentNetwork != null) {
        switch (currentSelection.TypeOfFocusedElement) {
          case 0x100000000000L:
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)currentSelection.CurrentNetwork).Id, NWLTextType.Title, arguments[0]));
            break;
          case 0x200000000000L:
            // Surrounding whitespace and all trailing colons are removed, so " Loop1:: " is stored
            // as the label "Loop1".
            var labelName = arguments[0].Trim();
            labelName = labelName.TrimEnd(':');
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)currentSelection.CurrentNetwork).Id, NWLTextType.Label, labelName));
            break;
          case 0x700000000000L:
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)currentSelection.CurrentNetwork).Id, NWLTextType.NetworkComment, arguments[0]));
            break;
        }
      } else if (currentSelection.WorkObject is IOperand) {
        var oper = currentSelection.WorkObject as IOperand;
        var box = currentSelection.Parent as IBoxTreeBox;

        switch (currentSelection.TypeOfFocusedElement) {
          case 0L:
            // The operand is trimmed and run through InlineAutoFormat before any lookup, so every
            // later comparison and action sees the formatted text.
            string operandValue = arguments[0].Trim();
            var ac = new InlineAutoFormat();
            operandValue = ac.Perform(operandValue);

            // In the safety editor, clearing the instance operand of a box stores
            // NWLOptions.UnknownItem instead of an empty string.
            if (Ad.IsSafetyEditor && box != null && box.Instance != null && box.Instance.OperandExpr != null && box.Instance == oper && string.Empty == operandValue)
              operandValue = NWLOptions.UnknownItem;

            // to get correct selection and allow proper undo in case of autodeclare
            if (box != null && box.Instance != null && ((INWLItem)box.Instance).Id == ((INWLItem)oper).Id && box.BoxType == "???") {
              ISignature sig;
              IPreCompileContext preCompileContext = null;
              // If no precompile context is found, this branch is skipped and the edit continues
              // on the generic operand path below.
              Common.FindSignature(ObjectGuid, out preCompileContext, true);
              if (preCompileContext != null) {
                // A variable found for the typed text supplies the type that replaces the "???"
                // box type.
                IVariable var = Common.FindVariableByExpressionText(this.ObjectGuid, preCompileContext, operandValue, out sig);
                if (var != null) {
                  string sType = string.Empty;
                  // For reference variables the base type of the original type is used instead of
                  // the variable's own type.
                  if (var.Type.Class == TypeClass.Reference) {
                    sType = var.OriginalType.BaseType.ToString();
                  } else {
                    sType = var.Type.ToString();
                  }
                  if (box.BoxType.Equals("???"))
                    box.BoxType = sType;
                  // Same layout as the box case further down: [0] type, [1] empty, [2] "-1", [3]
                  // "1", then arguments[1..] shifted up by three.
                  string[] boxArguments = new string[arguments.Length + 3];
                  boxArguments[0] = sType;
                  boxArguments[1] = string.Empty;
                  boxArguments[2] = "-1";
                  boxArguments[3] = "1";
                  for (int i = 1; i < arguments.Length; i++) {
                    boxArguments[i + 3] = arguments[i];
                  }

                  // Slot 5 is overwritten with the box id plus Pos.None, so the insertion acts on
                  // the existing box. With three arguments, slots 4 and 5 first take arguments[1]
                  // and arguments[2], then slot 5 is replaced here.
                  boxArguments[5] = ((INWLItem)box).Id.ToString() + "," + Pos.None.ToString();

                  // The operand text is committed before the box is re-inserted with the resolved
                  // type.
                  PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)oper).Id, NWLTextType.Operand, operandValue));
                  InsertBox ins = new InsertBox(this);
                  ins.ByArguments(boxArguments);
                } else {
                  // With no matching variable only the text changes. Unless the change came from a
                  // replace command, the selection moves back onto the box element.
                  PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)oper).Id, NWLTextType.Operand, operandValue));
                  if (!State.TextChangedByReplaceCommand)
                    Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)box).Id, 0), 0), 3);
                }
                // Returning here skips the generic operand path, the IL postfix handling and
                // auto-declaration.
                _bSetSelectionOnText = false;
                return true;
              }
            }

            // Only in a network with active IL is the statement that contains this operand looked
            // up; otherwise statement stays null and all IL postfix handling is skipped.
            IILStatement statement = null;
            int index = -1;
            var inetwork = currentSelection.CurrentNetwork as INetworkWithIL;
            if (inetwork?.ILActive == true) {
              FindILLineById(inetwork, ((INWLItem)oper).Id, ref statement, ref index);
            }

            string illine = null;
            if (statement != null) {
              // A trailing "()" or a single trailing ",", "(" or ")" is split off into illine and
              // later stored as the statement postfix. For example, "Foo()" gives operand "Foo"
              // and postfix "()", "x," gives "x" and ",", and "x" gives postfix "".
              if (operandValue.Length > 2 && (illine = operandValue.Substring(operandValue.Length - 2)) == "()") {
                operandValue = operandValue.Substring(0, operandValue.Length - 2);
              } else if (operandValue.Length > 1 && ((illine = operandValue.Substring(operandValue.Length - 1)) == "," || illine == "(" || illine == ")")) {
                operandValue = operandValue.Substring(0, operandValue.Length - 1);
              } else {
                illine = "";
              }
              // For return, jump and call operators, including their conditional forms,
              // auto-declaration of the operand is suppressed.
              switch (statement.Operator.ToUpperInvariant()) {
                case "RET":
                case "RETC":
                case "RETCN":
                case "JMP":
                case "JMPC":
                case "JMPCN":
                case "CAL":
                case "CALC":
                case "CALCN":
                  bSuppressAutoDeclare = true;
                  break;
              }
            }

            // The postfix is written before the operand text, so a trailing bracket or comma never
            // ends up inside the operand.
            if (statement != null) {
              PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)statement).Id,
                NWLTextType.ILPostFix, illine));
            }

            // ocr records whether a compound undo action was opened, so EndCompoundAction is
            // called only when BeginCompoundAction was.
            var ocr = false;
            if (string.IsNullOrEmpty(operandValue)) {
              var flags = oper.Flags as IFlags2;
              // In LD view, emptying an operand that has Negation2 set clears both edge flags and
              // sets Negation2 from Common.IsNegated. The flags are changed on the live object,
              // and the whole network is then replaced. That replacement and the following text
              // change form one undo step.
              if (flags != null && flags.Negation2 && View == NWLDisplayMode.LD) {
                oper.Flags.Rtrig = false;
                oper.Flags.Ftrig = false;
                (oper.Flags as IFlags2).Negation2 = !Common.IsNegated(oper.Flags);
                var action = new ReplaceNetworkAction(this, currentSelection.IndexCurrentNetwork, currentSelection.CurrentNetwork);
                ocr = true;
                UndoManager?.BeginCompoundAction("Remove negated operand");
                PerformAction(action);
              }
            }

            AbstractAction operandAction = new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)oper).Id, NWLTextType.Operand, operandValue);
            PerformAction(operandAction);

            if (ocr) {
              UndoManager?.EndCompoundAction();
            }

            // Each declaration with an OriginalName has that name replaced in the operand by the
            // declared name before the operand is written again; for example, OriginalName "a" and
            // Name "a1" turn "a+b" into "a1+b".
            if (!bSuppressAutoDeclare) {
              var autoDeclares = HandleAutoDeclare(arguments, operandValue);
              if (autoDeclares != null) {
                foreach (var autoDeclare in autoDeclares) {
                  if (autoDeclare is IAutoDeclare5 autoDeclare5 && !string.IsNullOrEmpty(autoDeclare5.OriginalName)) {
                    operandValue = operandValue.Replace(autoDeclare5.OriginalName, autoDeclare.Name);
                  }
                }
                PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)oper).Id, NWLTextType.Operand, operandValue));
              }
            }

            break;
          case 0x700000000000L:
            // The operand comment is stored exactly as typed, without the trimming and formatting
            // applied to operand text.
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)oper).Id, NWLTextType.OperandComment, arguments[0]));
            break;
        }
      } else if (currentSelection.WorkObject is IBoxTreeBox) {
        var box = currentSelection.WorkObject as IBoxTreeBox;
        // paramExpr is true only for a box that provides an ST snippet being changed to the
        // execute box type, compared case-insensitively. In that case the last argument (the
        // snippet) goes into slot 4 and the others shift by four. For example, ["EXEC", a, b,
        // code] gives [type, "", "-1", "1", code, a, b], while ["T", a, b] gives [T, "", "-1",
        // "1", a, b].
        var paramExpr = currentSelection.WorkObject is IBoxTreeBox8 exec && exec.ProvidesSTSnippet && arguments[0].Equals(Common.EXECUTEBOX_TYPE, StringComparison.InvariantCultureIgnoreCase);
        string[] boxArguments = new string[arguments.Length + 3];
        boxArguments[0] = arguments[0];
        boxArguments[1] = string.Empty;
        boxArguments[2] = "-1";
        boxArguments[3] = "1";
        if (paramExpr)
          boxArguments[4] = arguments[arguments.Length - 1];
        for (int i = 1; i < (paramExpr ? arguments.Length - 1 : arguments.Length); i++) {
          boxArguments[i + (paramExpr ? 4 : 3)] = arguments[i];
        }
        var ins = new InsertBox(this);
        ins.ByArguments(boxArguments);

        // The test reads the box object captured before insertion. A still-unresolved box with an
        // instance operand expression gets auto-declaration for that expression.
        if (box.Instance != null && box.Instance.OperandExpr != null && box.BoxType == "???") {
          networkObject = GetImplementationObject(false);
          // The selection is rebuilt from the editor's current selection, starting at index 0,
          // because the insertion changed the network.
          currentSelection = new NWLCurrentSelection(this.GetSelectionAsArgument(new LList<string>(), false), 0, networkObject, false);
          if (currentSelection.WorkObject is IBoxTreeBox boxTreeBox && boxTreeBox.Instance != null) {
            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)boxTreeBox.Instance).Id, 0), 0), 0);
            LList<string> text = new LList<string>();

            // The instance's selection is captured as an argument list with "-1" in front, which
            // is the form HandleAutoDeclare receives.
            this.GetSelectionAsArgument(text, false);
            text.Insert(0, "-1");
            string[] list = text.ToArray();

            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)boxTreeBox).Id, 0x600000000000L), 0), 0);
            HandleAutoDeclare(list, boxTreeBox.Instance.OperandExpr);

            // The selection is set to the box element again after HandleAutoDeclare, so the cursor
            // ends on the box.
            Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)boxTreeBox).Id, 0x600000000000L), 0), 0);
          }
        }

        _bSetSelectionOnText = false;
        return true;
      } else if (currentSelection.WorkObject is ISTSnippet) {
        // An ST snippet always takes its last argument as snippet text in slot 4, which is the
        // same layout as the paramExpr case above.
        string[] boxArguments = new string[arguments.Length + 3];
        boxArguments[0] = arguments[0];
        boxArguments[1] = string.Empty;
        boxArguments[2] = "-1";
        boxArguments[3] = "1";
        boxArguments[4] = arguments[arguments.Length - 1];
        for (int i = 1; i < arguments.Length - 1; i++) {
          boxArguments[i + 4] = arguments[i];
        }
        var ins = new InsertBox(this);
        ins.ByArguments(boxArguments);
      } else if (currentSelection.WorkObject is IILStatement) {
        var line = arguments[0];
        var ilStatement = currentSelection.WorkObject as IILStatement;

        // Null PreFix and PostFix become "", so the PreFix.Length check in the single-token branch
        // cannot fail on null.
        if (ilStatement.PostFix == null) {
          ilStatement.PostFix = "";
        }
        if (ilStatement.PreFix == null) {
          ilStatement.PreFix = "";
        }

        // The typed IL line is scanned. The first two tokens decide whether it is a full line or a
        // single token.
        IScanner scanner = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).CreateScanner(line, true, false, false, false);
        scanner.GetNext(out var token);
        scanner.GetNext(out var token2);

        // When there is more than one token, or the line starts with ")", the line is split into
        // operator, prefix, operand, postfix and comment. Otherwise the whole text becomes the
        // operator.
        if (token2.Type != TokenType.LineFeed || (token.Type == TokenType.Operator && scanner.GetOperator(token) == Operator.ParenthClose)) {
          scanner.SetPosition(token2);

          // A type token, or an operator that is not a bracket, becomes the IL operator and
          // scanning advances. Otherwise the operator is cleared and the current token is passed
          // on to the prefix and operand steps.
          if (token.Type == TokenType.Type || (token.Type == TokenType.Operator && scanner.GetOperator(token) != Operator.ParenthClose && scanner.GetOperator(token) != Operator.ParenthOpen && scanner.GetOperator(token) != Operator.BracketOpen && scanner.GetOperator(token) != Operator.BracketClose)) {
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILOperator, scanner.GetTokenText(token)));
            scanner.GetNext(out token);
          } else {
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILOperator, ""));
          }

          // A bracket token directly after the operator becomes the prefix; anything else clears
          // the prefix.
          if (token.Type == TokenType.Operator) {
            // '(' '[' ']' ')'
            if (scanner.GetOperator(token) == Operator.ParenthClose || scanner.GetOperator(token) == Operator.ParenthOpen || scanner.GetOperator(token) == Operator.BracketOpen || scanner.GetOperator(token) == Operator.BracketClose) {
              PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILPreFix, scanner.GetTokenText(token)));
              scanner.GetNext(out token);
            } else
              PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILPreFix, ""));
          } else {
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILPreFix, ""));
          }

          // A line that ends after the operator or prefix keeps its old operand, postfix and
          // selection.
          if (token.Type == TokenType.LineFeed)
            return true;

          // Token texts are concatenated into the operand until a line feed, a comment, "(", ")"
          // or ",". For example, "a", ".", "b", ")" give operand "a.b" and leave ")" for the
          // postfix.
          string sOperand = "";
          while (token.Type != TokenType.LineFeed &&
            token.Type != TokenType.Comment &&
            (token.Type != TokenType.Operator ||
             (scanner.GetOperator(token) != Operator.ParenthClose && scanner.GetOperator(token) != Operator.ParenthOpen && scanner.GetOperator(token) != Operator.Comma))) {
            sOperand += scanner.GetTokenText(token);
            scanner.GetNext(out token);
          }
          PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement.Operand).Id, NWLTextType.Operand, sOperand));

          // Only the first returned declaration is used. The operand is renamed only when its name
          // differs from the typed text, ignoring case.
          var autoDeclares = HandleAutoDeclare(arguments, sOperand);
          var autoDeclare = autoDeclares?[0];
          if (autoDeclare != null && !autoDeclare.Name.Equals(sOperand, StringComparison.InvariantCultureIgnoreCase)) {
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement.Operand).Id, NWLTextType.Operand, autoDeclare.Name));
          }
          // Every token left before the line feed or comment becomes the postfix, for example ")"
          // or ", y".
          string sPostfix = "";
          while (token.Type != TokenType.LineFeed && token.Type != TokenType.Comment) {
            sPostfix += scanner.GetTokenText(token);
            scanner.GetNext(out token);
          }
          PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILPostFix, sPostfix));

          // A trailing comment token is stored as the operand's comment, not on the statement.
          if (token.Type == TokenType.Comment)
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement.Operand).Id, NWLTextType.OperandComment, scanner.GetComment(token)));
          // The edited IL line is selected again once all of its parts are written.
          SelectILLine(currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, false);
        } else {
          // A single token replaces only the operator and clears a non-empty prefix; the operand
          // and postfix stay unchanged.
          PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILOperator, line));
          if (ilStatement.PreFix.Length != 0)
            PerformAction(new ChangeTextAction(this, currentSelection.IndexCurrentNetwork, ((INWLItem)ilStatement).Id, NWLTextType.ILPreFix, ""));
        }
      }
      return true;
    }

    /// <summary>
    /// Neighbor cell selector.
    /// </summary>
    private GfxCell HandleNeighborCell(GfxCell cell, GfxDirection direction, bool bAlternative) {
      // While the flag is set, as it is during the graphics control's neighbor searches below, the
      // handler returns null.
      if (_bNeighborHandlerRecursion)
        return null;
      INeighborCells asINeighborCells = cell as INeighborCells;
      GfxCell gfxCell = null;
      if (asINeighborCells != null) {
        switch (direction) {
          case GfxDirection.Left:
            if (asINeighborCells.LeftCell != null)
              gfxCell = asINeighborCells.LeftCell;
            // While a selection start point exists, a non-connector neighbor on the left is
            // skipped and the cell beyond it is taken.
            if (_startPointSel != null && gfxCell != null && !(gfxCell is AbstractNWLConnectorCell))
              if (gfxCell is INeighborCells)
                gfxCell = (gfxCell as INeighborCells).LeftCell;
            break;
          case GfxDirection.Right:
            if (asINeighborCells.RightCell != null) {
              gfxCell = asINeighborCells.RightCell;
            }
            // The same one-step skip as for Left, applied when moving right.
            if (_startPointSel != null && gfxCell != null && !(gfxCell is AbstractNWLConnectorCell))
              if (gfxCell is INeighborCells)
                gfxCell = (gfxCell as INeighborCells).RightCell;
            break;
          case GfxDirection.Up:
            if (asINeighborCells.UpperCell != null)
              gfxCell = asINeighborCells.UpperCell;
            break;
          case GfxDirection.Down:
            if (asINeighborCells.LowerCell != null)
              gfxCell = asINeighborCells.LowerCell;
            break;
        }
      }
      if (gfxCell != null) {
        // An empty-sized brace connector is passed over. Moving right returns its right neighbor.
        // Moving left returns its left neighbor only if that is also a brace connector; otherwise
        // the empty connector itself is returned.
        if (gfxCell is NWLBraceConnectorCell) {
          if ((gfxCell as NWLBraceConnectorCell).Size.IsEmpty) {
            if (direction == GfxDirection.Left) {
              if ((gfxCell as INeighborCells).LeftCell is NWLBraceConnectorCell) {
                return (gfxCell as INeighborCells).LeftCell;
              }
            } else if (direction == GfxDirection.Right)
              return (gfxCell as INeighborCells).RightCell;
          }
        }
        return gfxCell;
      } else if (cell.Parent is NWLNetworkCell && direction == GfxDirection.Right) {
        GfxCell nearestRight = null, nearestRightInLine = null;

        // we don't have any right neighbors and there are other cells in the same branch

        int thisCellLeft = cell.AbsoluteBounds.Left;
        int nearestDistance = int.MaxValue;
        int nearestLineDistance = int.MaxValue;

        foreach (GfxCell gfxCell2 in cell.Parent.Cells) {
          if (gfxCell2.UserCanSelect && gfxCell2.UserCanSelectByKeyboard && gfxCell2.Enabled) {
            if (gfxCell2.AbsoluteBounds.Left - thisCellLeft > 0) {
              if ((gfxCell2.AbsoluteBounds.Top + gfxCell2.AbsoluteBounds.Bottom) / 2 == (cell.AbsoluteBounds.Top + cell.AbsoluteBounds.Bottom) / 2) {
                if (gfxCell2.AbsoluteBounds.Left - thisCellLeft < nearestLineDistance) {
                  nearestRightInLine = gfxCell2;
                  nearestDistance = nearestLineDistance = gfxCell2.AbsoluteBounds.Left - thisCellLeft;
                  continue;
                }
              }

              if (gfxCell2.AbsoluteBounds.Left - thisCellLeft < nearestDistance) {
                nearestRight = gfxCell2;
                nearestDistance = gfxCell2.AbsoluteBounds.Left - thisCellLeft;
              }
            }
          }
        }

        if (nearestRightInLine != null)
          return nearestRightInLine;

        return nearestRight;
      } else if (cell is NWLNetworkCell && direction == GfxDirection.Right) {
        int rightMost = cell.Width;
        GfxCell result = null;
        GfxCellCollection coll = cell.Cells;
        for (int i = 0; i < coll.Count; i++) {
          if (coll[i].UserCanSelect && coll[i].UserCanSelectByKeyboard && coll[i].Enabled && coll[i].Left < rightMost) {
            rightMost = coll[i].Left;
            result = coll[i];
          }
        }
        return result;
      } else if (cell is NWLBoxCell && direction == GfxDirection.Up) {
        // Moving up from a box cell enters its first selectable child, in collection order.
        GfxCellCollection cells = (cell as NWLBoxCell).Cells;
        for (int i = 0; i < cells.Count; i++) {
          if (cells[i].UserCanSelect && cells[i].UserCanSelectByKeyboard && cells[i].Enabled) {
            return cells[i];
          }
        }

        return null;
      }
      else if (cell != null && direction == GfxDirection.Left) {
        // If the control finds a selectable left neighbor, null is returned; if it finds none, the
        // top-level parent is returned. The flag is reset after the call.
        _bNeighborHandlerRecursion = true;
        var result = _gfxEdControl.GetSelectableLeftNeighborCell(cell);
        _bNeighborHandlerRecursion = false;
        return result == null ? cell.TopLevelParent : null;
      } else if (cell != null && direction == GfxDirection.Down) {
        _bNeighborHandlerRecursion = true;
        // Down and up are delegated to the graphics control in the same guarded way, and its
        // result is returned unchanged.
        var result = _gfxEdControl.GetSelectableBottomNeighborCell(cell);
        _bNeighborHandlerRecursion = false;
        return result;
      } else if (cell != null && direction == GfxDirection.Up) {
        _bNeighborHandlerRecursion = true;
        var result = _gfxEdControl.GetSelectableTopNeighborCell(cell);
        _bNeighborHandlerRecursion = false;
        return result;
      }
      return null;
    }

    private void OnDragEnter(object sender, DragEventArgs e) {
      SetDragDropEffects(e);
    }

    private void OnDragOver(object sender, DragEventArgs e) {
      SetDragDropEffects(e);
    }

    /// <summary>
    /// The effect starts as None, so any case that does not set it refuses the drop, including
    /// every drop while an online application is set.
    /// </summary>
    private void SetDragDropEffects(DragEventArgs e) {
      e.Effect = DragDropEffects.None;

      if (this._onlineState.OnlineApplication != Guid.Empty)
        return;
      // Only a network tool item dropped onto an editor with no cells is copied here. In every
      // other case the event is passed to each network cell.
      if (_gfxEdControl.Cells.Count == 0 && Tools.ToolBoxItemFromDataObject(e.Data) == NWLToolBoxItem.Network)
        e.Effect = DragDropEffects.Copy;
      else
        foreach (NWLNetworkCell cell in _gfxEdControl.Cells)
          cell.SetDropContext(e);
    }

    /// <summary>
    /// Every network cell's drop context is cleared when the drag leaves the editor.
    /// </summary>
    private void OnDragLeave(object sender, EventArgs e) {
      foreach (NWLNetworkCell cell in _gfxEdControl.Cells)
        cell.SetDropContext(null);
    }
  }
}
