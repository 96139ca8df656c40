/*
 * Decides when the branch insertion command can run and where it inserts, then hands the work to
 * the editor. Enabled tests the cell held in _cell first against connector kinds and then against
 * a neighbouring contact. OptionalPositionArgument takes a default position from the focused
 * editor's focused cell. ExecuteBatchSpecific passes the arguments unchanged to
 * NWLEditor.InsertDemux.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class InsertBranch
	[TypeGuidAttribute("{D56FEFD5-F979-4f09-8D4E-51F1B6ECB70A}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_branch.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Branch.htm")]
	public class InsertBranch :  BaseNetworkCommand, IStandardCommand
	{	//Member
	    /// <summary>
	    /// Word pair that BatchCommand returns for this command.
	    /// </summary>
	    private static readonly string [] BATCH_COMMAND = new string[]{"network","insertbranch"};

		#region IStandardCommand Members

		public string Description
		{

			get
			{
				return Strings.InsertBranchCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.InsertBranchCommand_Name;
			}
		}

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.InsertDemux(arguments);
        }

        /// <summary>
        /// Only a focused, offline editor in LD mode can change the default. For example, a focused
        /// output brace connector gives Right, while an input brace connector falls through to
        /// Left.
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get
            {
                NWLEditor nwlEditor = Common.FocusedNWLEditor;
                if(nwlEditor !=null && !nwlEditor.IsOnline && Mode == NWLDisplayMode.LD)
                {
                    GfxCell c = nwlEditor.FocusedCell;

                    if(c is NWLNavigationConnectorCell)
                        return (c as NWLNavigationConnectorCell).Position;

                    if(c is NWLBraceConnectorCell && !(c as NWLBraceConnectorCell).Input)
                        return Pos.Right;
                }
                return Pos.Left;
            }
        }

        public override System.Drawing.Icon SmallIcon
		{
			get
            {
                    return Icons.NWLBranchSmall;
			}
		}
		#endregion

        public override bool Enabled
		{
			get
			{
				if(base.Enabled)
                {
                    // A read-only top-level network disables the command before any connector or
                    // contact check is made.
                    if(_cell != null && _cell.TopLevelParent is NWLNetworkCell && (_cell.TopLevelParent as NWLNetworkCell).ReadOnly)
                        return false;

                    // A connector that accepts a branch enables the command only for the listed
                    // kinds and directions. Any other connector, even one that accepts a branch,
                    // falls through to the contact check below.
                    AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
                    if(c != null && c.AcceptsBranch)
                    {
                        if((c is NWLBoxConnectorCell && !c.Input)
                            || (c is NWLMainConnectorCell && Mode == NWLDisplayMode.LD)
                            || (c is NWLOperandConnectorCell && !c.Input)
                            || (c is NWLDropTargetConnectorCell) || (c is NWLTerminatorConnectorCell))
                                return true;
                    }

                    // The contact is _cell itself or, failing that, the connector's left cell. For
                    // example, an input box connector whose left cell is a non-coil contact with
                    // AllowSplit set still enables the command.
                    NWLContactCell contact = null;
                    NWLContactCell propCell = _cell as NWLContactCell;
                    if(propCell != null)
                        contact = propCell;
                    else if((c != null ? c.LeftCell : null) is NWLContactCell)
                        contact = (NWLContactCell)(c!=null ? c.LeftCell : null);

                    if(contact != null && contact.Coil == false && contact.AllowSplit)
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
