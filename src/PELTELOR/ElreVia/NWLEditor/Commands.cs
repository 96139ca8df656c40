/*
 * Provides the network editor's menu and batch commands: contact inserts in three positions,
 * repair of an inconsistent implementation, an EN/ENO toggle for boxes, IL line insert and delete,
 * a hidden text change, switching the view between LD, FBD and IL, and a language model dialog.
 * Every class except the last derives from BaseNetworkCommand and works in two steps. IsVisible
 * and Enabled look at the editor in front, the focused editor and the cell in _cell to decide
 * whether the command is shown and usable. ExecuteBatchSpecific then passes the argument array on
 * to one NWLEditor method. The Optional...Argument overrides give the insert commands their
 * modifier and position: the negated contact uses "1" where the others use "0", with Right, Up or
 * Down. ViewLanguageModelCommand implements IStandardCommand directly, checks its own arguments
 * and sits under the "nwl" batch path instead of "network".
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using Strings = PELTELOR.ElreVia.NWLEditor.Strings;

namespace PELTELOR.ElreVia.NWLEditor
{
    #region InsertContactRight
    /// <summary>
    /// Inserts a contact on the right of a contact or above of a coil in an opened network
    /// </summary>
    [TypeGuid("{8C389D15-902B-4694-825E-1EB9EC36A1A0}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_contact_right.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/Insert_Contact_right.htm")]
    public class InsertContactRight : BaseNetworkCommand, IStandardCommand
    {
        #region ICommand Members

        /// <summary>
        /// With no editor in front, the base class decides. In an LD view the non-context menu
        /// (bContextMenu false) always shows the command. The context menu shows it only when an
        /// NWL editor has focus and Enabled is true. FBD and IL views hide it.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt == null)
            {
                return base.IsVisible(bContextMenu);
            }

            if (edt.View == NWLDisplayMode.LD)
            {
                // Example: bContextMenu true with no focused editor skips this block and ends at
                // return false, even in an LD view.
                if (!bContextMenu || Common.FocusedNWLEditor != null)
                {
                    // Inside this block bContextMenu false returns true without asking Enabled, so
                    // the item can appear while greyed out; only the context menu filters by
                    // Enabled.
                    return (!bContextMenu || this.Enabled);
                }
            }

            return false;
        }

        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.InsertContactRightCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.InsertContactRightCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// Requires base.Enabled and LD mode, then decides by the type of _cell. A connector defers
        /// entirely to AcceptsContact. A contact counts only if it is not a coil. Network and box
        /// cells always qualify, and so does a cell whose main related cell is a non-coil contact.
        /// Everything else, including a null _cell, returns false.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (base.Enabled && this.Mode == NWLDisplayMode.LD)
                {
                    // The as cast yields null for cells that are not connectors, so the branches
                    // below handle them. Testing connectors first means a connector's answer comes
                    // only from AcceptsContact, even if a later branch would match.
                    AbstractNWLConnectorCell connector = _cell as AbstractNWLConnectorCell;

                    if (connector != null)
                    {
                        // allow contact right only for Line segment and 2nd row under 2nd main stream connector (P00029189)
                        // or if currently in edit mode of an argument name in a column
                        return connector.AcceptsContact;
                    }
                    else if (_cell is NWLContactCell && !((NWLContactCell)_cell).Coil)
                    {
                        return true;
                    }
                    else if (_cell is NWLNetworkCell)
                    {
                        return true;
                    }
                    else if (_cell is NWLBoxCell) // allow contact right also above box (EN) (P00029189)
                    {
                        return true;
                    }
                    else if (_cell is IHasRelatedCell && (_cell as IHasRelatedCell).MainRelatedCell is NWLContactCell && !((_cell as IHasRelatedCell).MainRelatedCell as NWLContactCell).Coil)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Passes false as the second InsertContact argument; the three parallel commands pass true
        /// for the same call.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.InsertContact(arguments, false);
        }
        #endregion

        #region IBatchCommandOptionalArguments Members

        /// <summary>
        /// Modifier "0" is shared by the non-negated inserts; LDInsertNegatedContactParallelBelow
        /// is the only one here returning "1".
        /// </summary>
        public override string OptionalModifierArgument
        {
            get { return "0"; }
        }

        /// <summary>
        /// No name is preset for the inserted contact.
        /// </summary>
        public override string OptionalNameArgument
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Right is what sets this command apart from InsertContactParallel (Up) and
        /// InsertContactParallelBelow (Down).
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get { return Pos.Right; }
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLContactRightSmall; }
        }

        /// <summary>
        /// Static and readonly, so BatchCommand hands out the same array instance on every call;
        /// the two entries form the batch path network insertcontactright.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "insertcontactright" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion

    #region InsertContactParallel
    /// <summary>
    /// Inserts a parallel part with a contact above of a part (contact or box) in an opened network
    /// </summary>
    [TypeGuid("{57F76100-3AFA-4631-8D4C-244C02D4EED2}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_contact_parallel_below.htm")]
    [AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_contact_parallel_below.htm")]
    public class InsertContactParallel : BaseNetworkCommand, IStandardCommand
    {
        #region ICommand Members
        /// <summary>
        /// Same visibility rule as InsertContactRight: the non-context menu shows it in any LD
        /// view, while the context menu needs a focused editor and Enabled.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt == null)
            {
                return base.IsVisible(bContextMenu);
            }

            if (edt.View == NWLDisplayMode.LD)
            {
                if (!bContextMenu || Common.FocusedNWLEditor != null)
                {
                    return (!bContextMenu || this.Enabled);
                }
            }

            return false;
        }
        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.InsertContactParallelCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.InsertContactParallelCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// In LD mode three cases qualify. The first is a main connector whose
        /// AcceptsParallelContact is true. The second is a box that allows a parallel branch while
        /// exactly one cell is selected. The third is a non-coil contact. Other connector kinds,
        /// coils and network cells return false, which is narrower than InsertContactRight.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (base.Enabled && this.Mode == NWLDisplayMode.LD)
                {
                    AbstractNWLConnectorCell connector = _cell as AbstractNWLConnectorCell;
                    // For cells that are not connectors, connector is null and the is test is
                    // false, so the cast on the right is only reached for a real main connector.
                    if (connector is NWLMainConnectorCell && (connector as NWLMainConnectorCell).AcceptsParallelContact)
                    {
                        return true;
                    }
                    else if (_cell is NWLBoxCell && (_cell as NWLBoxCell).AllowParallelBranch && this.Editor.GfxEdControl.SelectedCells.Count == 1)
                    {
                        return true;
                    }
                    else if ((_cell as NWLContactCell) != null && !((NWLContactCell)_cell).Coil)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A box goes through InsertParallel to get a parallel branch. Anything else, such as a
        /// main connector or a contact, goes through InsertContact with true. The box test here
        /// reads editor.FocusedCell, while InsertContactParallelBelow tests _cell.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            if (editor.FocusedCell is NWLBoxCell)
            {
                editor.InsertParallel(arguments);
            }
            else
            {
                editor.InsertContact(arguments, true);
            }
        }
        #endregion

        #region IBatchCommandOptionalArguments Members

        public override string OptionalModifierArgument
        {
            get { return "0"; }
        }

        public override string OptionalNameArgument
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Up places the parallel part above, the only difference in optional arguments from
        /// InsertContactParallelBelow.
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get { return Pos.Up; }
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLContactParallelSmall; }
        }

        /// <summary>
        /// Batch path network insertcontactparallel, returned as the same shared array each time.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "insertcontactparallel" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion

    #region InsertContactParallelBelow
    /// <summary>
    /// Inserts a parallel part with a contact below of a part (contact or box) in an opened network
    /// </summary>
    [TypeGuid("{DF2A16C4-C74A-42d9-931C-2A009269C353}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_contact_parallel_below.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/insert_contact_parallel_below.htm")]
    public class InsertContactParallelBelow : BaseNetworkCommand, IStandardCommand
    {
        #region ICommand Members
        /// <summary>
        /// Same visibility rule as the other LD contact inserts: always in the non-context menu of
        /// an LD view, and in the context menu only with a focused editor and Enabled.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt == null)
            {
                return base.IsVisible(bContextMenu);
            }

            if (edt.View == NWLDisplayMode.LD)
            {
                if (!bContextMenu || Common.FocusedNWLEditor != null)
                {
                    return (!bContextMenu || this.Enabled);
                }
            }

            return false;
        }
        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.InsertContactParallelBelowCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.InsertContactParallelBelowCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// Same three enabling cases as InsertContactParallel: an accepting main connector, a
        /// single selected box that allows a parallel branch, or a non-coil contact.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (base.Enabled && this.Mode == NWLDisplayMode.LD)
                {
                    AbstractNWLConnectorCell connector = _cell as AbstractNWLConnectorCell;
                    if (connector is NWLMainConnectorCell && (connector as NWLMainConnectorCell).AcceptsParallelContact)
                    {
                        return true;
                    }
                    else if (_cell is NWLBoxCell && (_cell as NWLBoxCell).AllowParallelBranch && this.Editor.GfxEdControl.SelectedCells.Count == 1)
                    {
                        return true;
                    }
                    else if ((_cell as NWLContactCell) != null && !((NWLContactCell)_cell).Coil)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Chooses the path by the type of _cell: a box gets InsertParallel and every other cell
        /// gets InsertContact with true.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            if (_cell is NWLBoxCell)
            {
                editor.InsertParallel(arguments);
            }
            else
            {
                editor.InsertContact(arguments, true);
            }
        }
        #endregion

        #region IBatchCommandOptionalArguments Members
        public override string OptionalModifierArgument
        {
            get { return "0"; }
        }

        public override string OptionalNameArgument
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Down places the parallel part below the selected element; the rest of the optional
        /// arguments match InsertContactParallel.
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get { return Pos.Down; }
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLContactParallelBelowSmall; }
        }

        /// <summary>
        /// Batch path network insertcontactparallelbelow.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new [] { "network", "insertcontactparallelbelow" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion

    #region LDInsertNegatedContactParallelBelow
    /// <summary>
    /// Inserts a parallel part with a negated contact below of a contact in an opened network
    /// </summary>
    [TypeGuid("{6429BC1B-164B-48ae-ADC1-C41D837D5DBF}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_ld_insert_negated_contact_parallel_below.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/insert_negated_contact_parallel_below.htm")]
    public class LDInsertNegatedContactParallelBelow : BaseNetworkCommand, IStandardCommand
    {
        #region ICommand Members
        /// <summary>
        /// Visibility follows the same LD rule as the other contact inserts, with the narrower
        /// Enabled of this class deciding for context menus.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt == null)
            {
                return base.IsVisible(bContextMenu);
            }

            if (edt.View == NWLDisplayMode.LD)
            {
                if (!bContextMenu || Common.FocusedNWLEditor != null)
                {
                    return (!bContextMenu || this.Enabled);
                }
            }

            return false;
        }
        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.InsertNegatedContactParallelBelowCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.InsertNegatedContactParallelBelowCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members
        /// <summary>
        /// Only a non-coil contact in LD mode qualifies. Main connectors and boxes, which the other
        /// parallel commands accept, return false here. The cast after &amp;&amp; runs only once
        /// _cell is known to be an NWLContactCell.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return (base.Enabled && this.Mode == NWLDisplayMode.LD && _cell is NWLContactCell && !((NWLContactCell)_cell).Coil);
            }
        }

        /// <summary>
        /// Because Enabled admits only contacts, there is no box branch to InsertParallel as in the
        /// other parallel commands.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.InsertContact(arguments, true);
        }
        #endregion

        #region IBatchCommandOptionalArguments Members
        /// <summary>
        /// "1" is the modifier that distinguishes the negated contact from the plain parallel-below
        /// insert, which uses "0" with the same Down position.
        /// </summary>
        public override string OptionalModifierArgument
        {
            get { return "1"; }
        }

        public override string OptionalNameArgument
        {
            get { return string.Empty; }
        }

        public override Pos OptionalPositionArgument
        {
            get { return Pos.Down; }
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLContactParallelNegatedSmall; }
        }

        /// <summary>
        /// Batch path network insertnegatedcontactparallelbelow.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "insertnegatedcontactparallelbelow" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion

    #region RepairCommand
    /// <summary>
    /// Repair all broken parts in a POUImpl and on reopen the NWLEditor
    /// </summary>
    [TypeGuid("{C88FCE6E-76B5-41d3-982D-07E7AEABFFF5}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_repair_pou.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Repair_parameters.htm")]
    public class RepairCommand : BaseNetworkCommand, IStandardCommand
    {
        #region ICommand Members
        /// <summary>
        /// When the edited object implements IConsistent, visibility follows its state: shown while
        /// IsConsistent is false and hidden once it is true. With no edited object, or one that
        /// does not implement IConsistent, the base class decides. Enabled is not consulted, and
        /// bContextMenu only matters in the base call.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            INWLImplementationObject current = Common.EditedNWLObject;

            if (current != null && current is IConsistent)
            {
                return !(current as IConsistent).IsConsistent;
            }

            return base.IsVisible(bContextMenu);
        }
        #endregion

        #region ISpecificPOUCommand Members

        public string Description
        {
            get
            {
                return Strings.RepairCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.RepairCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// Hands the raw batch arguments to editor.Repair without any checks here.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.Repair(arguments);
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLRepairSmall; }
        }

        /// <summary>
        /// Batch path network repair.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "repair" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion

    #region AddEN
    /// <summary>
    /// Inserts EN/ENO in an opened network for a selected box
    /// </summary>
    [TypeGuid("{C149BB3A-494F-48fa-A3BB-0DE28140FBE8}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box_with_en_eno.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/en_eno.htm")]
    public class AddEN : BaseNetworkCommand, IToggleCommand, IHasConditionalVisibility
    {
        #region ICommand Members
        /// <summary>
        /// With an editor in front, the command is shown in any view except IL, and only while
        /// Enabled holds. Enabled also requires the OEM switch and a box cell, and bContextMenu
        /// plays no part. With no editor in front, the base class decides.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt == null)
            {
                return base.IsVisible(bContextMenu);
            }

            return edt.View != NWLDisplayMode.IL && Enabled;
        }
        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.AddENCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.AddENCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.AddEN(arguments);
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLAddENSmall; }
        }

        /// <summary>
        /// Evaluated left to right with short-circuiting. HasValue comes before GetBoolValue, so
        /// the boolean is read only when the EnableToggleEnEnoCommand key exists under "NWL".
        /// Example: the key is present but false, so the command stays disabled even when a box is
        /// focused.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled                     // focused NWL editor exists and language managment is valid
                    && APEnvironment.Engine.OEMCustomization.HasValue("NWL", "EnableToggleEnEnoCommand") // activated via OEM
                    && APEnvironment.Engine.OEMCustomization.GetBoolValue("NWL", "EnableToggleEnEnoCommand")
                    && _cell is NWLBoxCell;                     // focused cell is a box cell
            }
        }

        /// <summary>
        /// Batch path network adden.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "adden" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// Checked means the focused box already has both EN and ENO text cells among its child
        /// cells. Without a focused editor or a box in _cell the toggle reads unchecked.
        /// </summary>
        public bool Checked
        {
            get
            {
                if (Common.FocusedNWLEditor != null && _cell is NWLBoxCell)
                {
                    bool hasEN = false;
                    bool hasEno = false;
                    // Both flags use ||, so once a flag is true later cells are not compared for
                    // it. The loop still visits every child cell.
                    foreach (GfxCell cell in _cell.Cells)
                    {
                        // The comparisons are exact and case-sensitive: a text cell reading "en"
                        // or "EN1" does not count. A box with EN but no ENO reports false.
                        hasEN = hasEN || (cell is NWLTextCell && cell.Text == "EN");
                        hasEno = hasEno || (cell is NWLTextCell && cell.Text == "ENO");
                    }
                    return hasEN && hasEno;
                }
                return false;
            }
        }

        /// <summary>
        /// False: unlike the three view commands, which return true, this toggle is not shown as a
        /// radio choice.
        /// </summary>
        public bool RadioCheck
        {
            get { return false; }
        }
        /// <summary>
        /// Uses the same two-step OEM test as Enabled. The command stays hidden unless
        /// EnableToggleEnEnoCommand exists under "NWL" and is true, so a missing key hides it just
        /// as a false value does.
        /// </summary>
        public bool Hidden
        {
            get
            {
                // activated via OEM
                if(APEnvironment.Engine.OEMCustomization.HasValue("NWL", "EnableToggleEnEnoCommand") 
                    && APEnvironment.Engine.OEMCustomization.GetBoolValue("NWL", "EnableToggleEnEnoCommand"))
                return false;
                else
                return true;
            }
        }
    }
    #endregion

    #region InsertILLine
    /// <summary>
    /// Inserts an IL line at the caret position
    /// </summary>
    [TypeGuid("{E0A53B0F-161C-4119-93D8-FFBEEC57EE63}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_il_insert_il_line_below.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_IL_line_below.htm")]
    public class InsertILLine : BaseNetworkCommand, IStandardCommand
    {
        #region ICommand Members

        /// <summary>
        /// Shown only when the editor in front is in IL view. The context menu additionally needs a
        /// focused editor. Unlike the LD inserts, Enabled is not part of the visibility test.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt == null)
            {
                return base.IsVisible(bContextMenu);
            }

            return edt.View == NWLDisplayMode.IL && (!bContextMenu || Common.FocusedNWLEditor != null);
        }

        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.InsertILLineCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.InsertILLineCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// Forwards the argument array unchanged to editor.InsertILLine.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.InsertILLine(arguments);
        }

        #endregion

        #region IBatchCommandOptionalArguments Members

        /// <summary>
        /// Down is the only optional argument overridden here; modifier and name keep the base
        /// class values.
        /// </summary>
        public override Pos OptionalPositionArgument
        {
            get { return Pos.Down; }
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLInsertILLineSmall; }
        }

        /// <summary>
        /// Batch path network insertilline.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "insertilline" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion

    #region DeleteILLine
    /// <summary>
    /// Deletes an IL line network depending on the caret position
    /// </summary>
    [TypeGuid("{ED36BE20-2E35-46de-A1E9-939C104BE5B5}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_il_delete_il_line.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Delete_IL_line.htm")]
    public class DeleteILLine : BaseNetworkCommand, IStandardCommand
    {
        #region ICommand Members
        /// <summary>
        /// Same rule as InsertILLine: IL view only, plus a focused editor when asked for the
        /// context menu.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt == null)
            {
                return base.IsVisible(bContextMenu);
            }

            return edt.View == NWLDisplayMode.IL && (!bContextMenu || Common.FocusedNWLEditor != null);
        }
        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.DeleteILLineCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.DeleteILLineCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// Forwards the argument array unchanged to editor.DeleteILLine.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.DeleteILLine(arguments);
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLDeleteILLineSmall; }
        }

        /// <summary>
        /// Batch path network deleteilline.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "deleteilline" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion

    #region ChangeText
    /// <summary>
    /// Batch-Only command
    /// changetext "text" networkid x y z w
    /// </summary>
    [TypeGuid("{1675E063-0EB0-400c-9D13-EB22410ABCC3}")]
    public class ChangeText : BaseNetworkCommand, IStandardCommand, IHasConditionalVisibility
    {
        #region ICommand Members
        /// <summary>
        /// Returns false for both the context menu and other menus, so this command has no menu
        /// entry.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            return false;
        }
        #endregion

        #region IStandardCommand Members

        public string Description
        {
            get
            {
                return Strings.ChangeTextCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.ChangeTextCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members

        /// <summary>
        /// Keeps only arguments[0], the text, in a new list and passes that list to
        /// GetSelectionAsArgument, which receives it after the text. The resulting array goes to
        /// ChangeText with false. Any arguments after the first are dropped, and the selection
        /// stands in their place. A null editor makes this a no-op, while an empty arguments array
        /// makes arguments[0] throw.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            if (editor != null)
            {
                LList<string> completeArg = new LList<string>();
                completeArg.Add(arguments[0]);
                editor.GetSelectionAsArgument(completeArg, false);
                editor.ChangeText(completeArg.ToArray(), false);
            }
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return Icons.NWLChangeTextSmall; }
        }

        /// <summary>
        /// Batch path network changetext.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "changetext" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// Always true, in line with IsVisible returning false.
        /// </summary>
        public bool Hidden
        {
            get { return true; }
        }
    }
    #endregion

    #region ViewAsLD
    /// <summary>
    /// Switches the view of the network to LD
    /// </summary>
    [TypeGuid("{E3245D0E-49BC-4272-9D6A-A49C7C65FBD9}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_view_ladder_logic.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/View_as_ladder_logic.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/View_as_ladder_logic.htm")]
    public class ViewAsLD : BaseNetworkCommand, IToggleCommand
    {
        #region ICommand Members
        /// <summary>
        /// Shown only outside context menus, and only when both the base check and Enabled pass;
        /// base.IsVisible runs first and short-circuits Enabled.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            return (!bContextMenu && (base.IsVisible(bContextMenu)) && this.Enabled);
        }
        #endregion

        #region ISpecificPOUCommand Members

        public string Description
        {
            get
            {
                return Strings.ViewAsLadderCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.ViewAsLadderCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members
        /// <summary>
        /// Needs an editor in front and no OEM override. The view is blocked only when
        /// ImplementationDisabledLD exists under "NWL" and is true, so a missing key allows LD.
        /// base.Enabled is not called.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (Common.NWLEditorInFront != null)
                {
                    if (APEnvironment.Engine.OEMCustomization.HasValue("NWL", "ImplementationDisabledLD")
                        && APEnvironment.Engine.OEMCustomization.GetBoolValue("NWL", "ImplementationDisabledLD"))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Targets the editor in front and runs GeneralActionsBeforeCommand(true) before the view
        /// is switched. With no editor in front nothing happens.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt != null)
            {
                edt.GeneralActionsBeforeCommand(true);
                ExecuteBatchSpecific(edt, arguments);
            }
        }

        /// <summary>
        /// Assigns View directly. The GeneralActionsBeforeCommand step happens only when entering
        /// through ExecuteBatch.
        /// </summary>
        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.View = NWLDisplayMode.LD;
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Batch path network viewasladder.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "viewasladder" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// Reads the editor in front, so the mark follows that editor even while another one has
        /// focus.
        /// </summary>
        public bool Checked
        {
            get
            {
                NWLEditor edt = Common.NWLEditorInFront;
                return (edt != null && edt.View == NWLDisplayMode.LD);
            }
        }

        /// <summary>
        /// True, as for ViewAsFBD and ViewAsIL, so the view choices are displayed as radio items.
        /// </summary>
        public bool RadioCheck
        {
            get { return true; }
        }
    }
    #endregion

    #region ViewAsFBD
    /// <summary>
    /// Switches the view of the network to FBD
    /// </summary>
    [TypeGuid("{13E3C3BF-8A66-4bf3-AFDE-69E6A3B09C53}")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/_cds_cmd_fbd_ld_il_view_as_function_block_diagram.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/View_as_function_block_diagram.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/View_as_function_block_diagram.htm")]
    public class ViewAsFBD : BaseNetworkCommand, IToggleCommand
    {
        #region ICommand Members
        /// <summary>
        /// Same rule as ViewAsLD: never in context menus, and otherwise only when the base check
        /// and Enabled both pass.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            return (!bContextMenu && (base.IsVisible(bContextMenu)) && this.Enabled);
        }
        #endregion

        #region ISpecificPOUCommand Members

        public string Description
        {
            get
            {
                return Strings.ViewAsFBDCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.ViewAsFBDCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members
        /// <summary>
        /// Mirrors ViewAsLD with the key ImplementationDisabledFBD. The command is disabled only
        /// when that key exists and is true; with no editor in front it returns false.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (Common.NWLEditorInFront != null)
                {
                    if (APEnvironment.Engine.OEMCustomization.HasValue("NWL", "ImplementationDisabledFBD")
                        && APEnvironment.Engine.OEMCustomization.GetBoolValue("NWL", "ImplementationDisabledFBD"))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs GeneralActionsBeforeCommand(true) on the editor in front before switching, and does
        /// nothing with no editor in front.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt != null)
            {
                edt.GeneralActionsBeforeCommand(true);
                ExecuteBatchSpecific(edt, arguments);
            }
        }

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.View = NWLDisplayMode.FBD;
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Batch path network viewasfbd.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "viewasfbd" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// Checked when the editor in front currently shows FBD; false with no editor in front.
        /// </summary>
        public bool Checked
        {
            get
            {
                NWLEditor edt = Common.NWLEditorInFront;
                return (edt != null && edt.View == NWLDisplayMode.FBD);
            }
        }

        public bool RadioCheck
        {
            get { return true; }
        }
    }
    #endregion

    #region ViewAsIL
    /// <summary>
    /// Switches the view of the network to IL
    /// </summary>
    [TypeGuid("{F2D9D994-7393-43c4-9283-538C8F219761}")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/_cds_cmd_fbd_ld_il_view_as_instruction_list.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/View_as_instruction_list.htm")]
    public class ViewAsIL : BaseNetworkCommand, IToggleCommand
    {
        #region ICommand Members
        public override bool IsVisible(bool bContextMenu)
        {
            return (!bContextMenu && (base.IsVisible(bContextMenu)) && this.Enabled);
        }
        #endregion

        #region ISpecificPOUCommand Members

        public string Description
        {
            get
            {
                return Strings.ViewAsILCommand_Description;
            }
        }

        public override string Name
        {
            get
            {
                return Strings.ViewAsILCommand_Name;
            }
        }

        #endregion

        #region BaseNetworkCommand Members
        /// <summary>
        /// Uses Common.IsILDisabled instead of the OEM key pair. When IsILDisabled returns true,
        /// bDisabled decides: true disables the command, and false enables it only if the editor
        /// already ContainsILNetwork. When IsILDisabled returns false, the command is enabled. With
        /// no editor in front it is always disabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                NWLEditor edt = Common.NWLEditorInFront;

                if (edt != null)
                {
                    bool bDisabled = false;
                    if (Common.IsILDisabled(out bDisabled))
                    {
                        if (bDisabled)
                        {
                            return false;
                        }
                        else
                        {
                            return edt.ContainsILNetwork;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same sequence as the LD and FBD variants: GeneralActionsBeforeCommand(true) on the
        /// editor in front, then the view switch.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            NWLEditor edt = Common.NWLEditorInFront;

            if (edt != null)
            {
                edt.GeneralActionsBeforeCommand(true);
                ExecuteBatchSpecific(edt, arguments);
            }
        }

        public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
        {
            editor.View = NWLDisplayMode.IL;
        }
        #endregion

        public override System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Batch path network viewasil.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "network", "viewasil" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public bool Checked
        {
            get
            {
                // Unlike the LD and FBD variants, this checks the focused editor, not the editor
                // in front. The check mark can therefore differ from those while the focus lies
                // elsewhere. (Mode is only refreshed by base.Enabled, which Enabled here does not
                // call, so the view is read from the editor.)
                return Common.FocusedNWLEditor != null && Common.FocusedNWLEditor.View == NWLDisplayMode.IL;
            }
        }

        public bool RadioCheck
        {
            get { return true; }
        }
    }
    #endregion

    #region ViewLanguageModel
    /// <summary>
    /// Shows the language model of the edited implementation in a dialog
    /// </summary>
    [TypeGuid("{7391DD33-08D9-4644-94BD-BD9895BCF41D}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_fbd_ld_il_element_network.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/f_fbd_ld_il_editor.htm")]
    [AssociatedOnlineHelpTopic("core.NWLEditor.Editor.chm::/Network.htm")]
    public class ViewLanguageModelCommand : IStandardCommand
    {
        #region ISpecificPOUCommand Members

        /// <summary>
        /// Always returns an empty array, which is the only argument count ExecuteBatch accepts.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// The context menu requires a focused NWL editor. Elsewhere the command is shown whenever
        /// an NWL object is being edited, which is the same test Enabled uses.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                return Common.FocusedNWLEditor != null;
            }

            return Common.IsEditingNWLObject;
        }

        /// <summary>
        /// Returns SmallIcon, which is null, so this command has neither a small nor a large icon.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        public string Description
        {
            get
            {
                return Strings.ViewLanguageModelCommand_Description;
            }
        }

        public string Name
        {
            get
            {
                return Strings.ViewLanguageModelCommand_Name;
            }
        }

        public bool Enabled
        {
            get
            {
                return Common.IsEditingNWLObject;
            }
        }

        /// <summary>
        /// Checks run in order. A null array throws ArgumentNullException. Any argument throws
        /// BatchTooManyArgumentsException with the received count and 0 expected; for example ["x"]
        /// reports 1. A missing frame throws BatchInteractiveException. Only then is the dialog
        /// shown, and with no edited object the method returns without doing anything.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            if (arguments.Length != 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }
            if (APEnvironment.Engine.Frame == null)
            {
                throw new BatchInteractiveException(BatchCommand);
            }

            INWLImplementationObject impl = Common.EditedNWLObject;
            if (impl != null)
            {
                // Initialize is called with the implementation before ShowDialog, so the modal
                // dialog opens over the main form with the edited object's language model loaded.
                LanguageModelDialog dlg = new LanguageModelDialog();
                dlg.Initialize(impl);
                dlg.ShowDialog(APEnvironment.FrameForm);
            }
        }

        /// <summary>
        /// No setup is needed when the command is added to or removed from the UI.
        /// </summary>
        public void AddedToUI()
        {
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Files the command under the NWL command category by its type GUID.
        /// </summary>
        public Guid Category
        {
            get { return NWLCommandCategory.TypeGuid; }
        }
        #endregion

        /// <summary>
        /// Uses the "nwl" prefix, unlike the "network" prefix of every other command in this file.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new[] { "nwl", "viewlanguagemodel" };
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
    }
    #endregion
}
