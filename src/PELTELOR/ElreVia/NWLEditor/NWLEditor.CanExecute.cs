/*
 * Decides whether the network editor enables the standard Delete, Cut, Copy, Paste, Undo and Redo
 * commands, and returns false for any other command. It checks the focused cell of the graphical
 * editor control against a cached current selection. When no selection is cached, it builds one
 * and stores it in _curSel so later calls reuse it. Delete, Cut, Paste, Undo and Redo are refused
 * while online, but Copy is not.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;

#pragma warning disable 1591

namespace PELTELOR.ElreVia.NWLEditor {
	#region NWLEditor
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, IEditor, INWLEditorView, IHasOnlineMode3, ILocalizableEditor, ISupportOnlineInstancePreselection {
		
        /// <summary>
        /// Return true if the given standard command is enabled 
        /// </summary>
        /// <param name="commandGuid">Guid of the command to execute</param>
        public bool CanExecuteStandardCommand(Guid commandGuid) {
            // Without an implementation object, every command falls through to the final false.
            INWLImplementationObject io = this.GetImplementationObject(false);
            if (io != null) {
                bool isConnector = false;
                AbstractNWLCell cell = this._gfxEdControl.FocusedCell as AbstractNWLCell;
                // With no focused cell, nothing can be removed or copied, but Paste, Undo and Redo
                // are still evaluated.
                if (cell == null) {
                    if (commandGuid == Common.GUID_EDITDELETE || commandGuid == Common.GUID_EDITCUT || commandGuid == Common.GUID_EDITCOPY)
                        return false;
                }
                // Navigation connectors are never deleted, cut or copied. The flag still shapes
                // the selection built below for the remaining commands.
                if (cell is NWLNavigationConnectorCell) {
                    if (commandGuid == Common.GUID_EDITDELETE || commandGuid == Common.GUID_EDITCUT || commandGuid == Common.GUID_EDITCOPY)
                        return false;
                    isConnector = true;
                }
                // The selection is built only when none is cached. A stale _curSel is therefore
                // reused until other code clears it.
                if (this._curSel == null) {
                    var selectionArgs = this.GetSelectionAsArgument(new LList<string>(), isConnector);
                    this._curSel = new NWLCurrentSelection(selectionArgs, (int)NWLReferenceSelectionType.None, io, false);
                }
                if (commandGuid == Common.GUID_EDITDELETE || commandGuid == Common.GUID_EDITCUT) {
                    // Online, or with no current network, Delete and Cut reach the final false.
                    if (!this.IsOnline && this._curSel.CurrentNetwork != null) {
                        // Connector cells decide for themselves, skipping the element checks
                        // below.
                        if (cell is AbstractNWLConnectorCell) {
                            return (cell as AbstractNWLConnectorCell).CanDelete;
                        }

                        if (this._curSel.TypeOfFocusedElement == NWLReferenceSelectionType.InputConnectorOutputPinTypeName ||
                            this._curSel.TypeOfFocusedElement == NWLReferenceSelectionType.OutputConnectorInputPinTypeName)
                            return false;
                        // An operand of a box with no operand expression can be removed only when
                        // the box is a contact or a coil.
                        if (this._curSel.TypeOfFocusedElement == NWLReferenceSelectionType.None &&
                            this._curSel.WorkObject is IOperand && this._curSel.Parent is IBoxTreeBox) {
                            IBoxTreeBox box = (IBoxTreeBox)this._curSel.Parent;
                            if (box.Instance.OperandExpr == null && box.CallType != Operator.CONTACT &&
                                box.CallType != Operator.NEGCONTACT && box.CallType != Operator.POSCONTACT && box.CallType != Operator.COIL)
								return false;
						}
                        // A whole box focused with no sub-element cannot be deleted or cut.
                        if (this._curSel.WorkObject is IBoxTreeBox && this._curSel.TypeOfFocusedElement == NWLReferenceSelectionType.None)
                            return false;
                        return true;
                    }
                } else if (commandGuid == Common.GUID_EDITCOPY && this._curSel.CurrentNetwork != null) {
                    if (this._curSel.WorkObject is IBoxTreeDemux) {
                        return false;
                    }
                    if (this._curSel.WorkObject is IBoxTreeBox) {
                        if (this._curSel.TypeOfFocusedElement == NWLReferenceSelectionType.InputConnectorOutputPinTypeName ||
                            this._curSel.TypeOfFocusedElement == NWLReferenceSelectionType.OutputConnectorInputPinTypeName) {
                            return false;
                        }
                    }
                    if (this._curSel.WorkObject is IBoxTreeTerminator) {
                        return false;
                    }
                    // Copy needs all selected network items to share one index. For example, {3,
                    // 3} reduces to {3}, Skip(1) is empty and Copy is enabled, while {3, 5}
                    // disables it.
                    if (this._curSel.SelectedNetworkItems.Distinct<int>().Skip(1).Any<int>())
                        return false;
                    return true;
                } else if (commandGuid == Common.GUID_EDITPASTE && !this.IsOnline) {
                    // The paste adapter judges whether clipboard content fits the cached
                    // selection.
                    return Adapter.CanPaste(this._curSel);
                }
                else if (commandGuid == Common.GUID_EDITUNDO && !this.IsOnline) {
                    // A missing undo manager yields false rather than an exception. Redo below
                    // works the same way.
                    return this._undoMgr?.CanUndo ?? false;
                }
                else if (commandGuid == Common.GUID_EDITREDO && !this.IsOnline) {
                    return this._undoMgr?.CanRedo ?? false;
                }
            }

            // Reached for unknown commands, online editing commands and any branch above that
            // returns nothing.
            return false;
        }
	}
	#endregion
    #pragma warning restore 1591
}
