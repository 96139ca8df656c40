// Stand-in for the host's engine: frame (main window, views), projects, OEM settings, editors,
// resources and the static system instances. The start fills the settable parts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core
{
	public interface IWinFormWrapper : IWin32Window
	{
	}

	public interface IWinFormWrapperProxy
	{
		IWinFormWrapper FrameForm { get; }
	}

	/// <summary>Wraps the main window.</summary>
	public class WinFormWrapper : IWinFormWrapper
	{
		private readonly IWin32Window _window;

		public WinFormWrapper(IWin32Window window)
		{
			_window = window;
		}

		public IntPtr Handle
		{
			get { return _window.Handle; }
		}
	}

	public interface IMessageService
	{
		void Information(string stMessage);

		void Error(string stMessage);
	}

	public interface IProject
	{
		int Handle { get; }

		string Id { get; }

		string Path { get; }

		Guid ActiveApplication { get; }

		bool HasAttribute(string stAttribute);
	}

	public interface IProjectManager
	{
		IProject PrimaryProject { get; }

		IProject[] Projects { get; }
	}

	public interface IOEMCustomization
	{
		bool HasValue(string stSection, string stKey);

		bool GetBoolValue(string stSection, string stKey);
	}

	public interface IEditorManager
	{
		IEditor[] GetEditors(int nProjectHandle, Guid objectGuid);

		void SaveEditor(IEditor editor, bool bCommit);
	}

	public interface IResourceManager
	{
		string GetString(Type type, string stName);

		Icon GetIcon(Type type, string stResourceName);
	}

	public interface IFrame
	{
		IMessageService MessageService { get; }

		IEditorView EditorViewInFront { get; }

		IView OpenView(Guid factoryGuid, string stInstancePath);

		IEditorView OpenEditorView(IMetaObjectStub mos, Guid factoryGuid, string stDocumentPosition);

		Icon GetIconForObject(IMetaObjectStub mos, bool bLarge);

		void DisplayContextMenu(Guid menuGuid, object commandArguments, object selection, Control control, Point point);

		event ViewEventHandler ViewOpened;

		event ViewEventHandler ViewClosed;
	}

	public interface IFrame4 : IFrame
	{
		event ViewCancelEventHandler ViewClosing;
	}

	public interface IEngine
	{
		IFrame Frame { get; }

		IProjectManager Projects { get; }

		IMessageService MessageService { get; }

		IResourceManager ResourceManager { get; }
	}

	public interface IEngine3
	{
		IFrame Frame { get; }

		IProjectManager Projects { get; }

		IMessageService MessageService { get; }

		IOEMCustomization OEMCustomization { get; }

		ICommandManager CommandManager { get; }

		IEditorManager EditorManager { get; }
	}

	public class Project : IProject
	{
		private readonly HashSet<string> _attributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public Project(int nHandle, string stId, string stPath)
		{
			Handle = nHandle;
			Id = stId;
			Path = stPath;
		}

		public int Handle { get; private set; }

		public string Id { get; private set; }

		public string Path { get; private set; }

		public Guid ActiveApplication { get; set; }

		public void AddAttribute(string stAttribute)
		{
			_attributes.Add(stAttribute);
		}

		public bool HasAttribute(string stAttribute)
		{
			return _attributes.Contains(stAttribute);
		}
	}

	public class ProjectManager : IProjectManager
	{
		private readonly List<IProject> _projects = new List<IProject>();

		/// <summary>The first project added becomes the primary one.</summary>
		public void AddProject(IProject project)
		{
			_projects.Add(project);
			if (PrimaryProject == null)
				PrimaryProject = project;
		}

		public IProject PrimaryProject { get; set; }

		public IProject[] Projects
		{
			get { return _projects.ToArray(); }
		}
	}

	/// <summary>OEM settings by section and key, handed in by the start.</summary>
	public class OEMCustomization : IOEMCustomization
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void SetValue(string stSection, string stKey, string stValue)
		{
			_values[stSection + "\\" + stKey] = stValue;
		}

		public bool HasValue(string stSection, string stKey)
		{
			return _values.ContainsKey(stSection + "\\" + stKey);
		}

		public bool GetBoolValue(string stSection, string stKey)
		{
			string stValue;
			if (!_values.TryGetValue(stSection + "\\" + stKey, out stValue))
				throw new KeyNotFoundException("No OEM value " + stSection + "\\" + stKey);
			stValue = stValue.Trim();
			if (stValue == "1")
				return true;
			if (stValue == "0")
				return false;
			return bool.Parse(stValue);
		}
	}

	/// <summary>Reads strings from a type's resources and icons from its assembly's manifest resources.</summary>
	public class ResourceManager : IResourceManager
	{
		public string GetString(Type type, string stName)
		{
			return new System.Resources.ResourceManager(type).GetString(stName);
		}

		public Icon GetIcon(Type type, string stResourceName)
		{
			using (Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
			{
				return stream != null ? new Icon(stream) : null;
			}
		}
	}

	/// <summary>
	/// The frame: keeps the open views and the view in front. Showing a view in a window is the
	/// start's part (ShowView / CloseView hooks); editor view factories are registered by the start.
	/// </summary>
	public class Frame : IFrame4
	{
		private readonly List<IModelessEditorViewFactory> _editorFactories = new List<IModelessEditorViewFactory>();
		private readonly Dictionary<Guid, Func<IView>> _viewFactories = new Dictionary<Guid, Func<IView>>();
		private readonly List<IView> _views = new List<IView>();

		public event ViewEventHandler ViewOpened;

		public event ViewEventHandler ViewClosed;

		public event ViewCancelEventHandler ViewClosing;

		public IMessageService MessageService { get; set; }

		/// <summary>Puts a view into the main window, or brings one that is open there to the front (set by the start).</summary>
		public Action<IView> ShowView { get; set; }

		/// <summary>Shows a context menu (set by the start).</summary>
		public Action<Guid, Control, Point> ShowContextMenu { get; set; }

		public IEditorView EditorViewInFront { get; set; }

		public IView[] Views
		{
			get { return _views.ToArray(); }
		}

		public void RegisterEditorViewFactory(IModelessEditorViewFactory factory)
		{
			_editorFactories.Add(factory);
		}

		public void RegisterViewFactory(Guid factoryGuid, Func<IView> create)
		{
			_viewFactories[factoryGuid] = create;
		}

		public IView OpenView(Guid factoryGuid, string stInstancePath)
		{
			foreach (IView view in _views)
				if (!(view is IEditorView) && TypeGuidOf(view) == factoryGuid)
					return view;
			Func<IView> create;
			if (!_viewFactories.TryGetValue(factoryGuid, out create))
				return null;
			IView newView = create();
			AddView(newView);
			return newView;
		}

		public IEditorView OpenEditorView(IMetaObjectStub mos, Guid factoryGuid, string stDocumentPosition)
		{
			foreach (IView view in _views)
			{
				IEditorView ev = view as IEditorView;
				if (ev != null && ev.Editor != null && ev.Editor.ProjectHandle == mos.ProjectHandle && ev.Editor.ObjectGuid == mos.ObjectGuid)
				{
					EditorViewInFront = ev;
					if (ShowView != null)
						ShowView(ev);
					return ev;
				}
			}
			IModelessEditorViewFactory factory = FindFactory(mos, factoryGuid);
			if (factory == null)
				return null;
			IEditorView editorView = factory.Create();
			editorView.Editor.SetObject(mos.ProjectHandle, mos.ObjectGuid);
			AddView(editorView);
			EditorViewInFront = editorView;
			return editorView;
		}

		/// <summary>Closes the view unless a ViewClosing handler cancels; true when closed.</summary>
		public bool CloseView(IView view)
		{
			if (ViewClosing != null)
			{
				ViewCancelEventArgs args = new ViewCancelEventArgs(view);
				ViewClosing(this, args);
				if (args.Cancel)
					return false;
			}
			_views.Remove(view);
			if (EditorViewInFront == view)
				EditorViewInFront = null;
			if (ViewClosed != null)
				ViewClosed(this, new ViewEventArgs(view));
			return true;
		}

		public Icon GetIconForObject(IMetaObjectStub mos, bool bLarge)
		{
			IModelessEditorViewFactory factory = FindFactory(mos, Guid.Empty);
			if (factory == null)
				return null;
			IHasDynamicIcons dynamicIcons = factory as IHasDynamicIcons;
			if (dynamicIcons != null)
				return bLarge ? dynamicIcons.GetLargeIcon(mos) : dynamicIcons.GetSmallIcon(mos);
			return bLarge ? factory.LargeIcon : factory.SmallIcon;
		}

		public void DisplayContextMenu(Guid menuGuid, object commandArguments, object selection, Control control, Point point)
		{
			if (ShowContextMenu != null)
				ShowContextMenu(menuGuid, control, point);
		}

		private void AddView(IView view)
		{
			_views.Add(view);
			if (ShowView != null)
				ShowView(view);
			if (ViewOpened != null)
				ViewOpened(this, new ViewEventArgs(view));
		}

		private IModelessEditorViewFactory FindFactory(IMetaObjectStub mos, Guid factoryGuid)
		{
			foreach (IModelessEditorViewFactory factory in _editorFactories)
			{
				if (factoryGuid != Guid.Empty)
				{
					if (TypeGuidOf(factory) == factoryGuid)
						return factory;
				}
				else if (mos.ObjectType != null && factory.AcceptsObjectType(mos.ObjectType, mos.EmbeddedObjectTypes))
					return factory;
			}
			return null;
		}

		private static Guid TypeGuidOf(object obj)
		{
			TypeGuidAttribute attr = (TypeGuidAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(TypeGuidAttribute), false);
			return attr != null ? attr.Guid : Guid.Empty;
		}
	}

	/// <summary>Finds the editors of the frame's open editor views.</summary>
	public class EditorManager : IEditorManager
	{
		private readonly Frame _frame;

		public EditorManager(Frame frame)
		{
			_frame = frame;
		}

		public IEditor[] GetEditors(int nProjectHandle, Guid objectGuid)
		{
			List<IEditor> editors = new List<IEditor>();
			foreach (IView view in _frame.Views)
			{
				IEditorView ev = view as IEditorView;
				if (ev != null && ev.Editor != null && ev.Editor.ProjectHandle == nProjectHandle && ev.Editor.ObjectGuid == objectGuid)
					editors.Add(ev.Editor);
			}
			return editors.ToArray();
		}

		public void SaveEditor(IEditor editor, bool bCommit)
		{
			editor.Save(bCommit);
		}
	}

	public class HostEngine : IEngine, IEngine3
	{
		public IFrame Frame { get; set; }

		public IProjectManager Projects { get; set; }

		public IMessageService MessageService { get; set; }

		public IResourceManager ResourceManager { get; set; }

		public IOEMCustomization OEMCustomization { get; set; }

		public ICommandManager CommandManager { get; set; }

		public IEditorManager EditorManager { get; set; }
	}

	/// <summary>Static access to the main services; the start sets them.</summary>
	public static class SystemInstances
	{
		public static IEngine Engine { get; set; }

		public static PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelManager21 LanguageModelMgr { get; set; }

		public static IOptionStorage OptionStorage { get; set; }
	}

	/// <summary>Base of the cells of the graphical editor control.</summary>
	public abstract class Cell
	{
		public Cell Parent
		{
			get { return ParentCell; }
		}

		protected abstract Cell ParentCell { get; }

		public abstract int Right { get; }
	}

	/// <summary>Kinds of focused elements.</summary>
	public static class CellType
	{
		public const long BoxIn = 1;
		public const long BoxOut = 2;
		public const long BoxInOut = 3;
	}

	public delegate bool CellSelectionHandler(PELTELOR.ElreVia.Controls.Controls.GfxCell lastFocusedCell, PELTELOR.ElreVia.Controls.Controls.GfxCell clickedCell, bool bShift, bool bCtrl, PELTELOR.ElreVia.Controls.Controls.GfxSelectionEvent selectionEvent);

	public delegate PELTELOR.ElreVia.Controls.Controls.GfxCell NeighborCellHandler(PELTELOR.ElreVia.Controls.Controls.GfxCell cell, PELTELOR.ElreVia.Controls.Controls.GfxDirection direction, bool bAlternative);

	public static class ResourceTools
	{
	}
}

namespace PELTELOR.ElreVia.Core.Localization
{
	public static class Localizer
	{
	}
}
