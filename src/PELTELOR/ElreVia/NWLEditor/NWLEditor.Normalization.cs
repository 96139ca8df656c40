using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.BasicNWLEditor;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Commands;
using PELTELOR.ElreVia.Compiler;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeclarationEditor;
using PELTELOR.ElreVia.Declarations;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Inputassistant;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.MethodEditor;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.NWLObject.NWLObjectManagement;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.TransitionEditor;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.UndoManager;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.PropertyObject;

namespace PELTELOR.ElreVia.NWLEditor
{
  /// <summary>
  /// This class implements the NWLEditor
  /// </summary>
  public partial class NWLEditor : System.Windows.Forms.UserControl, IHasToolBoxItems2, IHasBookmarks, IPrintableEx, IHasModifiableBreakpoints, INotifyOnVisibilityChanged, IHasAssociatedOnlineHelpTopic, IEditorBasedFindReplace, ISupportsMultiSelection, ISupportsUpdatePins, ILocalizableEditor
  {
    #region IHasModifiableBreakpoints Members
    /// <summary>
    /// Maps a breakpoint position to the position where the breakpoint is actually placed for the
    /// element at that position. The input is returned unchanged when there is no implementation
    /// object, when no network holds the item, or when none of the rules below applies.
    /// </summary>
    public long ModifyPositionForBreakpoint(long nPosition)
    {
      long nRet = nPosition;
      NWLObject.INWLImplementationObject imp = this.GetImplementationObject(false);
      if (imp != null)
      {
        long ePos;
        short shSubPos;
        // The position is split twice: first into an element position and a sub position, then the
        // element position into the network item id and its own sub position. Only the item id is
        // used for the lookup.
        PositionHelper.SplitPosition(nPosition, out ePos, out shSubPos);

        long nNetworkItemId, nSubPos;
        NWLElementPosition.Split(ePos, out nNetworkItemId, out nSubPos);

        INWLItem item = null;
        // The first network that knows the id wins.
        foreach (INetwork net in imp.NetworkList)
        {
          item = net.GetItemById(nNetworkItemId);
          if (item != null) // item found
            break;
        }

        if (item != null) 
        {
          // A box with an ST snippet is mapped to the first line of that snippet. This check comes
          // before the other box rules.
          if (this.Adapter.ProvidesSTSnippet(item as IBoxTreeBox) && ((IBoxTreeBox7)item).STSnippet != null)
            nRet = ((IBoxTreeBox7)item).STSnippet.Snippet.TextDocument.GetLineId(0);
          else if (item is IBoxTreeBox)
          {
            IBoxTreeBox ibt = item as IBoxTreeBox;

            // A box with an instance operand is mapped to the instance item.
            if (ibt.Instance != null && ibt.Instance.OperandExpr != null)
              nRet = PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)(ibt.Instance)).Id, 0), 0);
            else if (ibt.CallType == Operator.RetCall)
              nRet = PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)(ibt)).Id, 0), 0);
            else if (ibt.CallType == Operator.Load)
              nRet = PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)(ibt)).Id, 0), 0);
            else if (ibt.CallType == Operator.Call)
              nRet = PositionHelper.CombinePosition(NWLElementPosition.Combine(((INWLItem)(ibt)).Id, 0), 0);            
          }
          else if (item is IILStatement)
          {
            IILStatement stat = item as IILStatement;
            // The operator is compared upper-cased, so "cal" and "CAL" both match. Only CAL, CALC,
            // CALCN and ST move the breakpoint, and they move it to the operand's position.
            if (stat.Operator.ToUpperInvariant() == "CAL" || stat.Operator.ToUpperInvariant() == "CALC" || stat.Operator.ToUpperInvariant() == "CALCN" || stat.Operator.ToUpperInvariant() == "ST")
              nRet = PositionHelper.CombinePosition(NWLElementPosition.Combine(stat.Operand.Id, 0), 0);
          }
          else if (!(item is IOperand) && item is INetworkWithIL) // networks
          {
            INetworkWithIL nil = item as INetworkWithIL;

            ISnippet3 snippetHelper = APEnvironment.CreateSnippetHelper();
            System.Diagnostics.Debug.Assert(snippetHelper != null);

            // use structured snippet from 3.4.0.0 onwards
            if (snippetHelper is ISnippet6 && !nil.ILActive)
            {
              ISnippet6 snippetHelperV2 = snippetHelper as ISnippet6;
              snippetHelperV2.SetImplObject(imp);
              IBoxTree ibt = nil.GetTree(0);
              ISequenceStatement seqStat = null;

              if (ibt != null)
              {
                seqStat = snippetHelperV2.GetStructuredSnippet(ibt, SnippetParams.Empty);
                if (seqStat != null && seqStat.Statements.Length > 0)
                  nRet = seqStat.Statements[0].Position.Position;
              }

            }
            else
            {


              string stIL = string.Empty;
              // -1 means no position marker was found, so the input position is kept.
              long lPos = -1;

              // Any exception in this block leaves lPos at -1. That includes a missing "{p"
              // marker, because IndexOf then gets a start index of -1, and a non-numeric value
              // between the braces.
              try
              {
                if (!nil.ILActive)
                {
                  if (nil.NetworkItemCount > 0)
                    stIL = snippetHelper.GetSnippet(nil.GetTree(0), false, true, true, false, false);
                }
                else
                  stIL = snippetHelper.GetSnippetIL(nil, false, true);

                // legacy breakpoint code that would pick the last breakpoint marker in the code snippet. However, this could be the additional JMPC
                // introduced by the RBs on the network being in a different line than the IL code itself, hence we first remove such markers.
                // {noBp} remove all (including enclosing) from the snippet, {bp} remove outer boundaries, keep the bp position.
                // we can assume that there will only be {nobp..} {bp..} {bp..} {nobp..}, as we prune JMPCs into nested notBp structures
                int n = 0;
                // Each pass removes the text from a "{nobp}" up to and including the next "{bp}",
                // since 4 is the length of "{bp}". Example: "a{nobp}JMPC x{bp}{p 12}" becomes "a{p
                // 12}".
                while ((n = stIL.IndexOf("{nobp}")) >= 0)
                {
                  int k = stIL.IndexOf("{bp}", n); 
                  if (k < 0)
                    break; // shouldn't happen - but safer

                  stIL = stIL.Remove(n, k + 4 - n);
                }

                int x, y;

                // After pruning, the first "{p N}" marker gives the position. For "{p 1234}", x =
                // 0 and y = 7, so Substring(2, 5) is " 1234", and long.Parse accepts the leading
                // space.
                x = stIL.IndexOf("{p ");
                y = stIL.IndexOf("}", x);

                if (x >= 0 && y > 1 && y > x + 2)
                  lPos = long.Parse(stIL.Substring(x + 2, y - x - 2));
              }
              catch { }

              if (lPos != -1)
                nRet = lPos;
            }
          }
        }
      }

      return nRet;
    }

    public void SelectPositionForBreakpoint(long nPosition, int nLength)
    {
      this.Select(nPosition, nLength);
    }
    #endregion

    #region IHasToolBoxItems members

    public void InvalidateToolBoxItems()
    {
      this.State.UpdateToolBox = true;
    }
    #endregion
    #region  IHasSymbols Members

    public void InvalidateSymbols()
    {
      State.UpdateSymbols = true;
    }
    #endregion

    #region Flow Control
    public bool FlowControlEnabled
    {
      get
      {
        return false;
      }
      set
      {
        if (_bFlowControlEnabled != value)
          InvalidateEditorContent(false);
        _bFlowControlEnabled = value;
      }
    }

    public bool NotifyOnly()
    {
      return false;
    }
    #endregion

    #region PlaceholderOrLibraryInsert
    /// <summary>
    /// Accepts either "#placeholder:library", where "#Foo: Bar" gives placeholder "Foo" and library
    /// "Bar", or a plain library name. Null or empty input does nothing, and a "#" entry without a
    /// colon is ignored.
    /// </summary>
    public void TryToInsertPlaceholderOrLibrary(string stPlaceholderOrFixVersionLibrary, bool bSystemLibrary)
    {
      if (string.IsNullOrEmpty(stPlaceholderOrFixVersionLibrary))
        return;

      stPlaceholderOrFixVersionLibrary = stPlaceholderOrFixVersionLibrary.Trim();

      int nProjectHandle = this._pouEditor.ProjectHandle;
      Guid poGuid = this._pouEditor.ObjectGuid;

      // Walks up the parent chain to the nearest application object. If none is found, poGuid ends
      // as Guid.Empty and the library is loaded against that.
      while (poGuid != Guid.Empty)
      {
        IMetaObjectStub poStub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, poGuid);
        if(typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(poStub.ObjectType))
          break;

        poGuid = poStub.ParentObjectGuid;
      }

      // try to insert a placeholder or a library
      try
      {

        if (stPlaceholderOrFixVersionLibrary.StartsWith("#"))
        {
          int x = stPlaceholderOrFixVersionLibrary.IndexOf(':');

          if (x != -1)
          {
            // The substring starts at 1 to skip the leading '#'.
            string stPlaceholder = stPlaceholderOrFixVersionLibrary.Substring(1, x - 1).Trim();
            string stLibraryName = stPlaceholderOrFixVersionLibrary.Substring(x + 1, stPlaceholderOrFixVersionLibrary.Length - x - 1).Trim();
            APEnvironment.LibraryLoader.LoadPlaceholderLibrary(stPlaceholder, stLibraryName, nProjectHandle,
              poGuid, Guid.Empty, bSystemLibrary);
          }
        }
        else
          APEnvironment.LibraryLoader.LoadLibrary(stPlaceholderOrFixVersionLibrary, nProjectHandle,
            poGuid, bSystemLibrary);
      }
      catch 
      {
        // ok, can't be done, no library manager present
      }
    }

    #endregion


    #region GoTo

    public void GoTo()
    {
      INWLImplementationObject imp = this.GetImplementationObject(false);
      if (imp != null)
      {
        int nCount = imp.NetworkList.Length;
        if (nCount > 0)
        {
          // Labels are mapped to 1-based network numbers, the same numbering the user types in the
          // dialog.
          LDictionary<string, int> mapLabelToIdx = new LDictionary<string, int>();
          for (int n = 0; n < nCount; n++)
          {
            INetwork net = imp.GetNetwork(n);
            if (!String.IsNullOrEmpty(net.Label))
              mapLabelToIdx.Add(net.Label.Trim(), n + 1);
          }

          // use go to dialog 
          GoToDialog dlgGoTo = new GoToDialog(nCount, mapLabelToIdx);
          if (dlgGoTo.ShowDialog(APEnvironment.FrameForm) == DialogResult.OK)
          {
            string stGoToTarget = dlgGoTo.TargetNetwork;
            int nGotoRow = -1;

            // A label match takes precedence over a number. If TryParse fails, nGotoRow becomes 0
            // and the range check below rejects it.
            if (!mapLabelToIdx.TryGetValue(stGoToTarget, out nGotoRow))
            {
              int.TryParse(stGoToTarget, out nGotoRow);
            }

            // Only 1..nCount is valid. For example, "3" selects the network at index 2.
            if (nGotoRow <= nCount && nGotoRow > 0)
            {
              // move cursor to location
              Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(imp.GetNetwork(nGotoRow - 1).Id, 0), 0), 0);
            }
          }
        }
      }
    }
    #endregion

    #region Normalization

    internal IBoxTree NormalizeBoxTree(IBoxTree ibt, bool bWiredOrToParallel = false)
    {
      return APEnvironment.NormalizationService.Normalize(ibt);
    }

    internal void NormalizeNetwork(INetwork inw)
    {
      // remove terminator
      for (int i = inw.NetworkItemCount - 1; i >= 0; i--)
      {
        IBoxTree ibt = inw.GetTree(i);
        if (ibt is IBoxTreeOperand) // is it an empty operand?
        {
          if (_dmView == NWLDisplayMode.IL && !(((IBoxTreeOperand)ibt).Operand.OperandExpr == "BOOL"))
          {
            continue;
          }

          inw.RemoveNetworkItem(i);
          break;
        }  
        else if (ibt is IBoxTreeTerminator)
          inw.RemoveNetworkItem(i);
      }

      DanglingBranchRemover dbr = new DanglingBranchRemover(inw);
      LegacyBranchExplorer branchExplorer = new LegacyBranchExplorer(inw);
      if (branchExplorer.BranchInfo != null)
      {
        // remove undefined split points
        for (int i = branchExplorer.BranchInfo.Length - 1; i >= 0; i--)
        {
          // if this split point's source is an empty operand box, it is useless
          // remove it and set all sinks to '???'
          if (branchExplorer.BranchInfo[i]._iopTo == null)
          {
            inw.RemoveNetworkItem(branchExplorer.BranchInfo[i]._index);
            branchExplorer.UpdateIndexes(branchExplorer.BranchInfo[i]._index);

            for (int j = 0; j < branchExplorer.BranchInfo[i]._opFrom.Count; j++)
            {
              branchExplorer.BranchInfo[i]._opFrom[j].OperandExpr = "???";
            }
          }
            // if this split point's sources are boolean instance outputs or FB outputs,
            // replace them with their var name and remove the split point
          else if (branchExplorer.BranchInfo[i]._stReplaceOperand != null)
          {
            inw.RemoveNetworkItem(branchExplorer.BranchInfo[i]._index);
            branchExplorer.UpdateIndexes(branchExplorer.BranchInfo[i]._index);

            for (int j = 0; j < branchExplorer.BranchInfo[i]._opFrom.Count; j++)
            {
              branchExplorer.BranchInfo[i]._opFrom[j].OperandExpr = branchExplorer.BranchInfo[i]._stReplaceOperand;
            }
          }

            // if this split point's source is not referenced, it is useless -->
            // remove it and attach its sink to its source
          else if (branchExplorer.BranchInfo[i]._opFrom.Count == 0)
          {
            inw.RemoveNetworkItem(branchExplorer.BranchInfo[i]._index);
            branchExplorer.UpdateIndexes(branchExplorer.BranchInfo[i]._index);

            branchExplorer.BranchInfo[i]._iopTo.OperandExpr = "???";
          }
        }

        // remove unused assignment for box output
        for (int i = 0; i < branchExplorer.BranchInfo.Length; i++)
        {
          if (branchExplorer.BranchInfo[i]._stReplaceOperand != null)
          {
            for (int j = 0; j < inw.NetworkItemCount; j++)
            {
              IBoxTreeAssign ibta = inw.GetTree(j) as IBoxTreeAssign;
              if (ibta != null && ibta.Outputs.List.Length == 1 && ibta.Outputs.List[0] != null &&
                  ibta.Outputs.List[0].OperandExpr == branchExplorer.BranchInfo[i]._iopTo.OperandExpr)
              {
                inw.RemoveNetworkItem(j);
                branchExplorer.UpdateIndexes(j);
                break;
              }
            }
          }
        }
      }

      // remove superfluous split points: if this split point has one source and one sink, 
      // set the sink to the previous network item and remove the split point else
      branchExplorer = new LegacyBranchExplorer(inw);
      if (branchExplorer.BranchInfo != null)
      {
        for (int i = 0; i < branchExplorer.BranchInfo.Length; i++)
        {
          // if this split point has one source and one sink
          // set the sink to the previous network item and remove the split point
          if (branchExplorer.BranchInfo[i]._opFrom.Count == 1 &&
              branchExplorer.BranchInfo[i]._ibtDestination.Count == 1)
          {
            IBoxTree ibtSource = branchExplorer.BranchInfo[i]._ibtSource;
            IBoxTree ibtDestination = branchExplorer.BranchInfo[i]._ibtDestination[0];

            if (ibtSource != null && ibtDestination != null)
            {
              inw.RemoveNetworkItem(branchExplorer.BranchInfo[i]._index);
              branchExplorer.UpdateIndexes(branchExplorer.BranchInfo[i]._index);

              int nParIdx = -1;
              if (ibtDestination is IBoxTreeBox)
              {
                IBoxTreeBox ibtb = (IBoxTreeBox)ibtDestination;

                IBoxTree[] ibtInput = ibtb.InputItemList;
                for (int k = 0; k < ibtInput.Length; k++)
                {
                  if (ibtInput[k] is IBoxTreeOperand)
                  {
                    IOperand ibtio = ((IBoxTreeOperand)ibtInput[k]).Operand;
                    if (ibtio != null && ibtio.OperandExpr == branchExplorer.BranchInfo[i]._stName)
                    {
                      nParIdx = k;
                      break;
                    }
                  }
                }
              }
              else
                nParIdx = 0;

              if (nParIdx != -1)
                ibtDestination.SetInputTree(nParIdx, ibtSource);

              // After reattaching, the original item carrying the source id is removed as well, so
              // the source exists only inside the destination.
              for (int j = 0; j < inw.NetworkItemCount; j++)
              {
                IBoxTree ibtCand = inw.GetTree(j);
                if (ibtCand != null && ibtCand.Id == branchExplorer.BranchInfo[i]._idSourceNetworkItem)
                {
                  inw.RemoveNetworkItem(j);
                  branchExplorer.UpdateIndexes(j);
                  break;
                }
              }
            }
          }
        }
      }

      // For a last box with several outputs, the first empty output ("", null or "???") is
      // replaced by null at the same index. Insert followed by remove keeps the list length. If
      // any output is already null, nothing changes.
      if (inw.NetworkItemCount > 0)
      {
        IBoxTreeBox ibtb = inw.GetTree(inw.NetworkItemCount - 1) as IBoxTreeBox;
        if (ibtb != null && ibtb.Outputs.List.Length > 1)
        {
          int nFirstEmpty = -1;
          bool bNonBooleanBoxAssign = false;

          for (int i = 0; i < ibtb.Outputs.List.Length; i++)
          {
            IOperand op = ibtb.Outputs.List[i];
            if (op == null)
            {
              bNonBooleanBoxAssign = true;
              break;
            }
            // new block
            if (nFirstEmpty == -1)
            {
              if (op.OperandExpr == null || op.OperandExpr == "" || op.OperandExpr == "???")
                nFirstEmpty = i;
            }
          }

          if (!bNonBooleanBoxAssign && nFirstEmpty != -1)
          {
            // rearrange
            ibtb.Outputs.InsertOutputItem(nFirstEmpty, null);
            ibtb.Outputs.RemoveOutputItem(nFirstEmpty + 1);
          }
        }
      }

      Common.NormalizeNetwork(inw);
    }

    internal INetwork SortSubnetworks(INetwork inw)
    {
      SubnetworkSorter sorter = new SubnetworkSorter(inw);
      return sorter.GetSortedNetwork();
    }

    internal void SortBranches(INetwork inw)
    {
      if (View == NWLDisplayMode.LD)
      {
        // discover monitoring and assignment items that encapsulated by boxes as parameters
        // and move them to the next location in correct branch order
        int j = 0;
        for (int i = 0; i < inw.NetworkItemCount; i++)
        {
          IBoxTree ibt = inw.GetTree(i);
          if (ibt == null)
            continue;

          // get next split point 
          for (; j <= i || (j < inw.NetworkItemCount && inw.GetSplitPoint(j) == null); j++)
          {
            // advance to next of network items
          }

          // if outside of network parameter range, jump out of loop
          if (j >= inw.NetworkItemCount)
            break;

          IOperand[] aop = null;
          IBoxTreeBox ibtb = ibt as IBoxTreeBox;
          if (ibtb != null) // box
            aop = ibtb.Outputs.List;
          else
          {
            IBoxTreeAssign ibs = ibt as IBoxTreeAssign; // assign
            if (ibs != null)
              aop = ibs.Outputs.List;
          }

          if (aop != null)
          {
            for (int k = 0; k < aop.Length; k++)
            {
              if (aop[k] != null)
              {
                // Only the contiguous run of split points starting at j is searched.
                for (int f = j; f < inw.NetworkItemCount && inw.GetSplitPoint(f) != null; f++)
                {
                  // get split point operand
                  IOperand opSp = inw.GetSplitPoint(f);

                  // check if operands match
                  if (aop[k].OperandExpr == opSp.OperandExpr)
                  {
                    // if they do, we have found a pair, shift split point to the left
                    // of the pair's assign (using insert and remove is necessary because we are
                    // guaranteed that the split point is not attached to another network item; it would
                    // break the network in this case otherwise).
                    if (f != j)
                    {
                      inw.RemoveNetworkItem(f);
                      inw.InsertSplitPoint(j, opSp);
                    }

                    j++;

                    break;
                  }
                }
              }
            }
          }
        }

        // Move network items which do not conform to order (because they are used in branches
        // located upwords in the network) to the end. This is a recursive process, because if they
        // are used in FB inputs which are located within the item, these items are moved as well.
        // finally, we repeat this process until it does not yield results any longer because moving
        // too many items will result in a wrong order, in which case an infinite loop would be generated.
        for (int m = 0; m < inw.NetworkItemCount; m++)
        {
          IBoxTree ibt = inw.GetTree(m);
          if (ibt != null)
          {
            LegacyBranchReferenceFinder brnfe = new LegacyBranchReferenceFinder(inw);
            ibt.Visit(brnfe);

            // An item that references a branch further down is moved behind the run of split
            // points that follows that branch. -1 means no branch is referenced.
            if (brnfe.HighestBranchIndex > m && brnfe.HighestBranchIndex != -1)
            {
              int nAddIdx = brnfe.HighestBranchIndex;
              for (; nAddIdx < inw.NetworkItemCount && inw.GetSplitPoint(nAddIdx) != null; nAddIdx++)
              {
              }

              inw.RemoveNetworkItem(m);
              if (nAddIdx < inw.NetworkItemCount)
                inw.InsertTree(nAddIdx, ibt );
              else
                inw.AppendTree(ibt);
            }
          }
        }
      }
      else if (View == NWLDisplayMode.IL)
      {
        // move assignments which are used by boxes to the end of the network
        int nMarker = 0;

        int nEndNonAssignIdx;
        // Finds the last null tree. nEndNonAssignIdx is the index just after it, or 0 if there is
        // none, in which case nothing is moved.
        for (nEndNonAssignIdx = inw.NetworkItemCount-1; nEndNonAssignIdx >= 0; nEndNonAssignIdx--)
        {
          if (inw.GetTree(nEndNonAssignIdx) == null)
            break;
        }
        nEndNonAssignIdx++;

        for (int m = 0; m < nEndNonAssignIdx - nMarker; m++)
        {
          IBoxTreeAssign ibt = inw.GetTree(m) as IBoxTreeAssign;
          if (ibt != null)
          {
            IOperand[] aop = ibt.Outputs.List;
            if (aop.Length > 0)
            {
              // normal assignment       
                if(aop[0].OperandExpr.Length < 5 || aop[0].OperandExpr.Substring(0, 2) != "_B")
                {
                  // Inserting at nEndNonAssignIdx and then removing m (m is less than that) places
                  // the item directly after the last null tree, behind any items moved before it.
                  // m-- re-examines the item that shifted into slot m, and nMarker shrinks the
                  // bound so moved items are not visited again.
                  if (nEndNonAssignIdx < inw.NetworkItemCount)
                    inw.InsertTree(nEndNonAssignIdx, ibt);
                  else
                    inw.AppendTree(ibt);

                  inw.RemoveNetworkItem(m);
                  m--; 
                  nMarker++;
                }                
            }
          }
        }
      }
    }

    /// <summary>
    /// Toggles EN/ENO on the selected box, based on its current EN setting. EN is always param 0
    /// and ENO is always output param 0, with their items at index 0 to match.
    /// </summary>
    internal void AddEN(string[] arguments)
    {
      INWLImplementationObject imp = GetImplementationObject(false);
      if (imp != null)
      {
        NWLCurrentSelection nwlSel = new NWLCurrentSelection(arguments, 0, imp, true);

        IBoxTreeBox ibb = nwlSel.WorkObject as IBoxTreeBox;
        if (ibb != null)
        {
          IOperand[] parOut = ibb.Outputs.List;

          // first get current setting
          bool bEN = Common.GetEnByPropertyOrParam(ibb);
          Common.GetEnoByPropertyOrParam(ibb);

          if (!bEN)
          {
            // EN
            if (View == NWLDisplayMode.LD)
            {
              // additional reteval branch when FB calls are nested
              IBoxTreeBox ibbIn = null;
              if (ibb.InputItemList.Length > 0)
              {
                ibbIn = ibb.InputItemList[0] as IBoxTreeBox;
                if (ibbIn != null && !Common.GetEnoByPropertyOrParam(ibbIn))
                  ibbIn = null;
              }

              // If the first input is a box with ENO, the new EN operand goes to index 1 so that
              // nested box stays first.
              if (ibbIn != null)
                ibb.InsertInputItem(1, (IBoxTree)APEnvironment.CreateBoxTreeOperand());
              else
                ibb.InsertInputItem(0, (IBoxTree)APEnvironment.CreateBoxTreeOperand());

              ibb.InputParams.InsertParam(0, "EN", "BOOL");

              // add & only if no valid outputs are present (otherwise they are not
              // detected as boolean inputs and create a second retval branch)                 
              if (parOut.Length == 0 && 
                  ibb.CallType != Operator.RetCall &&
                  ibb.CallType != Operator.RetCallNeg &&
                  ibb.CallType != Operator.Call)
              {
                ibb.OutputParams.InsertParam(0, "", "");
                ibb.Outputs.InsertOutputItem(0, APEnvironment.CreateOperand());
              }
            }
            else // IL
            {
              if (ibb.InputItemList.Length > 0)
              {
                // move input item first
                ibb.InsertInputItem(0, ibb.InputItemList[0]);

                // replace old input item
                if(ibb.InputParams.Names.Length != 0 || (ibb.CallType != Operator.RetCall &&
                  ibb.CallType != Operator.RetCallNeg &&
                  ibb.CallType != Operator.Call && ibb.CallType != Operator.Load &&
                  ibb.CallType != Operator.LoadNeg))
                {
                  if(ibb.InputItemList[0] is IBoxTreeOperand) 
                    ibb.SetInputTree(0, 
                                  APEnvironment.CreateBoxTreeOperand());
                  else
                    ibb.SetInputTree(1, 
                                  APEnvironment.CreateBoxTreeOperand());
                }
                else
                {
                  ibb.RemoveInputItem(1);
                }
              }
              else
              {
                ibb.InsertInputItem(0, (IBoxTree)APEnvironment.CreateBoxTreeOperand());
              }

              ibb.InputParams.InsertParam(0, "EN", "BOOL"); // params always at start of list
            }

            if (ibb.Outputs.List.Length > 0)
            {
              // move output item first
              ibb.Outputs.InsertOutputItem(0, ibb.Outputs.List[0]);

              // remove old output item
              ibb.Outputs.RemoveOutputItem(1);

              // add special variable for ENO in IL view                 
              if (ibb.OutputParams.Names.Length > 0)
                ibb.Outputs.InsertOutputItem(1, APEnvironment.CreateOperand());
            }
            else
            {
              if (ibb.CallType != Operator.RetCall &&
                  ibb.CallType != Operator.RetCallNeg &&
                  ibb.CallType != Operator.Call)
              {
                ibb.OutputParams.InsertParam(0, "", "");
                ibb.Outputs.InsertOutputItem(0, APEnvironment.CreateOperand());
              }

              // The null output at index 0 is the slot that matches the ENO param inserted below.
              ibb.Outputs.InsertOutputItem(0, null);
            }

            ibb.OutputParams.InsertParam(0, "ENO", "BOOL");

            // the POU's interface is not known, values could be interfaced, adjust core model accordingly
            if (ibb is IBoxTreeBox5)
            {
              ((IBoxTreeBox5)ibb).En = true;
              ((IBoxTreeBox5)ibb).Eno = true;
            }
          }
          else
          {
            // no EN

            if (this.View == NWLDisplayMode.IL && ibb.InputItemList.Length > 1)
            {
              if (ibb.InputItemList[0] is IBoxTreeOperand)
                ibb.RemoveInputItem(0);
              else
                ibb.RemoveInputItem(1);
            }
            else
            {
              // remove old input item
              IBoxTree ibtReplace = ibb.InputItemList[0];
              ibb.RemoveInputItem(0);

              // if old input was box output, replace by output variable name
              if (ibtReplace != null && ibtReplace is IBoxTreeBox && ibb.InputItemList.Length >= 1)
              {
                Common.ReplaceBoxInput(ibb, 0, ibtReplace);
              }
            }

            ibb.InputParams.RemoveParam(0);

            // remove & output
            ibb.Outputs.RemoveOutputItem(0);
            if (ibb.Outputs.List.Length > 0)
            {
              ibb.Outputs.RemoveOutputItem(0);
              ibb.Outputs.InsertOutputItem(0, null);
            }

            ibb.OutputParams.RemoveParam(0);

            // the POU's interface is not known, values could be interfaced, adjust core model
            // accordingly
            if (ibb is IBoxTreeBox5)
            {
              ((IBoxTreeBox5)ibb).En = false;
              ((IBoxTreeBox5)ibb).Eno = false;
            }
          }

          // The whole current network is replaced through an action, so the change goes through
          // PerformAction as one step.
          this.PerformAction(new ReplaceNetworkAction(this, nwlSel.IndexCurrentNetwork, nwlSel.CurrentNetwork));

          this.Select(PositionHelper.CombinePosition(NWLElementPosition.Combine(ibb.Id,
              0x600000000000L), 0), -1);

        }
      }
    }

    #endregion

    #region GetImplementation

    /// <summary>
    /// Returns null when the adapter has no object. Any other type than INWLImplementationObject
    /// makes the cast throw.
    /// </summary>
    internal INWLImplementationObject GetImplementationObject(bool bToModify)
    {
      object obj = this.Adapter.GetImplementationObject(bToModify);

      if (obj != null)
        return (INWLImplementationObject)obj;

      return null;
    }

    #endregion
  }
}
