/*
 * Shows two network lists side by side, one for an object in a left project and one for an object
 * in a right project, and lets the user merge differences from the right into the left. Initialize
 * stores the handles, GUIDs, options and provider, and UpdateContents then builds the shared
 * NWLDiff from a clone of the left implementation object and the right one. After that, the
 * navigation and accept members work on "virtual network" indexes, which are the same in both
 * viewers and in _nwlDiff. Finish(true) writes the diff's virtual left networks back into the real
 * left object. Scroll, wheel, selection and content events keep the two viewers aligned in
 * position and network heights. When the two objects use different default view modes, the
 * comparison is rejected and most commands are disabled.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia;


namespace PELTELOR.ElreVia.NWLEditor
{
	[TypeGuid("{3F622F30-A2D9-4440-A523-8B3FC1EABDF6}")]
	public class NWLEmbeddedDiffViewer : System.Windows.Forms.UserControl, INWLEmbeddedDiffViewer, IEmbeddedDiffViewer, IEmbeddedDiffViewer2
	{
		#region private attributes

		/// <summary>
		/// The handle/GUID pairs identify the compared objects; UpdateContents and SetAcceptState
		/// read both through ObjectMgr, and Finish modifies only the left one.
		/// </summary>
		private int _nLeftProjectHandle;
		private Guid _leftObjectGuid;
		private int _nRightProjectHandle;
		private Guid _rightObjectGuid;

		/// <summary>
		/// The whitespace and comment flags are passed unchanged into the NWLDiff constructor by
		/// UpdateContents.
		/// </summary>
		private bool _bIgnoreWhitespace = false;
		private bool _bIgnoreComments = false;
		private bool _bIgnoreProperties = false;

		private string _stLeftLabel;
		private string _stRightLabel;

		/// <summary>
		/// Maps a project IObject to its network implementation object; Initialize throws if it is
		/// null, so every later use can dereference it.
		/// </summary>
		private INWLImplementationObjectProvider _implObjProvider;

		/// <summary>
		/// Stays null until UpdateContents runs; the count members and IsDirty treat null as "no
		/// differences", but the navigation members and Finish dereference it directly.
		/// </summary>
		private NWLDiff _nwlDiff;

		/// <summary>
		/// Set only by UpdateContents when the view modes differ; once set, every Can* that checks
		/// it returns false, ChangesCount reports 1 and IsDirty reports false.
		/// </summary>
		private bool _bRejectCompare = false;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer _splitContainer;
		private NWLViewer _leftNWLViewer;
		private NWLViewer _rightNWLViewer;

		#endregion

		public NWLEmbeddedDiffViewer()
		{
			InitializeComponent();
		}

		#region INWLEmbeddedDiffViewer Members

		/// <summary>
		/// Handlers are attached only once a window handle exists, and only the left viewer's
		/// ContentChanged is observed; that one event re-syncs the heights of both sides.
		/// </summary>
		protected override void OnHandleCreated(System.EventArgs e)
		{
			base.OnHandleCreated(e);

			_leftNWLViewer.VertScroll += new ScrollEventHandler(OnScroll);
			_rightNWLViewer.VertScroll += new ScrollEventHandler(OnScroll);
			_leftNWLViewer.SelectedNetworkChanged += new EventHandler(OnSelectedNetworkChanged);
			_rightNWLViewer.SelectedNetworkChanged += new EventHandler(OnSelectedNetworkChanged);
			_leftNWLViewer.Wheeled += new MouseEventHandler(OnWheeled);
			_rightNWLViewer.Wheeled += new MouseEventHandler(OnWheeled);
			_leftNWLViewer.ContentChanged += new EventHandler(OnNetworkContentChanged);
		}

		/// <summary>
		/// Removing a freshly created delegate works because delegate equality compares target and
		/// method, so this detaches exactly the handlers added in OnHandleCreated.
		/// </summary>
		protected override void OnHandleDestroyed(System.EventArgs e)
		{
			base.OnHandleDestroyed(e);

			_leftNWLViewer.VertScroll -= new ScrollEventHandler(OnScroll);
			_rightNWLViewer.VertScroll -= new ScrollEventHandler(OnScroll);
			_leftNWLViewer.SelectedNetworkChanged -= new EventHandler(OnSelectedNetworkChanged);
			_rightNWLViewer.SelectedNetworkChanged -= new EventHandler(OnSelectedNetworkChanged);
			_leftNWLViewer.Wheeled -= new MouseEventHandler(OnWheeled);
			_rightNWLViewer.Wheeled -= new MouseEventHandler(OnWheeled);
			_leftNWLViewer.ContentChanged -= new EventHandler(OnNetworkContentChanged);
		}

		/// <summary>
		/// Only stores its arguments and computes nothing; UpdateContents must be called afterwards
		/// before any diff-dependent member is used.
		/// </summary>
		public void Initialize(int nLeftProjectHandle,
						Guid leftObjectGuid,
						int nRightProjectHandle,
						Guid rightObjectGuid,
						bool bIgnoreWhitespace,
						bool bIgnoreComments,
						bool bIgnoreProperties,
						string stLeftLabel,
						string stRightLabel,
						INWLImplementationObjectProvider implObjProvider)
		{
			if (implObjProvider == null)
			{
				throw new System.ArgumentNullException("NWLImplementationObjectProvider");
			}

			_nLeftProjectHandle = nLeftProjectHandle;
			_leftObjectGuid = leftObjectGuid;
			_nRightProjectHandle = nRightProjectHandle;
			_rightObjectGuid = rightObjectGuid;

			_bIgnoreWhitespace = bIgnoreWhitespace;
			_bIgnoreComments = bIgnoreComments;
			_bIgnoreProperties = bIgnoreProperties;

			_stLeftLabel = stLeftLabel;
			_stRightLabel = stRightLabel;

			_implObjProvider = implObjProvider;
		}

		/// <summary>
		/// Does nothing unless committing and at least one virtual network is Accepted, so a
		/// cancelled or untouched merge leaves the left object unchanged.
		/// </summary>
		public void Finish(bool bCommit)
		{
			if (!bCommit || !IsDirty())
			{
				return;
			}

			IMetaObject leftMetaObject = null;

			try
			{
				leftMetaObject = APEnvironment.ObjectMgr.GetObjectToModify(_nLeftProjectHandle, _leftObjectGuid);
				Debug.Assert(leftMetaObject != null);
				INWLImplementationObject implObj = _implObjProvider.GetNWLImplementationObject(leftMetaObject.Object);
				Debug.Assert(implObj != null);

				// remove all networks
				int nNetworkCount = implObj.NetworkList.Length;
				// The count is captured first and index 0 is always removed, because each removal
				// shifts the rest forward; with 3 networks, RemoveNetwork(0) runs three times.
				for (int i = 0; i < nNetworkCount; i++)
				{
					implObj.RemoveNetwork(0);
				}

				// add the merged networks
				for (int i = 0; i < _nwlDiff.GetVirtualNetworkCount(); i++)
				{
					// A virtual index with no left network (null or not an INetwork) is skipped,
					// so the rebuilt list holds only the networks present on the merged left side,
					// in virtual order.
					INetwork network = _nwlDiff.GetVirtualLeftNetwork(i) as INetwork;

					if (network != null)
					{
						ModificationsClearer modClearer = new ModificationsClearer(network);
						implObj.AppendNetwork(network);
					}
				}
			}
			finally
			{
				// SetObject runs in finally, so an object obtained for modification is always
				// passed back, even if removing or appending throws.
				if (leftMetaObject != null)
				{
					APEnvironment.ObjectMgr.SetObject(leftMetaObject, true, this);
				}
			}
		}
		public System.Windows.Forms.Control EmbeddedControl
		{
			get { return this; }
		}
		
		public System.Windows.Forms.Control[] Panes
		{
			get { return new System.Windows.Forms.Control[] { _leftNWLViewer,_rightNWLViewer }; }
		}

		/// <summary>
		/// Scanning starts just past the selected diff block, or just past the selection when it is
		/// on an Equals network; with no focused viewer the selection is -1, so the scan starts at
		/// 0. For states [Equals, x, x, Equals, y] with index 1 selected, the block is 1..2, the
		/// scan starts at 3 and finds 4.
		/// </summary>
		public bool CanNextDiff
		{
			get
			{
				if (_bRejectCompare)
				{
					return false;
				}

				int nFirst, nSelected, nLast;

				if (GetSelectedDiffRange(true, out nFirst, out nSelected, out nLast))
				{
					nSelected = nLast + 1;
				}
				else
				{
					nSelected = SelectedVirtualNetwork + 1;
				}

				while (nSelected < _nwlDiff.GetVirtualNetworkCount())
				{
					if (_nwlDiff.GetDiffState(nSelected) != DiffState.Equals)
					{
						return true;
					}
					nSelected++;
				}

				return false;
			}
		}

		/// <summary>
		/// Uses the same start rule as CanNextDiff, but does not check _bRejectCompare. Because the
		/// scan begins after the current block, the first non-Equals index it finds is the start of
		/// the next block, and both viewers select it.
		/// </summary>
		public void NextDiff()
		{
			int nFirst, nSelected, nLast;

			if (GetSelectedDiffRange(true, out nFirst, out nSelected, out nLast))
			{
				nSelected = nLast + 1;
			}
			else
			{
				nSelected = SelectedVirtualNetwork + 1;
			}

			while (nSelected < _nwlDiff.GetVirtualNetworkCount())
			{
				if (_nwlDiff.GetDiffState(nSelected) != DiffState.Equals)
				{
					SelectedVirtualNetwork = nSelected;
					break;
				}
				nSelected++;
			}
		}

		/// <summary>
		/// Mirrors CanNextDiff backwards, starting before the first index of the current block or
		/// before the selection.
		/// </summary>
		public bool CanPreviousDiff
		{
			get
			{
				if (_bRejectCompare)
				{
					return false;
				}

				int nFirst, nSelected, nLast;

				if (GetSelectedDiffRange(true, out nFirst, out nSelected, out nLast))
				{
					nSelected = nFirst - 1;
				}
				else
				{
					nSelected = SelectedVirtualNetwork - 1;
				}

				while (nSelected >= 0)
				{
					if (_nwlDiff.GetDiffState(nSelected) != DiffState.Equals)
					{
						return true;
					}
					nSelected--;
				}

				return false;
			}
		}

		/// <summary>
		/// The outer scan finds the last index of the previous block. The inner loop then walks
		/// back to the Equals network before that block and selects the next index. For states
		/// [Equals, x, x, Equals, Equals] with 4 selected, the scan hits 2, walks to 0 and selects
		/// 1. A block starting at index 0 ends the walk at -1 and selects 0.
		/// </summary>
		public void PreviousDiff()
		{
			int nFirst, nSelected, nLast;

			if (GetSelectedDiffRange(true, out nFirst, out nSelected, out nLast))
			{
				nSelected = nFirst - 1;
			}
			else
			{
				nSelected = SelectedVirtualNetwork - 1;
			}

			while (nSelected >= 0)
			{
				if (_nwlDiff.GetDiffState(nSelected) != DiffState.Equals)
				{
					// move to first vn of previous addition block
					while (nSelected >= 0)
					{
						if (_nwlDiff.GetDiffState(nSelected) == DiffState.Equals)
						{
							break;
						}
						nSelected--;
					}
					SelectedVirtualNetwork = nSelected + 1;
					break;
				}
				nSelected--;
			}
		}

		public bool CanAcceptBlock
		{
			get
			{
				if (_bRejectCompare)
				{
					return false;
				}

				return SelectedDiffState != DiffState.Equals;
			}
		}

		/// <summary>
		/// Toggles rather than sets: the new state is the opposite of the anchor's, and it is
		/// applied to the whole block. So if the anchor is Accepted, the entire block becomes
		/// NotAccepted, even where some members already were.
		/// </summary>
		public void AcceptBlock()
		{
			int nFirst, nSelected, nLast;

			if (!GetSelectedDiffRange(true, out nFirst, out nSelected, out nLast))
			{
				return;
			}

			AcceptState acceptState =
						_nwlDiff.GetAcceptState(nSelected) == AcceptState.NotAccepted
						? AcceptState.Accepted
						: AcceptState.NotAccepted;

			for (int nVirtualNetwork = nFirst; nVirtualNetwork <= nLast; nVirtualNetwork++)
			{
				SetAcceptState(nVirtualNetwork, acceptState);
			}
		}

		public bool CanAcceptSingle
		{
			get
			{
				if (_bRejectCompare)
				{
					return false;
				}

				return SelectedDiffState != DiffState.Equals;
			}
		}

		/// <summary>
		/// Passing false to GetSelectedDiffRange keeps the range to the selected network alone, so
		/// only that one index is toggled.
		/// </summary>
		public void AcceptSingle()
		{
			int nFirst, nSelected, nLast;

			if (!GetSelectedDiffRange(false, out nFirst, out nSelected, out nLast))
			{
				return;
			}

			AcceptState acceptState =
						_nwlDiff.GetAcceptState(nSelected) == AcceptState.NotAccepted
						? AcceptState.Accepted
						: AcceptState.NotAccepted;

			for (int nVirtualNetwork = nFirst; nVirtualNetwork <= nLast; nVirtualNetwork++)
			{
				SetAcceptState(nVirtualNetwork, acceptState);
			}
		}

		public bool CanAcceptProperties
		{
			get { return false; }
		}

		public void AcceptProperties()
		{
			// should not be called
		}

		public bool CanOpposeChanges
		{
			get
			{
				if (_bRejectCompare)
				{
					return false;
				}

				return true;
			}
		}

		public string LeftLabel
		{
			get { return _stLeftLabel; }
		}

		public string RightLabel
		{
			get { return _stRightLabel; }
		}

		public bool CanHandleIgnoreWhitespace
		{
			get { return true; }
		}

		public bool CanHandleIgnoreComments
		{
			get { return true; }
		}

		public bool CanHandleIgnoreProperties
		{
			get { return false; }
		}

		public int AdditionsCount
		{
			get
			{
				if (_nwlDiff == null)
				{
					return 0;
				}
				return _nwlDiff.AdditionsCount;
			}
		}

		public int DeletionsCount
		{
			get
			{
				if (_nwlDiff == null)
				{
					return 0;
				}
				return _nwlDiff.DeletionsCount;
			}
		}

		/// <summary>
		/// Under a rejected comparison, reports one change, so the pair is counted as differing
		/// even though no virtual networks are listed as diffs.
		/// </summary>
		public int ChangesCount
		{
			get
			{
				if (_bRejectCompare)
				{
					return 1;
				}

				if (_nwlDiff == null)
				{
					return 0;
				}
				return _nwlDiff.ChangesCount;
			}
		}

		/// <summary>
		/// Finish relies on this: only Accepted entries count, so a diff where everything is
		/// NotAccepted is not dirty.
		/// </summary>
		public bool IsDirty()
		{
			if (_bRejectCompare)
			{
				return false;
			}

			if (_nwlDiff != null)
			{
				for (int i = 0; i < _nwlDiff.GetVirtualNetworkCount(); i++)
				{
					AcceptState acceptState = _nwlDiff.GetAcceptState(i);

					if (acceptState == AcceptState.Accepted)
					{
						return true;
					}
				}
			}

			return false;
		}

		#endregion

		#region private methods

		/// <summary>
		/// The Y read from the source viewer's ScrollPosition is negated before it is written to
		/// the other viewer, and the target keeps its own X. OnScroll likewise applies Math.Abs to
		/// the values it reads, so keep the sign handling consistent when changing either.
		/// </summary>
		private void SyncPosition(bool bLeft, bool bUpdateSelection)
		{
			Point leftPoint = _leftNWLViewer.ScrollPosition;
			Point rightPoint = _rightNWLViewer.ScrollPosition;

			if (bLeft)
			{
				_rightNWLViewer.ScrollPosition = new Point(rightPoint.X, -leftPoint.Y);

				if (bUpdateSelection)
				{
					_rightNWLViewer.SelectedNetwork = _leftNWLViewer.SelectedNetwork;
				}
			}
			else
			{
				_leftNWLViewer.ScrollPosition = new Point(leftPoint.X, -rightPoint.Y);

				if (bUpdateSelection)
				{
					_leftNWLViewer.SelectedNetwork = _rightNWLViewer.SelectedNetwork;
				}
			}
		}

		/// <summary>
		/// The getter follows keyboard focus and returns -1 when neither viewer contains it. The
		/// setter writes both viewers, which is valid because both display the same virtual index
		/// space.
		/// </summary>
		private int SelectedVirtualNetwork
		{
			get
			{
				if (_leftNWLViewer.ContainsFocus)
				{
					return _leftNWLViewer.SelectedNetwork;
				}

				if (_rightNWLViewer.ContainsFocus)
				{
					return _rightNWLViewer.SelectedNetwork;
				}

				return -1;
			}
			set
			{
				_leftNWLViewer.SelectedNetwork = value;
				_rightNWLViewer.SelectedNetwork = value;
			}
		}

		/// <summary>
		/// All three outputs start at the selection and are set even when it returns false. With
		/// bBlock, start and end grow outward over the contiguous run of non-Equals networks; that
		/// run may mix different non-Equals states. For states [Equals, x, y, Equals] with 2
		/// selected, the result is start 1, anchor 2, end 2. It returns false for no selection, an
		/// out-of-range index or an Equals network.
		/// </summary>
		private bool GetSelectedDiffRange(bool bBlock, out int nStartVirtualNetwork, out int nAnchorVirtualNetwork, out int nEndVirtualNetwork)
		{
			nStartVirtualNetwork =
			nAnchorVirtualNetwork =
			nEndVirtualNetwork = SelectedVirtualNetwork;

			if (nAnchorVirtualNetwork < 0)
			{
				return false;
			}

			DiffState eDiffState =
					_nwlDiff != null
					&& nAnchorVirtualNetwork >= 0
					&& nAnchorVirtualNetwork < _nwlDiff.GetVirtualNetworkCount()
					? _nwlDiff.GetDiffState(nAnchorVirtualNetwork)
					: DiffState.Equals;

			if (bBlock && eDiffState != DiffState.Equals)
			{
				// go back to beginning of diff
				for (int i = nStartVirtualNetwork; i >= 0; i--)
				{
					if (_nwlDiff.GetDiffState(i) == DiffState.Equals)
					{
						break;
					}
					nStartVirtualNetwork = i;
				}

				// go ahead to end of diff
				for (int i = nEndVirtualNetwork; i < _nwlDiff.GetVirtualNetworkCount(); i++)
				{
					if (_nwlDiff.GetDiffState(i) == DiffState.Equals)
					{
						break;
					}
					nEndVirtualNetwork = i;
				}
			}

			return eDiffState != DiffState.Equals;
		}

		private void OnSelectedNetworkChanged(object sender, System.EventArgs e)
		{
			if (sender == _leftNWLViewer)
			{
				SyncPosition(true, true);
			}
			else if (sender == _rightNWLViewer)
			{
				SyncPosition(false, true);
			}
		}

		/// <summary>
		/// Only the coordinate that scrolled is copied, from e.NewValue; the other axis keeps the
		/// target viewer's current value, made positive with Math.Abs.
		/// </summary>
		private void OnScroll(object sender, ScrollEventArgs e)
		{
			Point leftPoint = _leftNWLViewer.ScrollPosition;
			Point rightPoint = _rightNWLViewer.ScrollPosition;

			if (e == null)
			{
				return;
			}

			if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
			{
				if (sender == _leftNWLViewer)
				{
					_rightNWLViewer.ScrollPosition = new Point(Math.Abs(rightPoint.X), e.NewValue);
				}
				else if (sender == _rightNWLViewer)
				{
					_leftNWLViewer.ScrollPosition = new Point(Math.Abs(leftPoint.X), e.NewValue);
				}
			}
			else if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
			{
				if (sender == _leftNWLViewer)
				{
					_rightNWLViewer.ScrollPosition = new Point(e.NewValue, Math.Abs(rightPoint.Y));
				}
				else if (sender == _rightNWLViewer)
				{
					_leftNWLViewer.ScrollPosition = new Point(e.NewValue, Math.Abs(leftPoint.Y));
				}
			}
		}

		private void OnNetworkContentChanged(object sender, System.EventArgs e)
		{
			SyncNetworkHeights();
		}

		/// <summary>
		/// Wheel scrolling aligns only the position and leaves the other viewer's selection alone.
		/// </summary>
		private void OnWheeled(object sender, MouseEventArgs e)
		{
			SyncPosition(sender == _leftNWLViewer, false);
		}

		/// <summary>
		/// Both height arrays are read before either is applied, so each side receives the other's
		/// original heights rather than values already changed by the first sync call.
		/// </summary>
		internal void SyncNetworkHeights()
		{
			int[] leftHeights = _leftNWLViewer.GetNetworkHeights();
			int[] rightHeights = _rightNWLViewer.GetNetworkHeights();

			_leftNWLViewer.SyncNetworksHeight(rightHeights);
			_rightNWLViewer.SyncNetworksHeight(leftHeights);
		}

		/// <summary>
		/// Must follow Initialize. The bOpposeChanges argument is passed straight into the NWLDiff
		/// constructor.
		/// </summary>
		public void UpdateContents(bool bOpposeChanges)
		{
			// get objects of both projects
			IObject leftObject = APEnvironment.ObjectMgr.GetObjectToRead(_nLeftProjectHandle, _leftObjectGuid).Object;
			IObject rightObject = APEnvironment.ObjectMgr.GetObjectToRead(_nRightProjectHandle, _rightObjectGuid).Object;

			INWLImplementationObject leftImplObj = _implObjProvider.GetNWLImplementationObject(leftObject);
			INWLImplementationObject rightImplObj = _implObjProvider.GetNWLImplementationObject(rightObject);

			_leftNWLViewer.ProjectHandle = _nLeftProjectHandle;
			_leftNWLViewer.ObjectGuid = _leftObjectGuid;

			_rightNWLViewer.ProjectHandle = _nRightProjectHandle;
			_rightNWLViewer.ObjectGuid = _rightObjectGuid;

			// The diff is computed on a clone of the left implementation object, so changing
			// accept states does not touch the stored left object until Finish. The cast throws if
			// the object is not ICloneable, and OwnerObject is then copied from the source.
			object o = ((ICloneable)leftImplObj).Clone();
			INWLImplementationObject leftImplObjClone = o as INWLImplementationObject;
			leftImplObjClone.OwnerObject = leftImplObj.OwnerObject;

			// Perform the calculation
			_nwlDiff = new NWLDiff(leftImplObjClone, rightImplObj, _bIgnoreWhitespace, _bIgnoreComments, bOpposeChanges);

			// With different view modes, the networks cannot be aligned. Both viewers instead show
			// the real objects in their own modes, the diff is marked rejected, and an information
			// message is shown.
			if (leftImplObj.DefaultViewMode != rightImplObj.DefaultViewMode)
			{
				_leftNWLViewer.SetImplementationObject(leftImplObj, leftImplObj.DefaultViewMode);
				_rightNWLViewer.SetImplementationObject(rightImplObj, rightImplObj.DefaultViewMode);

				_leftNWLViewer.UpdateContent();
				_rightNWLViewer.UpdateContent();

				SyncNetworkHeights();

				_bRejectCompare = true;

				_nwlDiff.RejectCompare();

				string stRightMode;
				// Known mode keys are turned into display names, and any other key is shown as it
				// is. Note that the format arguments put the right label and mode before the left
				// ones.
				switch (rightImplObj.DefaultViewMode)
				{
					case "Fbd":
						stRightMode = Strings.FBDFactoryName;
						break;
					case "Ld":
						stRightMode = Strings.LDFactoryName;
						break;
					case "Il":
						stRightMode = Strings.ILFactoryName;
						break;
					default:
						stRightMode = rightImplObj.DefaultViewMode;
						break;
				}

				string stLeftMode;
				switch (leftImplObj.DefaultViewMode)
				{
					case "Fbd":
						stLeftMode = Strings.FBDFactoryName;
						break;
					case "Ld":
						stLeftMode = Strings.LDFactoryName;
						break;
					case "Il":
						stLeftMode = Strings.ILFactoryName;
						break;
					default:
						stLeftMode = leftImplObj.DefaultViewMode;
						break;
				}

				string stRejectMsg = string.Format(Strings.NWLErrCouldCompare, _stRightLabel, stRightMode, _stLeftLabel, stLeftMode);
				APEnvironment.Engine.MessageService.Information(stRejectMsg);

				return;
			}

			// Both viewers show the diff's virtual objects, so index i in either viewer refers to
			// virtual network i of _nwlDiff.
			_leftNWLViewer.SetImplementationObject(_nwlDiff.GetVirtualLeftNWLImplementationObject(), leftImplObj.DefaultViewMode);
			_rightNWLViewer.SetImplementationObject(_nwlDiff.GetVirtualRightNWLImplementationObject(), rightImplObj.DefaultViewMode);

			// required to populate the viewer with its networks
			_leftNWLViewer.UpdateContent();
			_rightNWLViewer.UpdateContent();

			// UpdateContent must run first so that the viewers have networks whose heights can be
			// measured; the heights are then applied crosswise.
			int[] leftHeights = _leftNWLViewer.GetNetworkHeights();
			int[] rightHeights = _rightNWLViewer.GetNetworkHeights();

			_leftNWLViewer.SyncNetworksHeight(rightHeights);
			_rightNWLViewer.SyncNetworksHeight(leftHeights);
		}

		///<summary>
		///Returns the current diff state of the virtual network.
		///Returns <c>DiffState.Equals</c> if the virtual network could not be located.
		///</summary>
		private DiffState SelectedDiffState
		{
			get
			{
				// An index outside the diff, including -1 for no focus, falls back to Equals.
				int nVirtualNetwork = SelectedVirtualNetwork;

				if (_nwlDiff != null && nVirtualNetwork >= 0 && nVirtualNetwork < _nwlDiff.GetVirtualNetworkCount())
				{
					return _nwlDiff.GetDiffState(nVirtualNetwork);
				}

				return DiffState.Equals;
			}
		}

		/// <summary>
		/// Updates the diff, then reloads only the left viewer from the diff's virtual left object,
		/// using the view mode of the stored left object. Both viewers then refresh, heights are
		/// re-synced, and the index is reselected on both sides. If the virtual left object is
		/// null, only the diff state changes.
		/// </summary>
		private void SetAcceptState(int nVirtualNetwork, AcceptState acceptState)
		{
			_nwlDiff.SetAcceptState(nVirtualNetwork, acceptState);
			_nwlDiff.GetVirtualLeftNetwork(nVirtualNetwork);

			// Reload and update left NWL viewer
			INWLImplementationObject leftImplObj = _nwlDiff.GetVirtualLeftNWLImplementationObject();

			if (leftImplObj != null)
			{
				IObject leftObject = APEnvironment.ObjectMgr.GetObjectToRead(_nLeftProjectHandle, _leftObjectGuid).Object;
				INWLImplementationObject leftImplObj2 = _implObjProvider.GetNWLImplementationObject(leftObject);
				_leftNWLViewer.SetImplementationObject(leftImplObj, leftImplObj2.DefaultViewMode);

				// Get references
				_nwlDiff.GetVirtualLeftNetwork(nVirtualNetwork);
				_nwlDiff.GetVirtualRightNetwork(nVirtualNetwork);

				_leftNWLViewer.UpdateContent();
				_rightNWLViewer.UpdateContent();

				int[] leftHeights = _leftNWLViewer.GetNetworkHeights();
				int[] rightHeights = _rightNWLViewer.GetNetworkHeights();

				_leftNWLViewer.SyncNetworksHeight(rightHeights);
				_rightNWLViewer.SyncNetworksHeight(leftHeights);

				_leftNWLViewer.SelectedNetwork = nVirtualNetwork;
				_rightNWLViewer.SelectedNetwork = nVirtualNetwork;
			}
		}

		/// <summary>
		/// Every non-Equals network goes through SetAcceptState, so the viewers are reloaded once
		/// per differing network.
		/// </summary>
		public void SetAllAcceptStates(AcceptState acceptState)
		{
			if (_bRejectCompare)
			{
				return;
			}

			if (_nwlDiff != null)
			{
				for (int i = 0; i < _nwlDiff.GetVirtualNetworkCount(); i++)
				{
					DiffState diffState = _nwlDiff.GetDiffState(i);

					if (diffState != DiffState.Equals)
					{
						SetAcceptState(i, acceptState);
					}
				}
			}
		}

		#endregion

		#region IEmbeddedDiffViewer2 Members

		/// <summary>
		/// Null means either a rejected comparison or no valid selection.
		/// </summary>
		public AcceptState? CurrentAcceptState
		{
			get
			{
				if (_bRejectCompare)
				{
					return null;
				}

				int nVirtualNetwork = SelectedVirtualNetwork;

				if (_nwlDiff != null && nVirtualNetwork >= 0 && nVirtualNetwork < _nwlDiff.GetVirtualNetworkCount())
				{
					return _nwlDiff.GetAcceptState(nVirtualNetwork);
				}

				return null;
			}
			// Unlike SetAcceptState, the setter writes only into the diff and does not reload or
			// re-sync the viewers.
			set
			{
				if (_bRejectCompare)
				{
					return;
				}

				if (value == null)
				{
					return;
				}

				int nVirtualNetwork = SelectedVirtualNetwork;

				if (_nwlDiff != null && nVirtualNetwork >= 0 && nVirtualNetwork < _nwlDiff.GetVirtualNetworkCount())
				{
					_nwlDiff.SetAcceptState(nVirtualNetwork, value.Value);
				}
			}
		}

		public DiffState? CurrentDiffState
		{
			get
			{
				if (_bRejectCompare)
				{
					return null;
				}

				int nVirtualNetwork = SelectedVirtualNetwork;

				if (_nwlDiff != null && nVirtualNetwork >= 0 && nVirtualNetwork < _nwlDiff.GetVirtualNetworkCount())
				{
					return _nwlDiff.GetDiffState(nVirtualNetwork);
				}

				return null;
			}
		}

		/// <summary>
		/// Conflict networks are skipped, so a diff whose only unaccepted entries are conflicts
		/// still counts as fully accepted. The result is true when _nwlDiff is null, and false
		/// under a rejected comparison.
		/// </summary>
		public bool IsEverythingAccepted()
		{
			if (_bRejectCompare)
			{
				return false;
			}

			if (_nwlDiff != null)
			{
				for (int i = 0; i < _nwlDiff.GetVirtualNetworkCount(); ++i)
				{
					DiffState diffState = _nwlDiff.GetDiffState(i);

					// everything must be accepted and
					// conflicts can not be accepted

					if (diffState != DiffState.Equals
						&& diffState != DiffState.Conflict
						&& _nwlDiff.GetAcceptState(i) == AcceptState.NotAccepted)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Sets the given state across the whole selected block instead of toggling it like
		/// AcceptBlock.
		/// </summary>
		public void SetBlockAcceptState(AcceptState state)
		{
			int nFirst, nSelected, nLast;

			if (!GetSelectedDiffRange(true, out nFirst, out nSelected, out nLast))
			{
				return;
			}

			for (int i = nFirst; i <= nLast; i++)
			{
				SetAcceptState(i, state);
			}
		}

		/// <summary>
		/// Applies the given state to the selected network only, because GetSelectedDiffRange is
		/// called with bBlock false.
		/// </summary>
		public void SetSingleAcceptState(AcceptState state)
		{
			int nFirst, nSelected, nLast;

			if (!GetSelectedDiffRange(false, out nFirst, out nSelected, out nLast))
			{
				return;
			}

			for (int i = nFirst; i <= nLast; i++)
			{
				SetAcceptState(i, state);
			}
		}

		/// <summary>
		/// The control reports a collapsed Panel2 as RightFull and reports any other layout as
		/// LeftRight.
		/// </summary>
		public DiffDisplayMode CurrentDisplayMode
		{
			get
			{
				if (_splitContainer.Panel2Collapsed)
				{
					return DiffDisplayMode.RightFull;
				}
				else
				{
					return DiffDisplayMode.LeftRight;
				}
			}
		}

		public DiffDisplayMode SupportedDisplayModes
		{
			get { return DiffDisplayMode.LeftRight | DiffDisplayMode.RightFull; }
		}

		public void SetDisplayMode(DiffDisplayMode mode)
		{
			// Panel2 is collapsed whenever the RightFull flag is set, even when other flags are
			// combined with it.
			_splitContainer.Panel2Collapsed = mode.HasFlag(DiffDisplayMode.RightFull);
		}

		/// <summary>
		/// Treats DiffState as a flag set with Equals as the empty result, so a combined state
		/// counts networks matching any of its flags. Any accept state other than NotAccepted
		/// counts.
		/// </summary>
		public int? GetAcceptionCount(DiffState state)
		{
			if (_bRejectCompare)
			{
				return 0;
			}

			int cnt = 0;

			if (_nwlDiff != null)
			{
				for (int i = 0; i < _nwlDiff.GetVirtualNetworkCount(); ++i)
				{
					if (((_nwlDiff.GetDiffState(i)) & state) != DiffState.Equals
						&& _nwlDiff.GetAcceptState(i) != AcceptState.NotAccepted)
					{
						cnt++;
					}
				}
			}

			return cnt;
		}

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; the event handlers are detached in
			// OnHandleDestroyed.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NWLEmbeddedDiffViewer));
            this._splitContainer = new System.Windows.Forms.SplitContainer();
            this._leftNWLViewer = new PELTELOR.ElreVia.NWLEditor.NWLViewer();
            this._rightNWLViewer = new PELTELOR.ElreVia.NWLEditor.NWLViewer();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).BeginInit();
            this._splitContainer.Panel1.SuspendLayout();
            this._splitContainer.Panel2.SuspendLayout();
            this._splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // _splitContainer
            // 
            resources.ApplyResources(this._splitContainer, "_splitContainer");
            this._splitContainer.Name = "_splitContainer";
            // 
            // _splitContainer.Panel1
            // 
            this._splitContainer.Panel1.Controls.Add(this._leftNWLViewer);
            // 
            // _splitContainer.Panel2
            // 
            this._splitContainer.Panel2.Controls.Add(this._rightNWLViewer);
            // 
            // _leftNWLViewer
            // 
            resources.ApplyResources(this._leftNWLViewer, "_leftNWLViewer");
            this._leftNWLViewer.Name = "_leftNWLViewer";
            this._leftNWLViewer.ObjectGuid = new System.Guid("00000000-0000-0000-0000-000000000000");
            this._leftNWLViewer.ProjectHandle = ((int)(0));
            this._leftNWLViewer.ScrollPosition = new System.Drawing.Point(0, 0);
            // 
            // _rightNWLViewer
            // 
            resources.ApplyResources(this._rightNWLViewer, "_rightNWLViewer");
            this._rightNWLViewer.Name = "_rightNWLViewer";
            this._rightNWLViewer.ObjectGuid = new System.Guid("00000000-0000-0000-0000-000000000000");
            this._rightNWLViewer.ProjectHandle = ((int)(0));
            this._rightNWLViewer.ScrollPosition = new System.Drawing.Point(0, 0);
            // 
            // NWLEmbeddedDiffViewer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._splitContainer);
            this.Name = "NWLEmbeddedDiffViewer";
            this._splitContainer.Panel1.ResumeLayout(false);
            this._splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).EndInit();
            this._splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#endregion

	}
}
