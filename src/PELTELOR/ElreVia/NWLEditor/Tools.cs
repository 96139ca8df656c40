/*
 * Supplies the NWL editor's toolbox: it builds the item list for the current display mode, maps a
 * dragged data object back to a known toolbox item, and turns a dropped item into an editor
 * command. The fixed item lists are static and filled once by the static constructor. The POU list
 * is also static, but GetToolBoxItems rebuilds it from the project on every call outside the IL
 * view. ToolBoxItemFromDataObject can recognise a dragged POU only if it is in the list from the
 * latest such rebuild. MaybeExecuteStandardSpecificCommand chooses a command by comparing the
 * dropped object with the shared item instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Utilities;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUImage;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	class Tools : IAdapterToolBox
	{
		#region Fields

		/// <summary>
		/// When GetPousToolboxItems reaches this count, it clears its list and stops, so the POU
		/// section ends up empty rather than cut short.
		/// </summary>
		private static readonly int MAX_TOOLBOX_POU_ENTRIES = 200;	     //200 entries in toolbox should be enough

		/// <summary>
		/// Created by the first read of Singleton and reused after that.
		/// </summary>
		private static Tools _instance = null;
		private static LList<IToolBoxItem> s_commonToolBoxItems = new LList<IToolBoxItem>();
		private static LList<IToolBoxItem> s_fbd_ld_ToolBoxItems = new LList<IToolBoxItem>();
		private static LList<IToolBoxItem> s_ldToolBoxItems = new LList<IToolBoxItem>();
		/// <summary>
		/// Replaced on each GetToolBoxItems call outside the IL view; ToolBoxItemFromDataObject
		/// searches whatever list was stored last.
		/// </summary>
		private static LList<IToolBoxItem> s_pouToolBoxItems = new LList<IToolBoxItem>();

		#endregion


		#region Properties

		/// <summary>
		/// Creates the instance on first access; later reads return the same object.
		/// </summary>
		public static Tools Singleton
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Tools();
				}
				return _instance;
			}
		}

		#endregion


		#region Constructor

		/// <summary>
		/// Runs once before the class is first used; items appear in the toolbox in the order they
		/// are added here, because GetToolBoxItems copies the lists in order.
		/// </summary>
		static Tools()
		{
			s_commonToolBoxItems.Add(NWLToolBoxItem.Network);

			//---------fbd---------
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.EmptyBox);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.EmptyBoxEnEno);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Assignment);
			
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Jump);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Return);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Input);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Branch);
			
			//standard functions
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.And2);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.And3);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Or2);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Or3);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Xor2);
			
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Add2);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Add3);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Sub);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Mul);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Div);
			
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Eq);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Ne);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Lt);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Le);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Gt);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Ge);
			
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Sel);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Mux);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Limit);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Move);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.ConversionBox);
			
			//standard function blocks
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Rtrig);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Ftrig);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Rs);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Sr);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Ton);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Tof);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Ctu);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Ctd);
			s_fbd_ld_ToolBoxItems.Add(NWLToolBoxItem.Execute);


			//---------ld-----------
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDNetwork);
			
			s_ldToolBoxItems.Add(NWLToolBoxItem.Contact);
			s_ldToolBoxItems.Add(NWLToolBoxItem.ContactNegated);
			s_ldToolBoxItems.Add(NWLToolBoxItem.ContactParallel);
			s_ldToolBoxItems.Add(NWLToolBoxItem.ContactParallelNegated);
			
			s_ldToolBoxItems.Add(NWLToolBoxItem.Coil);
			s_ldToolBoxItems.Add(NWLToolBoxItem.CoilSet);
			s_ldToolBoxItems.Add(NWLToolBoxItem.CoilReset);
			
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDTon);
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDTof);
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDCtu);
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDCtd);
			
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDMove);
			
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDJump);
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDReturn);
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDBranch);
			s_ldToolBoxItems.Add(NWLToolBoxItem.LDBranchPoint);
		}

		#endregion


		#region Methods

		/// <summary>
		/// Releases the icon handle that Bitmap.GetHicon creates in GetPousToolboxItems.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// Builds the list in group order: common items, FBD/LD items (unless IL), ladder items (LD
		/// only), then POUs (unless IL). For example, the IL view gets only Network, and the LD
		/// view gets all four groups.
		/// </summary>
		public IToolBoxItem[] GetToolBoxItems(NWLEditor editor)
		{
			NWLDisplayMode view = editor.View;

			LList<IToolBoxItem> resultList = new LList<IToolBoxItem>();

			resultList.AddRange(s_commonToolBoxItems);

			if (view != NWLDisplayMode.IL) 
			{
				resultList.AddRange(s_fbd_ld_ToolBoxItems);
			}

			// Ladder items are added only in the LD view, after the function block
			// diagram items.
			if (view == NWLDisplayMode.LD)
			{
				resultList.AddRange(s_ldToolBoxItems);
			}

			// Refreshing the POU list here also updates the static list that drag-and-drop lookups
			// use later.
			if (view != NWLDisplayMode.IL)
			{
				s_pouToolBoxItems = GetPousToolboxItems(editor.ProjectHandle, editor.ObjectGuid);

				resultList.AddRange(s_pouToolBoxItems);
			}

			return resultList.ToArray();
		}


		/// <summary>
		/// Gets the toolbox item (if any) contained in the data object.
		/// </summary>
		/// <param name="dataObject">Data object.</param>
		/// <returns><see langword="null"/> if no toolbox item is contained.</returns>
		internal static IToolBoxItem ToolBoxItemFromDataObject(IDataObject dataObject)
		{
			// For each known item, asks the data object for data stored under that item's type and
			// compares the result by reference; the first match wins, searching common, FBD/LD,
			// ladder and then POU items. A null data object, or no match, gives null.
			if (dataObject != null)
			{
				foreach (IToolBoxItem item in s_commonToolBoxItems)
				{
					IToolBoxItem itemClone = (IToolBoxItem)dataObject.GetData(item.GetType());

					if (item == itemClone)
					{
						return item;
					}
				}

				//check fbd standard items
				foreach (IToolBoxItem item in s_fbd_ld_ToolBoxItems)
				{
					IToolBoxItem itemClone = (IToolBoxItem)dataObject.GetData(item.GetType());

					if (item == itemClone)
					{
						return item;
					}
				}

				//check ld standard items
				foreach (IToolBoxItem item in s_ldToolBoxItems)
				{
					IToolBoxItem itemClone = (IToolBoxItem)dataObject.GetData(item.GetType());

					if (item == itemClone)
					{
						// Ladder variants that have an FBD counterpart are returned as that
						// counterpart; for example, a dragged LDTon gives Ton. Other ladder items,
						// such as contacts, coils, LDCtu or LDMove, are returned unchanged.
						if (item == NWLToolBoxItem.LDNetwork)
						{
							return NWLToolBoxItem.Network;
						}
						if (item == NWLToolBoxItem.LDTon)
						{
							return NWLToolBoxItem.Ton;
						}
						if (item == NWLToolBoxItem.LDTof)
						{
							return NWLToolBoxItem.Tof;
						}
						if (item == NWLToolBoxItem.LDJump)
						{
							return NWLToolBoxItem.Jump;
						}
						if (item == NWLToolBoxItem.LDReturn)
						{
							return NWLToolBoxItem.Return;
						}
						if (item == NWLToolBoxItem.LDBranch)
						{
							return NWLToolBoxItem.Branch;
						}
						return item;
					}
				}

				//check pou items
				foreach (IToolBoxItem item in s_pouToolBoxItems)
				{
					IToolBoxItem itemClone = (IToolBoxItem)dataObject.GetData(item.GetType());

					// POU items are compared with Equals, unlike the reference comparisons in the
					// loops above.
					if (item.Equals(itemClone))
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Collects the POUs, actions and methods that share an application ancestor with the
		/// object guidObj. The object itself and hidden objects are left out.
		/// </summary>
		public LList<IToolBoxItem> GetPousToolboxItems(int nProjectHandle, Guid guidObj)
		{
			LList<IToolBoxItem> pousToolboxItems = new LList<IToolBoxItem>();

			Guid[] objects = APEnvironment.ObjectMgr.GetAllObjects(nProjectHandle);

			//find project's application
			Guid appGuid = Guid.Empty;
			Guid parentGuid = guidObj;
			// Walks up the parent chain from guidObj until it finds an application object. If an
			// object on the way no longer exists, the result is an empty list. If no application
			// is found, appGuid stays Guid.Empty.
			while (parentGuid != Guid.Empty)
			{
				if (!APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, parentGuid))
				{
					return pousToolboxItems;
				}
				IMetaObjectStub stubParent = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, parentGuid);
				System.Diagnostics.Debug.Assert(stubParent != null);
				if (typeof(IApplicationObject).IsAssignableFrom(stubParent.ObjectType))
				{
					//yes, this is the application
					appGuid = parentGuid;
					break;
				}
				parentGuid = stubParent.ParentObjectGuid;
			}

			foreach (Guid guidPou in objects)
			{
				IMetaObjectStub stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidPou);

				if (stub != null && 
					(typeof(IPOUObject).IsAssignableFrom(stub.ObjectType) ||
					typeof(IActionObject).IsAssignableFrom(stub.ObjectType) ||
					typeof(IPOUMethodObject).IsAssignableFrom(stub.ObjectType)))
				{
					// The object being edited is never offered as an item of its own toolbox.
					if (stub.ObjectGuid != guidObj)
					{
						Guid appOfPOUGuid = Guid.Empty;
						parentGuid = stub.ObjectGuid;
						// The same upward walk as above, this time from the candidate, to find its
						// application.
						while (parentGuid != Guid.Empty)
						{
							IMetaObjectStub stubParent = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, parentGuid);
							System.Diagnostics.Debug.Assert(stubParent != null);
							if (typeof(IApplicationObject).IsAssignableFrom(stubParent.ObjectType))
							{
								//yes, this is the application
								appOfPOUGuid = parentGuid;
								break;
							}
							parentGuid = stubParent.ParentObjectGuid;
						}
						// Keeps only candidates under the same application; when neither has one,
						// both values are Guid.Empty and they still match.
						if (appGuid == appOfPOUGuid)
						{
							IPreCompileContext context;
							ISignature signature = Common.FindSignature(stub.ObjectGuid, out context, false);

							string prefix = string.Empty;
							string postfix = string.Empty;
							// Without a signature, both prefix and postfix stay empty, so the
							// label is just a space followed by the object name.
							if (signature != null)
							{
								// The postfix is a type label chosen from the POU kind. Actions
								// and methods whose parent is not the edited object also get a
								// qualified prefix; for example, action A under FB1 gets "FB1.A",
								// while an action directly under the edited object keeps just "A"
								// through the fallback below.
								switch (signature.POUType)
								{
									case Operator.Function:
										postfix = Strings.NWLFunction;
										break;
									case Operator.FunctionBlock:
										postfix = Strings.NWLFunctionBlock;
										break;
									case Operator.Program:
										postfix = Strings.NWLProgram;
										break;
									case Operator.Action:
										if (stub.ParentObjectGuid != guidObj)
										{
											prefix = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid).Name + "." + stub.Name;
										}
										postfix = Strings.NWLAction;
										break;
									case Operator.Method:
										if (stub.ParentObjectGuid != guidObj)
										{
											prefix = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid).Name + "." + stub.Name;
										}
										postfix = Strings.NWLMethod;
										break;
								}
							}

							IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, guidPou);
							System.Diagnostics.Debug.Assert(mo != null);

							// Hidden objects are skipped after the signature lookup, so they never
							// reach the icon step or the limit count.
							if (mo.Object is IHiddenObject || APEnvironment.HiddenObjectAdorners.Any(hoa => hoa.ShouldBeHidden(mo.Object)))
								continue;

							//Creating small image from POU
							IPOUImageProperty subs = mo.GetProperty(Common.GUID_POUIMAGEPROPERTY) as IPOUImageProperty;

							Icon ic;
							// A rendered POU image is turned into an icon through an unmanaged
							// handle. The Icon is cloned before DestroyIcon, so the returned copy
							// does not use the released handle.
							if (subs != null && subs.RenderedImage != null)
							{
								IntPtr hIcon = ((Bitmap)subs.RenderedImage).GetHicon();
								ic = (Icon)Icon.FromHandle(hIcon).Clone();
								DestroyIcon(hIcon);
							}
							else
							{
								// Without a rendered image, the frame's icon for the object is
								// used, and a default POU icon if that is null.
								ic = APEnvironment.Engine.Frame.GetIconForObject(stub, false);
								if (ic == null)
								{
									ic = Icons.NWLUserPOUSmall;
								}
							}
							if (string.IsNullOrEmpty(prefix))
							{
								prefix = stub.Name;
							}
							// The first argument joins the type label and the name, such as the
							// function label followed by " MyFunc".
							NWLToolBoxItem newPou = new NWLToolBoxItem(postfix + " " + prefix, prefix, ic, NWLToolBoxCategory.POUs);
							pousToolboxItems.Add(newPou);
							// The check runs after each add, so the 200th item triggers the clear.
							if (pousToolboxItems.Count >= MAX_TOOLBOX_POU_ENTRIES)
							{
								pousToolboxItems.Clear();
								break;
							}
						}
					}
				}
			}
			return pousToolboxItems;
		}

		/// <summary>
		/// Compares the dropped object by reference against the shared item instances, and at most
		/// one branch runs. The result is ExecuteCommand's return value, or false when nothing
		/// matches.
		/// </summary>
		public bool MaybeExecuteStandardSpecificCommand(NWLEditor editor, object droppedObject, string stDropPos)
		{
			bool bResult = false;
			
			//standard tool box items
			if (droppedObject == NWLToolBoxItem.EmptyBox)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTEMPTYBOX, new string[] {"???", "???", "2", stDropPos});
			}
			else if (droppedObject == NWLToolBoxItem.EmptyBoxEnEno)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTEMPTYENENOBOX, new string[] {"???", "???", "2", "eneno", stDropPos});
			}
			else if (droppedObject == NWLToolBoxItem.ConversionBox)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTCONVERSIONBOX, new string[] {"BOOL_TO_INT", "???", "1", stDropPos});
			}
			//ld standard box items
			else if (droppedObject == NWLToolBoxItem.Contact)
			{
				// Contact and ContactNegated send the same command and differ only in the first
				// argument; the two parallel contacts follow the same pattern.
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTCONTACT, new string[] {"0", "", stDropPos});
			}
			else if (droppedObject == NWLToolBoxItem.ContactNegated)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTCONTACT, new string[] {"1", "", stDropPos});
			}
			else if (droppedObject == NWLToolBoxItem.ContactParallel)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTCONTACTPARALLEL, new string[] {"0", "", stDropPos});
			}
			else if (droppedObject == NWLToolBoxItem.ContactParallelNegated)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTCONTACTPARALLEL, new string[] {"1", "", stDropPos});
			}
			else if (droppedObject == NWLToolBoxItem.Branch || droppedObject == NWLToolBoxItem.LDBranch)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTBRANCH, new string[] {stDropPos});
			}
			//pou dragged tool box items
			else if (droppedObject is NWLToolBoxItem && (droppedObject as NWLToolBoxItem).Category == NWLToolBoxCategory.POUs)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTBOX, new string[] {(droppedObject as NWLToolBoxItem).Name, "???", "-1", "eneno", stDropPos});
			}
			//ld standard box items
			else if (droppedObject == NWLToolBoxItem.LDBranchPoint)
			{
				// Unlike the other branches, this one does not pass the drop position; it passes
				// Pos.Down as text.
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDSETPARALLELBRANCHPOINT, new string[] {Pos.Down.ToString()});
			}
			else if (droppedObject == NWLToolBoxItem.Execute)
			{
				bResult |= editor.ExecuteCommand(Common.GUID_COMMANDINSERTEXECUTEBOX,
					new string[] {Common.EXECUTEBOX_TYPE, "???", "-3", "eneno", stDropPos, ""});
			}
			
			// False when the dropped object matched none of the branches.
			return bResult;
		}

		#endregion
	}
}
