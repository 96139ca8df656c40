using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.NWLObject;

using SH = PELTELOR.ElreVia.Utilities.StringHelperMethods;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// ChangeTextAction encapsulates do, undo and redo methods for changing the text of 
    /// network, operand, IL statement or box type.
    /// </summary>
    internal class ChangeTextAction : AbstractAction
	{
        /// <summary>
        /// Id of the item
        /// </summary>		
        private Int64 _idItem;

        /// <summary>		
        /// Type of the text
        /// </summary>		
		private NWLTextType _nwltt;

        /// <summary>		
        /// The text
        /// </summary>		
        private string _stText;

        /// <summary>		
        /// The old text
        /// </summary>		
        private string _stOldText;

		/// <summary>
		/// Constructor<br/>
		/// Advantage: the network containing the changed element has to be written<br/>
		///            because the editor markers have to change too.<br/>
		///            new element positions!<br/>
		///            In addition the network header (label or network comment) has to be redrawn
		/// </summary>
		public ChangeTextAction(NWLEditor editor, int iIndexNW, Int64 idItem, NWLTextType nwltt, string stText) : base(editor, iIndexNW)
        {
			this._idItem = idItem;
			this._nwltt = nwltt;
			this._stText = stText;

			// The old text is captured at construction, before the change is applied. If the item
			// is not found it stays null, and undo would then write null back.
			INWLImplementationObject iimplobj = GetImplObj(false);
            INWLItem inwlitem = GetItem(iimplobj);
            if (inwlitem != null)
            {
                _stOldText = GetItemText(inwlitem);
            }
        }

		/// <summary>
		/// Gets an implementation object
		/// </summary>
		/// <param name="bWriteAccess"></param>
		/// <returns></returns>
		private INWLImplementationObject GetImplObj(bool bWriteAccess)
		{
			if (bWriteAccess)
			{
				return GetModifiableImplObj();
			}
			else
			{
				return Editor.GetImplementationObject(false);
			}
		}

		/// <summary>
		/// Gets the item in the network with the given ID 
		/// </summary>
		/// <param name="implObj"></param>
		/// <returns>A INWLItem interface</returns>
		private INWLItem GetItem(INWLImplementationObject implObj)
		{
			if (implObj == null)
			{
				return null;
			}

			// GetNetwork is dereferenced without a check, so IndexNW must address an existing
			// network.
			return implObj.GetNetwork(IndexNW).GetItemById(_idItem);
		}

		/// <summary>
		/// Sets the text of an item in the network with the given ID 
		/// </summary>
		/// <param name="inwlitem"></param>
		/// <param name="stText"></param>
		private void SetItemText(INWLItem inwlitem, String stText)
		{
			switch (_nwltt)
			{
				case NWLTextType.Operand:
					{
						IOperand iop = inwlitem as IOperand;
						if (iop != null)
						{
							iop.OperandExpr = stText;
							// An empty or null expression marks the operand's pin as empty when
							// its parent is a box. This keeps the graphic in step with the text.
							Editor.Adapter.SetOperandEmptyPinIfParentIsBox(iop, String.IsNullOrEmpty(stText), GetImplObj(false).GetNetwork(IndexNW));
						}
						break;
					}
				case NWLTextType.OperandComment:
					{
						IOperand iop = inwlitem as IOperand;
						if (iop != null)
						{
							iop.Comment = stText;
						}
						break;
					}
				case NWLTextType.Label:
					{
						INetwork inw = inwlitem as INetwork;
						if (inw != null)
						{
							inw.Label = stText;
						}
						break;
					}
				case NWLTextType.Title:
					{
						INetwork inw = inwlitem as INetwork;
						if (inw != null)
						{
							inw.Title = stText;
						}
						break;
					}
				case NWLTextType.NetworkComment:
					{
						INetwork inw = inwlitem as INetwork;
						if (inw != null)
						{
							inw.Comment = stText;
						}
						break;
					}
				case NWLTextType.BoxType:
					{
						IBoxTreeBox ibtb = inwlitem as IBoxTreeBox;
						if (ibtb != null)
						{
							ibtb.BoxType = stText;
						}
						break;
					}
				case NWLTextType.ILOperator:
					{
						IILStatement ils = inwlitem as IILStatement;
						if (ils != null)
						{
							ils.Operator = stText;
						}
						break;
					}
				case NWLTextType.ILPreFix:
					{
						IILStatement ils = inwlitem as IILStatement;
						if (ils != null)
						{
							ils.PreFix = stText;
						}
						break;
					}
				case NWLTextType.ILPostFix:
					{
						IILStatement ils = inwlitem as IILStatement;
						if (ils != null)
						{
							ils.PostFix = stText;
						}
						break;
					}
			}
		}

		/// <summary>
		/// Gets the text of an item
		/// </summary>
		/// <param name="inwlitem"></param>
		/// <returns></returns>
		private string GetItemText(INWLItem inwlitem)
		{
			switch (_nwltt)
			{
				case NWLTextType.Operand:
					{
						IOperand iop = inwlitem as IOperand;
						if (iop != null)
						{
							return iop.OperandExpr;
						}
						break;
					}
				case NWLTextType.OperandComment:
					{
						IOperand iop = inwlitem as IOperand;
						if (iop != null)
						{
							return iop.Comment;
						}
						break;
					}
				case NWLTextType.Label:
					{
						INetwork inw = inwlitem as INetwork;
						if (inw != null)
						{
							return inw.Label;
						}
						break;
					}
				case NWLTextType.Title:
					{
						INetwork inw = inwlitem as INetwork;
						if (inw != null)
						{
							return inw.Title;
						}
						break;
					}
				case NWLTextType.NetworkComment:
					{
						INetwork inw = inwlitem as INetwork;
						if (inw != null)
						{
							return inw.Comment;
						}
						break;
					}
				case NWLTextType.BoxType:
					{
						IBoxTreeBox ibtb = inwlitem as IBoxTreeBox;
						if (ibtb != null)
						{
							return ibtb.BoxType;
						}
						break;
					}
				case NWLTextType.ILOperator:
					{
						IILStatement ils = inwlitem as IILStatement;
						if (ils != null)
						{
							return ils.Operator;
						}
						break;
					}
				case NWLTextType.ILPreFix:
					{
						IILStatement ils = inwlitem as IILStatement;
						if (ils != null)
						{
							return ils.PreFix;
						}
						break;
					}
				case NWLTextType.ILPostFix:
					{
						IILStatement ils = inwlitem as IILStatement;
						if (ils != null)
						{
							return ils.PostFix;
						}
						break;
					}
			}

			// An empty string is returned when the item does not match the text type, so a
			// mismatch reads as empty text.
			return "";
		}

        /// <summary>
        /// Gives a description of the action
        /// </summary>
        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Undoes the action
        /// </summary>
        /// <returns>The object which was changed</returns>
        public override object Undo()
        {
            INWLImplementationObject iimplobj = GetImplObj(true);
            INWLItem inwlitem = GetItem(iimplobj);

            if (inwlitem != null)
            {
                //Save actual element
                Adapter.SaveObjectCopy(iimplobj);

                // If the presentation is inconsistent, nothing is changed and the stored validity
                // flags are not restored.
                if (!Adapter.PresentationConsistencyCheck(iimplobj))
                {
                    //return if it didn't work
                    return null;
                }

                //change the text back
                this.SetItemText(inwlitem, this._stOldText);

                // The network is fetched again after the write access, because
                // GetModifiableImplObj may have produced a new object.
                INetwork inw = Editor.GetImplementationObject(false).GetNetwork(IndexNW);
                INetworkWithIL inwil = (inw as INetworkWithIL);

                //Update the IL or FBD presentation
                if (inwil != null &&
                    inwil.ILActive && 
                    _nwltt != NWLTextType.NetworkComment
                    //Label and ILOperator are handled in ILHeader
                    //upate doesn't work with special listview mechanism for IL Operator
                    && _nwltt != NWLTextType.Label
                    && _nwltt != NWLTextType.ILOperator
                    && _nwltt != NWLTextType.Title)
                {
                    Editor.UpdateElementContent(IndexNW, _idItem);
                }
                else
                {
                    Editor.UpdateEditorContent(IndexNW, inw.Id, NetworkOperation.Modified);
                }
                
                //Restore language validity
                INetworkWithIL implILValid = (iimplobj.GetNetwork(IndexNW) as INetworkWithIL);
                if(implILValid != null) 
                {
                    implILValid.ILValid = ILValid;
                    implILValid.FBDValid = FBDValid;
                }
            }
            return null;
        }

        /// <summary>
        /// Redoes the action
        /// </summary>
        /// <returns>The object which was changed</returns>
        public override object Redo()
        {
            INWLImplementationObject iimplobj = GetImplObj(true);
            INWLItem inwlitem = GetItem(iimplobj);

            if (inwlitem != null)
            {
                //Save actual element
                Adapter.SaveObjectCopy(iimplobj);

                if (!Adapter.PresentationConsistencyCheck(iimplobj))
                {
                    //return if it didn't work
                    return null;
                }

                this.SetItemText(inwlitem, this._stText);

                INetwork inw = Editor.GetImplementationObject(false).GetNetwork(IndexNW);
                INetworkWithIL inwil = (inw as INetworkWithIL);
                // A content change makes the inactive language's output stale. For example, while
                // IL is active the FBD output is invalidated.
                this.InvalidateLanguage(inwil);

                //Update the presentation (IL, FBD or other language)
                if (inwil != null &&
                    inwil.ILActive && 
                    _nwltt != NWLTextType.NetworkComment
                    //Label and ILOperator are handled in ILHeader
                    //upate doesn't work with special listview mechanism for IL Operator
                    && _nwltt != NWLTextType.Label
                    && _nwltt != NWLTextType.ILOperator
                    && _nwltt != NWLTextType.Title)
                {
                    Editor.UpdateElementContent(IndexNW, _idItem);
                }
                else
                {
                    Editor.UpdateEditorContent(IndexNW, inw.Id, NetworkOperation.Modified);
                }
            }
            return null;
        }

        /// <summary>
        /// Invalidates the language output
        /// </summary>
        /// <param name="inwil">The network with IL</param>
        public override void InvalidateLanguage(INetworkWithIL inwil)
        {
            // Label, title and network comment do not affect generated code, so they never
            // invalidate either language.
            if (inwil != null && _nwltt != NWLTextType.Label && _nwltt != NWLTextType.NetworkComment && _nwltt != NWLTextType.Title)
            {
                if (inwil.ILActive)
                {
                    Adapter.InvalidateFBD(inwil);
                }
                else
                {
                    Adapter.InvalidateIL(inwil);
                }

            }
        }
	}
}
