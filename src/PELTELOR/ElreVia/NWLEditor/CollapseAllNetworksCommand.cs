namespace PELTELOR.ElreVia.NWLEditor
{
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using System.Drawing;

	/// <summary>
	/// Represents a collapse all networks command.
	/// </summary>
	[TypeGuid("{A9E2C2B5-A245-46F1-8E42-482FFA31FA5D}")]
	[AssociatedOnlineHelpTopic("DIADesigner-AX.chm::/context_menu_settings.htm")]
	public class CollapseAllNetworksCommand : BaseNetworkCommand, IStandardCommand
	{
		/// <summary> The description of the command. </summary>
		public string Description
		{
			get
			{
				return Resources.CollapseAllNetworksCommand_Description;
			}
		}
		/// <summary>
		/// The name of the Command
		/// </summary>
		public override string Name
		{
			get
			{
				return Resources.CollapseAllNetworks;
			}
		}

        /// <summary>
        /// Return the small icon for the command.
        /// </summary>
        public override Icon SmallIcon
        {
            get
            {
                return Resources.CollapseAll;
            }
        }

		/// <summary>
		/// This command is enabled if the focused editor has at least one expanded network.
		/// </summary>
		public override bool Enabled
		{
			get
			{
                // Enabled only while the focused editor has an expanded network, so it greys out
                // once everything is collapsed or no editor has focus.
                return Common.FocusedNWLEditor != null
                    && Common.FocusedNWLEditor.HasNetworkExpanded;
			}
		}

		/// <summary>
		/// Batch scripts match this keyword pair to the command; changing either word breaks
		/// existing scripts.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = { "network", "collapseallnetwork" };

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
			// True asks the editor to collapse; ExpandAllNetworksCommand passes false. A null
			// editor is ignored and arguments are never read.
			editor?.ExpandCollapseAllNetworkCommand(true);
		}
	}
}
