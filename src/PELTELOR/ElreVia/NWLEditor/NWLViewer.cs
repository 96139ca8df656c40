using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLEditor
{
	/// <summary>
	/// Read-only view of the networks of an implementation object. The network diff viewer
	/// (NWLEmbeddedDiffViewer) shows two of them side by side and keeps their scroll position,
	/// selected network and network heights in step. The networks are drawn by NetworkPainter into
	/// a GfxEdControl, one network cell per network, stacked from the top.
	/// </summary>
	public class NWLViewer : UserControl
	{
		private readonly GfxEdControl _gfxEdControl;
		private readonly Adapter _adapter = new Adapter();
		private INWLImplementationObject _implObj;
		private NWLDisplayMode _dmView = NWLDisplayMode.FBD;
		private int _nSelectedNetwork = -1;

		/// <summary>The view scrolled (either direction, as the event arguments tell).</summary>
		public event ScrollEventHandler VertScroll;

		/// <summary>The user selected another network.</summary>
		public event EventHandler SelectedNetworkChanged;

		/// <summary>The mouse wheel was turned over the view.</summary>
		public event MouseEventHandler Wheeled;

		/// <summary>The networks were drawn anew by UpdateContent.</summary>
		public event EventHandler ContentChanged;

		public NWLViewer()
		{
			_gfxEdControl = new GfxEdControl();
			_gfxEdControl.Dock = DockStyle.Fill;
			_gfxEdControl.AutoScroll = true;
			_gfxEdControl.Scroll += OnGfxScroll;
			_gfxEdControl.MouseWheel += OnGfxMouseWheel;
			_gfxEdControl.FocusChanged += OnGfxFocusChanged;
			Controls.Add(_gfxEdControl);
		}

		/// <summary>The adapter the cells of this view use (AbstractNWLCell.Adapter).</summary>
		public IAdapter Adapter
		{
			get { return _adapter; }
		}

		public int ProjectHandle { get; set; }

		public Guid ObjectGuid { get; set; }

		/// <summary>
		/// Scroll position of the view. Like AutoScrollPosition, the getter gives negative offsets
		/// and the setter takes positive ones.
		/// </summary>
		public Point ScrollPosition
		{
			get { return _gfxEdControl.AutoScrollPosition; }
			set { _gfxEdControl.AutoScrollPosition = value; }
		}

		/// <summary>
		/// Index of the selected network, -1 if none. Setting it selects and focuses that network
		/// cell without raising SelectedNetworkChanged.
		/// </summary>
		public int SelectedNetwork
		{
			get { return _nSelectedNetwork; }
			set
			{
				_nSelectedNetwork = value;
				_gfxEdControl.DeselectAll();
				if (value >= 0 && value < _gfxEdControl.Cells.Count)
				{
					GfxCell cell = _gfxEdControl.Cells[value];
					cell.Selected = true;
					_gfxEdControl.FocusedCell = cell;
					_gfxEdControl.EnsureVisible(cell.AbsoluteBounds);
				}
			}
		}

		/// <summary>
		/// Sets the object to show and its view mode ("Ld", "Il", anything else is FBD, as in
		/// NWLEditor.View). UpdateContent draws it.
		/// </summary>
		public void SetImplementationObject(INWLImplementationObject implObj, string stViewMode)
		{
			_implObj = implObj;
			if (stViewMode == "Ld")
			{
				_dmView = NWLDisplayMode.LD;
			}
			else if (stViewMode == "Il")
			{
				_dmView = NWLDisplayMode.IL;
			}
			else
			{
				_dmView = NWLDisplayMode.FBD;
			}
		}

		/// <summary>
		/// Draws all networks of the object anew, read-only, and raises ContentChanged.
		/// </summary>
		public void UpdateContent()
		{
			_gfxEdControl.BeginUpdate();
			_gfxEdControl.Cells.Clear();
			if (_implObj != null)
			{
				INetwork[] networks = _implObj.NetworkList;
				using (Graphics g = _gfxEdControl.CreateGraphics())
				{
					MetricsHelper metrics = new MetricsHelper(g, Attr.Label);
					EventsHandlerHelper eventsHandler = new EventsHandlerHelper(null, null);
					TextContextFactory textContextFactory = new TextContextFactory(_adapter, ProjectHandle, ObjectGuid);
					MonitoringHelper monitor = new MonitoringHelper(null, null);
					// As the editor does before painting: the symbol info of the elements and the pin
					// groups of the boxes (the painter looks every box up in them).
					PELTELOR.ElreVia.Core.LanguageModel.IPreCompileContext pcc = null;
					PELTELOR.ElreVia.Core.LanguageModel.ISignature signature = ((PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelManager21)APEnvironment.LanguageModelMgr).FindSignature(ObjectGuid, out pcc);
					BoxTreeSymbolInfoSetter infoSetter = new BoxTreeSymbolInfoSetter(ProjectHandle, ObjectGuid, _adapter, signature, pcc, _dmView, false, null);
					foreach (INetwork net in networks)
					{
						for (int nTree = 0; nTree < net.NetworkItemCount; nTree++)
						{
							IBoxTree tree = net.GetTree(nTree);
							if (tree != null)
							{
								infoSetter.OutCommented = net.OutCommented;
								tree.Visit(infoSetter);
							}
						}
					}
					LDictionary<long, BoxPinGroups> pinGroups = infoSetter.PinGroupsOfObject;
					int yPos = 0;
					int nPageBreakIndex = 1;
					for (int i = 0; i < networks.Length; i++)
					{
						INetwork net = networks[i];
						NWLNetworkCell netCell = new NWLNetworkCell(net.Id);
						netCell.Bounds = new Rectangle(0, yPos, 32768, metrics.StandardHeight * 8);
						netCell.Number = i + 1;
						netCell.EmptyNetwork = net.NetworkItemCount == 0;
						netCell.Tag = NWLElementPosition.Combine(net.Id, 0L);
						// The compare marks of the network (added, deleted, changed, accepted) colour its decoration tab.
						IModification mod = net as IModification;
						if (mod != null)
						{
							netCell.Added = mod.Added;
							netCell.Deleted = mod.Deleted;
							netCell.Changed = mod.Changed;
							netCell.Accepted = mod.Accepted;
						}
						_gfxEdControl.Cells.Add(netCell);

						NetworkPainter painter = new NetworkPainter(_adapter, netCell, ProjectHandle, ObjectGuid, net, _dmView, null,
							metrics, eventsHandler, textContextFactory, monitor, null, false, _gfxEdControl.ClientSize.Width, false, true,
							false, null, nPageBreakIndex, pinGroups);
						painter.Paint();
						nPageBreakIndex = painter.PageBreakIndex;
						yPos += netCell.Height;
					}
				}
			}
			_gfxEdControl.EndUpdate();
			SelectedNetwork = _nSelectedNetwork;
			if (ContentChanged != null)
			{
				ContentChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>Heights of the network cells, in network order.</summary>
		public int[] GetNetworkHeights()
		{
			int[] heights = new int[_gfxEdControl.Cells.Count];
			for (int i = 0; i < heights.Length; i++)
			{
				heights[i] = _gfxEdControl.Cells[i].Height;
			}
			return heights;
		}

		/// <summary>
		/// Makes each network cell at least as high as the given height of the same index and
		/// stacks the cells again, so two views show matching networks on the same rows.
		/// </summary>
		public void SyncNetworksHeight(int[] heights)
		{
			int yPos = 0;
			for (int i = 0; i < _gfxEdControl.Cells.Count; i++)
			{
				GfxCell cell = _gfxEdControl.Cells[i];
				if (i < heights.Length && heights[i] > cell.Height)
				{
					cell.Height = heights[i];
				}
				cell.Location = new Point(cell.Left, yPos);
				yPos += cell.Height;
			}
			_gfxEdControl.Invalidate();
		}

		private void OnGfxScroll(object sender, ScrollEventArgs e)
		{
			if (VertScroll != null)
			{
				VertScroll(this, e);
			}
		}

		private void OnGfxMouseWheel(object sender, MouseEventArgs e)
		{
			if (Wheeled != null)
			{
				Wheeled(this, e);
			}
		}

		/// <summary>
		/// The selected network follows the network of the focused cell; a change is reported.
		/// </summary>
		private void OnGfxFocusChanged(object sender, EventArgs e)
		{
			int nNetwork = -1;
			GfxCell focusedCell = _gfxEdControl.FocusedCell;
			if (focusedCell != null)
			{
				nNetwork = _gfxEdControl.Cells.IndexOf(focusedCell.TopLevelParent);
			}
			if (nNetwork != _nSelectedNetwork)
			{
				_nSelectedNetwork = nNetwork;
				if (SelectedNetworkChanged != null)
				{
					SelectedNetworkChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
