namespace PELTELOR.ElreVia.NWLEditor
{
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using System.Drawing;

	/// <summary>
	/// A command to expand all networks in a NWLEditor.
	/// </summary>
	[TypeGuid("{9ECA40C5-0887-4D33-BFA6-6D2E53BBA862}")]
	[AssociatedOnlineHelpTopic("DIADesigner-AX.chm::/context_menu_settings.htm")]
	public class ExpandAllNetworksCommand : BaseNetworkCommand, IStandardCommand
	{
		/// <summary> The description of the command. </summary>
		public string Description
		{
			get
			{
				return Resources.ExpandAllNetworksCommand_Description;
			}
		}
		/// <summary>
		/// The name of the Command
		/// </summary>
		public override string Name
		{
			get
			{

				return Resources.ExpandAllNetworks;
			}
		}

        /// <summary>
        /// Return the small icon for the command.
        /// </summary>
        public override Icon SmallIcon
        {
            get
            {
                return Resources.ExpandAll;
            }
        }

		/// <summary>
		/// This command is enabled if the focused editor has at least one collapsed network.
		/// </summary>
		public override bool Enabled
		{
			get
			{
                // Enabled only while the focused editor has a collapsed network, the mirror of the
                // collapse-all command.
                return Common.FocusedNWLEditor != null
                    && Common.FocusedNWLEditor.HasNetworkCollapsed;
			}
		}

		/// <summary>
		/// Batch scripts match this keyword pair to the command; changing either word breaks
		/// existing scripts.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = { "network", "expandallnetwork" };

		/// <summary> The batch command. </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		/// <summary>
		/// Executes this command in batch mode.
		/// </summary>
		/// <param name="editor"> The Editor to execute the batch command with. </param>
		/// <param name="arguments"> The arguments. </param>
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			// False asks the editor to expand; CollapseAllNetworksCommand passes true. A null
			// editor is ignored and arguments are never read.
			editor?.ExpandCollapseAllNetworkCommand(false);
		}
	}
}
