/*
 * Offers the ladder paste-below command, built exactly like PasteAbove. It is visible only in a
 * front editor's LD view, enabled only on a non-coil contact in LD mode, and executed through
 * NWLEditor.LadderPaste with Pos.Down.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    [TypeGuidAttribute("{1B56DD12-8853-4946-BFB2-ACD130C29E79}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_paste_contacts_paste_below.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Paste_below.htm")]

	public class PasteBelow : BaseNetworkCommand, IStandardCommand
	{	//Member
		private static readonly string [] BATCH_COMMAND = new string[]{"network","pastebelow"};

        #region IStandardCommand Members

		public override bool IsVisible(bool bContextMenu)
		{
            NWLEditor nwlEditor = Common.NWLEditorInFront;
            // With no editor in front, the base rule decides. Otherwise LD view is required, and a
            // context menu also needs a focused editor and a true Enabled.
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
				return Strings.PasteBelowCommand_Description;
			}
		}

        public override string Name
        {
            get
            {
                return Strings.PasteBelowCommand_Name;
            }
        }

        public override bool Enabled
        {
            get
            {
                // Mode must be LD and _cell must be a contact that is not a coil; every other cell
                // disables the command.
                return base.Enabled && Mode == NWLDisplayMode.LD && (_cell is NWLContactCell && !((NWLContactCell)_cell).Coil);
            }
        }

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            // Pos.Down is the only value that sets this call apart from PasteAbove and PasteRight.
            editor.LadderPaste(arguments, Pos.Down);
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
