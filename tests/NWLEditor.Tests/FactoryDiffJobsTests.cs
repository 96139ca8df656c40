using System;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ProjectCompare;
using Xunit;
using Xunit.Abstractions;

namespace NWLEditor.Tests
{
	public class FactoryDiffJobsTests
	{
		private readonly ITestOutputHelper _out;
		public FactoryDiffJobsTests(ITestOutputHelper o) { _out = o; }

		[Fact]
		public void Explore()
		{
			Guid guid = Host.Setup.Project.ActionGuid;
			var editor = Host.Open(guid);
			Host.Setup.RunBatchLine("network insertnetwork");
			IEmbeddedDiffViewer diff = Host.Setup.CreateDiffViewer(guid);
			_out.WriteLine(diff.AdditionsCount + " " + diff.DeletionsCount + " " + diff.ChangesCount);
			var f = new System.Windows.Forms.Form();
			diff.EmbeddedControl.Dock = System.Windows.Forms.DockStyle.Fill;
			f.Controls.Add(diff.EmbeddedControl);
			f.Show();
			Host.Pump();
			diff.Panes[0].Focus();
			Host.Pump();
			_out.WriteLine("can next " + diff.CanNextDiff + " accept " + diff.CanAcceptBlock);
			diff.NextDiff();
			_out.WriteLine("can next " + diff.CanNextDiff + " accept " + diff.CanAcceptBlock + " prev " + diff.CanPreviousDiff);
			diff.AcceptBlock();
			_out.WriteLine("dirty " + diff.IsDirty());
			diff.Finish(true);
			Host.Pump();
			var mo = Host.Setup.ObjectManager.GetObjectToRead(Host.Setup.ProjectHandle, guid);
			_out.WriteLine("n " + ((PELTELOR.ElreVia.ActionObject.IActionObject)mo.Object).Implementation);
			_out.WriteLine("n " + ((INWLImplementationObject)((PELTELOR.ElreVia.ActionObject.IActionObject)mo.Object).Implementation).NetworkList.Length);
			f.Close();
		}
	}
}
