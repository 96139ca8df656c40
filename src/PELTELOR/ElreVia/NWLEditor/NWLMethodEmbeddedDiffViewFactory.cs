/*
 * Four diff-viewer factories, one each for methods, property accessors, transitions and POUs. Each
 * builds an outer viewer for its object kind around an NWL network viewer. AcceptsObjectType
 * checks the object type and the exact shape of its embedded types. Create first makes the NWL
 * viewer and initializes it with the comparison arguments plus a kind-specific implementation
 * object provider. It then hands that NWL viewer as the last argument to the outer viewer's
 * Initialize and returns the outer viewer. The provider is a static field, so one instance serves
 * every viewer a factory creates.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.NWLEditor
{

	[TypeGuid("{987736CB-FED3-4086-8AC9-CECCB29540AD}")]
	public class NWLMethodEmbeddedDiffViewFactory : IEmbeddedDiffViewerFactory
	{
		#region Fields

		/// <summary>
		/// The method-specific provider is passed to every NWL viewer this class creates.
		/// </summary>
		static readonly INWLImplementationObjectProvider NWL_OBJECT_PROVIDER = new NWLMethodImplementationObjectProvider();

		#endregion // Fields

		#region Methods

		#region IEmbeddedDiffViewerFactory Member

		/// <summary>
		/// Example: a type implementing IPOUMethodObject with embedded types [IVarDeclObject-type,
		/// INWLImplementationObject-type] gives true; the same two types in reverse order, three
		/// types, or a null array give false, and the null check comes before Length is read.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) {
			return 
				typeof(MethodObject.IPOUMethodObject).IsAssignableFrom(objectType) &&
				embeddedObjectTypes != null && 
				embeddedObjectTypes.Length == 2 &&
				typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectTypes[0]) &&
				typeof(NWLObject.INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[1]);
		}

		public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel) {
			MethodEditor.IMethodEmbeddedDiffViewer methodDiffViewer = APEnvironment.CreateMethodEmbeddedDiffViewer();
			// Debug.Assert checks only in debug builds.
			Debug.Assert(methodDiffViewer != null);

			INWLEmbeddedDiffViewer nwlDiffViewer = APEnvironment.CreateNWLEmbeddedDiffViewer();
			Debug.Assert(nwlDiffViewer != null);
			// The NWL viewer gets the same handles, GUIDs, ignore flags and labels as the outer
			// viewer, so both compare the same pair under the same settings.
			nwlDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, NWL_OBJECT_PROVIDER);

			// The NWL viewer is already initialized when it is handed over; the outer viewer is
			// the factory's result.
			methodDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, nwlDiffViewer);
			return methodDiffViewer;
		}

		#endregion // IEmbeddedDiffViewFactory Member

		#endregion // Methods
	} // class NWLMethodEmbeddedDiffViewFactory

	/// <summary>
	/// Same construction as the method factory, for property accessors.
	/// </summary>
	[TypeGuid("{433D0242-486B-475b-B02C-BAEF5E22F99C}")]
	public class NWLPropertyAccessorEmbeddedDiffViewFactory : IEmbeddedDiffViewerFactory
	{
		#region Fields

		/// <summary>
		/// The accessor-specific provider is shared by all viewers of this class.
		/// </summary>
		static readonly INWLImplementationObjectProvider NWL_OBJECT_PROVIDER = new NWLAccessorImplementationObjectProvider();

		#endregion // Fields

		#region Methods

		#region IEmbeddedDiffViewerFactory Member

		/// <summary>
		/// Same two-entry shape as for methods: declaration type first, then the NWL implementation
		/// type.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) {
			return 
				typeof(PropertyObject.IPropertyAccessorObject).IsAssignableFrom(objectType) &&
				embeddedObjectTypes != null && 
				embeddedObjectTypes.Length == 2 &&
				typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectTypes[0]) &&
				typeof(NWLObject.INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[1]);
		}

		public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel) {
			PropertyEditor.IPropertyAccessorEmbeddedDiffViewer accessorDiffViewer = APEnvironment.CreatePropertyAccessorEmbeddedDiffViewer();
			Debug.Assert(accessorDiffViewer != null);

			INWLEmbeddedDiffViewer nwlDiffViewer = APEnvironment.CreateNWLEmbeddedDiffViewer();
			Debug.Assert(nwlDiffViewer != null);
			nwlDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, NWL_OBJECT_PROVIDER);

			// The initialized NWL viewer is embedded into the accessor viewer, which is returned.
			accessorDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, nwlDiffViewer);
			return accessorDiffViewer;
		}

		#endregion // IEmbeddedDiffViewFactory Member

		#endregion // Methods
	} // class NWLPropertyAccessorEmbeddedDiffViewFactory

	/// <summary>
	/// Same construction, for transitions, which carry no declaration part.
	/// </summary>
	[TypeGuid("{C8471DCB-1AFB-4072-B924-A1074A780196}")]
	public class NWLTransitionEmbeddedDiffViewFactory : IEmbeddedDiffViewerFactory
	{
		#region Fields

		static readonly INWLImplementationObjectProvider NWL_OBJECT_PROVIDER = new NWLTransitionImplementationObjectProvider();

		#endregion // Fields

		#region Methods

		#region IEmbeddedDiffViewerFactory Member

		/// <summary>
		/// Exactly one embedded type is required. For example, [INWLImplementationObject-type]
		/// gives true, but [IVarDeclObject-type, INWLImplementationObject-type] gives false.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) {
			return 
				typeof(TransitionObject.ITransitionObject).IsAssignableFrom(objectType) &&
				embeddedObjectTypes != null && 
				embeddedObjectTypes.Length == 1 &&
				typeof(NWLObject.INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[0]);
		}

		public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel) {
			TransitionEditor.ITransitionEmbeddedDiffViewer transitionDiffViewer = APEnvironment.CreateTransitionEmbeddedDiffViewer();
			Debug.Assert(transitionDiffViewer != null);

			INWLEmbeddedDiffViewer nwlDiffViewer = APEnvironment.CreateNWLEmbeddedDiffViewer();
			Debug.Assert(nwlDiffViewer != null);
			// The transition-specific provider goes to the NWL viewer.
			nwlDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, NWL_OBJECT_PROVIDER);

			transitionDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, nwlDiffViewer);
			return transitionDiffViewer;
		}

		#endregion // IEmbeddedDiffViewFactory Member

		#endregion // Methods
	} // class NWLTransitionEmbeddedDiffViewFactory

	/// <summary>
	/// Same construction, for POUs.
	/// </summary>
	[TypeGuid("{749166C9-8670-4408-802C-E8990B207B0A}")]
	public class NWLPOUEmbeddedDiffViewFactory : IEmbeddedDiffViewerFactory
	{
		#region Fields

		static readonly INWLImplementationObjectProvider NWL_OBJECT_PROVIDER = new NWLPOUImplementationObjectProvider();

		#endregion // Fields

		#region Methods

		#region IEmbeddedDiffViewerFactory Member

		/// <summary>
		/// The shape is the same as for methods and accessors, but the object type must be
		/// IPOUObject.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) {
			return 
				typeof(POUObject.IPOUObject).IsAssignableFrom(objectType) &&
				embeddedObjectTypes != null && 
				embeddedObjectTypes.Length == 2 &&
				typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectTypes[0]) &&
				typeof(NWLObject.INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[1]);
		}

		public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel) {
			POUEditor.IPOUEmbeddedDiffViewer pouDiffViewer = APEnvironment.CreatePOUEmbeddedDiffViewer();
			Debug.Assert(pouDiffViewer != null);

			INWLEmbeddedDiffViewer nwlDiffViewer = APEnvironment.CreateNWLEmbeddedDiffViewer();
			Debug.Assert(nwlDiffViewer != null);
			nwlDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, NWL_OBJECT_PROVIDER);

			// The POU viewer wraps the initialized NWL viewer and is returned.
			pouDiffViewer.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, nwlDiffViewer);
			return pouDiffViewer;
		}

		#endregion // IEmbeddedDiffViewFactory Member

		#endregion // Methods
	} // class NWLPOUEmbeddedDiffViewFactory

} // namespace PELTELOR.ElreVia.NWLEditor
