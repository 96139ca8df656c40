namespace PELTELOR.ElreVia.NWLEditor
{
	public partial class NWLEditor : 
		System.Windows.Forms.UserControl, 
		PELTELOR.ElreVia.ToolBox.IHasToolBoxItems2, 
		PELTELOR.ElreVia.ToolBox.IHasToolBoxItems, 
		PELTELOR.ElreVia.Bookmarks.IHasBookmarks, 
		PELTELOR.ElreVia.Core.Printing.IPrintableEx, 
		PELTELOR.ElreVia.Breakpoints.IHasModifiableBreakpoints, 
		PELTELOR.ElreVia.Core.Views.INotifyOnVisibilityChanged, 
		PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic, 
		PELTELOR.ElreVia.Core.Objects.IEditorBasedFindReplace, 
		PELTELOR.ElreVia.Core.Views.ISupportsMultiSelection, 
		PELTELOR.ElreVia.Refactoring.ISupportsUpdatePins, 
		PELTELOR.ElreVia.Core.Objects.IEditor, 
		PELTELOR.ElreVia.NWLObject.INWLEditorView, 
		PELTELOR.ElreVia.Core.Views.IEditorView, 
		PELTELOR.ElreVia.Core.Views.IView, 
		PELTELOR.ElreVia.OnlineUI.IHasOnlineMode3, 
		PELTELOR.ElreVia.OnlineUI.IHasOnlineMode2, 
		PELTELOR.ElreVia.OnlineUI.IHasOnlineMode, 
		PELTELOR.ElreVia.ProjectLocalization.ILocalizableEditor, 
		PELTELOR.ElreVia.OnlineUI.ISupportOnlineInstancePreselection
	{
		/// <summary>
		/// prepare the value of the reference of the current cell
		/// </summary>
		/// <param name="cellOnline">online value handle for preparation</param>
		internal void PrepareValue(IHasOnlineValue cellOnline)
		{
			System.Diagnostics.Debug.Assert(cellOnline.Online != null);
			PELTELOR.ElreVia.Core.Online.IOnlineVarRef onlineVarRef = null;
			PELTELOR.ElreVia.Core.LanguageModel.IVarRef varRef = null;
			NWLVarRefOnlineValue varRefValue = cellOnline.Online as NWLVarRefOnlineValue;
			if (varRefValue != null)
			{
				onlineVarRef = varRefValue.OnlineVarRef;
				varRef = varRefValue.VarRef;
			}
			else if (cellOnline.Online is NWLNegatedOnlineValue)
			{
				varRefValue = (cellOnline.Online as NWLNegatedOnlineValue).OriginalValue as NWLVarRefOnlineValue;
				if (varRefValue != null)
				{
					onlineVarRef = varRefValue.OnlineVarRef;
					varRef = varRefValue.VarRef;
				}
			}
			if (varRef == null)
			{
				return;
			}
			if (onlineVarRef == null || onlineVarRef.Expression == null || onlineVarRef.Expression.Type == null)
			{
				return;
			}
			if (varRef.AddressInfo is PELTELOR.ElreVia.Core.LanguageModel.IComplexAddressInfo)
			{
				return;
			}
			if (varRef.GetFlag(PELTELOR.ElreVia.Core.LanguageModel.VarRefFlag.Constant))
			{
				APEnvironment.Engine.MessageService.Error(Strings.NWLErrCouldNotPrepareOrForceConstants);
				return;
			}
			if (onlineVarRef.Expression.Type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Enum && onlineVarRef is PELTELOR.ElreVia.Core.Online.IOnlineVarRef6)
			{
				PELTELOR.ElreVia.Core.Online.IMonitoringExpression monitoringExpression = (onlineVarRef as PELTELOR.ElreVia.Core.Online.IOnlineVarRef6).GetMonitoringExpression();
				if (monitoringExpression != null && monitoringExpression.VarRef != null && monitoringExpression.VarRef.ConstantValue != null)
				{
					APEnvironment.Engine.MessageService.Information(Strings.NWLErrCouldNotForceEnum);
					return;
				}
			}
			bool temporaryMonitoring = false;
			PELTELOR.ElreVia.Core.Online.IOnlineVarRef6 onlineVarRef6 = onlineVarRef as PELTELOR.ElreVia.Core.Online.IOnlineVarRef6;
			if (onlineVarRef6 != null && onlineVarRef6.FlowControl)
			{
				if (!onlineVarRef6.Writeable || varRef.AddressInfo == null || varRef.AddressInfo is PELTELOR.ElreVia.Core.LanguageModel.IStackRelativeAddressInfo)
				{
					return;
				}
				PELTELOR.ElreVia.Core.LanguageModel.IVarRef globalVarRef = Common.GetVarRef(OnlineState, varRef.WatchExpression.ToString(), varRef.Position.Position, ProjectHandle, ObjectGuid, true);
				if (globalVarRef == null)
				{
					return;
				}
				onlineVarRef = Common.GetOnlineVarRef(globalVarRef);
				if (onlineVarRef != null)
				{
					temporaryMonitoring = true;
					int timeout = 5000;
					if (onlineVarRef.State == PELTELOR.ElreVia.Core.Online.VarRefState.Suspended || onlineVarRef.State == PELTELOR.ElreVia.Core.Online.VarRefState.NotYetKnown)
					{
						try
						{
							onlineVarRef.ResumeMonitoring();
							Common.WaitForCondition(() => onlineVarRef.State != PELTELOR.ElreVia.Core.Online.VarRefState.NotYetKnown && onlineVarRef.State != PELTELOR.ElreVia.Core.Online.VarRefState.Suspended, timeout);
						}
						catch
						{
							onlineVarRef.SuspendMonitoring();
						}
					}
				}
			}
			if (onlineVarRef == null || onlineVarRef.State != PELTELOR.ElreVia.Core.Online.VarRefState.Good)
			{
				APEnvironment.Engine.MessageService.Information(Strings.NWLErrCouldNotForceInvalid);
				return;
			}
			string valueDisplay = string.Empty;
			try
			{
				PELTELOR.ElreVia.Core.LanguageModel.IConverterToIEC converter = ConverterTable.Singleton.GetConverter(onlineVarRef, _onlineState.OnlineApplication);
				Common.IsShortened(varRefValue, onlineVarRef.Value, converter);
				valueDisplay = Common.GetValueDisplay(varRefValue.VarRef, converter, onlineVarRef.Value);
			}
			catch
			{
			}
			PELTELOR.ElreVia.Core.LanguageModel.TypeClass typeClass = onlineVarRef.Expression.Type.Class;
			bool isBoolean = typeClass == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Bool || typeClass == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Bit;
			if (isBoolean && !temporaryMonitoring)
			{
				if (onlineVarRef.Forced)
				{
					PELTELOR.ElreVia.OnlineUI.IChangeForceValueService forceService = APEnvironment.CreateChangeForceValueService();
					System.Diagnostics.Debug.Assert(forceService != null);
					object preparedValue = onlineVarRef.PreparedValue;
					if (ChangeForceValueServiceInvoke(forceService, onlineVarRef.Expression.ToString(), onlineVarRef.Expression.Type, valueDisplay, ref preparedValue, onlineVarRef.Forced, _onlineState.OnlineApplication))
					{
						onlineVarRef.PreparedValue = preparedValue;
					}
				}
				else
				{
					bool currentValue = (bool)onlineVarRef.Value;
					bool? nextValue = null;
					if (onlineVarRef.PreparedValue != null)
					{
						if (onlineVarRef.PreparedValue == PELTELOR.ElreVia.Core.Online.PreparedValues.Unforce || onlineVarRef.PreparedValue == PELTELOR.ElreVia.Core.Online.PreparedValues.UnforceAndRestore)
						{
							nextValue = null;
						}
						else if (onlineVarRef.PreparedValue is bool)
						{
							nextValue = (bool)onlineVarRef.PreparedValue;
						}
					}
					if (currentValue)
					{
						if (!nextValue.HasValue)
						{
							nextValue = false;
						}
						else if (nextValue.Value)
						{
							nextValue = null;
						}
						else
						{
							nextValue = true;
						}
					}
					else if (!nextValue.HasValue)
					{
						nextValue = true;
					}
					else if (nextValue.Value)
					{
						nextValue = false;
					}
					else
					{
						nextValue = null;
					}
					onlineVarRef.PreparedValue = nextValue;
				}
			}
			else
			{
				PELTELOR.ElreVia.OnlineUI.IChangeForceValueService forceService = APEnvironment.CreateChangeForceValueService();
				System.Diagnostics.Debug.Assert(forceService != null);
				object preparedValue = onlineVarRef.PreparedValue;
				while (ChangeForceValueServiceInvoke(forceService, onlineVarRef.Expression.ToString(), onlineVarRef.Expression.Type, valueDisplay, ref preparedValue, onlineVarRef.Forced, _onlineState.OnlineApplication))
				{
					try
					{
						onlineVarRef.PreparedValue = preparedValue;
						break;
					}
					catch
					{
						string message = string.Format(Strings.WrongValueType, onlineVarRef.Expression.Type);
						APEnvironment.Engine.MessageService.Error(message);
					}
				}
			}
			if (temporaryMonitoring && onlineVarRef != null)
			{
				try
				{
					onlineVarRef.SuspendMonitoring();
				}
				catch
				{
				}
			}
		}
		
		/// <summary>
		/// Removes tha current element in the parallel branch
		/// </summary>
		internal void RemoveElementInParallelBranch(NWLCurrentSelection nwlcursel)
		{
			PELTELOR.ElreVia.NWLObject.IBoxTreeParallel parallel = nwlcursel.Parent as PELTELOR.ElreVia.NWLObject.IBoxTreeParallel;
			int index = nwlcursel.IndexInParent;
			if (parallel == null)
			{
				return;
			}
			if (index == -1)
			{
				parallel.SetInputTree(0, null);
				PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
				Select(PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(NWLElementPosition.Combine(parallel.Id, 0L), (short)0), -1);
				return;
			}
			if (index == 0 && parallel.Trees?.Length == 1)
			{
				PELTELOR.ElreVia.NWLObject.IBoxTreeTerminator terminator = APEnvironment.CreateBoxTreeTerminator();
				if (nwlcursel.ParentParent != null)
				{
					nwlcursel.ParentParent.SetInputTree(0, terminator);
				}
				else
				{
					nwlcursel.CurrentNetwork.SetTree(nwlcursel.IndexNetworkItem, terminator);
				}
				PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
				Select(PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(NWLElementPosition.Combine(terminator.Id, 0L), (short)0), -1);
				return;
			}
			PELTELOR.ElreVia.NWLObject.IBoxTree selectTree = parallel.Trees[index];
			if (nwlcursel.WorkObject is PELTELOR.ElreVia.NWLObject.IBoxTreeBox)
			{
				PELTELOR.ElreVia.NWLObject.IBoxTreeBox box = nwlcursel.WorkObject as PELTELOR.ElreVia.NWLObject.IBoxTreeBox;
				if (box.InputItemList.Length != 0)
				{
					if (box.InputItemList[0] is PELTELOR.ElreVia.NWLObject.IBoxTreeTerminator)
					{
						parallel.Remove(index);
					}
					else
					{
						parallel.Set(index, box.InputItemList[0]);
					}
				}
			}
			else if (nwlcursel.WorkObject is PELTELOR.ElreVia.NWLObject.IBoxTreeOperand)
			{
				parallel.Remove(index);
			}
			if (parallel.Trees.Length == 1)
			{
				selectTree = APEnvironment.NormalizationService.Normalize(parallel);
				if (nwlcursel.ParentParent != null)
				{
					if (nwlcursel.ParentParent is PELTELOR.ElreVia.NWLObject.IBoxTreeParallel && nwlcursel.IndexInParentParent > -1)
					{
						(nwlcursel.ParentParent as PELTELOR.ElreVia.NWLObject.IBoxTreeParallel).Set(nwlcursel.IndexInParentParent, selectTree);
					}
					else
					{
						nwlcursel.ParentParent.SetInputTree(nwlcursel.IndexInParentParent, selectTree);
					}
				}
				else
				{
					nwlcursel.CurrentNetwork.SetTree(nwlcursel.IndexNetworkItem, selectTree);
				}
			}
			PerformAction(new ReplaceNetworkAction(this, nwlcursel.IndexCurrentNetwork, nwlcursel.CurrentNetwork));
			Select(PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(NWLElementPosition.Combine(selectTree.Id, 0L), (short)0), -1);
		}
		
		/// <summary>
		/// Text of network cell that has gfx editing focus or string.empty.
		/// </summary>
		public string TextOfSelectedElement
		{
			get
			{
				NWLTextCell textCell = _gfxEdControl.FocusedCell as NWLTextCell;
				if (textCell != null)
				{
					return textCell.Text;
				}
				return "";
			}
		}
	}
}
