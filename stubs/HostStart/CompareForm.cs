// Stand-in host program (the start): the compare window around the plug-in's diff viewer, with the
// host's compare commands (previous / next difference, accept block / single) and the counts.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.HostStart
{
	public class CompareForm : Form
	{
		private readonly IEmbeddedDiffViewer _viewer;
		private readonly ToolStrip _tools = new ToolStrip();
		private readonly ToolStripLabel _counts = new ToolStripLabel();

		private CompareForm(IEmbeddedDiffViewer viewer)
		{
			_viewer = viewer;
			Text = "Compare: " + viewer.LeftLabel + " / " + viewer.RightLabel;
			ClientSize = new Size(1000, 650);
			StartPosition = FormStartPosition.CenterParent;

			PreviousItem = AddItem("Previous difference", () => _viewer.PreviousDiff());
			NextItem = AddItem("Next difference", () => _viewer.NextDiff());
			AcceptBlockItem = AddItem("Accept block", () => _viewer.AcceptBlock());
			AcceptSingleItem = AddItem("Accept single", () => _viewer.AcceptSingle());
			_tools.Items.Add(new ToolStripSeparator());
			_tools.Items.Add(_counts);

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
			OkButton = new Button { Text = "OK", Width = 80 };
			Button cancel = new Button { Text = "Cancel", Width = 80, DialogResult = DialogResult.Cancel };
			OkButton.Click += (s, e) =>
			{
				// The accepted differences go into the left object.
				_viewer.Finish(true);
				DialogResult = DialogResult.OK;
				Close();
			};
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(OkButton);
			CancelButton = cancel;

			Control embedded = _viewer.EmbeddedControl;
			embedded.Dock = DockStyle.Fill;
			Controls.Add(embedded);
			Controls.Add(buttons);
			Controls.Add(_tools);

			// The compare commands act on the selected difference of the focused pane; the left
			// pane takes the focus once the window is up (not before).
			Shown += (s, e) => BeginInvoke((Action)FocusLeftPane);
			FormClosed += (s, e) =>
			{
				if (DialogResult != DialogResult.OK)
				{
					_viewer.Finish(false);
				}
			};
			Application.Idle += OnIdle;
			Disposed += (s, e) => Application.Idle -= OnIdle;
		}

		/// <summary>The compare window between the object of the view (saved first) as it is now and as opened; null when no diff viewer accepts it.</summary>
		public static CompareForm Create(HostSetup host, IEditorView view)
		{
			view.Editor.Save(true);
			IEmbeddedDiffViewer viewer = host.CreateDiffViewer(view.Editor.ObjectGuid);
			return viewer != null ? new CompareForm(viewer) : null;
		}

		public IEmbeddedDiffViewer Viewer
		{
			get { return _viewer; }
		}

		public ToolStripButton PreviousItem { get; private set; }
		public ToolStripButton NextItem { get; private set; }
		public ToolStripButton AcceptBlockItem { get; private set; }
		public ToolStripButton AcceptSingleItem { get; private set; }
		public Button OkButton { get; private set; }

		/// <summary>The counts as shown: "N added, N deleted, N changed".</summary>
		public string CountsText
		{
			get { return _counts.Text; }
		}

		private ToolStripButton AddItem(string stText, Action action)
		{
			ToolStripButton item = new ToolStripButton(stText);
			item.Click += (s, e) =>
			{
				action();
				UpdateItems();
			};
			_tools.Items.Add(item);
			return item;
		}

		private void FocusLeftPane()
		{
			if (_viewer.Panes != null && _viewer.Panes.Length > 0)
			{
				Activate();
				_viewer.Panes[0].Focus();
			}
			UpdateItems();
		}

		private void OnIdle(object sender, EventArgs e)
		{
			UpdateItems();
		}

		private void UpdateItems()
		{
			PreviousItem.Enabled = _viewer.CanPreviousDiff;
			NextItem.Enabled = _viewer.CanNextDiff;
			AcceptBlockItem.Enabled = _viewer.CanAcceptBlock;
			AcceptSingleItem.Enabled = _viewer.CanAcceptSingle;
			_counts.Text = _viewer.AdditionsCount + " added, " + _viewer.DeletionsCount + " deleted, " + _viewer.ChangesCount + " changed" + (_viewer.IsDirty() ? " (accepted changes pending)" : string.Empty);
		}
	}
}
