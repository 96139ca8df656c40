using PELTELOR.ElreVia.NWLObject;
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
	}
}
