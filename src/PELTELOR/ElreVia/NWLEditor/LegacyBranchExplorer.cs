/*
 * Builds a table of the network's split points ("branches") and records, for each one, where its
 * value is produced and where it is consumed. The constructor does all the work. It counts the
 * items whose GetSplitPoint is non-null and allocates one LegacyBranchInfo per such item. It then
 * walks every network item's box tree with this object as the visitor. The visitor methods match
 * operand and output expressions against branch names and record sources, destinations and
 * referencing operands, using _idNetworkItem and _iNetworkItem, which the constructor sets before
 * each walk. UpdateIndexes later keeps the stored item indexes in step with deleted items.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.NWLEditor
{
  /// <summary>
  /// Determines the information, about the network that is necessary for using the branchform and -object since V2.2
  /// </summary>
  public class LegacyBranchExplorer : PELTELOR.ElreVia.NWLObject.IBoxTreeVisitor4
  {
    /// <summary>
    /// Read only inside the constructor.
    /// </summary>
    private  PELTELOR.ElreVia.NWLObject.INetwork _inw;
	  //Storage for the information about the branches.
    private LegacyBranchInfo[] _aebi;

	  //Temporary variables in the calculation.
    private long _idNetworkItem;
    /// <summary>
    /// This index and _idNetworkItem above identify the network item whose tree is being walked;
    /// the visitor methods copy them into the branch they match, so both must be set before each
    /// Visit call.
    /// </summary>
    private int _iNetworkItem;

    public LegacyBranchExplorer( PELTELOR.ElreVia.NWLObject.INetwork inw )
    {
      _inw = inw;
      
      //Determining the quantity of splitpoints within the network.
      int c = 0;
      // First pass: counts the split points. With none, _aebi stays null and BranchInfo returns
      // null.
      for(int i = 0; i < _inw.NetworkItemCount; i++)
      {
        if ( _inw.GetSplitPoint( i ) != null )
          c++;
      }
      //The network contains at least 1 splitpoint.
      if ( c != 0 )
      {
        // Sized by the first pass; the second pass uses the same non-null test, so it fills every
        // slot once, in network item order.
        _aebi = new LegacyBranchInfo[c];

        //Preparation of the array for detecting the BranchInfo.
        //The information about the source and the destination is still missing.
        c = 0;
        for(int i = 0; i < _inw.NetworkItemCount; i++)
        {
          PELTELOR.ElreVia.NWLObject.IOperand op = _inw.GetSplitPoint( i );
          if ( op != null )
          {
            _aebi[c] = new LegacyBranchInfo();
            _aebi[c]._stName = op.OperandExpr;
            _aebi[c]._opFrom = new PELTELOR.ElreVia.Utilities.LList< PELTELOR.ElreVia.NWLObject.IOperand>();

            // Position of the split point among the network items, e.g. a split point at item 3
            // stores 3; UpdateIndexes adjusts it later.
            _aebi[c]._index = i;
            _aebi[c]._stReplaceOperand = null;

            _aebi[c]._ibtSource = null;
            _aebi[c]._ibtDestination = new PELTELOR.ElreVia.Utilities.LList< PELTELOR.ElreVia.NWLObject.IBoxTree >();

            _aebi[c]._idSourceNetworkItem = 0;
            _aebi[c]._iSourceSubnetwork = 0;

            c++;
          }
        }

        //Determine the information about the Source and Destination.
        _iNetworkItem = 0;
        // Loops on the field rather than a local because VisitBox and VisitAssign read
        // _iNetworkItem as the current item index.
        while( _iNetworkItem < _inw.NetworkItemCount )
        {
          PELTELOR.ElreVia.NWLObject.IBoxTree ibt = _inw.GetTree( _iNetworkItem );
          if ( ibt != null )
          {
            _idNetworkItem = ((PELTELOR.ElreVia.NWLObject.INWLItem)ibt).Id;
            // Dispatches to the matching visitor method below, which recurses into the tree and
            // records sources, destinations and operands.
            ibt.Visit( this );

            PELTELOR.ElreVia.NWLObject.IBoxTreeAssign ibta = ibt as PELTELOR.ElreVia.NWLObject.IBoxTreeAssign;
            if ( ibta != null )
            {
              // An assignment of the form x := y, whose single output x names a branch, records
              // y's expression as that branch's replacement operand.
              if ( ibta.RValue is PELTELOR.ElreVia.NWLObject.IBoxTreeOperand &&
                ibta.Outputs.List.Length == 1 && ibta.Outputs.List[0] != null && ibta.Outputs.List[0].OperandExpr != null )
              {
                LegacyBranchInfo branchinfo = GetBranchInfoByName( ibta.Outputs.List[0].OperandExpr );
                if ( branchinfo != null )
                {
                  PELTELOR.ElreVia.NWLObject.IBoxTreeOperand ibto = ibta.RValue as PELTELOR.ElreVia.NWLObject.IBoxTreeOperand;
                  branchinfo._stReplaceOperand = ibto.Operand.OperandExpr;
                }
              }
            }
          }
          _iNetworkItem++;
        }
      }
    }

    public void UpdateIndexes( int iNetworkItemToDelete )
    {
      // Example: branches at items 2, 5 and 7 and item 5 deleted: index 2 stays, 5 becomes -1 and
      // 7 becomes 6. Entries already at -1 are left alone on later calls.
      for ( int i = 0; i < _aebi.Length; i++ )
      {
        if ( _aebi[i]._index != -1 )
        {
          if ( iNetworkItemToDelete < _aebi[i]._index )
            _aebi[i]._index--;
          else if ( iNetworkItemToDelete == _aebi[i]._index )
            _aebi[i]._index = -1;
        }
      }
    }

    /// <summary>
    /// Linear search by exact string equality. With duplicate names the first entry in item order
    /// wins, and a name matching no split point gives null.
    /// </summary>
    private LegacyBranchInfo GetBranchInfoByName( string stName )
    {
      for ( int i = 0; i < _aebi.Length; i++ )
      {
        if ( stName == _aebi[i]._stName )
          return _aebi[i];
      }
      return null;
    }

    #region Implementation of IBoxTreeVisitor4
    /// <summary>
    /// Every operand reached in the tree that names a branch is appended to that branch's _opFrom
    /// list. Box inputs and assignment right-hand sides arrive here through the recursive Visit
    /// calls.
    /// </summary>
    public void VisitOperand( PELTELOR.ElreVia.NWLObject.IBoxTreeOperand ibto )
    {
      LegacyBranchInfo branchinfo = GetBranchInfoByName( ibto.Operand.OperandExpr );
      if ( branchinfo != null )
        branchinfo._opFrom.Add( ibto.Operand );
    }

    public void VisitBox( PELTELOR.ElreVia.NWLObject.IBoxTreeBox ibtb )
    {
      if ( ibtb == null )
        return;

      // An output naming a branch makes this box that branch's source; if several boxes output the
      // same name, the last one visited overwrites the earlier ones.
      foreach ( PELTELOR.ElreVia.NWLObject.IOperand op in ibtb.Outputs.List )
      {
        if ( op != null )
        {
          LegacyBranchInfo branchinfo = GetBranchInfoByName( op.OperandExpr );
          if ( branchinfo != null )
          {
            branchinfo._iopTo = op;
            branchinfo._ibtSource = ibtb;
            branchinfo._idSourceNetworkItem = _idNetworkItem;
            branchinfo._iSourceSubnetwork = _iNetworkItem;
          }
        }
      }

      // An operand input naming a branch makes this box a destination of it and records the
      // current item index. Every input, operand or not, is then visited, so nested boxes are
      // handled and the operand also lands in _opFrom.
      foreach ( PELTELOR.ElreVia.NWLObject.IBoxTree ibt in ibtb.InputItemList )
      {
        PELTELOR.ElreVia.NWLObject.IBoxTreeOperand ibto = ibt as PELTELOR.ElreVia.NWLObject.IBoxTreeOperand;
        if ( ibto != null )
        {
          PELTELOR.ElreVia.NWLObject.IOperand op = ibto.Operand;
          if ( op != null )
          {
            LegacyBranchInfo branchinfo = GetBranchInfoByName( op.OperandExpr );
            if ( branchinfo != null )
            {
              branchinfo._ibtDestination.Add( ibtb );
              branchinfo.AddDestination( _iNetworkItem );
            }
          }
        }
        ibt.Visit( this );
      }
    }

    public void VisitAssign( PELTELOR.ElreVia.NWLObject.IBoxTreeAssign ibta )
    {
      foreach( PELTELOR.ElreVia.NWLObject.IOperand op in ibta.Outputs.List )
      {
        if ( op != null )
        {
          LegacyBranchInfo branchinfo = GetBranchInfoByName( op.OperandExpr );
          if ( branchinfo != null )
          {
            branchinfo._iopTo = op;
            // With several outputs the whole assignment is the source; with a single output only
            // its right-hand tree is.
            if ( ibta.Outputs.List.Length > 1 )
              branchinfo._ibtSource = ibta;
            else
              branchinfo._ibtSource = ibta.RValue;
            branchinfo._idSourceNetworkItem = _idNetworkItem;
            branchinfo._iSourceSubnetwork = _iNetworkItem;

          }
        }
      }

      PELTELOR.ElreVia.NWLObject.IBoxTreeOperand op2 = ibta.RValue as PELTELOR.ElreVia.NWLObject.IBoxTreeOperand;
      if ( op2 != null )
      {
        PELTELOR.ElreVia.NWLObject.IOperand op = op2.Operand;
        if ( op != null )
        {
          LegacyBranchInfo branchinfo = GetBranchInfoByName( op.OperandExpr );
          if ( branchinfo != null )
          {
            branchinfo._ibtDestination.Add( ibta );
            branchinfo.AddDestination( _iNetworkItem );
          }
        }
      }
      // Recurses into the right-hand side so boxes or operands within it are recorded as well.
      ibta.RValue.Visit( this );
    }
    #endregion

    #region Implementation of IBoxTreeVisitor2

    /// <summary>
    /// Field that stores the information about the branches within the network.
    /// </summary>
    internal LegacyBranchInfo[] BranchInfo
    {
      get
      {
        return _aebi;
      }
    }

    #region Implementation of IBoxTreeVisitor

    /// <summary>
    /// Only the demux input is walked; mux, terminator and parallel trees are not descended into,
    /// so branch names inside them are not recorded.
    /// </summary>
    public void VisitDemux( PELTELOR.ElreVia.NWLObject.IBoxTreeDemux ibtdm )
    {
      if ( ibtdm.Input != null )
        ibtdm.Input.Visit( this );
    }

    public void VisitMux( PELTELOR.ElreVia.NWLObject.IBoxTreeMux ibtm )
    {
    }

    public void Visit( PELTELOR.ElreVia.NWLObject.IBoxTreeTerminator ibtt )
    {
    }

    public void Visit( PELTELOR.ElreVia.NWLObject.IBoxTreeParallel ibtp )
    {
    }
    #endregion

    #endregion

  }
}
