using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.PropertyObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    #region namespace PELTELOR.ElreVia.NWLEditor

    public class Adapter : IAdapter, IAdapterSafetyObjectType, IAdapterObjectUpdateEvents,
        IAdapterInputAssistant, IAdapterColors, IAdapterSafetyOperand, IAdapterAutodeclare,
        IAdapterUpdate, IAdapterExceptions, IAdapterDebugBehavior, IAdapterAppearance,
        IAdapterOnlineHelp, IAdapterStandardCommands, IAdapterEditBehavior, IAdapterClipboardFormat,
        IAdapterMonitoring, IAdapterVisibility, IAdapterSafetyChange, IAdapterEditorState,
        IAdapterCommands, IAdapterSTSnippets, IAdapterUpdateSpecificBehavior, IAdapterPaint,
        IAdapterVanguard, IAdapterLocalization
    {

        #region IAdapter Member

        private int _nProjectHandle;
        private Guid _guidObj;
        private NWLEditor _editor;
        private IEditor _pouEditor;
        private INWLImplementationObjectProvider _implObjProvider;
        private IMetaObject _localizedObject;
        private bool _bLocalizationActive;
        private INWLImplementationObject _neutralImplObj;
        NetworkEventHandler _nweh;
        IBP[] _breakPoints;
        private bool _bAllLibsLoaded;

        /// <summary>
        /// Must run before any other member, since the project handle, object guid and the change
        /// handler are all taken from the host editor here.
        /// </summary>
        public void Initialize(NWLEditor editor, object pouEditor, object implObjProvider)
        {
            _editor = editor;
            _pouEditor = (IEditor)pouEditor;
            _implObjProvider = (INWLImplementationObjectProvider)implObjProvider;
            _nProjectHandle = _pouEditor.ProjectHandle;
            _guidObj = _pouEditor.ObjectGuid;
            _nweh = new NetworkEventHandler( editor.OnObjectChanged);
        }

        /// <summary>
        /// Reads the object fresh from the object manager on each access; returns null when the
        /// object no longer exists in the project, so every caller must allow for null.
        /// </summary>
        private INWLImplementationObject ImplementationObject
        {
            get
            {
                if (APEnvironment.ObjectMgr.ExistsObject(_nProjectHandle, _guidObj))
                {
                    IObject obj = APEnvironment.ObjectMgr.GetObjectToRead(_nProjectHandle, _guidObj).Object;
                    System.Diagnostics.Debug.Assert(obj != null);
                    return _implObjProvider.GetNWLImplementationObject( obj );
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the implementation object from the localized object when localization is active,
        /// otherwise from the editor's read or modify copy; null when no meta object is available.
        /// </summary>
        public object GetImplementationObject(bool bToModify)
        {
            IMetaObject metaObject = null;
            if ( _bLocalizationActive )
            {
                // While localization is active the localized object is read only, so a request to
                // modify returns null instead of an editable object, and callers must handle that
                // null.
                if (bToModify)
                {
                    return null;
                }
                metaObject = _localizedObject;
            }
            else if ( bToModify )
            {
                metaObject = _pouEditor.GetObjectToModify();
            }
            else
            {
                metaObject = _pouEditor.GetObjectToRead();
            }
            // A null meta object yields null rather than an exception, so both read and modify
            // paths can return null.
            INWLImplementationObject nwl = metaObject != null ? _implObjProvider.GetNWLImplementationObject(metaObject.Object) : null ;
            if ( bToModify && nwl != null )
            {
                nwl.Changed -= _nweh;
                // Removing before adding keeps exactly one subscription of the change handler,
                // even when the modify copy is fetched many times; a plain += would stack
                // duplicates and fire OnObjectChanged once per fetch.
                nwl.Changed += _nweh;       //verhindert, dass das Event beim Aendern eines ToModify-Objects mehrfach registriert wird
            }
            return nwl;
        }

        public object CreateNWLImplementationObject()
        {
            return APEnvironment.CreateNWLImplementationObject();
        }

        /// <summary>
        /// Commits any text cell still in edit mode at the current selection, detaches the change
        /// handler from a modify copy and restores the selection; the bCommit argument is not used
        /// here.
        /// </summary>
        public void Save(bool bCommit)
        {
            IMetaObject metaObject = _pouEditor.GetObjectToRead();
            long nPosition = 0;
            int nLength = 0;
            
            bool bForceSelectionRefresh = false;
            _editor.GetSelection(out nPosition, out nLength);
            // Position 0 means no selection, so the loop that commits pending cell edits only runs
            // for a real selection.
            if (nPosition > 0)
            {
                long nItemId;
                short nPositionOffset;
                // The combined position packs an item id and an offset; only the item id is used
                // to find the cell being edited.
                PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(nPosition, out nItemId, out nPositionOffset);

                // GeneralActionsBeforeCommand may rebuild the cell collection and ask for another
                // pass through "again"; the foreach is left at once because the collection it
                // walks may have changed, and the scan restarts from the first cell.
                bool again = true;
                while (again)
                {
                    again = false;
                    foreach (GfxCell cell in _editor.GfxEdControl.Cells)
                    {
                        GfxCell cellFound = FindCell(nItemId, cell);
                        NWLTextCell textCell = cellFound as NWLTextCell;

                        // Only plain text cells that are in edit mode are committed here; embedded
                        // text snippet cells are excluded from this step.
                        if (textCell != null && textCell.IsInEditMode && !(cellFound is NWLSTSnippetCell))
                        {
                            // The selection is restored afterwards only when the control had focus
                            // or a range was selected, so committing an edit does not move a
                            // visible selection.
                            if (_editor.GfxEdControl.Focused || nLength > 0)
                            {
                                bForceSelectionRefresh = true;
                            }

                            _editor.GeneralActionsBeforeCommand(out again, true);
                            if (again)
                            {
                                break;
                            }
                        }
                    }
                }

            }

            // Unsubscription happens only for a modify copy; for a read copy the handler stays
            // attached.
            if (metaObject != null && metaObject.IsToModify)
            {
                ImplementationObject.Changed -= _editor.OnObjectChanged;
            }

            // Selecting again after the edits are committed puts the caret back at the position
            // read before the commit, since the commit can change the cells.
            if (bForceSelectionRefresh)
            {
                _editor.Select(nPosition, nLength, true);
            }
        }
        #endregion

        #region IAdapterExtendedSafetyObjectType Member

        public bool IsSafetyBasicPOUObject
        {
            get
            {
                return false;
            }
        }

        public bool IsSafetyExtendedPOUObject
        {
            get
            {
                return false;
            }
        }

        public bool IsSafetyExternalPOUObject
        {
            get
            {
                return false;
            }
        }

    #endregion

        #region IAdapterObjectUpdateEvents Member

        public void AttachObjectUpdateEvents()
        {
            APEnvironment.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);
            APEnvironment.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);
            APEnvironment.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
            APEnvironment.ObjectMgr.ObjectMoved += new ObjectMovedEventHandler(OnObjectMoved);
        }

        /// <summary>
        /// Handlers are removed with new delegates of the same target method, which matches the
        /// ones added in AttachObjectUpdateEvents because delegate equality compares target and
        /// method.
        /// </summary>
        public void DetachObjectUpdateEvents()
        {
            APEnvironment.ObjectMgr.ObjectModified -= new ObjectModifiedEventHandler(OnObjectModified);
            APEnvironment.ObjectMgr.ObjectRemoved -= new ObjectRemovedEventHandler(OnObjectRemoved);
            APEnvironment.ObjectMgr.ObjectAdded -= new ObjectEventHandler(OnObjectAdded);
            APEnvironment.ObjectMgr.ObjectMoved -= new ObjectMovedEventHandler(OnObjectMoved);
        }

        private void OnObjectMoved(object sender, ObjectMovedEventArgs e)
        {
            _editor.InvalidateSymbols();
        }

        private void OnObjectAdded(object sender, ObjectEventArgs e)
        {
            _editor.InvalidateSymbols();
            _editor.InvalidateToolBoxItems();
        }

        /// <summary>
        /// Removing the edited object itself does not refresh symbols or toolbox items, since this
        /// editor is about to lose its object.
        /// </summary>
        private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            if (e.MetaObject.ObjectGuid != _editor.ObjectGuid)
            {
                _editor.InvalidateSymbols();
                _editor.InvalidateToolBoxItems();
            }
        }

        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            _editor.InvalidateSymbols();
        }

        #endregion

        #region IAdapterInputAssistant Member

        public IFBDImplementationKeywordsInputAssistantCategory InputAssistantKeywordsCategory
        {
            get { return APEnvironment.CreateFBDImplementationKeywordsInputAssistantCategory();	}
        }

        public IConversionOperatorsInputAssistantCategory InputAssistantConversionOperatorsCategory
        {
            get { return APEnvironment.CreateConversionOperatorsInputAssistantCategory(); }
        }

        public bool InputAssistantEnableWithNamespace
        {
            get { return true; }
        }

        public bool InputAssistantAddPOUsCategory
        {
            get { return true; }
        }

        /// <summary>
        /// POU kinds offered by the function block category of the box input assistant, the same
        /// kinds as the EN/ENO box command offers.
        /// </summary>
        public Operator[] InputAssistantTypes
        {
            get { return new Operator[] { Operator.FunctionBlock, Operator.ProgInstance }; }
        }

        public bool InputAssistantShowAddressColumn { get { return true; } }

        public bool InputAssistantSeparateLocalAndGlobalVars
        {
            get { return false; }
        }

        public AcceptSignatureEventHandler InputAssistantCallbackSignatureOnlyLocal
        {
            get { return null; }
        }

        public AcceptVariableEventHandler InputAssistantCallbackVariableOnlyLocal
        {
            get { return null; }
        }

        public AcceptSignatureEventHandler InputAssistantCallbackSignatureOnlyGlobal
        {
            get { return null; }
        }

        public bool InputAssistantUseKeywordsInVariables
        {
            get { return true; }
        }

        #endregion

        #region IAdapterColors Member

        public Color ColorAdded
        {
            get { return Color.Green; }
        }

        public Color ColorChanged
        {
            get { return Color.Red; }
        }

        public Color ColorDeleted
        {
            get { return Color.Blue; }
        }

        public Color ColorInserted
        {
            get { return System.Drawing.Color.Green; }
        }

        #endregion

        #region IOperandManipulation Member

        public void SetOperandEmptyPin(IOperand iop, bool value)
        {

        }

        public void SetOperandEmptyPinIfParentIsBox(IOperand iop, bool value, INetwork inw)
        {

        }

        #endregion

        #region IAdapterSafetyOperand Member

        public void SetItemSafe(INWLItem item, bool bSafe)
        {
            if ( item is ISafetyNWLItem )
            {
                (item as ISafetyNWLItem).Safe = bSafe;
            }
        }

        public bool GetItemSafe(INWLItem item)
        {
            if ( item is ISafetyNWLItem )
            {
                return (item as ISafetyNWLItem).Safe;
            }
            return false;
        }

        #endregion

        #region IAdapterAutoDeclare Member

        public IAutoDeclareService CreateAutoDeclareService()
        {
            return APEnvironment.CreateAutoDeclareService();
        }

        public string InvokeAutoDeclare(IAutoDeclareService service, string stContent, bool bInvokedByCommand, string stPreselectedType, string stExpression)
        {
            System.Diagnostics.Debug.Assert(service != null);
            service.Invoke(_nProjectHandle, _guidObj, stExpression, bInvokedByCommand, stPreselectedType);
            return string.Empty;
        }
        #endregion


        #region IAdapterImplementationObject Member

        public void SaveObjectCopy(INWLImplementationObject implObj)
        {

        }

        #endregion

        #region IAdapterImplementationObjectEx Member

        public void TriggerUpdate(INWLImplementationObject implObj)
        {

        }

        public void AppendNetworkWithoutUpdate(INWLImplementationObject implObj, INetwork inw)
        {
            implObj.AppendNetwork(inw);
        }

        public void InsertNetworkWithoutUpdate(INWLImplementationObject implObj, int nIndex, INetwork inw)
        {
            implObj.InsertNetwork(nIndex, inw);
        }

        public void RemoveNetworkWithoutUpdate(INWLImplementationObject implObj, int nIndex)
        {
            implObj.RemoveNetwork(nIndex);
        }

        #endregion

        #region IAdapterImplementationObjectExI Member

        public void InvalidateFBD(INetworkWithIL inwil)
        {
            inwil.FBDValid = false;
        }

        public void InvalidateIL(INetworkWithIL inwil)
        {
            inwil.ILValid = false;
        }

        public void SaveItself(bool bCommit)
        {
            _pouEditor.Save(bCommit);
        }
        #endregion

        #region IAdapterImplementationObjectExII Member

        public bool PresentationConsistencyCheck(INWLImplementationObject implObj)
        {
            return true;
        }

        #endregion

        #region IAdapterExceptions Member

        public Exception EditorNotInitializedException()
        {
            return new InvalidOperationException("This instance has not been initialized yet.");
        }

        #endregion

        #region IAdapterEditorBase Member

        /// <summary>
        /// Chooses the small icon by the default view mode first and then by the owner object kind;
        /// an unknown view mode always yields the generic icon.
        /// </summary>
        public Icon EditorIcon
        {
            get
            {
                IMetaObject meta = _pouEditor.GetObjectToRead();
                if ( meta != null )
                {
                    INWLImplementationObject nwl = _implObjProvider.GetNWLImplementationObject(meta.Object);
                    // Only the "Fbd" case falls through to the method, transition and property
                    // checks below; "Ld" and "Il" return inside their case.
                    switch (nwl.DefaultViewMode)
                    {
                        case "Fbd":
                            if (meta.Object is IActionObject)
                            {
                                return Icons.NWLActionSmall;
                            }
                            break;

                        case "Ld":
                            if (meta.Object is IActionObject)
                            {
                                return Icons.LDActionSmall;
                            }
                            if (meta.Object is IPOUMethodObject)
                            {
                                return Icons.LDMethodSmall;
                            }
                            if (meta.Object is ITransitionObject)
                            {
                                return Icons.LDTransitionSmall;
                            }
                            if ( meta.Object is IPropertyAccessorObject )
                            {
                                return Icons.LDPropertySmall;
                            }
                            return Icons.LDSmall;

                        case "Il":
                            if (meta.Object is IActionObject)
                            {
                                return Icons.ILActionSmall;
                            }
                            if (meta.Object is IPOUMethodObject)
                            {
                                return Icons.ILMethodSmall;
                            }
                            if (meta.Object is ITransitionObject)
                            {
                                return Icons.ILTransitionSmall;
                            }
                            if ( meta.Object is IPropertyAccessorObject )
                            {
                                return Icons.ILPropertySmall;
                            }
                            return Icons.ILSmall;

                        default:
                            return Icons.NWLSmall;
                    }
                    if (meta.Object is IPOUMethodObject)
                    {
                        return Icons.NWLMethodSmall;
                    }
                    if (meta.Object is ITransitionObject)
                    {
                        return Icons.NWLTransitionSmall;
                    }
                    if (meta.Object is IPropertyAccessorObject)
                    {
                        return Icons.NWLPropertySmall;
                    }
                }
                return Icons.NWLSmall;
            }
        }

        #endregion

        #region IAdapterOnlineHelp Member

        /// <summary>
        /// Any exception while reading the content string returns null instead of a keyword.
        /// </summary>
        public string GetOnlineHelpKeyword()
        {
            long nPosition;
            int nLength;

            _editor.GetSelection(out nPosition, out nLength);
            try
            {
                IMetaObject meta = _editor.GetObjectToRead();
                // The position and length are passed by reference, so GetContentString may change
                // them.
                return meta != null ? meta.Object.GetContentString(ref nPosition, ref nLength, true) : null ;
            }
            catch
            {
                return null;
            }
        }

        public string GetOnlineHelpUrl()
        {
            return null;
        }

        #endregion

        #region IAdapterStandardCommands Member

        /// <summary>
        /// Decides whether the clipboard content can be pasted at the current selection; with no
        /// network selected only whole networks or network lists are accepted.
        /// </summary>
        public bool CanPaste(NWLCurrentSelection curSel)
        {
            if (curSel.CurrentNetwork != null)
            {
                // A demux target always accepts a paste, whatever the clipboard holds.
                if (curSel.WorkObject is IBoxTreeDemux)
                {
                    return true;
                }
                if (curSel.WorkObject is IBoxTreeBox)
                {
                    if (curSel.TypeOfFocusedElement == 158329674399744L
                        || curSel.TypeOfFocusedElement == 140737488355328L)
                    {
                        return false;
                    }
                }
                if (curSel.WorkObject is IBoxTreeTerminator)
                {
                    return false;
                }
                // True when the focus is on an operand position; such a position accepts plain
                // clipboard text and nothing else.
                bool bOperandPos = (curSel.WorkObject == null &&
                        (curSel.TypeOfFocusedElement == 35184372088832L
                        || curSel.TypeOfFocusedElement == 17592186044416L))
                    || (curSel.TypeOfFocusedElement == 123145302310912L)
                    || (curSel.WorkObject is IOperand
                        && curSel.TypeOfFocusedElement == 0L);

                if ( Clipboard.ContainsText() && bOperandPos )
                {
                    return true;
                }

                // An operand position without text, and the two focus kinds rejected above for
                // boxes, never take a structured clipboard format.
                if ( bOperandPos
                    || curSel.TypeOfFocusedElement == 140737488355328L
                    || curSel.TypeOfFocusedElement == 158329674399744L )
                {
                    return false;
                }
                if (_editor.View == NWLDisplayMode.FBD)
                {
                    if (    Common.IsFormatInClipboard( ClipboardTree )
                        ||  Common.IsFormatInClipboard( ClipboardNetworkList )
                        ||  Common.IsFormatInClipboard( ClipboardNetwork )
                        ||  Common.IsFormatInClipboard( ClipboardTreeInLine )
                        ||  Common.IsFormatInClipboard( ClipboardOperand ) )
                    {
                        return true;
                    }
                }
                if (_editor.View == NWLDisplayMode.LD)
                {
                    if (    Common.IsFormatInClipboard( ClipboardTree )
                        ||  Common.IsFormatInClipboard( ClipboardNetworkList )
                        ||  Common.IsFormatInClipboard( ClipboardNetwork )
                        ||  Common.IsFormatInClipboard( ClipboardTreeInLine )
                        ||  Common.IsFormatInClipboard( ClipboardOperand ) )
                    {
                        return true;
                    }
                }
                // The instruction list view accepts networks and its own statement format, but not
                // trees or operands.
                if (_editor.View == NWLDisplayMode.IL)
                {
                    if( Common.IsFormatInClipboard( ClipboardNetworkList )
                            ||  Common.IsFormatInClipboard( ClipboardNetwork )
                            ||  Common.IsFormatInClipboard( "NWL_ILStatements" ) )
                    {
                        return true;
                    }
                }
            }
            else
            {
                if( Common.IsFormatInClipboard( ClipboardNetworkList ) )
                {
                    return true;
                }
                if( Common.IsFormatInClipboard( ClipboardNetwork ) )
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IAdapterEditBehavior Member
        /// <summary>
        /// Returns the main input index of boxes that provide one, otherwise 0.
        /// </summary>
        public int MainInput(IBoxTreeBox ibtb)
        {
            if (ibtb is IBoxTreeBox7 && ((IBoxTreeBox7)ibtb).MainInputIndex != null)
            {
                return ((IBoxTreeBox7) ibtb).MainInputIndex.Value;
            }
            return 0;
        }

        /// <summary>
        /// Only box types starting with "SF_" and longer than three characters are counted; the
        /// result is the number of leading input and output pairs, capped at 2, that are both set.
        /// Example: three outputs and inputs with the second input null give 1.
        /// </summary>
        public int SmartDelete(IBoxTreeBox ibtb)
        {
            if ( ibtb.BoxType.Length > 3 
                    && ibtb.BoxType.Substring( 0, 3 ) == "SF_" )
            {
                IBoxTree[] inputs = ibtb.InputItemList;
                IOperand[] outputs = ibtb.Outputs.List;

                int nCount = 0;
                for (int i = 0; (i < outputs.Length) && (i < 2) && ( i < ibtb.InputItemList.Length ); i++)
                {
                    if ( outputs[i] == null 
                            || inputs[i] == null ) break;
                    nCount++;
                }
                return nCount;
            }
            return 0;
        }

        public void AppendOrSetTree(NWLCurrentSelection curSel, IBoxTree ibt)
        {
            // A network that already holds items gets the tree in a new network inserted after it
            // through an undoable action; an empty network takes the tree directly.
            if (curSel.CurrentNetwork.NetworkItemCount > 0)    // dann muss Tree auf neues Network gesetzt werden
            {
                INetwork inw = APEnvironment.CreateNetwork();
                inw.AppendTree(ibt);
                _editor.PerformAction(new InsertNetworkAction(_editor, curSel.IndexCurrentNetwork + 1, inw));
            }
            else
                curSel.CurrentNetwork.AppendTree(ibt);
        }

        /// <summary>
        /// Inserting first and then removing the item one place further on swaps the tree in at the
        /// same index; reversing the order would remove the wrong item. The nIndex argument is not
        /// used.
        /// </summary>
        public void ReplaceOrSetTree(NWLCurrentSelection curSel, int nIndex, IBoxTree ibt)
        {
            curSel.CurrentNetwork.InsertTree(curSel.IndexNetworkItem, ibt);
            curSel.CurrentNetwork.RemoveNetworkItem(curSel.IndexNetworkItem + 1);
        }

        public IBoxTreeVisitor CreateTreeModificationProcessor(IModification2 modification,
            IBoxTree ibtToSkip)
        {
            return null;
        }

        public IBoxTreeVisitor CreateSafetySetter(ISignature signature, IPreCompileContext precom,
            INetwork inw, int i)
        {
            return new BoxTreeSafetySetter(signature, precom, inw, i);
        }

        public void AcceptModificationProcessor(IBoxTree ibt, IBoxTreeVisitor processor)
        {
        }

        public void InsertExecuteBox()
        {
        }

        /// <summary>
        /// Groups all repairs into one undo step and suspends drawing; the finally block always
        /// ends both, even when a repair throws.
        /// </summary>
        public void RepairImplementation()
        {
            INWLImplementationObject implObj = ImplementationObject;
            // ImplementationObject can be null when the object no longer exists, and then the loop
            // throws; the finally block still balances the update and undo calls.
            try
            {
                _editor.UndoManager?.BeginCompoundAction(String.Empty);

                _editor.GfxEdControl.BeginUpdate();

                for (int i = 0; i < implObj.NetworkList.Length; i++)
                {
                    INetwork inw = implObj.GetNetwork( i );

                    BoxTreeRepairer boxTreeRepairer = new BoxTreeRepairer(_editor, i);
                }
            }
            finally
            {
                _editor.GfxEdControl.EndUpdate();

                _editor.UndoManager?.EndCompoundAction();
            }
        }

        #endregion

        #region IAdapterClipboardFormat Member

        public string ClipboardNetworkList
        {
            get { return "NWL_NetworkList"; }
        }

        public string ClipboardNetwork
        {
            get { return "NWL_Network"; }
        }

        public string ClipboardTree
        {
            get { return "NWL_Tree"; }
        }

        public string ClipboardTreeInLine
        {
            get { return "NWL_TreeInline"; }
        }

        public string ClipboardOperand
        {
            get { return "NWL_Operand"; }
        }

        #endregion

        /// <summary>
        /// An empty application guid stands for offline.
        /// </summary>
        public bool InOnlineMode(OnlineState onlineState)
        {
            return onlineState.OnlineApplication != Guid.Empty;
        }

        #region IAdapterMonitoring Member

        public void GoingOnline()
        {
        }

        public void GoingOffline()
        {
        }

        public void StopMonitoring()
        {
        }

        public void ClearTablesAndUnregister(GfxEdControl gfxEdControl)
        {
        }

        public void ReconnectMonitoringEvent(bool bDisconnectOnly)
        {
        }

        /// <summary>
        /// Turns a monitored value into its display text; conversion errors show "???" and put the
        /// exception message in the cell's hint text.
        /// </summary>
        public string MonitorValueToDisplay(IOnlineVarRef onlineVarRef, GfxCell cellMonitoring, IConverterToIEC converter,
            ulong ulCurrentCycle, ref bool bMonitoredValueShorten)
        {
            NWLMonitoringTextCell nwlCell = cellMonitoring as NWLMonitoringTextCell;
            if (onlineVarRef.State == VarRefState.Ok)
            {
                string stDisplayText;
                // Set before the conversion so the converter may shorten the value; on failure it
                // is reset to false.
                bMonitoredValueShorten = true;
                try
                {
                    stDisplayText = Common.GetTextDisplay(onlineVarRef.Value, onlineVarRef.Expression.Type, nwlCell.Online, converter, ref bMonitoredValueShorten);
                    nwlCell.HintText = string.Empty;
                }
                catch (Exception ex)
                {
                    bMonitoredValueShorten = false;
                    stDisplayText = "???";
                    nwlCell.HintText = ex.Message;
                }

                return stDisplayText;
            }
            else
            {
                // Extra-Behandlung für EN/ENO-Kontakt, da keine Variable relatedContact == null bedeutet: kein Monitoring
                // vorgesehen, nicht zwingend Fehler 
                return nwlCell.RelatedContact != null ? "" : "???";
            }
        }
        
        #endregion

        #region breakpoint & execution stuff

        public void AttachBreakpointManagerEvents()
        {
            APEnvironment.BPMgr.BreakpointSet += OnBreakpointSet;
            APEnvironment.BPMgr.BreakpointCleared += OnBreakpointCleared;
            APEnvironment.BPMgr.BreakpointChanged += OnBreakpointChanged;
            APEnvironment.BPMgr.CurrentStatementChanged += OnCurrentStatementChanged;
        }

        public void DetachBreakpointManagerEvents()
        {
            APEnvironment.BPMgr.BreakpointSet -= OnBreakpointSet;
            APEnvironment.BPMgr.BreakpointCleared -= OnBreakpointCleared;
            APEnvironment.BPMgr.BreakpointChanged -= OnBreakpointChanged;
            APEnvironment.BPMgr.CurrentStatementChanged -= OnCurrentStatementChanged;
        }

        private void OnBreakpointSet(object sender, BPEventArgs e)
        {
            ChangeBreakPoint(e.Breakpoint, true);
        }

        private void OnBreakpointCleared(object sender, BPEventArgs e)
        {
            ChangeBreakPoint(e.Breakpoint, false);
        }

        private void OnBreakpointChanged(object sender, BPEventArgs e)
        {
            ChangeBreakPoint(e.Breakpoint, true);
        }

        /// <summary>
        /// Shows the execution position only when the debugger's current statement lies in this
        /// project, this object and the instance path of this editor; in any other case every
        /// marker is cleared through the -1, -1 pair.
        /// </summary>
        private void OnCurrentStatementChanged(object sender, EventArgs e)
        {
            int nProject;
            Guid guidObject;
            long nPosition;
            int nLength;
            string stInstancePath;
            string stInstancePathLocal;
            int topLevelSrcFileNode;

            if( APEnvironment.BPMgr.GetCurrentStatement( _editor.OnlineState.OnlineApplication,
                out nProject, out guidObject, out nPosition, out nLength, out stInstancePath, out stInstancePathLocal, out topLevelSrcFileNode ) )
            {
                if( nProject == _nProjectHandle && guidObject == _guidObj && stInstancePath == _editor.OnlineState.InstancePath )
                {
                    long nItemId;
                    short nPositionOffset;
                    PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(nPosition, out nItemId, out nPositionOffset);
                    ChangeExecutionPosition(nItemId, nPositionOffset);

                    return;
                }
            }
            ChangeExecutionPosition(-1, -1);
        }

        /// <summary>
        /// Breakpoints are only drawn while online. The search compares item ids, and the first
        /// network whose own id matches ends the whole search, while a match on an inner cell only
        /// ends the search in that network.
        /// </summary>
        private void ChangeBreakPoint(IBP breakpoint, bool bValue)
        {
            if (_editor.OnlineState.OnlineApplication == Guid.Empty)
            {
                return;
            }

            if (breakpoint.ObjectGuid == _guidObj)
            {
                long nItemId;
                short nPositionOffset;
                PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(breakpoint.Position, out nItemId, out nPositionOffset);
                // GetItemId strips the position type part, so ids from the debugger and from cell
                // tags are compared on the same basis.
                nItemId = NWLElementPosition.GetItemId(nItemId);
                foreach (GfxCell cell in _editor.GfxEdControl.Cells)
                {
                    NWLNetworkCell networkCell = cell as NWLNetworkCell;
                    if (networkCell != null && !networkCell.OutCommented && networkCell.Tag is long)
                    {
                        long l = NWLElementPosition.GetItemId((long)networkCell.Tag);
                        if (l == nItemId)
                        {
                            ProcessNetworkBreakpoint(breakpoint, bValue, networkCell, l);
                            networkCell.Invalidate();
                            return;
                        }
                        foreach (GfxCell innerCell in cell.Cells)
                        {
                            if (innerCell.Tag is long)
                            {
                                long l1 = NWLElementPosition.GetItemId((long)innerCell.Tag);
                                if (l1 == nItemId)
                                {
                                    ProcessNetworkBreakpoint(breakpoint, bValue, networkCell, l1);
                                    networkCell.Invalidate();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// idPosition -1 together with offset -1 is a reserved pair that clears every execution
        /// marker; any other pair marks the first network containing that id and clears the others.
        /// </summary>
        void ChangeExecutionPosition(long idPosition, short nPositionOffset)
        {
            if (_editor.GfxEdControl == null)
                return;

            if( idPosition == -1 && nPositionOffset == -1 )
            {
                // clear all CurrentExecutionPositions
                foreach( GfxCell cell in _editor.GfxEdControl.Cells )
                {
                    NWLNetworkCell networkCell = cell as NWLNetworkCell;
                    if( networkCell != null )
                    {
                        if( networkCell.HasCurrentExecutionPosition )
                        {
                            networkCell.HasCurrentExecutionPosition = false;
                        }
                    }
                }
                return;
            }

            NWLNetworkCell nwlNetworkCell = null;
            GfxCell nwlSubCell = null;

            idPosition = NWLElementPosition.GetItemId( idPosition );

            foreach (GfxCell cell in _editor.GfxEdControl.Cells)
            {
                if (cell is NWLNetworkCell)
                {
                    bool hasCurrentExecutionPosition = false;
                    // Once a match is found, all later networks are only cleared, so at most one
                    // network carries the marker.
                    if( nwlNetworkCell != null || nwlSubCell != null )
                    {
                        // es wurde bereits ein passendes Objekt gefunden, um aktuelle Stelle wurde bereits gesetzt, nur noch alle anderen invalidiern)
                        ((NWLNetworkCell) cell).HasCurrentExecutionPosition = false;
                        continue;
                    }
                
                    // find the cell with this position (cell is network cell), set networkCell and innerCell
                    if( cell.Tag is long && NWLElementPosition.GetItemId ((long) cell.Tag) == idPosition )
                    {
                        nwlNetworkCell = (NWLNetworkCell) cell;
                        hasCurrentExecutionPosition = true;
                    }
                    else
                    {
                        foreach (GfxCell innerCell in cell.Cells)
                        {
                            if (innerCell != null
                                && innerCell.Tag is long
                                && NWLElementPosition.GetItemId((long) innerCell.Tag) == idPosition)
                            {
                                hasCurrentExecutionPosition = true;
                                nwlNetworkCell = (NWLNetworkCell) cell;
                                nwlSubCell = innerCell;
                                break;
                            }
                        }
                    }

                    ((NWLNetworkCell)cell).HasCurrentExecutionPosition = hasCurrentExecutionPosition;

                }
            }

            if (nwlNetworkCell != null)
            {
                // innerhalb der Rung das Rechteck der Zelle bestimmen
                // find the correct network  
                INetwork3 networkCorrected = null;
                INWLItem inwlitem = null;
                foreach (INetwork3 inw in ImplementationObject.NetworkList)
                {
                    if( nwlSubCell == null )
                    {
                        if (inw.Id == idPosition)
                        {
                            networkCorrected = inw;
                            break;
                        }
                    }
                    else
                    {
                        inwlitem = inw.GetItemById(idPosition);
                        if (inwlitem != null)
                        {
                            networkCorrected = inw;
                            break;
                        }
                    }
                }
                if (networkCorrected != null)
                {
                    Rectangle rect;

                    if (inwlitem == null)
                    {
                        rect = GetRectangleInNetworkByCodeOffset(networkCorrected, nwlNetworkCell,
                            nPositionOffset);
                    }
                    else
                    {

                        rect = GetRectangleInNetwork(networkCorrected, nwlNetworkCell, inwlitem, nPositionOffset);
                    }
                    // Shrinking the rectangle by one pixel on each side keeps the marker inside
                    // the cell borders.
                    rect.Inflate(-1, -1);
                    nwlNetworkCell.CurrentExecutionRectangle = rect;
                }
            }

            // Snippets opened by the user stay expanded. A snippet toggled by the user but no
            // longer expanded is toggled back; otherwise a snippet is expanded when the execution
            // position touches it and collapsed when it does not.
            foreach (NWLSTSnippetCell cell in Common.CollectCells<NWLSTSnippetCell>(_editor.GfxEdControl.Cells))
            {
                if (!cell.ToggledByUser || cell.SnippetControlState != STSnippetControlState.Expanded)
                {
                    if (cell.ToggledByUser && cell.SnippetControlState != STSnippetControlState.Expanded)
                    {
                        cell.ToggleSnippetControl();
                    }
                    else if (Common.IsCellAffectedByPosition(cell, idPosition))
                    {
                        if (cell.SnippetControlState == STSnippetControlState.Collapsed)
                        {
                            cell.ToggleSnippetControl();
                        }
                    }
                    else if (cell.SnippetControlState == STSnippetControlState.Expanded)
                    {
                        cell.ToggleSnippetControl();
                    }
                }
            }
        }

        void OnApplicationStateChanged(object sender, OnlineEventArgs e)
        {
            IOnlineApplication iOnlineApplication = APEnvironment.OnlineMgr.GetApplication(e.GuidObject);
            if (iOnlineApplication == null)
                return;

            // Reset is checked as a flag, so any state that includes Reset clears the execution
            // marker; Stop is compared as the exact value.
            if( (iOnlineApplication.ApplicationState & ApplicationState.Reset) == ApplicationState.Reset )
            {
                ChangeExecutionPosition(-1, -1);
            }

            if( iOnlineApplication.ApplicationState == ApplicationState.Stop )
            {
                _editor.InvalidateEditorContent(false);
            }
        }

        public void AttachOnlineManagerEvents()
        {
            APEnvironment.OnlineMgr.ApplicationStateChanged += OnApplicationStateChanged;
        }

        public void DetachOnlineManagerEvents()
        {
            APEnvironment.OnlineMgr.ApplicationStateChanged -= OnApplicationStateChanged;
        }

        /// <summary>
        /// Builds the rectangle of all cells whose ids belong to the code offset, then widens it by
        /// fixed pixel margins for text rows, monitoring text, boxes, IL operators and output
        /// connections.
        /// </summary>
        private Rectangle GetRectangleInNetwork(INetwork3 inw, NWLNetworkCell cellNetwork, INWLItem inwlitem, short nPositionOffset)
        {
            Rectangle rect = new Rectangle( 0, 0, 0, 0 );
            if (cellNetwork != null)
            {
                // with configurations we may have to add the name of the action because the debugger provides it
                string stActionName = "";
                INWLImplementationObject obj = ImplementationObject;
                if (typeof(IActionObject).IsAssignableFrom(obj.OwnerObject.GetType()))
                    stActionName = obj.OwnerObject.MetaObject.Name;

                string stTitle = inw.Title;
                // The title is set to "@@@" plus the action name only for the id lookup and is put
                // back right after; an exception in GetIdSetByCodeOffset would leave the temporary
                // title in place.
                inw.Title= "@@@" + stActionName;
                long[] aIds = inw.GetIdSetByCodeOffset(inwlitem, nPositionOffset);
                inw.Title = stTitle;
                foreach (GfxCell cell in cellNetwork.Cells)
                {
                    if (cell.Tag != null && cell.Tag is long && (NWLElementPosition.GetPositionType ((long) cell.Tag) != NWLElementPosition.Comment))
                    {
                        if (cell is NWLILTextCell || !(cell is NWLTextCell) || !((NWLTextCell) cell).IsILLine)
                        {
                            long idPosition = NWLElementPosition.GetItemId((long) cell.Tag);
                            long posType= NWLElementPosition.GetPositionType((long) cell.Tag);
                            for (int i = 0; i < aIds.Length; i++)
                            {
                                if( idPosition == aIds[i] )
                                {
                                    // An empty rectangle means no cell has matched yet, so the
                                    // first match is taken as it is and later ones are merged as a
                                    // bounding box. Example: (10,10,20,5) merged with (5,12,10,10)
                                    // gives (5,10,25,12).
                                    if( rect.IsEmpty )
                                    {
                                        rect = cell.Bounds;
                                    }
                                    else
                                    {
                                        int left = Math.Min( rect.Left, cell.Bounds.Left );
                                        int right = Math.Max( rect.Right, cell.Bounds.Right );
                                        int top = Math.Min( rect.Top, cell.Bounds.Top );
                                        int bottom = Math.Max( rect.Bottom, cell.Bounds.Bottom );

                                        rect.X = left;
                                        rect.Y = top;
                                        rect.Width = right - left;
                                        rect.Height = bottom - top;
                                    }
                                    if (cell is GfxContainerCell )
                                    {
                                        bool bAllTop = false;
                                        bool bAllBottom = false;
                                        bool bMonRight = false;                                        
                                        foreach (GfxCell c in cell.Cells)
                                        {
                                            if (c is NWLTextCell)
                                            {
                                                // The flags let each margin be added once per
                                                // container, however many text cells it holds: 1
                                                // pixel on top, 3 at the bottom, 5 on the right for
                                                // monitoring text.
                                                if ( cell.Bounds.Top == rect.Top && !bAllTop )
                                                {
                                                    rect.Y -= 1;
                                                    rect.Height += 1;
                                                    bAllTop = true;
                                                }
                                            }
                                            if (c is NWLTextCell)
                                            {
                                                if (cell.Bounds.Bottom == rect.Bottom && !bAllBottom )
                                                {
                                                    rect.Height += 3;
                                                    bAllBottom = true;
                                                }
                                            }
                                            if (c is NWLMonitoringTextCell)
                                            {
                                                if (cell.Bounds.Right == rect.Right && !bMonRight )
                                                {
                                                    rect.Width += 5;
                                                    bMonRight = true;
                                                }

                                            }
                                        }
                                    }

                                    // Boxes get 5 pixels more on top and 7 at the bottom; a box
                                    // that fills the rectangle on both sides also widens by 7 on
                                    // each side.
                                    if (cell is NWLBoxCell)
                                    {
                                        if (cell.Bounds.Top == rect.Top)
                                        {
                                            rect.Y -= 5;
                                            rect.Height += 5;
                                        }
                                        if (cell.Bounds.Bottom == rect.Bottom)
                                        {
                                            rect.Height += 7;
                                        }
                                        if (cell.Bounds.Right == rect.Right)
                                        {
                                            if (cell.Bounds.Left == rect.Left)
                                            { rect.Inflate(7, 0); }
                                        }
                                    }
                                    if (cell is NWLILTextCell)
                                    {
                                        NWLILTextCell operatorCell = ILHelper.GetOperatorCell( inw as INetworkWithIL,
                                            cell as NWLILTextCell );
                                        if ( operatorCell != null )
                                        {
                                            int left = Math.Min(rect.Left, operatorCell.Bounds.Left);
                                            int right = Math.Max(rect.Right, operatorCell.Bounds.Right);
                                            int top = Math.Min(rect.Top, operatorCell.Bounds.Top);
                                            int bottom = Math.Max(rect.Bottom, operatorCell.Bounds.Bottom);

                                            rect.X = left;
                                            rect.Y = top;
                                            rect.Width = right - left;
                                            rect.Height = bottom - top;
                                        }
                                    }
                                    // An output connection is marked with a fixed 18 by 18 square,
                                    // moved up 9 pixels so it sits centered on the connection
                                    // line.
                                    if (cell is NWLConnectionCell && posType== NWLElementPosition.OperandOut)
                                    {
                                        rect.Location = new Point(rect.X, rect.Y - 9);
                                        rect.Size = new Size(18, 18);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return rect;
        }


        /// <summary>
        /// Same as GetRectangleInNetwork, but ids come from the network code offset alone, and
        /// output connections are not given a fixed square.
        /// </summary>
        private Rectangle GetRectangleInNetworkByCodeOffset(INetwork inw,
            NWLNetworkCell cellNetwork, short nPositionOffset)
        {
            Rectangle rect = new Rectangle(0, 0, 0, 0);
            if (cellNetwork != null)
            {
                // with configurations we may have to add the name of the action because the debugger provides it
                string stActionName = "";
                INWLImplementationObject obj = ImplementationObject;
                if (typeof(IActionObject).IsAssignableFrom(obj.OwnerObject.GetType()))
                    stActionName = obj.OwnerObject.MetaObject.Name;

                string stTitle = inw.Title;
                inw.Title = "@@@" + stActionName;
                long[] aIds = inw.GetIdSetByCodeOffset(nPositionOffset);
                inw.Title = stTitle;
                foreach (GfxCell cell in cellNetwork.Cells)
                {
                    if (cell.Tag != null && cell.Tag is long)
                    {
                        if (cell is NWLILTextCell || !(cell is NWLTextCell) || !((NWLTextCell)cell).IsILLine)
                        {
                            if (NWLElementPosition.GetPositionType((long)cell.Tag) != NWLElementPosition.Comment)
                            {
                                long idPosition = NWLElementPosition.GetItemId((long)cell.Tag);
                                for (int i = 0; i < aIds.Length; i++)
                                {
                                    if (idPosition == aIds[i])
                                    {
                                        if (rect.IsEmpty)
                                        {
                                            rect = cell.Bounds;
                                        }
                                        else
                                        {
                                            int left = Math.Min(rect.Left, cell.Bounds.Left);
                                            int right = Math.Max(rect.Right, cell.Bounds.Right);
                                            int top = Math.Min(rect.Top, cell.Bounds.Top);
                                            int bottom = Math.Max(rect.Bottom, cell.Bounds.Bottom);

                                            rect.X = left;
                                            rect.Y = top;
                                            rect.Width = right - left;
                                            rect.Height = bottom - top;
                                        }
                                        if (cell is GfxContainerCell)
                                        {
                                            bool bAllTop = false;
                                            bool bAllBottom = false;
                                            bool bMonRight = false;
                                            foreach (GfxCell c in cell.Cells)
                                            {
                                                if (c is NWLTextCell)
                                                {
                                                    if (cell.Bounds.Top == rect.Top && !bAllTop)
                                                    {
                                                        rect.Y -= 1;
                                                        rect.Height += 1;
                                                        bAllTop = true;
                                                    }
                                                }
                                                if (c is NWLTextCell)
                                                {
                                                    if (cell.Bounds.Bottom == rect.Bottom && !bAllBottom)
                                                    {
                                                        rect.Height += 3;
                                                        bAllBottom = true;
                                                    }
                                                }
                                                if (c is NWLMonitoringTextCell)
                                                {
                                                    if (cell.Bounds.Right == rect.Right && !bMonRight)
                                                    {
                                                        rect.Width += 5;
                                                        bMonRight = true;
                                                    }

                                                }
                                            }
                                        }
                                        if (cell is NWLBoxCell)
                                        {
                                            if (cell.Bounds.Top == rect.Top)
                                            {
                                                rect.Y -= 5;
                                                rect.Height += 5;
                                            }
                                            if (cell.Bounds.Bottom == rect.Bottom)
                                            {
                                                rect.Height += 7;
                                            }
                                            if (cell.Bounds.Right == rect.Right)
                                            {
                                                if (cell.Bounds.Left == rect.Left)
                                                { rect.Inflate(7, 0); }
                                            }
                                        }
                                        if (cell is NWLILTextCell)
                                        {
                                            NWLILTextCell operatorCell = ILHelper.GetOperatorCell(inw as INetworkWithIL,
                                                cell as NWLILTextCell);
                                            if (operatorCell != null)
                                            {
                                                int left = Math.Min(rect.Left, operatorCell.Bounds.Left);
                                                int right = Math.Max(rect.Right, operatorCell.Bounds.Right);
                                                int top = Math.Min(rect.Top, operatorCell.Bounds.Top);
                                                int bottom = Math.Max(rect.Bottom, operatorCell.Bounds.Bottom);

                                                rect.X = left;
                                                rect.Y = top;
                                                rect.Width = right - left;
                                                rect.Height = bottom - top;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return rect;
        }

        /// <summary>
        /// Adds a breakpoint marker when the network has none for this id, otherwise enables it on
        /// set or removes it on clear; the enable state then follows the breakpoint, and the
        /// rectangle is recomputed while the marker exists.
        /// </summary>
        private void ProcessNetworkBreakpoint(IBP breakpoint,
            bool bValue, NWLNetworkCell cellNetwork, long id)
        {
            long nItemId;
            short nPositionOffset;
            PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(breakpoint.Position, out nItemId, out nPositionOffset);
            nItemId = NWLElementPosition.GetItemId(nItemId);
            BreakpointRect bpr = cellNetwork.BreakPointList.GetBreakpoint(nItemId);
            if (bpr == null)
            {
                // A new marker starts with an empty rectangle and disabled; both are filled in
                // below.
                cellNetwork.BreakPointList.AddBreakpointRect(nItemId, new BreakpointRect(new Rectangle(), false));
            }
            else
            {
                if (bValue)
                {
                    cellNetwork.BreakPointList.GetBreakpoint(nItemId).Enable = bValue;
                }
                else
                    cellNetwork.BreakPointList.RemoveBreakpointRect(nItemId);
            }
            if (bValue && cellNetwork.BreakPointList.GetBreakpoint(nItemId) != null)
                cellNetwork.BreakPointList.GetBreakpoint(nItemId).Enable = breakpoint.IsEnabled;

            if (cellNetwork.BreakPointList.GetBreakpoint(nItemId) != null)
            {
                // find the correct network
                INWLItem inwlitem = null;
                foreach (INetwork3 inw in ImplementationObject.NetworkList)
                {
                    inwlitem = inw.GetItemById(id);
                    if (inwlitem != null)
                    {
                        Rectangle rect = GetRectangleInNetwork(inw, cellNetwork, inwlitem, nPositionOffset);
                        cellNetwork.BreakPointList.GetBreakpoint(nItemId).Rect= rect;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Caches the breakpoints of this object for the given application and instance;
        /// ShowBreakpoint and ShowImplicitReturnPosition do nothing until this has run.
        /// </summary>
        public void PickBreakpoints (OnlineState onlineState)
        {
            _breakPoints = APEnvironment.BPMgr.GetBreakpoints(onlineState.OnlineApplication, _nProjectHandle, _guidObj, onlineState.InstancePath);
        }

        /// <summary>
        /// A breakpoint is shown when its id is the network itself or an item inside it.
        /// </summary>
        public void ShowBreakpoint (INetwork inw)
        {
            if (_breakPoints != null)
            {
                foreach (IBP breakpoint in _breakPoints)
                {
                    long nItemId;
                    short nPositionOffset;
                    PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(breakpoint.Position, out nItemId, out nPositionOffset);
                    long posFull = NWLElementPosition.GetItemId(nItemId);
                    // texts, transitions, ... don't have an id
                    if (NWLElementPosition.GetItemId(posFull) == inw.Id)
                    {
                        ChangeBreakPoint(breakpoint, true);
                    }
                    else if (inw.GetItemById(posFull) != null)
                    {
                        ChangeBreakPoint(breakpoint, true);
                    }
                }
            }
        }

        public void ShowCurrentStatement()
        {
            OnCurrentStatementChanged(null, null);
        }

        /// <summary>
        /// The cell tag is set to the implicit return position, so later searches by position find
        /// this cell; the cell must be a network cell, otherwise the cast gives null and the tag
        /// assignment throws.
        /// </summary>
        public void ShowImplicitReturnPosition(GfxCell cell)
        {
            NWLNetworkCell nwlCell = cell as NWLNetworkCell;
            long positon;
            int length;

            APEnvironment.BPMgr.GetImplicitReturnPosition(_nProjectHandle, _guidObj, out positon, out length );
            nwlCell.Tag = positon;
            
            if (_breakPoints != null)
            {
                foreach (IBP breakpoint in _breakPoints)
                {
                    if (breakpoint.Position == positon)
                    {
                        BreakpointRect bp = nwlCell.BreakPointList.GetBreakpoint(positon);
                        if (bp != null)
                            bp.Enable = breakpoint.IsEnabled;
                        return;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Updates while the view is closed are allowed only for small objects.
        /// </summary>
        public bool AllowUpdate(bool bViewOpened)
        {
            return bViewOpened || IsSmallPOU;
        }

        public void VisibilityChanged(bool bVisible)
        {
            _editor.ViewVisibilityChanged(bVisible, IsSmallPOU);
        }

        /// <summary>
        /// Small means at most 20 networks; a missing object or network list counts as -1 and so as
        /// small.
        /// </summary>
        private bool IsSmallPOU
        {
            get
            {
                int nItems = -1;
                INWLImplementationObject impl = ImplementationObject;
                if (impl != null && impl.NetworkList != null)
                {
                    nItems = impl.NetworkList.Length;
                }
                return nItems <= 20;
            }
        }

        public void MarkEverythingAsChanged()
        {
            //nothing to do
        }

        public void ClearChangeMarkings()
        {
            //nothing to do
        }

        public bool AllLibrariesLoaded
        {
            get { return _bAllLibsLoaded; }
            set { _bAllLibsLoaded = value; }
        }

        public bool IsLocalizationActive
        {
            get
            {
                return _bLocalizationActive;
            }
        }
        #region IAdapterCommands Member

        public void ExecuteCommandNegate( params string[] args )
        {
            _editor.ExecuteCommand(Common.GUID_COMMANDNEGATE, args);
        }
        public void ExecuteCommandSetReset(params string[] args)
        {
            _editor.ExecuteCommand(Common.GUID_COMMANDSETRESET, args);
        }
        public void ExecuteCommandTrigger(params string[] args)
        {
            _editor.ExecuteCommand(Common.GUID_COMMANDTRIGGER, args);
        }
        public void ExecuteCommandInsertContact(params string[] args)
        {
            _editor.ExecuteCommand(Common.GUID_COMMANDINSERTCONTACT, args);
        }
        public void ExecuteCommandInsertContactParallel(params string[] args)
        {
            _editor.ExecuteCommand(Common.GUID_COMMANDINSERTCONTACTPARALLEL, args);
        }
        public void ExecuteCommandInsertILLine(params string[] args)
        {
            _editor.ExecuteCommand(Common.GUID_COMMANDINSERTILLINE, args);
        }

        #endregion

        #region IAdapterSTSnippets Member

        public void ApplyOnlineStateForSTSnippets(OnlineState onlineState, bool bVisible)
        {
            _editor.STSnippetsHelper.ApplyOnlineMode(onlineState, bVisible);
        }

        public bool GetSelectionInSTSnippets(out long nPosition, out int nLength)
        {
            return _editor.STSnippetsHelper.GetSelection(out nPosition, out nLength);
        }

        #endregion

        #region IAdapterUpdateSpecificBehavior Members

        public void SafetySpecificUpdate(GfxEdControl gfxEdControl, INetwork[] inwl, INetwork[] inwlOld, int xNetworkWidth, int iHeight, bool bMarkEverythingAsChanged)
        {
        }

        #endregion

        #region IAdapterPaint Member

        /// <summary>
        /// Creates, moves or changes the network cell for index i and advances y past it; returns
        /// null for networks that only need moving or were removed. The initial height is iHeight
        /// times 8.
        /// </summary>
        public GfxCell CreateNetworkCell(GfxEdControl gfxEdControl, INetwork[] inwl, INetwork[] inwlOld, int i, int iNetwork, NetworkOperation nwop, int iHeight, int xNetworkWidth, ref int y)
        {
            int multHeight = 8;
            INetwork iNw = inwl[i];
            NWLNetworkCell currentNwlCell = null;

            if (iNetwork != -1
                && nwop != NetworkOperation.None)
            {
                if (i < gfxEdControl.Cells.Count)
                {
                    currentNwlCell = gfxEdControl.Cells[i] as NWLNetworkCell;
                    if (currentNwlCell != null)
                    {
                        currentNwlCell.Location = new Point(0, y);
                        currentNwlCell.Number = i+1;
                    }
                }

                // Networks other than the changed one only get a new position and number, with y
                // moved past their current height.
                if (iNetwork != i)
                {
                    if (currentNwlCell != null)
                    {
                        y += currentNwlCell.Height;
                    }
                    return null;
                }

                switch (nwop)
                {
                    // A network repainted after a symbol (layout) change or a text change is
                    // emptied first like a content change; the painter only adds cells.
                    case NetworkOperation.Update:
                    case NetworkOperation.Modified:
                    case NetworkOperation.ChangeContent:
                        if ( currentNwlCell == null )
                        {
                            return null;
                        }
                        currentNwlCell.Cells.Clear();
                        currentNwlCell.EmptyNetwork = iNw.NetworkItemCount == 0;
                        break;
                    case NetworkOperation.Remove:
                        // After RemoveAt, index i holds the following network, which is moved up
                        // into place; this expects a cell to follow the removed one.
                        gfxEdControl.Cells.RemoveAt(i);
                        currentNwlCell = gfxEdControl.Cells[i] as NWLNetworkCell;
                        currentNwlCell.Location = new Point(0, y);
                        currentNwlCell.Number = i+1;
                        y += currentNwlCell.Height;
                        return null;
                    case NetworkOperation.Insert:
                        currentNwlCell = new NWLNetworkCell(iNw.Id);
                        currentNwlCell.Bounds = new Rectangle(0, y, xNetworkWidth, (int) (iHeight*multHeight));
                        currentNwlCell.Number = i+1;
                        currentNwlCell.Attrs = Attr.Network;
                        currentNwlCell.EmptyNetwork = iNw.NetworkItemCount == 0;
                        gfxEdControl.Cells.Insert(i, currentNwlCell);
                        break;
                    default: break;
                }
            }
            else
            {
                currentNwlCell = new NWLNetworkCell(iNw.Id);
                currentNwlCell.Bounds = new Rectangle(0, y, xNetworkWidth, (int) (iHeight * multHeight));
                currentNwlCell.Number = i+1;
                currentNwlCell.EmptyNetwork = iNw.NetworkItemCount == 0;
                gfxEdControl.Cells.Add(currentNwlCell);
            }
            
            if (currentNwlCell != null)
            {
                // The tag holds the network id combined with 0, the form that the breakpoint and
                // execution searches compare against.
                currentNwlCell.Tag = NWLElementPosition.Combine(iNw.Id, 0L);
            }

            return currentNwlCell;
        }

        /// <summary>
        /// Depth first search for the cell tagged with the id. A cell also matches as an output of
        /// the id, a main connector, an execution control of the item, or a snippet that the
        /// position touches; untagged NWL cells are matched by their item id.
        /// </summary>
        public GfxCell FindCell(long nIdToFind, GfxCell cell)
        {
            if (cell != null)
            {
                if (cell.Tag is long)
                {
                    long nId = (long) cell.Tag;
                    if( nId == nIdToFind ) return cell;
                    long nIdPart;
                    long nType;
                    NWLElementPosition.Split(nId, out nIdPart, out nType);
                    if (nType == NWLElementPosition.OperandOut && nIdPart == nIdToFind)
                    {
                        return cell;
                    }
                    if (cell is NWLMainConnectorCell && nIdPart == nIdToFind)
                    {
                        return cell;
                    }
                    if (cell is NWLExecutionControlCell && nIdPart == NWLElementPosition.GetItemId(nIdToFind))
                    {
                        return cell;
                    }
                    if (cell is NWLSTSnippetCell && Common.IsCellAffectedByPosition(cell as NWLSTSnippetCell, nIdToFind))
                    {
                        return cell;
                    }
                }
                else if (cell is AbstractNWLCell)
                {
                    if ((cell as AbstractNWLCell).GetItemId == nIdToFind)
                    {
                        return cell;
                    }
                }

                var cells = cell.Cells;
                for (int j = 0; j < cells.Count; j++)
                {
                    var cellFound = FindCell(nIdToFind, cells[j]);
                    if (cellFound != null)
                    {
                        return cellFound;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps up to iMaxLines lines separated by CRLF and pads with " " lines up to exactly
        /// iMaxLines. Example: "a\r\nb\r\nc" with 2 gives "a\r\nb"; "a" with 3 gives "a\r\n \r\n ".
        /// A width of -1 returns the source unchanged.
        /// </summary>
        public string BuildCommentString(string stSource, int iFixedOperandWidth, int iMaxLines)
        {
            if (stSource == null) stSource = string.Empty;
            if (iFixedOperandWidth == -1) return stSource;
                
            string stResult = "";
            string stSep = "\r\n";
            int nIndex = 0, nStart = 0;
            int nOldIdx = 0;
            int multLines = 0;
            
            while (nStart < stSource.Length && nIndex > -1)
            {
                nIndex = stSource.IndexOf(stSep, nStart);
                // The counter is raised before the check, so the loop stops on the line separator
                // that ends line iMaxLines.
                if (++multLines > iMaxLines - 1 || nIndex == -1) break;
                nStart = nIndex + stSep.Length;
            }
                
            if (nIndex == -1)
                nIndex = stSource.Length;
          
            stResult = stSource.Substring(0, nIndex);
            if (iMaxLines == 0)
            {
                stResult = string.Empty;
                multLines = 0;
            }
            else
            {
                // An empty result counts as one blank line, so the cell never shows zero lines
                // unless iMaxLines is 0.
                if (string.IsNullOrEmpty(stResult))
                {
                    stResult = " ";
                    multLines = 1;
                }
            }
                

            for (int i = multLines; i < iMaxLines; i++)
            {
                stResult += stSep + " ";
            }
            return stResult;
        }

        /// <summary>
        /// Wraps to the fixed width, drops empty lines, keeps at most iMaxLines and replaces the
        /// last character with "…" when lines were cut. A width of -1 returns the source unchanged.
        /// </summary>
        public string BuildOperandString(string stSource, int iFixedOperandWidth, int iMaxLines)
        {
            if (stSource == null) stSource = string.Empty;
            if (iFixedOperandWidth == -1) return stSource;
            string wordWrappedString = WordWrapper.WordWrap(stSource, iFixedOperandWidth);
            string[] lines = wordWrappedString.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            string result = string.Join(Environment.NewLine, lines, 0, Math.Min(lines.Length, iMaxLines));
            if (lines.Length > iMaxLines)
            {
                result = result.Substring(0, result.Length - 1) + "…";
            }
            return result;
        }

        /// <summary>
        /// True only when at least one input and at least one output is declared SAFEBOOL; items
        /// beyond the declared names count as untyped.
        /// </summary>
        public bool PaintBoxSafe(IBoxTreeBox ibtb)
        {
            IParamList inputs = ibtb.InputParams;
            IParamList outputs = ibtb.OutputParams;

            bool bInSafe = false;
            bool bOutSafe = false;
            for (int i = 0; i < ibtb.InputItemList.Length; i++)
            {
                string stType = string.Empty;
                if (i < inputs.Names.Length)
                {
                    stType = inputs.Types[i];
                }
                if (stType.Equals("SAFEBOOL", StringComparison.OrdinalIgnoreCase))
                {
                    bInSafe = true;
                }
            }
            for (int i = 0; i < ibtb.Outputs.List.Length; i++)
            {
                string stType = string.Empty;
                if (i < outputs.Names.Length)
                {
                    stType = outputs.Types[i];
                }
                if (stType.Equals("SAFEBOOL", StringComparison.OrdinalIgnoreCase))
                {
                    bOutSafe = true;
                }
            }
            return bInSafe && bOutSafe;
        }

        #endregion

        #region IAdapterExtensibleCells Member

        public bool IsIBoxTreeBox8(IBoxTreeBox ibtb)
        {
            return ibtb is IBoxTreeBox8;
        }

        public bool ContainsExtensibleInputs(IBoxTreeBox ibtb)
        {
            return ibtb is IBoxTreeBox8 && ((IBoxTreeBox8)ibtb).ContainsExtensibleInputs;
        }

        public void SetContainsExtensibleInputs(IBoxTreeBox ibtb, bool bValue)
        {
            if (ibtb is IBoxTreeBox8)
            {
                (ibtb as IBoxTreeBox8).ContainsExtensibleInputs = bValue;
            }
        }

        public bool ProvidesSTSnippet(IBoxTreeBox ibtb)
        {
            return ibtb is IBoxTreeBox8 && ((IBoxTreeBox8)ibtb).ProvidesSTSnippet;
        }

        public void SetProvidesSTSnippet(IBoxTreeBox ibtb, bool bValue)
        {
            if (ibtb is IBoxTreeBox8)
            {
                (ibtb as IBoxTreeBox8).ProvidesSTSnippet = bValue;
            }
        }

        public bool IsIFlags3(IFlags flags)
        {
            return flags is IFlags3;
        }

        public bool FlagExtensible(IFlags flags)
        {
            return flags is IFlags3 && (flags as IFlags3).Extensible;
        }

        public void SetFlagExtensible(IFlags flags, bool bValue)
        {
            if (flags is IFlags3)
            {
                (flags as IFlags3).Extensible = bValue;
            }
        }

        #endregion

        #region IAdapterLocalization Member

        /// <summary>
        /// A new localized object resets the cached neutral object so it is read again.
        /// </summary>
        public void SetLocalizedObject(IMetaObject obj, bool bLocalizationActive)
        {
            _localizedObject = obj;
            _bLocalizationActive = bLocalizationActive;
            _neutralImplObj = null;
        }

        public void SelectInSTSnippets(long nPosition, int nLength)
        {
            _editor.STSnippetsHelper.Select(nPosition, nLength);
        }

        public void RegisterSTControl(object cell)
        {
            _editor.STSnippetsHelper.RegisterSTSnippetControl(cell as NWLSTSnippetCell);
        }

        public void RegisterSTCell(object cell)
        {
            _editor.STSnippetsHelper.RegisterSTCell(cell as NWLSTSnippetCell);
        }

        /// <summary>
        /// Exceptions from the snippet replacement are swallowed, so a failed replacement leaves
        /// the text unchanged without an error.
        /// </summary>
        public void ReplaceInSTSnippets(long nId, long nPosition, int nLength, string stReplacement)
        {
            try
            {
                _editor.STSnippetsHelper.ReplaceInSTSnippets(nId, nPosition, nLength, stReplacement);
            }
            catch
            {
            }
        }

        public void UnregisterSTControl(object cell)
        {
            _editor.STSnippetsHelper.UnregisterSTSnippetControl(cell);
        }

        /// <summary>
        /// The neutral object is read once and cached until SetLocalizedObject resets it; lookup
        /// failures give null.
        /// </summary>
        private object GetNeutralImplementationObject()
        {
            if ((_implObjProvider == null) || !_bLocalizationActive)
            {
                return null;
            }
            try
            {
                if (_neutralImplObj != null)
                {
                    return _neutralImplObj;
                }
                IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_editor.ProjectHandle, _editor.ObjectGuid);
                if (metaObject != null)
                {
                    _neutralImplObj = _implObjProvider.GetNWLImplementationObject(metaObject.Object);
                    return _neutralImplObj;
                }
                return null;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Maps a localized operand or box name back to the neutral text by item id; the last
        /// network that holds the id sets the value, and items that are not found keep the
        /// localized text.
        /// </summary>
        public string GetNeutralString(object item, string stLocalizedString)
        {
            _neutralImplObj = GetNeutralImplementationObject() as INWLImplementationObject;
            if ((_neutralImplObj == null) || !_bLocalizationActive || !(item is INWLItem))
            {
                return stLocalizedString;
            }

            string res = stLocalizedString;
            INWLItem nwlItem = item as INWLItem;
            foreach (var nw in _neutralImplObj.NetworkList)
            {
                var neutralNwlItem = nw.GetItemById(nwlItem.Id);
                if (neutralNwlItem is IOperand)
                {
                    res = (neutralNwlItem as IOperand).OperandExpr;
                }
                else if (neutralNwlItem is IBoxTreeBox)
                {
                    res = (neutralNwlItem as IBoxTreeBox).BoxType;
                }
            }
            return res;
        }

        public string GetNeutralActionName()
        {
            if ((_neutralImplObj != null) && typeof (IActionObject).IsAssignableFrom(_neutralImplObj.OwnerObject.GetType()))
                return _neutralImplObj.OwnerObject.MetaObject.Name;
            return null;
        }

        /// <summary>
        /// Tells whether the text equals, ignoring case and surrounding blanks, the comment or
        /// title of the network or the comment of the operand at that position.
        /// </summary>
        public bool IsComment(long nPositionCombined, string stText)
        {
            long nPosition;
            short nPositionOffset;
            PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(nPositionCombined, out nPosition, out nPositionOffset);
            long nId = NWLElementPosition.GetItemId(nPosition);

            INWLImplementationObject implObj = _editor.GetImplementationObject(false);
            for (int i = 0; i < implObj.NetworkList.Length; i++)
            {
                INetwork inw = implObj.NetworkList[i];
                if (inw == null) continue;
                INWLItem inwlItem = inw.GetItemById(nId);

                if (inwlItem is INetwork)    // Network selected
                {
                    INetwork nw = inwlItem as INetwork;
                    if (nw.Comment.Trim().Equals(stText.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true; 
                    }
                    if (nw.Title.Trim().Equals(stText.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (inwlItem is IOperand)    // Operand selected
                {
                    if ((inwlItem as IOperand).Comment.Trim().Equals(stText.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }

    #endregion namespace PELTELOR.ElreVia.NWLEditor
}
