/*
 * Finds the highest network item index of any split point whose name is referenced as an operand
 * in the box trees it visits. Each Visit call made with this instance walks box inputs and
 * assignment right-hand sides down to operands. Each operand is looked up by name, and the maximum
 * accumulates across calls until it is read through HighestBranchIndex.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
  public class LegacyBranchReferenceFinder : PELTELOR.ElreVia.NWLObject.IBoxTreeVisitor4
  {
    private  PELTELOR.ElreVia.NWLObject.INetwork _inw;
  
    private int  _indexHighestBranchReferenced;

    public LegacyBranchReferenceFinder( PELTELOR.ElreVia.NWLObject.INetwork inw )
    {
      _inw = inw;
      // -1 means no branch has been referenced, and it stays so if no operand matches.
      _indexHighestBranchReferenced = -1;
    }

    //Returns the index of the branch by the name
    private int GetBranchIndexByName( string stName )
    {
      // Example: split points at items 1 and 4, with operands naming them in the order 4 then 1,
      // leave the maximum at 4. The first exact name match wins; no match returns -1 and leaves
      // the maximum unchanged.
      for ( int i = 0; i < _inw.NetworkItemCount; i++ )
      {
        PELTELOR.ElreVia.NWLObject.IOperand op = _inw.GetSplitPoint( i );
        if ( op != null )
          if ( stName == op.OperandExpr )
          {
            if ( _indexHighestBranchReferenced <= i )
              _indexHighestBranchReferenced = i;
            return i;
          }
      }
      return -1;
    }

    #region Implementation of IBoxTreeVisitor4
    public void VisitOperand( PELTELOR.ElreVia.NWLObject.IBoxTreeOperand ibto )
    {
      GetBranchIndexByName( ibto.Operand.OperandExpr );
    }

    public void VisitBox( PELTELOR.ElreVia.NWLObject.IBoxTreeBox ibtb )
    {
      if ( ibtb == null )
        return;

      foreach ( PELTELOR.ElreVia.NWLObject.IBoxTree ibt in ibtb.InputItemList )
      {
        ibt.Visit( this );
      }
    }
    public void VisitAssign( PELTELOR.ElreVia.NWLObject.IBoxTreeAssign ibta )
    {
      ibta.RValue.Visit( this );
    }
    #endregion


    /// <summary>
    /// Returns the highest branchindex, that is referenced from the network
    /// </summary>
    internal int HighestBranchIndex
    {
      get
      {
        return _indexHighestBranchReferenced;
      }
    }
    #region Implementation of IBoxTreeVisitor2

    #region Implementation of IboxTreeVisitor

    /// <summary>
    /// Demux, mux, terminator and parallel trees are not walked, so references inside them are not
    /// counted.
    /// </summary>
    public void VisitDemux( PELTELOR.ElreVia.NWLObject.IBoxTreeDemux ibtdm )
    {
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
