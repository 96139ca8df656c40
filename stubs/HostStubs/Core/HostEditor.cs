// Stand-in for the host's object editors (POU, action, method, property accessor, transition): the
// editor part that takes objects from the object manager, around the plug-in's view.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core.Objects
{
	public class HostObjectEditor : IPOUEditor, IActionEditor, IMethodEditor, IPropertyAccessorEditor, ITransitionEditor
	{
		private IEditorView _view;
		private int _nProjectHandle = -1;
		private Guid _objectGuid;
		private IMetaObject _toModify;

		/// <summary>The object manager used; the start sets it (shared with the plug-in).</summary>
		public static IObjectManager8 ObjectManager { get; set; }

		public void Initialize(IEditorView view)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			_view = view;
		}

		#region IEditor

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			bool bChanged = _objectGuid != Guid.Empty && (_nProjectHandle != nProjectHandle || _objectGuid != objectGuid);
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_toModify = null;
			// A view that already showed another object must read the new one.
			if (bChanged && _view != null && _view.Editor != null && _view.Editor != this)
				_view.Editor.Reload();
		}

		/// <summary>While an object is taken to modify, reading gives that object.</summary>
		public IMetaObject GetObjectToRead()
		{
			if (_toModify != null)
				return _toModify;
			return ObjectManager.GetObjectToRead(_nProjectHandle, _objectGuid);
		}

		/// <summary>The same object to modify is handed out until Save with bCommit.</summary>
		public IMetaObject GetObjectToModify()
		{
			if (_toModify == null)
				_toModify = ObjectManager.GetObjectToModify(_nProjectHandle, _objectGuid);
			return _toModify;
		}

		public void Save(bool bCommit)
		{
			if (_toModify == null)
				return;
			IMetaObject mo = _toModify;
			if (bCommit)
				_toModify = null;
			ObjectManager.SetObject(mo, bCommit, this);
		}

		public void Reload()
		{
			_toModify = null;
			if (_view != null && _view.Editor != null && _view.Editor != this)
				_view.Editor.Reload();
		}

		#endregion

		#region IEditorView (the plug-in's view)

		public IEditor Editor
		{
			get { return this; }
		}

		public Control[] Panes
		{
			get { return _view.Panes; }
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			_view.GetSelection(out nPosition, out nLength);
		}

		public void Select(long nPosition, int nLength)
		{
			_view.Select(nPosition, nLength);
		}

		public Control Control
		{
			get { return _view.Control; }
		}

		public Icon SmallIcon
		{
			get { return _view.SmallIcon; }
		}

		public Icon LargeIcon
		{
			get { return _view.LargeIcon; }
		}

		public string Caption
		{
			get { return _view.Caption; }
		}

		public string Description
		{
			get { return _view.Description; }
		}

		public DockingPosition DefaultDockingPosition
		{
			get { return _view.DefaultDockingPosition; }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return _view.PossibleDockingPositions; }
		}

		/// <summary>The plug-in's view this editor wraps.</summary>
		public IEditorView View
		{
			get { return _view; }
		}

		#endregion
	}
}
