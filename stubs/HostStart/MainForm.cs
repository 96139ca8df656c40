// Stand-in host program: the main window with the project tree and the editor area.
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.HostStart
{
	internal class MainForm : Form
	{
		public MainForm()
		{
			Text = "NWL editor - stand-in host";
			ClientSize = new Size(1024, 700);
		}
	}
}
