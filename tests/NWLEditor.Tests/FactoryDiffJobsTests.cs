using System;
using PELTELOR.ElreVia.HostStart;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ProjectCompare;
using Xunit;
using Xunit.Abstractions;

namespace NWLEditor.Tests
{
	public class FactoryDiffJobsTests
	{
		public FactoryDiffJobsTests()
		{
			Host.Reset();
		}

		private readonly ITestOutputHelper _out;
		public FactoryDiffJobsTests(ITestOutputHelper o) { _out = o; }

		[Fact]
		public void Explore()
		{
			Guid guid = Host.Setup.Project.TransitionGuid;
			var editor = Host.Open(guid);
			Host.Setup.RunBatchLine("network insertnetwork");
			using (CompareForm form = CompareForm.Create(Host.Setup, Host.Setup.Frame.EditorViewInFront))
			{
				form.Show();
				Host.Pump();
				_out.WriteLine(form.CountsText + " focus " + form.Viewer.Panes[0].ContainsFocus + " " + form.ActiveControl);
				form.NextItem.PerformClick();
				Host.Pump();
				_out.WriteLine("accept " + form.AcceptBlockItem.Enabled + " focus " + form.Viewer.Panes[0].ContainsFocus);
				form.AcceptBlockItem.PerformClick();
				Host.Pump();
				_out.WriteLine(form.CountsText);
				form.OkButton.PerformClick();
				Host.Pump();
			}
			_out.WriteLine("n " + Host.Setup.ObjectManager.GetObjectToRead(Host.Setup.ProjectHandle, guid).Object);
		}
	}
}
