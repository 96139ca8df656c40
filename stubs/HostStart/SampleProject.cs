// Stand-in host program (the start): the sample project it holds (an application with a program, a
// function block with an action, a method, a property accessor and a transition, and the standard
// library), handed to the object manager and the language model as the host would after loading.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.HostStart
{
	public class SampleProject
	{
		/// <summary>The project that keeps the objects as they were when first opened (left side of Compare).</summary>
		public const int CompareProjectHandle = 2;

		public const string StandardLibrary = "Standard, 3.5.0.0 (System)";

		/// <summary>The standard function blocks as the library declares them.</summary>
		public static readonly string[] StandardDeclarations =
		{
			"FUNCTION_BLOCK SR\nVAR_INPUT\n\tSET1 : BOOL;\n\tRESET : BOOL;\nEND_VAR\nVAR_OUTPUT\n\tQ1 : BOOL;\nEND_VAR\n",
			"FUNCTION_BLOCK RS\nVAR_INPUT\n\tSET : BOOL;\n\tRESET1 : BOOL;\nEND_VAR\nVAR_OUTPUT\n\tQ1 : BOOL;\nEND_VAR\n",
			"FUNCTION_BLOCK CTU\nVAR_INPUT\n\tCU : BOOL;\n\tRESET : BOOL;\n\tPV : WORD;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\n\tCV : WORD;\nEND_VAR\n",
			"FUNCTION_BLOCK CTD\nVAR_INPUT\n\tCD : BOOL;\n\tLOAD : BOOL;\n\tPV : WORD;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\n\tCV : WORD;\nEND_VAR\n",
			"FUNCTION_BLOCK CTUD\nVAR_INPUT\n\tCU : BOOL;\n\tCD : BOOL;\n\tRESET : BOOL;\n\tLOAD : BOOL;\n\tPV : WORD;\nEND_VAR\nVAR_OUTPUT\n\tQU : BOOL;\n\tQD : BOOL;\n\tCV : WORD;\nEND_VAR\n",
			"FUNCTION_BLOCK TON\nVAR_INPUT\n\tIN : BOOL;\n\tPT : TIME;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\n\tET : TIME;\nEND_VAR\n",
			"FUNCTION_BLOCK TOF\nVAR_INPUT\n\tIN : BOOL;\n\tPT : TIME;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\n\tET : TIME;\nEND_VAR\n",
			"FUNCTION_BLOCK TP\nVAR_INPUT\n\tIN : BOOL;\n\tPT : TIME;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\n\tET : TIME;\nEND_VAR\n",
			"FUNCTION_BLOCK F_TRIG\nVAR_INPUT\n\tCLK : BOOL;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\nEND_VAR\nVAR\n\tM : BOOL;\nEND_VAR\n",
			"FUNCTION_BLOCK R_TRIG\nVAR_INPUT\n\tCLK : BOOL;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\nEND_VAR\nVAR\n\tM : BOOL;\nEND_VAR\n",
		};

		private readonly HostSetup _host;
		private readonly HashSet<Guid> _snapshots = new HashSet<Guid>();
		private List<Tuple<Guid, Guid, string, IObject, IMetaObject>> _built = new List<Tuple<Guid, Guid, string, IObject, IMetaObject>>();

		private SampleProject(HostSetup host)
		{
			_host = host;
			ApplicationName = "Application";
		}

		public string ApplicationName { get; private set; }
		public Guid ApplicationGuid { get; private set; }
		public Guid LibraryManagerGuid { get; private set; }
		public Guid ProgramGuid { get; private set; }
		public Guid FunctionBlockGuid { get; private set; }
		public Guid ActionGuid { get; private set; }
		public Guid MethodGuid { get; private set; }
		public Guid PropertyAccessorGuid { get; private set; }
		public Guid TransitionGuid { get; private set; }

		/// <summary>Guids of the standard library's function blocks by name (their signatures in the language model).</summary>
		public Dictionary<string, Guid> LibraryBlocks { get; private set; }

		internal static SampleProject Create(HostSetup host)
		{
			SampleProject p = new SampleProject(host);
			p.Build();
			return p;
		}

		private void Build()
		{
			ObjectManager om = _host.ObjectManager;
			int nProject = _host.ProjectHandle;

			ApplicationGuid = Guid.NewGuid();
			Add(Guid.Empty, ApplicationGuid, ApplicationName, new ApplicationObject.ApplicationObject());
			_host.HostProject.ActiveApplication = ApplicationGuid;
			_host.LanguageModel.ApplicationGuid = ApplicationGuid;

			// The library manager with the standard library; the library's declarations go to the language model.
			LibraryManagerGuid = Guid.NewGuid();
			Add(ApplicationGuid, LibraryManagerGuid, "Library Manager", new LibManObject.LibManObject());
			new LibraryLoader().LoadLibrary(StandardLibrary, nProject, LibraryManagerGuid, true);
			LibraryBlocks = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
			foreach (string stDecl in StandardDeclarations)
			{
				Guid guid = Guid.NewGuid();
				_host.LanguageModel.AddDeclaration(guid, Guid.Empty, stDecl, StandardLibrary);
				string stName = stDecl.Split('\n')[0].Substring("FUNCTION_BLOCK ".Length).Trim();
				LibraryBlocks[stName] = guid;
			}

			// The program.
			ProgramGuid = Guid.NewGuid();
			string stProgram =
				"PROGRAM PLC_PRG\n" +
				"VAR\n" +
				"\txStart : BOOL;\n" +
				"\txStop : BOOL;\n" +
				"\txMotor : BOOL;\n" +
				"\txDone : BOOL;\n" +
				"\tnCount : INT;\n" +
				"\ttDelay : TIME := T#2S;\n" +
				"\ttonDelay : TON;\n" +
				"\tfbMotor : FB_Motor;\n" +
				"END_VAR\n";
			AddDeclared(ApplicationGuid, ProgramGuid, "PLC_PRG", stProgram,
				decl => new POUObject.POUObject(decl, Implementation(
					Network("Self-holding motor", "xMotor := (xStart OR xMotor) AND NOT xStop;"),
					Network("Delay", "xDone := tonDelay(IN := xMotor, PT := tDelay);"),
					Network("Counter", "nCount := nCount + 1;"),
					Network("Motor block", "fbMotor(xEnable := xMotor);")), POULevel.Standard));

			// The function block with its action, method, property accessor and transition.
			FunctionBlockGuid = Guid.NewGuid();
			string stFB =
				"FUNCTION_BLOCK FB_Motor\n" +
				"VAR_INPUT\n" +
				"\t{attribute 'pingroup' := 'Control'}\n" +
				"\txEnable : BOOL;\n" +
				"END_VAR\n" +
				"VAR_OUTPUT\n" +
				"\txRunning : BOOL;\n" +
				"END_VAR\n" +
				"VAR\n" +
				"\tnSpeed : INT;\n" +
				"\ttpPulse : TP;\n" +
				"END_VAR\n";
			AddDeclared(ApplicationGuid, FunctionBlockGuid, "FB_Motor", stFB,
				decl => new POUObject.POUObject(decl, Implementation(
					Network("Run", "xRunning := xEnable AND nSpeed > 0;")), POULevel.Standard));

			ActionGuid = Guid.NewGuid();
			Add(FunctionBlockGuid, ActionGuid, "Reset", new ActionObject.ActionObject(Implementation(
				Network("Reset", "nSpeed := 0;", "xRunning := FALSE;"))));

			MethodGuid = Guid.NewGuid();
			AddDeclared(FunctionBlockGuid, MethodGuid, "SetSpeed",
				"METHOD SetSpeed : BOOL\nVAR_INPUT\n\tnNewSpeed : INT;\nEND_VAR\n",
				decl => new MethodObject.MethodObject(decl, Implementation(
					Network("Store", "nSpeed := nNewSpeed;", "SetSpeed := nNewSpeed > 0;"))));

			PropertyAccessorGuid = Guid.NewGuid();
			AddDeclared(FunctionBlockGuid, PropertyAccessorGuid, "Speed.Get",
				"PROPERTY Speed : INT\n",
				decl => new PropertyAccessorObject(decl, Implementation(
					Network("Get", "Speed := nSpeed;"))));

			TransitionGuid = Guid.NewGuid();
			Add(FunctionBlockGuid, TransitionGuid, "Running", new TransitionObject.TransitionObject(Implementation(
				Network("Condition", "Running := xRunning AND xEnable;"))));

			CompleteCalls(ProgramGuid);
			om.FinishLoadProject(nProject);
			// Keeps a copy of each object as loaded (calls completed), for Restore.
			_built = _built.Select(b => Tuple.Create(b.Item1, b.Item2, b.Item3, Copy(b.Item4), b.Item5)).ToList();
		}

		private void Add(Guid parentGuid, Guid objectGuid, string stName, IObject obj)
		{
			IMetaObject mo = _host.ObjectManager.AddObject(_host.ProjectHandle, parentGuid, objectGuid, stName, obj);
			SetMetaObject(obj, mo);
			DeclaredObject declared = obj as DeclaredObject;
			if (declared != null)
			{
				_built.Add(Tuple.Create(parentGuid, objectGuid, declared.Declaration != null ? declared.Declaration.Text : null, obj, mo));
			}
		}

		/// <summary>Puts every object back as the project was loaded (declarations, networks), as a reload does.</summary>
		public void Restore()
		{
			foreach (Tuple<Guid, Guid, string, IObject, IMetaObject> built in _built)
			{
				IMetaObject mo = _host.ObjectManager.GetObjectToModify(_host.ProjectHandle, built.Item2);
				IObject fresh = Copy(built.Item4);
				((MetaObject)mo).Object = fresh;
				_host.ObjectManager.SetObject(mo, true, null);
				SetMetaObject(fresh, built.Item5);
				if (built.Item3 != null)
				{
					_host.LanguageModel.AddDeclaration(built.Item2, built.Item1, built.Item3, null);
				}
			}
		}

		private void AddDeclared(Guid parentGuid, Guid objectGuid, string stName, string stDeclaration, Func<IVarDeclObject, IObject> create)
		{
			Add(parentGuid, objectGuid, stName, create(new VarDeclObject.VarDeclObject(stDeclaration)));
			_host.LanguageModel.AddDeclaration(objectGuid, parentGuid, stDeclaration, null);
		}

		private static void SetMetaObject(IObject obj, IMetaObject mo)
		{
			DeclaredObject declared = obj as DeclaredObject;
			if (declared != null)
			{
				declared.MetaObject = mo;
			}
			ApplicationObject.ApplicationObject app = obj as ApplicationObject.ApplicationObject;
			if (app != null)
			{
				app.MetaObject = mo;
			}
			LibManObject.LibManObject libMan = obj as LibManObject.LibManObject;
			if (libMan != null)
			{
				libMan.MetaObject = mo;
			}
		}

		private static NWLImplementationObject Implementation(params NWLNetwork[] networks)
		{
			NWLImplementationObject impl = new NWLImplementationObject();
			foreach (NWLNetwork network in networks)
			{
				impl.AppendNetwork(network);
			}
			return impl;
		}

		/// <summary>A network with a title and one box tree per statement.</summary>
		private static NWLNetwork Network(string stTitle, params string[] statements)
		{
			NWLNetwork network = new NWLNetwork();
			network.Title = stTitle;
			foreach (string stStatement in statements)
			{
				network.AppendTree(NWLTextParser.ParseStatement(stStatement));
			}
			return network;
		}

		/// <summary>
		/// The statement text names a call by its instance only: the boxes of function block calls get the
		/// instance's type and the pins of that type's signature, as the host's parser does with the declarations.
		/// </summary>
		private void CompleteCalls(Guid objectGuid)
		{
			DeclaredObject obj = _host.ObjectManager.GetObjectToRead(_host.ProjectHandle, objectGuid).Object as DeclaredObject;
			INWLImplementationObject impl = obj != null ? obj.Implementation as INWLImplementationObject : null;
			if (impl == null)
			{
				return;
			}
			foreach (INetwork network in impl.NetworkList)
			{
				for (int i = 0; i < network.NetworkItemCount; i++)
				{
					CompleteCalls(objectGuid, network.GetTree(i), false);
				}
			}
		}

		private void CompleteCalls(Guid objectGuid, IBoxTree tree, bool bConnected)
		{
			IBoxTreeAssign assign = tree as IBoxTreeAssign;
			if (assign != null)
			{
				CompleteCalls(objectGuid, assign.RValue, true);
				return;
			}
			IBoxTreeBox box = tree as IBoxTreeBox;
			if (box == null)
			{
				return;
			}
			foreach (IBoxTree input in box.InputItemList)
			{
				CompleteCalls(objectGuid, input, true);
			}
			ILConverter.CompleteCall(objectGuid, box, bConnected);
		}

		/// <summary>Keeps a copy of the object, as it is now, in the compare project (once per object).</summary>
		public void TakeSnapshot(Guid objectGuid)
		{
			if (_snapshots.Contains(objectGuid))
			{
				return;
			}
			IMetaObject mo = _host.ObjectManager.GetObjectToRead(_host.ProjectHandle, objectGuid);
			IObject copy = Copy(mo != null ? mo.Object : null);
			if (copy == null)
			{
				return;
			}
			_snapshots.Add(objectGuid);
			IMetaObject copyMo = _host.ObjectManager.AddObject(CompareProjectHandle, Guid.Empty, objectGuid, mo.Name, copy);
			SetMetaObject(copy, copyMo);
		}

		private static IObject Copy(IObject obj)
		{
			DeclaredObject declared = obj as DeclaredObject;
			if (declared == null)
			{
				return null;
			}
			IVarDeclObject decl = declared.Declaration != null ? new VarDeclObject.VarDeclObject(declared.Declaration.Text) : null;
			ICloneable cloneable = declared.Implementation as ICloneable;
			object impl = cloneable != null ? cloneable.Clone() : declared.Implementation;
			if (obj is POUObject.POUObject)
			{
				return new POUObject.POUObject(decl, impl, ((POUObject.POUObject)obj).Level);
			}
			if (obj is ActionObject.ActionObject)
			{
				return new ActionObject.ActionObject(impl);
			}
			if (obj is MethodObject.MethodObject)
			{
				return new MethodObject.MethodObject(decl, impl);
			}
			if (obj is PropertyAccessorObject)
			{
				return new PropertyAccessorObject(decl, impl);
			}
			if (obj is TransitionObject.TransitionObject)
			{
				return new TransitionObject.TransitionObject(impl);
			}
			return null;
		}
	}
}
