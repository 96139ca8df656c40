/*
 * Builds the display cells for one pin group of a box and stores them back on the pin and group
 * objects instead of returning them. When the group is expanded, each pin gets a read-only name
 * cell and a connector cell. Output pins can also get an operand cell, plus a connector tag,
 * attributes and a boolean flag. A named group also gets a group cell with a centered name cell,
 * whether or not it is expanded.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Online;
using PELTELOR.ElreVia.STObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal partial class BoxTreePainter : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
	{
	#region private functions
		private void CreateGroupCells(IPinGroup pinGroup, IBoxTreeBox ibtb, Atom atomBox)
		{
			// With no pin list nothing is built, not even the named group's cell.
			if (pinGroup.AllPins == null)
				return;

			if ( pinGroup.State==GroupState.Expanded ) 
			{
				foreach (AbstractPin ap in pinGroup.AllPins)
				{
					bool bInput = ap.Input;
					int index = ap.Index;

					AbstractNWLTextCell tcName = new NWLUnselectableTextCell();
					tcName.Attrs = Attr.Operand;
					if (Common.IsSafeType(ap.Type))
						tcName.Attrs = Attr.SafeOperand;
					tcName.Text = ap.Name;
					tcName.Tag = ap.Hint;
					Size sz = _metrics.GetSize(tcName);

					// Example: with _hStd at 20 and a name measured 12 high, the cell height
					// becomes 17.
					sz.Height = Math.Max(sz.Height, _hStd-3);	// don't let formal parameters shrink below standard height

					tcName.Size = sz;
					tcName.Editable = false;
					// Input names align Near and output names Far, so each sits on its own side of
					// the box.
					tcName.Alignment = bInput ? StringAlignment.Near : StringAlignment.Far;
					ap.NameCell = tcName;

                    // Only input pins of boxes implementing IBoxTreeBox6 can be marked extensible,
                    // using the flag at the pin's index.
                    if (bInput && ibtb is IBoxTreeBox6 && _adapter.FlagExtensible(((IBoxTreeBox6)ibtb).InputFlags[index]))
						((NWLUnselectableTextCell)tcName).Extensible = true;

					NWLBoxConnectorCell connector = new NWLBoxConnectorCell(ibtb.Id, bInput, index);
					connector.Width = _iConnectorWidth;
					connector.Height = _iConnectorHeight;
					ap.ConnectorCell = connector;

					OutputPin op = ap as OutputPin;
					if (op != null)
					{
						IOperand io = op.OutputOperand as IOperand;
						// An operand cell is built when the pin has an operand, or on the top
						// level of an online view.
						if (io != null || (_bTopLevel && _bInOnlineView))
						{
							// To reach here io must be null only when _bTopLevel holds, so a
							// placeholder operand with an empty expression and the box's id is
							// made.
							if (io == null && _bTopLevel)
							{
								io = APEnvironment.CreateOperand();
								io.OperandExpr = "";
								io.Id = ibtb.Id;
							}

							// if a selected network with an operand that is already in a textdatagram was copied and pasted cell text disapears
                            if (FindByName(io.OperandExpr) != null) {
                                // clear out the cell, so there's no mapping!
                                op.OutputCell = null;
                            }
                            else
                            {

                                VariableTextCellContext vtcContext = null;
                                if (_contexts != null)
                                    vtcContext = _contexts.Create(ContextType.Variable) as VariableTextCellContext;

                                string sBoxTypeComponent = GetBoxComponent(ibtb, ap.Name);

                                bool bNegatedOperand = false;
                                if (io == null) // for return operand this seems to make troubles!!!
                                    bNegatedOperand = Common.IsNegated(ibtb.Flags) && _bNewSemantics;
                                else
                                    bNegatedOperand = Common.IsNegated(io.Flags);

                                bool bSafeOperand = Common.IsSafeType(op.Type);

                                int endx;
                                NWLTextCell tcPropDot;
                                NWLMonitoringTextCell tcMonitoring;
                                // The operand cell's position is derived from the operand id, so
                                // it differs from the connector tag below.
                                op.OutputCell = CreateOperandCell(io, StringAlignment.Near, bNegatedOperand, null, sBoxTypeComponent, vtcContext, atomBox, bSafeOperand, out tcPropDot, out tcMonitoring, out endx, NWLElementPosition.Combine(io.Id, 246290604621824L));

                                if (op.OutputCell != null) //maybe to fix NWL Editor Output Connector
                                    SetMutualHorizontalNeighborLinks(connector, _inLeftSideCell);
                            }
                        }
						// The tag uses the operand's id when there is one (placeholder included),
						// otherwise the box's id.
						if (io != null)
							connector.Tag = NWLElementPosition.Combine(io.Id, 52776558133248L);
						else
							connector.Tag = NWLElementPosition.Combine(ibtb.Id, 35184372088832L);

						if (io != null && _adapter.GetItemSafe(io))
							connector.Attrs = Attr.SafeConnector;
						else
							connector.Attrs = Attr.Connector;

						// An empty expression, as on a placeholder, falls through to the pin's
						// declared type.
						if (io != null && !String.IsNullOrEmpty(io.OperandExpr))
						{
							if (Common.IsBoolean(io))	// if the signal come from the connection (no variable) we must see whether it is bool or not
								connector.Boolean = true;
						}
						else 
						{   
							// The comparison ignores case, so "bool" also marks the connector
							// boolean.
							if (op.Type.Equals("BOOL", StringComparison.OrdinalIgnoreCase))
								connector.Boolean = true;

                            // In LD a box whose type is still "???" never shows a boolean
                            // connector, even for a BOOL pin.
                            if ( ibtb.BoxType == "???" && _dm == NWLDisplayMode.LD )
								connector.Boolean = false;
						}
					}
				}
			}

			NamedPinGroup npg = pinGroup as NamedPinGroup;
			if (npg!=null)
			{
				NWLPinGroupNameTextCell tcName = new NWLPinGroupNameTextCell(pinGroup.Name, pinGroup.State);
				tcName.Editable = false;
				tcName.Attrs = Attr.PinGroupName;
				tcName.Alignment = StringAlignment.Center;
				// The name cell is sized to its preferred size, measured with the painter's
				// graphics.
				tcName.Size = tcName.GetPreferredSize(_metrics.Graphics, -1);

				NWLPinGroupCell pgc = new NWLPinGroupCell(pinGroup);
				pgc.GroupNameTextCell = tcName;
				npg.PinGroupCell = pgc;
			}
		}
	#endregion
	}
}
