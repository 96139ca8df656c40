namespace PELTELOR.ElreVia.NWLEditor
{
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Dialogs;
	using PELTELOR.ElreVia.Core.Storage;
	using PELTELOR.ElreVia.Core.Objects;

	//- Note: Create a new Guid for your own meta object.
	[TypeGuid("{7658C627-326B-4A20-8F91-1D03CD913223}")]
	[StorageVersion("3.5.6.0")]
	internal class STSnippetMetaObject : PELTELOR.ElreVia.Core.Objects.GenericObject2, PELTELOR.ElreVia.Core.Objects.IMetaObject
	{
		/// <summary>
		/// The text document provider only accepts an IActionObject whose implementation is an ST
		/// implementation object.
		/// </summary>
		private PELTELOR.ElreVia.Core.Objects.IObject _obj;
		private System.Guid _objectGuid;

		/// <summary>
		/// Constructor
		/// </summary>
		public STSnippetMetaObject() 
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="objectGuid"></param>
		/// <param name="obj"></param>
		public STSnippetMetaObject(PELTELOR.ElreVia.Core.Objects.IObject obj, System.Guid objectGuid)
		{
			_obj = obj;
			_objectGuid = objectGuid;
		}

		#region Interface implementations IMetaObject

		/// <summary>
		/// The GUID of the object.
		/// </summary>
		public System.Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>
		/// The handle of the primary project.
		/// </summary>
		public int ProjectHandle
		{
			// This is read from the primary project on each call, not stored.
			get { return APEnvironment.Engine.Projects.PrimaryProject.Handle; }
		}

		/// <summary>
		/// The corresponding object.
		/// </summary>
		public PELTELOR.ElreVia.Core.Objects.IObject Object
		{
			get { return _obj; }
		}

		/// <summary>
		/// The name of the object.
		/// </summary>
		public string Name
		{
			// These are fixed values: the object has no name, namespace or parent of its own, and
			// its index is 0.
			get { return String.Empty; }
		}

		/// <summary>
		/// The namespace the object belongs to.
		/// </summary>
		public Guid Namespace
		{
			get { return Guid.Empty; } 
		}

		/// <summary>
		/// The array of the guids of all child objects.
		/// </summary>
		public Guid[] SubObjectGuids
		{
			get 
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// A flag to determine if the sub object is ordered or an unordered collection.
		/// </summary>
		public bool OrderedSubObjects
		{
			get 
			{ 
				throw new Exception("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// The relative position within the parent object.
		/// </summary>
		public int Index
		{
			get { return 0; }
		}

		/// <summary>
		/// The guid of the parent object.
		/// </summary>
		public System.Guid ParentObjectGuid
		{
			get { return System.Guid.Empty; }
		}

		/// <summary>
		/// A flag indicating if this IMetaObject can be used to modify the corresponding 
		/// object.
		/// </summary>
		public bool IsToModify
		{
			// This is always true, so the editor is allowed to modify the object.
			get { return true; }
		}

		/// <summary>
		/// Returns the read only properties of this object.
		/// </summary>
		public PELTELOR.ElreVia.Core.Objects.IObjectProperty[] Properties
		{
			get 
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// Gets the property by the given guid
		/// </summary>
		/// <param name="propertyGuid">The guid of the property</param>
		/// <returns></returns>
		public PELTELOR.ElreVia.Core.Objects.IObjectProperty GetProperty(System.Guid propertyGuid)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Function to AddProperty
		/// </summary>
		/// <param name="property">The property to add</param>
		public void AddProperty(PELTELOR.ElreVia.Core.Objects.IObjectProperty property)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Function to RemoveProperty
		/// </summary>
		/// <param name="propertyGuid">The guid of the property</param>
		public void RemoveProperty(System.Guid propertyGuid)
		{                        
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
