/*
 * Offers the ladder command that inserts a negated contact. It mirrors InsertContact: the same
 * visibility rule, the same InsertContact(arguments, false) call and the same position logic. It
 * differs in passing "1" as the default modifier, and its Enabled omits the related-cell case.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NWLObject;



namespace PELTELOR.ElreVia.NWLEditor
{
	#region Class InsertNegatedContact
	[TypeGuidAttribute("{3AED1635-6D8A-4d26-B062-256E61AAF943}")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("elrevia.chm::/_cds_cmd_ld_insert_negated_contact.htm")]
    [Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.NWLEditor.FBDLD.chm::/insert_negated_contact.htm")]

	public class LDInsertNegatedContact :  BaseNetworkCommand, IStandardCommand
	{	//Member
        /// <summary>
        /// Word pair that BatchCommand returns for this command.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "insertnegatedcontact" };

        #region IStandardCommand Members

		public override bool IsVisible(bool bContextMenu)
		{
            NWLEditor nwlEditor = Common.NWLEditorInFront;
            // Without an editor in front the base rule decides. Otherwise LD view is required, and
            // a context menu also needs a focused editor and a true Enabled.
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
				return Strings.InsertNegatedContactCommand_Description;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.InsertNegatedContactCommand_Name;
			}
		}

        public override bool Enabled
        {
            get
            {
                // LD mode is required. Connectors are decided by AcceptsContact alone. Among other
                // cells only a non-coil contact or a network cell qualifies, so a cell that refers
                // to a contact only through IHasRelatedCell stays disabled here.
                if (base.Enabled && Mode == NWLDisplayMode.LD)
                {
                    AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
                    if (c != null)
                        return c.AcceptsContact;

                    if (_cell is NWLContactCell && !((NWLContactCell)_cell).Coil)
                        return true;

                    if (_cell is NWLNetworkCell)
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
        /// This is the one default that differs from InsertContact, which passes "0".
        /// </summary>
        public override string OptionalModifierArgument
        {
            get
            {
                return "1";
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
        /// A focused navigation connector in an offline LD editor supplies its own position; every
        /// other case gives Left.
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get
            {
                NWLEditor nwlEditor = Common.FocusedNWLEditor;
                if (nwlEditor != null && !nwlEditor.IsOnline && Mode == NWLDisplayMode.LD)
                {
                    GfxCell c = nwlEditor.FocusedCell;

                    if (c is NWLNavigationConnectorCell)
                        return (c as NWLNavigationConnectorCell).Position;
                }
                return Pos.Left;
            }
        }

        public override System.Drawing.Icon SmallIcon
        {
            get
            {
                return Icons.NWLContactNegatedSmall;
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
