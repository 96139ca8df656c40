// Stand-in host program (the start): the host's part of loading the plug-in, without any window.
// Registers the stand-ins and the plug-in's classes, reads the customization file, builds the
// sample project and opens editors through the plug-in's editor factories. The tests call it too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ProjectCompare;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;
using HostOptionStorage = PELTELOR.ElreVia.Core.Options.OptionStorage;

namespace PELTELOR.ElreVia.HostStart
{
	public class HostSetup
	{
		/// <summary>Name of the customization file beside the program (lines "Section/Key=Value").</summary>
		public const string CustomizationFileName = "Customization.txt";

		private static HostSetup s_current;

		private readonly List<IModelessEditorViewFactory> _editorFactories = new List<IModelessEditorViewFactory>();
		private readonly List<IEmbeddedDiffViewerFactory> _diffFactories = new List<IEmbeddedDiffViewerFactory>();
		private readonly List<ICommand> _commands = new List<ICommand>();
		private readonly Dictionary<Guid, string> _categories = new Dictionary<Guid, string>();
		private readonly List<IExportableOption> _exportableOptions = new List<IExportableOption>();
		private readonly List<IAttributeProvider> _attributeProviders = new List<IAttributeProvider>();

		private HostSetup()
		{
		}

		/// <summary>Sets up the host once and returns it (later calls return the same setup).</summary>
		public static HostSetup Start()
		{
			if (s_current == null)
			{
				HostSetup setup = new HostSetup();
				setup.Register();
				setup.Project = SampleProject.Create(setup);
				s_current = setup;
			}
			return s_current;
		}

		public Assembly PlugInAssembly { get; private set; }
		public ObjectManager ObjectManager { get; private set; }
		public LanguageModelManager LanguageModel { get; private set; }
		public Frame Frame { get; private set; }
		public HostEngine Engine { get; private set; }
		public CommandManager CommandManager { get; private set; }
		public OEMCustomization Customization { get; private set; }
		public OnlineManager OnlineManager { get; private set; }
		public PELTELOR.ElreVia.Breakpoints.BPManager BPManager { get; private set; }
		public global::PELTELOR.ElreVia.Core.Messages.MessageService MessageService { get; private set; }
		public Project HostProject { get; private set; }
		public SampleProject Project { get; private set; }

		public int ProjectHandle
		{
			get { return HostProject.Handle; }
		}

		/// <summary>The plug-in's editor factories, in the order found.</summary>
		public IList<IModelessEditorViewFactory> EditorFactories
		{
			get { return _editorFactories.AsReadOnly(); }
		}

		public IList<IEmbeddedDiffViewerFactory> DiffViewerFactories
		{
			get { return _diffFactories.AsReadOnly(); }
		}

		/// <summary>The plug-in's commands (with a TypeGuid), in the order found.</summary>
		public IList<ICommand> Commands
		{
			get { return _commands.AsReadOnly(); }
		}

		/// <summary>The plug-in's option subtrees that the host exports and imports.</summary>
		public IList<IExportableOption> ExportableOptions
		{
			get { return _exportableOptions.AsReadOnly(); }
		}

		/// <summary>The plug-in's providers of pragma attributes ({attribute 'name' := 'value'}).</summary>
		public IList<IAttributeProvider> AttributeProviders
		{
			get { return _attributeProviders.AsReadOnly(); }
		}

		/// <summary>The text of a command category, or null when the plug-in has no such category class.</summary>
		public string GetCategoryText(Guid category)
		{
			string stText;
			return _categories.TryGetValue(category, out stText) ? stText : null;
		}

		private void Register()
		{
			PlugInAssembly = typeof(PELTELOR.ElreVia.NWLEditor.NWLPOUEditorFactory).Assembly;
			Assembly stubs = typeof(CM).Assembly;
			CM model = CM.Singleton;

			ComponentManager.Singleton.RegisterAssembly(stubs);
			ComponentManager.Singleton.RegisterAssembly(PlugInAssembly);

			// The shared services.
			ObjectManager = new ObjectManager();
			LanguageModel = new LanguageModelManager();
			Frame = new Frame();
			MessageService = new global::PELTELOR.ElreVia.Core.Messages.MessageService();
			Frame.MessageService = MessageService;
			CommandManager = new CommandManager();
			Customization = ReadCustomization(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CustomizationFileName));
			OnlineManager = new OnlineManager();
			BPManager = new PELTELOR.ElreVia.Breakpoints.BPManager();
			HostProject = new Project(1, "Sample", "Sample.project");
			ProjectManager projects = new ProjectManager();
			projects.AddProject(HostProject);
			HostOptionStorage options = new HostOptionStorage();

			Engine = new HostEngine();
			Engine.Frame = Frame;
			Engine.Projects = projects;
			Engine.MessageService = MessageService;
			Engine.ResourceManager = new ResourceManager();
			Engine.OEMCustomization = Customization;
			Engine.CommandManager = CommandManager;
			Engine.EditorManager = new EditorManager(Frame);

			SystemInstances.Engine = Engine;
			SystemInstances.LanguageModelMgr = LanguageModel;
			SystemInstances.OptionStorage = options;

			model.RegisterInstance(typeof(IObjectManager8), ObjectManager);
			model.RegisterInstance(typeof(ILanguageModelManager27), LanguageModel);
			model.RegisterInstance(typeof(IEngine3), Engine);
			model.RegisterInstance(typeof(IOnlineManager), OnlineManager);
			model.RegisterInstance(typeof(PELTELOR.ElreVia.Breakpoints.IBPManager), BPManager);
			model.RegisterInstance(typeof(IOptionStorage), options);
			model.RegisterInstance(typeof(IMessageServiceWithKeys), MessageService);

			// The object editors: the fuller one (declaration text above the view).
			foreach (Type editorService in new Type[] { typeof(IPOUEditor), typeof(IActionEditor), typeof(IMethodEditor), typeof(IPropertyAccessorEditor), typeof(ITransitionEditor) })
			{
				model.Register(editorService, typeof(PELTELOR.ElreVia.POUEditor.ObjectEditor));
			}

			NWLObjectRegistration.Register(model);

			// Every other service the plug-in asks for: the one class (stand-in or plug-in) implementing it.
			foreach (Type service in GetRequestedServices())
			{
				if (model.IsRegistered(service))
				{
					continue;
				}
				List<Type> candidates = FindImplementations(service, stubs);
				candidates.AddRange(FindImplementations(service, PlugInAssembly));
				if (candidates.Count == 0)
				{
					Console.Error.WriteLine("HostStart: no class implements " + service.FullName);
					continue;
				}
				if (candidates.Count > 1)
				{
					Console.Error.WriteLine("HostStart: several classes implement " + service.FullName + ", taking " + candidates[0].FullName);
				}
				model.Register(service, candidates[0]);
			}

			// The plug-in's factories, commands and command categories.
			foreach (Type t in GetTypes(PlugInAssembly))
			{
				if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || t.GetConstructor(Type.EmptyTypes) == null)
				{
					continue;
				}
				bool bHasGuid = Attribute.IsDefined(t, typeof(TypeGuidAttribute), false);
				if (typeof(IModelessEditorViewFactory).IsAssignableFrom(t) && bHasGuid)
				{
					IModelessEditorViewFactory factory = (IModelessEditorViewFactory)Activator.CreateInstance(t);
					_editorFactories.Add(factory);
					Frame.RegisterEditorViewFactory(factory);
				}
				if (typeof(IEmbeddedDiffViewerFactory).IsAssignableFrom(t))
				{
					_diffFactories.Add((IEmbeddedDiffViewerFactory)Activator.CreateInstance(t));
				}
				if (typeof(IExportableOption).IsAssignableFrom(t) && bHasGuid)
				{
					_exportableOptions.Add((IExportableOption)Activator.CreateInstance(t));
				}
				if (typeof(IAttributeProvider).IsAssignableFrom(t) && bHasGuid)
				{
					_attributeProviders.Add((IAttributeProvider)Activator.CreateInstance(t));
				}
				if (typeof(ICommandCategory).IsAssignableFrom(t) && bHasGuid)
				{
					ICommandCategory category = (ICommandCategory)Activator.CreateInstance(t);
					_categories[TypeGuidAttribute.FromType(t).Guid] = category.Text;
				}
				if ((typeof(IStandardCommand).IsAssignableFrom(t)) && bHasGuid)
				{
					ICommand command = (ICommand)Activator.CreateInstance(t);
					_commands.Add(command);
					CommandManager.RegisterCommand(command);
				}
			}
		}

		/// <summary>The service types of the plug-in's dependency bag (its provider properties).</summary>
		private IEnumerable<Type> GetRequestedServices()
		{
			List<Type> services = new List<Type>();
			foreach (Type t in GetTypes(PlugInAssembly))
			{
				foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Attribute.IsDefined(pi, typeof(InjectSingleInstanceAttribute)) && !Attribute.IsDefined(pi, typeof(InjectMultipleInstancesAttribute)))
					{
						continue;
					}
					if (pi.PropertyType.IsGenericType)
					{
						Type service = pi.PropertyType.GetGenericArguments()[0];
						if (!services.Contains(service))
						{
							services.Add(service);
						}
					}
				}
			}
			return services;
		}

		private static List<Type> FindImplementations(Type service, Assembly assembly)
		{
			List<Type> result = new List<Type>();
			foreach (Type t in GetTypes(assembly))
			{
				if (!t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && service.IsAssignableFrom(t) &&
					t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					result.Add(t);
				}
			}
			return result;
		}

		private static Type[] GetTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				return Array.FindAll(ex.Types, t => t != null);
			}
		}

		/// <summary>Reads "Section/Key=Value" lines; empty lines and lines starting with '#' or ';' are skipped.</summary>
		public static OEMCustomization ReadCustomization(string stPath)
		{
			OEMCustomization customization = new OEMCustomization();
			if (!File.Exists(stPath))
			{
				return customization;
			}
			foreach (string stRawLine in File.ReadAllLines(stPath))
			{
				string stLine = stRawLine.Trim();
				if (stLine.Length == 0 || stLine.StartsWith("#") || stLine.StartsWith(";"))
				{
					continue;
				}
				int nEquals = stLine.IndexOf('=');
				int nSlash = stLine.IndexOf('/');
				if (nEquals < 0 || nSlash < 0 || nSlash > nEquals)
				{
					throw new FormatException(stPath + ": not a 'Section/Key=Value' line: " + stLine);
				}
				customization.SetValue(stLine.Substring(0, nSlash).Trim(), stLine.Substring(nSlash + 1, nEquals - nSlash - 1).Trim(), stLine.Substring(nEquals + 1).Trim());
			}
			return customization;
		}

		// ---- opening objects ----

		public Guid FindObject(string stName)
		{
			foreach (Guid guid in ObjectManager.GetAllObjects(ProjectHandle))
			{
				IMetaObjectStub mos = ObjectManager.GetMetaObjectStub(ProjectHandle, guid);
				if (string.Equals(mos.Name, stName, StringComparison.OrdinalIgnoreCase))
				{
					return guid;
				}
			}
			return Guid.Empty;
		}

		/// <summary>The first editor factory that accepts the object's type, null when none does.</summary>
		public IModelessEditorViewFactory FindEditorFactory(Guid objectGuid)
		{
			IMetaObjectStub mos = ObjectManager.GetMetaObjectStub(ProjectHandle, objectGuid);
			if (mos == null || mos.ObjectType == null)
			{
				return null;
			}
			foreach (IModelessEditorViewFactory factory in _editorFactories)
			{
				if (factory.AcceptsObjectType(mos.ObjectType, mos.EmbeddedObjectTypes))
				{
					return factory;
				}
			}
			return null;
		}

		/// <summary>
		/// Opens the object's editor as the host does (the frame shows it and makes it the view in
		/// front); null when no factory accepts the object.
		/// </summary>
		public IEditorView OpenEditor(Guid objectGuid)
		{
			IModelessEditorViewFactory factory = FindEditorFactory(objectGuid);
			if (factory == null)
			{
				return null;
			}
			IMetaObjectStub mos = ObjectManager.GetMetaObjectStub(ProjectHandle, objectGuid);
			Project.TakeSnapshot(objectGuid);
			return Frame.OpenEditorView(mos, TypeGuidAttribute.FromObject(factory).Guid, null);
		}

		/// <summary>The plug-in's network editor control of an editor view (one of its panes).</summary>
		public static PELTELOR.ElreVia.NWLEditor.NWLEditor GetNWLEditor(IEditorView editorView)
		{
			if (editorView == null || editorView.Panes == null)
			{
				return null;
			}
			foreach (Control pane in editorView.Panes)
			{
				PELTELOR.ElreVia.NWLEditor.NWLEditor editor = pane as PELTELOR.ElreVia.NWLEditor.NWLEditor;
				if (editor != null)
				{
					return editor;
				}
			}
			return null;
		}

		// ---- batch ----

		/// <summary>Splits a batch line into words; double quotes group words with blanks.</summary>
		public static string[] SplitBatchLine(string stLine)
		{
			List<string> words = new List<string>();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			bool bQuoted = false;
			bool bWord = false;
			foreach (char c in stLine)
			{
				if (c == '"')
				{
					bQuoted = !bQuoted;
					bWord = true;
				}
				else if (char.IsWhiteSpace(c) && !bQuoted)
				{
					if (bWord)
					{
						words.Add(sb.ToString());
						sb.Length = 0;
						bWord = false;
					}
				}
				else
				{
					sb.Append(c);
					bWord = true;
				}
			}
			if (bWord)
			{
				words.Add(sb.ToString());
			}
			return words.ToArray();
		}

		/// <summary>The command whose BatchCommand words start the line (the longest match), with the rest as arguments.</summary>
		public IStandardCommand FindBatchCommand(string[] words, out string[] arguments)
		{
			IStandardCommand best = null;
			int nBest = 0;
			foreach (ICommand command in _commands)
			{
				IStandardCommand standard = command as IStandardCommand;
				string[] batch = command.BatchCommand;
				if (standard == null || batch == null || batch.Length == 0 || batch.Length > words.Length || batch.Length <= nBest)
				{
					continue;
				}
				bool bMatch = true;
				for (int i = 0; i < batch.Length && bMatch; i++)
				{
					bMatch = string.Equals(batch[i], words[i], StringComparison.OrdinalIgnoreCase);
				}
				if (bMatch)
				{
					best = standard;
					nBest = batch.Length;
				}
			}
			arguments = new string[words.Length - nBest];
			Array.Copy(words, nBest, arguments, 0, arguments.Length);
			return best;
		}

		/// <summary>
		/// Runs one batch line: its first words name the command (its BatchCommand), the rest are
		/// the arguments of ExecuteBatch. Throws when no command matches.
		/// </summary>
		public void RunBatchLine(string stLine)
		{
			string[] words = SplitBatchLine(stLine);
			if (words.Length == 0)
			{
				return;
			}
			string[] arguments;
			IStandardCommand command = FindBatchCommand(words, out arguments);
			if (command == null)
			{
				throw new ArgumentException("No command for the batch line: " + stLine);
			}
			// A line of only the command words runs the command on the current selection, as a
			// click does (the arguments of CreateBatchArguments); null means the command declined.
			if (arguments.Length == 0)
			{
				arguments = CreateBatchArguments(command);
				if (arguments == null)
				{
					return;
				}
			}
			CommandManager.ExecuteCommand(TypeGuidAttribute.FromObject(command).Guid, arguments);
		}

		/// <summary>
		/// The arguments of a command on the current selection (CreateBatchArguments, null when the
		/// command declines). A command may ask for them in a dialog: the focus then goes back to the
		/// editor in front, as the host's frame gives it back, since the commands act on the focused editor,
		/// and what the focus change set off runs before the command.
		/// </summary>
		public string[] CreateBatchArguments(IStandardCommand command)
		{
			string[] arguments = command.CreateBatchArguments();
			if (FocusEditor(Frame.EditorViewInFront))
			{
				Application.DoEvents();
			}
			return arguments;
		}

		/// <summary>
		/// Gives the focus to the network editor of the view (the commands act on the focused editor);
		/// only from outside the editor, since the editor ends its edits (e.g. a proposed instance name)
		/// when its control loses the focus. True if the focus moved.
		/// </summary>
		public static bool FocusEditor(IEditorView view)
		{
			PELTELOR.ElreVia.NWLEditor.NWLEditor editor = GetNWLEditor(view);
			Form form = editor != null ? editor.FindForm() : null;
			if (form == null || editor.ContainsFocus)
			{
				return false;
			}
			form.Activate();
			form.ActiveControl = editor;
			editor.Focus();
			return true;
		}

		/// <summary>Runs the lines of a batch file; empty lines and lines starting with '#' are skipped.</summary>
		public void RunBatchFile(string stPath)
		{
			foreach (string stRawLine in File.ReadAllLines(stPath))
			{
				string stLine = stRawLine.Trim();
				if (stLine.Length == 0 || stLine.StartsWith("#"))
				{
					continue;
				}
				RunBatchLine(stLine);
			}
		}

		// ---- online ----

		public void Login()
		{
			OnlineManager.Login(HostProject.ActiveApplication, Project.ApplicationName);
		}

		public void Logout()
		{
			OnlineManager.Logout(HostProject.ActiveApplication);
			// a device logged out of halts nowhere
			BPManager.SetCurrentStatement(Guid.Empty, -1, Guid.Empty, -1, 0, null);
		}

		public bool IsLoggedIn
		{
			get { return OnlineManager.IsLoggedIn(HostProject.ActiveApplication); }
		}

		// ---- attributes ----

		/// <summary>
		/// Checks the attribute pragmas of the object's declaration as the host does when it reads a
		/// declaration: each attribute a provider knows that a variable carries is checked by that
		/// attribute (ICheckedAttribute.CheckValue). Returns the errors ("POU.variable: text").
		/// </summary>
		public List<string> CheckAttributes(Guid objectGuid)
		{
			List<string> errors = new List<string>();
			Signature sig = LanguageModel.GetSignature(objectGuid);
			if (sig == null)
			{
				return errors;
			}
			foreach (IVariable2 variable in LanguageModel.GetAllVariables(sig))
			{
				foreach (IAttributeProvider provider in _attributeProviders)
				{
					foreach (IAttribute attribute in provider.ProvidedAttributes)
					{
						ICheckedAttribute checkedAttribute = attribute as ICheckedAttribute;
						string stError;
						if (checkedAttribute != null && variable.HasAttribute(attribute.Name) &&
							!checkedAttribute.CheckValue(variable.GetAttributeValue(attribute.Name), checkedAttribute.Scope, sig, variable, out stError))
						{
							errors.Add(sig.OrgName + "." + variable.OrgName + ": " + stError);
						}
					}
				}
			}
			return errors;
		}

		// ---- build ----

		/// <summary>The category of the build's messages (the editor marks the messages of this category, known by its type GUID).</summary>
		[TypeGuid("{97F48D64-A2A3-4856-B640-75C046E37EA9}")]
		private class BuildMessageCategory : IMessageCategory
		{
			public string Text
			{
				get { return "Build"; }
			}
		}

		private readonly BuildMessageCategory _buildCategory = new BuildMessageCategory();

		/// <summary>
		/// The host's build in its plainest form: checks the object of the editor in front (saved
		/// first) and reports into the message storage, the previous build's messages cleared first.
		/// Each operand of its networks that is neither declared (the POU's variables, the library's)
		/// nor a literal, and each ??? placeholder, gives an error at that element. Returns the errors.
		/// </summary>
		public List<string> Build()
		{
			List<string> errors = new List<string>();
			MessageStorage storage = (MessageStorage)CM.Singleton.GetSharedInstance(typeof(IMessageStorage2), false);
			storage.ClearMessages(_buildCategory);
			IEditorView view = Frame.EditorViewInFront;
			if (view == null)
			{
				return errors;
			}
			view.Editor.Save(true);
			IMetaObject mo = ObjectManager.GetObjectToRead(ProjectHandle, view.Editor.ObjectGuid);
			PELTELOR.ElreVia.POUObject.DeclaredObject obj = mo.Object as PELTELOR.ElreVia.POUObject.DeclaredObject;
			INWLImplementationObject impl = obj != null ? obj.Implementation as INWLImplementationObject : null;
			// actions and transitions have no declaration of their own: their POU's is in force
			Signature pou = LanguageModel.GetSignature(mo.ObjectGuid) ?? LanguageModel.GetSignature(mo.ParentObjectGuid);
			if (impl == null || pou == null)
			{
				return errors;
			}
			IPreCompileContext4 pcc = (IPreCompileContext4)LanguageModel.GetPrecompileContext(HostProject.ActiveApplication);
			foreach (INetwork network in impl.NetworkList)
			{
				foreach (INWLItem item in ((NWLItem)network).GetAllItems())
				{
					IOperand operand = item as IOperand;
					IBoxTreeBox box = item as IBoxTreeBox;
					string stText = operand != null ? operand.OperandExpr : box != null ? box.BoxType : null;
					string stError = null;
					if (stText == "???")
					{
						stError = "Placeholder ??? to be filled in";
					}
					else if (operand != null && pcc.ParseForUnknownIdentifiers(stText, pou.OrgName, null).Length > 0)
					{
						stError = "'" + stText + "' is not declared";
					}
					if (stError != null)
					{
						storage.AddMessage(_buildCategory, new global::PELTELOR.ElreVia.Core.Messages.Message(stError, Severity.Error, ProjectHandle, mo.ObjectGuid,
							PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(item.Id, 0), 0, 0));
						errors.Add(mo.Name + ": " + stError);
					}
				}
			}
			return errors;
		}

		// ---- option export ----

		/// <summary>The key of an exportable option: its path below its root.</summary>
		private static IOptionKey GetOptionKey(IExportableOption option)
		{
			IOptionKey key = SystemInstances.OptionStorage.GetRootKey(option.Root);
			foreach (string stName in option.Path)
			{
				key = key.CreateSubKey(stName);
			}
			return key;
		}

		private static string GetOptionPath(IExportableOption option)
		{
			return option.Root + "\\" + string.Join("\\", option.Path);
		}

		/// <summary>Writes the values and sub keys of the plug-in's exportable options, as the host's option export does.</summary>
		public XElement ExportOptions()
		{
			XElement root = new XElement("Options");
			foreach (IExportableOption option in _exportableOptions)
			{
				XElement element = WriteOptionKey(GetOptionKey(option), "Option");
				element.SetAttributeValue("name", option.Name);
				element.SetAttributeValue("path", GetOptionPath(option));
				root.Add(element);
			}
			return root;
		}

		/// <summary>
		/// Makes the plug-in's exportable options (by their root and path) as the export holds them:
		/// an option's key is cleared, so what the export lacks goes back to its default, then the export's values are set.
		/// </summary>
		public void ImportOptions(XElement export)
		{
			foreach (XElement element in export.Elements("Option"))
			{
				foreach (IExportableOption option in _exportableOptions)
				{
					if (GetOptionPath(option) == (string)element.Attribute("path"))
					{
						IOptionKey key = GetOptionKey(option);
						foreach (string stValueName in key.ValueNames)
						{
							key.DeleteValue(stValueName);
						}
						foreach (string stSubKey in key.SubKeyNames)
						{
							key.DeleteSubKey(stSubKey);
						}
						ReadOptionKey(element, key);
					}
				}
			}
		}

		private static XElement WriteOptionKey(IOptionKey key, string stElement)
		{
			XElement element = new XElement(stElement);
			foreach (string stValueName in key.ValueNames)
			{
				object value = key[stValueName];
				if (value != null)
				{
					string stValue = System.ComponentModel.TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
					element.Add(new XElement("Value", new XAttribute("name", stValueName), new XAttribute("type", value.GetType().FullName), stValue));
				}
			}
			foreach (string stSubKey in key.SubKeyNames)
			{
				XElement sub = WriteOptionKey(key.CreateSubKey(stSubKey), "Key");
				sub.SetAttributeValue("name", stSubKey);
				element.Add(sub);
			}
			return element;
		}

		private static void ReadOptionKey(XElement element, IOptionKey key)
		{
			foreach (XElement value in element.Elements("Value"))
			{
				Type type = Type.GetType((string)value.Attribute("type"), true);
				key[(string)value.Attribute("name")] = System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value.Value);
			}
			foreach (XElement sub in element.Elements("Key"))
			{
				ReadOptionKey(sub, key.CreateSubKey((string)sub.Attribute("name")));
			}
		}

		// ---- compare ----

		/// <summary>
		/// The plug-in's diff viewer between the object as it is now (left: the side that accepted
		/// changes go into) and as opened (right: its snapshot in the compare project); null when no
		/// diff view factory accepts the object.
		/// </summary>
		public IEmbeddedDiffViewer CreateDiffViewer(Guid objectGuid)
		{
			IMetaObjectStub mos = ObjectManager.GetMetaObjectStub(ProjectHandle, objectGuid);
			if (mos == null)
			{
				return null;
			}
			Project.TakeSnapshot(objectGuid);
			foreach (IEmbeddedDiffViewerFactory factory in _diffFactories)
			{
				if (factory.AcceptsObjectType(mos.ObjectType, mos.EmbeddedObjectTypes))
				{
					return factory.Create(ProjectHandle, objectGuid, SampleProject.CompareProjectHandle, objectGuid, false, false, false, "Now", "As opened");
				}
			}
			return null;
		}
	}
}
