/*
 * Controls when the ladder command that inserts a contact is visible and enabled, and supplies its
 * default arguments. IsVisible limits it to a front editor in LD view; in a context menu it also
 * needs a focused editor and a true Enabled. Enabled inspects the cell held in _cell.
 * ExecuteBatchSpecific passes the arguments to NWLEditor.InsertContact with false as the second
 * argument.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class InsertContact
	[TypeGuidAttribute("{0F4655B0-906C-4c58-8C20-47417AF9A4A4}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_contact.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Contact.htm")]
	public class InsertContact :  BaseNetworkCommand, IStandardCommand
	{	//Member
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertcontact" };

		#region IStandardCommand Members

		public override bool IsVisible(bool bContextMenu)
		{
            NWLEditor nwlEditor = Common.NWLEditorInFront;
            // With no editor in front, the base rule alone decides visibility.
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
				return Strings.InsertContactCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.InsertContactCommand_Name;
			}
		}

        public override bool Enabled
        {
            get
            {
                // LD mode is required. A connector cell is decided by its AcceptsContact alone and
                // never reaches the later checks, so the order of these tests matters.
                if (base.Enabled && Mode == NWLDisplayMode.LD)
                {
                    AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
                    if (c != null)
                        return c.AcceptsContact;

                    if (_cell is NWLContactCell && !((NWLContactCell)_cell).Coil)
                        return true;

                    if (_cell is NWLNetworkCell)
                        return true;

                    // A cell with a related cell counts when its main related cell is a non-coil
                    // contact. The null test must come first because the short-circuiting && keeps
                    // the Coil read from running on a missing contact.
                    if ((_cell is IHasRelatedCell) && ((_cell as IHasRelatedCell).MainRelatedCell as NWLContactCell != null)
                            && !((_cell as IHasRelatedCell).MainRelatedCell as NWLContactCell).Coil)
                        return true;
                }
                return false;
            }
        }

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.InsertContact(arguments, false);
        }

        /// <summary>
        /// Fixed default modifier, with an empty default name. LDInsertNegatedContact makes the
        /// same InsertContact call with "1" here instead.
        /// </summary>
        public override string OptionalModifierArgument
        {
            get
            {
                return "0";
            }
        }

        public override string OptionalNameArgument
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike InsertBranch there is no brace connector case. Anything other than a focused
        /// navigation connector in an offline LD editor gives Left.
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get
            {
                NWLEditor nwlEditor = Common.FocusedNWLEditor;
                if(nwlEditor != null && !nwlEditor.IsOnline && Mode == NWLDisplayMode.LD)
                {
                    GfxCell c = nwlEditor.FocusedCell;

                    if(c is NWLNavigationConnectorCell)
                        return (c as NWLNavigationConnectorCell).Position;
                }
                return Pos.Left;
            }
        }

        public override System.Drawing.Icon SmallIcon
        {
            get
            {
                return Icons.NWLContactSmall;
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
	#endregion
}
