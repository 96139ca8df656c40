/*
 * Defines editor commands that insert function boxes into a network and toggle parallel branches,
 * each identified for batch replay by a two-word BatchCommand array. InsertCustomBox16 to
 * InsertCustomBox31 derive from InsertStandardBox and mainly supply a box name. Classes 16 to 19
 * also give an icon, stay visible, and rewrite the first batch argument.
 * InsertBoxParallelBelowCommand and ToggleParallelModeCommand derive from BaseNetworkCommand. Each
 * decides its visibility or enabled state from the current display mode and the cell it works on,
 * builds batch arguments from the current selection, and hands those arguments to a matching
 * NWLEditor method in ExecuteBatchSpecific.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Module;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Document;
using PELTELOR.ElreVia.ComponentModelWin;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Browser;
using PELTELOR.ElreVia.Controls.Collections;
using PELTELOR.ElreVia.Core.Utilities;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	//////////////////////////////////////////////////////////////////////////////

	[TypeGuid("{EE6C0373-E4DE-4b29-B7DB-B5F5585F5282}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox16 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Inserts the box named "TOF". Its name, icon, batch key and first argument are the only
        /// things it changes in the InsertStandardBox behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "TOF"; }
        }

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLTofSmall; }
        }

        #region IStandardCommand Members

        /// <summary>
        /// Batch key for this command. The second word must differ from every other command's key,
        /// so that a replayed batch maps back to exactly one class; classes 16 to 31 differ only in
        /// the trailing number.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox16" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion

        /// <summary>
        /// Takes the argument array built by the base and overwrites its first element with a
        /// library reference string, keeping the rest. The base must return at least one element,
        /// or the index assignment throws IndexOutOfRangeException. The same override appears in
        /// classes 17, 18 and 19.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            string[] result = base.CreateBatchArguments();
            result[0] = "#Standard : Standard, * (System)";
            return result;
        }

        /// <summary>
        /// Fixed to false, so this command is never hidden, whatever the base would return.
        /// </summary>
        public override bool Hidden
        {
            get { return false; }
        }

    }

    //////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{79CDBF56-BB69-4c8c-A5CD-7FBEB0F25505}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox17 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Inserts the box named "TP". Its structure matches InsertCustomBox16: an icon, a fixed
        /// Hidden value and the same rewrite of the first batch argument.
        /// </summary>
        public override string BoxName
        {
            get { return "TP"; }
        }

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLTpSmall; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox17" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion

        /// <summary>
        /// Same first-argument substitution as InsertCustomBox16, so "TP" is resolved against the
        /// same library reference.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            string[] result = base.CreateBatchArguments();
            result[0] = "#Standard : Standard, * (System)";
            return result;
        }

        public override bool Hidden
        {
            get { return false; }
        }
    }

    //////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{9E917516-CA6B-499b-83DD-5B3F82A09AE4}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox18 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Inserts the box named "F_TRIG". It follows the InsertCustomBox16 pattern, with its own
        /// icon and batch key.
        /// </summary>
        public override string BoxName
        {
            get { return "F_TRIG"; }
        }

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLFtrigSmall; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox18" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion

        /// <summary>
        /// Replaces only element 0 of the base arguments; later elements such as position or name
        /// pass through as the base produced them.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            string[] result = base.CreateBatchArguments();
            result[0] = "#Standard : Standard, * (System)";
            return result;
        }

        public override bool Hidden
        {
            get { return false; }
        }
    }

    //////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{E5EB885D-1461-45c3-84BB-CD73E5CACAFB}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox19 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Inserts the box named "R_TRIG". This is the last class in the group that supplies an
        /// icon, forces Hidden to false and rewrites the batch arguments.
        /// </summary>
        public override string BoxName
        {
            get { return "R_TRIG"; }
        }

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLRtrigSmall; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox19" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion

        /// <summary>
        /// Same first-argument replacement as classes 16 to 18; it needs a non-empty base array.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            string[] result = base.CreateBatchArguments();
            result[0] = "#Standard : Standard, * (System)";
            return result;
        }

        public override bool Hidden
        {
            get { return false; }
        }
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{FA03BA14-0B13-4df5-B5A5-AAB8C45D165B}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox20 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Overrides only BoxName and BatchCommand. Icon, visibility and batch arguments are
        /// inherited unchanged from InsertStandardBox, unlike classes 16 to 19.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox20"; }
        }

        #region IStandardCommand Members

        /// <summary>
        /// The key ends in 20 to match the class. Keep it distinct when a class is added or
        /// renumbered.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox20" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{2C5BB3FE-B457-4c00-9B46-80C1542CA4AE}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox21 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Same shape as InsertCustomBox20. Only the box name and batch key change, and everything
        /// else comes from InsertStandardBox.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox21"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox21" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{136B3FAE-C2B5-470a-9438-3FFDC341DA61}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox22 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox22" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox22"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox22" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    //////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{13B4C840-3B4F-4ddc-AAF7-C12C02860901}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox23 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox23" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox23"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox23" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{59C4D9D8-687D-42c0-AD7C-B8CC23BB9184}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox24 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox24" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox24"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox24" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{903B5B63-BE4A-4653-B6E5-5BB1B3091EBA}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox25 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox25" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox25"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox25" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{F777D452-8FF8-4aba-B4B0-CBC4A27FB72B}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox26 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox26" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox26"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox26" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{CA9F10E2-C53D-40d3-A92C-6E2F6E077B6D}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox27 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox27" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox27"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox27" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{A86FC6E8-0B02-4644-938B-D30FFD4A1657}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox28 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox28" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox28"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox28" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{3D0FD931-0DA6-4198-9BA9-C9259D483F5E}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox29 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox29" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox29"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox29" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{DB016884-1BA9-418c-98A5-6B49D9F06F6D}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox30 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Supplies the name "CustomBox30" and inherits the rest of the insert behaviour.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox30"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox30" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

	//////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{AB2E1FDD-EFCD-44e3-BECC-A781EEB4FD06}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_box.htm")]
    public class InsertCustomBox31 : InsertStandardBox, IStandardCommand
	{
        /// <summary>
        /// Last of the numbered insert classes. Like 20 to 30, it supplies only a name and a batch
        /// key.
        /// </summary>
        public override string BoxName
        {
            get { return "CustomBox31"; }
        }

        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcustombox31" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    //////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{01F3425E-F0D3-4F45-BE69-1228A9F2219A}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_box_parallel_below.htm")]
    public class InsertBoxParallelBelowCommand : BaseNetworkCommand, IStandardCommand
    {
        #region IStandardCommand Member
        /// <summary>
        /// Batch key "network insertboxparallel". During replay the stored arguments reach
        /// ExecuteBatchSpecific and then NWLEditor.InsertParallel.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertboxparallel" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
        #endregion

        
        /// <summary>
        /// Localized text shown for the command. It comes from the string resources, not from the
        /// class.
        /// </summary>
        public string Description
        {
            get { return Strings.InsertBoxParallelBelowCommand_Description; }
        }

        /// <summary>
        /// When no network editor is in front, visibility falls back to the base rule. Otherwise
        /// the command shows only in LD view. In a context menu it also needs the command to be
        /// enabled and an editor to have focus. In the main menu it appears even when disabled, so
        /// it is greyed out rather than removed.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            if (Common.NWLEditorInFront == null)
                return base.IsVisible(bContextMenu);
            // Example: in a context menu with Enabled false the inner test is skipped and the
            // method returns false. In the main menu in LD mode it returns true even when Enabled
            // is false, so the item is shown greyed out.
            if (!bContextMenu || Enabled)
                if (Mode == NWLDisplayMode.LD)
                    return !bContextMenu || Common.FocusedNWLEditor != null;
            return false;
        }

        public override string Name
        {
            get { return Strings.InsertBoxParallelBelowCommand_Name; }
        }

        public override bool Enabled
        {
            get
            {
                // All four conditions must hold: the base allows the command, the view is LD, the
                // cell in _cell is a box cell that permits a parallel branch, and exactly one cell
                // is selected. Selecting zero or two cells disables it. The checks short-circuit
                // left to right, so the cast runs only after the type test.
                if (base.Enabled && Mode == NWLDisplayMode.LD &&
                    _cell is NWLBoxCell && ((NWLBoxCell)_cell).AllowParallelBranch &&
                    Editor.GfxEdControl.SelectedCells.Count == 1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Forwards the batch arguments unchanged to the editor, which performs the insertion.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.InsertParallel(arguments);
        }

        /// <summary>
        /// Optional modifier value "0" reported to the base command machinery for this command.
        /// </summary>
        public override string OptionalModifierArgument
        {
            get { return "0"; }
        }

        /// <summary>
        /// No name is given for the new box: an empty string is returned, not null.
        /// </summary>
        public override string OptionalNameArgument
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Position Down places the new branch under the selected box, which is what makes this the
        /// "below" variant.
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get { return Pos.Down; }
        }

        /// <summary>
        /// Copies the base arguments into a list and appends "EmptyBox" as the final argument, so
        /// the inserted branch holds an empty box. The base array keeps its order, and the extra
        /// element always comes last.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            List<string> result = new List<string>(base.CreateBatchArguments());
            result.Add("EmptyBox");
            return result.ToArray();
        }

        /// <summary>
        /// Icon shown for this command in menus and toolbars.
        /// </summary>
        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLBoxParallelBelowSmall; }
        }
    }

    //////////////////////////////////////////////////////////////////////////////

    [TypeGuid("{305EFBBE-D6BB-4E36-A849-AA2BAD95D840}")]
    public class ToggleParallelModeCommand : BaseNetworkCommand, IStandardCommand
    {
        #region IStandardCommand Member

        /// <summary>
        /// Batch key "parallel togglemode". This is the only command here keyed under "parallel"
        /// rather than "network".
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "parallel", "togglemode" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
        #endregion

        public string Description
        {
            get { return Strings.ToggleParallelModeCommand_Description; }
        }

        public override string Name
        {
            get { return Strings.ToggleParallelModeCommand_Name; }
        }

        /// <summary>
        /// Enabled only when the focused cell is a brace connector that allows conversion. If there
        /// is no editor, the null-conditional yields null, the type test fails, and the result is
        /// false.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Reading Enabled also stores the focused cell in _cell, so other members that use
                // _cell see the cell found by the latest Enabled check.
                _cell = this.Editor?.FocusedCell;
                if (_cell is NWLBraceConnectorCell && ((NWLBraceConnectorCell)_cell).AllowParallelConversion)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Builds arguments from the focused editor's selection. When no editor has focus it
        /// returns null instead of an empty array, so callers must handle null.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            NWLEditor ed = Common.FocusedNWLEditor;
            if (ed != null)
            {
                // GetSelectionAsArgument fills this list in place, with false as its second
                // argument. The list is then copied out as the batch arguments.
                LList<string> _Args = new LList<string>();
                ed.GetSelectionAsArgument(_Args, false);
                return _Args.ToArray();
            }
            else
                return null;
        }

        /// <summary>
        /// Hands the arguments to the editor, which switches the parallel mode of the selected
        /// connector.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.ToggleParallelMode(arguments);
        }
    }

    //////////////////////////////////////////////////////////////////////////////
}
