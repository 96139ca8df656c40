using PELTELOR.ElreVia.NWLEditor;
using Xunit;

namespace NWLEditor.Tests
{
	public class SafetyTypesTests
	{
		[Fact]
		public void PinSideFlagsCombine()
		{
			Pos pos = Pos.Left | Pos.Up;
			Assert.True((pos & Pos.Left) != 0);
			Assert.Equal(Pos.None, pos & Pos.Right);
		}
	}
}
