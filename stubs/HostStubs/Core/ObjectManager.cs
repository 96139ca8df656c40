// Stand-in for the host's object manager: the open project's objects in memory, by project handle
// and object Guid, with read / modify hand-out and the object events.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Objects
{
	/// <summary>A meta object: the object plus its place in the project.</summary>
	public class MetaObject : IMetaObject, IMetaObjectStub
	{
		private readonly Dictionary<Guid, IObjectProperty> _properties = new Dictionary<Guid, IObjectProperty>();

		public MetaObject()
		{
			ProjectHandle = -1;
			Name = string.Empty;
			SubObjectGuids = new Guid[0];
		}

		public int ProjectHandle { get; set; }

		public Guid ObjectGuid { get; set; }

		public Guid ParentObjectGuid { get; set; }

		public string Name { get; set; }

		public Guid Namespace { get; set; }

		public IObject Object { get; set; }

		public Guid[] SubObjectGuids { get; set; }

		public bool OrderedSubObjects { get; set; }

		public int Index { get; set; }

		public bool IsToModify { get; set; }

		public Type ObjectType
		{
			get { return Object != null ? Object.GetType() : null; }
		}

		public Type[] EmbeddedObjectTypes
		{
			get
			{
				if (Object == null || Object.EmbeddedObjects == null)
					return new Type[0];
				IEmbeddedObject[] embedded = Object.EmbeddedObjects;
				Type[] types = new Type[embedded.Length];
				for (int i = 0; i < embedded.Length; i++)
					types[i] = embedded[i] != null ? embedded[i].GetType() : null;
				return types;
			}
		}

		public IObjectProperty[] Properties
		{
			get { return new List<IObjectProperty>(_properties.Values).ToArray(); }
		}

		public IObjectProperty GetProperty(Guid propertyGuid)
		{
			IObjectProperty prop;
			return _properties.TryGetValue(propertyGuid, out prop) ? prop : null;
		}

		/// <summary>Properties are keyed by the [TypeGuid] of their class.</summary>
		public void AddProperty(IObjectProperty property)
		{
			_properties[PELTELOR.ElreVia.Core.Components.TypeGuidAttribute.FromObject(property).Guid] = property;
		}

		public void SetProperty(Guid propertyGuid, IObjectProperty property)
		{
			_properties[propertyGuid] = property;
		}

		public void RemoveProperty(Guid propertyGuid)
		{
			_properties.Remove(propertyGuid);
		}

		internal void CopyPropertiesFrom(IMetaObject other)
		{
			MetaObject mo = other as MetaObject;
			if (mo == null)
				return;
			_properties.Clear();
			foreach (KeyValuePair<Guid, IObjectProperty> pair in mo._properties)
				_properties[pair.Key] = pair.Value;
		}
	}

	public class ObjectManager : IObjectManager8
	{
		private class Entry
		{
			public MetaObject Meta;
			public readonly List<Guid> Children = new List<Guid>();
			public bool Loaded = true;
		}

		private readonly Dictionary<int, Dictionary<Guid, Entry>> _projects = new Dictionary<int, Dictionary<Guid, Entry>>();
		private readonly Dictionary<int, object> _projectStructures = new Dictionary<int, object>();

		public event ObjectEventHandler ObjectAdded;

		public event ObjectModifiedEventHandler ObjectModified;

		public event ObjectRemovedEventHandler ObjectRemoved;

		public event ObjectMovedEventHandler ObjectMoved;

		/// <summary>Adds an object under the parent (Guid.Empty for top level) and raises ObjectAdded.</summary>
		public IMetaObject AddObject(int nProjectHandle, Guid parentGuid, Guid objectGuid, string stName, IObject obj)
		{
			Dictionary<Guid, Entry> project = GetProject(nProjectHandle, true);
			if (project.ContainsKey(objectGuid))
				throw new ArgumentException("Object " + objectGuid + " exists already");
			Entry entry = new Entry();
			entry.Meta = new MetaObject();
			entry.Meta.ProjectHandle = nProjectHandle;
			entry.Meta.ObjectGuid = objectGuid;
			entry.Meta.ParentObjectGuid = parentGuid;
			entry.Meta.Name = stName ?? string.Empty;
			entry.Meta.Object = obj;
			project[objectGuid] = entry;
			Entry parent;
			if (parentGuid != Guid.Empty && project.TryGetValue(parentGuid, out parent))
			{
				entry.Meta.Index = parent.Children.Count;
				parent.Children.Add(objectGuid);
			}
			if (ObjectAdded != null)
				ObjectAdded(this, new ObjectEventArgs(nProjectHandle, objectGuid));
			return entry.Meta;
		}

		/// <summary>Removes the object and its sub objects and raises ObjectRemoved for each.</summary>
		public void RemoveObject(int nProjectHandle, Guid objectGuid)
		{
			Entry entry = GetEntry(nProjectHandle, objectGuid);
			if (entry == null)
				throw new ArgumentException("Object " + objectGuid + " does not exist");
			foreach (Guid child in entry.Children.ToArray())
				RemoveObject(nProjectHandle, child);
			Dictionary<Guid, Entry> project = GetProject(nProjectHandle, false);
			project.Remove(objectGuid);
			Entry parent;
			if (project.TryGetValue(entry.Meta.ParentObjectGuid, out parent))
				parent.Children.Remove(objectGuid);
			if (ObjectRemoved != null)
				ObjectRemoved(this, new ObjectRemovedEventArgs(CreateMeta(entry, false)));
		}

		public void MoveObject(int nProjectHandle, Guid objectGuid, Guid newParentGuid)
		{
			Entry entry = GetEntry(nProjectHandle, objectGuid);
			if (entry == null)
				throw new ArgumentException("Object " + objectGuid + " does not exist");
			Dictionary<Guid, Entry> project = GetProject(nProjectHandle, false);
			Guid oldParentGuid = entry.Meta.ParentObjectGuid;
			Entry parent;
			if (project.TryGetValue(oldParentGuid, out parent))
				parent.Children.Remove(objectGuid);
			entry.Meta.ParentObjectGuid = newParentGuid;
			if (project.TryGetValue(newParentGuid, out parent))
			{
				entry.Meta.Index = parent.Children.Count;
				parent.Children.Add(objectGuid);
			}
			if (ObjectMoved != null)
				ObjectMoved(this, new ObjectMovedEventArgs(nProjectHandle, objectGuid, oldParentGuid, newParentGuid));
		}

		public void SetProjectStructure(int nProjectHandle, object projectStructure)
		{
			_projectStructures[nProjectHandle] = projectStructure;
		}

		/// <summary>Marks an object as not loaded yet (FinishLoadProject loads it).</summary>
		public void SetLoaded(int nProjectHandle, Guid objectGuid, bool bLoaded)
		{
			Entry entry = GetEntry(nProjectHandle, objectGuid);
			if (entry != null)
				entry.Loaded = bLoaded;
		}

		public bool ExistsObject(int nProjectHandle, Guid objectGuid)
		{
			return GetEntry(nProjectHandle, objectGuid) != null;
		}

		public bool IsObjectLoaded(int nProjectHandle, Guid objectGuid)
		{
			Entry entry = GetEntry(nProjectHandle, objectGuid);
			return entry != null && entry.Loaded;
		}

		public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid)
		{
			Entry entry = GetEntry(nProjectHandle, objectGuid);
			return entry != null ? CreateMeta(entry, false) : null;
		}

		public IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid)
		{
			Entry entry = GetEntry(nProjectHandle, objectGuid);
			return entry != null ? CreateMeta(entry, true) : null;
		}

		/// <summary>Takes back a meta object got by GetObjectToModify and raises ObjectModified.</summary>
		public void SetObject(IMetaObject metaObject, bool bCommit, object hint)
		{
			if (metaObject == null)
				throw new ArgumentNullException("metaObject");
			if (!metaObject.IsToModify)
				throw new InvalidOperationException("The object was not taken to modify");
			Entry entry = GetEntry(metaObject.ProjectHandle, metaObject.ObjectGuid);
			if (entry == null)
				throw new ArgumentException("Object " + metaObject.ObjectGuid + " does not exist");
			entry.Meta.Object = metaObject.Object;
			entry.Meta.Name = metaObject.Name;
			entry.Meta.CopyPropertiesFrom(metaObject);
			if (ObjectModified != null)
				ObjectModified(this, new ObjectModifiedEventArgs(metaObject.ProjectHandle, metaObject.ObjectGuid, hint));
		}

		public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
		{
			Entry entry = GetEntry(nProjectHandle, objectGuid);
			return entry != null ? CreateMeta(entry, false) : null;
		}

		public Guid[] GetAllObjects(int nProjectHandle)
		{
			Dictionary<Guid, Entry> project = GetProject(nProjectHandle, false);
			return project != null ? new List<Guid>(project.Keys).ToArray() : new Guid[0];
		}

		public void FinishLoadProject(int nProjectHandle)
		{
			Dictionary<Guid, Entry> project = GetProject(nProjectHandle, false);
			if (project != null)
				foreach (Entry entry in project.Values)
					entry.Loaded = true;
		}

		public object GetProjectStructure(int nProjectHandle)
		{
			object obj;
			return _projectStructures.TryGetValue(nProjectHandle, out obj) ? obj : null;
		}

		private Dictionary<Guid, Entry> GetProject(int nProjectHandle, bool bCreate)
		{
			Dictionary<Guid, Entry> project;
			if (!_projects.TryGetValue(nProjectHandle, out project) && bCreate)
				_projects[nProjectHandle] = project = new Dictionary<Guid, Entry>();
			return project;
		}

		private Entry GetEntry(int nProjectHandle, Guid objectGuid)
		{
			Dictionary<Guid, Entry> project = GetProject(nProjectHandle, false);
			Entry entry;
			return project != null && project.TryGetValue(objectGuid, out entry) ? entry : null;
		}

		private static MetaObject CreateMeta(Entry entry, bool bToModify)
		{
			MetaObject mo = new MetaObject();
			mo.ProjectHandle = entry.Meta.ProjectHandle;
			mo.ObjectGuid = entry.Meta.ObjectGuid;
			mo.ParentObjectGuid = entry.Meta.ParentObjectGuid;
			mo.Name = entry.Meta.Name;
			mo.Namespace = entry.Meta.Namespace;
			mo.Object = entry.Meta.Object;
			mo.SubObjectGuids = entry.Children.ToArray();
			mo.OrderedSubObjects = true;
			mo.Index = entry.Meta.Index;
			mo.IsToModify = bToModify;
			mo.CopyPropertiesFrom(entry.Meta);
			return mo;
		}
	}
}
