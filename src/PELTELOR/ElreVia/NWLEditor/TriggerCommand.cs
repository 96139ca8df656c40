/*
 * Decides when the edge detection command is offered and enabled. It passes the arguments, with a
 * fixed default modifier of "1", to NWLEditor.Trigger. Enabled first checks connectors for
 * existing edges, Boolean value and kind, then falls back to contacts. SmallIcon switches to an LD
 * icon only when an editor is in front and Mode is LD.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Actions;
using PELTELOR.ElreVia.Compiler;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Online;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ComponentModelWin;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class TriggerCommand

	/// <summary>
	/// Sets edge detection on an element. It appears in every view except IL.
	/// </summary>
	[TypeGuidAttribute("{BBEFD975-2BCE-4e70-959F-8FF2D29E9D96}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_edge_detection.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Edge_Detection.htm")]
	public class TriggerCommand :  BaseNetworkCommand, IStandardCommand
	{	//Member

		private static readonly string [] BATCH_COMMAND = new string[]{"network","trigger"};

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
				return Strings.TriggerCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.TriggerCommand_Name;
			}
		}

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.Trigger(arguments);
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
                // Because the || short-circuits, Mode is read only when an editor is in front.
                if(Common.NWLEditorInFront == null || Mode != NWLDisplayMode.LD)
                    return Icons.NWLTriggerSmall;
                else
                    return Icons.NWLLDTriggerSmall;
			}
		}

		#endregion

        public override bool Enabled
        {
            get
            {
                if(base.Enabled)
                {
                    AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
                    if(c != null)
                    {
                        // A connector with a falling or rising edge already set stays enabled,
                        // whatever its direction or kind.
                        if(c.Ftrig || c.Rtrig)
                            return true;

                        // Otherwise the connector needs a known Boolean value of true and must be
                        // a box input, an operand output or a main connector. For example, a box
                        // output with Boolean true is not enabled here and falls through to the
                        // contact check.
                        if(c.Boolean.HasValue && (bool)c.Boolean)
                        {
                            if((_cell is NWLBoxConnectorCell && c.Input) ||
                                (_cell is NWLOperandConnectorCell && !c.Input) ||
                                _cell is NWLMainConnectorCell)
                                    return true;
                        }
                    }

                    // A non-coil contact enables the command. Coils are excluded, the reverse of
                    // SetResetCommand.
                    NWLContactCell contact = _cell as NWLContactCell;
                    if(contact != null && contact.Coil == false)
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
