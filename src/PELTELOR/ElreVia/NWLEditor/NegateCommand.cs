/*
 * Decides when the negate command is offered and enabled, and passes its arguments unchanged to
 * NWLEditor.Negate. Enabled looks at the cell held in _cell, checking contacts, then connectors,
 * then execution control cells. SmallIcon picks an LD-specific icon only when an editor is in
 * front and Mode is LD.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class NegateCommand

	/// <summary>
	/// Toggles negation on the focused element. It appears in every view except IL.
	/// </summary>
	[TypeGuidAttribute("{F749F995-845E-440c-985B-D5D96480AEC2}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_negation.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Negation.htm")]

	public class NegateCommand :  BaseNetworkCommand, IStandardCommand
	{	//Member
		private static readonly string [] BATCH_COMMAND = new string[]{"network","negate"};

        #region IStandardCommand Members

		public override bool IsVisible(bool bContextMenu)
		{
            NWLEditor nwlEditor = Common.NWLEditorInFront;
            // With no editor in front, the base rule decides. In a context menu, a focused editor
            // and a true Enabled are also needed.
            if (nwlEditor == null)
            {
                return base.IsVisible(bContextMenu);
            }

            return nwlEditor.View != NWLDisplayMode.IL
                && (!bContextMenu || Common.FocusedNWLEditor != null)
                && (!bContextMenu || Enabled);
		}

		public string Description
		{
			get
			{
				return Strings.NegateCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.NegateCommand_Name;
			}
		}

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.Negate(arguments);
        }

        public override System.Drawing.Icon SmallIcon
		{
			get
            {
                // Because the || short-circuits, Mode is read only when an editor is in front.
                if(Common.NWLEditorInFront == null || Mode != NWLDisplayMode.LD )
                    return Icons.NWLNegateSmall;
                else
                    return Icons.NWLLDNegateSmall;
			}
		}

		#endregion

        public override bool Enabled
        {
            get
            {
                if(base.Enabled)
                {
                    // Any contact qualifies, whether it is a coil or not.
                    if(_cell is NWLContactCell)
                        return true;

                    AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
                    if(c != null)
                    {
                        // An already negated connector returns true before the branch and brace
                        // checks, so those checks never disable it.
                        if(c.Negation)
                            return true;

                        if((_cell as NWLBranchConnectorCell != null) && !c.Input)
                            return false;

                        if(_cell as NWLBraceConnectorCell != null)
                            return false;

                        // The remaining connectors are enabled when their Boolean value is unknown
                        // or true. For example, Boolean null gives true and Boolean false gives
                        // false.
                        return !c.Boolean.HasValue || (bool)c.Boolean;
                    }

                    // Reached only when _cell is not a connector.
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
