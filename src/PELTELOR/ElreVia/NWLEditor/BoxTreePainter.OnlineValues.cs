namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Linq;

	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.NWLObject;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core.Objects;

	/// <summary>
	/// Can "paint" a formation tree for a box tree
	/// </summary>
	partial class BoxTreePainter : IBoxTreeVisitor4
	{
		/// <summary>
		/// guid of the POU image property
		/// </summary>
		private static readonly Guid GUID_POUIMAGEPROPERTY = new Guid(0xBB741845, 0x1EC5, 0x4be9, 0xBB, 0x0D, 0x2C, 0xF7, 0x05, 0x8A, 0xF5, 0x74);

		#region method SetOnlineValues

		/// <summary>
		/// set the online values.
		/// </summary>
		/// <param name="ibtb">the box</param>
		/// <param name="pinGroup">the pinGroup for the box</param>
		/// <param name="onlineEn">the online en value</param>
		/// <param name="connectorOutputMain">the main ouput pin</param>
		/// <param name="bInstantiable">Zeigt ob die Box instantiierbar ist.</param>
		/// <param name="bIsOperatorBox">Zeigt an ob es sich um einen Operator handelt.</param>
		/// <param name="onlineBoxOutput">the online value of the main output</param>
		/// <param name="boxCell">the cell for the box</param>
		private void SetOnlineValues(IBoxTreeBox ibtb, IPinGroup pinGroup, INWLOnlineValue onlineEn, AbstractNWLConnectorCell connectorOutputMain, 
			bool bInstantiable, bool bIsOperatorBox, NWLVarRefOnlineValue onlineBoxOutput, NWLBoxCell boxCell)
		{
			// EN and ENO come from the box property or from a parameter; they pick which output
			// pin gets which value further down.
			bool bEn = Common.GetEnByPropertyOrParam(ibtb);
			bool bEno = Common.GetEnoByPropertyOrParam(ibtb);

			//box instantiierbarem Baustein
			if (bInstantiable)
			{
				foreach (OutputPin op in pinGroup.OutputPins)
				{				
					NWLBoxConnectorCell ocell = op.ConnectorCell;

					// The ENO pin is skipped here because it gets its value from the EN handling
					// below, not from a variable of the instance.
					if (!op.Eno)
					{
						IOnlineVarRef oVarRef = null;
						INWLOnlineValue nwlOnlineValue = null;

						if (op.MainOutputPin)
						{
							//main output pin
							string boxComponent = GetBoxComponent(ibtb, op.Name);
							// The main output is found through the instance id, so it belongs to
							// this box's own instance.
							IVarRef varRef = Common.GetVarRef(_onlineState, boxComponent, ibtb.Instance.Id, _nProjectHandle, _guidObject, false);

							if (Common.IsValidVarRef(varRef))
							{
								//get online varref
								oVarRef = Common.GetOnlineVarRef(varRef);
								if (oVarRef != null)
								{										
									//suspend monitoring
									oVarRef.SuspendMonitoring();

									//create online value
									nwlOnlineValue = new NWLVarRefOnlineValue(varRef, oVarRef);

									// A negated box output is only wrapped when the new semantics
									// are on; under the old semantics the raw value is shown.
									if (Common.IsNegated(ibtb.Flags) && this._bNewSemantics)
									{
										//negiert
										nwlOnlineValue = new NWLNegatedOnlineValue(nwlOnlineValue);
									}
								}
							}
						}
						else
						{
							//connection output
							string boxComponent = GetBoxComponent(ibtb, op.Name);
							// A connection output has no instance id (-1), so its variable is
							// found only by the component name.
							IVarRef varRef = Common.GetVarRef(_onlineState, boxComponent, -1, _nProjectHandle, _guidObject, false);

							if (Common.IsValidVarRef(varRef))
							{
								//get online varref
								oVarRef = Common.GetOnlineVarRef(varRef);
								if (oVarRef != null)
								{
									//suspend monitoring
									oVarRef.SuspendMonitoring();

									//create online value
									nwlOnlineValue = new NWLVarRefOnlineValue(varRef, oVarRef);

									if (op.OutputOperand != null && Common.IsNegated(op.OutputOperand.Flags))
									{
										//negiert
										nwlOnlineValue = new NWLNegatedOnlineValue(nwlOnlineValue);
									}
								}
							}
						}
						
						// A cell is only registered for monitoring once it holds a value, so a
						// variable that cannot be resolved leaves the cell as it was.
						if (nwlOnlineValue != null)
						{
							//set online value
							ocell.Online = nwlOnlineValue;
							if (oVarRef != null)
							{
								//enqueue
								_monitor.AddMonitorVariable(oVarRef, ocell);
							}
						}
					}
				}
			}
			//Operatoren box
			else if (bIsOperatorBox)
			{
				string strBoxType = ibtb.BoxType.ToUpperInvariant();

				// ENEN0-Semantik				
				if (bEn)
				{
					// es gibt einen eingangwert
					if (onlineEn != null)
					{
						// With an ENO pin, the main output shows the EN value and the computed
						// result moves to output pin 1.
						if (bEno && connectorOutputMain != null)
						{
							connectorOutputMain.Online = onlineEn;
						}

						// AND and OR are evaluated in the editor from their input values rather
						// than read from the controller.
						if (strBoxType == "AND" || strBoxType == "OR")
						{							
							NWLCalculatedOnlineValue calcOnlineValue = null;

							// look the inputPins
							if (pinGroup.InputPins != null && pinGroup.InputPins.Count() >= 1)
							{
								// number of the input
								calcOnlineValue = new NWLCalculatedOnlineValue(pinGroup.InputPins.Count() - 1, strBoxType, -1, this._ovTable, this._bFlowControlEnabled);
								// Pin 0 is EN, so the real operands start at index 1. Three pins
								// give a calculated value with two inputs, fed from pins 1 and 2.
								for (int i = 1; i < pinGroup.InputPins.Count(); i++)
								{
									calcOnlineValue.SetInput((i - 1), pinGroup.InputPins[i].ConnectorCell.Online);
								}
							}
							else
							{
								// two inputs
								calcOnlineValue = new NWLCalculatedOnlineValue(2, strBoxType, -1, this._ovTable, this._bFlowControlEnabled);
								// With no input pins, the box cell value and the box output value
								// stand in as the two operands.
								calcOnlineValue.SetInput(0, boxCell.Online);
								calcOnlineValue.SetInput(1, onlineBoxOutput);
							}
							pinGroup.OutputPins[bEno ? 1 : 0].ConnectorCell.Online = calcOnlineValue;
						}
						else
						{							
							// Errors while building the box snippet or resolving it are swallowed,
							// so the box just has no online value.
							try
							{
								string strFullBox = GetBoxSnippet(ibtb);

								//get varref
								IVarRef varRef;
								IOnlineVarRef oVarRef;
								INWLOnlineValue value = null;
								GetOnlineVarRef(strFullBox, ibtb.Id, out varRef, out oVarRef);
								if (oVarRef != null)
								{
									//create online value
									value = new NWLVarRefOnlineValue(varRef, oVarRef);

									// Without an ENO pin, the shown output is the box value ANDed
									// with EN. The output then reads false whenever EN is false.
									if (!bEno)
									{
										//get external eno
										NWLCalculatedOnlineValue cov = new NWLCalculatedOnlineValue(2, "AND", -1, this._ovTable, this._bFlowControlEnabled);
										cov.SetInput(0, onlineEn);
										cov.SetInput(1, value);
										value = cov;
									}
								}

								// The output pin is set even when value is null, which clears any
								// earlier value on it.
								pinGroup.OutputPins[bEno ? 1 : 0].ConnectorCell.Online = value;

								//output is the whole box
								if (connectorOutputMain != null && oVarRef != null)
								{
									connectorOutputMain.Online = value;									
									
									_monitor.AddMonitorVariable(oVarRef, connectorOutputMain);
								}
							}
							catch
							{
							}
						}
					}
				}
				else if (connectorOutputMain != null && onlineBoxOutput != null)
				{
					connectorOutputMain.Online = onlineBoxOutput;
				}
			}
			else if (ibtb.CallType == Operator.Function && connectorOutputMain != null && onlineBoxOutput != null)
			{
				connectorOutputMain.Online = onlineBoxOutput;
			}

			// Only for primary pins and primary connection
			if (pinGroup is PrimaryPinGroup && onlineEn != null && bEno && connectorOutputMain != null)
			{
				// This runs after all branches and overrides them, so with ENO the main output of
				// a primary pin group always shows EN.
				connectorOutputMain.Online = onlineEn;
			}
		}

		#endregion method SetOnlineValues
	}
}
