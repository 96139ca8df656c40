// Stand-in for the host's object editors (POUEditor, ActionEditor, MethodEditor, PropertyEditor, TransitionEditor):
// a viewless editor that hosts the implementation view a factory hands it, with the declaration as plain text above it.
namespace PELTELOR.ElreVia.VarDeclObject
{
	using System;
	using PELTELOR.ElreVia.Core.ComponentModel;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;

	/// <summary>Reads and writes the declaration text of an object and lets the language model read it again.</summary>
	public static class DeclarationAccess
	{
		public static IObjectManager8 ObjectManager
		{
			get { return (IObjectManager8)ComponentModel.Singleton.GetSharedInstance(typeof(IObjectManager8), false); }
		}

		public static IVarDeclObject Find(IObject obj)
		{
			if (obj == null)
			{
				return null;
			}
			PELTELOR.ElreVia.POUObject.DeclaredObject declared = obj as PELTELOR.ElreVia.POUObject.DeclaredObject;
			if (declared != null && declared.Declaration != null)
			{
				return declared.Declaration;
			}
			foreach (IEmbeddedObject embedded in obj.EmbeddedObjects ?? new IEmbeddedObject[0])
			{
				if (embedded is IVarDeclObject)
				{
					return (IVarDeclObject)embedded;
				}
			}
			return null;
		}

		public static string Read(int nProjectHandle, Guid objectGuid)
		{
			IMetaObject mo = ObjectManager.GetObjectToRead(nProjectHandle, objectGuid);
			IVarDeclObject decl = mo != null ? Find(mo.Object) : null;
			return decl != null ? decl.Text : null;
		}

		/// <summary>Stores the text in the object's declaration and hands it to the language model.</summary>
		public static bool Write(int nProjectHandle, Guid objectGuid, string stText)
		{
			IObjectManager8 objectManager = ObjectManager;
			IMetaObject mo = objectManager.GetObjectToModify(nProjectHandle, objectGuid);
			IVarDeclObject decl = mo != null ? Find(mo.Object) : null;
			if (decl == null)
			{
				return false;
			}
			decl.Text = stText;
			objectManager.SetObject(mo, true, null);
			LanguageModelManager model = ComponentModel.Singleton.GetSharedInstance(typeof(ILanguageModelManager27), true) as LanguageModelManager;
			if (model != null)
			{
				model.AddDeclaration(objectGuid, mo.ParentObjectGuid, stText, null);
			}
			return true;
		}
	}
}

namespace PELTELOR.ElreVia.POUEditor
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.VarDeclObject;

	/// <summary>
	/// Editor of a POU, action, method, property accessor or transition: the object's declaration as
	/// plain text on top (written back when the text box is left), the implementation view below.
	/// </summary>
	public class ObjectEditor : IPOUEditor, IActionEditor, IMethodEditor, IPropertyAccessorEditor, ITransitionEditor
	{
		private readonly SplitContainer _split = new SplitContainer();
		private readonly TextBox _declaration = new TextBox();
		private IEditorView _view;
		private bool _bDeclarationChanged;
		private bool _bSaving;

		public ObjectEditor()
		{
			ProjectHandle = -1;
			_split.Orientation = Orientation.Horizontal;
			_split.Dock = DockStyle.Fill;
			_declaration.Multiline = true;
			_declaration.AcceptsTab = true;
			_declaration.AcceptsReturn = true;
			_declaration.ScrollBars = ScrollBars.Both;
			_declaration.WordWrap = false;
			_declaration.Dock = DockStyle.Fill;
			_declaration.Font = new Font(FontFamily.GenericMonospace, 9f);
			_declaration.TextChanged += (s, e) => _bDeclarationChanged = true;
			_declaration.Leave += (s, e) => SaveDeclaration();
			_split.Panel1.Controls.Add(_declaration);
		}

		public int ProjectHandle { get; private set; }
		public Guid ObjectGuid { get; private set; }

		public void Initialize(IEditorView view)
		{
			_view = view;
			_view.Control.Dock = DockStyle.Fill;
			_split.Panel2.Controls.Add(_view.Control);
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			if (ObjectGuid == Guid.Empty && objectGuid != Guid.Empty)
			{
				DeclarationAccess.ObjectManager.ObjectModified += OnObjectModified;
			}
			ProjectHandle = nProjectHandle;
			ObjectGuid = objectGuid;
			IEditor viewEditor = _view as IEditor;
			if (viewEditor != null)
			{
				viewEditor.SetObject(nProjectHandle, objectGuid);
			}
			Reload();
		}

		public IMetaObject GetObjectToRead()
		{
			return ObjectGuid == Guid.Empty ? null : DeclarationAccess.ObjectManager.GetObjectToRead(ProjectHandle, ObjectGuid);
		}

		public IMetaObject GetObjectToModify()
		{
			return ObjectGuid == Guid.Empty ? null : DeclarationAccess.ObjectManager.GetObjectToModify(ProjectHandle, ObjectGuid);
		}

		/// <summary>Stores the declaration and lets the implementation view store its pending edits (the view calls back here, hence the guard).</summary>
		public void Save(bool bCommit)
		{
			if (_bSaving)
			{
				return;
			}
			_bSaving = true;
			try
			{
				SaveDeclaration();
				IEditor viewEditor = _view as IEditor;
				if (viewEditor != null)
				{
					viewEditor.Save(bCommit);
				}
			}
			finally
			{
				_bSaving = false;
			}
		}

		public void Reload()
		{
			string stDeclaration = ObjectGuid == Guid.Empty ? null : DeclarationAccess.Read(ProjectHandle, ObjectGuid);
			_split.Panel1Collapsed = stDeclaration == null;
			_declaration.Text = ToTextBox(stDeclaration);
			_bDeclarationChanged = false;
			IEditor viewEditor = _view as IEditor;
			if (viewEditor != null)
			{
				viewEditor.Reload();
			}
		}

		/// <summary>Shows a declaration changed elsewhere (e.g. by auto declare) unless the text box holds unsaved edits.</summary>
		private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
		{
			if (e.ProjectHandle != ProjectHandle || e.ObjectGuid != ObjectGuid || _bDeclarationChanged)
			{
				return;
			}
			string stDeclaration = DeclarationAccess.Read(ProjectHandle, ObjectGuid);
			if (stDeclaration != null && stDeclaration != _declaration.Text.Replace("\r\n", "\n"))
			{
				_declaration.Text = ToTextBox(stDeclaration);
				_bDeclarationChanged = false;
			}
		}

		private static string ToTextBox(string stText)
		{
			return (stText ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n");
		}

		private void SaveDeclaration()
		{
			if (_bDeclarationChanged && ObjectGuid != Guid.Empty)
			{
				_bDeclarationChanged = false;
				DeclarationAccess.Write(ProjectHandle, ObjectGuid, _declaration.Text.Replace("\r\n", "\n"));
			}
		}

		// IEditorView: the editor is the view the frame shows; the implementation view is a pane of it.

		public IEditor Editor
		{
			get { return this; }
		}

		public Control Control
		{
			get { return _split; }
		}

		/// <summary>The editor's panes: the declaration text box and the implementation view's control.</summary>
		public Control[] Panes
		{
			get { return _view != null ? new Control[] { _declaration, _view.Control } : new Control[] { _declaration }; }
		}

		public Icon SmallIcon
		{
			get { return _view != null ? _view.SmallIcon : null; }
		}

		public Icon LargeIcon
		{
			get { return _view != null ? _view.LargeIcon : null; }
		}

		public string Caption
		{
			get
			{
				IMetaObject mo = GetObjectToRead();
				return mo != null ? mo.Name : (_view != null ? _view.Caption : string.Empty);
			}
		}

		public string Description
		{
			get { return _view != null ? _view.Description : string.Empty; }
		}

		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Document; }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Document; }
		}

		public IEditorView View
		{
			get { return _view; }
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			nPosition = -1;
			nLength = 0;
			if (_view != null)
			{
				_view.GetSelection(out nPosition, out nLength);
			}
		}

		public void Select(long nPosition, int nLength)
		{
			if (_view != null)
			{
				_view.Select(nPosition, nLength);
			}
		}
	}
}
