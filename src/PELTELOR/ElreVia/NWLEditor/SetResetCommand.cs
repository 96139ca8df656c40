/*
 * Decides when the set/reset command is offered and enabled. It passes the arguments to
 * NWLEditor.SetReset with a fixed default modifier of "1". Enabled accepts only coil contacts and
 * two kinds of connector. The icon is the same in every view.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class SetResetCommand

	[TypeGuidAttribute("{EB93457F-CA4E-4454-9227-26FBA297A10D}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_set_reset.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Set_Reset.htm")]

	public class SetResetCommand :  BaseNetworkCommand, IStandardCommand
	{	//Member

		/// <summary>
		/// Batch words "network","set", returned by BatchCommand.
		/// </summary>
		private static readonly string [] BATCH_COMMAND = new string[]{"network","set"};

		#region IStandardCommand Members

		public override bool IsVisible(bool bContextMenu)
		{
            NWLEditor nwlEditor = Common.NWLEditorInFront;
            // Without an editor in front, the base rule alone decides.
            if (nwlEditor == null)
            {
                return base.IsVisible(bContextMenu);
            }

            // In a context menu, the command also needs a focused editor and must be enabled. It
            // is hidden in IL view.
            return nwlEditor.View != NWLDisplayMode.IL
                && (!bContextMenu || Common.FocusedNWLEditor != null)
                && (!bContextMenu || Enabled);
		}

		public string Description
		{
			get
			{
				return Strings.SetCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.SetCommand_Name;
			}
		}

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.SetReset(arguments);
        }

        public override string OptionalModifierArgument
        {
            get
            {
                return "1";
            }
        }

        public override System.Drawing.Icon SmallIcon
		{
			get
            {
                return Icons.NWLSetResetSetSmall;
			}
		}

		#endregion

        public override bool Enabled
        {
            get
            {
                if(base.Enabled)
                {
                    // Unlike the contact insertion commands, only a contact that is a coil
                    // qualifies here.
                    NWLContactCell contact = _cell as NWLContactCell;
                    if(contact != null && contact.Coil == true)
                        return true;

                    if(_cell is AbstractNWLConnectorCell)
                    {
                        AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
                        // Operand connectors qualify on the input side. Box connectors qualify
                        // only on the output side, and only when they accept an operand and have a
                        // known Boolean value of true; Boolean null or false leaves a box output
                        // disabled.
                        if(c is NWLOperandConnectorCell && c.Input)
                            return true;

                        if(c is NWLBoxConnectorCell && !c.Input && c.AcceptsOperand && c.Boolean.HasValue && (bool)c.Boolean)
                            return true;
                    }
                }
                // Every other cell, including a non-coil contact or an operand output, leaves the
                // command disabled.
                return false;
            }
        }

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
	#endregion
}
