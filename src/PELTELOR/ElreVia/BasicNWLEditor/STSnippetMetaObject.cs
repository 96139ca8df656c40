using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NWLEditor;

namespace PELTELOR.ElreVia.BasicNWLEditor
{
	/// <summary>
	/// This class implements the IGenericObject interface of ElreVia and is a helper class to access ST objects with a certain Guid.
	/// </summary>
	[TypeGuid("{7658c627-326b-4a20-8f91-1d03cd913223}"), StorageVersion("3.5.6.0")]
	class STSnippetMetaObject : GenericObject2, IMetaObject
	{
		#region Fields
		private IObject _obj;
		private Guid _objectGuid;
		#endregion Fields
		#region Constructor
		/// <summary>
		/// Standard constructor which is used by the class factory as it has to be able to create objects of this class.
		/// </summary>
		public STSnippetMetaObject() : base() { }
		
		/// <summary>
		/// Creates a meta object that wraps the given object under the given object guid.
		/// </summary>
		public STSnippetMetaObject(IObject obj, Guid objectGuid) : base()
		{
			// The wrapped object is usually the snippet's action object, which the text document
			// provider expects.
			_obj = obj;
			_objectGuid = objectGuid;
		}
		#endregion Constructor
		#region IMetaObject interface

		/// <summary>
		/// The guid is the one supplied by the caller and is not checked against the wrapped
		/// object.
		/// </summary>
		public System.Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		public int ProjectHandle
		{
			get { return APEnvironment.Engine.Projects.PrimaryProject.Handle; }
		}

		public IObject Object
		{
			get { return _obj; }
		}

		/// <summary>
		/// The wrapper has no name, namespace, parent or position of its own, so these return empty
		/// or zero values.
		/// </summary>
		public string Name
		{
			get
			{
				return string.Empty;
			}
		}
		public System.Guid Namespace
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Sub objects and properties are not supported; any caller touching them gets an
		/// exception, so the wrapper must only reach code that reads Object, ObjectGuid and
		/// ProjectHandle.
		/// </summary>
		public System.Guid[] SubObjectGuids
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public bool OrderedSubObjects
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public int Index
		{
			get { return 0; }
		}

		public Guid ParentObjectGuid
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Always reports itself as writable, so editors treat the snippet as modifiable unless set
		/// read-only elsewhere.
		/// </summary>
		public bool IsToModify
		{
			get { return true; }
		}

		public IObjectProperty[] Properties
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public IObjectProperty GetProperty(Guid propertyGuid)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void AddProperty(IObjectProperty property)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void RemoveProperty(Guid propertyGuid)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion
	}
}
