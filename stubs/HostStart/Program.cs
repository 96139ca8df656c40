// Stand-in host program (the start): opens the NWL editor plug-in in a window, as the host would.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.HostStart
{
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			using (MainForm form = new MainForm())
				Application.Run(form);
			return 0;
		}
	}
}
