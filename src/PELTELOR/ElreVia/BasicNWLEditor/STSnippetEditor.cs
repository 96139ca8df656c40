/*
 * Adapts one ST implementation object to the editor interface that the IEC text editor works with.
 * The constructor binds the implementation to a new action object and wraps that action object,
 * with the object guid, in an STSnippetMetaObject. Read and modify requests both return that same
 * meta object. Initialize must receive the text editor after construction; Reload, SetObject and
 * Save do nothing.
 */
using System;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.NWLEditor;
namespace PELTELOR.ElreVia.BasicNWLEditor
{
	class STSnippetEditor : IEditor
	{
		public STSnippetEditor(Guid objectguid, ISTImplementationObject implObj, IUniqueIdGenerator idGenerator)
		{
			if (implObj == null)
				throw new ArgumentNullException("implObj");

			_actionObject = APEnvironment.CreateActionObject();
			_metaObject = APEnvironment.CreateMetaObject();

			_stImplObject = implObj;
			_actionObject.SetImplementation(_stImplObject);
			_stImplObject.TextDocument.SetUniqueIdGenerator(idGenerator);
			_metaObject = new STSnippetMetaObject(_actionObject, objectguid);
			
			_guidObject = objectguid;
		}
		internal void UpdateImplementation(ISTImplementationObject implObj)
		{
			_stImplObject = implObj;
			// Rebinding the action object lets the meta object and text document provider reach
			// the new implementation; the caller reloads the text editor afterwards.
			_actionObject.SetImplementation(_stImplObject);
		}
		IIECTextEditor _textEditor;
		IActionObject2 _actionObject;
		ISTImplementationObject _stImplObject;
		IMetaObject _metaObject;
		Guid _guidObject;

		public IActionObject2 ActionObject
		{
			get { return _actionObject; }
		}

		public ISTImplementationObject Implementation
		{
			get { return _stImplObject; }
		}

		public void Initialize(IIECTextEditor textEditor)
		{
			if (textEditor == null)
				throw new ArgumentNullException("textEditor");
			_textEditor = textEditor;
		}

		public IMetaObject GetObjectToRead()
		{
			return _metaObject;
		}

		public void Reload()
		{
		}

		public Guid ObjectGuid
		{
			get { return _guidObject; }
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
		}

		public int ProjectHandle
		{
			get { return APEnvironment.Engine.Projects.PrimaryProject.Handle; }
		}
		#region IObjectBasedEditor Member

		public void Save(bool bCommit)
		{
		}

		#endregion

		#region ICanReadWriteObjects Members

		public IMetaObject GetObjectToModify()
		{
			return _metaObject;
		}

		#endregion
	}
}
