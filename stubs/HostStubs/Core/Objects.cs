// Stand-in for the host's object model interfaces (objects, meta objects, editors, object events).
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core.Objects
{
	public interface IUniqueIdGenerator
	{
	}

	public interface IObjectProperty
	{
	}

	public interface IObject
	{
		IMetaObject MetaObject { get; }

		IEmbeddedObject[] EmbeddedObjects { get; }

		IUniqueIdGenerator UniqueIdGenerator { get; }

		/// <summary>Text of the object at the position; may adjust position and length.</summary>
		string GetContentString(ref long nPosition, ref int nLength, bool bWord);
	}

	public interface IEmbeddedObject : IObject
	{
		IObject OwnerObject { get; set; }
	}

	public interface IHiddenObject
	{
	}

	public interface IHiddenObjectAdorner
	{
		bool ShouldBeHidden(IObject obj);
	}

	public interface IMetaObjectStub
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		Guid ParentObjectGuid { get; }

		string Name { get; }

		Type ObjectType { get; }

		Type[] EmbeddedObjectTypes { get; }

		Guid[] SubObjectGuids { get; }
	}

	public interface IMetaObject
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		Guid ParentObjectGuid { get; }

		string Name { get; }

		Guid Namespace { get; }

		IObject Object { get; }

		Guid[] SubObjectGuids { get; }

		bool OrderedSubObjects { get; }

		int Index { get; }

		bool IsToModify { get; }

		IObjectProperty[] Properties { get; }

		IObjectProperty GetProperty(Guid propertyGuid);

		void AddProperty(IObjectProperty property);

		void RemoveProperty(Guid propertyGuid);
	}

	/// <summary>Base class of generic storable objects.</summary>
	public class GenericObject2
	{
	}

	public interface IEditor
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		void SetObject(int nProjectHandle, Guid objectGuid);

		IMetaObject GetObjectToRead();

		IMetaObject GetObjectToModify();

		void Save(bool bCommit);

		void Reload();
	}

	public interface IEditorBasedFindReplace
	{
		bool UndoableReplace(long nPosition, int nLength, string stReplacement);
	}

	public interface IPOUEditor : IEditor, IEditorView
	{
		void Initialize(IEditorView view);
	}

	public interface IActionEditor : IEditor, IEditorView
	{
		void Initialize(IEditorView view);
	}

	public interface IMethodEditor : IEditor, IEditorView
	{
		void Initialize(IEditorView view);
	}

	public interface IPropertyAccessorEditor : IEditor, IEditorView
	{
		void Initialize(IEditorView view);
	}

	public interface ITransitionEditor : IEditor, IEditorView
	{
		void Initialize(IEditorView view);
	}

	public interface ILibManEditor2
	{
		void SelectObject(int nProjectHandle, Guid objectGuid);
	}

	public interface IIECTextEditor7
	{
		event EventHandler TextChanged;

		event KeyEventHandler KeyUp;

		event KeyEventHandler KeyDown;

		void DisableImplicitReturn();
	}

	public interface IUndoableAction
	{
		string Description { get; }

		object Undo();

		object Redo();
	}

	public interface IUndoManager
	{
		bool CanUndo { get; }

		bool CanRedo { get; }

		void AddAction(IUndoableAction action);

		void BeginCompoundAction(string stDescription);

		void EndCompoundAction();

		void Undo();

		void Redo();

		void Clear();
	}

	/// <summary>Accept state of a compare row; a row not accepted is open (the diff engine and the viewer use both names).</summary>
	public enum AcceptState
	{
		Open = 0,
		NotAccepted = Open,
		Accepted = 1
	}

	/// <summary>Well-known object types; the start may set them.</summary>
	public static class ObjectTypes
	{
		private static Type s_implementationObjectType = typeof(IEmbeddedObject);

		/// <summary>The interface that implementation objects (the code part of a POU) implement.</summary>
		public static Type ImplementationObjectType
		{
			get { return s_implementationObjectType; }
			set { s_implementationObjectType = value; }
		}
	}

	public class ObjectEventArgs : EventArgs
	{
		public ObjectEventArgs(int nProjectHandle, Guid objectGuid)
		{
			ProjectHandle = nProjectHandle;
			ObjectGuid = objectGuid;
		}

		public int ProjectHandle { get; private set; }

		public Guid ObjectGuid { get; private set; }
	}

	public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

	public class ObjectModifiedEventArgs : ObjectEventArgs
	{
		public ObjectModifiedEventArgs(int nProjectHandle, Guid objectGuid, object editor)
			: base(nProjectHandle, objectGuid)
		{
			Editor = editor;
		}

		/// <summary>Who handed the object back (the hint given to SetObject).</summary>
		public object Editor { get; private set; }
	}

	public delegate void ObjectModifiedEventHandler(object sender, ObjectModifiedEventArgs e);

	public class ObjectMovedEventArgs : ObjectEventArgs
	{
		public ObjectMovedEventArgs(int nProjectHandle, Guid objectGuid, Guid oldParentGuid, Guid newParentGuid)
			: base(nProjectHandle, objectGuid)
		{
			OldParentObjectGuid = oldParentGuid;
			NewParentObjectGuid = newParentGuid;
		}

		public Guid OldParentObjectGuid { get; private set; }

		public Guid NewParentObjectGuid { get; private set; }
	}

	public delegate void ObjectMovedEventHandler(object sender, ObjectMovedEventArgs e);

	public class ObjectRemovedEventArgs : ObjectEventArgs
	{
		public ObjectRemovedEventArgs(IMetaObject metaObject)
			: base(metaObject.ProjectHandle, metaObject.ObjectGuid)
		{
			MetaObject = metaObject;
		}

		public IMetaObject MetaObject { get; private set; }
	}

	public delegate void ObjectRemovedEventHandler(object sender, ObjectRemovedEventArgs e);

	public interface IObjectManager
	{
		bool ExistsObject(int nProjectHandle, Guid objectGuid);
	}

	public interface IObjectManager8 : IObjectManager
	{
		bool IsObjectLoaded(int nProjectHandle, Guid objectGuid);

		IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);

		IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);

		void SetObject(IMetaObject metaObject, bool bCommit, object hint);

		IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);

		Guid[] GetAllObjects(int nProjectHandle);

		void FinishLoadProject(int nProjectHandle);

		object GetProjectStructure(int nProjectHandle);

		event ObjectEventHandler ObjectAdded;

		event ObjectModifiedEventHandler ObjectModified;

		event ObjectRemovedEventHandler ObjectRemoved;

		event ObjectMovedEventHandler ObjectMoved;
	}

	public interface ILibManObject
	{
		PELTELOR.ElreVia.LibManObject.ILibManItem[] GetAllLibraries(bool bRecursive);
	}
}
