/*
 * Describes one entry of the network editor's toolbox and also holds the fixed catalog of entries
 * as shared static instances, grouped by category. Each instance gets its name, description, icon,
 * category, box flag and a default enabled flag once in a constructor and only exposes them
 * through the read-only IToolBoxItem properties. Enabled is the exception: each read looks at the
 * editor currently in front, its view, whether it is a safety editor and whether its adapter marks
 * a safety basic POU, and it can override the stored flag. Equality and hashing use only the name
 * and the category text, so entries that share a name but sit in categories with different text
 * stay distinct.
 */
using PELTELOR.ElreVia.ToolBox;
using System.Diagnostics.CodeAnalysis;

namespace PELTELOR.ElreVia.NWLEditor
{
#pragma warning disable S3928
	/// <summary>
	/// This class represents an item of the toolbox.
	/// </summary>
	[System.Serializable]
	public class NWLToolBoxItem : IToolBoxItem
	{
		/// <summary>
		/// Text returned by Description; it is set only by the constructors and has no setter, so
		/// it is fixed for the life of the instance.
		/// </summary>
		private string _stDescription;
		/// <summary>
		/// Returned by Name, used as half of the identity in Equals and GetHashCode, and compared
		/// against the Strings tool names in Enabled's safety basic rules; it must be non-null,
		/// because GetHashCode calls GetHashCode on it.
		/// </summary>
		private string _stName;
		/// <summary>
		/// Stored default for Enabled. It is only the result when no editor rule decides first, and
		/// a missing front editor overrides it with false.
		/// </summary>
		private bool _bEnabled;
		/// <summary>
		/// Returned by IsBox; the four-argument constructor always sets it to true.
		/// </summary>
		private bool _bIsBox;
		/// <summary>
		/// Kept as the concrete category type so Equals and GetHashCode can read its Text; it must
		/// be non-null for both of them.
		/// </summary>
		private NWLToolBoxCategory _category;
		/// <summary>
		/// One icon that serves both SmallIcon and LargeIcon.
		/// </summary>
		private System.Drawing.Icon _smallIcon;

		/// <summary>
		/// <para> Constructor </para>
		/// </summary>
		/// <param name="stDescription">Description</param>
		/// <param name="stName">Name</param>
		/// <param name="bEnabled">Enabled</param>
		/// <param name="bIsBox">IsBox</param>
		/// <param name="smallIcon">Icon (small)</param>
		/// <param name="category">Category</param>
		public NWLToolBoxItem(string stDescription, string stName, bool bEnabled, bool bIsBox, System.Drawing.Icon smallIcon, NWLToolBoxCategory category)
		{
			// Stores every argument exactly as given, with no checks; a null name or category is
			// accepted here and only shows up as an exception once Equals or GetHashCode runs.
			_stDescription = stDescription;
			_stName = stName;
			_bEnabled = bEnabled;
			_bIsBox = bIsBox;
			_smallIcon = smallIcon;
			_category = category;
		}

		/// <summary>
		/// <para> Constructor </para>
		/// </summary>
		/// <param name="stDescription">Description</param>
		/// <param name="stName">Name</param>
		/// <param name="smallIcon">Icon (small)</param>
		/// <param name="category">Category</param>
		public NWLToolBoxItem(string stDescription, string stName, System.Drawing.Icon smallIcon, NWLToolBoxCategory category)
		{
			// Same as the full constructor, but enabled and box both default to true; every static
			// catalog entry in this class uses the six-argument form instead.
			_stDescription = stDescription;
			_stName = stName;
			_bEnabled = true;
			_bIsBox = true;
			_smallIcon = smallIcon;
			_category = category;
		}

		#region IToolBoxItem Members

		/// <summary>
		/// <para> Returns the large Icon. </para>
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			// No separate large icon is stored, so both sizes return the same icon object.
			get { return SmallIcon; }
		}

		/// <summary>
		/// <para> Returns the description string. </para>
		/// </summary>
		public string Description
		{
			get
			{
				return _stDescription;
			}
		}

		/// <summary>
		/// <para> Returns the text of the item. </para>
		/// </summary>
		public string Name
		{
			get
			{
				// This name is also the identity key that Equals and Enabled's name comparisons
				// use, so renaming a Strings resource changes both matching and equality.
				return _stName;
			}
		}

		/// <summary>
		/// <para> Returns true, if the item is draggable, false, if not. </para>
		/// </summary>
		public bool Draggable
		{
			get
			{
				// Constant for every item and independent of Enabled, so a disabled item still
				// reports itself as draggable.
				return true;
			}
		}

		/// <summary>
		/// <para> Returns enabled property of the item. </para>
		/// </summary>
		public bool Enabled
		{
			// Recomputed on every read from the editor in front, so the result changes when the
			// user switches editors or views; callers that cache it can show stale state.
			get
			{
				// Especially for SF POUs -> give the legal names back..
				NWLEditor ed = Common.NWLEditorInFront;
				// With no editor in front, every item is disabled, even those built with the
				// enabled flag set to true.
				if (ed == null)
					return false;

				// This shortcut applies only when Ad.IsSafetyEditor is false. It covers three
				// cases: in the ladder view, every item outside the ladder category; in the FBD
				// view, every item; in the IL view, only the Network item. Anything else
				// falls through to the safety basic checks below and then to the stored flag.
				if (!Ad.IsSafetyEditor)
					if ((ed.View == NWLDisplayMode.LD && Category != NWLToolBoxCategory.LadderElements) ||
						(ed.View == NWLDisplayMode.FBD || (ed.View == NWLDisplayMode.IL && this == Network)))
						return _bEnabled;

				// Any exception raised while reading the adapter or the category is swallowed, and
				// the getter then falls back to the stored flag.
				try
				{
					// For Safety basic POUs - only fbs allowed and certain tools from Hardware list
					if (ed.Adapter.IsSafetyBasicPOUObject)
					{
						// A category counts as FunctionBlocks if it is that static instance or if
						// both its Text and its Description match it; the same two-way test is
						// used for every category below. All FunctionBlocks items, including the
						// SF_ safety blocks, are enabled here.
						if (Category == NWLToolBoxCategory.FunctionBlocks || (Category.Text == NWLToolBoxCategory.FunctionBlocks.Text && Category.Description == NWLToolBoxCategory.FunctionBlocks.Description))
							return true;
						// All MathOperators entries, arithmetic and comparisons alike (Add2, Sub,
						// Div, Eq, Ge and the rest), are disabled in a safety basic POU.
						if (Category == NWLToolBoxCategory.MathOperators || (Category.Text == NWLToolBoxCategory.MathOperators.Text && Category.Description == NWLToolBoxCategory.MathOperators.Description))
							return false;
						// General items are enabled in a safety basic POU, except the two names
						// checked next; for example Network, Assignment, Input, EmptyBox, Branch
						// and Execute pass.
						if (Category == NWLToolBoxCategory.General || (Category.Text == NWLToolBoxCategory.General.Text && Category.Description == NWLToolBoxCategory.General.Description))
						{
							// The match is by name, not by instance; any General item whose name
							// equals the Return or Jump tool name is blocked.
							if (_stName == Strings.NWLReturnTool_Name || _stName == Strings.NWLJumpTool_Name)
								return false;

							return true;
						}
						// In StandardFBs, SF_CTD, SF_CTUD, SF_CTU, SF_TOF, SF_TON and SF_TP stay
						// enabled, while the four names listed next are disabled.
						if (Category == NWLToolBoxCategory.StandardFBs || (Category.Text == NWLToolBoxCategory.StandardFBs.Text && Category.Description == NWLToolBoxCategory.StandardFBs.Description))
						{
							if (_stName != Strings.NWLSF_F_TRIGTool_Name && _stName != Strings.NWLSF_R_TRIGTool_Name && _stName != Strings.NWLSF_RSTool_Name && _stName != Strings.NWLSF_SRTool_Name)
								return true;

							return false;
						}
						// Only reached for categories without a rule above, such as
						// BooleanOperators, OtherOperators and LadderElements. There, only the
						// And2, And3, Or2 and Or3 names pass; for example Xor2, Not, Sel, Mux,
						// Contact and Coil return false.
						if (_stName == Strings.NWLAnd2Tool_Name || _stName == Strings.NWLAnd3Tool_Name || _stName == Strings.NWLOr2Tool_Name || _stName == Strings.NWLOr3Tool_Name)
							return true;

						return false;
					}
				}
				catch { }

				// Reached when the adapter does not mark a safety basic POU, or after a swallowed
				// exception. Every static catalog entry was built with enabled set to true, so for
				// those entries this returns true.
				return _bEnabled;
			}
		}

		/// <summary>
		/// <para> Returns true, if the item is a Box or false, if not. </para>
		/// </summary>
		public bool IsBox
		{
			get
			{
				// Fixed at construction; in the catalog, network-level, jump, return, branch and
				// ladder contact and coil entries are not boxes.
				return _bIsBox;
			}
		}

		/// <summary>
		/// <para> Returns the small Icon. </para>
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return _smallIcon;
			}
		}

		/// <summary>
		/// <para> Returns the Category. </para>
		/// </summary>
		public IToolBoxCategory Category
		{
			get
			{
				// Exposed as the interface type; Enabled compares it with the NWLToolBoxCategory
				// statics and falls back to comparing Text and Description.
				return _category;
			}
		}


		#endregion

		/// <summary>
		/// Determines whether the specified object is the same
		/// </summary>
		public override bool Equals(object obj)
		{
			// Returns false for null and for any object that is not an NWLToolBoxItem.
			NWLToolBoxItem other = obj as NWLToolBoxItem;
			if (other == null) return false;

			// Description, icon and flags are ignored, so two instances with the same name and
			// category text are equal. Ton and LDTon share a name but use FunctionBlocks and
			// LadderElements, so they are equal only if those categories have the same Text. The
			// this == Network test in Enabled does not use this method: the class defines no ==
			// operator, so that test compares references.
			return other._stName == _stName && other._category.Text == _category.Text;
		}

		/// <summary>
		/// Returns the hash code
		/// </summary>
		public override int GetHashCode()
		{
			// Uses the same two fields as Equals, so equal items always get equal hashes; XOR of
			// the two hashes keeps the result within int range without overflow concerns.
			return _stName.GetHashCode() ^ _category.Text.GetHashCode();
		}

		#region network

		/// <summary>
		/// Network-level insertion tool in General, not a box. Enabled's IL-view shortcut compares
		/// against this exact instance, and LDNetwork reuses its name, description and icon under
		/// LadderElements.
		/// </summary>
		public readonly static NWLToolBoxItem Network = new NWLToolBoxItem(Strings.NWLNetworkTool_Description, Strings.NWLNetworkTool_Name, true, false, Icons.NWLInsertNetworkSmall, NWLToolBoxCategory.General);

		/// <summary>
		/// General, not a box; enabled in a safety basic POU because its name is neither Return nor
		/// Jump.
		/// </summary>
		public readonly static NWLToolBoxItem Assignment = new NWLToolBoxItem(Strings.NWLAssignTool_Description, Strings.NWLAssignTool_Name, true, false, Icons.NWLAssignSmall, NWLToolBoxCategory.General);

		/// <summary>
		/// Blocked in a safety basic POU by the General rule's name check; LDJump shares this name
		/// but is blocked through the final name check instead.
		/// </summary>
		public readonly static NWLToolBoxItem Jump = new NWLToolBoxItem(Strings.NWLJumpTool_Description, Strings.NWLJumpTool_Name, true, false, Icons.NWLJumpSmall, NWLToolBoxCategory.General);

		/// <summary>
		/// Blocked in a safety basic POU the same way as Jump; LDReturn shares this name.
		/// </summary>
		public readonly static NWLToolBoxItem Return = new NWLToolBoxItem(Strings.NWLReturnTool_Description, Strings.NWLReturnTool_Name, true, false, Icons.NWLReturnSmall, NWLToolBoxCategory.General);

		/// <summary>
		/// General, not a box; allowed in a safety basic POU.
		/// </summary>
		public readonly static NWLToolBoxItem Input = new NWLToolBoxItem(Strings.NWLInputTool_Description, Strings.NWLInputTool_Name, true, false, Icons.NWLInsertInputSmall, NWLToolBoxCategory.General);

		/// <summary>
		/// A General entry that is a box; allowed in a safety basic POU like the other General
		/// entries.
		/// </summary>
		public readonly static NWLToolBoxItem EmptyBox = new NWLToolBoxItem(Strings.NWLEmptyBoxTool_Description, Strings.NWLEmptyBoxTool_Name, true, true, Icons.NWLBoxEmptySmall, NWLToolBoxCategory.General);

		/// <summary>
		/// Box variant of EmptyBox with its own name, so Equals treats the two as different items.
		/// </summary>
		public readonly static NWLToolBoxItem EmptyBoxEnEno = new NWLToolBoxItem(Strings.NWLEmptyBoxEnEnoTool_Description, Strings.NWLEmptyBoxEnEnoTool_Name, true, true, Icons.NWLBoxEmptyEnEnoSmall, NWLToolBoxCategory.General);

		/// <summary>
		/// General, not a box; LDBranch reuses this name under LadderElements.
		/// </summary>
		public readonly static NWLToolBoxItem Branch = new NWLToolBoxItem(Strings.NWLBranchTool_Description, Strings.NWLBranchTool_Name, true, false, Icons.NWLBranchSmall, NWLToolBoxCategory.General);

		#endregion

		#region Operators


		/// <summary>
		/// And2, And3, Or2 and Or3 are the only BooleanOperators that the final name check in
		/// Enabled lets through in a safety basic POU.
		/// </summary>
		public readonly static NWLToolBoxItem And2 = new NWLToolBoxItem(Strings.NWLAnd2Tool_Description, Strings.NWLAnd2Tool_Name, true, true, Icons.NWLAnd2Small, NWLToolBoxCategory.BooleanOperators);

		public readonly static NWLToolBoxItem And3 = new NWLToolBoxItem(Strings.NWLAnd3Tool_Description, Strings.NWLAnd3Tool_Name, true, true, Icons.NWLAnd3Small, NWLToolBoxCategory.BooleanOperators);

		public readonly static NWLToolBoxItem Or2 = new NWLToolBoxItem(Strings.NWLOr2Tool_Description, Strings.NWLOr2Tool_Name, true, true, Icons.NWLOr2Small, NWLToolBoxCategory.BooleanOperators);

		public readonly static NWLToolBoxItem Or3 = new NWLToolBoxItem(Strings.NWLOr3Tool_Description, Strings.NWLOr3Tool_Name, true, true, Icons.NWLOr3Small, NWLToolBoxCategory.BooleanOperators);

		/// <summary>
		/// Not one of the four names the final check allows, so it is disabled in a safety basic
		/// POU.
		/// </summary>
		public readonly static NWLToolBoxItem Xor2 = new NWLToolBoxItem(Strings.NWLXor2Tool_Description, Strings.NWLXor2Tool_Name, true, true, Icons.NWLXor2Small, NWLToolBoxCategory.BooleanOperators);

		/// <summary>
		/// Like Xor2, it falls to the final name check and is disabled in a safety basic POU.
		/// </summary>
		[SuppressMessage("AP.Naming", "AvoidReservedWords", Justification="// CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem Not = new NWLToolBoxItem(Strings.NWLNotTool_Description, Strings.NWLNotTool_Name, true, true, Icons.NWLNotSmall, NWLToolBoxCategory.BooleanOperators);


		/// <summary>
		/// Arithmetic entries share the MathOperators category, so the category rule disables all
		/// of them at once in a safety basic POU.
		/// </summary>
		public readonly static NWLToolBoxItem Add2 = new NWLToolBoxItem(Strings.NWLAdd2Tool_Description, Strings.NWLAdd2Tool_Name, true, true, Icons.NWLAdd2Small, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Add3 = new NWLToolBoxItem(Strings.NWLAdd3Tool_Description, Strings.NWLAdd3Tool_Name, true, true, Icons.NWLAdd3Small, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Sub = new NWLToolBoxItem(Strings.NWLSubTool_Description, Strings.NWLSubTool_Name, true, true, Icons.NWLSubSmall, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Mul = new NWLToolBoxItem(Strings.NWLMulTool_Description, Strings.NWLMulTool_Name, true, true, Icons.NWLMulSmall, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Div = new NWLToolBoxItem(Strings.NWLDivTool_Description, Strings.NWLDivTool_Name, true, true, Icons.NWLDivSmall, NWLToolBoxCategory.MathOperators);


		/// <summary>
		/// Comparison entries also sit in MathOperators, not in a category of their own, so they
		/// are disabled together with the arithmetic ones.
		/// </summary>
		public readonly static NWLToolBoxItem Eq = new NWLToolBoxItem(Strings.NWLEqTool_Description, Strings.NWLEqTool_Name, true, true, Icons.NWLEqSmall, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Ne = new NWLToolBoxItem(Strings.NWLNeTool_Description, Strings.NWLNeTool_Name, true, true, Icons.NWLNeSmall, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Lt = new NWLToolBoxItem(Strings.NWLLtTool_Description, Strings.NWLLtTool_Name, true, true, Icons.NWLLtSmall, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Le = new NWLToolBoxItem(Strings.NWLLeTool_Description, Strings.NWLLeTool_Name, true, true, Icons.NWLLeSmall, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Gt = new NWLToolBoxItem(Strings.NWLGtTool_Description, Strings.NWLGtTool_Name, true, true, Icons.NWLGtSmall, NWLToolBoxCategory.MathOperators);

		public readonly static NWLToolBoxItem Ge = new NWLToolBoxItem(Strings.NWLGeTool_Description, Strings.NWLGeTool_Name, true, true, Icons.NWLGeSmall, NWLToolBoxCategory.MathOperators);

		#endregion

		#region Misc

		/// <summary>
		/// OtherOperators has no rule of its own in Enabled, so Sel, Mux, Limit, ConversionBox and
		/// Move reach the final name check and are disabled in a safety basic POU.
		/// </summary>
		public readonly static NWLToolBoxItem Sel = new NWLToolBoxItem(Strings.NWLSelTool_Description, Strings.NWLSelTool_Name, true, true, Icons.NWLSelSmall, NWLToolBoxCategory.OtherOperators);

		public readonly static NWLToolBoxItem Mux = new NWLToolBoxItem(Strings.NWLMuxTool_Description, Strings.NWLMuxTool_Name, true, true, Icons.NWLMuxSmall, NWLToolBoxCategory.OtherOperators);

		public readonly static NWLToolBoxItem Limit = new NWLToolBoxItem(Strings.NWLLimitTool_Description, Strings.NWLLimitTool_Name, true, true, Icons.NWLLimitSmall, NWLToolBoxCategory.OtherOperators);

		public readonly static NWLToolBoxItem ConversionBox = new NWLToolBoxItem(Strings.NWLConversionBoxTool_Description, Strings.NWLConversionBoxTool_Name, true, true, Icons.NWLBoxConversionSmall, NWLToolBoxCategory.OtherOperators);

		/// <summary>
		/// LDMove reuses this name and icon under LadderElements.
		/// </summary>
		public readonly static NWLToolBoxItem Move = new NWLToolBoxItem(Strings.NWLMoveTool_Description, Strings.NWLMoveTool_Name, true, true, Icons.NWLMoveSmall, NWLToolBoxCategory.OtherOperators);

		#endregion

		#region Function blocks

		/// <summary>
		/// Classic function blocks in FunctionBlocks, which the first safety basic rule enables
		/// outright.
		/// </summary>
		public readonly static NWLToolBoxItem Rtrig = new NWLToolBoxItem(Strings.NWLRtrigTool_Description, Strings.NWLRtrigTool_Name, true, true, Icons.NWLRtrigSmall , NWLToolBoxCategory.FunctionBlocks);

		public readonly static NWLToolBoxItem Ftrig = new NWLToolBoxItem(Strings.NWLFtrigTool_Description, Strings.NWLFtrigTool_Name, true, true, Icons.NWLFtrigSmall, NWLToolBoxCategory.FunctionBlocks);


		/// <summary>
		/// Rs and Sr are enabled in a safety basic POU through their category, while the
		/// StandardFBs versions SF_RS and SF_SR are disabled by name.
		/// </summary>
		public readonly static NWLToolBoxItem Rs = new NWLToolBoxItem(Strings.NWLRsTool_Description, Strings.NWLRsTool_Name, true, true, Icons.NWLRsSmall, NWLToolBoxCategory.FunctionBlocks);

		public readonly static NWLToolBoxItem Sr = new NWLToolBoxItem(Strings.NWLSrTool_Description, Strings.NWLSrTool_Name, true, true, Icons.NWLSrSmall, NWLToolBoxCategory.FunctionBlocks);


		/// <summary>
		/// LDTon reuses this name, description and icon under LadderElements.
		/// </summary>
		public readonly static NWLToolBoxItem Ton = new NWLToolBoxItem(Strings.NWLTonTool_Description, Strings.NWLTonTool_Name, true, true, Icons.NWLTonSmall, NWLToolBoxCategory.FunctionBlocks);

		public readonly static NWLToolBoxItem Tof = new NWLToolBoxItem(Strings.NWLTofTool_Description, Strings.NWLTofTool_Name, true, true, Icons.NWLTofSmall, NWLToolBoxCategory.FunctionBlocks);


		/// <summary>
		/// Ctu and Ctd have ladder twins, LDCtu and LDCtd, with the same names.
		/// </summary>
		public readonly static NWLToolBoxItem Ctu = new NWLToolBoxItem(Strings.NWLCtuTool_Description, Strings.NWLCtuTool_Name, true, true, Icons.NWLCtuSmall, NWLToolBoxCategory.FunctionBlocks);

		public readonly static NWLToolBoxItem Ctd = new NWLToolBoxItem(Strings.NWLCtdTool_Description, Strings.NWLCtdTool_Name, true, true, Icons.NWLCtdSmall, NWLToolBoxCategory.FunctionBlocks);

		#endregion

		#region Ladder diagram elements

		/// <summary>
		/// In the ladder view of a non-safety editor, items outside LadderElements return the
		/// stored flag directly, while these entries go on to the later checks. LDNetwork is a
		/// separate instance from Network, so the IL-view test in Enabled does not match it.
		/// </summary>
		public readonly static NWLToolBoxItem LDNetwork = new NWLToolBoxItem(Strings.NWLNetworkTool_Description, Strings.NWLNetworkTool_Name, true, false, Icons.NWLInsertNetworkSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Contacts and coils are not boxes; in a safety basic POU they reach the final name check
		/// and are disabled.
		/// </summary>
		public readonly static NWLToolBoxItem Contact = new NWLToolBoxItem(Strings.NWLContactTool_Description, Strings.NWLContactTool_Name, true, false, Icons.NWLContactSmall, NWLToolBoxCategory.LadderElements);

		public readonly static NWLToolBoxItem ContactNegated = new NWLToolBoxItem(Strings.NWLContactNegatedTool_Description, Strings.NWLContactNegatedTool_Name, true, false, Icons.NWLContactNegatedSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Uses the icon named for placing a contact in parallel below.
		/// </summary>
		public readonly static NWLToolBoxItem ContactParallel = new NWLToolBoxItem(Strings.NWLContactParallelTool_Description, Strings.NWLContactParallelTool_Name, true, false, Icons.NWLContactParallelBelowSmall, NWLToolBoxCategory.LadderElements);

		public readonly static NWLToolBoxItem ContactParallelNegated = new NWLToolBoxItem(Strings.NWLContactParallelNegatedTool_Description, Strings.NWLContactParallelNegatedTool_Name, true, false, Icons.NWLContactParallelNegatedSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Coil, CoilSet and CoilReset differ only in name, description and icon.
		/// </summary>
		public readonly static NWLToolBoxItem Coil = new NWLToolBoxItem(Strings.NWLCoilTool_Description, Strings.NWLCoilTool_Name, true, false, Icons.NWLCoilSmall, NWLToolBoxCategory.LadderElements);

		public readonly static NWLToolBoxItem CoilSet = new NWLToolBoxItem(Strings.NWLCoilSetTool_Description, Strings.NWLCoilSetTool_Name, true, false, Icons.NWLCoilSetSmall, NWLToolBoxCategory.LadderElements);

		public readonly static NWLToolBoxItem CoilReset = new NWLToolBoxItem(Strings.NWLCoilResetTool_Description, Strings.NWLCoilResetTool_Name, true, false, Icons.NWLCoilResetSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Box versions of the timer and counter blocks for the ladder category; being in
		/// LadderElements, they are disabled in a safety basic POU, unlike Ton and the other
		/// FunctionBlocks entries.
		/// </summary>
		public readonly static NWLToolBoxItem LDTon = new NWLToolBoxItem(Strings.NWLTonTool_Description, Strings.NWLTonTool_Name, true, true, Icons.NWLTonSmall, NWLToolBoxCategory.LadderElements);

		public readonly static NWLToolBoxItem LDTof = new NWLToolBoxItem(Strings.NWLTofTool_Description, Strings.NWLTofTool_Name, true, true, Icons.NWLTofSmall, NWLToolBoxCategory.LadderElements);

		public readonly static NWLToolBoxItem LDCtu = new NWLToolBoxItem(Strings.NWLCtuTool_Description, Strings.NWLCtuTool_Name, true, true, Icons.NWLCtuSmall, NWLToolBoxCategory.LadderElements);

		public readonly static NWLToolBoxItem LDCtd = new NWLToolBoxItem(Strings.NWLCtdTool_Description, Strings.NWLCtdTool_Name, true, true, Icons.NWLCtdSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Same name as Move, but its LadderElements category makes it a separate item for Equals
		/// if the category texts differ.
		/// </summary>
		public readonly static NWLToolBoxItem LDMove = new NWLToolBoxItem(Strings.NWLMoveTool_Description, Strings.NWLMoveTool_Name, true, true, Icons.NWLMoveSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Same name as Jump; since it is in LadderElements it skips the General rule and is
		/// disabled by the final name check.
		/// </summary>
		public readonly static NWLToolBoxItem LDJump = new NWLToolBoxItem(Strings.NWLJumpTool_Description, Strings.NWLJumpTool_Name, true, false, Icons.NWLJumpSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Same name as Return; disabled in a safety basic POU through the final name check.
		/// </summary>
		public readonly static NWLToolBoxItem LDReturn = new NWLToolBoxItem(Strings.NWLReturnTool_Description, Strings.NWLReturnTool_Name, true, false, Icons.NWLReturnSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Same name as Branch, not a box, in LadderElements.
		/// </summary>
		public readonly static NWLToolBoxItem LDBranch = new NWLToolBoxItem(Strings.NWLBranchTool_Description, Strings.NWLBranchTool_Name, true, false, Icons.NWLBranchSmall, NWLToolBoxCategory.LadderElements);

		/// <summary>
		/// Ladder-only entry with no General counterpart.
		/// </summary>
		public readonly static NWLToolBoxItem LDBranchPoint = new NWLToolBoxItem(Strings.NWLBranchPointTool_Description, Strings.NWLBranchPointTool_Name, true, false, Icons.NWLBranchPointSmall, NWLToolBoxCategory.LadderElements);

		#endregion

		#region Safety related
		/// <summary>
		/// Every safety block in this group is in FunctionBlocks and uses the same safety icon, so
		/// they are told apart only by name and description; all of them are enabled in a safety
		/// basic POU.
		/// </summary>
		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_Antivalent = new NWLToolBoxItem(Strings.NWLSF_AntivalentTool_Description, Strings.NWLSF_AntivalentTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		/// <summary>
		/// Same category and icon as the other safety blocks, so it follows the same Enabled rules.
		/// </summary>
		public readonly static NWLToolBoxItem SF_EDM = new NWLToolBoxItem(Strings.NWLSF_EDMTool_Description, Strings.NWLSF_EDMTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_EmergencyStop = new NWLToolBoxItem(Strings.NWLSF_EmergencyStopTool_Description, Strings.NWLSF_EmergencyStopTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_EnableSwitch = new NWLToolBoxItem(Strings.NWLSF_EnableSwitchTool_Description, Strings.NWLSF_EnableSwitchTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_Equivalent = new NWLToolBoxItem(Strings.NWLSF_EquivalentTool_Description, Strings.NWLSF_EquivalentTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		public readonly static NWLToolBoxItem SF_ESPE = new NWLToolBoxItem(Strings.NWLSF_ESPETool_Description, Strings.NWLSF_ESPETool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_GuardLocking = new NWLToolBoxItem(Strings.NWLSF_GuardLockingTool_Description, Strings.NWLSF_GuardLockingTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_GuardMonitoring = new NWLToolBoxItem(Strings.NWLSF_GuardMonitoringTool_Description, Strings.NWLSF_GuardMonitoringTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_ModeSelector = new NWLToolBoxItem(Strings.NWLSF_ModeSelectorTool_Description, Strings.NWLSF_ModeSelectorTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_MutingPar = new NWLToolBoxItem(Strings.NWLSF_MutingParTool_Description, Strings.NWLSF_MutingParTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		/// <summary>
		/// A separate name from SF_MutingPar, so Equals and Enabled treat it as its own item.
		/// </summary>
		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_MutingPar_2Sensor = new NWLToolBoxItem(Strings.NWLSF_MutingPar_2SensorTool_Description, Strings.NWLSF_MutingPar_2SensorTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_MutingSeq = new NWLToolBoxItem(Strings.NWLSF_MutingSeqTool_Description, Strings.NWLSF_MutingSeqTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_OutControl = new NWLToolBoxItem(Strings.NWLSF_OutControlTool_Description, Strings.NWLSF_OutControlTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_SafetyRequest = new NWLToolBoxItem(Strings.NWLSF_SafetyRequestTool_Description, Strings.NWLSF_SafetyRequestTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_TestableSafetySensor = new NWLToolBoxItem(Strings.NWLSF_TestableSafetySensorTool_Description, Strings.NWLSF_TestableSafetySensorTool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_TwoHandControlTypeII = new NWLToolBoxItem(Strings.NWLSF_TwoHandControlTypeIITool_Description, Strings.NWLSF_TwoHandControlTypeIITool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);

		[SuppressMessage("AP.Naming", "PublicConstantStaticFieldName", Justification = "CDS-29517 (not fixed now, because test code might break)")]
		public readonly static NWLToolBoxItem SF_TwoHandControlTypeIII = new NWLToolBoxItem(Strings.NWLSF_TwoHandControlTypeIIITool_Description, Strings.NWLSF_TwoHandControlTypeIIITool_Name, true, true, Icons.NWLSafetySmall, NWLToolBoxCategory.FunctionBlocks);
		#endregion

		#region Safety-related Standard FBs

		/// <summary>
		/// StandardFBs entries reuse the icons of the classic blocks. SF_RS and SF_SR are among the
		/// four names the StandardFBs rule disables in a safety basic POU.
		/// </summary>
		public readonly static NWLToolBoxItem SF_RS = new NWLToolBoxItem(Strings.NWLSF_RSTool_Description, Strings.NWLSF_RSTool_Name, true, true, Icons.NWLRsSmall, NWLToolBoxCategory.StandardFBs);

		public readonly static NWLToolBoxItem SF_SR = new NWLToolBoxItem(Strings.NWLSF_SRTool_Description, Strings.NWLSF_SRTool_Name, true, true, Icons.NWLSrSmall, NWLToolBoxCategory.StandardFBs);

		/// <summary>
		/// SF_CTD, SF_CTUD, SF_CTU, SF_TOF, SF_TON and SF_TP are not on the StandardFBs block list,
		/// so they stay enabled in a safety basic POU.
		/// </summary>
		public readonly static NWLToolBoxItem SF_CTD = new NWLToolBoxItem(Strings.NWLSF_CTDTool_Description, Strings.NWLSF_CTDTool_Name, true, true, Icons.NWLCtdSmall, NWLToolBoxCategory.StandardFBs);

		public readonly static NWLToolBoxItem SF_CTUD = new NWLToolBoxItem(Strings.NWLSF_CTUDTool_Description, Strings.NWLSF_CTUDTool_Name, true, true, Icons.NWLCtudSmall, NWLToolBoxCategory.StandardFBs);

		public readonly static NWLToolBoxItem SF_CTU = new NWLToolBoxItem(Strings.NWLSF_CTUTool_Description, Strings.NWLSF_CTUTool_Name, true, true, Icons.NWLCtuSmall, NWLToolBoxCategory.StandardFBs);

		public readonly static NWLToolBoxItem SF_TOF = new NWLToolBoxItem(Strings.NWLSF_TOFTool_Description, Strings.NWLSF_TOFTool_Name, true, true, Icons.NWLTofSmall, NWLToolBoxCategory.StandardFBs);

		public readonly static NWLToolBoxItem SF_TON = new NWLToolBoxItem(Strings.NWLSF_TONTool_Description, Strings.NWLSF_TONTool_Name, true, true, Icons.NWLTonSmall, NWLToolBoxCategory.StandardFBs);

		public readonly static NWLToolBoxItem SF_TP = new NWLToolBoxItem(Strings.NWLSF_TPTool_Description, Strings.NWLSF_TPTool_Name, true, true, Icons.NWLTpSmall, NWLToolBoxCategory.StandardFBs);

		/// <summary>
		/// SF_F_TRIG and SF_R_TRIG are on the StandardFBs block list and are disabled in a safety
		/// basic POU, while Ftrig and Rtrig in FunctionBlocks stay enabled.
		/// </summary>
		public readonly static NWLToolBoxItem SF_F_TRIG = new NWLToolBoxItem(Strings.NWLSF_F_TRIGTool_Description, Strings.NWLSF_F_TRIGTool_Name, true, true, Icons.NWLFtrigSmall, NWLToolBoxCategory.StandardFBs);

		public readonly static NWLToolBoxItem SF_R_TRIG = new NWLToolBoxItem(Strings.NWLSF_R_TRIGTool_Description, Strings.NWLSF_R_TRIGTool_Name, true, true, Icons.NWLRtrigSmall, NWLToolBoxCategory.StandardFBs);


		#endregion

		/// <summary>
		/// General box entry with its own name and icon; since its name is neither Return nor Jump,
		/// it is enabled in a safety basic POU.
		/// </summary>
		public readonly static NWLToolBoxItem Execute = new NWLToolBoxItem(Strings.InsertExecuteBox_Description, Strings.InsertExecuteBox_Name, true, true, Icons.NWLBoxExecute, NWLToolBoxCategory.General);
	}
#pragma warning restore S3928
}
