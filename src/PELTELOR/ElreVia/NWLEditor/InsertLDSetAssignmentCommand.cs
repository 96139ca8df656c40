/*
 * Offers the ladder set coil insertion command with fixed defaults: a "setLD" modifier, an empty
 * name and Pos.End. ExecuteBatchSpecific forwards the arguments to NWLEditor.InsertAssign, the
 * same call the plain and reset coil commands make. Its visibility and enablement rules match
 * theirs line for line.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class InsertLDSetAssignmentCommand

	[TypeGuid("{E9D08357-25BE-4b20-A312-198F879462B6}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_set_coil.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/insert_set_coil.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/insert_set_coil.htm")]
	public class InsertLDSetAssignmentCommand : BaseNetworkCommand, IStandardCommand
	{	//Member
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertsetcoil" };

		#region IStandardCommand Members

		public string Description
		{
			get
			{
				return Strings.InsertSetCoilCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.InsertSetCoilCommand_Name;
			}
		}

		public override string OptionalModifierArgument
		{
			get
			{
				return "setLD";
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
                return Icons.NWLCoilSetSmall;
			}
		}

		#endregion


        /// <summary>
        /// An editor in front with a non-LD view hides the command outright. Otherwise the base
        /// rule decides, and Enabled plays no part in visibility here.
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
		/// Enabled does not test Mode. A connector returns its AcceptsCoil value without further
		/// checks. Among other cells, only a network cell, a contact marked as a coil or an
		/// execution control cell enables the command.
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
