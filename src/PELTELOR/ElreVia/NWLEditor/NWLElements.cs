/*
 * Resolves online instance paths and preselected types for boxes in the network editor, and
 * defines helper types for selection handling. NWLCurrentSelection is the central piece: its
 * constructor parses the selection argument strings through ArgumentsInfo, splits each combined id
 * with NWLElementPosition.Split, and then walks either the IL lines or the box trees of the
 * focused network. While walking, it records selected items and locates the focused element
 * together with its parent and grandparent. BranchParentFinder is a smaller visitor that finds the
 * node directly above a demultiplexer. State and Modification are plain flag holders.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Windows.Forms;
	using System.Diagnostics;

	using PELTELOR.ElreVia.ActionObject;
	using PELTELOR.ElreVia.Bookmarks;
	using PELTELOR.ElreVia.Breakpoints;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.Printing;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.NWLObject;
	using PELTELOR.ElreVia.ProjectLocalization;
	using PELTELOR.ElreVia.Refactoring;
	using PELTELOR.ElreVia.ToolBox;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.OnlineUI;

	/// <summary>
	///		This class provides an editor (UserControl) which can be integrated into other editor views.
	/// </summary>
	public partial class NWLEditor : System.Windows.Forms.UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints,
										   INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace,
										   ISupportsMultiSelection, ISupportsUpdatePins, IEditor, INWLEditorView, IHasOnlineMode3, ILocalizableEditor,
										   ISupportOnlineInstancePreselection
	{
		#region Properties

		/// <summary>
		/// True as soon as any network in the list implements INetworkWithIL and reports ILActive.
		/// False when there is no implementation object, when the network list is empty, or when no
		/// network has IL active.
		/// </summary>
		internal bool ContainsILNetwork
		{
			get
			{
				INWLImplementationObject implObj = GetImplementationObject(false);
				if (implObj != null)
				{
					for (int i = 0; i < implObj.NetworkList.Length; i++)
					{
						INetworkWithIL il = implObj.NetworkList[i] as INetworkWithIL;
						if (il != null && il.ILActive)
						{
							return true;
						}
					}

					return false;
				}

				return false;
			}
		}

		#endregion


		private void OnOnlineVarRefChanged(IOnlineVarRef onlineVarRef)
		{
			// Only changes accepted by IsRelevantOnlineVarRefChange reach ApplyMonitorState; all
			// others are dropped without effect.
			if (IsRelevantOnlineVarRefChange(onlineVarRef))
			{
				ApplyMonitorState(onlineVarRef, 0);
			}
		}

		public void SetLocalizedObject(IMetaObject obj, bool bLocalizationActive)
		{
			Adapter.SetLocalizedObject(obj, bLocalizationActive);
		}

		public bool IsComment(long nPositionCombined, string stText)
		{
			return Adapter.IsComment(nPositionCombined, stText);
		}

		/// <summary>
		/// The combined position is split twice: first into an item id and an element position,
		/// which is not used here, then the item id into a network id and an element type. Only the
		/// network id drives the lookup. The result is an empty string when there is no
		/// implementation object, no precompile context, no instance path, no matching box with an
		/// instance, or no identifier info, and also when any exception occurs.
		/// </summary>
		public string GetInstancePath(long nPosition)
		{
			short nElementPos;
			long lId;
			PositionHelper.SplitPosition(nPosition, out lId, out nElementPos);

			long lNetworkId, lElementType;
			NWLElementPosition.Split(lId, out lNetworkId, out lElementType);
			INWLImplementationObject implObjDisplay = GetImplementationObject(false);
			if (implObjDisplay == null)
			{
				return string.Empty;
			}

			// Action objects skip the method branch below and fall through to the instance-call or
			// normal-call handling.
			bool isActionObject = typeof(IActionObject).IsAssignableFrom(((IEmbeddedObject)implObjDisplay).OwnerObject.GetType());
			IPreCompileContext pccontext = Common.GetPrecompileContext(OnlineState.OnlineApplication);
			string stInstancePath = OnlineState.InstancePath;
			if (pccontext != null && stInstancePath != null)
			{
				try
				{

					// The first network whose item with this id is a box with an instance and
					// resolvable identifier info decides the result; the loop returns from inside.
					for (int i = 0; i < implObjDisplay.NetworkList.Length; i++)
					{
						IBoxTreeBox ibb = implObjDisplay.NetworkList[i].GetItemById(lNetworkId) as IBoxTreeBox;
						if (ibb != null && ibb.Instance != null)
						{
							string stNameToCheck = ibb.Instance.OperandExpr;
							// An empty operand expression is replaced by the instance path plus
							// the box type. For example, path "A.B" and box type "T" give the name
							// "A.B.T".
							if (string.IsNullOrEmpty(stNameToCheck))
							{
								stNameToCheck = stInstancePath + "." + ibb.BoxType;
							}
							var identifierInfos = pccontext.GetIdentifierInfo(ObjectGuid, stNameToCheck);
							if (identifierInfos != null && identifierInfos.Length > 0)
							{
								// Method example: with path "A.B" and operand "m", there is no
								// dot, so the result is "A.B.m". With operand "x.m", the dot index
								// 1 is used to cut the name, which yields "A.B.m".
								if (identifierInfos[0].Flags.HasFlag(IdentifierInfoFlag.Method) && !isActionObject)
								{
									// Method
									var nInstanceCallIndex = ibb.Instance.OperandExpr.IndexOf('.');
									if (nInstanceCallIndex < 0)
									{
										return string.Format("{0}.{1}", stInstancePath, stNameToCheck);
									}
									else
									{
										return string.Format("{0}.{1}", stInstancePath, stNameToCheck.Substring(nInstanceCallIndex + 1));
									}
								}
								else if (ibb.CallType == Operator.InstanceCall || ibb.CallType == Operator.InstanceCallWithReturn)
								{
									// FB with or without return value
									return stNameToCheck;
								}
								else
								{
									// normal call, no instance call
									int nSlash = stInstancePath.LastIndexOf('.');
									return string.Format("{0}.{1}", stInstancePath.Substring(0, nSlash), stNameToCheck);
								}
							}
						}
					}
				}
				catch { }
			}
			return string.Empty;
		}

		public string GetPreselectedType(long nPosition)
		{
			string stType, stInstPath;
			// Only the type half of the preselection is returned. It is empty when no box or
			// context is found.
			GetOnlinePreselection(nPosition, out stType, out stInstPath);
			return stType;
		}

		/// <summary>
		/// Works like GetInstancePath but always uses the raw operand expression, does not exclude
		/// action objects and does not check instance call types. Both outputs start empty, and any
		/// exception leaves whatever was assigned before it. The loop does not stop, so a later
		/// network holding the same id overwrites earlier results.
		/// </summary>
		private void GetOnlinePreselection(long nPosition, out string stPreselectedType, out string stInstancePath)
		{
			stPreselectedType = stInstancePath = string.Empty;

			short nElementPos;
			long lId;
			PositionHelper.SplitPosition(nPosition, out lId, out nElementPos);

			long lNetworkId, lElementType;
			NWLElementPosition.Split(lId, out lNetworkId, out lElementType);
			try
			{
				INWLImplementationObject implObjDisplay = GetImplementationObject(false);
				for (int i = 0; i < implObjDisplay.NetworkList.Length; i++)
				{
					IBoxTreeBox ibb = implObjDisplay.NetworkList[i].GetItemById(lNetworkId) as IBoxTreeBox;
					if (ibb != null && !string.IsNullOrEmpty(OnlineState.InstancePath))
					{
						IPreCompileContext pccontext = Common.GetPrecompileContext(OnlineState.OnlineApplication);
						if (pccontext != null)
						{
							// The type is set before the identifier lookup, so it is returned even
							// when the lookup finds nothing and the instance path stays empty.
							stPreselectedType = ibb.BoxType;

							IIdentifierInfo[] infos = pccontext.GetIdentifierInfo(ObjectGuid, ibb.Instance.OperandExpr);
							if (infos != null && infos.Length > 0)
							{
								if (infos[0].Flags.HasFlag(IdentifierInfoFlag.Method))
								{
									// Method
									var nInstanceCallIndex = ibb.Instance.OperandExpr.IndexOf('.');
									if (nInstanceCallIndex < 0)
									{
										stInstancePath = string.Format("{0}.{1}", OnlineState.InstancePath, ibb.Instance.OperandExpr);
									}
									else
									{
										stInstancePath = string.Format("{0}.{1}", OnlineState.InstancePath, ibb.Instance.OperandExpr.Substring(nInstanceCallIndex + 1));
									}
								}
								else
								{
									// normal call, no instance call
									int nSlash = OnlineState.InstancePath.LastIndexOf('.');
									stInstancePath = string.Format("{0}.{1}", OnlineState.InstancePath.Substring(0, nSlash), ibb.Instance.OperandExpr);
								}
							}
						}
					}
				}
			}
			catch { }
		}
	}

	#region helper classes

	public class State
	{
		/// <summary>
		/// Gets or sets if the NWLEditor is currently updating it's view
		/// </summary>
		public bool Update { get; set; }

		/// <summary>
		/// Gets or sets if the current NWLEditor view is visible on the screen at least partially
		/// </summary>
		public bool Visible { get; set; }

		/// <summary>
		/// While NWLEditor is updating, selection changes are ignored. This flag indicates that there was one
		/// and that the selection should be updated when the update has finished.
		/// </summary>
		public bool SelectionChangedWhileUpdating { get; set; }

		/// <summary>
		/// Gets or sets if the ViewMode (normal/ST) has been changed
		/// </summary>
		public bool ViewModeChanged { get; set; }

		public bool DuringAutoDeclare { get; set; }

		/// <summary>
		/// Defaults to true, unlike most flags here, which start false; ViewportChanged also starts
		/// true.
		/// </summary>
		public bool UpdateSymbols { get; set; } = true;

		public bool TextChangedByReplaceCommand { get; set; }

		public bool DuringResize { get; set; }

		/// <summary>
		/// If true then additional input ports for assignment boxes will not be considered.
		/// </summary>
		public bool DoNotConsiderAdditionalInputs { get; set; }

		/// <summary>
		/// Normally we want to update inputs of assignments boxes after user interactition, because we
		/// want show some additional input ports. We will call this function sometimes to disable the default behavior.
		/// But often we want to enable it, when the network is already rearranged internaly to avoid compile errors.
		/// </summary>
		public bool KeepInputOperand { get; set; }

		/// <summary>
		/// Gets or sets if the editor should update the toolbox after fb changes.
		/// </summary>
		public bool UpdateToolBox { get; set; }

		/// <summary>
		/// Gets or sets if the editor should handle a drag and drop.
		/// </summary>
		public bool DuringDragAndDrop { get; set; }

		/// <summary>
		/// Gets or sets whether the zoom, position and size of the editor should not be updated
		/// via the undo manager. This should be set, every time the method UpdateViewport is called.
		/// </summary>
		public bool ViewportChanged { get; set; } = true;
	}

	/// <summary>
	/// This class represents a modification in a tree structure of a network
	/// </summary>
	public class Modification : IModification2
	{
		#region IModification implementation

		/// <summary>
		/// Modification carries no logic. Every flag starts false, and callers set whichever
		/// combination describes the change.
		/// </summary>
		public bool Inserted { get; set; }

		public bool ChangedContents { get; set; }

		public bool Added { get; set; }

		public bool Deleted { get; set; }

		public bool Changed { get; set; }

		public bool Accepted { get; set; }

		public bool DeletedAfter { get; set; }

		public bool DeletedBefore { get; set; }

		#endregion
	}

	/// <summary>
	/// This is a visitor that finds the parent of a branch
	/// </summary>
	public class BranchParentFinder : IBoxTreeVisitor4
	{
		/// <summary>
		/// Stays null when no demultiplexer is found below the visited node. The index stays -1
		/// unless the demultiplexer hangs on a box input.
		/// </summary>
		IBoxTree _ibtParent;
		int _nIndexInParent = -1;

		public IBoxTree Parent
		{
			get { return _ibtParent; }
		}
		public int IndexInParent
		{
			get { return _nIndexInParent; }
		}

		#region IBoxTreeVisitor Members

		/// <summary>
		/// Visits an operand contained in the box tree
		/// </summary>
		/// <param name="ibto">operand</param>
		public void VisitOperand(IBoxTreeOperand ibto)
		{
		}

		/// <summary>
		/// Visits a box contained in the box tree
		/// </summary>
		/// <param name="ibtb">box</param>
		public void VisitBox(IBoxTreeBox ibtb)
		{
			// Depth-first search over the box inputs. The first input that is a demultiplexer
			// records this box and that input index and ends this call. Enclosing visits continue,
			// so a demultiplexer found later overwrites the result.
			IBoxTree[] ibtReceivers = ibtb.InputItemList;

			for (int i = 0; i < ibtReceivers.Length; i++)
			{
				if (ibtReceivers[i] is IBoxTreeDemux)
				{
					_ibtParent = ibtb;
					_nIndexInParent = i;
					return;
				}
				ibtReceivers[i].Visit(this);
			}
		}

		/// <summary>
		/// Visits an assignment contained in the box tree
		/// </summary>
		/// <param name="ibta">assignment</param>
		public void VisitAssign(IBoxTreeAssign ibta)
		{
			// An assignment parent is recorded without touching the index, which keeps its
			// previous value.
			if (ibta.RValue is IBoxTreeDemux)
			{
				_ibtParent = ibta;
				return;
			}
			ibta.RValue.Visit(this);
		}

		/// <summary>
		/// Visits a demultiplexer contained in the box tree
		/// </summary>
		/// <param name="ibtdm">demultiplexer</param>
		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			if (ibtdm.Input != null)
			{
				if (ibtdm.Input is IBoxTreeDemux)
				{
					_ibtParent = ibtdm;
					return;
				}
				ibtdm.Input.Visit(this);
			}
		}
		/// <summary>
		/// Visits a multiplexer contained in the box tree
		/// </summary>
		/// <param name="ibtm">multiplexer</param>
		public void VisitMux(IBoxTreeMux ibtm)
		{
		}

		/// <summary>
		/// Visits a parallel connection contained in the box tree
		/// </summary>
		/// <param name="ibtp">parallel</param>
		public void Visit(IBoxTreeParallel ibtp)
		{
			if (ibtp.Input != null)
			{
				// Unlike the other cases, this does not return. It records the parallel node with
				// index -1 and still descends into the input, where a deeper demultiplexer can
				// overwrite the result.
				if (ibtp.Input is IBoxTreeDemux)
				{
					_ibtParent = ibtp;
					_nIndexInParent = -1;
				}

				ibtp.Input.Visit(this);
			}
		}

		/// <summary>
		/// Visits a terminator contained in the box tree
		/// </summary>
		/// <param name="ibtt">terminator</param>
		public void Visit(IBoxTreeTerminator ibtt)
		{
		}

		#endregion
	}

	public class ArgumentsInfo
	{
		/// <summary>
		/// Values are filled once by the constructor and exposed read-only; there are no setters.
		/// </summary>
		long _lIdFocusedNetwork;
		IdPosition _idPositionFocusedElement;
		long[] _lIdSelectedNetworks;
		IdPosition[] _idPositionSelectedElements;

		/// <summary>
		/// parses the id's and positions out of the selectedelementargs list form online change at position iStart.
		/// </summary>
		///	<param name="iStart">position to start parsing in the selecteldemelementargs list</param>
		///	<param name="stArgs">list with all selectedelementargs from online change</param>
		public ArgumentsInfo(int iStart, string[] stArgs)
		{
			_lIdFocusedNetwork = Convert.ToInt64(stArgs[iStart]);
			string[] stIdPos = stArgs[1 + iStart].Split(',');

			// Debug.Assert only acts in debug builds; in other builds a pair without a comma fails
			// with IndexOutOfRangeException when reading the position.
			Debug.Assert(stIdPos.Length == 2);

			_idPositionFocusedElement = new IdPosition(
				Convert.ToInt64(stIdPos[0]),
				Common.ToPosition(stIdPos[1]));

			// RemoveEmptyEntries tolerates repeated spaces, so "5  7" yields the two ids 5 and 7.
			// An empty entry yields zero networks.
			string[] stNetworks = stArgs[2 + iStart].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int iLength = string.IsNullOrEmpty(stArgs[2 + iStart]) ? 0 : stNetworks.Length;
			_lIdSelectedNetworks = new long[iLength];

			for (int i = 0; i < iLength; i++)
			{
				_lIdSelectedNetworks[i] = Convert.ToInt64(stNetworks[i]);
			}

			string[] stElements = stArgs[3 + iStart].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int iElementsLength = string.IsNullOrEmpty(stArgs[3 + iStart]) ? 0 : stElements.Length;
			_idPositionSelectedElements = new IdPosition[iElementsLength];

			for (int i = 0; i < iElementsLength; i++)
			{
				stIdPos = stElements[i].Split(',');

				Debug.Assert(stIdPos.Length == 2);

				_idPositionSelectedElements[i] = new IdPosition(
					Convert.ToInt64(stIdPos[0]),
					Common.ToPosition(stIdPos[1]));
			}
		}

		public long FocusedNetwork { get { return _lIdFocusedNetwork; } }

		public IdPosition IdPositionFocusedElement { get { return _idPositionFocusedElement; } }

		public long[] SelectedNetworks { get { return _lIdSelectedNetworks; } }

		public IdPosition[] IdPositionsSelectedElements { get { return _idPositionSelectedElements; } }
	}

	/// <summary>
	/// Immutable pairing of an element id with its position, built by ArgumentsInfo.
	/// </summary>
	public class IdPosition
	{
		long _lId;
		Pos _pos;

		public IdPosition(long lId, Pos pos)
		{
			_lId = lId;
			_pos = pos;
		}

		public long Id { get { return _lId; } }

		public Pos Pos { get { return _pos; } }
	}

	public class NWLCurrentSelection : IBoxTreeVisitor4
	{
		/// <summary>
		/// The -1 values set in the constructor mean "not found". _iIndexInParent can also hold
		/// UInt16.MaxValue when the focus is a box instance.
		/// </summary>
		int _iIndexCurrentNetwork;
		INetwork _inw;
		IBoxTree _ibtParent;
		IBoxTree _ibtParentParent;
		int _iIndexInParent;
		int _iIndexInParentParent;
		int _iIndexNetworkItem;

		object _objFocused;
		long _idFocused;
		long _lTypeFocused;
		Pos _posFocused;

		INWLItem[] _selectedItems;
		long[] _selectedItemsIds;
		long[] _selectedItemsType;
		/// <summary>
		/// Holds one subnetwork index per recorded match. It can contain duplicates and is not
		/// aligned index-by-index with _selectedItems.
		/// </summary>
		LList<int> _selectedNetworkItems;

		PositionInBox _position;
		int _nCurrentSubnetwork;

		/// <summary>
		/// Control flow: parse the arguments, split the selected ids, scan every network to record
		/// selected network headers and find the focused network, optionally clone it, then search
		/// either its IL lines or its box trees. Nothing past the argument parsing happens when
		/// there is no implementation object or no focused network.
		/// </summary>
		public NWLCurrentSelection(
			string[] stSelectedElementsArgs,
			int iStartArgs,
			INWLImplementationObject implObjDisplay,
			bool bCloneNetwork)
		{
			_iIndexCurrentNetwork = -1;
			_ibtParent = null;
			_iIndexInParent = -1;
			_ibtParentParent = null;
			_iIndexInParentParent = -1;
			_objFocused = null;
			_lTypeFocused = -1;
			_position = PositionInBox.None;
			_selectedNetworkItems = new LList<int>();

			Debug.Assert(stSelectedElementsArgs.Length >= (iStartArgs + 2));

			var argsInfo = new ArgumentsInfo(iStartArgs, stSelectedElementsArgs);
			var selectedElements = new LList<long>();
			// Network ids come first, then element ids, so SelectedItems and TypeOfSelectedItems
			// follow that order. Slots whose id is never met stay null.
			selectedElements.AddRange(argsInfo.SelectedNetworks);

			for (int i = 0; i < argsInfo.IdPositionsSelectedElements.Length; i++)
			{
				selectedElements.Add(argsInfo.IdPositionsSelectedElements[i].Id);
			}

			int iElementsLength = selectedElements.Count;
			_selectedItems = new INWLItem[iElementsLength];
			_selectedItemsIds = new long[iElementsLength];
			_selectedItemsType = new long[iElementsLength];

			for (int i = 0; i < selectedElements.Count; i++)
			{
				// Each combined id is split into an item id and a type; RecordSelectedItem
				// compares only the item id.
				NWLElementPosition.Split(selectedElements[i], out _selectedItemsIds[i], out _selectedItemsType[i]);
			}

			_inw = null;

			long lIdFocused = argsInfo.FocusedNetwork;

			long lIdFocusedNetwork = -1;

			if (lIdFocused != -1)
			{
				lIdFocusedNetwork = NWLElementPosition.GetItemId(lIdFocused);
			}

			if (implObjDisplay != null && lIdFocusedNetwork != -1)
			{
				INetwork[] networks = implObjDisplay.NetworkList;

				for (int i = 0; i < networks.Length; i++)
				{
					INetwork inw = networks[i];

					// Every network is recorded, not only the focused one, so selected networks
					// anywhere in the list are filled in.
					RecordSelectedItem(inw);

					// If several networks share the focused id, the last one wins.
					if (inw.Id == lIdFocusedNetwork)
					{
						_inw = inw;
						_iIndexCurrentNetwork = i;
					}
				}

				if (_inw != null)
				{
					// With bCloneNetwork, the focused network is replaced by its Clone when it
					// supports ICloneable. The clone's IL or FBD validity flag is then set
					// according to ILActive. If the clone is not an INetwork, _inw becomes null
					// and the tree search below is skipped.
					if (bCloneNetwork)
					{
						ICloneable icNetwork = _inw as ICloneable;

						if (icNetwork != null)
						{
							_inw = icNetwork.Clone() as INetwork;
						}

						INetworkWithIL inwil = _inw as INetworkWithIL;
						if (inwil != null)
						{
							if (inwil.ILActive)
							{
								inwil.ILValid = true;
							}
							else
							{
								inwil.FBDValid = true;
							}
						}
					}
				}

				long lId = argsInfo.IdPositionFocusedElement.Id;
				_posFocused = argsInfo.IdPositionFocusedElement.Pos;

				// With id -1, _idFocused keeps its field default and _lTypeFocused stays -1.
				if (lId != -1)
				{
					NWLElementPosition.Split(lId, out _idFocused, out _lTypeFocused);
				}

				if (_iIndexCurrentNetwork != -1 && _inw != null)
				{
					// handling of IL
					INetworkWithIL inwil = _inw as INetworkWithIL;
					// For an IL network, only its lines are searched, and the FBD trees are never
					// visited. The search stops at the first line whose statement or operand
					// matches, so selected items in later lines are not recorded.
					if (inwil != null && inwil.ILActive)
					{
						for (int i = 0; i < inwil.ILLineCount; i++)
						{
							IILStatement inws = inwil.GetILLine(i);
							RecordSelectedItem(inws);
							RecordSelectedItem(inws.Operand);
							if (inws.Id == _idFocused)
							{
								_iIndexInParent = i;
								_objFocused = inws;
								return;
							}

							if (inws.Operand.Id == _idFocused)
							{
								_iIndexInParent = i;
								_objFocused = inws.Operand;
								return;
							}
						}

						return;
					}

					// FBD
					_iIndexNetworkItem = -1;
					for (int i = 0; i < _inw.NetworkItemCount; i++)
					{
						_nCurrentSubnetwork = i;
						IBoxTree ibtRoot = _inw.GetTree(i);

						// no glue for this network: to show it belongs to this network as well
						if (_objFocused == null)
						{
							_iIndexNetworkItem = i;
						}

						if (ibtRoot != null)
						{
							bool bFocused = _objFocused != null;

							// necessary to find out e.g. the position for when double clicking at something else (not IL statement)
							if (_idFocused != -1)
							{
								ibtRoot.Visit(this);
							}
							// When the focus was found in this tree but no parent was set, the
							// focus is the tree root. Its index in the parent then becomes the
							// network item index.
							if ((bFocused != true) && (_objFocused != null) && (_ibtParent == null))
							{
								_iIndexInParent = _iIndexNetworkItem;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// recored the item as selected item if it is
		/// </summary>
		/// <param name="item">network item</param>
		private void RecordSelectedItem(INWLItem item)
		{
			if (item == null)
			{
				return;
			}

			for (int i = 0; i < _selectedItemsIds.Length; i++)
			{
				if (item.Id == _selectedItemsIds[i])
				{
					_selectedItems[i] = item;
					_selectedNetworkItems.Add(_nCurrentSubnetwork);
				}
			}
		}

		#region IBoxTreeVisitor Members

		public void VisitOperand(IBoxTreeOperand ibto)
		{
			RecordSelectedItem(ibto);
			RecordSelectedItem(ibto.Operand);


			// A match is accepted either on the tree node's own id or on the id of the operand it
			// wraps. The position is Input only when the enclosing node is a box.
			if (_objFocused == null && ibto != null && ibto.Id == _idFocused)
			{
				SetFocusedObject(ibto);
				if (_ibtParent is IBoxTreeBox)
				{
					_position = PositionInBox.Input;
				}
			}
			else if (_objFocused == null && ibto is IBoxTreeOperand && ibto.Operand is IOperand && ((IOperand)ibto.Operand).Id == _idFocused)
			{
				SetFocusedObject(((IBoxTreeOperand)ibto).Operand);
				if (_ibtParent is IBoxTreeBox)
				{
					_position = PositionInBox.Input;
				}
			}
		}

		/// <summary>
		/// Checks run in order: box, instance, ST snippet, outputs, then inputs. Once a match sets
		/// the focus, later checks are skipped because each one requires _objFocused to be null.
		/// </summary>
		public void VisitBox(IBoxTreeBox ibtb)
		{
			if (ibtb == null)
			{
				return;
			}
			RecordSelectedItem(ibtb);
			RecordSelectedItem(ibtb.Instance);

			if (ibtb is IBoxTreeBox7)
			{
				RecordSelectedItem(((IBoxTreeBox7)ibtb).STSnippet);
			}

			if (_objFocused == null && ibtb.Id == _idFocused)
			{
				SetFocusedObject(ibtb);
			}

			if (_objFocused == null && ibtb.Instance != null && ibtb.Instance.Id == _idFocused)
			{
				SetFocusedObject(ibtb.Instance);
				_iIndexInParentParent = _iIndexInParent;
				// UInt16.MaxValue (65535) marks an instance focus in the index. The box becomes
				// the parent and the previous parent becomes the grandparent.
				_iIndexInParent = System.UInt16.MaxValue;
				_position = PositionInBox.Instance;
				_ibtParentParent = _ibtParent;
				_ibtParent = ibtb;
			}

			if (_objFocused == null && ibtb is IBoxTreeBox7 && ((IBoxTreeBox7)ibtb).STSnippet != null && ((IBoxTreeBox7)ibtb).STSnippet.Id == _idFocused)
			{
				SetFocusedObject(ibtb);
				_iIndexInParentParent = _iIndexInParent;
				_position = PositionInBox.None;
				_ibtParentParent = null;
			}

			IOperand[] ops = ibtb.Outputs.List;
			for (int i = 0; i < ops.Length; i++)
			{
				IOperand op = ops[i];
				RecordSelectedItem(op);
				if (_objFocused == null && op != null && op.Id == _idFocused)
				{
					SetFocusedObject(op);
					_iIndexInParentParent = _iIndexInParent;
					// The output index is stored, and the box becomes the parent, as with the
					// instance case.
					_iIndexInParent = i; // _ibtParent.GetDestIndex(ibtb) is not usable here
					_ibtParentParent = _ibtParent;
					_ibtParent = ibtb;
					_position = PositionInBox.Output;
				}
			}
			IBoxTree[] ibt = ibtb.InputItemList;

			// Parent and grandparent work as a two-level stack. The values are saved here, pushed
			// before descending into the inputs, and popped afterwards only if the focus is still
			// unfound. Once the focus is found, nothing is popped, so the fields describe the
			// focused element's frame.
			IBoxTree ibtParentParentTemp = _ibtParentParent;
			int iTemp = _iIndexInParentParent;

			if (_objFocused == null)
			{
				_ibtParentParent = _ibtParent;
				_iIndexInParentParent = _iIndexInParent;
				_ibtParent = ibtb;
			}

			for (int i = 0; i < ibt.Length; i++)
			{
				if (_objFocused == null)
				{
					_iIndexInParent = i;
				}

				ibt[i].Visit(this);
			}

			if (_objFocused == null)
			{
				_ibtParent = _ibtParentParent;
				_ibtParentParent = ibtParentParentTemp;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iTemp;
			}
		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			RecordSelectedItem(ibta);
			bool bAssign = false;

			if (_objFocused == null && ibta.Id == _idFocused)
			{
				// For this specific element type, focusing is deferred. After the right-hand side
				// has been visited, the focus becomes the right-hand value, which overrides any
				// focus found inside it. The assignment becomes the parent, and both indices are
				// set to 0.
				if (_lTypeFocused == 87960930222080L)
				{
					bAssign = true;
				}
				else
				{
					SetFocusedObject(ibta);
				}
			}

			// The pre-visit parent is kept separately so that the deferred focus can use it as the
			// grandparent.
			IBoxTree ibtParentTemp = _ibtParent;
			IBoxTree ibtParentParentTemp = _ibtParentParent;
			int iTemp = _iIndexInParentParent;

			if (_objFocused == null)
			{
				_ibtParentParent = _ibtParent;
				_iIndexInParentParent = _iIndexInParent;
			}

			IOperand[] ops = ibta.Outputs.List;
			for (int i = 0; i < ops.Length; i++)
			{
				IOperand op = ops[i];
				RecordSelectedItem(op);
				if (_objFocused == null && op != null && op.Id == _idFocused)
				{
					SetFocusedObject(op);
					_iIndexInParent = i;
					_ibtParent = ibta;
				}
			}
			if (_objFocused == null)
			{
				// The right-hand side is visited as input 0 of the assignment.
				_ibtParent = ibta;
				_iIndexInParent = 0;
			}

			ibta.RValue.Visit(this);

			if (_objFocused == null)
			{
				_ibtParent = _ibtParentParent;
				_ibtParentParent = ibtParentParentTemp;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iTemp;
			}

			if (bAssign)
			{
				SetFocusedObject(ibta.RValue);
				_ibtParent = ibta;
				_ibtParentParent = ibtParentTemp;
				_iIndexInParent = 0;
				_iIndexInParentParent = 0;
			}
		}

		public int IndexCurrentNetwork
		{
			get { return _iIndexCurrentNetwork; }
		}

		public int IndexNetworkItem
		{
			get { return _iIndexNetworkItem; }
		}

		public INetwork CurrentNetwork
		{
			get { return _inw; }
		}

		public IBoxTree Parent
		{
			get { return _ibtParent; }
		}

		public IBoxTree ParentParent
		{
			get { return _ibtParentParent; }
		}

		public int IndexInParent
		{
			get { return _iIndexInParent; }
		}

		public int IndexInParentParent
		{
			get { return _iIndexInParentParent; }
		}

		public object WorkObject
		{
			get { return _objFocused; }
		}

		public long TypeOfFocusedElement
		{
			get { return _lTypeFocused; }
		}

		public Pos PositionOfFocusedElement
		{
			get { return _posFocused; }
		}

		public INWLItem[] SelectedItems
		{
			get { return _selectedItems; }
		}

		public long[] TypeOfSelectedItems
		{
			get { return _selectedItemsType; }
		}

		public LList<int> SelectedNetworkItems
		{
			get { return _selectedNetworkItems; }
		}

		public PositionInBox PositionInBox
		{
			get { return _position; }
		}

		public bool InParallelBranch { get; private set; }

		/// <summary>
		/// The demultiplexer is pushed as parent with index 0 for its single input and popped
		/// afterwards if the focus is still unfound.
		/// </summary>
		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			RecordSelectedItem(ibtdm);
			if (_objFocused == null && ibtdm.Id == _idFocused)
			{
				SetFocusedObject(ibtdm);
			}

			// for focusing- & selection-coloring-reasons
			IBoxTree itTemp = _ibtParentParent;
			int iTemp = _iIndexInParentParent;
			if (_objFocused == null)
			{
				_ibtParentParent = _ibtParent;
				_iIndexInParentParent = _iIndexInParent;
			}

			if (_objFocused == null)
			{
				_ibtParent = ibtdm;
				_iIndexInParent = 0;
			}

			if (ibtdm.Input != null)
			{
				ibtdm.Input.Visit(this);
			}

			if (_objFocused == null)
			{
				_ibtParent = _ibtParentParent;
				// for focusing- & selection-coloring-reasons
				_ibtParentParent = itTemp;
				_iIndexInParent = _iIndexInParentParent;
				_iIndexInParentParent = iTemp;
			}
		}

		public void VisitMux(IBoxTreeMux ibtm)
		{
		}

		/// <summary>
		/// Captures the parallel-branch flag at the moment of focus, so InParallelBranch reflects
		/// where the match occurred.
		/// </summary>
		private void SetFocusedObject(object objectToFocus)
		{
			_objFocused = objectToFocus;
			InParallelBranch = _bInParallelBranchInternal;
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
			RecordSelectedItem(ibtt);
			// A terminator matches only when it has no input.
			if (_objFocused == null && ibtt != null && ibtt.Input == null && ibtt.Id == _idFocused)
			{
				SetFocusedObject(ibtt);
			}
		}

		bool _bInParallelBranchInternal;
		/// <summary>
		/// Each branch is visited with the parallel node as parent, the branch number as index, and
		/// the previous parent as grandparent. The flag is true only while branches are visited, so
		/// a focus found in the shared input reports false.
		/// </summary>
		public void Visit(IBoxTreeParallel ibtp)
		{
			RecordSelectedItem(ibtp);
			IBoxTree itParentTemp = _ibtParent;
			IBoxTree itParentParentTemp = _ibtParentParent;
			int iTemp = _iIndexInParent;
			int iTemp2 = _iIndexInParentParent;

			_bInParallelBranchInternal = true;

			if (_objFocused == null && ibtp != null && ibtp.Id == _idFocused)
			{
				SetFocusedObject(ibtp);
			}

			for (int i = 0; i < ibtp.Trees.Length; i++)
			{
				IBoxTree it = ibtp.GetTree(i);

				if (_objFocused == null)
				{
					_ibtParent = ibtp;
					_ibtParentParent = itParentTemp;
					_iIndexInParentParent = iTemp;
					_iIndexInParent = i;
				}

				it.Visit(this);
			}

			_bInParallelBranchInternal = false;

			if (_objFocused == null)
			{
				// Index -1 marks that the following visit is the parallel node's input rather than
				// one of its branches.
				_iIndexInParent = -1;
			}

			if (ibtp.Input != null)
			{
				ibtp.Input.Visit(this);
			}

			if (_objFocused == null)
			{
				_ibtParent = _ibtParentParent;
				_ibtParentParent = itParentParentTemp;
				_iIndexInParent = iTemp;
				_iIndexInParentParent = iTemp2;
			}
		}

		#endregion
	}

	#endregion
}
