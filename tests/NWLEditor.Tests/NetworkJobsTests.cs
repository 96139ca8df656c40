using System;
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
