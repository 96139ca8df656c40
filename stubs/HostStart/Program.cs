// Stand-in host program (the start): opens the NWL editor plug-in in a window, as the host would.
// Arguments: --open NAME (open that object at start), --batch FILE (run the batch commands in FILE,
// one a line, in the editor opened at start).
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.HostStart
{
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			string stOpen = null;
			string stBatch = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--open" && i + 1 < args.Length)
				{
					stOpen = args[++i];
				}
				else if (args[i] == "--batch" && i + 1 < args.Length)
				{
					stBatch = args[++i];
				}
				else
				{
					Console.Error.WriteLine("Usage: HostStart.exe [--open NAME] [--batch FILE]");
					return 2;
				}
			}

			Application.EnableVisualStyles();
			// Exceptions in event handlers are written to stderr (and the program goes on), as a host logs them.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += (s, e) => Console.Error.WriteLine("HostStart: unhandled: " + e.Exception);
			HostSetup host = HostSetup.Start();
			using (MainForm form = new MainForm(host))
			{
				// The batch commands act on the focused editor, so they run once the window is up.
				form.Shown += (s, e) =>
				{
					if (stOpen == null && stBatch != null)
					{
						stOpen = "PLC_PRG";
					}
					if (stOpen != null)
					{
						Guid guid = host.FindObject(stOpen);
						if (guid == Guid.Empty)
						{
							Console.Error.WriteLine("HostStart: no object named " + stOpen);
						}
						else
						{
							form.Open(guid);
						}
					}
					if (stBatch != null)
					{
						// The editor fills its display on its update timer; the batch runs after that.
						Timer timer = new Timer();
						timer.Interval = 1000;
						timer.Tick += (s2, e2) =>
						{
							timer.Stop();
							timer.Dispose();
							form.FocusEditorInFront();
							try
							{
								host.RunBatchFile(stBatch);
								form.Refresh();
							}
							catch (Exception ex)
							{
								Console.Error.WriteLine("HostStart: batch: " + ex);
							}
						};
						timer.Start();
					}
				};
				Application.Run(form);
			}
			return 0;
		}
	}
}
