using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;
using Xunit;

namespace NWLEditor.Tests
{
	public class NetworkJobsTests
	{
		[Fact]
		public void InsertNetworkAddsANetwork()
		{
			var program = Host.Setup.Project.ProgramGuid;
			var editor = Host.Open(program);
			int nBefore = Host.Implementation(editor).NetworkList.Length;
			Host.Setup.RunBatchLine("network insertnetwork");
			Assert.Equal(nBefore + 1, Host.Implementation(editor).NetworkList.Length);
		}

		[Fact]
		public void InsertAboveAndBelowTheSelectedNetwork()
		{
			var editor = OpenProgram();
			INetwork[] before = Host.Implementation(editor).NetworkList;
			SelectNetwork(editor, 1);
			Host.Setup.RunBatchLine("network insertnetwork");
			INetwork[] after = Host.Implementation(editor).NetworkList;
			Assert.Equal(before.Length + 1, after.Length);
			Assert.Equal(before[1].Id, after[2].Id);
			SelectNetwork(editor, 2);
			Host.Setup.RunBatchLine("network insertnetworkbelow");
			INetwork[] after2 = Host.Implementation(editor).NetworkList;
			Assert.Equal(before[1].Id, after2[2].Id);
			Assert.Equal(before.Length + 2, after2.Length);
		}

		[Fact]
		public void ToggleCommentAndLabel()
		{
			var editor = OpenProgram();
			SelectNetwork(editor, 0);
			bool b = Host.Implementation(editor).NetworkList[0].OutCommented;
			Host.Setup.RunBatchLine("network togglenetworkoutcomment");
			Assert.Equal(!b, Host.Implementation(editor).NetworkList[0].OutCommented);
			Host.Setup.RunBatchLine("network togglenetworkoutcomment");
			Assert.Equal(b, Host.Implementation(editor).NetworkList[0].OutCommented);
			SelectNetwork(editor, 0);
			Host.Setup.RunBatchLine("network insertlabel");
			Assert.Equal("Label", Host.Implementation(editor).NetworkList[0].Label);
		}

		[Fact]
		public void ViewsAndILLines()
		{
			var editor = OpenProgram();
			Host.Setup.RunBatchLine("network viewasil");
			Host.Pump();
			var impl = Host.Implementation(editor);
			Assert.Equal("Il", impl.DefaultViewMode);
			Assert.All(impl.NetworkList, n => Assert.True(((INetworkWithIL)n).ILActive));
			SelectNetwork(editor, 0);
			int nLines = ((INetworkWithIL)Host.Implementation(editor).NetworkList[0]).ILLineCount;
			Host.Setup.RunBatchLine("network insertilline");
			Assert.Equal(nLines + 1, ((INetworkWithIL)Host.Implementation(editor).NetworkList[0]).ILLineCount);
			Host.Setup.RunBatchLine("network deleteilline");
			Assert.Equal(nLines, ((INetworkWithIL)Host.Implementation(editor).NetworkList[0]).ILLineCount);
			Host.Setup.RunBatchLine("network viewasladder");
			Host.Pump();
			impl = Host.Implementation(editor);
			Assert.Equal("Ld", impl.DefaultViewMode);
			Assert.All(impl.NetworkList, n => Assert.False(((INetworkWithIL)n).ILActive));
			Host.Setup.RunBatchLine("network viewasfbd");
			Host.Pump();
			Assert.Equal("Fbd", Host.Implementation(editor).DefaultViewMode);
		}

		[Fact]
		public void LanguageModelDialogShowsPlainAndStructured()
		{
			OpenProgram();
			string stStructured = null, stPlain = null;
			WhileModal<PELTELOR.ElreVia.NWLEditor.LanguageModelDialog>(dlg =>
			{
				var boxes = AllControls(dlg).OfType<TextBox>().ToArray();
				stStructured = string.Join("|", boxes.Select(b => b.Text));
				AllControls(dlg).OfType<CheckBox>().First().Checked = false;
				stPlain = string.Join("|", boxes.Select(b => b.Text));
				dlg.Close();
			});
			Host.Setup.RunBatchLine("nwl viewlanguagemodel");
			Console.WriteLine("STRUCT: " + stStructured);
			Console.WriteLine("PLAIN: " + stPlain);
			Assert.Contains("xMotor", stStructured);
			Assert.Contains("xMotor", stPlain);
		}

		[Fact]
		public void GoToByNumberAndLabel()
		{
			var editor = OpenProgram();
			string stError = null;
			WhileModal<PELTELOR.ElreVia.BasicNWLEditor.GoToDialog>(dlg =>
			{
				var combo = AllControls(dlg).OfType<ComboBox>().First();
				combo.Text = "999";
				var ep = (ErrorProvider)typeof(PELTELOR.ElreVia.BasicNWLEditor.GoToDialog).GetField("_errorProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dlg);
				stError = ep.GetError(combo);
				combo.Text = "2";
				AllControls(dlg).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
			});
			Host.Setup.RunBatchLine("network goto");
			Console.WriteLine("GOTOERR: " + stError);
			Assert.False(string.IsNullOrEmpty(stError));
		}

		[Fact]
		public void CollapseAndExpandAll()
		{
			var editor = OpenProgram();
			var collapse = Host.Setup.Commands.OfType<PELTELOR.ElreVia.NWLEditor.CollapseAllNetworksCommand>().First();
			var expand = Host.Setup.Commands.OfType<PELTELOR.ElreVia.NWLEditor.ExpandAllNetworksCommand>().First();
			Assert.True(collapse.Enabled);
			Host.Setup.RunBatchLine("network collapseallnetwork");
			Assert.True(expand.Enabled);
			Assert.False(collapse.Enabled);
			Host.Setup.RunBatchLine("network expandallnetwork");
			Assert.True(collapse.Enabled);
		}

		private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control cc in AllControls(c))
				{
					yield return cc;
				}
			}
		}

		/// <summary>Runs the action on the modal dialog of type T once it shows (from a timer, as the dialog blocks the caller).</summary>
		private static void WhileModal<T>(Action<T> action) where T : Form
		{
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				T dlg = Application.OpenForms.OfType<T>().FirstOrDefault();
				if (dlg != null && dlg.Visible)
				{
					timer.Stop();
					timer.Dispose();
					action(dlg);
				}
			};
			timer.Start();
		}

		private static PELTELOR.ElreVia.NWLEditor.NWLEditor OpenProgram()
		{
			return Host.Open(Host.Setup.Project.ProgramGuid);
		}

		/// <summary>Selects the network at the index as a click on its left strip does.</summary>
		private static void SelectNetwork(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, int nIndex)
		{
			INetwork network = Host.Implementation(editor).NetworkList[nIndex];
			editor.Select(PositionHelper.CombinePosition(network.Id, 0), -1);
			Host.Pump();
		}
	}
}
