/*
 * Defines the network editor's commands: inserting a branch above or below, setting the start and
 * end points of a parallel branch, going to a location, and a family of box-insertion commands.
 * Each command derives from BaseNetworkCommand and supplies a name, an icon, an Enabled check and
 * an ExecuteBatchSpecific that hands its batch arguments to an NWLEditor method. The Enabled
 * checks read either the command's own cell (_cell/Cell) or the focused editor's state. The box
 * commands share InsertStandardBox, which builds batch arguments from the focused editor's
 * selection and, when executed, drops the first argument before driving an InsertBox. Batch keys
 * are two-element arrays of "network" plus a command word.
 */
#region using

using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Undo;

#endregion

namespace PELTELOR.ElreVia.NWLEditor
{
	#region class InsertBranchAbove

	/// <summary>
	/// Command that inserts a branch above an output-side branch connector; it differs from
	/// InsertBranchBelow only in name, icon, position argument and batch key.
	/// </summary>
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_branch_above.htm")]
	[TypeGuid("{7906B723-7CA2-4353-85CA-ECD91011B1DB}")]
	[AssociatedOnlineHelpTopic(@"core.NWLEditor.FBDLD.chm::/Insert_Branch_Above.htm")]
	public class InsertBranchAbove : BaseNetworkCommand, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public string Description
		{
			get { return Strings.InsertBranchCommandAbove_Description; }
		}

		public override string Name
		{
			get	{ return Strings.InsertBranchCommandAbove_Name;	}
		}

		/// <summary>
		/// Both branch commands call InsertDemux with the arguments unchanged, so whatever
		/// separates above from below must already be in the arguments.
		/// </summary>
		public override void ExecuteBatchSpecific(NWLEditor editor, params string[] arguments)
		{
			editor.InsertDemux(arguments);
		}

		public override Icon SmallIcon
		{
			get { return Icons.NWLBranchAboveSmall;	}
		}

		/// <summary>
		/// Up here and Down in InsertBranchBelow is the only behavioural difference visible between
		/// the two branch classes.
		/// </summary>
		public override Pos OptionalPositionArgument
		{
			get { return Pos.Up; }
		}

		/// <summary>
		/// Requires base.Enabled; a read-only top-level network vetoes first; after that only a
		/// branch connector cell whose Input flag is false qualifies, and every other cell,
		/// including null, yields false.
		/// </summary>
		public override bool Enabled
		{
			get	
			{
				if (base.Enabled)
				{
					// The read-only test applies only when the top-level parent is a network cell;
					// any other parent skips the veto and the connector test decides.
					if (_cell != null && _cell.TopLevelParent is NWLNetworkCell 
						&& (_cell.TopLevelParent as NWLNetworkCell).ReadOnly)
					{
						return false;
					}
					AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
					if (c != null)
					{
						// Example: an NWLBranchConnectorCell with Input true returns false; the
						// same cell with Input false returns true.
						return (c is NWLBranchConnectorCell && !(c.Input));
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Key under which the batch interpreter finds this command; it must stay unique among the
		/// network commands.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertbranchabove"};
		public string[] BatchCommand 
		{
			get {return BATCH_COMMAND;}
		}
	}

	#endregion

	#region class InsertBranchBelow

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_branch_below.htm")]
	[TypeGuid("{D9F255D2-CD6F-4fc5-B720-D780965F1A91}")]
	[AssociatedOnlineHelpTopic(@"core.NWLEditor.FBDLD.chm::/Insert_Branch_Below.htm")]
	public class InsertBranchBelow : BaseNetworkCommand, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public string Description
		{
			get { return Strings.InsertBranchCommandBelow_Description; }
		}

		public override string Name
		{
			get	{ return Strings.InsertBranchCommandBelow_Name;	}
		}

		public override void ExecuteBatchSpecific(NWLEditor editor, params string[] arguments)
		{
			editor.InsertDemux(arguments);
		}

		public override Icon SmallIcon
		{
			get { return Icons.NWLBranchBelowSmall;	}
		}

		public override Pos OptionalPositionArgument
		{
			get { return Pos.Down; }
		}

		/// <summary>
		/// Same rule as InsertBranchAbove: not under a read-only network, and only on a branch
		/// connector that is not an input.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					if (_cell != null && _cell.TopLevelParent is NWLNetworkCell 
						&& (_cell.TopLevelParent as NWLNetworkCell).ReadOnly)
					{
						return false;
					}
					AbstractNWLConnectorCell c = _cell as AbstractNWLConnectorCell;
					if (c != null)
					{
						return (c is NWLBranchConnectorCell && !(c.Input));
					}
				}
				return false;
			}
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertbranchbelow"};
		public string[] BatchCommand 
		{
			get {return BATCH_COMMAND;}
		}
	}

	#endregion

	#region class SetBranchPoint

	/// <summary>
	/// One command covers both halves of a parallel branch: the first use sets the start point, and
	/// while the editor holds a start point the next use sets the end point.
	/// </summary>
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_set_branch_start_point.htm")]
	[TypeGuid("{8559F03A-8929-4CE9-8C8E-0289960B9342}")]
	[AssociatedOnlineHelpTopic(@"core.NWLEditor.FBDLD.chm::/Set_BranchPoint.htm")]
	public class SetParallelBranchPoint : BaseNetworkCommand, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public string Description
		{
			get { return Strings.SetBranchPointCommand_Description; }
		}

		/// <summary>
		/// The caption follows the phase: no start point yet gives the start-point name, an
		/// existing start point gives the end-point name, and with no focused editor the generic
		/// name is shown.
		/// </summary>
		public override string Name
		{
			get
			{
				NWLEditor editor = Common.FocusedNWLEditor;
				if (editor != null)
				{
					if (editor.BranchStartPoint == null)
						return Strings.SetBranchStartPointCommand_Name;
					else
						return Strings.SetBranchEndPointCommand_Name;
				}
				else
					return Strings.SetBranchPointCommand_Name;
			}
		}

		public override void ExecuteBatchSpecific(NWLEditor editor, params string[] arguments)
		{
			editor.SetBranchPoint(arguments);
		}

		/// <summary>
		/// The icon follows the same phase as Name; without a focused editor it falls back to the
		/// start-point icon.
		/// </summary>
		public override Icon SmallIcon
		{
			get
			{
				NWLEditor editor = Common.FocusedNWLEditor;
				if (editor != null)
				{
					if (editor.BranchStartPoint == null)
						return Icons.NWLBranchStartPointSmall;
					else
						return Icons.NWLBranchEndPointSmall;
				}
				else
					return Icons.NWLBranchStartPointSmall;

			}
		}

		public override Pos OptionalPositionArgument
		{
			get { return Pos.Down; }
		}

		/// <summary>
		/// Unlike the other commands here, this check skips base.Enabled and reads the focused
		/// editor directly, so it does not depend on the command's own cell.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				NWLEditor editor = Common.FocusedNWLEditor;
				// Any non-empty online application id disables the command; an editor that is not
				// online reports Guid.Empty and passes.
				if (editor == null || (editor.OnlineState.OnlineApplication != Guid.Empty))
				{
					return false;
				}
				// Branch points apply only in the LD view; in any other mode the method falls
				// through to false.
				if (editor.View == NWLDisplayMode.LD)
				{
					AbstractNWLConnectorCell c = editor.FocusedCell as AbstractNWLConnectorCell;
					if (c != null)
					{
						// End-point phase: the connector must accept a branch end; the five
						// general connector kinds qualify only if also flagged PossibleEndPoint.
						if (editor.BranchStartPoint != null)
						{
							if (!c.AcceptsBranchEnd)
								return false;
							if (c.PossibleEndPoint)
							{
								if (c is NWLNavigationConnectorCell || c is NWLMainConnectorCell
									|| c is NWLTerminatorConnectorCell || c is NWLCommonConnectorCell
									|| c is NWLDropTargetConnectorCell )
										return true;
							}
							// A box connector qualifies for an end point even when
							// PossibleEndPoint is false, provided AcceptsBranchEnd passed above.
							if (c is NWLBoxConnectorCell)
								return true;
						}
						else
						{
							// Start-point phase: the same five connector kinds always qualify,
							// while a box connector depends on its AcceptsBranchStart flag; any
							// other connector type returns false.
							if (c is NWLNavigationConnectorCell || c is NWLMainConnectorCell
								|| c is NWLTerminatorConnectorCell || c is NWLCommonConnectorCell
								|| c is NWLDropTargetConnectorCell)
									return true;
							if (c is NWLBoxConnectorCell)	// only if accepts start!!!
								return c.AcceptsBranchStart;
						}
					}
				}
				return false;
			}
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "setbranchpoint"};
		public string[] BatchCommand 
		{
			get {return BATCH_COMMAND;}
		}
	}

	#endregion

	#region class GoToCommand

	/// <summary>
	/// Command that runs the editor's go-to action on a network.
	/// </summary>
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_go_to.htm")]
	[TypeGuid("{CFE30982-951A-4E58-A2CE-14A8E547CB60}")]
	[AssociatedOnlineHelpTopic(@"core.NWLEditor.FBDLD.chm::/Goto.htm")]
	public class GoToCommand : BaseNetworkCommand, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public string Description
		{
			get { return Strings.GoToCommand_Description; }
		}

		public override string Name
		{
			get	{ return Strings.GoToCommand_Name;	}
		}

		/// <summary>
		/// Enabled when the base allows it and either no cell is focused or the focused cell is the
		/// network cell itself; a focused element inside the network disables it.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					if (_cell == null || _cell is NWLNetworkCell)
						return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Runs against NWLEditorInFront rather than the focused editor and does nothing if there
		/// is none; GeneralActionsBeforeCommand(true) is called before GoTo so the editor is
		/// prepared first.
		/// </summary>
		public void ExecuteBatch(params string[] arguments) 
		{	
			NWLEditor editor = Common.NWLEditorInFront;
			if (editor != null)
			{
				editor.GeneralActionsBeforeCommand(true);
				ExecuteBatchSpecific(editor, arguments);
			}
		}

		public override void ExecuteBatchSpecific(NWLEditor editor, params string[] arguments)
		{
			editor.GoTo();
		}

		public override Icon SmallIcon 
		{
			get	{ return Icons.NWLGoToSmall; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "goto"};	
		public string[] BatchCommand
		{
			get	{ return BATCH_COMMAND; }
		}
	}

	#endregion

	#region class InsertCustomBox

	/// <summary>
	/// Shared base for commands that insert one named standard box; subclasses supply BoxName, an
	/// icon, a batch key and a visibility override.
	/// </summary>
	public abstract class InsertStandardBox : BaseNetworkCommand, IHasConditionalVisibility
	{
		public abstract string BoxName { get;}
		
		/// <summary>
		/// Name and Description both format BoxName into resource strings, so each subclass gets
		/// its caption from one property.
		/// </summary>
		public override string Name
		{
			get	{ return string.Format(Strings.InsertCustomBoxCommand_Name, BoxName);}
		}

		public string Description
		{
			get	{ return string.Format(Strings.InsertCustomBoxCommand_Description, BoxName);}
		}

		/// <summary>
		/// Returns null when no editor is focused; otherwise it builds a list whose first slot is
		/// null (the slot a subclass may fill with a library reference), followed by BoxName, the
		/// literals "???" and "2", and the position, and lets the editor add the selection to it.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			NWLEditor editor = Common.FocusedNWLEditor;
			if (editor != null)
			{
				LList<string> args = new LList<string>();
				args.Add(null);
				args.Add(BoxName);
				args.Add("???");
				args.Add("2");
				args.Add(OptionalPositionArgument.ToString());
				return editor.GetSelectionAsArgument(args, false);
			}
			return null;
		}


		/// <summary>
		/// The position defaults to Pos.Left; only in LD mode, with the editor offline and a
		/// navigation connector focused, the connector's own position is used, so a connector at
		/// Pos.Down yields Down in the arguments.
		/// </summary>
		public override Pos OptionalPositionArgument
		{
			get 
			{
				NWLEditor editor = Common.FocusedNWLEditor;
				if (editor != null && !editor.IsOnline 
					&& Mode == NWLDisplayMode.LD)
				{
					GfxCell focusedCell = editor.FocusedCell;
					if (focusedCell is NWLNavigationConnectorCell)
					{
						return (focusedCell as NWLNavigationConnectorCell).Position;
					}
				}
				return Pos.Left; 
			}
		}

		/// <summary>
		/// Needs at least six arguments: null throws ArgumentNullException, and a shorter array
		/// throws BatchTooFewArgumentsException carrying the actual and the required count.
		/// </summary>
		public override void ExecuteBatchSpecific(NWLEditor editor, params string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length < 6)
				throw new BatchTooFewArgumentsException(arguments, arguments.Length, 6);

			// When slot 1 is set, slot 0 is first passed to TryToInsertPlaceholderOrLibrary; a
			// null slot 0 from the base argument builder still reaches that call.
			if (arguments[1] != null)
			{
				editor.TryToInsertPlaceholderOrLibrary(arguments[0], false);
			}
			// Slot 0 is dropped before InsertBox runs: six arguments become five, starting with
			// the former slot 1.
			string[] parameters = new string[arguments.Length - 1];
			Array.Copy(arguments, 1, parameters, 0, parameters.Length);

			// InsertBox does the actual insertion from the shifted parameters; this method only
			// validates, prepares the library and shifts.
			InsertBox command = new InsertBox(editor);
			command.ByArguments(parameters);
		}

		/// <summary>
		/// Boxes can only be inserted in LD or FBD. The focused cell must be one of: a network
		/// whose hidden insertion flags lack Pos.End, a contact not flagged NoDropBoxes, or a connector
		/// that accepts boxes.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					// Mode is read once and reused for both comparisons; IL and any other mode
					// leave the command disabled.
					NWLDisplayMode mode = Mode;
					if (mode == NWLDisplayMode.LD || mode == NWLDisplayMode.FBD)
					{	
						// HiddenInsertion is a bit mask; for example, a value that includes
						// Pos.End gives a non-zero AND, so that network is rejected even though it
						// is a network cell.
						if (((Cell is NWLNetworkCell) && (((NWLNetworkCell)Cell).HiddenInsertion & Pos.End) == 0)
							|| ((Cell is NWLContactCell) && !((NWLContactCell)Cell).NoDropBoxes)
							|| (Cell is AbstractNWLConnectorCell && ((AbstractNWLConnectorCell)Cell).AcceptsBox))
						{
							return true;
						}

					}
				}
				return false;
			}
		}

		public override Icon SmallIcon
		{
			get { return Icons.NWLBoxCustomSmall; }
		}

		/// <summary>
		/// Hidden by default; every concrete box command defined here overrides it to false.
		/// </summary>
		public virtual bool Hidden
		{
			get { return true; }
		}
	}

	/// <summary>
	/// Inserts an ADD box; it uses the base batch arguments unchanged, so no library slot is
	/// filled.
	/// </summary>
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{8D411C80-2911-41e8-AE58-F57AB45B3CCE}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox0 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public override string BoxName
		{
			get { return "ADD"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLAdd2Small; }
		}

		/// <summary>
		/// Returning false makes this command visible, overriding the base default.
		/// </summary>
		public override bool Hidden
		{
			get { return false;	}
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox0"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{7C44F816-1BE6-4338-A1C7-08BC2D5EF85E}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox1 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// SUB box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "SUB"; }
		}

		public override Icon SmallIcon
		{
			get { return Icons.NWLSubSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox1"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{A7BD4D8E-9307-4ab3-A391-8516F3C33989}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox2 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// MUL box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "MUL"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLMulSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox2"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{EBAD8ACF-6FE7-4255-8DB6-D01FE7459583}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox3 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// DIV box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "DIV"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLDivSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox3"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{1344C07C-4910-4b89-AACD-2BE569A5A21F}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox4 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// LT comparison box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "LT"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLLtSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox4"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{A49BD0FF-9522-4ea3-B9DC-EE263BC53822}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox5 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// LE comparison box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "LE"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLLeSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox5"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{8D0E714D-8F1F-408d-8CDE-738E23699403}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox6 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// EQ comparison box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "EQ"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLEqSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox6"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{B9678884-1EE9-4179-ADCB-F6D501330F73}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox7 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// GE comparison box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "GE"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLGeSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox7"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{95BAC5F2-356C-4d79-8E6A-B72B6962CBD1}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox8 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// GT comparison box with the base arguments and no library slot.
		/// </summary>
		public override string BoxName
		{
			get { return "GT"; }
		}

		public override Icon SmallIcon
		{
			get { return Icons.NWLGtSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox8"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{D5F6CEB4-E426-4d77-9F84-26ECBF415139}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox9 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// NE comparison box; it is the last of the boxes that leave slot 0 null.
		/// </summary>
		public override string BoxName
		{
			get { return "NE"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLNeSmall; }
		}

		public override bool Hidden
		{
			get { return false; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox9"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{06E97D7F-15D7-4d95-A80C-DA4479909D1E}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox10 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		/// <summary>
		/// SR box; this and the following box commands also put a library reference in their batch
		/// arguments.
		/// </summary>
		public override string BoxName
		{
			get { return "SR"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLSrSmall; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox10"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}

		/// <summary>
		/// Fills slot 0 with a library reference, so ExecuteBatchSpecific passes this string to
		/// TryToInsertPlaceholderOrLibrary whenever slot 1 is non-null; the override relies on the
		/// base returning an array.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			string[] ret = base.CreateBatchArguments();
			ret[0] = "#Standard : Standard, * (System)";
			return ret;
		}

		public override bool Hidden
		{
			get { return false; }
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{ACD2EF91-4EB2-4130-B350-0556DFFC8438}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox11 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public override string BoxName
		{
			get { return "RS"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLRsSmall; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox11"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}

		/// <summary>
		/// Same library-slot override as InsertCustomBox10, so the RS box's library is handed to
		/// TryToInsertPlaceholderOrLibrary before the box is inserted.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			string[] ret = base.CreateBatchArguments();
			ret[0] = "#Standard : Standard, * (System)";
			return ret;
		}

		public override bool Hidden
		{
			get { return false; }
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{B4B8FAD8-B5FA-4899-A513-FB9459B60BC2}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox12 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public override string BoxName
		{
			get { return "CTU"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLCtuSmall; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox12"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
		
		/// <summary>
		/// Same library-slot override for CTU; the string must match exactly what
		/// TryToInsertPlaceholderOrLibrary expects.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			string[] ret = base.CreateBatchArguments();
			ret[0] = "#Standard : Standard, * (System)";
			return ret;
		}
		
		public override bool Hidden
		{
			get { return false; }
		}
		}
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{00B6DDB3-C26D-4034-A42C-6FE999305614}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox13 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public override string BoxName
		{
			get { return "CTD"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLCtdSmall; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox13"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
		
		/// <summary>
		/// Same library-slot override for CTD, identical to the other counter boxes.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			string[] ret = base.CreateBatchArguments();
			ret[0] = "#Standard : Standard, * (System)";
			return ret;
		}
		
		public override bool Hidden
		{
			get { return false; }
		}
	}
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{18C9FF01-8217-498f-BE41-130608F3711E}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox14 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public override string BoxName
		{
			get { return "CTUD"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLCtudSmall; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox14"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
		
		/// <summary>
		/// Same library-slot override for CTUD.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			string[] ret = base.CreateBatchArguments();
			ret[0] = "#Standard : Standard, * (System)";
			return ret;
		}
		
		public override bool Hidden
		{
			get { return false; }
		}
	}

	[AssociatedOnlineHelpTopic(@"elrevia.chm::/_cds_cmd_fbd_ld_il_insert_box.htm")]
	[TypeGuid("{73F6FD46-20C7-4e90-B578-2115EB66740E}")]
	[AssociatedOnlineHelpTopic(@"core.nwleditor.fbdld.chm::/insert_box.htm")]
	public class InsertCustomBox15 : InsertStandardBox, PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		public override string BoxName
		{
			get { return "TON"; }
		}
		
		public override Icon SmallIcon
		{
			get { return Icons.NWLTonSmall; }
		}

		static readonly string[] BATCH_COMMAND = new string[] {"network", "insertcustombox15"};
		public string[] BatchCommand 
		{
			get	{ return BATCH_COMMAND;	}
		}
		
		/// <summary>
		/// Same library-slot override for TON, so the editor is given this library before InsertBox
		/// runs.
		/// </summary>
		public override string[] CreateBatchArguments()
		{
			string[] ret = base.CreateBatchArguments();
			ret[0] = "#Standard : Standard, * (System)";
			return ret;
		}
		
		/// <summary>
		/// Visible like every concrete box command in this group.
		/// </summary>
		public override bool Hidden
		{
			get { return false; }
		}
	}


	#endregion

}
