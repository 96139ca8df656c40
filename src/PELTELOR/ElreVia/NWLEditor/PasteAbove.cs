/*
 * Offers the ladder paste-above command. It is visible only in a front editor's LD view; in a
 * context menu it also needs a focused editor and a true Enabled. It is enabled only on a non-coil
 * contact in LD mode, and runs through NWLEditor.LadderPaste with Pos.Up.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
    [TypeGuidAttribute("{60574203-D998-4709-8AF5-996BB8133F65}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_paste_contacts_paste_above.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Paste_above.htm")]

	public class PasteAbove : BaseNetworkCommand, IStandardCommand
	{	//Member
		/// <summary>
		/// Word pair that BatchCommand returns for this command.
		/// </summary>
		private static readonly string [] BATCH_COMMAND = new string[]{"network","pasteabove"};

        #region IStandardCommand Members

		public override bool IsVisible(bool bContextMenu)
		{
            NWLEditor nwlEditor = Common.NWLEditorInFront;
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
				return Strings.PasteAboveCommand_Description;
			}
		}

        public override string Name
        {
            get
            {
                return Strings.PasteAboveCommand_Name;
            }
        }

        public override bool Enabled
		{
			get
			{
                // Both the mode and the cell must match. A coil contact, a connector or any other
                // kind of cell disables the command.
                return base.Enabled && Mode == NWLDisplayMode.LD && (_cell is NWLContactCell && !((NWLContactCell)_cell).Coil);
			}
		}

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            // Pos.Up is the only value that sets this call apart from PasteBelow and PasteRight.
            editor.LadderPaste(arguments, Pos.Up);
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
