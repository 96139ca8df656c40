/*
 * Four editor commands: normalize networks, update all parameters, connect and disconnect. Each
 * passes its batch execution, with the raw arguments, to one NWLEditor method. Each takes its name
 * and description from the engine's string resources and its icon from an embedded resource, and
 * exposes a two-word batch command. Enabled always requires a focused NWLEditor whose
 * OnlineApplication is Guid.Empty; some commands add a check on the focused cell or view.
 * IsVisible always returns false for Connect and Disconnect.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using System.Drawing;

    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Commands;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.NWLObject;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.Controls;
    using PELTELOR.ElreVia.ToolBox;
    using PELTELOR.ElreVia.OnlineExpressionInterpreter;

    [AssociatedOnlineHelpTopic("elrevia.chm::/f_fbd_ld_il.htm")]
    [TypeGuid("{B14335B9-F9CD-44fa-9D3B-2D0E88F16F70}")]
    public class NormalizeNetworkCommand : BaseNetworkCommand, IStandardCommand
    {
        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLNormalizeNetworkCommand_Description");
            }
        }

        public override string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLNormalizeNetworkCommand_Name");
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// The arguments are passed to NormalizeNetworks without being checked here.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.NormalizeNetworks(arguments);
        }

        #endregion

        #region SmallIcon

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NWLEditor.Resources.NWLNormalizeNetworkSmall.ico"); }
        }

        #endregion

        #region Enabled

        public override bool Enabled
        {
            get
            {
                NWLEditor editor = Common.FocusedNWLEditor;

                // All four conditions must hold: an editor is focused, it is not online, its
                // focused cell is an NWLNetworkCell, and the view is not IL.
                return editor != null
                    && editor.OnlineState.OnlineApplication == Guid.Empty
                    && editor.FocusedCell is NWLNetworkCell
                    && editor.View != NWLDisplayMode.IL;
            }
        }

        #endregion

        #region BatchCommand

        /// <summary>
        /// A static array shared by all instances and returned as it is, not copied.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "network", "normalizenetwork" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
        #endregion
    }

    [TypeGuid("{3440F29E-D71F-4715-A72A-9A0D8C67E906}")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Update_all_parameters.htm")]
    public class UpdateAllParams : BaseNetworkCommand, IStandardCommand
    {
        #region IStandardCommand Members

        /// <summary>
        /// With no editor in front, the base class decides. Otherwise the command is hidden in IL
        /// view and when Ad.IsSafetyEditor is true. For a context menu it must also be enabled;
        /// elsewhere it can be visible while disabled.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor editor = Common.NWLEditorInFront;

            if (editor == null)
                return base.IsVisible(bContextMenu);

            return editor.View != NWLDisplayMode.IL
                && !Ad.IsSafetyEditor
                && (!bContextMenu || Enabled);
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UpdateAllParamsCommand_Description");
            }
        }

        public override string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UpdateAllParamsCommand_Name");
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.UpdateAllParams(arguments);
        }

        #endregion

        #region SmallIcon

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NWLEditor.Resources.NWLUpdateAllParamSmall.ico"); }
        }

        #endregion

        #region Enabled

        public override bool Enabled
        {
            get
            {
                // Only requires an offline focused editor, with no check on the focused cell or
                // view. Visibility reads Common.NWLEditorInFront while this reads
                // Common.FocusedNWLEditor, so the two checks can look at different editors.
                NWLEditor editor = Common.FocusedNWLEditor;

                return editor != null
                    && editor.OnlineState.OnlineApplication == Guid.Empty
                    ;
            }
        }

        #endregion

        #region BatchCommand

        /// <summary>
        /// Placed under project rather than network, unlike the other three commands.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "project", "updatedallparams" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
        #endregion
    }

    /// <summary>
    /// Connects 2 network cells through a connection line.
    /// </summary>
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Connect.htm")]
    [TypeGuid("{0032F780-19A7-48fc-A425-875F7A94FF52}")]
    public class Connect : BaseNetworkCommand, IStandardCommand
    {
        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ConnectCommand_Description");
            }
        }

        public override string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ConnectCommand_Name");
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.Connect(arguments);
        }

        /// <summary>
        /// Reports itself invisible for both context and non-context menus.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            return false;
        }

        #endregion

        #region SmallIcon

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NWLEditor.Resources.NWLConnectSmall.ico"); }
        }

        #endregion

        #region Enabled

        public override bool Enabled
        {
            get
            {
                NWLEditor editor = Common.FocusedNWLEditor;
                // Refuses while an online application is set, and then requires the focused cell
                // to be an AbstractNWLConnectorCell.
                if (editor == null || editor.OnlineState.OnlineApplication != Guid.Empty)
                    return false;
                if (!(editor.FocusedCell is AbstractNWLConnectorCell))
                    return false;

                return true;
            }
        }

        #endregion

        #region BatchCommand

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "connect" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
        #endregion
    }

    /// <summary>
    /// Disconnects 2 network cells.
    /// </summary>
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Disconnect.htm")]
    [TypeGuid("{08A9F07B-0F74-4cc0-8686-085BA3D5F8A4}")]
    public class Disconnect : BaseNetworkCommand, IStandardCommand
    {
        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DisconnectCommand_Description");
            }
        }

        public override string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DisconnectCommand_Name");
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.Disconnect(arguments);
        }
        /// <summary>
        /// Uses the same visibility and Enabled rules as Connect; only the editor method and the
        /// batch word differ.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            return false;
        }
        #endregion

        #region SmallIcon

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NWLEditor.Resources.NWLDisconnectSmall.ico"); }
        }

        #endregion

        #region Enabled

        public override bool Enabled
        {
            get
            {
                NWLEditor editor = Common.FocusedNWLEditor;
                if (editor == null || editor.OnlineState.OnlineApplication != Guid.Empty)
                    return false;
                if (!(editor.FocusedCell is AbstractNWLConnectorCell))
                    return false;

                return true;
            }
        }

        #endregion

        #region BatchCommand

        private static readonly string[] BATCH_COMMAND = new string[] { "network", "disconnect" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
        #endregion
    }



}
