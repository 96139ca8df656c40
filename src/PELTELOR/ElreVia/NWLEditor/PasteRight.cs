/*
 * Offers the ladder paste-right command, following the same pattern as PasteAbove and PasteBelow.
 * It is shown only in a front editor's LD view and enabled only on a non-coil contact in LD mode.
 * ExecuteBatchSpecific runs NWLEditor.LadderPaste with Pos.Right.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    [TypeGuidAttribute("{182EEB9A-1B55-4e6d-B1D7-BC7319D0F196}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_paste_contacts_paste_right_after.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Paste_right_after.htm")]

	public class PasteRight : BaseNetworkCommand, IStandardCommand
	{	//Member
		private static readonly string [] BATCH_COMMAND = new string[]{"network","pasteright"};

        #region IStandardCommand Members

        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor nwlEditor = Common.NWLEditorInFront;
            // The base rule decides only when no editor is in front. Otherwise LD view is
            // required, and a context menu also needs a focused editor and a true Enabled.
            if (nwlEditor == null)
            {
                return base.IsVisible(bContextMenu);
            }

            return nwlEditor.View == NWLDisplayMode.LD
                && (!bContextMenu || Common.FocusedNWLEditor != null)
                && (!bContextMenu || Enabled);
        }

		public string Description
		{
			get
			{
				return Strings.PasteRightCommand_Description;
			}
		}

        public override string Name
        {
            get
            {
                return Strings.PasteRightCommand_Name;
            }
        }

        public override bool Enabled
        {
            get
            {
                // All three conditions must hold; a coil contact or any non-contact cell leaves
                // the command disabled.
                return base.Enabled && Mode == NWLDisplayMode.LD && (_cell is NWLContactCell && !((NWLContactCell)_cell).Coil);
            }
        }

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            // Pos.Right is the only value that sets this call apart from the other two paste
            // commands.
            editor.LadderPaste(arguments, Pos.Right);
        }

        public override System.Drawing.Icon SmallIcon
        {
            get
            {
                return null;
            }
        }
        #endregion

        #region BatchCommand

        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        #endregion
   }
}
