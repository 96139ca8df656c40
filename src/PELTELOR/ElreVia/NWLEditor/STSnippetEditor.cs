namespace PELTELOR.ElreVia.NWLEditor
{
	using System;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.ActionObject;
	using PELTELOR.ElreVia.ImplementationObject;
	using PELTELOR.ElreVia.STObject;
	using PELTELOR.ElreVia.IECTextEditor;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Exceptions;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.StatusBar;
	using PELTELOR.ElreVia.Core.Storage;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Dialogs;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.Core.VersionInformation;

	/// <summary>
	/// Type to handle only ST Snippets
	/// </summary>
	internal class STSnippetEditor : PELTELOR.ElreVia.Core.Objects.IEditor
	{
		// Container for ST Components
		private PELTELOR.ElreVia.IECTextEditor.IIECTextEditor _textEditor = null;
		private PELTELOR.ElreVia.ActionObject.IActionObject2 _actionObject = null;
		private PELTELOR.ElreVia.STObject.ISTImplementationObject _stImplObject = null;
		private PELTELOR.ElreVia.Core.Objects.IMetaObject _metaObject = null;
		private System.Guid _guidObject;			

		/// <summary>
		/// Constructor
		/// </summary>
		public STSnippetEditor(Guid objectguid, ISTImplementationObject implObj, IUniqueIdGenerator idGenerator)
		{
			if (implObj == null)
			{
				// The implementation is required because its TextDocument is used immediately
				// below.
				throw new ArgumentNullException( "implObj" );
			}

			_actionObject = APEnvironment.CreateActionObject();
			_metaObject = APEnvironment.CreateMetaObject();
			_stImplObject = implObj;
			_actionObject.SetImplementation( _stImplObject );
			// Only the document of the constructor's implementation gets the generator.
			// UpdateImplementation does not pass it on.
			_stImplObject.TextDocument.SetUniqueIdGenerator (idGenerator);
			// The meta object wraps the action object, and GetObjectToRead and GetObjectToModify
			// both return it.
			_metaObject = new STSnippetMetaObject(_actionObject, objectguid);
			_guidObject = objectguid;
		}

		/// <summary>
		/// Updates the current implementation
		/// </summary>
		/// <param name="implObj"></param>
		internal void UpdateImplementation(ISTImplementationObject implObj)
		{
			_stImplObject = implObj;
			// The same action object is kept, so the meta object that wraps it sees the new
			// implementation too.
			_actionObject.SetImplementation(_stImplObject);
		}

		#region Interface implementations (IAction)

		/// <summary>
		/// The action object containing the declaration and implementation of the action.
		/// </summary>
		public IActionObject2 ActionObject
		{
			get { return _actionObject;	}
		}

		/// <summary>
		/// The implementation object of this action
		/// </summary>
		public ISTImplementationObject Implementation
		{
			get { return _stImplObject; }
		}

		#endregion

		#region Interface implementations (IEditor)

		/// <summary>
		/// Function to initialize IEditor with an IECTextEditor.
		/// </summary>
		/// <param name="textEditor"></param>
		public void Initialize( IIECTextEditor textEditor )
		{
			if (textEditor == null)
			{
				throw new ArgumentNullException("textEditor");
			}
			_textEditor = textEditor;
		}

		/// <summary>
		/// Provides metadata about the object that is accessed by this editor
		/// </summary>
		/// <returns></returns>
		public IMetaObject GetObjectToRead()
		{
			return _metaObject;
		}

		/// <summary>
		/// Reloads and repaints the editor.
		/// </summary>
		public void Reload()
		{
		}

		public Guid ObjectGuid
		{
			get { return _guidObject; }
		}

		/// <summary>
		/// Sets the guid of the object and the project handle.
		/// </summary>
		/// <param name="nProjectHandle"></param>
		/// <param name="objectGuid"></param>
		public void SetObject(Int32 nProjectHandle, System.Guid objectGuid)
		{ 
		}

		public Int32 ProjectHandle
		{
			// This is never stored. It is always read from the current primary project.
			get { return APEnvironment.Engine.Projects.PrimaryProject.Handle; }
		}

		/// <summary>
		/// Saves changes and commit transaction if bCommit is <c>true</c>
		/// </summary>
		/// <param name="bCommit"></param>
		public void Save(Boolean bCommit)
		{
		}

		public IMetaObject GetObjectToModify()
		{
			return _metaObject;
		}

		#endregion
	}




 }
