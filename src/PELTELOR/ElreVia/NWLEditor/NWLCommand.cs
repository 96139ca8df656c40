/*
 * Provides the network editor commands that update and remove unused function block call
 * parameters, plus the command category they belong to. Both commands hide themselves in the IL
 * view and in context menus when disabled, and they pass execution to the editor's own update or
 * removal methods. The update command keeps state between calls: CreateBatchArguments fills
 * multiparamList from the focused editor's selection, and ExecuteBatchSpecific then replays each
 * stored argument set as one undoable step. CreateBatchArguments must therefore run before
 * ExecuteBatchSpecific for the multi-selection path to be taken.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.NWLObject;

using System;
using System.Drawing;

namespace PELTELOR.ElreVia.NWLEditor
{
    #region Update all FBs

    [TypeGuid("{E52C8A1C-6CD3-4215-A65C-3CA0B0FCF8DC}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_update_parameters.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Update_parameters.htm")]
    public class UpdateFBParams : BaseNetworkCommand, IStandardCommand, ICommand
    {
        /// <summary>
        /// Holds one argument set per updateable object in the selection, collected by
        /// CreateBatchArguments. A non-empty list switches ExecuteBatchSpecific to the
        /// multi-selection path. The list is not cleared after execution, so it stays until the
        /// next CreateBatchArguments call.
        /// </summary>
        private LList<string[]> multiparamList = new LList<string[]>();
        /// <summary>
        /// Hidden when no network editor is in front only if the base says so; hidden in the IL
        /// view; in a context menu it is hidden rather than greyed when disabled.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor editor = Common.NWLEditorInFront;
            // Without a network editor in front, the base class decides.
            if (editor == null)
                return base.IsVisible(bContextMenu);

            if (editor.View == NWLDisplayMode.IL)
                return false;

            // Enabled is checked only for context menus, so elsewhere a disabled command stays
            // visible and is shown greyed.
            if (bContextMenu && !Enabled)
                return false;

            return true;
        }

        #region IStandardCommand Members

        public string Description { get { return Strings.UpdateFBParamsCommand_Description; } }

        #endregion

        #region ICommand Members

        public override string Name { get { return Strings.UpdateFBParamsCommand_Name; } }

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "updatefbparams" };

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {

            // On the multi-selection path the passed arguments are ignored and each stored set is
            // applied instead.
            if (null != multiparamList && multiparamList.Count > 0) {
                bool success = false;
                try {
                    // Grouping all updates into one compound action lets them be undone as a
                    // single step. With no undo manager, the updates run ungrouped.
                    editor.UndoManager?.BeginCompoundAction("Update parameter (multiple Boxes)");
                    foreach (var parameters in multiparamList) {
                        editor.UpdateFBParams(parameters);

                    }
                    success = true;
                } catch {
                    // Any exception from a single update stops the loop and is reported once.
                    // Because success stays false, the finally block rolls the changes back.
                    APEnvironment.MessageService.Error(Strings.UpdateFBParamsCommand_FailedMulti, "NWLUpdateMultipleParametersFailed");
                } finally {
                    editor.UndoManager?.EndCompoundAction();
                    // The compound action is closed first and then undone, which reverts whichever
                    // updates ran before the failure.
                    if (!success)
                        editor.UndoManager.Undo();
                }
            } else {
                // With no stored sets, the arguments built from the selection are used directly.
                editor.UpdateFBParams(arguments);
            }

        }





        #endregion


        #region INWLViewCommand Members

        public override Icon SmallIcon { get { return Icons.NWLUpdateParamSmall; } }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this means: base enabled, and either a box cell
        /// under the cursor that reports CanUpdate, or a selection for which
        /// SelectionContainsUpdateableObject is true.
        /// </summary>
        public override bool Enabled { get { return base.Enabled && (_cell is NWLBoxCell && (_cell as NWLBoxCell).CanUpdate || IsMultiSelectionWithValidItem()); } }

        #endregion

        #region IBatchCommand Members

        public string[] BatchCommand
        {

            get
            {
                return BATCH_COMMAND;
            }
        }

        #endregion

        private bool IsMultiSelectionWithValidItem()
        {
            // A null editor counts as no valid selection.
            var editor = Editor;
            return editor != null && editor.SelectionContainsUpdateableObject();
        }


        /// <summary>
        /// Builds the argument array from the focused editor and, as a side effect, refills
        /// multiparamList. With no focused editor it returns an empty array and leaves the list as
        /// it was.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            NWLEditor focusedNWLEditor = Common.FocusedNWLEditor;
            if (null != focusedNWLEditor)
            {
                // Optional modifiers are appended in a fixed order: modifier, name, then position.
                // Absent ones are skipped, so a name and a position alone give a two-entry list.
                LList<string> modifierArguments = new LList<string>();
                if (null != OptionalModifierArgument)
                    modifierArguments.Add(OptionalModifierArgument);
                if (null != OptionalNameArgument)
                    modifierArguments.Add(OptionalNameArgument);
                if (OptionalPositionArgument != Pos.None)
                    modifierArguments.Add(OptionalPositionArgument.ToString());
                // The list is cleared first so that sets from an earlier invocation are not
                // replayed against the current selection.
                multiparamList.Clear();
                if (focusedNWLEditor.SelectionContainsUpdateableObject()) {
                    multiparamList.AddRange(focusedNWLEditor.GetUpdateParamsMultiSelectionAsArgument(modifierArguments, false));
                }
                // The single-selection arguments are returned even when the list was filled.
                // ExecuteBatchSpecific falls back to them only if the list is empty.
                return focusedNWLEditor.GetSelectionAsArgument(modifierArguments, false);
            }
            return new string[] { };
        }
    }


    #region Remove unused parameters 

    [TypeGuid("{8EE67F5C-1758-405c-B94C-60B2577D2364}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_remove_unused_fb_call_parameters.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/removeunusedfbcallparameters.htm")]
    public class RemoveUnusedFBParams : BaseNetworkCommand, IStandardCommand, ICommand
    {
        /// <summary>
        /// Same visibility rules as the update command: hidden in the IL view, and hidden in a
        /// context menu when disabled.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor editor = Common.NWLEditorInFront;
            if (editor == null)
                return base.IsVisible(bContextMenu);

            if (editor.View == NWLDisplayMode.IL)
                return false;

            if (bContextMenu && !Enabled)
                return false;

            return true;
        }

        #region IStandardCommand Members

        public string Description { get { return Strings.RemoveUnusedFBParamsCommand_Description; } }

        #endregion

        #region ICommand Members

        public override string Name { get { return Strings.RemoveUnusedFBParamsCommand_Name; } }

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "removeunusedfbparams" };

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            // Delegates directly; unlike the update command, there is no multi-selection path and
            // no undo grouping.
            editor.RemoveUnusedFBParams(arguments);
        }


        #endregion

        #region NWL command members

        public override Icon SmallIcon { get { return Icons.NWLRemoveUnusedParamSmall; } }
        /// <summary>
        /// Enabled only when the cell under the cursor is a function block box; the wider selection
        /// is not considered.
        /// </summary>
        public override bool Enabled { get { return base.Enabled && _cell is NWLBoxCell; } }

        #endregion


        #region IBatchCommand Members

        public string[] BatchCommand
        {

            get
            {
                return BATCH_COMMAND;
            }
        }

        #endregion
    }
    #endregion

    #endregion


    #region POU editor NWL command category

    [TypeGuid("{9A3AC02C-24AA-4a7b-9718-E8F20EDA26A0}")]
    public class NWLCommandCategory : ICommandCategory
    {
        public string Description
        {
            get { return AdStrings.CommandCategoryDescription; }
        }

        public string Text
        {
            get { return AdStrings.CommandCategoryName; }
        }

        /// <summary>
        /// Gets a the type guid.
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                // Read by reflection from this class's own TypeGuid attribute on every access.
                return ((TypeGuidAttribute)typeof(NWLCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }

    #endregion
}
