using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using Xunit;

namespace NWLEditor.Tests
{
	/// <summary>
	/// The EXECUTE box on PLC_PRG: inserted as the host's batch runs it, its inline ST snippet edited
	/// in place and stored in the box.
	/// </summary>
	public class ExecuteBoxJobsTests
	{
		private readonly PELTELOR.ElreVia.NWLEditor.NWLEditor _editor;
		public ExecuteBoxJobsTests()
		{
			Host.Reset();
			Host.Setup.MessageService.ShowDialogs = false;
			_editor = Host.Open(Host.Setup.Project.ProgramGuid);
		}

		[Fact]
		public void ExecuteBoxKeepsTheSTTypedIntoItsSnippetEditor()
		{
			InsertExecuteBoxAndEditSnippet();
			// The snippet editor shows over the box, sized from its resources (200 x 60).
			Control snippetControl = Host.All(Gfx()).Single(c => c.GetType().Name == "STSnippetControl");
			Assert.True(snippetControl.Visible);
			Assert.Equal(60, snippetControl.Height);
			SnippetTextBox().Text = "nCount := nCount + 2;\r\nxDone := TRUE;";
			LeaveSnippet();

			Assert.DoesNotContain(Host.All(Gfx()), c => c.GetType().Name == "STSnippetControl");
			Assert.Contains("EXECUTE(EN := ) { nCount := nCount + 2; xDone := TRUE; }", Snippet());
			_editor.Reload();
			Host.Pump();
			Assert.Equal("nCount := nCount + 2;\nxDone := TRUE;", SnippetCell().Text);
		}

		[Fact]
		public void EscapeInTheSnippetEditorDropsTheTypedST()
		{
			GfxCell cell = InsertExecuteBoxAndEditSnippet();
			SnippetTextBox().Text = "nCount := 0;";
			// Esc in the snippet editor ends the edit cancelled.
			Assert.True((bool)cell.GetType().GetMethod("EndEdit", new[] { typeof(bool) }).Invoke(cell, new object[] { true }));
			LeaveSnippet();

			Assert.Contains("EXECUTE(EN := );", Snippet());
			Assert.DoesNotContain("nCount := 0;", Snippet());
		}

		// ---- helpers ----

		/// <summary>Inserts an EXECUTE box in a new network and opens its snippet editor (as a double click does).</summary>
		private GfxCell InsertExecuteBoxAndEditSnippet()
		{
			Host.Setup.RunBatchLine("network insertnetwork");
			Host.Setup.RunBatchLine("network insertexecutebox");
			Host.Pump();
			_editor.Select(PositionHelper.CombinePosition((long)SnippetCell().Tag, 0), -1);
			GfxCell cell = Gfx().FocusedCell;
			Assert.Same(SnippetCell(), cell);
			Assert.True((bool)cell.GetType().GetMethod("BeginEdit", Type.EmptyTypes).Invoke(cell, null));
			return cell;
		}

		private void LeaveSnippet()
		{
			_editor.Select(PositionHelper.CombinePosition(Host.Implementation(_editor).NetworkList[0].Id, 0), -1);
			Host.Pump();
		}

		private GfxCell SnippetCell()
		{
			return Host.All(Gfx().Cells).Single(c => c.GetType().Name == "NWLSTSnippetCell");
		}

		private TextBox SnippetTextBox()
		{
			return Host.All(Gfx()).Single(c => c.GetType().Name == "STSnippetControl").Controls[0].Controls.OfType<TextBox>().Single();
		}

		private string Snippet()
		{
			return ((ILanguageModelSnippetProvider)Host.Implementation(_editor)).GetImplementationSnippet();
		}

		private GfxEdControl Gfx()
		{
			return Host.Gfx(_editor);
		}
	}
}
