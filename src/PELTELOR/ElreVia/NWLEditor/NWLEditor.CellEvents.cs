/*
 * Handles events from the language model and the graphical cells of the NWL editor, and builds its
 * tooltips. Completed language-model transactions can flag symbol comments for refresh, invalidate
 * toolbox items and prune stored pin-group and editor-view options for objects that no longer
 * exist. Edited cell text goes back into the implementation object through ChangeText under a
 * reentry guard, with the previous selection restored afterwards. A double-clicked call box opens
 * the declaration of the called object, with an online instance preselected when one applies, or
 * falls back to the library manager. Toggling a pin group stores its expanded state, redraws the
 * editor content and removes stored groups of boxes the editor no longer shows.
 */
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Compiler;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Interfaces;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.F2Help;
using PELTELOR.ElreVia.Core.IEC;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.OptionStorage;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.External;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LibManEditor;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ObjectsWin;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.OptionStorageWin;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged,
        IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, INWLEditorView, ILocalizableEditor,
        ISupportOnlineInstancePreselection
    {
        #region NWLLanguageEditor functions

        /// <summary>
        /// This function is called every time the language model is changed
        /// in any other language editor. TransactionCompleted for the language
        /// model is subscribed.
        /// </summary>
        /// <param name="sender">The sending object</param>
        /// <param name="e">Event arguments</param>
        private void OnTransactionCompleted(object sender, PSChangedEventArgs e)
        {
            // A null argument is rejected outright. A transaction whose Changes is null is
            // accepted but causes no work at all.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (null != e.Changes)
            {
                // Symbol and operand comments are only marked for refresh while no language-model
                // update is reported as running, and only if one of the two comment options is
                // switched on.
                if (!MessageIndicationController.DuringUpdateLanguageModel)
                {
                    if (Options.Singleton.ShowSymbolComment || Options.Singleton.ShowOperandComment)
                    {
                        State.UpdateSymbols = true;
                    }
                }

                //check for ImplementationObject changes
                var foundChangedImplementation = false;
                // Only Add changes are inspected. The first added node that embeds a type
                // assignable to INWLImplementationObject sets the flag, and the break at the end
                // of the outer loop stops the scan of any further changes.
                foreach (IPSChange change in e.Changes)
                {
                    if (change.Action == PSChangeAction.Add)
                    {
                        var arrTypes = change.AffectedNode.EmbeddedObjectTypes;
                        if (arrTypes != null)
                        {
                            // The types are walked from last to first, but only the presence of a
                            // match matters, so the order has no effect on the result.
                            for (int i = arrTypes.Length - 1; i >= 0; i--)
                            {
                                Type t = arrTypes[i];
                                if (typeof(INWLImplementationObject).IsAssignableFrom(t))
                                {
                                    foundChangedImplementation = true;
                                    break;
                                }
                            }
                            if (foundChangedImplementation)
                                break;
                        }
                    }
                }

                //check for variable declarations changes. Types could be changed!
                var foundChangedVarDecls = false;
                // Any Remove, Add or Reorder change sets this flag, whatever the node is. A
                // transaction with only other change actions leaves the toolbox items untouched.
                foreach(var eachChange in e.Changes)
                {
                    if(eachChange.Action == PSChangeAction.Remove
                        || eachChange.Action == PSChangeAction.Add
                        || eachChange.Action == PSChangeAction.Reorder)
                    {
                        foundChangedVarDecls = true;
                        break;
                    }
                }


                if (foundChangedVarDecls)
                {
                    InvalidateToolBoxItems();
                }

                // there is at least one ImplementationObject added or deleted --> it can be deleted all Implementation objects if a complete
                // editor view has been deleted --> check pin groups whether the implementation is missing
                if (foundChangedImplementation)
                {
                    // Stored pin-group state is keyed by object GUID. Entries whose object no
                    // longer exists in the editor's project are dropped so the option storage does
                    // not keep data for deleted editors.
                    foreach (var objGuid in PinGroupStateOption.GetAllObjectsWithPinGroups)
                    {
                        // remove data of editor, if it does not exists
                        if (!APEnvironment.ObjectMgr.ExistsObject(Editor.ProjectHandle, objGuid))
                        {
                            PinGroupStateOption.RemoveObject(objGuid);
                        }
                    }

                    // The same pruning is applied to the stored editor-view options, again judged
                    // by whether the object still exists in the project.
                    foreach (var viewGuid in OptionsEditorView.GetAllEditorViews)
                    {
                        // remove data of editor, if it does not exists
                        if (!APEnvironment.ObjectMgr.ExistsObject(Editor.ProjectHandle, viewGuid))
                        {
                            OptionsEditorView.RemoveObject(viewGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text of cell changed. Set the new Text of the element. Take care about, NWLBoxCells are not OMCell, so the control don't call SetText.
        /// </summary>
        /// <param name="sender">The sending object</param>
        /// <param name="e">Event arguments</param>
        private void OnTextChanged(object sender, GfxCellTextChangedEventArgs e)
        {
            // Reentry guard: a text change raised while an earlier one is still being handled is
            // ignored. The flag is cleared again only at the very end of the method.
            if (_bInTextChange)
                return;
            _bInTextChange = true;

            // The selection is captured before the focused cell changes so it can be restored
            // after ChangeText has rewritten the element.
            long nOldSelectedItem;
            int nOldSelectedIndex;
            GetSelection(out nOldSelectedItem, out nOldSelectedIndex);

            _gfxEdControl.FocusedCell = sender as GfxCell;

            // Set before ChangeText. The old selection is restored afterwards only if this flag is
            // still true at that point.
            _bSetSelectionOnText = true;

            // Holds the arguments for ChangeText: the current selection as an argument list,
            // extended below with the new cell text.
            var currentSelection = new LList<string>();
            GetSelectionAsArgument(currentSelection, false);

            //box with IBoxTreeBox-Object.
            if (sender is NWLSTSnippetCell && (sender as NWLSTSnippetCell).Parent is NWLBoxCell)
            {
                // For a snippet cell inside a box cell whose item is an IBoxTreeBox, the result is
                // [BoxType, selection..., text]. For example, a box of type TON becomes ["TON",
                // sel1, sel2, text], while every other case gives [text, sel1, sel2].
                NWLBoxCell bCell = (sender as GfxCell).Parent as NWLBoxCell;
                if (bCell != null)
                {
                    var ibtb = Common.FindItem(GetImplementationObject(false), bCell.GetItemId) as IBoxTreeBox;
                    if (ibtb != null)
                    {
                        currentSelection.Insert(0, ibtb.BoxType);
                        currentSelection.Add(((GfxCell)sender).Text);
                    }
                    else
                    {
                        currentSelection.Insert(0, ((GfxCell)sender).Text);
                    }
                }
                else
                {
                    currentSelection.Insert(0, ((GfxCell)sender).Text);
                }
            }
            else
            {
                currentSelection.Insert(0, ((GfxCell)sender).Text);
            }


            // Applies the new text through the argument list built above. The second argument is
            // passed as false.
            ChangeText(currentSelection.ToArray(), false);

            if (_bSetSelectionOnText)
            {
                // Reselects the item saved before the edit, passing -1 as the index.
                Select(nOldSelectedItem, -1);
            }

            // Marks that the language model must be updated after this text edit.
            MessageIndicationController.SetUpdateLanguageModelRequired();

            _bInTextChange = false;
        }

        /// <summary>
        /// Callback for double click event of a NWL Box
        /// </summary>
        /// <param name="sender">The sending object</param>
        /// <param name="e">Event arguments</param>
        private void OnCellDoubleClick(object sender, EventArgs e)
        {
            // Only a selected box is handled. Any other selected work object, or no selection at
            // all, ends the method.
            var boxTreeBox = _curSel?.WorkObject as IBoxTreeBox;
            if (boxTreeBox == null)
                return;
            var strName = boxTreeBox.BoxType;

            // Operators have no declaration to open, so only boxes whose name resolves to
            // Operator.Context continue.
            if (Common.GetOperator(strName) != Operator.Context) // Operators have no declarations, no Instance and no subordinate objekt
                return;

            Operator eop;
            Operator eop2;
            Instance instree;
            ISignature signature = Common.FindSignatureByBoxName(ProjectHandle, ObjectGuid, strName, out eop, out eop2, out instree, false, false);

            if (signature == null)
                return;
            // The object is looked up in the project that holds the signature's library when that
            // library resolves to a project, and in the primary project otherwise.
            var projectContainingThisBox = LibManHelper.GetProjectByLibraryId(signature.LibraryPath);
            var projectGuid = ((IEngine)APEnvironment.Engine).Projects.PrimaryProject.Handle;
            if (projectContainingThisBox != null)
                projectGuid = projectContainingThisBox.Handle;
            IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(projectGuid, signature.ObjectGuid);

            if (mos == null)
                return;


            // Online navigation is only used when the box is bound to an instance, meaning its
            // operand expression is not empty.
            bool withOnlineMode = !string.IsNullOrEmpty(boxTreeBox.Instance.OperandExpr);
            if (IsOnline && withOnlineMode)
            {
                // The instance path is the editor's own path plus the box instance. For example,
                // path P with instance fb1 gives P.fb1, and if the target is a method or action
                // named Run, the result is P.fb1.Run.
                var onlineState = new OnlineState
                {
                    OnlineApplication = ((IEngine) (APEnvironment.Engine)).Projects.PrimaryProject.ActiveApplication,
                    InstancePath = _onlineState.InstancePath + "." + boxTreeBox.Instance.OperandExpr
                };
                if (typeof(IPOUMethodObject).IsAssignableFrom(mos.ObjectType) ||
                    typeof(IActionObject).IsAssignableFrom(mos.ObjectType))
                    onlineState.InstancePath += "." + mos.Name;


                // Begin and End bracket OpenEditorView so the preselected online state applies to
                // the view that opens here. The same condition guards both calls so they stay
                // paired.
                APEnvironment.OnlineUIMgr.BeginPreselectOnlineState(onlineState);
            }
            IEditorView ev = ((IEngine)APEnvironment.Engine).Frame.OpenEditorView(mos, Guid.Empty, null);
            if (IsOnline && withOnlineMode)
            {
                APEnvironment.OnlineUIMgr.EndPreselectOnlineState();
            }

            // When the editor view opened, the work is done. The fallback below only runs when
            // nothing could be opened.
            if (ev != null)
                return;

            // The fallback applies only to boxes from a project that carries the CompiledLibrary
            // attribute. All other cases end here without opening anything.
            if (projectContainingThisBox == null || !projectContainingThisBox.HasAttribute(ProjectAttributes.CompiledLibrary))
                return;

            // Try to open referenced library object - we need to open the librarymanager
            Guid guidLibMan = Guid.Empty;
            // The library manager is first searched with false, but only when this editor's object
            // exists in the primary project. If that gives an empty GUID, it is searched again
            // with true.
            if (((IObjectManager)APEnvironment.ObjectMgr).ExistsObject(((IEngine)APEnvironment.Engine).Projects.PrimaryProject.Handle, ObjectGuid))
            {
                guidLibMan = LibManHelper.FindLibMan(projectContainingThisBox, false);
            }
            if (guidLibMan == Guid.Empty)
            {
                guidLibMan = LibManHelper.FindLibMan(projectContainingThisBox, true);
            }

            if (guidLibMan == Guid.Empty)
                return;
            var objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(((IEngine)APEnvironment.Engine).Projects.PrimaryProject.Handle, guidLibMan);
            if (objectStub == null)
                return;

            // Opens the library manager's editor view and, if it supports ILibManEditor2, selects
            // the called object in it.
            var libManEditor2 = ((IEngine)APEnvironment.Engine).Frame.OpenEditorView(objectStub, Guid.Empty, null) as ILibManEditor2;
            if (libManEditor2 != null)
                libManEditor2.SelectObject(mos.ProjectHandle, mos.ObjectGuid);
        }

        #endregion

        /// <summary>
        /// Reaction on toggling the expand icon of a pin group or call from style changed event
        /// </summary>
        private void OnBoxPinGroupStateToggled(object sender, BoxPinGroupEventArgs e)
        {
            // Stores the expanded or collapsed state per object, box id and group name, so it can
            // be persisted independently of redrawing.
            PinGroupStateOption.SetExpanded(ObjectGuid, e.BoxId, e.Name, e.State == GroupState.Expanded);

            INWLImplementationObject obj = GetImplementationObject(false);

            if (obj != null)
            {
                // When no current selection exists, one is built from the selection arguments with
                // index 0, so a current network index is available for the redraw.
                if (_curSel == null)
                {
                    string[] sa = GetSelectionAsArgument(new LList<string>(), false);
                    _curSel = new NWLCurrentSelection(sa, 0, obj, false);
                }
                int current = _curSel.IndexCurrentNetwork;
                using (var g = _gfxEdControl.CreateGraphics())
                {
                    // Rebuilds the editor content starting at the current network, using a
                    // graphics object that is disposed right after the update.
                    UpdateEditorContent(obj, null, _gfxEdControl, current, NetworkOperation.None, _xWindowWidth,
                        32768, g, false, false);
                }

                // In online mode the monitoring area is reset to the visible network range,
                // because expanding or collapsing a group can change which networks are shown.
                if (OnlineState.InstancePath != null)
                {
                    _monitor?.SetMonitoringArea(_nVisibleNetworkFirst,_nVisibleNetworkLast);
                }
            }
            // Runs after the state update, so stored groups of boxes absent from
            // _pinGroupsOfObject are removed even when no implementation object was found.
            RefreshPinGroups(ObjectGuid);
        }

        /// <summary>
        /// Removes pin groups representing boxes which not compiled yet
        /// </summary>
        /// <param name="objGuid"></param>
        private void RefreshPinGroups(Guid objGuid)
        {
            // Every box with stored pin groups for the object is checked against
            // _pinGroupsOfObject. Boxes not in that map lose all their stored groups.
            foreach (long lBoxId in PinGroupStateOption.GetAllBoxesWithPinGroups(objGuid))
            {
                // Remove pin groups of all boxes which are missing in the ImplementationObject
                // eg. error while compile --> the old image on the editor
                if (!_pinGroupsOfObject.ContainsKey(lBoxId))
                {
                    PinGroupStateOption.RemoveAllPinGroupsOfBox(objGuid, lBoxId);
                }
            }
        }

        /// <summary>
        /// Finds the cells of a IILStatement and selects them.
        /// </summary>
        /// <param name="nwcell"></param>
        /// <param name="ilLine"></param>
        /// <param name="bNewState"></param>
        private void SelectCellsOfILLine(NWLNetworkCell nwcell, IILStatement ilLine, bool bNewState)
        {
            // Only direct child cells of the network cell are examined, and only those whose Tag
            // is a long.
            foreach (var subCell in nwcell.Cells)
            {
                if (subCell.Tag is long)
                {
                    // The tag encodes an element position. GetItemId extracts the item id, which
                    // is then compared with the statement id and, if there is an operand, with the
                    // operand id.
                    long ltag = NWLElementPosition.GetItemId((long)subCell.Tag);
                    if (ltag == ilLine.Id || (ilLine.Operand != null && ltag == ilLine.Operand.Id))
                    {
                        _gfxEdControl.SelectCell(subCell, bNewState);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively selects all contacts of a box tree.
        /// </summary>
        /// <param name="ibt"></param>
        /// <param name="cellParent"></param>
        private void SelectContactsOfBoxTree(IBoxTree ibt, GfxCell cellParent)
        {
            // A contact cell is recognised by its tag, which must equal exactly the tree id
            // combined with the BoxContact selection kind.
            var ltag = NWLElementPosition.Combine(ibt.Id, (long)NWLElementSelection.BoxContact);
            foreach (var subCell in cellParent.Cells)
            {
                // Navigation connector cells can carry the same tag but are left unselected.
                if (subCell.Tag is long && (long)subCell.Tag == ltag && !(subCell is NWLNavigationConnectorCell))
                {
                    subCell.Selected = true;
                }
            }

            // The recursion follows the tree: an assignment continues with its right-hand value, a
            // parallel branch with each subtree, and a box with each input. Any other tree kind
            // ends the recursion. All lookups search only the direct children of cellParent.
            if (ibt is IBoxTreeAssign)
            {
                SelectContactsOfBoxTree((ibt as IBoxTreeAssign).RValue, cellParent);
                return;
            }

            if (ibt is IBoxTreeParallel)
            {
                var ibp = ibt as IBoxTreeParallel;
                foreach (var subTree in ibp.Trees)
                    SelectContactsOfBoxTree(subTree, cellParent);
                return;
            }

            if (ibt is IBoxTreeBox)
            {
                var ibb = ibt as IBoxTreeBox;
                IBoxTree[] ibtl = ibb.InputItemList;
                for (int i = 0; i < ibtl.Length; i++)
                {
                    SelectContactsOfBoxTree(ibtl[i], cellParent);
                }
            }
        }

        /// <summary>
        /// Build the info string of a variable.
        /// </summary>
        /// <param name="stSymbol"></param>
        /// <returns></returns>
        private string BuildSymbolInfoTooltip(string stSymbol)
        {
            string szToolTip = string.Empty;

            // A null or empty symbol gives an empty tooltip without any lookup.
            if (string.IsNullOrEmpty(stSymbol))
                return szToolTip;

            // Determine the variable.
            IPreCompileContext pcc = GetPrecompileContext();
            IVariable variable = null;
            ISignature sig = null;

            // Without a precompile context, the variable and signature stay null and are still
            // passed to the tooltip service below.
            if (pcc != null)
            {
                variable = Common.FindVariableByExpressionText(ObjectGuid, pcc, stSymbol.Trim(), out sig);
            }

            // Determine the expression to display.
            IScanner s = APEnvironment.LanguageModelMgr.CreateScanner(stSymbol.Trim(), false, false, false, false);
            Debug.Assert(s != null); // supposed to throw before

            IParser2 p = APEnvironment.LanguageModelMgr.CreateParser(s) as IParser2;
            Debug.Assert(p != null); // supposed to throw before

            IExpression expr = p.ParseExpression();
            // A parsed expression that IsAllowedExpression rejects yields an empty tooltip. A null
            // parse result still goes on to the tooltip service.
            if (expr != null && !IsAllowedExpression(expr))
            {
                szToolTip = string.Empty;
            }
            else
            {
                var tooltipService = APEnvironment.CreateToolTipService();
                szToolTip = tooltipService.CreateSymbolInfoToolTip(pcc, sig, variable);
            }
            return szToolTip;
        }

        /// <summary>
        /// Build a appropriate string for specified online value
        /// </summary>
        /// <param name="onlineValue">The target online value</param>
        /// <param name="onlineVarRef">Reference to the online variable</param>
        /// <returns>A string containing the appropriate tooltip</returns>
        private string BuildOnlineTooltip(INWLOnlineValue onlineValue, IOnlineVarRef onlineVarRef)
        {
            // Stays null when no instance path is set, so offline callers get null in the same way
            // as for missing arguments.
            string szToolTip = null;

            if (onlineVarRef == null)
            {
                return null;
            }

            if (onlineValue == null)
            {
                return null;
            }

            if (!String.IsNullOrEmpty(OnlineState.InstancePath))
            {
                try
                {
                    // The converter depends on the variable reference and the online application,
                    // and is used both for the shortening check and for the displayed value.
                    IConverterToIEC cto = ConverterTable.Singleton.GetConverter(onlineVarRef, _onlineState.OnlineApplication);

                    bool b = Common.IsShortened(onlineValue, onlineVarRef.Value, cto);
                    string szValue = Common.GetValueDisplay(onlineValue.VarRef, cto, onlineVarRef.Value);

                    var tooltipService = APEnvironment.CreateToolTipService();
                    // The display value is passed only when Common.IsShortened reports true.
                    // Otherwise the service gets null for it.
                    szToolTip = tooltipService.CreateWatchBoxToolTip(onlineVarRef, onlineValue.VarRef, b ? szValue : null);
                }
                catch (System.Exception)
                {
                    // Ignore it for now.
                    szToolTip = String.Empty;
                }
            }

            return szToolTip;
        }

        /// <summary>
        /// Build a appropriate string for specified connection cell
        /// </summary>
        /// <param name="textCell">Reference to connection cell</param>
        /// <returns>A string containing the appropriate tooltip</returns>
        private string BuildToolTipForParameter(NWLUnselectableTextCell textCell)
        {
            // A missing cell or empty parameter text gives an empty tooltip.
            if (textCell == null || String.IsNullOrEmpty(textCell.Text))
            {
                return String.Empty;
            }

            string szToolTip = String.Empty;

            NWLNetworkCell nwlNetCell = textCell.TopLevelParent as NWLNetworkCell;

            // -1 means no owning box was found. The box id comes from the box cell's tag, or from
            // the pin group for cells inside a pin group.
            long lBoxId = -1;
            if (textCell.Parent is NWLBoxCell)
            {
                NWLBoxCell boxCell = textCell.Parent as NWLBoxCell;
                if (boxCell.Tag is long && nwlNetCell != null)
                {
                    lBoxId = NWLElementPosition.GetItemId((long)boxCell.Tag);
                }
            }
            else if (textCell.Parent is NWLPinGroupCell)
            {
                NWLPinGroupCell pinGroupCell = textCell.Parent as NWLPinGroupCell;
                lBoxId = pinGroupCell.PinGroup.IdBox;
            }

            if (lBoxId != -1)
            {
                INWLImplementationObject obj = GetImplementationObject(false);
                if (obj == null)
                {
                    // Without an implementation object the current tooltip is removed and an empty
                    // string is returned.
                    RemoveToolTip();
                    return szToolTip;
                }

                // Network cell numbers are 1-based while GetNetwork takes a 0-based index, so
                // network cell 3 reads network 2.
                IBoxTreeBox boxTreeBox = obj.GetNetwork(nwlNetCell.Number - 1).GetItemById(lBoxId) as IBoxTreeBox;

                if (boxTreeBox != null) // I think, this are only calling, so the field was a box
                {
                    ISignature2 signature = null;

                    Operator eop1 = Operator.None;
                    Operator eop2 = Operator.None;
                    Instance instree;
                    signature = Common.FindSignatureByBoxName(ProjectHandle, ObjectGuid, boxTreeBox.BoxType, out eop1, out eop2, out instree, false, false);

                    // If the first lookup fails for a Context box while the object is excluded
                    // from build, the signature is looked up again with the last flag set to true.
                    if (signature == null && Common.GetOperator(boxTreeBox.BoxType) == Operator.Context && IsExcludedFromBuild) // BoxTyp was context, maybe only one FBObject
                    {
                        signature = Common.FindSignatureByBoxName(ProjectHandle, ObjectGuid, boxTreeBox.BoxType, out eop1, out eop2, out instree, false, true);
                    }


                    string szInfo = string.Empty, szInitEx = string.Empty;
                    if (signature != null)
                    {
                        IVariable variable = null;
                        // The parameter is matched case-insensitively by its original name against
                        // the cell text, and the first match wins.
                        foreach (IVariable2 variable2 in APEnvironment.LanguageModelMgr.GetAllVariables(signature))
                        {
                            if (string.Equals(textCell.Text, variable2.OrgName, StringComparison.OrdinalIgnoreCase))
                            {
                                variable = variable2;
                                break;
                            }
                        }

                        if (variable != null)
                        {
                            IPreCompileContext pcc = GetPrecompileContext();
                            ItemInfo ifo = GetItemInfo(pcc, signature, variable);
                            if (ifo != null)
                                szInfo = ifo.Info;

                            szToolTip += szInfo;
                        }
                        // For function block calls, a non-empty instance-specific initial value
                        // for the parameter is appended on a new line.
                        if (eop1 == Operator.FBCall)
                        {
                            szInitEx = Common.GetInstanceInitialization(ObjectGuid, boxTreeBox.Instance.OperandExpr, textCell.Text);
                            if (!string.IsNullOrEmpty(szInitEx))
                            {
                                szToolTip += "\r\n" + Strings.InitialValueInstance + " : " + szInitEx;
                            }
                        }
                    }
                }
            }
            return szToolTip;
        }

        /// <summary>
        /// Build a appropriate string for specified connection cell
        /// </summary>
        /// <param name="pcc">Precompile context</param>
        /// <param name="signature">Signature to find variable</param>
        /// <param name="variable">Variable to get info from</param>
        /// <returns>Type information object</returns>
        private ItemInfo GetItemInfo(IPreCompileContext pcc, ISignature signature, IVariable variable)
        {
            var tooltipService = APEnvironment.CreateToolTipService();
            // Pairs the tooltip text with the variable's type. A null variable gives a null type.
            return new ItemInfo(tooltipService.CreateSymbolInfoToolTip(pcc, signature, variable).ToString(), variable?.Type);
        }
    }
}
