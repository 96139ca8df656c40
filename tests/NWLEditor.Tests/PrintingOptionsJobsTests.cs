using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.HostStart;
using Xunit;

namespace NWLEditor.Tests
{
	public class PrintingOptionsJobsTests
	{
		/// <summary>Opens the plug-in's options page as the start's Tools > Options does, sets the named controls and saves it.</summary>
		private static void SetOnOptionsPage(params object[] nameValuePairs)
		{
			IOptionEditor page = new PELTELOR.ElreVia.NWLEditor.OptionEditor();
			using (Control control = page.CreateControl())
			{
				for (int i = 0; i < nameValuePairs.Length; i += 2)
				{
					Control c = control.Controls.Find((string)nameValuePairs[i], true).Single();
					if (c is CheckBox)
					{
						((CheckBox)c).Checked = (bool)nameValuePairs[i + 1];
					}
					else
					{
						((ComboBox)c).SelectedIndex = (int)nameValuePairs[i + 1];
					}
				}
				string stMessage = null;
				Control failed = null;
				Assert.True(page.Save(control, ref stMessage, ref failed));
			}
		}

		/// <summary>Prints the editor as the start's print preview does (File > Print preview).</summary>
		private static List<Bitmap> Print(PELTELOR.ElreVia.NWLEditor.NWLEditor editor, Size pageSize)
		{
			return MainForm.PrintPages(editor, pageSize, new Rectangle(Point.Empty, pageSize));
		}

		private static int InkedPixels(Bitmap bmp)
		{
			int n = 0;
			for (int x = 0; x < bmp.Width; x += 2)
			{
				for (int y = 0; y < bmp.Height; y += 2)
				{
					if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
					{
						n++;
					}
				}
			}
			return n;
		}

		[Fact]
		public void PrintsThePouAsPosterAndScaledToFit()
		{
			var editor = Host.Open(Host.Setup.Project.ProgramGuid);
			Size narrow = new Size(200, 150);

			SetOnOptionsPage("_fitMethodIconComboBox", 0);
			List<Bitmap> poster = Print(editor, narrow);
			SetOnOptionsPage("_fitMethodIconComboBox", 1);
			List<Bitmap> scaled = Print(editor, narrow);
			SetOnOptionsPage("_fitMethodIconComboBox", 0);

			Assert.True(poster.Count > 1, "poster pages: " + poster.Count);
			Assert.True(scaled.Count < poster.Count, "scaled " + scaled.Count + " poster " + poster.Count);
			Assert.True(InkedPixels(poster[0]) > 0);
			Assert.True(InkedPixels(scaled[0]) > 0);
		}
	}
}
