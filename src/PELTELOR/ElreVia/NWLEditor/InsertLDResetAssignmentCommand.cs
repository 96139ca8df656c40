/*
 * Offers the ladder reset coil insertion command with fixed defaults: a "resetLD" modifier, an
 * empty name and Pos.End. ExecuteBatchSpecific passes the arguments to NWLEditor.InsertAssign, the
 * same call the plain and set coil commands make. Visibility and enablement follow the same rules
 * as those two classes.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class InsertLDResetAssignmentCommand

	[TypeGuid("{A8C3E6B3-3A14-4a9b-A3EA-F47AE446C824}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_reset_coil.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/insert_reset_coil.htm")]
	public class InsertLDResetAssignmentCommand :  BaseNetworkCommand, IStandardCommand
	{	//Member
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertresetcoil" };

		#region IStandardCommand Members

		public string Description
		{
			get
			{
				return Strings.InsertResetCoilCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.InsertResetCoilCommand_Name;
			}
		}

		public override string OptionalModifierArgument
		{
			get
			{
				return "resetLD";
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
                return Icons.NWLCoilResetSmall;
			}
		}
		#endregion

        /// <summary>
        /// The command is hidden only when an editor is in front showing a view other than LD. In
        /// every other case, including no editor in front, the base rule decides, without
        /// consulting Enabled.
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
		/// There is no LD mode test here. A connector's AcceptsCoil answer is final. Other cells
		/// qualify only as a network cell, a coil contact or an execution control cell; a non-coil
		/// contact therefore stays disabled.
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
