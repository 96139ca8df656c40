using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.HostStart;
using PELTELOR.ElreVia.NWLObject;
using Xunit;

// The host's services are singletons of one process: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NWLEditor.Tests
{
	/// <summary>Opens a sample object in the network editor through the start's own setup.</summary>
	internal static class Host
	{
		public static HostSetup Setup => HostSetup.Start();

		private static MainForm s_form;

		/// <summary>Opens the object in the start's main window and focuses its network editor.</summary>
		public static PELTELOR.ElreVia.NWLEditor.NWLEditor Open(Guid objectGuid)
		{
			if (s_form == null)
			{
				// A message box would wait for a click: the tests read the messages from the service instead.
				Setup.MessageService.ShowDialogs = false;
				s_form = new MainForm(Setup);
				s_form.Show();
			}
			IEditorView view = s_form.Open(objectGuid);
			Pump();
			s_form.FocusEditorInFront();
			Pump();
			return HostSetup.GetNWLEditor(view);
		}

		/// <summary>Each test starts on the project as loaded: offline, objects as first built (open editors reload them).</summary>
		public static void Reset()
		{
			if (Setup.IsLoggedIn)
			{
				Setup.Logout();
			}
			Setup.Project.Restore();
		}

		/// <summary>Lets the window and the editor's update timer run, as the message loop would.</summary>
		public static void Pump()
		{
			DateTime end = DateTime.Now.AddMilliseconds(700);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>The network implementation the editor shows (its object to read).</summary>
		public static INWLImplementationObject Implementation(PELTELOR.ElreVia.NWLEditor.NWLEditor editor)
		{
			IMetaObject mo = editor.GetObjectToRead();
			return (INWLImplementationObject)((PELTELOR.ElreVia.POUObject.IPOUObject)mo.Object).Implementation;
		}
	}
}
