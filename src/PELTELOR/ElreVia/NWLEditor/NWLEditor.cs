/*
 * A WinForms user control that edits networks by wrapping a graphics control (_gfxEdControl),
 * whose top-level cells are network cells with element cells below them. It turns the current
 * multi-selection into argument arrays for update commands, and it rebuilds a selection from such
 * arguments. It selects and scrolls to the cell for an encoded position, optionally starting a
 * text edit. It switches the display mode between LD, FBD and IL, converting networks as it does
 * so. It moves archived objects through the clipboard, orders positions by network number and
 * mirrors bookmark events onto network cells. The members share the State flags: Select defers
 * itself while State.Update is set, and RestoreSelection applies the pending update before
 * selecting anything.
 */
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Managers;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.NWLEditor
{
    public partial class NWLEditor : UserControl, IHasToolBoxItems2, IHasToolBoxItems, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, IEditor, INWLEditorView, IEditorView, IView, IHasOnlineMode3, IHasOnlineMode2, IHasOnlineMode, ILocalizableEditor, ISupportOnlineInstancePreselection
    {
        #region Public Interface

        /// <summary>
        /// Builds one string array for each selected NWLBoxCell whose CanUpdate is true;
        /// unselectable text cells and all other cells produce nothing. Each array is the caller's
        /// arguments followed by four strings: the structure id, "id,pos" for the cell, the tags of
        /// every selected cell in the Cells collection, and "tag,pos " for the selected cell
        /// itself. For example, three arguments give arrays of seven entries.
        /// </summary>
        internal IEnumerable<string[]> GetUpdateParamsMultiSelectionAsArgument(LList<string> arguments, bool bReplaceCell = false)
        {
            // These three are declared outside the loop and reset for each cell, so a cell whose
            // branches set none of them keeps the defaults.
            long structureID = -1;
            long id = -1;
            Pos pos = Pos.None;
            LList<string[]> results = new LList<string[]>();

            foreach (GfxCell cell in _gfxEdControl.SelectedCells)
            {
                if (cell is NWLUnselectableTextCell)
                {
                    continue;
                }

                var updatebleBoxCell = cell as NWLBoxCell;
                if (updatebleBoxCell == null)
                {
                    continue;
                }
                if (!updatebleBoxCell.CanUpdate)
                {
                    continue;
                }

                // A fresh copy for each cell, so the values appended for one cell never leak into
                // the next cell's array.
                var newArguments = new LList<string>(arguments);
                structureID = -1;
                id = -1;
                pos = Pos.None;
                var currentCell = cell;
                if (currentCell != null)
                {
                    if (currentCell is NWLNavigationConnectorCell)
                    {
                        // A navigation connector carries its own position. With bReplaceCell set,
                        // the structure and id are read from its MainCell, while the connector's
                        // position is kept.
                        pos = (currentCell as NWLNavigationConnectorCell).Position;
                        if (bReplaceCell)
                        {
                            currentCell = (currentCell as NWLNavigationConnectorCell).MainCell;
                        }
                    }
                    else if (currentCell is NWLBoxConnectorCell && !(currentCell as NWLBoxConnectorCell).Input)
                    {
                        // A box connector that is not an input is reported at Pos.Right.
                        pos = Pos.Right;
                    }
                    else if (newArguments.Count == 5 || newArguments.Count == 6)
                    {
                        // For any other cell, a caller that passed five or six arguments with this
                        // literal token in the fourth slot supplies the position as text in the
                        // fifth slot.
                        if (newArguments[3] == "eneno")
                        {
                            pos = Common.ToPosition(newArguments[4]);
                        }
                    }

                    // The top-level parent's Tag is read as a long structure id.
                    structureID = (long)currentCell.TopLevelParent.Tag;

                    if (currentCell.Tag is long)
                    {
                        id = (long)currentCell.Tag;
                    }
                    else if (currentCell.Tag is string)
                    {
                        // A string tag has a one-character prefix before the number, so only the
                        // rest is parsed; for example, a tag of one letter followed by 42 gives
                        // 42. long.Parse throws if the rest is not numeric.
                        id = long.Parse((currentCell.Tag as string).Substring(1, (currentCell.Tag as string).Length - 1));
                    }

                    // If neither tag form gave an id, or the tag itself held -1, the id comes from
                    // the cell's GetItemId.
                    if (id == -1)
                    {
                        var currentNWLCell = currentCell as AbstractNWLCell;
                        if (currentNWLCell != null)
                        {
                            id = currentNWLCell.GetItemId;
                        }
                    }
                }

                newArguments.Add(structureID.ToString());
                // Written as "id,pos" using the enum name; for example, id 17 at Pos.Right gives
                // "17,Right".
                newArguments.Add(id + "," + pos);

                var selected = new System.Text.StringBuilder();
                // Walks the Cells collection rather than SelectedCells, and casts each selected
                // cell's Tag to long. The ids are joined with trailing spaces, as in "3 5 ".
                foreach (var c in _gfxEdControl.Cells)
                {
                    if (c.Selected)
                    {
                        selected.Append(((long)c.Tag).ToString());
                        selected.Append(" ");
                    }
                }
                newArguments.Add(selected.ToString());

                var focused = new System.Text.StringBuilder();
                // Uses the original cell, not a replaced MainCell, so the position is worked out
                // again from the cell itself. If the Tag is null, this part is an empty string.
                if (cell.Tag != null)
                {
                    Pos posFocused = Pos.None;
                    if (cell is NWLNavigationConnectorCell)
                    {
                        posFocused = (cell as NWLNavigationConnectorCell).Position;
                    }
                    else if (cell is NWLBoxConnectorCell && !(cell as NWLBoxConnectorCell).Input)
                    {
                        posFocused = Pos.Right;
                    }

                    if (cell.Tag is long)
                    {
                        focused.Append(((long)cell.Tag).ToString() + "," + posFocused.ToString() + " ");
                    }
                    else if (cell.Tag is string)
                    {
                        focused.Append((cell.Tag as string).Substring(1, (cell.Tag as string).Length - 1) + "," + posFocused.ToString() + " ");
                    }
                }
                newArguments.Add(focused.ToString());

                results.Add(newArguments.ToArray());
            }

            // Returns an empty list when no selected cell qualifies.
            return results;
        }

        /// <summary>
        /// Returns true only when at least two cells are selected and at least one of them is an
        /// NWLBoxCell with CanUpdate. A single selection gives false even if that cell is
        /// updatable.
        /// </summary>
        internal bool SelectionContainsUpdateableObject()
        {
            if (_gfxEdControl.SelectedCells.Count < 2)
            {
                return false;
            }

            foreach (GfxCell cell in _gfxEdControl.SelectedCells)
            {
                var cellUp = cell as NWLBoxCell;
                if (cellUp == null)
                {
                    continue;
                }

                if (cellUp.CanUpdate)
                {
                    return true;
                }
            }
            return false;
        }

        private GfxCell FindCell(long nIdToFind, GfxCell cell)
        {
            return this.Adapter.FindCell(nIdToFind, cell);
        }

        /// <summary>
        /// Searches each NWLNetworkCell in order and returns the first match, with the out
        /// parameter set to that network. On a miss, the out value is just the last cell examined
        /// cast to NWLNetworkCell, so it only means something when a cell is returned.
        /// </summary>
        private GfxCell FindCell(long nPosition, out NWLNetworkCell containingNetworkCell)
        {
            containingNetworkCell = null;
            GfxCellCollection ccNetworks = _gfxEdControl.Cells;
            for (int i = 0; i < ccNetworks.Count; i++)
            {
                containingNetworkCell = ccNetworks[i] as NWLNetworkCell;
                if (containingNetworkCell != null)
                {
                    GfxCell gfxCell = FindCell(nPosition, containingNetworkCell);
                    if (gfxCell != null)
                    {
                        return gfxCell;
                    }
                }
            }
            return null;
        }

        private void RestoreSelection(string[] arguments)
        {
            RestoreSelection(0, arguments);
        }

        /// <summary>
        /// ArgumentsInfo decodes the arguments starting at iStart. Every listed network is
        /// selected. Only inside the focused network are the focused element and the selected
        /// elements looked up by id, so element selections in other networks are not restored.
        /// </summary>
        private void RestoreSelection(int iStart, string[] arguments)
        {
            ArgumentsInfo argInfo = new ArgumentsInfo(iStart, arguments);
            long nFocusedNetworkId = argInfo.FocusedNetwork;
            long nFocusedNetworkIdPosition = argInfo.IdPositionFocusedElement.Id;
            long[] networks = argInfo.SelectedNetworks;
            long[] selections = new long[argInfo.IdPositionsSelectedElements.Length];
            for (int i = 0; i < selections.Length; i++)
            {
                selections[i] = argInfo.IdPositionsSelectedElements[i].Id;
            }

            // Applies a pending update first, so the cells searched below match the current
            // content. Clearing SelectionChangedWhileUpdating drops any Select call that was
            // deferred during the update.
            if (State.Update)
            {
                UpdateEditorContent(-1, -1, NetworkOperation.NOP_Normal);
                State.Update = false;
                State.SelectionChangedWhileUpdating = false;
            }

            _gfxEdControl.DeselectAll();
            _gfxEdControl.FocusedCell = null;
            var ccNetworks = _gfxEdControl.Cells;
            GfxCell foundFocusedNetworkElement = null;
            GfxCell foundFocusedNetwork = null;
            for (int i = 0; i < ccNetworks.Count; i++)
            {
                var networkCell = ccNetworks[i] as NWLNetworkCell;
                if (networkCell != null)
                {
                    long networkID = (long)networkCell.Tag;

                    for (int j = 0; j < networks.Length; j++)
                    {
                        if (networks[j] == networkID)
                        {
                            networkCell.Selected = true;
                        }
                    }

                    if (networkID == nFocusedNetworkId)
                    {
                        // Only the first network that matches the focused network id supplies the
                        // focused element.
                        if (foundFocusedNetworkElement == null)
                        {
                            foundFocusedNetworkElement = FindCell(nFocusedNetworkIdPosition, networkCell);
                            if (foundFocusedNetworkElement != null)
                            {
                                foundFocusedNetwork = networkCell;
                            }
                        }
                        for (int j = 0; j < selections.Length; j++)
                        {
                            GfxCell cell = FindCell(selections[j], networkCell);
                            if (cell != null)
                            {
                                cell.Selected = true;
                            }
                        }
                    }
                }
            }

            // Scrolls in two steps, as Select does: first the network's left 50-pixel strip is
            // brought into view and repainted, then the element itself.
            if (foundFocusedNetworkElement != null && foundFocusedNetwork != null)
            {
                _gfxEdControl.FocusedCell = foundFocusedNetworkElement;
                this.Focus();
                Rectangle r = foundFocusedNetwork.AbsoluteBounds;
                r.Width = 50;
                _gfxEdControl.EnsureVisible(r);
                _gfxEdControl.Update();

                r = foundFocusedNetworkElement.AbsoluteBounds;
                _gfxEdControl.EnsureVisible(r);
            }
        }

        public void Select(long nPosition, int nLength)
        {
            Select(nPosition, nLength, false);
        }

        /// <summary>
        /// While an update is pending, the request is only stored in _nPositionDeferred and
        /// _nLengthDeferred and flagged, to be applied later. nPosition packs an element position
        /// together with a short text offset, which SplitPosition separates.
        /// </summary>
        internal void Select(long nPosition, int nLength, bool bAlwaysBeginEdit = false)
        {
            if (State.Update)
            {
                State.SelectionChangedWhileUpdating = true;
                _nPositionDeferred = nPosition;
                _nLengthDeferred = nLength;
                return;
            }

            long p;
            short pos;
            PositionHelper.SplitPosition(nPosition, out p, out pos);

            long structureID, idPrgElem;
            NWLElementPosition.Split(p, out structureID, out idPrgElem);
            // When the item id equals this fixed value, the structure id itself is the cell that
            // gets looked up.
            if (idPrgElem == 246290604621824L)
            {
                p = structureID;
            }

            _gfxEdControl.DeselectAll();
            _gfxEdControl.FocusedCell = null;
            GfxCell cellFound;
            NWLNetworkCell enclosingNetworkCell;

            // Everything was deselected first, so a miss leaves nothing selected and nothing
            // focused.
            cellFound = FindCell(p, out enclosingNetworkCell);
            if (cellFound == null)
            {
                return;
            }
            cellFound.Selected = true;
            _gfxEdControl.FocusedCell = cellFound;
            this.Focus();

            // make sure that the found cell is visible, this is done as follows:
            // 0) if the cell is visible up to the margin of a certain amount,
            //    we don't do anything.
            // 1) .. otherwise we get the surrounding network, scroll to it,
            // 2) .. and then make sure that the found cell is visible.
            // this procedure doesn't work if the cell is so big that it
            // takes up more space than the surrounding network; but this case
            // is hopefully so rare that we can live with that

            // 0)
            Rectangle r, gfxEdControlClientRect;
            r = _gfxEdControl.RectangleToControl(cellFound.AbsoluteBounds);
            gfxEdControlClientRect = _gfxEdControl.ClientRectangle;
            // The cell's bounds clipped to the client area differ from its full bounds when any
            // part of the cell lies outside the view.
            gfxEdControlClientRect.Intersect(r);

            if (gfxEdControlClientRect != r) // at least one pixel of the cell is not visible
            {
                // 1)
                r = enclosingNetworkCell.AbsoluteBounds;
                r.Width = 50;
                _gfxEdControl.EnsureVisible(r);
                _gfxEdControl.Update();

                // 2)
                r = cellFound.AbsoluteBounds;
                _gfxEdControl.EnsureVisible(r);
                _gfxEdControl.Update();
            }

            // basic functionality is done at this point, but perhaps additionally
            // begin a multiline edit and select parts of the text
            if (nLength < 0)
            {
                return;
            }

            // ST =>	select in text
            var stEditCell = cellFound as NWLSTSnippetCell;
            if (stEditCell != null)
            {
                // For an ST snippet, the edit is started first and the range is then selected by
                // the Adapter using the full packed position.
                stEditCell.BeginEdit();
                this.Adapter.SelectInSTSnippets(nPosition, nLength);
                return;
            }

            // IL =>	select in text
            var editCell = cellFound as NWLTextCell;
            if (editCell != null)
            {
                // Worked example: text length 10, offset 8 and length 5 give 13 > 10, so the cell
                // is only focused. A range covering the whole text is also only focused unless
                // bAlwaysBeginEdit is set; otherwise editing starts with the range selected.
                int nLen = editCell.TextLength;
                if (pos + nLength > nLen)
                {
                    editCell.Focus();
                    return;
                }
                if (nLen == nLength && !bAlwaysBeginEdit)
                {
                    editCell.Focus();
                    return;
                }
                editCell.BeginEdit(pos, nLength);
            }
        }

        #region IWin32Window Members

        public Control[] Panes
        {
            get
            {
                return new Control[] { _gfxEdControl };
            }
        }

        public Control Control
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region IPouExecutable Members
        public Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        public string Caption
        {
            get
            {
                // Returns an empty caption when no object can be read; Description reuses this
                // value.
                IMetaObject obj = GetObjectToRead();
                if (obj == null)
                {
                    return string.Empty;
                }
                return obj.Name;
            }
        }

        public string Description
        {
            get
            {
                return this.Caption;
            }
        }

        public DockingPosition DefaultDockingPosition
        {
            get
            {
                return DockingPosition.Document;
            }
        }
        #endregion
        #endregion

        #region NWLEditor Public data
        internal GfxCell FocusedCell
        {
            get
            {
                return _gfxEdControl.FocusedCell;
            }
        }

        #endregion

        #region NWLEditor Public Methods
        /// <summary>
        /// Both arguments must be non-null. An IFlags2 destination copies itself; any other
        /// destination gets its six flags assigned one by one.
        /// </summary>
        internal void CopyFlags(IFlags destination, IFlags source)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            IFlags2 destination2 = destination as IFlags2;

            if (destination2 != null)
            {
                destination2.CopyFrom(source);
            }
            else
            {
                destination.Negation = source.Negation;
                destination.Rtrig = source.Rtrig;
                destination.Ftrig = source.Ftrig;
                destination.Set = source.Set;
                destination.Jump = source.Jump;
                destination.Return = source.Return;
            }
        }

        #endregion

        #region INWLEditorView
        public NWLDisplayMode View
        {
            get
            {
                // Reads DefaultViewMode from the implementation object on every get and caches the
                // result in _dmView. Any value other than "Ld" or "Il" maps to FBD.
                INWLImplementationObject imp = GetImplementationObject(false);
                if (imp.DefaultViewMode == "Ld")
                {
                    _dmView = NWLDisplayMode.LD;
                }
                else if (imp.DefaultViewMode == "Il")
                {
                    _dmView = NWLDisplayMode.IL;
                }
                else
                {
                    _dmView = NWLDisplayMode.FBD;
                }

                return _dmView;
            }
            set
            {
                // In a safety editor the setter does nothing at all.
                if (Ad.IsSafetyEditor)
                {
                    // IL networks aren't allowed in safety POUs
                    // FBD and LD networks will be handled in "ViewInLD"
                    return;
                }

                // Setting the current mode again does nothing.
                if (_dmView != value)
                {
                    NWLDisplayMode oldView = _dmView;
                    INWLImplementationObject imp = GetImplementationObject(true);
                    // Stored as "Ld", "Il" or "Fbd", the strings the getter recognises.
                    _dmView = value;

                    if (imp != null)
                    {
                        switch (_dmView)
                        {
                            case NWLDisplayMode.LD:
                                imp.DefaultViewMode = "Ld";
                                break;
                            case NWLDisplayMode.IL:
                                imp.DefaultViewMode = "Il";
                                break;
                            default: // default is FBD
                                imp.DefaultViewMode = "Fbd";
                                break;
                        }
                    }

                    string stNetworks = null;
                    // When leaving IL, each network that supports IL is activated as FBD. A
                    // network that is still IL-active afterwards failed to convert and its 1-based
                    // number is collected; for example, failures in networks 2 and 5 give "2, 5".
                    // Networks that converted are written back with ReplaceNetwork.
                    if (oldView == NWLDisplayMode.IL && value != NWLDisplayMode.IL)
                    {
                        if (imp != null)
                        {
                            INetwork[] networks = imp.NetworkList;
                            for (int i = 0; i < networks.Length; i++)
                            {
                                INetworkWithIL netinstrlist = networks[i] as INetworkWithIL;
                                if (netinstrlist != null)
                                {
                                    netinstrlist.ActivateFBD(ObjectGuid);
                                    if (netinstrlist.ILActive)
                                    {
                                        if (stNetworks == null)
                                        {
                                            stNetworks = (i + 1).ToString();
                                        }
                                        else
                                        {
                                            stNetworks += ", " + (i + 1).ToString();
                                        }
                                    }
                                    else
                                    {
                                        imp.ReplaceNetwork(i, networks[i]);
                                    }
                                }
                            }
                            if (stNetworks != null)
                            {
                                IMessageService Msg = APEnvironment.Engine.MessageService;
                                Msg.Information(Strings.NWLErrCouldNotConvertFromIL + "\n" + stNetworks);
                            }
                            // State.Update is set here and in the LD/FBD switch branch, but not
                            // when switching into IL.
                            State.Update = true;
                        }
                    }
                    else if (oldView != NWLDisplayMode.IL && value == NWLDisplayMode.IL)
                    {
                        if (imp != null)
                        {
                            INetwork[] networks = imp.NetworkList;

                            for (int i = 0; i < networks.Length; i++)
                            {
                                INetworkWithIL netinstrlist = networks[i] as INetworkWithIL;
                                if (netinstrlist != null)
                                {
                                    netinstrlist.ActivateIL(ObjectGuid);
                                    if (!netinstrlist.ILActive)
                                    {
                                        if (stNetworks == null)
                                        {
                                            stNetworks = (i + 1).ToString();
                                        }
                                        else
                                        {
                                            stNetworks += ", " + (i + 1).ToString();
                                        }
                                    }
                                    else
                                    {
                                        imp.ReplaceNetwork(i, networks[i]);
                                    }
                                }
                            }
                            if (stNetworks != null)
                            {
                                IMessageService Msg = APEnvironment.Engine.MessageService;
                                Msg.Information(Strings.NWLErrCouldNotConvertToIL + "\n" + stNetworks);
                            }
                        }
                    }
                    else
                    {
                        State.Update = true;
                    }

                    // Resets the visible network range and flags viewport, view mode and toolbox
                    // changes. These are then processed at once by calling the tick handler
                    // directly.
                    _nVisibleNetworkFirst = -1;
                    _nVisibleNetworkLast = -1;
                    State.ViewportChanged = true;
                    State.ViewModeChanged = true;
                    State.UpdateToolBox = true;
                    OnUpdateTick(null, null);
                }
            }
        }
        #endregion

        public IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
        {
            INWLImplementationObject imp = GetImplementationObject(false);
            // A PrintFitMethod of 1 selects the scaling painter; any other value selects the
            // poster painter.
            switch (Options.Singleton.PrintFitMethod)
            {
                default:
                    return new NWLPosterPrintPainter(imp, this);
                case 1:
                    return new NWLScalingPrintPainter(imp, this);
            }
        }

        #region Clipboard
        /// <summary>
        /// Archives the object with the binary writer using Unicode encoding into memory. The bytes
        /// go on the clipboard under stFormat, and passing true keeps them there after the
        /// application exits.
        /// </summary>
        private void PutObjectToClipboard(object obj, string stFormat)
        {
            IArchiveWriter aw = APEnvironment.CreateBinaryArchiveWriter();
            Debug.Assert(aw != null);

            ChunkedMemoryStream ms = new ChunkedMemoryStream();
            aw.Initialize(ms, System.Text.Encoding.Unicode);
            IArchivable ar = obj as IArchivable;
            Debug.Assert(ar != null);
            aw.Save(ar);
            ms.Close();
            byte[] data = ms.ToArray();
            Clipboard.SetDataObject(new DataObject(stFormat, data), true);
        }

        private object GetObjectFromClipboard(string stFormat)
        {
            // Returns null when the clipboard holds no byte array under this format; otherwise the
            // bytes are read back through the binary archive reader.
            byte[] data = Clipboard.GetData(stFormat) as byte[];
            if (data == null)
            {
                return null;
            }

            ChunkedMemoryStream ms = new ChunkedMemoryStream(data, 0, data.Length);
            IArchiveReader aw = APEnvironment.CreateBinaryArchiveReader();
            Debug.Assert(aw != null);

            aw.Initialize(ms);
            return aw.Load();
        }
        #endregion

        #region ToolBox support
        public DockingPosition PossibleDockingPositions
        {
            get
            {
                return DockingPosition.All;
            }
        }
        #endregion
        #region Viewport Position <-> Absolute Position Mapping ([GREENLIGHT])

        /// <summary>
        /// Returns the 1-based index of the network whose Id matches the element's item id, shifted
        /// left by 16, plus the text offset. For example, the third network at offset 4 gives (3
        /// &lt;&lt; 16) + 4 = 196612. If no network matches, the index is -1; without an
        /// implementation object the input is returned unchanged.
        /// </summary>
        private long GetPositionSequenceCount(long nPosition)
        {
            INWLImplementationObject impl = GetImplementationObject(false);
            if (impl != null)
            {
                int iCount = 0;
                int iNoOfNetwork = -1;
                long lPos;
                short sNModulo;
                PositionHelper.SplitPosition(nPosition, out lPos, out sNModulo);
                lPos = NWLElementPosition.GetItemId(lPos);
                foreach (INetwork network in impl.NetworkList)
                {
                    iCount++;
                    if (network.Id == lPos)
                    {
                        iNoOfNetwork = iCount;
                        break;
                    }
                }

                return ((long)iNoOfNetwork << 16) + sNModulo;
            }
            return nPosition;
        }

        /// <summary>
        /// Parses the number after "Network " in each position text, up to the next space or the
        /// end. When both numbers parse and differ, they are compared numerically, so "Network 10"
        /// sorts after "Network 9". Otherwise the full texts are compared with the invariant
        /// culture.
        /// </summary>
        public int ComparePositions(long nPosition1, long nPosition2)
        {
            INWLImplementationObject imp = GetImplementationObject(false);
            string stPosition1 = imp.GetPositionText(nPosition1);
            string stPosition2 = imp.GetPositionText(nPosition2);

            int nLengthStringNetwork = "Network ".Length;

            const int invalidInt = -1;
            int n = invalidInt;
            int m = invalidInt;
            int Pos1 = invalidInt;
            int Pos2 = invalidInt;
            if (stPosition1 != null)
            {
                n = stPosition1.IndexOf("Network ");
            }
            if (stPosition2 != null)
            {
                m = stPosition2.IndexOf("Network ");
            }

            if (n != -1 && m != -1)
            {
                Pos1 = stPosition1.IndexOf(" ", n + nLengthStringNetwork);
                Pos2 = stPosition2.IndexOf(" ", m + nLengthStringNetwork);
                if (Pos1 == -1)
                {
                    Pos1 = stPosition1.Length;
                }
                if (Pos2 == -1)
                {
                    Pos2 = stPosition2.Length;
                }

                int idNetwork1;
                int idNetwork2;
                if (Pos1 <= stPosition1.Length && Pos2 <= stPosition2.Length && // paranoid about substring
                    int.TryParse(stPosition1.Substring(n + nLengthStringNetwork, Pos1 - n - nLengthStringNetwork), out idNetwork1) &&
                    int.TryParse(stPosition2.Substring(m + nLengthStringNetwork, Pos2 - m - nLengthStringNetwork), out idNetwork2) &&
                    idNetwork1 != idNetwork2)
                {
                    return idNetwork1 >= idNetwork2 ? 1 : -1;
                }
            }
            return string.Compare(stPosition1, stPosition2, StringComparison.InvariantCulture);
        }
        #endregion

        #region INetworkEditor implementation

        public bool IsOnline => _bShowOnlineView;

        #endregion

        /// <summary>
        /// Ignores bookmarks that belong to other objects. It finds the first cell whose long Tag,
        /// combined with offset 0, equals the bookmark position, sets its HasBookmark flag and
        /// stops.
        /// </summary>
        private void ChangeBookmark(BookmarkEventArgs e, bool bValue)
        {
            if (e.Bookmark.ObjectGuid != this.ObjectGuid)
            {
                return;
            }

            foreach (GfxCell cell in _gfxEdControl.Cells)
            {
                if (!(cell.Tag is long))
                {
                    continue;
                }

                if (PositionHelper.CombinePosition((long)cell.Tag, 0) != e.Bookmark.Position)
                {
                    continue;
                }

                (cell as NWLNetworkCell).HasBookmark = bValue;
                return;
            }
        }

        /// <summary>
        /// Set and clear events share ChangeBookmark and differ only in the flag value they pass.
        /// </summary>
        private void OnBookmarkSet(object sender, BookmarkEventArgs e)
        {
            this.ChangeBookmark(e, true);
        }

        private void OnBookmarkCleared(object sender, BookmarkEventArgs e)
        {
            this.ChangeBookmark(e, false);
        }
    }
}
