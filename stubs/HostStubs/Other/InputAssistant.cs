// Stand-in for the host's input assistant (InputAssistant): categories of names (variables, POUs, function block
// types, instances, keywords, conversions, labels) taken from the language model, a builder listing them for
// IntelliSense, and a plain dialog that returns the chosen name.
namespace PELTELOR.ElreVia.InputAssistant
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.NWLObject;

	public delegate void IntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate);

	public delegate void IntelliSenseItemsCallback2(string stAccessPath, out Icon[] icons, out string[] texts, out string[] insertionTexts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate);

	/// <summary>Gets a typed character; returns true when it handled the character.</summary>
	public delegate bool UserInputCallback(char c);

	public interface IInputAssistantArgumentsFormatter
	{
		string FormatString(ISignature signature);
	}

	public interface IInputAssistantItem
	{
	}

	public interface IInputAssistantItem2 : IInputAssistantItem
	{
		string Name { get; }
		Icon Icon { get; }
		string Comment { get; }
	}

	public interface IInputAssistantItem5 : IInputAssistantItem2
	{
		string Namespace { get; }
		string GVLPrefix { get; }
		bool GetFlag(ItemFlags flag);
	}

	public interface IInputAssistantCategory
	{
		string Name { get; set; }
		/// <summary>The items of this category for an editor of the given object.</summary>
		IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid);
	}

	public interface IInputAssistantCategory2 : IInputAssistantCategory
	{
		void SetFlag(CategoryFlags flag, bool bValue);
	}

	public interface IVariablesInputAssistantCategory : IInputAssistantCategory2
	{
		AcceptSignatureEventHandler CallbackSignature { get; set; }
		AcceptVariableEventHandler CallbackVariable { get; set; }
	}

	public interface IInstanceCallsInputAssistantCategory : IInputAssistantCategory2
	{
		AcceptSubSignatureEventHandler CallbackSubSignature { get; set; }
		AcceptVariableEventHandler CallbackVariable { get; set; }
	}

	public interface IStructuredTypesInputAssistantCategory : IInputAssistantCategory2
	{
		Operator[] POUTypes { get; set; }
	}

	public interface IPOUsInputAssistantCategory : IInputAssistantCategory2
	{
	}

	public interface IFBDImplementationKeywordsInputAssistantCategory : IInputAssistantCategory2
	{
		AcceptOperatorEventHandler CallbackOperator { get; set; }
	}

	public interface IILImplementationKeywordsInputAssistantCategory : IInputAssistantCategory2
	{
	}

	public interface IConversionOperatorsInputAssistantCategory : IInputAssistantCategory2
	{
	}

	public interface ILabelsInputAssistantCategory : IInputAssistantCategory2
	{
	}

	public interface IIntelliSenseBuilder
	{
		IInputAssistantCategory[] Categories { get; set; }
		IInputAssistantItem[] GetItems(string stPrefix, int nProjectHandle, Guid objectGuid);
	}

	public interface IInputAssistantService
	{
		string Invoke(IInputAssistantCategory[] categories, IInputAssistantArgumentsFormatter functionFormatter, IInputAssistantArgumentsFormatter functionBlockFormatter, IInputAssistantArgumentsFormatter methodFormatter, IInputAssistantArgumentsFormatter programFormatter, IInputAssistantArgumentsFormatter actionFormatter, int nProjectHandle, Guid objectGuid, IWin32Window owner);
	}

	/// <summary>
	/// Where the categories read: the language model stand-in registered in the component model (its
	/// signatures and their variables) and the object manager (the network labels of an object).
	/// </summary>
	public static class InputAssistantSource
	{
		public static IEnumerable<string> Labels(int nProjectHandle, Guid objectGuid)
		{
			IObjectManager8 objectManager = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.GetSharedInstance(typeof(IObjectManager8), true) as IObjectManager8;
			IMetaObject mo = objectManager != null ? objectManager.GetObjectToRead(nProjectHandle, objectGuid) : null;
			INWLImplementationObject impl = null;
			if (mo != null)
			{
				impl = mo.Object as INWLImplementationObject;
				PELTELOR.ElreVia.POUObject.DeclaredObject declared = mo.Object as PELTELOR.ElreVia.POUObject.DeclaredObject;
				if (impl == null && declared != null)
				{
					impl = declared.Implementation as INWLImplementationObject;
				}
			}
			if (impl == null || impl.NetworkList == null)
			{
				return new string[0];
			}
			return impl.NetworkList.Where(n => n != null && !string.IsNullOrEmpty(n.Label)).Select(n => n.Label).ToArray();
		}

		private static LanguageModelManager Model
		{
			get { return PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.GetSharedInstance(typeof(ILanguageModelManager27), true) as LanguageModelManager; }
		}

		public static IEnumerable<ISignature> Signatures(int nProjectHandle, Guid objectGuid)
		{
			LanguageModelManager model = Model;
			return model != null ? model.Signatures.Cast<ISignature>().ToArray() : new ISignature[0];
		}

		public static IEnumerable<IVariable> Variables(ISignature sign)
		{
			LanguageModelManager model = Model;
			ISignature2 sign2 = sign as ISignature2;
			return model != null && sign2 != null ? model.GetAllVariables(sign2).Cast<IVariable>().ToArray() : new IVariable[0];
		}

		internal static ISignature SignatureOf(int nProjectHandle, Guid objectGuid)
		{
			return Signatures(nProjectHandle, objectGuid).FirstOrDefault(s => s.ObjectGuid == objectGuid);
		}
	}

	public class InputAssistantItem : IInputAssistantItem5
	{
		private readonly HashSet<ItemFlags> _flags = new HashSet<ItemFlags>();

		public InputAssistantItem(string stName, string stComment)
		{
			Name = stName;
			Comment = stComment;
		}

		public string Name { get; private set; }
		public Icon Icon { get; set; }
		public string Comment { get; private set; }
		public string Namespace { get; set; }
		public string GVLPrefix { get; set; }

		public bool GetFlag(ItemFlags flag)
		{
			return _flags.Contains(flag);
		}

		public void SetFlag(ItemFlags flag)
		{
			_flags.Add(flag);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public abstract class InputAssistantCategory : IInputAssistantCategory2
	{
		private readonly Dictionary<CategoryFlags, bool> _flags = new Dictionary<CategoryFlags, bool>();

		protected InputAssistantCategory(string stName)
		{
			Name = stName;
		}

		public string Name { get; set; }

		public void SetFlag(CategoryFlags flag, bool bValue)
		{
			_flags[flag] = bValue;
		}

		public bool GetFlag(CategoryFlags flag)
		{
			bool b;
			return _flags.TryGetValue(flag, out b) && b;
		}

		public abstract IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid);

		public override string ToString()
		{
			return Name;
		}

		protected static string TypeText(IVariable variable)
		{
			return variable.Type != null ? variable.Type.ToString() : string.Empty;
		}
	}

	/// <summary>The variables declared in the object's signature.</summary>
	public class VariablesInputAssistantCategory : InputAssistantCategory, IVariablesInputAssistantCategory
	{
		public VariablesInputAssistantCategory() : base("Variables")
		{
		}

		public AcceptSignatureEventHandler CallbackSignature { get; set; }
		public AcceptVariableEventHandler CallbackVariable { get; set; }

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			ISignature sign = InputAssistantSource.SignatureOf(nProjectHandle, objectGuid);
			if (sign == null)
			{
				return new IInputAssistantItem[0];
			}
			return InputAssistantSource.Variables(sign)
				.Where(v => CallbackVariable == null || CallbackVariable(null, sign, v, sign, sign))
				.Select(v => (IInputAssistantItem)new InputAssistantItem(v.OrgName, TypeText(v)))
				.ToArray();
		}
	}

	/// <summary>The variables of the object whose type is a function block: calls of instances.</summary>
	public class InstanceCallsInputAssistantCategory : InputAssistantCategory, IInstanceCallsInputAssistantCategory
	{
		public InstanceCallsInputAssistantCategory() : base("Instance calls")
		{
		}

		public AcceptSubSignatureEventHandler CallbackSubSignature { get; set; }
		public AcceptVariableEventHandler CallbackVariable { get; set; }

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			ISignature sign = InputAssistantSource.SignatureOf(nProjectHandle, objectGuid);
			if (sign == null)
			{
				return new IInputAssistantItem[0];
			}
			HashSet<string> fbTypes = new HashSet<string>(InputAssistantSource.Signatures(nProjectHandle, objectGuid)
				.Where(s => s.POUType == Operator.FunctionBlock).Select(s => s.Name), StringComparer.OrdinalIgnoreCase);
			return InputAssistantSource.Variables(sign)
				.Where(v => fbTypes.Contains(TypeText(v)))
				.Where(v => CallbackVariable == null || CallbackVariable(null, sign, v, sign, sign))
				.Select(v => (IInputAssistantItem)new InputAssistantItem(v.OrgName, TypeText(v)))
				.ToArray();
		}
	}

	/// <summary>Signatures of the kinds in POUTypes (function blocks unless set).</summary>
	public class StructuredTypesInputAssistantCategory : InputAssistantCategory, IStructuredTypesInputAssistantCategory
	{
		public StructuredTypesInputAssistantCategory() : base("Function blocks")
		{
			POUTypes = new[] { Operator.FunctionBlock };
		}

		public Operator[] POUTypes { get; set; }

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			return InputAssistantSource.Signatures(nProjectHandle, objectGuid)
				.Where(s => POUTypes == null || Array.IndexOf(POUTypes, s.POUType) >= 0)
				.Select(s => (IInputAssistantItem)new InputAssistantItem(s.Name, s.POUType.ToString()))
				.ToArray();
		}
	}

	/// <summary>All callable signatures other than the object's own.</summary>
	public class POUsInputAssistantCategory : InputAssistantCategory, IPOUsInputAssistantCategory
	{
		public POUsInputAssistantCategory() : base("POUs")
		{
		}

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			return InputAssistantSource.Signatures(nProjectHandle, objectGuid)
				.Where(s => s.ObjectGuid != objectGuid)
				.Select(s => (IInputAssistantItem)new InputAssistantItem(s.Name, s.POUType.ToString()))
				.ToArray();
		}
	}

	/// <summary>The operators of the language model that the callback accepts, by their names.</summary>
	public class FBDImplementationKeywordsInputAssistantCategory : InputAssistantCategory, IFBDImplementationKeywordsInputAssistantCategory
	{
		public FBDImplementationKeywordsInputAssistantCategory() : base("Keywords")
		{
		}

		public AcceptOperatorEventHandler CallbackOperator { get; set; }

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			List<IInputAssistantItem> items = new List<IInputAssistantItem>();
			foreach (Operator op in Enum.GetValues(typeof(Operator)))
			{
				string stOperator = op.ToString().ToUpperInvariant();
				if (CallbackOperator == null || CallbackOperator(op, stOperator))
				{
					items.Add(new InputAssistantItem(stOperator, "Operator"));
				}
			}
			return items.ToArray();
		}
	}

	/// <summary>The IL operators (IEC 61131-3 instruction list).</summary>
	public class ILImplementationKeywordsInputAssistantCategory : InputAssistantCategory, IILImplementationKeywordsInputAssistantCategory
	{
		private static readonly string[] IL_OPERATORS =
		{
			"LD", "LDN", "ST", "STN", "S", "R", "AND", "ANDN", "OR", "ORN", "XOR", "XORN", "NOT", "ADD", "SUB", "MUL", "DIV", "MOD",
			"GT", "GE", "EQ", "NE", "LE", "LT", "JMP", "JMPC", "JMPCN", "CAL", "CALC", "CALCN", "RET", "RETC", "RETCN"
		};

		public ILImplementationKeywordsInputAssistantCategory() : base("IL operators")
		{
		}

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			return IL_OPERATORS.Select(s => (IInputAssistantItem)new InputAssistantItem(s, "IL operator")).ToArray();
		}
	}

	/// <summary>The IEC type conversions X_TO_Y between the elementary types.</summary>
	public class ConversionOperatorsInputAssistantCategory : InputAssistantCategory, IConversionOperatorsInputAssistantCategory
	{
		private static readonly string[] ELEMENTARY_TYPES =
		{
			"BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "ULINT",
			"REAL", "LREAL", "TIME", "LTIME", "DATE", "TOD", "DT", "STRING", "WSTRING"
		};

		public ConversionOperatorsInputAssistantCategory() : base("Conversion operators")
		{
		}

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			List<IInputAssistantItem> items = new List<IInputAssistantItem>();
			foreach (string stFrom in ELEMENTARY_TYPES)
			{
				foreach (string stTo in ELEMENTARY_TYPES)
				{
					if (stFrom != stTo)
					{
						items.Add(new InputAssistantItem(stFrom + "_TO_" + stTo, "Conversion"));
					}
				}
			}
			return items.ToArray();
		}
	}

	/// <summary>The jump labels of the object.</summary>
	public class LabelsInputAssistantCategory : InputAssistantCategory, ILabelsInputAssistantCategory
	{
		public LabelsInputAssistantCategory() : base("Labels")
		{
		}

		public override IInputAssistantItem[] GetItems(int nProjectHandle, Guid objectGuid)
		{
			return InputAssistantSource.Labels(nProjectHandle, objectGuid)
				.Select(s => (IInputAssistantItem)new InputAssistantItem(s, "Label"))
				.ToArray();
		}
	}

	/// <summary>Lists the items of all categories (hidden ones too: hidden only keeps a category out of the dialog) whose names start with a prefix.</summary>
	[TypeGuid("{DA319510-D724-48b0-8081-EEF7095DF53D}")]
	public class IntelliSenseBuilder : IIntelliSenseBuilder
	{
		public IInputAssistantCategory[] Categories { get; set; }

		public IInputAssistantItem[] GetItems(string stPrefix, int nProjectHandle, Guid objectGuid)
		{
			List<IInputAssistantItem> items = new List<IInputAssistantItem>();
			foreach (IInputAssistantCategory category in Categories ?? new IInputAssistantCategory[0])
			{
				if (category == null)
				{
					continue;
				}
				foreach (IInputAssistantItem item in category.GetItems(nProjectHandle, objectGuid))
				{
					IInputAssistantItem2 item2 = item as IInputAssistantItem2;
					if (item2 != null && item2.Name.StartsWith(stPrefix ?? string.Empty, StringComparison.OrdinalIgnoreCase))
					{
						items.Add(item);
					}
				}
			}
			return items.ToArray();
		}
	}

	/// <summary>A dialog: categories on the left, their items (filtered by a text) on the right; OK returns the name.</summary>
	[TypeGuid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}")]
	public class InputAssistantService : IInputAssistantService
	{
		public string Invoke(IInputAssistantCategory[] categories, IInputAssistantArgumentsFormatter functionFormatter, IInputAssistantArgumentsFormatter functionBlockFormatter, IInputAssistantArgumentsFormatter methodFormatter, IInputAssistantArgumentsFormatter programFormatter, IInputAssistantArgumentsFormatter actionFormatter, int nProjectHandle, Guid objectGuid, IWin32Window owner)
		{
			IInputAssistantCategory[] visible = (categories ?? new IInputAssistantCategory[0])
				.Where(c => c != null && !(c is InputAssistantCategory && ((InputAssistantCategory)c).GetFlag(CategoryFlags.CategoryIsHidden)))
				.ToArray();
			using (Form form = new Form())
			{
				form.Text = "Input Assistant";
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(520, 360);
				ListBox lbCategories = new ListBox { Bounds = new Rectangle(10, 10, 160, 300) };
				TextBox tbFilter = new TextBox { Bounds = new Rectangle(180, 10, 330, 20) };
				ListView lvItems = new ListView { Bounds = new Rectangle(180, 35, 330, 275), View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
				lvItems.Columns.Add("Name", 180);
				lvItems.Columns.Add("Type / comment", 140);
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(350, 325, 75, 25) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(435, 325, 75, 25) };
				form.Controls.AddRange(new Control[] { lbCategories, tbFilter, lvItems, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				foreach (IInputAssistantCategory category in visible)
				{
					lbCategories.Items.Add(category);
				}
				Action fill = () =>
				{
					lvItems.Items.Clear();
					IInputAssistantCategory category = lbCategories.SelectedItem as IInputAssistantCategory;
					if (category == null)
					{
						return;
					}
					foreach (IInputAssistantItem item in category.GetItems(nProjectHandle, objectGuid))
					{
						IInputAssistantItem2 item2 = item as IInputAssistantItem2;
						if (item2 != null && item2.Name.IndexOf(tbFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							lvItems.Items.Add(new ListViewItem(new[] { item2.Name, item2.Comment ?? string.Empty }) { Tag = item2 });
						}
					}
				};
				lbCategories.SelectedIndexChanged += (s, e) => fill();
				tbFilter.TextChanged += (s, e) => fill();
				lvItems.DoubleClick += (s, e) => { form.DialogResult = DialogResult.OK; };
				if (lbCategories.Items.Count > 0)
				{
					lbCategories.SelectedIndex = 0;
				}
				if (form.ShowDialog(owner) != DialogResult.OK || lvItems.SelectedItems.Count == 0)
				{
					return null;
				}
				return InsertionText((IInputAssistantItem2)lvItems.SelectedItems[0].Tag);
			}
		}

		/// <summary>The name, preceded by namespace and GVL prefix when the item is a GVL variable that asks for it.</summary>
		private static string InsertionText(IInputAssistantItem2 item)
		{
			IInputAssistantItem5 item5 = item as IInputAssistantItem5;
			if (item5 != null && item5.GetFlag(ItemFlags.IF_IS_GVL) && item5.GetFlag(ItemFlags.IF_USE_GVL_PREFIX) && !string.IsNullOrEmpty(item5.GVLPrefix))
			{
				string stNamespace = string.IsNullOrEmpty(item5.Namespace) ? item5.GVLPrefix : item5.Namespace + "." + item5.GVLPrefix;
				return stNamespace + "." + item.Name;
			}
			return item.Name;
		}
	}
}
