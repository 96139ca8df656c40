/*
 * Defines text cell contexts that tell an editor whether a cell offers the input assistant and
 * which categories it offers, plus a fixed set of toolbox categories. The abstract base stores the
 * adapter, project handle and object guid passed to Initialize. Each subclass overrides
 * bInputAssistant and, in most cases, InputAssistantCategories, whose getter builds and configures
 * category objects anew on every read. VariableTextCellContext reads Adapter settings while
 * building its categories, so Initialize has to run before that getter is used.
 * BoxInstanceTextCellContext narrows the instance list through callbacks that compare each
 * variable's type with FilteredBoxType.
 */
using System;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Objects;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Views;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.NWLEditor
{
	#region class TextCellContext

	/// <summary>
	/// Base for all cell contexts: by default the assistant is off and the category list is empty;
	/// subclasses change either or both.
	/// </summary>
	public abstract class TextCellContext
	{
		#region fields

		protected int				_nProjectHandle;
		protected Guid				_guidObject;
		protected IAdapter			_adapter;

		public bool					_bNoHelpButton = false;

		#endregion

		#region methods

		/// <summary>
		/// Overwrites all three fields without checks, so a null adapter is stored as given and
		/// calling it again rebinds the context.
		/// </summary>
		public void Initialize(IAdapter adapter, int nProjectHandle, Guid guidObject)
		{
			_adapter = adapter;
			_nProjectHandle = nProjectHandle;
			_guidObject = guidObject;
		}

		public virtual IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{
				// Returns a fresh empty array rather than null, so callers can loop over the
				// result without a null check.
				return new IInputAssistantCategory[] {};
			}
		}

		public virtual bool bInputAssistant
		{
			get
			{
				// Subclasses that supply categories override this to return true.
				return false;
			}
		}
		#endregion

		#region properties

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _guidObject;
			}
		}

		public IAdapter Adapter
		{
			get
			{
				return _adapter;
			}
		}
		#endregion
	}
	#endregion

	#region class EmptyTextCellContext

	/// <summary>
	/// Adds nothing, so it keeps the base defaults: no assistant and no categories.
	/// </summary>
	public class EmptyTextCellContext : TextCellContext
	{
	}
	#endregion

	#region class BoxTypeTextCellContext

	/// <summary>
	/// Turns the assistant on but keeps the base's empty category list; FunctionBlockOnly is only
	/// stored and returned.
	/// </summary>
	public class BoxTypeTextCellContext : TextCellContext
	{
		private bool _bFunctionBlockOnly;

		public bool FunctionBlockOnly
		{
			get
			{
				return _bFunctionBlockOnly;
			}
			set
			{
				_bFunctionBlockOnly = value;
			}
		}

		public override bool bInputAssistant
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// Operator filter that rejects Assign, DerefAccess and AdrOfAccess; for example, Assign
		/// gives false, while any other operator gives true.
		/// </summary>
		private bool OnInputAssistantCallsAcceptFBDOperator(Operator op, string stOperator)
		{
			if(op == Operator.Assign) return false;

			if(op == Operator.DerefAccess) return false;

			if(op == Operator.AdrOfAccess) return false;

			return true;
		}
	}
	#endregion

	#region class BoxInstanceTextCellContext

	public class BoxInstanceTextCellContext : TextCellContext
	{
		/// <summary>
		/// Type that instance variables must match; while it is null, the variable callback accepts
		/// every variable.
		/// </summary>
		private ICompiledType _filteredBoxType;
		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{   
				// Exactly one category is returned: instance calls, with the two filters below
				// attached.
				IInputAssistantCategory[] cats = new IInputAssistantCategory[1];

				IInstanceCallsInputAssistantCategory instances = APEnvironment.CreateInstanceCallsInputAssistantCategory();
				instances.Name = Strings.Instances;
				((IInputAssistantCategory2)instances).SetFlag(CategoryFlags.CategoryExtendsBoxFlags, false);
				// The sub-signature callback always returns false, so no sub signature is ever
				// accepted from this category.
				instances.CallbackSubSignature = new AcceptSubSignatureEventHandler(OnInputAssistantInstanceCallsAcceptSubSignature);
				instances.CallbackVariable = new AcceptVariableEventHandler(OnInputAssistantInstanceCallsAcceptVariable);
				cats[0] = instances;
				return cats;
			}
		}

		#region input assistant

		/// <summary>
		/// Callback for filtering instance calls in the input assistant
		/// </summary>
		/// <param name="pcc">the precompile context</param>
		/// <param name="signature">the relevant signature</param>
		/// <param name="signSub">the relevant sub signature</param>
		/// <returns>true if the sub signature may be inserted</returns>
		private bool OnInputAssistantInstanceCallsAcceptSubSignature(
			IPreCompileContext pcc,	
			ISignature signature, ISignature signSub)
		{
			return false;
		}


		/// <summary>
		/// Callback for filtering variable instances in the input assistant
		/// </summary>
		/// <param name="pcc">the precompile context</param>
		/// <param name="signature">the relevant signature</param>
		/// <param name="variable">the relevant variable</param>
		/// <param name="signTopLevel">the top level signature</param>
		/// <param name="signCurrent">the current signature</param>
		/// <returns>true if variable may be inserted</returns>
		private bool OnInputAssistantInstanceCallsAcceptVariable(
			IPreCompileContext pcc,
			ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
		{
			// Without a filter type, or when the variable's type is not an ICompiledType2, control
			// reaches the final return true and the variable is shown.
			if(_filteredBoxType != null)
			{
				ICompiledType2 variableType = variable.Type as ICompiledType2;
				if(variableType != null)
				{
					// dereference pointers to arrays
					if(variableType.Class == TypeClass.Array) 
						variableType = (variableType as IArrayType).Base as ICompiledType2;
					else 
						if(variableType.Class == TypeClass.Pointer) 
						variableType = (variableType as IPointerType).Base as ICompiledType2;

					// By this point an array or pointer type has been replaced by its base type,
					// one level only, so every comparison below uses that element type.
					if(signCurrent.POUType == Operator.DERIVED)
					{
						// Filter self reference
						var selfRef = pcc.GetSignature(signCurrent.ParentObjectGuid);
						// Compares the upper-cased type name with the parent signature's name by
						// ordinal equality, so a type "myfb" matches only a signature named
						// exactly "MYFB".
						if(selfRef != null && variableType.ToString().ToUpperInvariant() == selfRef.Name)
							return true;
					}

					// works also for library type instances !
					if(variableType.IsEqual(_filteredBoxType))
						return true;

					// manual instances
					if (variableType.Class == TypeClass.Userdef)
					{
						// Only user-defined types reach the name-based checks; any other type that
						// failed IsEqual is rejected.
						var userDefType = variableType as IUserdefType2;
						if (userDefType != null && userDefType.NameExpression is ICompoAccessExpression)
						{
							// filter instances of a library type in the same library
							var compoAccess = userDefType.NameExpression as ICompoAccessExpression;
							// Variable typed through a qualified name: for a variable of type
							// Lib.FB and a filter printing as "FB", the right part "FB" matches,
							// ignoring case.
							if (String.Equals(_filteredBoxType.ToString(), compoAccess.Right.ToString(), StringComparison.OrdinalIgnoreCase))	// library type
								return true;
						}
					
						// aliasing to a library type in the same library
						userDefType = _filteredBoxType as IUserdefType2;
						// Reverse case: the filter is qualified, for example Lib.FB, and a
						// variable whose type prints as "fb" matches its right part.
						if (userDefType != null && userDefType.NameExpression is ICompoAccessExpression)
						{
							var compoAccess = userDefType.NameExpression as ICompoAccessExpression;
							if (compoAccess != null)
							{
								if (String.Equals(variableType.ToString(), compoAccess.Right.ToString(), StringComparison.OrdinalIgnoreCase))	// library type
									return true;

								// aliasing to an alias to a library type in the same library
								var left = compoAccess.Left.ToString();
								// A null precompile context skips the lookup, so the alias check
								// below cannot succeed.
								var aliasingSigns = pcc != null ? pcc.FindSignature(left) : null;
								// For a filter Alias.FB, a variable of type "Alias" is accepted
								// only if "Alias" resolves to exactly one signature and that
								// signature is a type definition.
								if (aliasingSigns != null && aliasingSigns.Length == 1 &&	// unique
									aliasingSigns[0].POUType == Operator.TypeDef &&
									String.Equals(variableType.ToString(), left, StringComparison.OrdinalIgnoreCase))	// library alias type
									return true;
							}
						}
					}

					// A user-defined type that passed none of the checks, or any non-user-defined
					// type, is hidden.
					return false;
				}				
			}

			return true;
		}

		#endregion

		public override bool bInputAssistant
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Setting this to null turns the variable filtering off.
		/// </summary>
		public ICompiledType FilteredBoxType
		{
			get
			{
				return _filteredBoxType;
			}
			set
			{
				_filteredBoxType = value;
			}
		}
	}
	#endregion

	#region class VariableTextCellContext

	public class VariableTextCellContext : TextCellContext
	{
		#region fields

		private bool _bLValue;
		#endregion

		#region methods

		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{
				// Categories are appended in order: variables (local only when separated), then
				// global variables, then keywords.
				LList<IInputAssistantCategory> cats = new LList<IInputAssistantCategory>();

				IVariablesInputAssistantCategory categoryVars = APEnvironment.CreateVariablesInputAssistantCategory();
				// The NoConstants flag is cleared only for l-values; otherwise the category keeps
				// its default setting.
				if (_bLValue)
				{
					((IInputAssistantCategory2)categoryVars).SetFlag(CategoryFlags.NoConstants, false);
				}
				((IInputAssistantCategory2)categoryVars).SetFlag(CategoryFlags.Namespaces, this.Adapter.InputAssistantEnableWithNamespace);
				((IInputAssistantCategory2)categoryVars).SetFlag(CategoryFlags.Addresses, this.Adapter.InputAssistantShowAddressColumn);
				
				cats.Add(categoryVars);

				// Without separation the single variables category keeps its default name and no
				// extra filter callbacks.
				if (this.Adapter.InputAssistantSeparateLocalAndGlobalVars)
				{
					categoryVars.Name = Strings.InputAssistantCategory_LocalVariables_Name;
	
					// Each callback is assigned only when the adapter supplies one, so a null
					// adapter callback leaves the category's own callback in place.
					if (this.Adapter.InputAssistantCallbackSignatureOnlyLocal != null)
						categoryVars.CallbackSignature = this.Adapter.InputAssistantCallbackSignatureOnlyLocal;
	
					if (this.Adapter.InputAssistantCallbackVariableOnlyLocal != null)
						categoryVars.CallbackVariable = this.Adapter.InputAssistantCallbackVariableOnlyLocal;
				
					IVariablesInputAssistantCategory catvarsg = APEnvironment.CreateVariablesInputAssistantCategory();
					catvarsg.Name = Strings.InputAssistantCategory_GlobalVariables_Name;
	
					if (this.Adapter.InputAssistantCallbackSignatureOnlyGlobal != null)
						catvarsg.CallbackSignature = this.Adapter.InputAssistantCallbackSignatureOnlyGlobal;
	
					if (this.Adapter.InputAssistantCallbackVariableOnlyLocal != null)
						catvarsg.CallbackVariable = this.Adapter.InputAssistantCallbackVariableOnlyLocal;

					((IInputAssistantCategory2)catvarsg).SetFlag(CategoryFlags.Namespaces, this.Adapter.InputAssistantEnableWithNamespace);
					((IInputAssistantCategory2)catvarsg).SetFlag(CategoryFlags.Addresses, this.Adapter.InputAssistantShowAddressColumn);

					cats.Add(catvarsg);
				}

				// The keywords category is the adapter's own object, not a new one, so each read
				// sets its hidden flag and operator callback again on that shared instance.
				if (this.Adapter.InputAssistantUseKeywordsInVariables)
				{
					// prepare category: Keywords
					IFBDImplementationKeywordsInputAssistantCategory keywordsCat = this.Adapter.InputAssistantKeywordsCategory;
					((IInputAssistantCategory2)keywordsCat).SetFlag(CategoryFlags.CategoryIsHidden, true);  // please keep it hidden as it can have drastic effects and is a-little-late-in-the-product-cycle i.e. "bug-threatening"
					// Attaches this class's filter, which rejects only Assign.
					keywordsCat.CallbackOperator = new AcceptOperatorEventHandler(OnInputAssistantCallsAcceptFBDOperator);
					cats.Add(keywordsCat);
				}

				return cats.ToArray();
			}
		}
		#endregion

		#region properties

		/// <summary>
		/// Chooses, through the categories getter, whether the NoConstants flag is cleared on the
		/// variables category.
		/// </summary>
		public bool IsLValue
		{
			get
			{
				return _bLValue;
			}
			set
			{
				_bLValue = value;
			}
		}

		#endregion

		public override bool bInputAssistant
		{
			get
			{
				return true;
			}
		}

		#region input assistant

		/// <summary>
		/// Callback for filtering operators in the input assistant
		/// </summary>
		/// <param name="op">the relevant operator</param>
		/// <param name="stOperator">the relevant operator as string</param>
		/// <returns>true if operator may be inserted</returns>
		private bool OnInputAssistantCallsAcceptFBDOperator(Operator op, string stOperator)
		{
			// Assign gives false; every other operator, including DerefAccess, gives true.
			if(op == Operator.Assign) return false;

			return true;
		}

		#endregion
	}
	#endregion

	#region class LabelTextCellContext

	public class LabelTextCellContext : TextCellContext
	{
		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{
				// A single labels category with default settings, built anew on each read.
				return new IInputAssistantCategory[] {APEnvironment.CreateLabelsInputAssistantCategory()};
			}
		}

		public override bool bInputAssistant
		{
			get
			{
				return true;
			}
		}
	}
	#endregion

	#region class ILOperandTextCellContext

	public class ILOperandTextCellContext : TextCellContext
	{
		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{
				// Three categories with default settings, in this order: variables, POUs, instance
				// calls.
				return new IInputAssistantCategory[] 
				{
					// can be used to open struct variables for members like in ST
					APEnvironment.CreateVariablesInputAssistantCategory(),
					// FBs like in ST without parameters
					APEnvironment.CreatePOUsInputAssistantCategory(),
					// FB-Instances like in ST
					APEnvironment.CreateInstanceCallsInputAssistantCategory()
				};
			}
		}

		public override bool bInputAssistant
		{
			get
			{
				return true;
			}
		}
	}
	#endregion

	#region class ILOperatorTextCellContext

	public class ILOperatorTextCellContext : TextCellContext
	{
		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{
				// Slot 1 starts as null and is filled below once the POUs category has its flag
				// set.
				IInputAssistantCategory[] cats = new IInputAssistantCategory[] {
					// prepare category [0]: Keywords
					APEnvironment.CreateILImplementationKeywordsInputAssistantCategory(),
					//	create Functions/Functions-Blocks
					null,
				};
	
				// prepare categories from [1]: POUs
				IPOUsInputAssistantCategory cat = APEnvironment.CreatePOUsInputAssistantCategory();
				((IInputAssistantCategory2)cat).SetFlag(CategoryFlags.CategoryExtendsBoxFlags, false);
				// The POUs category has CategoryExtendsBoxFlags cleared, matching the instance
				// category of the box instance context.
				cats[1] = cat;

				return cats;
			}
		}

		public override bool bInputAssistant
		{
			get
			{
				return true;
			}
		}
	}
	#endregion

	#region NWLToolBoxCategory
	
	/// <summary>
	/// Static resource class with standard toolbox categories
	/// </summary>
	public class NWLToolBoxCategory : IToolBoxCategory
	{
		#region fields

		private string _stDescription;
		private string _stText;

		#endregion

		#region constructor

		/// <summary>
		/// The private constructor limits the instances to the static fields below.
		/// </summary>
		private NWLToolBoxCategory(string stDescription, string stText)
		{
			_stDescription = stDescription;
			_stText = stText;
		}

		#endregion

		#region IToolBoxCategory

		public string Description
		{
			get{return _stDescription;}
		}

		public string Text
		{
			get{return _stText;}
		}

		#endregion

		#region static

		/// <summary>
		/// Each category is a shared singleton built once, when the type is initialized, from
		/// resource strings; FunctionBlocks takes its strings from AdStrings instead of Strings.
		/// </summary>
		public static readonly NWLToolBoxCategory General = new NWLToolBoxCategory(Strings.NWLGeneralCategory_Description,Strings.NWLGeneralCategory_Name);
		public static readonly NWLToolBoxCategory BooleanOperators = new NWLToolBoxCategory(Strings.NWLBooleanOperatorsCategory_Description,Strings.NWLBooleanOperatorsCategory_Name);
		public static readonly NWLToolBoxCategory LadderElements = new NWLToolBoxCategory(Strings.NWLLadderElementsCategory_Description,Strings.NWLLadderElementsCategory_Name);
		public static readonly NWLToolBoxCategory MathOperators = new NWLToolBoxCategory(Strings.NWLMathOperatorsCategory_Description,Strings.NWLMathOperatorsCategory_Name);
		public static readonly NWLToolBoxCategory OtherOperators = new NWLToolBoxCategory(Strings.NWLOtherOperatorsCategory_Description,Strings.NWLOtherOperatorsCategory_Name);
		public static readonly NWLToolBoxCategory FunctionBlocks = new NWLToolBoxCategory(AdStrings.FunctionBlocksCategoryDescription, AdStrings.FunctionBlocksCategoryName);
		public static readonly NWLToolBoxCategory POUs = new NWLToolBoxCategory(Strings.NWLPOUsCategory_Description, Strings.NWLPOUsCategory_Name);
		public static readonly NWLToolBoxCategory StandardFBs = new NWLToolBoxCategory(Strings.NWLStandardFBsCategory_Description, Strings.NWLStandardFBsCategory_Name);

		#endregion
	}

	#endregion
}
