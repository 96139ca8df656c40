/*
 * Compares two networks item by item and writes the result onto their items as modification flags.
 * Calculate splits each network into items with ItemSeparator, runs the diff engine with the NWL
 * comparer, and keeps one diff entry and one accept state per position. ShowChangesLeftNetwork and
 * ShowChangesRightNetwork then walk those entries and set Added, Changed, Deleted or the
 * before/after deletion markers on items matched by Id. Calculate must have produced results
 * before either ShowChanges method or the state accessors are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLEditor
{
	public class NetworkDiff
	{
		private INetwork _inwLeft;
		private INetwork _inwRight;
		private bool _bIgnoreWhitespace;
		private bool _bIgnoreComments;
		private bool _bOpposeChanges;
		private IDiffItem[] _diffItems;
		private AcceptState[] _acceptStates;
		/// <summary>
		/// Created once in the constructor. If the factory gives null, Calculate leaves both result
		/// arrays unset and Equals always reports false.
		/// </summary>
		private INWLDiffComparer _nwlDiffComparer;
		
		internal NetworkDiff(INetwork inwLeft, INetwork inwRight, bool bIgnoreWhitespace, bool bIgnoreComments, bool bOpposeChanges)
		{
			if (inwLeft == null)
				throw new ArgumentNullException("inwLeft");

			if (inwRight == null)
				throw new ArgumentNullException("inwRight");

			_inwLeft = inwLeft;
			_inwRight = inwRight;
			_bIgnoreWhitespace = bIgnoreWhitespace;
			_bIgnoreComments = bIgnoreComments;
			_bOpposeChanges = bOpposeChanges;
			_nwlDiffComparer = APEnvironment.CreateNWLItemsComparer();
		}

        /// <summary>
        /// nElement indexes the diff results from Calculate, from 0 to GetVirtualItemsCount() - 1.
        /// </summary>
        internal DiffState GetDiffState(int nElement)
        {
            return _diffItems[nElement].DiffState;
        }

		internal AcceptState GetAcceptState(int nElement)
		{
			return _acceptStates[nElement];
		}

        internal void SetAcceptState(int nElement, AcceptState acceptState)
        {
            _acceptStates[nElement] = acceptState;
        }

		/// <summary>
		/// Runs at most once: once both arrays exist, later calls return at once, so edits to
		/// either network are not picked up by calling it again.
		/// </summary>
		internal void Calculate()
		{
			if (_diffItems != null && _acceptStates != null)
				return;

			ReadOnlyCollection<INWLItem> lstLeftItems = SeparateNWLItems(_inwLeft);
			ReadOnlyCollection<INWLItem> lstRightItems = SeparateNWLItems(_inwRight);

			IDiffEngine de = APEnvironment.CreateDiffEngine();
			
			if (_nwlDiffComparer != null)
			{
				// Sets the comparer to compare items together with their parameters before the
				// engine uses it.
				_nwlDiffComparer.Initialize(DiffComparerParams.CompareItemWithParameters);

				_diffItems = de.Compare(lstLeftItems, lstRightItems, _nwlDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges);

				// One accept state per diff entry, each starting at the enum's default value until
				// SetAcceptState changes it.
				_acceptStates = new AcceptState[_diffItems.Length];
			}
		}
        
        private bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // With no comparer, every pair counts as unequal, so the ancestor climb below never
            // finds an anchor.
            return _nwlDiffComparer == null ? false : _nwlDiffComparer.Equals(leftItem, rightItem, _bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
        }

		/// <summary>
		/// ItemSeparator flattens the network into the item list the diff engine compares; the
		/// read-only wrapper stops the list being changed through it.
		/// </summary>
		private ReadOnlyCollection<INWLItem> SeparateNWLItems(INetwork inw)
		{
			ItemSeparator iSep = new ItemSeparator(inw);

			return iSep.List.AsReadOnly();
		}

		internal int GetVirtualItemsCount()
		{
			// Calling Calculate first lets this serve as the entry point that triggers the
			// comparison.
			Calculate();
			return _diffItems.Length;
		}

		internal void ShowChangesLeftNetwork(INetwork inwLeft, int iNetworkNum)
		{
			for (int i = 0; i < _diffItems.Length; i++)
			{
				IDiffItem diffItem = _diffItems[i];
                
				// Entries with a left item are mapped into the given left network by Id. Items no
				// longer present there are skipped, and only Added and Changed set a flag.
				if (diffItem.LeftItem != null)
				{
					INWLItem nwlItem = diffItem.LeftItem as INWLItem;
                    Debug.Assert(nwlItem != null);

                    INWLItem curItem = inwLeft.GetItemById(nwlItem.Id);
                    if (curItem == null)
						continue;

					switch (diffItem.DiffState)
					{
						case DiffState.Added:
							(curItem as IModification).Added = true;
							break;
						case DiffState.Changed:
							(curItem as IModification).Changed = true;
							break;
					}
				}
				else if (diffItem.DiffState == DiffState.Deleted)
				{
                    // A deleted entry has no left item, so the code looks for an anchor on the
                    // left. It climbs the right item's ancestors until one has a left counterpart
                    // with the same Id that the comparer calls equal. parent and indexInParent
                    // then describe the last ancestor found, and parentFirst the deleted item's
                    // immediate parent.
                    INWLItem parent = null;
					INWLItem otherParent = null;
					int indexInParent = -1;
					INWLItem otherRin = null;

					if (diffItem.RightItem != null)
					{
						INWLItem nwlItem = diffItem.RightItem as INWLItem;
						Debug.Assert(nwlItem != null);

                        INWLItem rin = nwlItem;
						bool first = true;
                        INWLItem parentFirst = null;

                        while (true)
						{
							INWLItem rightItem = _inwRight.GetItemById(rin.Id);
							if (rightItem == null)
								break;

							INWLElementExplorer iee = APEnvironment.CreateElementExplorer();
							iee.Find(rightItem.Id, _inwRight);
							parent = iee.Parent;
							indexInParent = iee.IndexInParent;
							
							if (parent == null)
								break;
							
							if (first)
							{
								parentFirst = parent;
								first = false;
							}
							
							otherParent = inwLeft.GetItemById(parent.Id);
							if (otherParent != null && Equals(otherParent, parent, _bIgnoreWhitespace, _bIgnoreComments, false))
							{
								break;
							}
							
							rin = parent;
						}

						// Without an anchor parent, an assignment falls back to the left
						// counterpart of its RValue, and a demux to the counterpart of its input.
						// A left demux with no input is not used as that counterpart.
						if (otherParent == null)
						{
							nwlItem = diffItem.RightItem as INWLItem;
							rin = nwlItem;

							// Prüfe ob rechter Knoten Assignment ist
							if (rin is IBoxTreeAssign)
							{
								IBoxTree rin_RValue = (nwlItem as IBoxTreeAssign).RValue;

                                otherRin = inwLeft.GetItemById(rin_RValue.Id);
                                // Sonderfall lin RValue ist IBoxTreeDemux ohne Input
								if (otherRin is IBoxTreeDemux && (otherRin as IBoxTreeDemux).Input == null)
									otherRin = null;
							}
							else if (rin is IBoxTreeDemux)
							{
								IBoxTreeDemux d = rin as IBoxTreeDemux;
								if (d.Input != null)
								{
									IBoxTree dInput = d.Input;

                                    otherRin = inwLeft.GetItemById(dInput.Id);
								}
							}

						}

						if (otherParent != null)
						{
							// Example for a box anchor: a deletion at index 2 marks the left box's
							// input 2 as DeletedAfter, but only if that box has at least three
							// inputs.
							if (indexInParent > -1)
							{
								if (otherParent is IBoxTreeBox)
								{
									IBoxTreeBox otherParentCasted = otherParent as IBoxTreeBox;
									if (otherParentCasted.InputItemList.Length > indexInParent)
										(otherParentCasted.InputItemList[indexInParent] as IModification).DeletedAfter = true;
								}
								else if (otherParent is IBoxTreeAssign)
								{
									IBoxTreeAssign otherParentCasted = otherParent as IBoxTreeAssign;
									if (Equals(otherParent, parentFirst, _bIgnoreWhitespace, _bIgnoreComments, false))
									{
										// Worked example: with two outputs and indexInParent 2,
										// the check passes (2 >= 2), so output 1 is compared with
										// the right parent's output 1 and, if equal, gets
										// DeletedAfter. With indexInParent 0, output 0 gets
										// DeletedBefore.
										if (diffItem.RightItem is IOperand && otherParentCasted.Outputs.List.Length >= indexInParent && otherParentCasted.Outputs.List.Length > 0)
										{
											if (indexInParent == 0)
											{
												(otherParentCasted.Outputs.List[0] as IModification).DeletedBefore = true;
											}
											else if (Equals(otherParentCasted.Outputs.List[indexInParent - 1], (parent as IBoxTreeAssign).Outputs.List[indexInParent - 1], _bIgnoreWhitespace, _bIgnoreComments, false))
											{
												(otherParentCasted.Outputs.List[indexInParent - 1] as IModification).DeletedAfter = true;
											}
										}
										// A deleted box under an assignment marks the assignment
										// DeletedBefore, both when the anchor is the immediate
										// parent and when it is not.
										if (diffItem.RightItem is IBoxTreeBox)
											(otherParentCasted as IModification).DeletedBefore = true;
									}
									else
									{
										if (diffItem.RightItem is IBoxTreeBox)
											(otherParentCasted as IModification).DeletedBefore = true;			// bei in-line Box
									}
								}
							}
						}
						else if (otherRin != null)
						{
							(otherRin as IModification).DeletedAfter = true;
						}
						else
						{
							// Last resort: if nothing anchors the deletion and the left network
							// has no items, the network itself carries the DeletedAfter marker.
							if (_inwLeft.NetworkItemCount == 0)
								(_inwLeft as IModification).DeletedAfter = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each entry's right item is found by Id and cleared first, so earlier flags do not
		/// linger. It is then flagged Added or Deleted; Changed entries end up with no flag on this
		/// side.
		/// </summary>
		internal void ShowChangesRightNetwork(INetwork inw)
		{
			for (int i = 0; i < _diffItems.Length; i++)
			{
				IDiffItem diffItem = _diffItems[i];
                                
				if (diffItem.RightItem != null)
				{
					INWLItem nwlItem = diffItem.RightItem as INWLItem;
					Debug.Assert(nwlItem != null);

                    INWLItem curItem = inw.GetItemById(nwlItem.Id);
                    if (curItem == null)
						continue;

                    ModificationsClearer.ClearModification(curItem as IModification);
                    switch (diffItem.DiffState)
					{
						case DiffState.Added:
							(curItem as IModification).Added = true;
							break;
						case DiffState.Deleted:
							(curItem as IModification).Deleted = true;
							break;
						default:
							break;
					}
				}
			}
		}
	}
}
