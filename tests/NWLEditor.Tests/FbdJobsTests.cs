/*
 * Drives the FBD editing commands on the PLC_PRG network implementation and checks both the box
 * trees and the ST text the implementation generates from them. Each test builds a network from
 * parsed ST statements and hands it to the object manager through Modify. It then focuses a cell
 * by a tag, which is an element Id ORed with a kind bit, and runs a command by its batch words,
 * either through Host.Run or through ExecuteBatch with edited CreateBatchArguments. Trees and
 * Network always re-read the editor's current implementation, so checks after a command see its
 * result. Host.Pump follows each change so the editor catches up before the next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using Xunit;

namespace NWLEditor.Tests
{
	/// <summary>
	/// FBD jobs on PLC_PRG: boxes, pins, assignments, jumps, returns, parameters, repair, split points
	/// and texts, each run through the command class as the start's batch runs it.
	/// </summary>
	public class FbdJobsTests
	{
		// Kinds of element positions the editor's cells carry (high bits of the cell tag).
		private const long BoxCell = 0x600000000000L;
		/// <summary>
		/// Each kind is ORed onto an element's Id: an input pin of the item with Id 7 gives tag
		/// 0x100000000007. The kind only stays readable while the Id leaves these high bits clear.
		/// </summary>
		private const long InputPin = 0x100000000000L;
		private const long BoxOutputPin = 0x200000000000L;
		private const long OutputOperandPin = 0x300000000000L;
		private const long MainOutput = 0x500000000000L;

		/// <summary>
		/// xUnit makes a new instance for each test, so each test opens its own editor after the
		/// reset below.
		/// </summary>
		private readonly PELTELOR.ElreVia.NWLEditor.NWLEditor _editor;

		public FbdJobsTests()
		{
			// Reset comes before Open, so nothing a previous test changed in the host reaches this
			// test's project.
			Host.Reset();
			// With dialogs off, message boxes raised by a command do not stop the test run.
			Host.Setup.MessageService.ShowDialogs = false;
			_editor = Host.Open(Host.Setup.Project.ProgramGuid);
		}

		// ---- jobs ----

		[Fact]
		public void InsertBoxChosenInTheInputAssistantAddsTheFBWithItsPins()
		{
			INetwork network = AddNetwork("fbdOut1 := fbdIn1 AND fbdIn2;");
			// The new box goes in front of this pin and takes fbdIn1 as its first input, as the
			// snippet check shows.
			Select(InputPinOf(network, "fbdIn1"));
			// The user picks TON in the input assistant; the command runs on the editor in front after the dialog.
			Host.WhileModal<Form>(dlg =>
			{
				dlg.Controls.OfType<TextBox>().Single().Text = "TON";
				// The text box filters the list, so the first item is the TON match.
				dlg.Controls.OfType<ListView>().Single().Items[0].Selected = true;
				dlg.AcceptButton.PerformClick();
			});
			Host.Setup.RunBatchLine("network insertbox");
			Host.Pump();

			IBoxTreeBox ton = Boxes(network).Single(b => b.BoxType == "TON");
			Assert.Equal(new[] { "IN", "PT" }, ton.InputParams.Names);
			Assert.Equal(new[] { "Q", "ET" }, ton.OutputParams.Names);
			// "???" is the placeholder operand, so a different text means an instance name was
			// proposed.
			Assert.NotEqual("???", ton.Instance.OperandExpr);
			Assert.Contains(ton.Instance.OperandExpr + "(IN := fbdIn1, PT := ).Q", Snippet());
			// The proposed instance name stays open in its cell (giving back the focus ends no edit of the editor's).
			Host.TextCell(Host.Gfx(_editor), ton.Instance.OperandExpr);
			_editor.GeneralActionsBeforeCommand(true);
		}

		[Fact]
		public void InsertEmptyBoxAddsAPlaceholderBoxWithTwoInputs()
		{
			INetwork network = AddNetwork("fbdOut2 := fbdIn3 AND fbdIn4;");
			Select(InputPinOf(network, "fbdIn4"));
			Host.Run("network insertemptybox");

			IBoxTreeBox box = Boxes(network).Single(b => b.BoxType == "???");
			// The two inputs are the pin's old operand and an empty one, which is why the snippet
			// reads "???(fbdIn4, )".
			Assert.Equal(2, box.InputItemList.Length);
			Assert.Contains("fbdOut2 := AND(fbdIn3, ???(fbdIn4, ));", Snippet());
		}

		[Fact]
		public void EachStandardBoxCommandInsertsItsBox()
		{
			string[] expected = { "ADD", "SUB", "MUL", "DIV", "LT", "LE", "EQ", "GE", "GT", "NE",
				"SR", "RS", "CTU", "CTD", "CTUD", "TON", "TOF", "TP", "F_TRIG", "R_TRIG" };
			INetwork network = AddNetwork("fbdOut3 := fbdIn5 AND fbdOn;");
			// Command "insertcustomboxN" is checked against expected[N], so the order of the array
			// must match the command numbering.
			for (int i = 0; i < expected.Length; i++)
			{
				// Reselected each round, so every box goes in front of fbdIn5 again and the boxes
				// nest as ADD(SUB(MUL(DIV(... with the last one innermost.
				Select(InputPinOf(network, "fbdIn5"));
				IStandardCommand command = Command("network insertcustombox" + i);
				Assert.True(command.Enabled, expected[i]);
				string[] arguments = command.CreateBatchArguments();
				// The function blocks carry the standard library's placeholder first.
				Assert.Equal(i >= 10, (arguments[0] ?? string.Empty).Contains("Standard"));
				command.ExecuteBatch(arguments);
				Assert.Single(Boxes(network), b => b.BoxType == expected[i]);
			}
			Assert.Contains("fbdOut3 := AND(ADD(SUB(MUL(DIV(", Snippet());
			// R_TRIG, inserted last, ends up innermost and reads fbdIn5 on its CLK pin.
			Assert.Contains("(CLK := fbdIn5).Q", Snippet());
		}

		[Fact]
		public void InsertBoxParallelBelowIsRefusedInFBDAndItsBatchAddsAParallelBranch()
		{
			INetwork network = AddNetwork("fbdOut4 := OR(fbdIn6, fbdIn7) AND fbdIn8;");
			Select(BoxCellOf(network, "OR"));
			IStandardCommand command = Command("network insertboxparallel");
			// The command is disabled in FBD, yet its batch path still runs below and changes the
			// network.
			Assert.False(command.Enabled);
			command.ExecuteBatch(command.CreateBatchArguments());

			network = Network(network.Id);
			Assert.Contains(Trees(network), t => t is IBoxTreeParallel);
			// The new branch gets a placeholder box fed by the OR's first input fbdIn6.
			Assert.Contains("fbdOut4 := AND((OR(fbdIn6, fbdIn7) OR ???(fbdIn6, )), fbdIn8);", Snippet());

			// On a selected range, the inputs in front of it move into the parallel's input once.
			network = AddNetwork("fbdOut41 := fbdIn61 AND fbdIn62 AND fbdIn63 AND fbdIn64;");
			Select(InputPinOf(network, "fbdIn63"));
			string[] arguments = command.CreateBatchArguments();
			// The last argument is the selection list: "tag,None " for each selected element,
			// space separated, here the pins of fbdIn63 and fbdIn64.
			arguments[arguments.Length - 1] = (InputPinOf(network, "fbdIn63") + ",None ") + (InputPinOf(network, "fbdIn64") + ",None ");
			command.ExecuteBatch(arguments);
			string stNetwork = Snippet().Split('\n').Single(l => l.Contains("fbdOut41"));
			// Splitting on "fbdIn62" and skipping the first piece leaves one piece per occurrence,
			// so Single proves fbdIn62 appears once.
			Assert.Single(stNetwork.Split(new[] { "fbdIn62" }, StringSplitOptions.None).Skip(1));
		}

		[Fact]
		public void InsertBoxWithENENOAddsTheFBWithENAndENO()
		{
			INetwork network = AddNetwork("fbdOut5 := fbdIn9 AND fbdIn10;");
			Select(InputPinOf(network, "fbdIn9"));
			// The argument layout of insertemptyboxeneno is reused for insertboxeneno, with the
			// type put first.
			string[] arguments = Arguments("network insertemptyboxeneno");
			arguments[0] = "CTU";
			arguments[1] = string.Empty;
			arguments[2] = "-1";
			Command("network insertboxeneno").ExecuteBatch(arguments);

			IBoxTreeBox ctu = Boxes(network).Single(b => b.BoxType == "CTU");
			Assert.Equal(new[] { "EN", "CU", "RESET", "PV" }, ctu.InputParams.Names);
			Assert.Equal("ENO", ctu.OutputParams.Names[0]);
			Assert.Contains("(EN := fbdIn9, CU := , RESET := , PV := )", Snippet());
		}

		[Fact]
		public void InsertEmptyBoxWithENENOAddsAPlaceholderWithEN()
		{
			INetwork network = AddNetwork("fbdOut6 := fbdIn11 AND fbdIn12;");
			Select(InputPinOf(network, "fbdIn12"));
			Host.Run("network insertemptyboxeneno");

			IBoxTreeBox box = Boxes(network).Single(b => b.BoxType == "???");
			Assert.Equal("EN", box.InputParams.Names[0]);
			Assert.Contains("???(EN := fbdIn12, , )", Snippet());
		}

		[Fact]
		public void InsertExecuteBoxAddsABoxWithAnSTSnippet()
		{
			INetwork network = AddNetwork("fbdOut7 := fbdIn13 AND fbdIn14;");
			Select(InputPinOf(network, "fbdIn13"));
			Host.Run("network insertexecutebox");

			// Only the IBoxTreeBox8 view exposes the snippet members.
			IBoxTreeBox8 box = (IBoxTreeBox8)Boxes(network).Single(b => b.BoxType == "EXECUTE");
			Assert.True(box.ProvidesSTSnippet);
			Assert.NotNull(box.STSnippet);
			Assert.Contains("fbdOut7 := AND(EXECUTE(EN := fbdIn13), fbdIn14);", Snippet());
		}

		[Fact]
		public void InsertConversionBoxConvertsToThePinType()
		{
			INetwork network = AddNetwork("nCount := nCount + xStart;");
			Select(InputPinOf(network, "xStart"));
			// xStart feeds an arithmetic box, so a conversion box is expected on its pin. Only the
			// BOOL_ source side of its type is checked.
			Host.Run("network insertconversionbox");

			IBoxTreeBox box = Boxes(network).Single(b => b.BoxType.Contains("_TO_"));
			Assert.StartsWith("BOOL_TO_", box.BoxType);
			Assert.Contains("(xStart)", Snippet());
		}

		[Fact]
		public void InsertInputAppendsToABoxAndInsertsBeforeAPin()
		{
			INetwork network = AddNetwork("fbdOut8 := fbdIn15 OR fbdIn16;");
			Select(BoxCellOf(network, "OR"));
			Host.Run("network insertinput");
			Select(InputPinOf(network, "fbdIn15"));
			// Trace: OR(fbdIn15, fbdIn16) gets an empty input appended on the box cell, then one
			// inserted before fbdIn15's pin, giving OR(, fbdIn15, fbdIn16, ).
			Host.Run("network insertinput");

			Assert.Equal(4, Boxes(network).Single(b => b.BoxType == "OR").InputItemList.Length);
			Assert.Contains("fbdOut8 := OR(, fbdIn15, fbdIn16, );", Snippet());
		}

		[Fact]
		public void SetOutputMakesTheFocusedPinTheMainOutput()
		{
			INetwork network = NetworkWithTON("fbdOut9", "fbdIn17");
			IBoxTreeBox ton = Boxes(network).Single(b => b.BoxType == "TON");
			// Outputs.List[1] is the second output, ET; OutputOperandPin tags its operand cell.
			Select(((INWLItem)ton.Outputs.List[1]).Id | OutputOperandPin);
			Host.Run("network setoutput");

			ton = Boxes(network).Single(b => b.BoxType == "TON");
			Assert.NotNull(ton.Outputs.List[0]);
			// Slot 0 now holds ET and slot 1 is empty, which is why the snippet reads ".ET".
			Assert.Null(ton.Outputs.List[1]);
			Assert.Contains("fbdOut9 := AND(" + ton.Instance.OperandExpr + "(IN := fbdIn17, PT := ).ET, fbdOn);", Snippet());
		}

		[Fact]
		public void AddENTogglesENAndENOOfTheFocusedBox()
		{
			INetwork network = AddNetwork("fbdOut10 := fbdIn18 AND fbdIn19;");
			Select(BoxCellOf(network, "AND"));
			IToggleCommand command = (IToggleCommand)Command("network adden");
			// Shown because the start's customization sets NWL/EnableToggleEnEnoCommand.
			Assert.False(((IHasConditionalVisibility)command).Hidden);
			Assert.True(command.Enabled);
			Host.Run("network adden");
			IBoxTreeBox box = Boxes(network).Single(b => b.BoxType == "AND");
			Assert.Equal("EN", box.InputParams.Names[0]);
			Assert.True(((IBoxTreeBox5)box).En);

			// The box cell is focused again before the second toggle, which takes EN and ENO off
			// again.
			Select(BoxCellOf(network, "AND"));
			Host.Run("network adden");
			box = Boxes(network).Single(b => b.BoxType == "AND");
			// Without EN the AND's inputs carry no parameter names, so the list is empty.
			Assert.Empty(box.InputParams.Names);
			Assert.Contains("fbdOut10 := AND(fbdIn18, fbdIn19);", Snippet());
		}

		[Fact]
		public void InsertAssignmentAddsAnOutput()
		{
			INetwork network = AddNetwork("fbdOut11 := fbdIn20 AND fbdIn21;");
			Select(MainOutputOf(network, "fbdOut11"));
			Host.Run("network insertassign");

			// Tree 0 is the assignment, and its outputs now hold the new empty output and
			// fbdOut11.
			IOperand[] outputs = ((IBoxTreeAssign)Network(network.Id).GetTree(0)).Outputs.List;
			Assert.Equal(2, outputs.Length);
			Assert.DoesNotContain(outputs, o => o.Flags.Jump || o.Flags.Return);
			// The unnamed new output comes first in the generated text, ahead of fbdOut11.
			Assert.Contains(" := AND(fbdIn20, fbdIn21); fbdOut11 := AND(fbdIn20, fbdIn21);", Snippet());
		}

		[Fact]
		public void InsertJumpAddsAJumpOutput()
		{
			INetwork network = AddNetwork("fbdOut12 := fbdIn22 AND fbdIn23;");
			Select(MainOutputOf(network, "fbdOut12"));
			Host.Run("network insertjump");

			IOperand[] outputs = ((IBoxTreeAssign)Network(network.Id).GetTree(0)).Outputs.List;
			Assert.Single(outputs, o => o.Flags.Jump);
			// The jump label is not checked, only that the value guards a JMP.
			Assert.Contains("IF AND(fbdIn22, fbdIn23) THEN JMP ", Snippet());
		}

		[Fact]
		public void InsertReturnAddsAReturnOutput()
		{
			INetwork network = AddNetwork("fbdOut13 := fbdIn24 AND fbdIn25;");
			Select(MainOutputOf(network, "fbdOut13"));
			Host.Run("network insertreturn");

			IOperand[] outputs = ((IBoxTreeAssign)Network(network.Id).GetTree(0)).Outputs.List;
			Assert.Single(outputs, o => o.Flags.Return);
			Assert.Contains("IF AND(fbdIn24, fbdIn25) THEN RETURN; END_IF;", Snippet());
		}

		[Fact]
		public void UpdateFBParamsAddsTheMissingPinsAndKeepsTheInstance()
		{
			INetwork network = AddNetwork("fbdOut14 := tonDelay(IN := fbdIn26);");
			// The parsed call only names IN, so PT, Q and ET are what the update has to add.
			MakeTON(network);
			Select(BoxCellOf(network, "TON"));
			Host.Run("network updatefbparams");

			IBoxTreeBox ton = Boxes(network).Single(b => b.BoxType == "TON");
			Assert.Equal("tonDelay", ton.Instance.OperandExpr);
			Assert.Equal(new[] { "IN", "PT" }, ton.InputParams.Names);
			Assert.Equal(new[] { "Q", "ET" }, ton.OutputParams.Names);
			Assert.Contains("fbdOut14 := tonDelay(IN := fbdIn26, PT := ).Q;", Snippet());
		}

		[Fact]
		public void RemoveUnusedFBParamsDropsTheUnconnectedPins()
		{
			INetwork network = NetworkWithTON("fbdOut15", "fbdIn27");
			Select(BoxCellOf(network, "TON"));
			Host.Run("network removeunusedfbparams");

			IBoxTreeBox ton = Boxes(network).Single(b => b.BoxType == "TON");
			Assert.Equal(new[] { "IN" }, ton.InputParams.Names);
			Assert.Equal(new[] { "Q" }, ton.OutputParams.Names);
			// PT and ET had nothing connected, so only IN and Q remain.
			Assert.Contains("fbdOut15 := AND(" + ton.Instance.OperandExpr + "(IN := fbdIn27).Q, fbdOn);", Snippet());
		}

		[Fact]
		public void UpdateAllParamsUpdatesEveryBoxInOneUndoStep()
		{
			INetwork first = AddNetwork("fbdOut16 := tonDelay(IN := fbdIn28);");
			MakeTON(first);
			INetwork second = AddNetwork("fbdOut17 := tonDelay(PT := fbdIn29);");
			MakeTON(second);
			// The batch words are spelled as the command is registered.
			Host.Run("project updatedallparams");

			Assert.Equal(new[] { "IN", "PT" }, Boxes(first).Single(b => b.BoxType == "TON").InputParams.Names);
			Assert.Equal(new[] { "IN", "PT" }, Boxes(second).Single(b => b.BoxType == "TON").InputParams.Names);
			Assert.Contains("fbdOut17 := tonDelay(IN := , PT := fbdIn29).Q;", Snippet());

			// A single Undo takes both networks back to one input each, which proves the update
			// formed one undo step.
			_editor.UndoManager.Undo();
			Host.Pump();
			Assert.Single(Boxes(Network(first.Id)).Single(b => b.BoxType == "TON").InputParams.Names);
			Assert.Single(Boxes(Network(second.Id)).Single(b => b.BoxType == "TON").InputParams.Names);
		}

		[Fact]
		public void RepairUpdatesAndCleansTheCallBoxes()
		{
			INetwork network = AddNetwork("fbdOut18 := tonDelay(IN := fbdIn30);");
			// The repair acts on function block call boxes as the text parser builds them; a box that misses the pin PT.
			MakeTON(network);
			Host.Run("network repair");

			// The update adds the pins of the signature (PT, Q, ET), the removal drops the unconnected
			// ones again (PT, ET).
			IBoxTreeBox ton = Boxes(network).Single(b => b.BoxType == "TON");
			Assert.Equal(new[] { "IN" }, ton.InputParams.Names);
			Assert.Equal(new[] { "Q" }, ton.OutputParams.Names);
			Assert.Contains("fbdOut18 := tonDelay(IN := fbdIn30).Q;", Snippet());
		}

		[Fact]
		public void RepairReachesCallBoxesInBoxInputsAndParallels()
		{
			INetwork inBox = AddNetwork("fbdOut21 := fbdIn35 AND tonDelay(IN := fbdIn36);");
			MakeTON(inBox);
			// The same call box as the branch of a parallel.
			NWLNetwork inParallel = new NWLNetwork();
			inParallel.AppendTree(NWLTextParser.ParseStatement("fbdOut22 := fbdIn37 AND tonDelay(IN := fbdIn38);"));
			IBoxTreeAssign assign = (IBoxTreeAssign)inParallel.GetTree(0);
			IBoxTreeBox and = (IBoxTreeBox)assign.RValue;
			// Built by hand: the AND's first input becomes the parallel's input, and its second
			// input, the call, becomes the parallel's branch.
			BoxTreeParallel parallel = new BoxTreeParallel { Mode = OperationMode.AND, Input = and.InputItemList[0] };
			parallel.Append(and.InputItemList[1]);
			assign.RValue = parallel;
			Modify(impl => impl.AppendNetwork(inParallel));
			// MakeTON runs after the append because Boxes finds the network by Id in the editor's
			// list.
			MakeTON(inParallel);
			Host.Run("network repair");

			Assert.Contains("fbdOut21 := AND(fbdIn35, tonDelay(IN := fbdIn36).Q);", Snippet());
			// The call sits inside the parallel, which shows in the parentheses around it.
			Assert.Contains("fbdOut22 := AND(fbdIn37, (tonDelay(IN := fbdIn38).Q));", Snippet());
		}

		[Fact]
		public void ChangeTextRenamesTheSelectedOperand()
		{
			INetwork network = AddNetwork("fbdOut19 := fbdIn32 AND fbdIn33;");
			// OperandOf gives the operand's own Id with no kind bits, unlike InputPinOf.
			Select(OperandOf(network, "fbdIn33"));
			// A declared name: an undeclared one opens the (modal) auto-declare dialog.
			Host.Run("network changetext xDone");

			Assert.Contains("fbdOut19 := AND(fbdIn32, xDone);", Snippet());
		}

		[Fact]
		public void TypingIntoAnEmptyPinSetsItsOperand()
		{
			INetwork network = NetworkWithTON("fbdOut20", "fbdIn34");
			IBoxTreeBox ton = Boxes(network).Single(b => b.BoxType == "TON");
			// InputItemList[1] is the empty PT pin; its operand's Id is focused.
			Select(((IBoxTreeOperand)ton.InputItemList[1]).Operand.Id);
			// Typing a letter on the focused pin's text starts its inline editor (as the editor's key
			// handling does); Enter ends the edit.
			GfxCell cell = Gfx().FocusedCell;
			Type type = cell.GetType();
			// BeginEdit with a char reports through its bool whether an edit started, here seeded
			// with 't'.
			Assert.True((bool)type.GetMethod("BeginEdit", new[] { typeof(char) }).Invoke(cell, new object[] { 't' }));
			object inline = type.GetProperty("InlineEditor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(cell);
			inline.GetType().GetProperty("Text").SetValue(inline, "tDelay");
			// false ends the edit without cancelling, so the text is kept; the EXECUTE test passes
			// true to drop it.
			type.GetMethod("EndEdit", new[] { typeof(bool) }).Invoke(cell, new object[] { false });
			Host.Pump();

			Assert.Contains("(IN := fbdIn34, PT := tDelay).Q", Snippet());
		}

		[Fact]
		public void ConnectAndDisconnectGoThroughANamedSplitPoint()
		{
			// With no statements the network is empty, and the box inserted on it becomes tree 0.
			INetwork network = AddNetwork();
			Select(network.Id);
			Host.Run("network insertemptybox");
			network = Network(network.Id);
			IBoxTreeBox source = (IBoxTreeBox)network.GetTree(0);
			network.AppendTree(NWLTextParser.ParseStatement("fbdOut21 := fbdIn35 AND fbdIn36;"));
			// The appended statement only reaches the editor once the network is replaced.
			ReplaceNetwork(network);
			IBoxTreeOperand target = Operands(network).Single(o => o.Operand.OperandExpr == "fbdIn36");
			IBoxTreeOperand target2 = Operands(network).Single(o => o.Operand.OperandExpr == "fbdIn35");

			// The selection: the network, the focused element, and the selected elements (the box's
			// output, then the input to connect to it).
			string stSource = (((INWLItem)source).Id | BoxOutputPin) + ",None";
			string stTarget = (((INWLItem)target).Id | InputPin) + ",None";
			string stTarget2 = (((INWLItem)target2).Id | InputPin) + ",None";
			// The arguments are the network Id, the focused element, an empty field and the
			// selection list. The list holds the box output first, then the inputs to connect to
			// it, each followed by a space.
			string[] arguments = { network.Id.ToString(), stSource, string.Empty, stSource + " " + stTarget + " " + stTarget2 + " " };
			Select(((INWLItem)source).Id | BoxOutputPin);
			Assert.True(Command("network connect").Enabled);
			Command("network connect").ExecuteBatch(arguments);

			network = Network(network.Id);
			// Exactly one item index holds a split point; Single fails if the connect made none or
			// more.
			IOperand split = Enumerable.Range(0, network.NetworkItemCount).Select(i => network.GetSplitPoint(i)).Single(s => s != null);
			Assert.StartsWith("_B", split.OperandExpr);
			Assert.Contains("fbdOut21 := AND(" + split.OperandExpr + ", " + split.OperandExpr + ");", Snippet());

			// Both inputs now read the split point, so First takes either one.
			target = Operands(network).First(o => o.Operand.OperandExpr == split.OperandExpr);
			stTarget = (((INWLItem)target).Id | InputPin) + ",None";
			// The box output, now connected, is connected once more: nothing changes.
			Command("network connect").ExecuteBatch(new[] { arguments[0], stSource, string.Empty, stSource + " " + stTarget + " " });
			Assert.Contains("fbdOut21 := AND(" + split.OperandExpr + ", " + split.OperandExpr + ");", Snippet());
			// Disconnecting one of the two readers leaves one, which brings on the take-back noted
			// below.
			Command("network disconnect").ExecuteBatch(new[] { arguments[0], stTarget, string.Empty, stTarget + " " });
			// The split point with one reader left is taken back into the tree.
			Assert.Contains("fbdOut21 := AND(???, ???(, ));", Snippet());
		}

		[Fact]
		public void NormalizeNetworkRemovesAStrayOperand()
		{
			// The second statement is a bare operand, which makes a second tree in the network.
			INetwork network = AddNetwork("fbdOut24 := fbdIn39 AND fbdIn40;", "fbdStray");
			Select(network.Id);
			Assert.True(Command("network normalizenetwork").Enabled);
			Host.Run("network normalizenetwork");

			Assert.Equal(1, Network(network.Id).NetworkItemCount);
			Assert.DoesNotContain("fbdStray", Snippet());
			Assert.Contains("fbdOut24 := AND(fbdIn39, fbdIn40);", Snippet());
		}

		[Fact]
		public void InsertBoxOnTheNetworkKeepsTheOutputItFollows()
		{
			INetwork network = AddNetwork("fbdOut25 := fbdIn41 AND fbdIn42;");
			Select(network.Id);
			// With the network focused rather than a pin, the box is added after the existing
			// output instead of inside it.
			InsertTON();

			// The box follows the output (a branch): the assignment stays and the box gets the output's value.
			IBoxTreeBox ton = Boxes(network).Single(b => b.BoxType == "TON");
			Assert.Contains("fbdOut25 := AND(fbdIn41, fbdIn42); " + ton.Instance.OperandExpr + "(IN := fbdOut25, PT := );", Snippet());
		}

		// ---- rules ----

		[Fact]
		public void InsertInputIsRefusedOnABoxThatIsNotExtensible()
		{
			INetwork network = NetworkWithTON("fbdOut22", "fbdIn37");
			Select(BoxCellOf(network, "TON"));
			Assert.False(Command("network insertinput").Enabled);
			Select(BoxCellOf(network, "TON"));
			// The same box still enables the parameter update, so the refusal is particular to
			// insert input.
			Assert.True(Command("network updatefbparams").Enabled);
		}

		[Fact]
		public void SetOutputIsRefusedOnTheMainOutputAndBoxCommandsOnABox()
		{
			INetwork network = NetworkWithTON("fbdOut23", "fbdIn38");
			// ET's operand pin, not the main output, so set output is allowed here.
			Select(((INWLItem)Boxes(network).Single(b => b.BoxType == "TON").Outputs.List[1]).Id | OutputOperandPin);
			Assert.True(Command("network setoutput").Enabled);
			Select(MainOutputOf(network, "fbdOut23"));
			Assert.False(Command("network setoutput").Enabled);
			Assert.True(Command("network insertjump").Enabled);
			Assert.False(Command("network insertcustombox0").Enabled);
			Select(BoxCellOf(network, "TON"));
			Assert.False(Command("network insertbox").Enabled);
			Assert.False(Command("network insertassign").Enabled);
		}

		// ---- helpers ----

		private string Snippet()
		{
			// The ST is built from the implementation at the time of the call, so each check sees
			// the latest changes.
			return ((ILanguageModelSnippetProvider)Host.Implementation(_editor)).GetImplementationSnippet();
		}

		private static IStandardCommand Command(string stWords)
		{
			string[] rest;
			// The words left over after the command name are not used.
			return Host.Setup.FindBatchCommand(stWords.Split(' '), out rest);
		}

		private static string[] Arguments(string stWords)
		{
			return Command(stWords).CreateBatchArguments();
		}

		/// <summary>Appends a network with the statements to PLC_PRG (the editor shows it at once).</summary>
		private INetwork AddNetwork(params string[] statements)
		{
			// Each statement parses into one tree. With no statements the network stays empty.
			NWLNetwork network = new NWLNetwork();
			foreach (string stStatement in statements)
			{
				network.AppendTree(NWLTextParser.ParseStatement(stStatement));
			}
			Modify(impl => impl.AppendNetwork(network));
			// The returned object is used for its Id; callers read current state through
			// Network(network.Id).
			return network;
		}

		private void ReplaceNetwork(INetwork network)
		{
			// The network in the implementation with the same Id is the one replaced.
			Modify(impl => impl.ReplaceNetwork(Array.FindIndex(impl.NetworkList, n => n.Id == network.Id), network));
		}

		/// <summary>Changes PLC_PRG as another part of the host would: taken to modify and handed back.</summary>
		private static void Modify(Action<NWLImplementationObject> change)
		{
			// The object is taken to modify, changed and handed back with SetObject, the order the
			// object manager needs.
			IMetaObject mo = Host.Setup.ObjectManager.GetObjectToModify(Host.Setup.ProjectHandle, Host.Setup.Project.ProgramGuid);
			change((NWLImplementationObject)((PELTELOR.ElreVia.POUObject.IPOUObject)mo.Object).Implementation);
			Host.Setup.ObjectManager.SetObject(mo, true, null);
			// Pump lets the editor show the change before the test goes on.
			Host.Pump();
		}

		/// <summary>A network "stOut := TON(IN := stIn)" made by the insert box command (PT and ET empty).</summary>
		private INetwork NetworkWithTON(string stOut, string stIn)
		{
			// The second AND input fbdOn keeps the network valid, so the TON goes only on stIn's
			// pin.
			INetwork network = AddNetwork(stOut + " := " + stIn + " AND fbdOn;");
			Select(InputPinOf(network, stIn));
			InsertTON();
			// The editor's current copy is returned, with the TON in it.
			return Network(network.Id);
		}

		/// <summary>Inserts a TON box at the selection, as the batch gives the insert box command its type.</summary>
		private static void InsertTON()
		{
			// The argument layout of insertemptybox serves insertbox, with the box type put first.
			string[] arguments = Arguments("network insertemptybox");
			arguments[0] = "TON";
			arguments[1] = string.Empty;
			arguments[2] = "-1";
			Command("network insertbox").ExecuteBatch(arguments);
		}

		/// <summary>The parsed call "tonDelay(...)" becomes a TON call box (its type from the declaration).</summary>
		private void MakeTON(INetwork network)
		{
			// The box is found by its instance name, since the parsed call has no type until this
			// line sets it.
			IBoxTreeBox box = Boxes(network).Single(b => b.Instance.OperandExpr == "tonDelay");
			box.BoxType = "TON";
			// Handing the network back makes the editor take the changed type.
			ReplaceNetwork(network);
		}

		private INetwork Network(long lId)
		{
			// Single throws if the Id is no longer in the editor's list.
			return Host.Implementation(_editor).NetworkList.Single(n => n.Id == lId);
		}

		private GfxEdControl Gfx()
		{
			return Host.Gfx(_editor);
		}


		/// <summary>Focuses the cell with the tag as the editor's Select does (no length: the cell only).</summary>
		private void Select(long lTag)
		{
			// The tag is combined with offset 0, and length 0 focuses the cell only. A tag that
			// matches no cell fails at the assert below.
			_editor.Select(PositionHelper.CombinePosition(lTag, 0), 0);
			Assert.NotNull(Gfx().FocusedCell);
		}

		private long InputPinOf(INetwork network, string stOperand)
		{
			// Operand names must be unique in the network, or Single throws.
			return ((INWLItem)Operands(network).Single(o => o.Operand.OperandExpr == stOperand)).Id | InputPin;
		}

		private long OperandOf(INetwork network, string stOperand)
		{
			return ((INWLItem)Operands(network).Single(o => o.Operand.OperandExpr == stOperand).Operand).Id;
		}

		private long BoxCellOf(INetwork network, string stType)
		{
			return ((INWLItem)Boxes(network).Single(b => b.BoxType == stType)).Id | BoxCell;
		}

		private long MainOutputOf(INetwork network, string stOutput)
		{
			// The main output is looked up among the outputs of the network's assignments, then
			// tagged as MainOutput.
			IOperand output = Trees(network).OfType<IBoxTreeAssign>().SelectMany(a => a.Outputs.List).Single(o => o.OperandExpr == stOutput);
			return ((INWLItem)output).Id | MainOutput;
		}

		private IEnumerable<IBoxTreeBox> Boxes(INetwork network)
		{
			return Trees(network).OfType<IBoxTreeBox>();
		}

		private IEnumerable<IBoxTreeOperand> Operands(INetwork network)
		{
			return Trees(network).OfType<IBoxTreeOperand>();
		}

		/// <summary>All trees of the network as the editor has it now.</summary>
		private IEnumerable<IBoxTree> Trees(INetwork network)
		{
			// The network is re-read on each call, so results after a command reflect it.
			INetwork current = Network(network.Id);
			List<IBoxTree> trees = new List<IBoxTree>();
			for (int i = 0; i < current.NetworkItemCount; i++)
			{
				Collect(current.GetTree(i), trees);
			}
			return trees;
		}

		private static void Collect(IBoxTree tree, List<IBoxTree> trees)
		{
			// Empty pins hold null and add nothing to the list.
			if (tree == null)
			{
				return;
			}
			// Pre-order: each tree comes before its inputs, so a box's inputs follow it in the
			// list.
			trees.Add(tree);
			if (tree is IBoxTreeAssign)
			{
				Collect(((IBoxTreeAssign)tree).RValue, trees);
			}
			else if (tree is IBoxTreeBox)
			{
				foreach (IBoxTree input in ((IBoxTreeBox)tree).InputItemList)
				{
					Collect(input, trees);
				}
			}
			else if (tree is IBoxTreeParallel)
			{
				Collect(((IBoxTreeParallel)tree).Input, trees);
				foreach (IBoxTree branch in ((IBoxTreeParallel)tree).Trees)
				{
					Collect(branch, trees);
				}
			}
			else if (tree is IBoxTreeDemux)
			{
				Collect(((IBoxTreeDemux)tree).Input, trees);
			}
			else if (tree is IBoxTreeTerminator)
			{
				// Other kinds, operands among them, are added without descending; box outputs are
				// never walked.
				Collect(((IBoxTreeTerminator)tree).Input, trees);
			}
		}
	}
}
