/*
 * Defines the editor commands for FBD, LD and IL networks: inserting networks, boxes, empty boxes,
 * assignments, jumps, returns, labels and inputs, setting a box output, and toggling a network's
 * comment state. Each command derives from BaseNetworkCommand, whose Enabled getter reads the
 * focused editor and caches its focused cell and view mode. Subclass Enabled getters, and some
 * Name and OptionalPositionArgument getters, then read those cached values, so Enabled must run
 * before them. CreateBatchArguments turns the optional modifier, name and position, plus the
 * editor's selection, into a string array. ExecuteBatch hands such an array back to the focused
 * editor after its general pre-command actions, and several commands share one editor method,
 * differing only in the arguments they build.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Objects;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Holds the state shared by every network command: the cell and view mode cached by Enabled.
	/// Subclasses override Enabled by calling base.Enabled first, so the cache is fresh before they
	/// test _cell and Mode.
	/// </summary>
	public abstract class BaseNetworkCommand
	{
		/// <summary>
		/// Stays FBD until Enabled has run with a focused editor. The Enabled switches of the
		/// box commands treat FBD the same as LD.
		/// </summary>
		protected NWLDisplayMode _displayMode = NWLDisplayMode.FBD;
		/// <summary>
		/// Focused cell as of the last Enabled call, with a navigation connector already replaced
		/// by its main cell. It is null when no editor was focused or the editor had no focused
		/// cell.
		/// </summary>
		protected GfxCell _cell = null;

		/// <summary>
		/// Arguments go in a fixed order: modifier, name, then position, each only when set, and
		/// GetSelectionAsArgument then adds the selection. For InsertFBDAssignmentCommand this
		/// gives "assign", "" and "End" before the selection. Without a focused editor the result
		/// is an empty array, not null.
		/// </summary>
		public virtual string[] CreateBatchArguments()
		{
			NWLEditor nwlEditor = Common.FocusedNWLEditor;
			if (nwlEditor != null)
			{
				LList<string> sa = new LList<string>();
				if (this.OptionalModifierArgument != null)
				{
					sa.Add( this.OptionalModifierArgument );
				}
				if (this.OptionalNameArgument != null)
				{
					sa.Add( this.OptionalNameArgument );
				}
				if (this.OptionalPositionArgument != Pos.None)
				{
					sa.Add( this.OptionalPositionArgument.ToString() );
				}
				return nwlEditor.GetSelectionAsArgument( sa, false );
			}
			return new string[0];
		}

		public virtual string Name => "";

		/// <summary>
		/// Does nothing when no editor has focus. Otherwise GeneralActionsBeforeCommand always runs
		/// before the command-specific step.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			NWLEditor nwlEditor = Common.FocusedNWLEditor;
			if (nwlEditor != null)
			{
				nwlEditor.GeneralActionsBeforeCommand( true);
				this.ExecuteBatchSpecific( nwlEditor, arguments);
			}
		}

		/// <summary>
		/// The base does nothing; each command overrides it to pass the arguments to the matching
		/// editor method.
		/// </summary>
		public virtual void ExecuteBatchSpecific(NWLEditor  editor, string[] arguments)
		{
		}

		public virtual string OptionalModifierArgument => null;
		public virtual string OptionalNameArgument => null;
		public virtual Pos OptionalPositionArgument => Pos.None;

		public string ToolTipText => this.Name;

		/// <summary>
		/// In a context menu the item shows only when an editor has focus and Enabled holds, and
		/// calling Enabled also refreshes the cached cell and mode. Elsewhere visibility depends
		/// only on whether an NWL object is being edited.
		/// </summary>
		public virtual bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu)
			{
				return Common.FocusedNWLEditor != null && Enabled;
			}
			return Common.IsEditingNWLObject;
		}

		public Icon LargeIcon => this.SmallIcon;

		/// <summary>
		/// Refreshes _cell and _displayMode from the focused editor as a side effect, then reports
		/// false while the editor is online. With no focused editor the cached cell is cleared, but
		/// the mode keeps its last value.
		/// </summary>
		public virtual bool Enabled
		{
			get
			{
				NWLEditor nwlEditor = this.Editor;
				if (nwlEditor != null)
				{
					this._cell = nwlEditor.FocusedCell;
					if (this._cell is NWLNavigationConnectorCell)
					{
						// Commands act on the cell the connector belongs to, so subclass checks
						// see its main cell instead.
						this._cell = (this._cell as NWLNavigationConnectorCell).MainCell;
					}
					this._displayMode = nwlEditor.View;
					return !nwlEditor.IsOnline;
				}
				this._cell = null;
				return false;
			}
		}

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		public virtual Icon SmallIcon => null;

		public System.Guid Category => NWLCommandCategory.TypeGuid;

		NWLEditor _editor;

		public GfxCell Cell => this._cell;

	    public NWLDisplayMode Mode => this._displayMode;

	    /// <summary>
	    /// Looks up the focused editor on every read instead of reusing an earlier one, so the
	    /// result follows the current focus.
	    /// </summary>
	    public NWLEditor Editor
		{
			get
			{
				_editor = Common.FocusedNWLEditor;
				return _editor;
			}
		}
	}

	[TypeGuid("{30E83EE9-FC64-4a97-894A-C861B60334D1}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_network.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Network.htm")]
	public class InsertNetworkCommand : BaseNetworkCommand, IStandardCommand
	{
		public string Description => Strings.InsertNetworkCommand_Description;

		public override string Name => Strings.InsertNetworkCommand_Name;

		/// <summary>
		/// Both network insert commands call InsertNetwork. Only the position argument, Up here and
		/// Down in InsertNetworkBelowCommand, tells them apart.
		/// </summary>
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.InsertNetwork(arguments);
		}

		public override Pos OptionalPositionArgument => Pos.Up;

		private static readonly string[] BATCH_COMMAND = {"network", "insertnetwork"};

		public override Icon SmallIcon => Icons.NWLInsertNetworkSmall;

		public override bool Enabled
		{
			get
			{
				// Allowed on a network cell, when no cell has focus, or in IL view. The
				// insert-below command drops the no-focus case.
				return ( ( base.Enabled && ( ( _cell is NWLNetworkCell ) || ( _cell == null  ) || ( Mode == NWLDisplayMode.IL)) ) );
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{31D4A564-01C1-4c05-B3C5-1855409261A0}")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Network_below.htm")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_network_below.htm")]
	public class InsertNetworkBelowCommand : BaseNetworkCommand, IStandardCommand
	{
		public string Description => Strings.InsertNetworkAfterCommand_Description;

		public override string Name => Strings.InsertNetworkAfterCommand_Name;
		
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.InsertNetwork(arguments);
		}

		public override Pos OptionalPositionArgument => Pos.Down;

		private static readonly string[] BATCH_COMMAND = {"network", "insertnetworkbelow"};

		public override Icon SmallIcon => Icons.NWLInsertNetworkAfterSmall;

		public override bool Enabled
		{
			get
			{
				// Needs a focused network cell or IL view. Unlike InsertNetworkCommand, an empty
				// focus does not qualify.
				return ( ( base.Enabled && ( ( _cell is NWLNetworkCell ) || ( Mode == NWLDisplayMode.IL)) ) );
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{1A674948-25A4-4420-8669-3660B1B9B51D}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Box.htm")]
	public class InsertFBDBoxCommand : BaseNetworkCommand, IStandardCommand
	{
	    /// <summary>
	    /// Opens the input assistant so the user picks the box, and the chosen text becomes the
	    /// first argument. If the assistant returns null, this method returns null and builds no
	    /// arguments. Without a focused editor it also returns null, unlike the base class's empty
	    /// array.
	    /// </summary>
	    public override string[] CreateBatchArguments()
	    {
	        NWLEditor nwlEditor = Common.FocusedNWLEditor;
	        if (nwlEditor != null)
	        {
	            LList<string> sa = new LList<string>();
	            var ias = APEnvironment.CreateInputAssistantService();
	            System.Diagnostics.Debug.Assert(ias != null);
	            LList<IInputAssistantCategory> iac = new LList<IInputAssistantCategory>();

	            // The function-block category takes its namespace flag and POU types from the
	            // editor's adapter, so what is offered depends on the edited object.
	            IStructuredTypesInputAssistantCategory fbInputAssistantCategory =
	                APEnvironment.CreateStructuredTypesInputAssistantCategory();
	            fbInputAssistantCategory.Name = Strings.Functionblocks;
	            ((IInputAssistantCategory2) fbInputAssistantCategory).SetFlag(CategoryFlags.CategoryFilterJumpToThisCategory, false);
	            ((IInputAssistantCategory2) fbInputAssistantCategory).SetFlag(CategoryFlags.CategoryAllowWithNamespace, nwlEditor.Adapter.InputAssistantEnableWithNamespace);
	            fbInputAssistantCategory.POUTypes = nwlEditor.Adapter.InputAssistantTypes;
	            iac.Add(fbInputAssistantCategory);

                if (nwlEditor.Adapter.InputAssistantAddPOUsCategory)
                    iac.Add(APEnvironment.CreatePOUsInputAssistantCategory());
	            
                iac.Add(nwlEditor.Adapter.InputAssistantKeywordsCategory);

	            // Conversion operators are left out of the choice for safety basic POU objects.
	            if (!nwlEditor.Adapter.IsSafetyBasicPOUObject)
                    iac.Add(nwlEditor.Adapter.InputAssistantConversionOperatorsCategory);

	            string result = ias.Invoke(iac.ToArray(), null, null, null, null, null, nwlEditor.ProjectHandle, nwlEditor.ObjectGuid, nwlEditor);
	            if (result != null)
	            {
	                // The result fills the first slot, an empty string the second and -1 the
	                // third, then the position follows. InsertEmptyFBDBoxCommand fills the same
	                // slots with "???", "???" and "2".
	                sa.Add( result);
	                sa.Add(string.Empty);
                    sa.Add((-1).ToString());
	                sa.Add(this.OptionalPositionArgument.ToString());
	                return nwlEditor.GetSelectionAsArgument( sa, false );
	            }

	        }
	        return null;
	    }

	    public string Description => Strings.InsertBoxCommand_Description;

		public override string Name => Strings.InsertBoxCommand_Name;

	    private static readonly string[] BATCH_COMMAND = {"network", "insertbox"};

		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			// The box and empty-box commands both pass their arguments to InsertBox.ByArguments,
			// so they differ only in the values their CreateBatchArguments builds.
			InsertBox insertBox = new InsertBox( editor );
			insertBox.ByArguments( arguments);
		}

		/// <summary>
		/// Reads Mode as cached by the last Enabled call. In LD view, with a navigation
		/// connector focused, the box goes at that connector's side. In every other case it goes to
		/// the left.
		/// </summary>
		public override Pos OptionalPositionArgument
		{
			get
			{
				NWLEditor nwlEditor = Common.FocusedNWLEditor;
				if (nwlEditor != null  &&  ! nwlEditor.IsOnline   &&  this.Mode == NWLDisplayMode.LD)
				{
					// Reads FocusedCell again instead of _cell. The base Enabled replaced a
					// navigation connector in _cell with its main cell, so the connector's
					// Position would be lost.
					GfxCell gfxCell = nwlEditor.FocusedCell;
					if (gfxCell is NWLNavigationConnectorCell)
						return (gfxCell as NWLNavigationConnectorCell ).Position;
				}

	            return Pos.Left;
			}
		}

		public override Icon SmallIcon => Icons.NWLBoxSmall;

		public override bool Enabled
		{
			get
			{
				// Nothing is enabled if base.Enabled fails. In any view other than FBD, LD or IL
				// the switch finds no case, and the result stays false.
				if (base.Enabled)
				{
				        switch (Mode)
				        {
				            case NWLDisplayMode.FBD:
				            case NWLDisplayMode.LD:
				                // FBD and LD share one rule: a network cell whose HiddenInsertion
				                // lacks the End flag, a contact cell without NoDropBoxes, or a
				                // connector cell that accepts a box.
				                if ((_cell is NWLNetworkCell && ! (( (NWLNetworkCell) _cell ).HiddenInsertion).HasFlag( Pos.End)) 
				                    || (_cell is NWLContactCell && (( (NWLContactCell) _cell ).NoDropBoxes == false))
				                    || (_cell is AbstractNWLConnectorCell && (( (AbstractNWLConnectorCell) _cell ).AcceptsBox)))
				                {
				                    return true;
				                }
				                break;
				            case NWLDisplayMode.IL:
				                // In IL view only a text cell holding an IL line takes a box.
				                if (_cell is NWLTextCell && (( (NWLTextCell) _cell ).IsILLine))
				                {
				                    return true;
				                }
				                break;
				        }
				}
			    return false;
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{5BA28864-E061-472b-86EB-6E056F990F09}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_empty_box.htm")]
	[AssociatedOnlineHelpTopic("core.nwleditor.fbdld.chm::/insert_empty_box.htm")]
	public class InsertEmptyFBDBoxCommand : BaseNetworkCommand, IStandardCommand
	{
		/// <summary>
		/// Builds fixed slots without asking the user. The position follows the same rule as in
		/// InsertFBDBoxCommand, and the method returns null when no editor has focus.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			NWLEditor nwlEditor = Common.FocusedNWLEditor;
			if (nwlEditor != null)
			{
				LList<string> sa = new LList<string>();
				sa.Add( "???");
				sa.Add( "???");
				sa.Add( "2");
				sa.Add( this.OptionalPositionArgument.ToString() );
				return nwlEditor.GetSelectionAsArgument( sa, false );
			}
			return null;
		}

		public string Description => Strings.InsertBoxEmptyCommand_Description;

		public override string Name => Strings.InsertBoxEmptyCommand_Name;

	    private static readonly string[] BATCH_COMMAND = { "network", "insertemptybox" };

		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			InsertBox insertBox = new InsertBox( editor );
			insertBox.ByArguments( arguments);
		}

		/// <summary>
		/// In LD view a focused navigation connector gives its own Position, otherwise Left. The
		/// freshly focused cell is read because _cell holds the connector's main cell.
		/// </summary>
		public override Pos OptionalPositionArgument
		{
			get
			{
				NWLEditor nwlEditor = Common.FocusedNWLEditor;
				if (nwlEditor != null  &&  ! nwlEditor.IsOnline   &&  this.Mode == NWLDisplayMode.LD)
				{
					GfxCell gfxCell = nwlEditor.FocusedCell;
					if (gfxCell is NWLNavigationConnectorCell)
						return (gfxCell as NWLNavigationConnectorCell ).Position;
				}

	            return Pos.Left;
			}
		}

		public override Icon SmallIcon => Icons.NWLBoxEmptySmall;

		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
				    switch (Mode)
				    {
				        case NWLDisplayMode.FBD:
				        case NWLDisplayMode.LD:
				            // Same rules as InsertFBDBoxCommand, except that there is no
				            // IL case, so the empty box is never enabled in IL view.
				            if ((_cell is NWLNetworkCell && (! ( ( (NWLNetworkCell) _cell ).HiddenInsertion).HasFlag( Pos.End))) 
				                || (_cell is NWLContactCell && (( (NWLContactCell) _cell ).NoDropBoxes == false))
				                || (_cell is AbstractNWLConnectorCell && (( (AbstractNWLConnectorCell) _cell ).AcceptsBox)))
				            {
				                return true;
				            }
				            break;
				    }
				}
			    return false;
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{03D27E8B-F285-4463-A986-F5E9B262338D}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_assignment.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Assignment.htm")]
	public class InsertFBDAssignmentCommand : BaseNetworkCommand , IStandardCommand
	{
		public string Description => Strings.InsertAssignCommand_Description;

		public override string Name => Strings.InsertAssignCommand_Name;

		/// <summary>
		/// Assignment, jump and return all call InsertAssign. This modifier, and the ones in
		/// InsertJump and InsertReturn, are what set them apart.
		/// </summary>
		public override string OptionalModifierArgument => "assign";

		/// <summary>
		/// An empty name is still added to the arguments, because CreateBatchArguments only skips
		/// null.
		/// </summary>
		public override string OptionalNameArgument => string.Empty;

	    public override Pos OptionalPositionArgument => Pos.End;

        private static readonly string[] BATCH_COMMAND = { "network", "insertassign" };

	    public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.InsertAssign( arguments);
		}
		
		public override Icon SmallIcon => Icons.NWLAssignSmall;

	    /// <summary>
	    /// Hidden whenever the editor in front shows IL, even outside a context menu. This check
	    /// uses NWLEditorInFront, not the focused editor.
	    /// </summary>
	    public override bool IsVisible(bool bContextMenu)
		{
			NWLEditor nwlEditor = Common.NWLEditorInFront;

	        if (nwlEditor != null  &&  nwlEditor.View == NWLDisplayMode.IL )
				return false;

	        return base.IsVisible(bContextMenu);
		}

		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
				    // The branches form one chain. A focused connector cell is decided by
				    // AcceptsAssignment alone and never reaches the later checks.
				    if (_cell is AbstractNWLConnectorCell)
				    {
				        if ((_cell as AbstractNWLConnectorCell).AcceptsAssignment)
				        {
				            return true;
				        }
				    }
				    else if (_cell is NWLContactCell && (_cell as NWLContactCell).Coil)
				    {
				        return true;
				    }
				    else if (Mode == NWLDisplayMode.IL && _cell is NWLTextCell
				                                                        && ((_cell as NWLTextCell).IsILLine))
				    {
				        return true;
				    }
				    else if (_cell is NWLNetworkCell && Mode != NWLDisplayMode.LD
				             && (! ((_cell as NWLNetworkCell).HiddenInsertion).HasFlag(Pos.End)))
				    {
				        return true;
				    }
				    else if (_cell is NWLExecutionControlCell)
				    {
				        return true;
				    }
				}
			    return false;
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{971EEAC5-E8E6-45ae-8C70-1C657E4EF38B}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_input.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Input.htm")]
	public class InsertFBDInputCommand : BaseNetworkCommand,IStandardCommand
	{
		public override bool IsVisible(bool bContextMenu)
		{
			NWLEditor nwlEditor = Common.NWLEditorInFront;

		    if (nwlEditor == null)
		        return base.IsVisible(bContextMenu);

		    // Hidden in IL view. In a context menu it also needs a focused editor and Enabled,
		    // while outside a context menu only the view is checked.
		    return nwlEditor.View != NWLDisplayMode.IL && ( !bContextMenu  || Common.FocusedNWLEditor != null)
		                                                             && ( !bContextMenu || Enabled);
		}

		public string Description => Strings.InsertInputCommand_Description;

	    public override string Name
		{
			get
			{
				// Chooses the append wording when the cached cell is a box. The cache comes from
				// the last Enabled call, so the name reflects the focus as of that call.
				if (Common.FocusedNWLEditor != null && _cell is NWLBoxCell)
					return Strings.InsertInputAppendCommand_Name;

                return Strings.InsertInputCommand_Name;
			}
		}

		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.InsertInput( arguments);
		}

		public override Icon SmallIcon => Icons.NWLInsertInputSmall;

		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					// A box is decided by Extensible and a box connector by AllowInputBefore.
					// Every other cell disables the command.
					NWLBoxCell box = _cell as NWLBoxCell;
					NWLBoxConnectorCell boxConnector = _cell as NWLBoxConnectorCell;
		            if (box != null)
		                return box.Extensible;
		            if (boxConnector != null)
		                return boxConnector.AllowInputBefore;
		        }
			    return false;
			}
		}

	    private static readonly string[] BATCH_COMMAND = { "network", "insertinput" };

	    public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{97FF5A07-94E9-4e01-B9F1-B40929FB83AD}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_set_output_connection.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Set_output_connection.htm")]
	public class SetFBDOutputCommand : BaseNetworkCommand, IStandardCommand
	{
		public override bool IsVisible(bool bContextMenu)
		{
			NWLEditor nwlEditor = Common.NWLEditorInFront;

			if (nwlEditor == null)
			    return base.IsVisible(bContextMenu);

			return nwlEditor.View != NWLDisplayMode.IL && (!bContextMenu || Common.FocusedNWLEditor != null)
			                                                         && (!bContextMenu || Enabled);
		}

		public string Description => Strings.SetOutputCommand_Description;

		public override string Name => Strings.SetOutputCommand_Name;

		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.SetOutput( arguments);
		}
		
		public override Icon SmallIcon => Icons.NWLSetOutputSmall;

		/// <summary>
		/// Only a box connector that allows setting its output qualifies, whatever the view.
		/// </summary>
		public override bool Enabled => (base.Enabled && ( _cell is NWLBoxConnectorCell)  
                                                            && ( ( _cell as NWLBoxConnectorCell ).AllowSetOutput));

		private static readonly string[] BATCH_COMMAND = { "network", "setoutput" };

		public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{075B228E-F28A-4cb0-8D71-818E86CB9213}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_jump.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Jump.htm")]
	public class InsertJump : BaseNetworkCommand, IStandardCommand
	{
		public string Description => Strings.InsertJumpCommand_Description;

	    public override string Name => Strings.InsertJumpCommand_Name;

		/// <summary>
		/// InsertAssign receives "jump" as the modifier, so this command shares the assignment
		/// path.
		/// </summary>
		public override string OptionalModifierArgument => "jump";

	    public override string OptionalNameArgument => string.Empty;

	    public override Pos OptionalPositionArgument => Pos.End;

        private static readonly string[] BATCH_COMMAND = { "network", "insertjump" };

	    public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.InsertAssign( arguments);		
		}
		
		public override Icon SmallIcon => Icons.NWLJumpSmall;

	    public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
				    // Safety basic POU objects never get jumps. Editor re-reads the focused
				    // editor, which base.Enabled has just found non-null.
				    if (Editor.Adapter.IsSafetyBasicPOUObject)
				    {
				        return false;
				    }
				    // A connector cell returns AcceptsJump directly, without trying the rules
				    // below. Unlike assignments, a network cell qualifies in LD view too.
				    if (_cell is AbstractNWLConnectorCell)
				    {
				        return (_cell as AbstractNWLConnectorCell).AcceptsJump;
				    }
				    if (_cell is NWLContactCell && (_cell as NWLContactCell).Coil)
				    {
				        return true;
				    }
				    if (Mode == NWLDisplayMode.IL && _cell is NWLTextCell &&
				             ((_cell as NWLTextCell).IsILLine))
				    {
				        return true;
				    }
				    if (_cell is NWLNetworkCell && (!((_cell as NWLNetworkCell).HiddenInsertion).HasFlag(Pos.End)))
				    {
				        return true;
				    }
				    if (_cell is NWLExecutionControlCell)
				    {
				        return true;
				    }
				}
			    return false;
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;
	}

	[TypeGuid("{855887F9-51C7-4517-A9E1-C844E9DC040F}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_return.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_Return.htm")]
	public class InsertReturn : BaseNetworkCommand, IStandardCommand
	{
		public string Description => Strings.InsertReturnCommand_Description;

	    public override string Name => Strings.InsertReturnCommand_Name;

		public override string OptionalModifierArgument => "return";

	    public override string OptionalNameArgument => string.Empty;

		public override Pos OptionalPositionArgument => Pos.End;

		private static readonly string[] BATCH_COMMAND = { "network", "insertreturn" };

		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.InsertAssign( arguments);		
		}
		
		public override Icon SmallIcon => Icons.NWLReturnSmall;

	    public override bool Enabled
	    {
	        get
	        {
				if (base.Enabled)
				{
				    // Same rules as InsertJump, except that AcceptsReturn decides for connector
				    // cells and "return" is the modifier.
				    if (Editor.Adapter.IsSafetyBasicPOUObject)
				    {
				        return false;
				    }
				    if (_cell is AbstractNWLConnectorCell)
				    {
				        return (_cell as AbstractNWLConnectorCell).AcceptsReturn;
				    }
				    if (_cell is NWLContactCell && (_cell as NWLContactCell).Coil)
				    {
				        return true;
				    }
				    if (Mode == NWLDisplayMode.IL && _cell is NWLTextCell &&
				             ((_cell as NWLTextCell).IsILLine))
				    {
				        return true;
				    }
				    if (_cell is NWLNetworkCell && (!((_cell as NWLNetworkCell).HiddenInsertion).HasFlag(Pos.End)))
				    {
				        return true;
				    }
				    if (_cell is NWLExecutionControlCell)
				    {
				        return true;
				    }
				}
			    return false;
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;
	}
	
	[TypeGuid("{E37FC81A-2694-408e-AEA7-95A6440346DA}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_label.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Insert_label.htm")]
	public class InsertLabel : BaseNetworkCommand, IStandardCommand
	{
		public string Description => Strings.InsertLabelCommand_Description;

	    public override string Name => Strings.InsertLabelCommand_Name;

		/// <summary>
		/// No optional arguments are overridden, so the base CreateBatchArguments passes only the
		/// selection to InsertLabel.
		/// </summary>
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.InsertLabel( arguments);		
		}
		
		public override Icon SmallIcon => Icons.NWLLabelSmall;

	    public override bool Enabled
	    {
	        get
	        {
				if (base.Enabled)
				{
				    if (Editor.Adapter.IsSafetyBasicPOUObject)
				    {
				        return false;
				    }
				    // Allowed on a network cell, or on any cell in IL view, except in safety basic
				    // POU objects.
				    return (_cell is NWLNetworkCell || Mode == NWLDisplayMode.IL);
				}
			    return false;
			}
		}

		public string[] BatchCommand => BATCH_COMMAND;

		private static readonly string[] BATCH_COMMAND = { "network", "insertlabel" };
	}
	
	[TypeGuid("{147C903A-E420-40b4-9146-8A8B043E907E}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_fbd_ld_il_insert_toggle_network_comment_state.htm")]
	[AssociatedOnlineHelpTopic("core.NWLEditor.FBDLD.chm::/Toggle_network_comment_state.htm")]
	public class ToggleNetworkOutCommentState : BaseNetworkCommand, IStandardCommand
	{
		public string Description => Strings.ToggleNetworkOutCommentStateCommand_Description;

	    public override string Name => Strings.ToggleNetworkOutCommentStateCommand_Name;

		/// <summary>
		/// Also receives only the selection, as no optional argument is overridden.
		/// </summary>
		public override void ExecuteBatchSpecific(NWLEditor editor, string[] arguments)
		{
			editor.ToggleNetworkOutCommentState( arguments);
		}
		
		public override Icon SmallIcon => Icons.NWLCommentOutSmall;

	    /// <summary>
	    /// Needs a focused network cell, or IL view, where any cell qualifies.
	    /// </summary>
	    public override bool Enabled => (base.Enabled && (( _cell is NWLNetworkCell ) || ( Mode == NWLDisplayMode.IL)));

	    public string[] BatchCommand => BATCH_COMMAND;

	    private static readonly string[] BATCH_COMMAND = { "network", "togglenetworkoutcomment" };
	}
}
