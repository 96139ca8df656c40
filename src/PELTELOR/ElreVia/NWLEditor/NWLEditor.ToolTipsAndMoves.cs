/*
 * Implements the network list editor's handling of auto-declaration, keyboard moves, tooltips and
 * a few command helpers. Commands pass string arguments, which NWLCurrentSelection resolves
 * against the implementation object into a network index and a focused element. Model edits go
 * through PerformAction, which applies them and hands them to the undo manager. The graphic
 * control's top-level cells are expected to line up index by index with the implementation
 * object's network list; UpdateElementContent and SelectILLine rely on that to copy model text
 * into cells. The State flags, the visible network range, the tooltip fields and the last hovered
 * cell are shared with other parts of the class.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ComponentModel;
using PELTELOR.ElreVia.MessageService;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.Objects;
using PELTELOR.ElreVia.Commands;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.ObjectsWin;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Help;
using PELTELOR.ElreVia.UndoManager;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.POUImage;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.OptionStorage;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.Views;


namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// control for a network list editor
    /// </summary>
    public partial class NWLEditor : System.Windows.Forms.UserControl, IHasToolBoxItems2, IHasToolBoxItems, ILocalizableEditor, INWLEditorView, IEditorView, IView, IEditor, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasOnlineMode3, IEditorBasedFindReplace, IHasAssociatedOnlineHelpTopic, ISupportsMultiSelection, ISupportsUpdatePins, IHasOnlineMode2, IHasOnlineMode, ISupportOnlineInstancePreselection
    {
        /// <summary>
        /// Works out a type for the identifier stName at the current selection, then passes it to
        /// the auto-declare service. Only the IAutoDeclareService4.Invoke2 paths set the returned
        /// array; every other path returns null.
        /// </summary>
        internal IAutoDeclare[] HandleAutoDeclare(string[] arguments, string stName)
        {
            // Without an implementation object there is no network list to resolve the selection
            // against, so the method returns null straight away.
            var implementationObject = GetImplementationObject(false);
            var update = false;

            if (implementationObject == null)
                return null;

            IAutoDeclare[] result = null;
            NWLCurrentSelection curSel = new NWLCurrentSelection(arguments, 1, implementationObject, true);

            // An index of -1 means the arguments did not resolve to any network.
            if (curSel.IndexCurrentNetwork == -1)
                return null;

            ISignature2 signature = null;

            // When the selection's parent is an assignment whose right side is a box, the box's
            // signature is looked up. It is used later to qualify the type with a library
            // namespace.
            if ((curSel.Parent is IBoxTreeAssign) && ((IBoxTreeAssign)curSel.Parent).RValue is IBoxTreeBox)
            {
                Operator @operator;
                Operator @operator2;
                Instance instance;
                signature = Common.FindSignatureByBoxName(ProjectHandle, ObjectGuid,
                    (((IBoxTreeAssign)curSel.Parent).RValue as IBoxTreeBox).BoxType, out @operator, out @operator2,
                    out instance, false, false);

                // The update flag is true for an execute box, compared ignoring case. It keeps
                // such assignments out of the snippet-parsing branch further down.
                update = (((IBoxTreeAssign)curSel.Parent).RValue as IBoxTreeBox).BoxType.Equals(Common.EXECUTEBOX_TYPE,
                    StringComparison.InvariantCultureIgnoreCase);
            }

            // Only operands with focused element type 0 are declared here; IL statements take the
            // branch further down, and any other selection returns null.
            if (curSel.WorkObject is IOperand && curSel.TypeOfFocusedElement == 0L)
            {
                var operand = curSel.WorkObject as IOperand;
                // Nothing is declared for jump operands, for text changed by the replace command,
                // or when auto-declare is switched off in the smart coding options.
                if (!operand.Flags.Jump && !State.TextChangedByReplaceCommand && SmartCodingOptionsHelper.EnableAutoDeclare)
                {
                    try
                    {
                        // The finally block clears DuringAutoDeclare even if the service throws,
                        // so the flag never stays set after this method returns.
                        State.DuringAutoDeclare = true;
                        string type = string.Empty;
                        string stSnippet = string.Empty;
                        // First guess at the type: a Boolean operand gives BOOL. Otherwise a
                        // TypeAnalyzer visits the parent tree and reports a type from the context,
                        // and an operand with no parent falls back to BOOL.
                        if (operand is IOperand2 && ((IOperand2)operand).Boolean)
                        {
                            type = "BOOL";
                        }
                        else if (curSel.Parent != null)
                        {
                            TypeAnalyzer typeAnalyzer = new TypeAnalyzer(curSel, ProjectHandle, ObjectGuid);
                            curSel.Parent.Visit(typeAnalyzer);
                            type = typeAnalyzer.Type;
                        }
                        else if (curSel.Parent == null)
                        {
                            type = "BOOL";
                        }

                        // UpdateSymbols is cleared here, so the check after the service call only
                        // sees a request raised while the declaration ran.
                        State.UpdateSymbols = false;

                        // The viewport flag and the first and last visible network indexes are
                        // saved here and written back after the service call. This keeps the
                        // editor at the same scroll range after the declaration.
                        var viewPortChanged = State.ViewportChanged;
                        var nVisibleNetworkFirst = _nVisibleNetworkFirst;
                        var nVisibleNetworkLast = _nVisibleNetworkLast;

                        var box = curSel.Parent as IBoxTreeBox;
                        var preCompileContext = GetPrecompileContext() as IPreCompileContext4;

                        // In a plain assignment with a non-Boolean operand, the assignment snippet
                        // is parsed for unknown identifiers, and the entry named stName supplies
                        // the derived type.
                        if (curSel.Parent is IBoxTreeAssign && !update && (operand is IOperand2 && !((IOperand2)operand).Boolean))
                        {
                            var snippetHelper = APEnvironment.CreateSnippetHelper();
                            string snippet = snippetHelper.GetSnippet(curSel.Parent, false, true, true, false, false);
                            try
                            {
                                // A parse failure goes to the catch below, so the type from the
                                // earlier steps stays in place.
                                IDeclarationInfo[] values = preCompileContext.ParseForUnknownIdentifiers(snippet, Common.GetPOUName(ProjectHandle, ObjectGuid), string.Empty);
                                if (values != null && values.Length > 0)
                                {
                                    for (int i = 0; i < values.Length; i++)
                                    {
                                        // The name must match exactly, case included. When nothing
                                        // matches, the type from earlier is kept.
                                        if (values[i].Name.Equals(stName))
                                        {
                                            type = values[i].DerivedType.ToString();
                                            ISignature[] signatures = preCompileContext.FindSignature(values[i].DerivedType.ToString());
                                            // Each break below ends the search but keeps the
                                            // unqualified derived type. This happens when there is
                                            // not exactly one signature, no library table or
                                            // library path, or no namespace.
                                            if (signatures == null || signatures.Length != 1)
                                            {
                                                break;
                                            }
                                            var foundSignature = signatures[0];
                                            var context10 = preCompileContext as IPreCompileContext12;
                                            var libraryTable3 = context10.LibraryTable as ILibraryTable3;
                                            string stNamespace = string.Empty;
                                            if (libraryTable3 == null || string.IsNullOrEmpty(foundSignature.LibraryPath))
                                            {
                                                break;
                                            }
                                            // A namespace is only looked up when the library
                                            // allows qualified access only.
                                            if (libraryTable3.GetQualifiedOnly(preCompileContext, foundSignature.LibraryPath))
                                            {
                                                stNamespace = libraryTable3.GetNamespaceOfLibrary(foundSignature.LibraryPath, context10);
                                            }
                                            if (string.IsNullOrEmpty(stNamespace))
                                            {
                                                break;
                                            }
                                            // For example, a derived type TON from a
                                            // qualified-only library with namespace Lib becomes
                                            // Lib.TON.
                                            type = stNamespace + "." + values[i].DerivedType.ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // keep the type determined so far
                            }
                        }
                        else if (box != null && !box.BoxType.Equals("???", StringComparison.InvariantCultureIgnoreCase) && Common.GetOperator(box.BoxType) != PELTELOR.ElreVia.Core.LanguageModel.Operator.Invalid)
                        {
                            // For a known operator box (not "???"), a Boolean operator box forces
                            // BOOL.
                            if (Common.IsBooleanOperatorsBoxItem(box.BoxType))
                            {
                                type = "BOOL";
                            }
                            else if (operand is IOperand4 && !((IOperand4)operand).IsInstance && !((IOperand2)(IOperand4)operand).Boolean)
                            {
                                // A non-instance, non-Boolean operand on another operator box does
                                // not get a fixed type. Instead the type is emptied and the box
                                // snippet is kept, so that the service can infer the type
                                // implicitly.
                                var snippetHelper = APEnvironment.CreateSnippetHelper();
                                string snippet = snippetHelper.GetSnippet(curSel.Parent, false, true, true, true, false);
                                // For an operand that is an l-value, the snippet becomes an
                                // assignment to it. For example, operand x gives "x := " followed
                                // by the box snippet.
                                if (operand is IOperand2 && ((IOperand2)operand).IsLValue)
                                {
                                    snippet = operand.OperandExpr + " := " + snippet;
                                }
                                stSnippet = snippet;
                                type = string.Empty;
                            }
                        }

                        // If the type resolves to a signature that is not the one found for the
                        // box, it is prefixed with the namespace of the referenced library whose
                        // identification equals the box's library path.
                        if (preCompileContext != null && signature != null && !string.IsNullOrEmpty(signature.LibraryPath) && !string.IsNullOrEmpty(type))
                        {
                            IIdentifierInfo[] identifierInfo = preCompileContext.GetIdentifierInfo(ObjectGuid, type);
                            if (identifierInfo != null && identifierInfo.Length > 0 && identifierInfo[0].Signature != null
                                && signature.ObjectGuid != identifierInfo[0].Signature.ObjectGuid)
                            {
                                var libraries = preCompileContext.ReferencedLibraries;
                                if ((libraries != null) && (libraries.Length > 0))
                                {
                                    foreach (var library in libraries)
                                    {
                                        // The StartsWith check, done on upper-cased strings, skips
                                        // types that already carry that namespace. So lib.TON is
                                        // not turned into Lib.lib.TON.
                                        if ((library.Identification == signature.LibraryPath)
                                                && !type.ToUpperInvariant().StartsWith(library.Namespace.ToUpperInvariant() + "."))
                                        {
                                            type = string.Format("{0}.{1}", library.Namespace, type);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        var service = Adapter.CreateAutoDeclareService();
                        if (service != null)
                        {
                            // An empty type with a version-4 service selects implicit mode. The
                            // snippet, or stName when there is none, is prefixed with "{implicit
                            // on}", no type is passed, and stName is given as the name to declare.
                            if (service is IAutoDeclareService4 && type == string.Empty)
                            {
                                if (string.IsNullOrEmpty(stSnippet))
                                {
                                    stSnippet = stName;
                                }
                                stSnippet = "{implicit on}" + stSnippet;
                                result = ((IAutoDeclareService4)service).Invoke2(Editor.ProjectHandle, Editor.ObjectGuid, stSnippet, false, null, stName);
                            }
                            else
                            {
                                // On every other path the type defaults to BOOL and the snippet
                                // defaults to the bare name.
                                if (string.IsNullOrEmpty(type))
                                {
                                    type = "BOOL";
                                }
                                if (string.IsNullOrEmpty(stSnippet))
                                {
                                    stSnippet = stName;
                                }
                                // Any "<>" in the type is replaced by "<???>". For example, T<>
                                // becomes T<???>.
                                if(type.Contains("<>"))
                                {
                                    type = type.Replace("<>", "<???>");
                                }
                                if (service is IAutoDeclareService4)
                                {
                                    result = (service as IAutoDeclareService4).Invoke2(_pouEditor.ProjectHandle, _pouEditor.ObjectGuid, stSnippet, false, type, null);
                                }
                                else
                                {
                                    // Older services are called through the adapter. This call has
                                    // no return value, so result stays null.
                                    Adapter.InvokeAutoDeclare(service, stName, false, type, stName);
                                }
                            }
                        }

                        // These restore the viewport flag and visible range saved before the
                        // service call.
                        State.ViewportChanged = viewPortChanged;
                        _nVisibleNetworkFirst = nVisibleNetworkFirst;
                        _nVisibleNetworkLast = nVisibleNetworkLast;

                        // If UpdateSymbols was set again while the service ran, the whole editor
                        // content is rebuilt once and the flag is cleared.
                        if (State.UpdateSymbols)
                        {
                            UpdateEditorContent(-1, -1, NetworkOperation.Undefined);
                            State.UpdateSymbols = false;
                        }
                    }
                    finally
                    {
                        State.DuringAutoDeclare = false;
                    }
                }
            }
            else if (curSel.WorkObject is IILStatement) // always declare the symbol as BOOL
            {
                // IL statements are always declared as BOOL through the version-4 service's
                // Invoke. None of the option checks used for operands apply, and null is returned.
                try
                {
                    State.DuringAutoDeclare = true;
                    IAutoDeclareService4 service = APEnvironment.CreateAutoDeclareService() as IAutoDeclareService4;

                    // The assertion only fires in debug builds. In a release build a service that
                    // is not version 4 leaves service null.
                    System.Diagnostics.Debug.Assert(service != null);

                    var type = "BOOL";

                    service.Invoke(Editor.ProjectHandle, Editor.ObjectGuid, stName, false, type);
                }
                finally
                {
                    State.DuringAutoDeclare = false;
                }
            }

            return result;
        }

        public void UnmarkAll(object tag)
        {
        }

        /// <summary>
        /// Returns the control itself, so Editor.ProjectHandle and Editor.ObjectGuid are this
        /// editor's own handles.
        /// </summary>
        public IEditor Editor
        {
            get
            {
                return this;
            }
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        /// <summary>
        /// Accepts only simple operand forms: literals, addresses, variables, component and
        /// dereference accesses, and global-scope expressions. Any other expression kind returns
        /// false.
        /// </summary>
        internal static bool IsAllowedExpression(IExpression expr)
        {
            if (expr is ILiteralExpression ||
                expr is IAddressExpression ||
                expr is IVariableExpression ||
                expr is ICompoAccessExpression ||
                expr is IDeRefAccessExpression ||
                expr is IGlobalScopeExpression)
            {
                return true;
            }
            else if (expr is IIndexAccessExpression)
            {
                // An index access is accepted only if every expression in its Accesses list passes
                // the same check, recursively. For example, an index given as a variable passes,
                // while an index with a form not listed above is rejected.
                foreach (IExpression expression in ((IIndexAccessExpression)expr).Accesses)
                {
                    if (!IsAllowedExpression(expression))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        #region IHasToolBoxItems Members

        /// <summary>
        /// Any exception from the tool registry gives an empty array, so callers never receive null
        /// from this property.
        /// </summary>
        public IToolBoxItem[] ToolBoxItems
        {
            get
            {
                try
                {
                    return Tools.Singleton.GetToolBoxItems(this);
                }
                catch { }
                return new IToolBoxItem[0];
            }
        }

        public bool HasToolBoxItems
        {
            get
            {
                return true;
            }
        }



        #endregion

        #region code for ToolTip on mouse-over for function blocks

        //---------------------------------------------------------------------
        // Remove the current tooltip

        private void RemoveToolTip()
        {
            // The tooltip is only hidden while the window wrapper exists and the graphic control
            // is not disposed. The stored text is cleared in every case.
            if (_win32windowEdControl != null)
            {
                if (_gfxEdControl != null && !_gfxEdControl.IsDisposed)
                {
                    _controlToolTip.Hide(_win32windowEdControl);
                }
            }
            _stToolTip = null;
        }

        //---------------------------------------------------------------------
        // Set a new tooltip position, reset the state

        private void NewToolTipPos(int xPos, int yPos)
        {
            // The state counter is only reset when the coordinates change. Repeated calls with the
            // same position leave _iToolTipState untouched.
            if (_xPosToolTip != xPos || _yPosToolTip != yPos)
            {
                _xPosToolTip = xPos;
                _yPosToolTip = yPos;
                _iToolTipState = 0;
            }
        }

        //---------------------------------------------------------------------
        // Set a new text and position, reset the state

        private void ShowToolTip(string stText, int xPos, int yPos)
        {
            // Unlike NewToolTipPos, this always resets the state, even when the position is
            // unchanged.
            _stToolTip = stText;
            _xPosToolTip = xPos;
            _yPosToolTip = yPos;
            _iToolTipState = 0;
        }

        // event for ToolTip
        private void OnControlMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            switch (e.Button)
            {
                // A left click on a hovered cell stores a drag rectangle of the system drag size
                // centred on the click. For example, a 4x4 drag size at (100,50) gives a rectangle
                // at (98,48) sized 4x4. A click on empty space stores Rectangle.Empty.
                case System.Windows.Forms.MouseButtons.Left:
                    _gfxEdControl.PointToCanvas(new Point(e.X, e.Y));
                    if (_gfxEdControl.HoveredCell != null)
                    {
                        _dragLimitRect = new System.Drawing.Rectangle(e.X - (SystemInformation.DragSize.Width / 2),
                                                                      e.Y - (SystemInformation.DragSize.Height / 2),
                                                                      SystemInformation.DragSize.Width,
                                                                      SystemInformation.DragSize.Height);
                    }
                    else
                        _dragLimitRect = Rectangle.Empty;

                    break;
                // A right click opens the frame's context menu at the click point, with an empty
                // command-group GUID.
                case System.Windows.Forms.MouseButtons.Right:
                    ((PELTELOR.ElreVia.Core.IEngine)APEnvironment.Engine).Frame.DisplayContextMenu(System.Guid.Empty, null, null, _gfxEdControl, new Point(e.X, e.Y));
                    break;
            }
        }

        private void OnControlMouseLeave(object sender, System.EventArgs e)
        {
            // When the mouse leaves, the tooltip is removed, and the last hovered cell is
            // repainted and forgotten. CellUnderMouse is null afterwards.
            if (_cellLastHover != null)
            {
                RemoveToolTip();
                _cellLastHover.Invalidate();
                _cellLastHover = null;
            }
        }

        #endregion

        /// <summary>
        /// Returns the cell recorded as last hovered, or null once the mouse has left the control.
        /// </summary>
        internal GfxCell CellUnderMouse => _cellLastHover;

        /// <summary>
        /// Redo applies the action before it is recorded. Without an undo manager the change still
        /// happens but cannot be undone.
        /// </summary>
        internal void PerformAction(IUndoableAction action)
        {
            action.Redo();
            if (_undoMgr != null)
                _undoMgr.AddAction(action);
        }

        /// <summary>
        /// Copies model text into the existing text cells without rebuilding them. An iNetwork of
        /// -1 covers every network, and an id of -1 covers every element in the chosen networks.
        /// </summary>
        internal void UpdateElementContent(int iNetwork, long id)
        {
            var implementationObject = GetImplementationObject(false);
            if (implementationObject == null)
                return;



            INetwork[] networkList = implementationObject.NetworkList;
            GfxCellCollection cells = _gfxEdControl.Cells;
            // Network cells and networks are matched by position, and each cell's Tag must hold
            // the network's combined position. These rules are checked only in debug builds.
            System.Diagnostics.Debug.Assert(networkList.Length == cells.Count, "Cells count should be equal to network list count");
            for (int j = 0; j < networkList.Length; j++)
            {
                INetwork network = networkList[j];
                NWLNetworkCell networkCell = cells[j] as NWLNetworkCell;
                System.Diagnostics.Debug.Assert(networkCell.Tag is long, "Networkcell.Tag should be long");
                System.Diagnostics.Debug.Assert(((long)networkCell.Tag) == NWLElementPosition.Combine(network.Id, 0L), "Networkcell.Tag should contain the correct position");
                if (iNetwork == -1 || j == iNetwork)
                {
                    // The lookup maps each text cell's Tag to the cell. It covers direct children
                    // of the network cell and one level inside box and container cells; text cells
                    // nested deeper are not included.
                    LDictionary<long, NWLTextCell> dictionary = new LDictionary<long, NWLTextCell>();
                    for (int i = 0; i < networkCell.Cells.Count; i++)
                    {
                        var networkCell2 = networkCell.Cells[i];
                        if (networkCell2 is NWLTextCell && networkCell2.Tag is long)
                        {
                            dictionary.Add((long)networkCell2.Tag, networkCell2 as NWLTextCell);
                        }
                        else if (networkCell2 is NWLBoxCell || networkCell2 is GfxContainerCell)
                        {
                            for (int k = 0; k < networkCell2.Cells.Count; k++)
                            {
                                var gfxCell = networkCell2.Cells[k];
                                if (gfxCell is NWLTextCell && gfxCell.Tag is long)
                                {
                                    dictionary.Add((long)gfxCell.Tag, gfxCell as NWLTextCell);
                                }
                            }
                        }
                    }
                    NWLTextCell nWLTextCell;
                    if (id == -1L || id == network.Id)
                    {
                        // Only the first of these lookups that finds a cell is applied: the cell
                        // found under the first key gets the title, otherwise the second key's
                        // cell gets the comment, otherwise the third key's cell gets the label.
                        if (dictionary.TryGetValue(NWLElementPosition.Combine(network.Id, 17592186044416L), out nWLTextCell))
                        {
                            nWLTextCell.Text = network.Title;
                        }
                        else if (dictionary.TryGetValue(NWLElementPosition.Combine(network.Id, 123145302310912L), out nWLTextCell))
                        {
                            nWLTextCell.Text = network.Comment;
                        }
                        else if (dictionary.TryGetValue(NWLElementPosition.Combine(network.Id, 35184372088832L), out nWLTextCell))
                        {
                            if (network.Label != null && network.Label != "")
                            {
                                // A non-empty label gets a trailing colon unless it ends with a
                                // brace after trimming. For example, Start becomes Start:, while a
                                // label ending in "}" is shown as it is; an empty or null label
                                // gives empty text.
                                if (network.Label.Trim().EndsWith("}"))
                                    nWLTextCell.Text = network.Label;
                                else
                                    nWLTextCell.Text = network.Label + ":";
                            }
                            else
                                nWLTextCell.Text = "";

                        }
                    }
                    INetworkWithIL networkWithIL = network as INetworkWithIL;
                    // Networks with active IL are filled line by line. All other networks hand
                    // their box trees to BoxTreeElementUpdater, which gets the same id filter and
                    // lookup.
                    if (networkWithIL != null && networkWithIL.ILActive)
                    {
                        for (int j2 = 0; j2 < networkWithIL.ILLineCount; j2++)
                        {
                            IILStatement iILStatement = networkWithIL.GetILLine(j2);
                            if (id == -1L || id == iILStatement.Id)
                            {
                                if (dictionary.TryGetValue(NWLElementPosition.Combine(iILStatement.Id, 0L), out nWLTextCell))
                                {
                                    // The statement cell shows operator plus prefix. A prefix of
                                    // ":=" or "=>" makes it a right-aligned operand cell; anything
                                    // else is a left-aligned operator cell.
                                    nWLTextCell.Text = iILStatement.Operator + iILStatement.PreFix;
                                    if (iILStatement.PreFix == ":=" || iILStatement.PreFix == "=>")
                                    {
                                        nWLTextCell.Alignment = StringAlignment.Far;
                                        nWLTextCell.Attrs = Attr.Operand;
                                    }
                                    else
                                    {
                                        nWLTextCell.Attrs = Attr.Operator;
                                        nWLTextCell.Alignment = StringAlignment.Near;
                                    }
                                }
                            }
                            // For operand cells, every slot that exists is filled: operand text,
                            // comment, address, symbol comment.
                            if (id == -1L || id == iILStatement.Operand.Id)
                            {
                                if (dictionary.TryGetValue(NWLElementPosition.Combine(iILStatement.Operand.Id, 0L), out nWLTextCell))
                                {
                                    nWLTextCell.Text = iILStatement.Operand.OperandExpr + iILStatement.PostFix;
                                }
                                if (dictionary.TryGetValue(NWLElementPosition.Combine(iILStatement.Operand.Id, 123145302310912L), out nWLTextCell))
                                {
                                    nWLTextCell.Text = iILStatement.Operand.Comment;
                                }
                                if (dictionary.TryGetValue(NWLElementPosition.Combine(iILStatement.Operand.Id, 158329674399744L), out nWLTextCell))
                                {
                                    // For IOperand5 operands the address and symbol comment come
                                    // from TheAddress and TheSymbolComment. Other operands use
                                    // Address and SymbolComment.
                                    nWLTextCell.Text = iILStatement.Operand is IOperand5 ? (iILStatement.Operand as IOperand5).TheAddress : iILStatement.Operand.Address;
                                }
                                if (dictionary.TryGetValue(NWLElementPosition.Combine(iILStatement.Operand.Id, 140737488355328L), out nWLTextCell))
                                {
                                    nWLTextCell.Text = iILStatement.Operand is IOperand5 ? (iILStatement.Operand as IOperand5).TheSymbolComment : iILStatement.Operand.SymbolComment;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int k2 = 0; k2 < network.NetworkItemCount; k2++)
                        {
                            IBoxTree tree = network.GetTree(k2);
                            if (tree != null)
                            {
                                BoxTreeElementUpdater visitor = new BoxTreeElementUpdater(id, dictionary);
                                tree.Visit(visitor);
                            }
                        }
                    }
                    // Only the networks that were processed are invalidated and repainted.
                    networkCell.Invalidate();
                }
            }
        }

        internal void MoveLeft()
        {
            GfxCell focusedCell = _gfxEdControl.FocusedCell;
            if (focusedCell != null)
            {
                // In IL view a cell whose parent is not a network cell does not move, because the
                // neighbour search in the else branch is not used there.
                if (_dmView == NWLDisplayMode.IL)
                {
                    NWLNetworkCell nWLNetworkCell = focusedCell.Parent as NWLNetworkCell;
                    if (nWLNetworkCell != null)
                    {
                        // In IL view the move goes to the previous sibling. From the first
                        // one it goes up to the network cell itself.
                        int num = nWLNetworkCell.Cells.IndexOf(focusedCell);
                        if (num > 0)
                        {
                            MoveToCell(nWLNetworkCell.Cells[num - 1]);
                            return;
                        }
                        MoveToCell(nWLNetworkCell);
                        return;
                    }
                }
                else
                {
                    // MoveToCell ignores a null neighbour, so at the left edge nothing happens.
                    MoveToCell(_gfxEdControl.GetSelectableLeftNeighborCell(focusedCell));
                }
            }
        }

        internal void MoveRight()
        {
            GfxCell focusedCell = _gfxEdControl.FocusedCell;
            if (focusedCell != null)
            {
                if (_dmView == NWLDisplayMode.IL && focusedCell.Parent is NWLNetworkCell)
                {
                    NWLNetworkCell nWLNetworkCell = focusedCell.Parent as NWLNetworkCell;
                    int num = nWLNetworkCell.Cells.IndexOf(focusedCell);
                    // In IL view the move goes to the next sibling. From the last one, or
                    // when the cell is not found, it goes to the network cell.
                    if (num != nWLNetworkCell.Cells.Count - 1 && num >= 0)
                    {
                        MoveToCell(nWLNetworkCell.Cells[num + 1]);
                        return;
                    }
                    MoveToCell(nWLNetworkCell);
                    return;
                }
                GfxCell selectableRightNeighborCell = _gfxEdControl.GetSelectableRightNeighborCell(focusedCell);
                // Outside the IL case, the right neighbour is only taken when it belongs to the
                // same top-level cell, so this move never crosses into another network.
                if (selectableRightNeighborCell != null && selectableRightNeighborCell.TopLevelParent == focusedCell.TopLevelParent)
                {
                    MoveToCell(selectableRightNeighborCell);
                }
            }
        }

        internal void MoveUp()
        {
            if (_gfxEdControl.FocusedCell != null)
            {
                // Unlike MoveRight, the vertical moves are not limited to the focused cell's
                // top-level parent.
                MoveToCell(_gfxEdControl.GetSelectableTopNeighborCell(_gfxEdControl.FocusedCell));
            }
        }

        internal void MoveDown()
        {
            if (_gfxEdControl.FocusedCell != null)
            {
                MoveToCell(_gfxEdControl.GetSelectableBottomNeighborCell(_gfxEdControl.FocusedCell));
            }
        }

        /// <summary>
        /// Shared by the four move methods. Shift and Control are read from the keyboard state at
        /// the moment of the call.
        /// </summary>
        private void MoveToCell(GfxCell cell)
        {
            if (cell != null && _gfxEdControl.FocusedCell != null)
            {
                bool flag = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != Keys.None;
                bool flag2 = (System.Windows.Forms.Control.ModifierKeys & Keys.Control) != Keys.None;
                // CellSelectionHandler gets the first chance to handle the keyboard selection.
                // Only when it returns false does the default apply: with no modifier held, the
                // rest of the selection is cleared, then the target is focused and selected.
                if (!CellSelectionHandler(_gfxEdControl.FocusedCell, cell, flag, flag2, GfxSelectionEvent.Keyboard))
                {
                    if (!flag && !flag2)
                    {
                        _gfxEdControl.DeselectAll();
                    }
                    _gfxEdControl.FocusedCell = cell;
                    _gfxEdControl.FocusedCell.Selected = true;
                }
                // IL text cells open in-place editing, other text cells only take focus, and
                // non-text cells are scrolled into view.
                if (cell is NWLTextCell)
                {
                    if (cell is NWLILTextCell)
                    {
                        ((NWLTextCell)cell).BeginEdit();
                    }
                    else
                    {
                        cell.Focus();
                    }
                }
                else
                {
                    _gfxEdControl.EnsureVisible(cell.AbsoluteBounds);
                }
            }
        }

        internal void SelectILLine(int nIndexNetwork, long idILLine, bool bOpenForEdit)
        {
            GfxCellCollection cells = _gfxEdControl.Cells;
            for (int i = 0; i < cells.Count; i++)
            {
                NWLNetworkCell nWLNetworkCell = cells[i] as NWLNetworkCell;
                // Network cell numbers start at 1, so network index 0 matches the cell numbered 1.
                if (nWLNetworkCell != null && nWLNetworkCell.Number == nIndexNetwork + 1)
                {
                    // If the id has no text cell in that network, the method stops without
                    // changing the selection.
                    NWLTextCell nWLTextCell = FindCell(idILLine, nWLNetworkCell) as NWLTextCell;
                    if (nWLTextCell == null)
                    {
                        break;
                    }
                    INetworkWithIL networkWithIL = this.GetImplementationObject(false).GetNetwork(nIndexNetwork) as INetworkWithIL;
                    IILStatement iILStatement = null;
                    if (networkWithIL != null)
                    {
                        for (int j = 0; j < networkWithIL.ILLineCount; j++)
                        {
                            IILStatement iLLine = networkWithIL.GetILLine(j);
                            // The id can refer either to the IL statement itself or to its
                            // operand, so both are compared.
                            if (iLLine.Id == idILLine || (iLLine.Operand != null && iLLine.Operand.Id == idILLine))
                            {
                                iILStatement = iLLine;
                                break;
                            }
                        }
                    }
                    // A matching IL line has all its cells selected. Otherwise only the found text
                    // cell stays selected.
                    if (iILStatement != null)
                    {
                        SelectCellsOfILLine(nWLNetworkCell, iILStatement, true);
                    }
                    else
                    {
                        _gfxEdControl.DeselectAll();
                        nWLTextCell.Selected = true;
                    }
                    _gfxEdControl.Focus();
                    _gfxEdControl.FocusedCell = nWLTextCell;
                    // With bOpenForEdit the cell also enters in-place editing; without it, only
                    // focus and selection change.
                    if (bOpenForEdit)
                    {
                        nWLTextCell.BeginEdit();
                        return;
                    }
                    break;
                }
            }
        }

        internal void ToggleNetworkOutCommentState(string[] arguments)
        {
            var implementationObject = GetImplementationObject(false);
            if (implementationObject != null)
            {
                NWLCurrentSelection curSel = new NWLCurrentSelection(arguments, 0, implementationObject, true);
                if (curSel.IndexCurrentNetwork == -1)
                    return;
                // The flag is changed on the network object the selection returned, before it is
                // wrapped in a replace action. Routing that action through PerformAction records
                // the toggle with the undo manager.
                curSel.CurrentNetwork.OutCommented = !(curSel.CurrentNetwork.OutCommented); // inverted value
                PerformAction(new ReplaceNetworkAction(this, curSel.IndexCurrentNetwork, curSel.CurrentNetwork));
                // arguments[0] is the network's id (it must parse as a long, or Convert throws);
                // Select takes it as a position.
                Select(PositionHelper.CombinePosition(Convert.ToInt64(arguments[0]), 0), 0);
            }
        }

        internal bool ExecuteCommand(Guid guidCommand, params string[] stArguments)
        {
            // Arguments are copied up to the first null. Anything after a null is dropped, so a
            // null can end a fixed-size argument array early.
            LList<string> lList = new LList<string>();
            ICommandManager2 commandManager = APEnvironment.Engine.CommandManager as ICommandManager2;
            System.Diagnostics.Debug.Assert(commandManager != null);
            foreach (string text in stArguments)
            {
                if (text == null)
                    break;
                lList.Add(text);
            }
            // The current selection is appended to the copied arguments before the command runs.
            // The method always returns true.
            commandManager.ExecuteCommand(guidCommand, GetSelectionAsArgument(lList, false));
            return true;
        }

        internal void CheckInputsForEmptyPin(IBoxTreeBox ibtb)
        {
            // Only the safety editor marks empty pins. For each operand input of the box, an
            // instance with no expression clears the mark, an empty operand expression sets it,
            // and any other operand is left unchanged.
            if (Ad.IsSafetyEditor)
            {
                foreach (IBoxTree ibt in ibtb.InputItemList)
                {
                    var operandTree = ibt as IBoxTreeOperand;
                    if (operandTree != null)
                    {
                        var operand = operandTree.Operand;
                        if (ibtb.Instance.OperandExpr == null)
                            this.Adapter.SetOperandEmptyPin(operand, false);
                        else if (string.Empty == operand.OperandExpr)
                            this.Adapter.SetOperandEmptyPin(operand, true);
                    }
                }
            }
        }

        /// <summary>
        /// Immediately updates the FB parameters.
        /// </summary>
        internal void UpdateFBParams(string[] arguments)
        {
            var implementationObject = GetImplementationObject(false);

            if (implementationObject != null)
            {
                // A box at the selection is re-inserted with its own type through InsertBox, which
                // rebuilds its parameters. Any other selection does nothing.
                NWLCurrentSelection nwlCurSel = new NWLCurrentSelection(arguments, 0, implementationObject, false);
                IBoxTreeBox box = nwlCurSel.WorkObject as IBoxTreeBox;

                if (box != null)
                {
                    // The new argument array is four entries longer. The box type, an empty
                    // string, "-2" and the inside position come first, followed by all original
                    // arguments, which are shifted by four.
                    string[] args = new string[arguments.Length + 4];
                    args[0] = box.BoxType;
                    args[1] = string.Empty;
                    args[2] = "-2";
                    args[3] = Pos.Inside.ToString();
                    arguments.CopyTo(args, 4);

                    InsertBox insertBox = new InsertBox(this);
                    insertBox.ByArguments(args);
                }
            }
        }
    }
}
