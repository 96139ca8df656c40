/*
 * Offers the ladder coil insertion command with fixed defaults: an "assignLD" modifier, an empty
 * name and Pos.End. ExecuteBatchSpecific hands the arguments to NWLEditor.InsertAssign. The reset
 * and set coil commands make the same InsertAssign call with the same Enabled logic. They differ
 * only in modifier, batch words, strings and icon.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class InsertLDAssignmentCommand

	[TypeGuid("{8049E5BC-5777-440a-991A-CEB553EE83E5}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_coil.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/insert_coil.htm")]
	public class InsertLDAssignmentCommand :  BaseNetworkCommand, IStandardCommand
	{	//Member
		private static readonly string [] BATCH_COMMAND = new string[]{"network","insertcoil"};

		#region IStandardCommand Members

		public string Description
		{
			get
			{
				return Strings.InsertCoilCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.InsertCoilCommand_Name;
			}
		}

		public override string OptionalModifierArgument
		{
			get
			{
				return "assignLD";
			}
		}

		public override string OptionalNameArgument
		{
			get
			{
				return string.Empty;
			}
		}

		public override Pos OptionalPositionArgument
		{
			get
			{
				return Pos.End;
			}
		}

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.InsertAssign(arguments);
        }

		public override System.Drawing.Icon SmallIcon
		{
			get
            {
                return Icons.NWLCoilSmall;
			}
		}

		#endregion

        /// <summary>
        /// The command is hidden only when an editor is in front and its view is not LD. With no
        /// editor in front, or in LD view, the base rule decides. Enabled is not consulted here,
        /// unlike in InsertContact.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor editor = Common.NWLEditorInFront;
            if (editor != null && editor.View != NWLDisplayMode.LD)
            {
                return false;
            }

            return base.IsVisible(bContextMenu);
        }

		/// <summary>
		/// Enabled has no LD mode check of its own. A connector cell is decided by AcceptsCoil
		/// alone. Otherwise a network cell, a contact that is a coil, or an execution control cell
		/// enables the command.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				if(base.Enabled)
				{
                    AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
                    if(c != null)
                        return c.AcceptsCoil;

                    if(_cell is NWLNetworkCell)
                        return true;

                    NWLContactCell contact = _cell as NWLContactCell;
                    if(contact != null && contact.Coil == true)
                        return true;

                    if(_cell is NWLExecutionControlCell)
                        return true;
				}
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
