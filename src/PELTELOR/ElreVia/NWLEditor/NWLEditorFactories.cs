/*
 * Builds network editor views for POUs, actions, methods, property accessors and transitions, plus
 * an embedded diff viewer for actions. Each editor factory's Create gets a viewless editor from
 * APEnvironment and gives it a new NWLEditor view. That view is initialized with the editor and a
 * provider that extracts the INWLImplementationObject from the edited object; then the editor is
 * initialized with the view and returned. AcceptsObjectType matches an object interface together
 * with the exact count and order of its embedded object types. GetSmallIcon reads objects that are
 * already loaded to pick an icon from their safety level or default view mode, and otherwise falls
 * back to a generic icon.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.POUObject;
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ActionEditor;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.MethodEditor;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.TransitionEditor;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Holds the type matching and dynamic icon logic for the POU editor factory. In this class
    /// SmallIcon returns null, and both LargeIcon and GetLargeIcon return that same property.
    /// </summary>
    public class NWLFactoryBase : IHasDynamicIcons
    {
        public Icon SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Requires exactly two embedded types in a fixed order: declaration first, network
        /// implementation second. A null array, any other length or a swapped order is rejected.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return typeof(IPOUObject).IsAssignableFrom(objectType) &&
                embeddedObjectTypes != null && embeddedObjectTypes.Length == 2 &&
                typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectTypes[0]) &&
                typeof(INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[1]);
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public Icon GetSmallIcon(IMetaObjectStub mos)
        {
            // Only objects that are already loaded are read here; any other stub falls through to
            // the generic network icon at the end.
            if (APEnvironment.ObjectMgr.IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    IPOUObject pou = mo.Object as IPOUObject;
                    if (pou != null)
                    {
                        // Safety levels are checked before the view mode, so a safety POU gets its
                        // safety icon whatever its default view.
                        if (pou.Level == POULevel.SafetyBasic)
                            return Icons.NWLSafetyBasicSmall;
                        if (pou.Level == POULevel.SafetyExtended)
                            return Icons.NWLSafetyExtendedSmall;

                        // The default view mode is compared case-sensitively against "Ld" and
                        // "Il". Any other value leaves the switch and gets the generic network
                        // icon.
                        switch ((pou.Implementation as INWLImplementationObject).DefaultViewMode)
                        {
                            case "Ld":
                                return Icons.LDSmall;
                            case "Il":
                                return Icons.ILSmall;
                        }
                    }
                }
            }
            return Icons.NWLSmall;
        }

        /// <summary>
        /// Ignores the stub and returns the SmallIcon property of this class.
        /// </summary>
        public Icon GetLargeIcon(IMetaObjectStub mos)
        {
            return SmallIcon;
        }
    }

    [TypeGuid("{15467B31-99EF-41c9-9C70-CD2EFA651033}")]
    public class NWLPOUEditorFactory : NWLFactoryBase, IModelessEditorViewFactory
    {
        /// <summary>
        /// The wiring order is fixed: first the view receives the editor and a fresh provider, then
        /// the editor receives the view. Callers get the editor, not the NWLEditor view, as the
        /// result.
        /// </summary>
        public IEditorView Create()
        {
            // create viewless editor
            IPOUEditor editor = APEnvironment.CreatePOUEditor();

            // create view
            NWLEditor view = new NWLEditor();

            // create helper
            NWLPOUImplementationObjectProvider helper = new NWLPOUImplementationObjectProvider();

            // initialize view
            view.Initialize(editor, helper);

            // initialize editor
            editor.Initialize(view);

            // return new editor
            return editor;
        }

        public string Description { get { return AdStrings.POUEditorFactoryDescription; } }

        public string Name { get { return AdStrings.POUEditorFactoryName; } }

        /// <summary>
        /// Hides the base SmallIcon for references typed as this factory. Code inside the base
        /// class, such as LargeIcon, still reads the base property.
        /// </summary>
        public Icon SmallIcon { get { return Icons.NWLSmall; } }

        /// <summary>
        /// Gets a the type guid.
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                // Read by reflection from this class's TypeGuid attribute on every access.
                return ((TypeGuidAttribute)typeof(NWLPOUEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }

    /// <summary>
    /// Used by the POU factory, which creates a new instance for each editor. It throws
    /// ArgumentException both for an object that is not a POU and for a POU whose implementation is
    /// not a network implementation.
    /// </summary>
    internal class NWLPOUImplementationObjectProvider : INWLImplementationObjectProvider
    {
        public INWLImplementationObject GetNWLImplementationObject(IObject obj)
        {
            IPOUObject pouObj = obj as IPOUObject;
            if (pouObj != null)
            {
                INWLImplementationObject implObj = pouObj.Implementation as INWLImplementationObject;

                if (implObj != null)
                    return implObj;
            }

            throw new ArgumentException("Wrong type.");
        }
    }

    /// <summary>
    /// Unlike the POU provider, this one throws only for an object that is not an action. An action
    /// whose implementation is not a network implementation yields null.
    /// </summary>
    internal class NWLActionImplementationObjectProvider : INWLImplementationObjectProvider
    {
        public INWLImplementationObject GetNWLImplementationObject(IObject obj)
        {
            IActionObject actionObj = obj as IActionObject;
            if (actionObj != null)
                return actionObj.Implementation as INWLImplementationObject;

            throw new ArgumentException("Wrong type.");
        }
    }
    /// <summary>
    /// Method variant, with the same split as the action provider: a wrong object type throws, and
    /// a non-network implementation gives null.
    /// </summary>
    internal class NWLMethodImplementationObjectProvider : INWLImplementationObjectProvider
    {
        public INWLImplementationObject GetNWLImplementationObject(IObject obj)
        {
            MethodObject.IPOUMethodObject methodObj = obj as MethodObject.IPOUMethodObject;
            if (methodObj != null)
                return methodObj.Implementation as INWLImplementationObject;

            throw new ArgumentException("Wrong type.");
        }
    }
    /// <summary>
    /// Property accessor variant, with the same split: a wrong object type throws, and a
    /// non-network implementation gives null.
    /// </summary>
    internal class NWLAccessorImplementationObjectProvider : INWLImplementationObjectProvider
    {
        public INWLImplementationObject GetNWLImplementationObject(IObject obj)
        {
            var accObj = obj as PropertyObject.IPropertyAccessorObject;
            if (accObj != null)
                return accObj.Implementation as INWLImplementationObject;

            throw new ArgumentException("Wrong type");
        }
    }
    /// <summary>
    /// Transition variant, again throwing only when the object itself is not a transition.
    /// </summary>
    internal class NWLTransitionImplementationObjectProvider : INWLImplementationObjectProvider
    {
        public INWLImplementationObject GetNWLImplementationObject(IObject obj)
        {
            TransitionObject.ITransitionObject methodObj = obj as TransitionObject.ITransitionObject;
            if (methodObj != null)
                return methodObj.Implementation as INWLImplementationObject;

            throw new ArgumentException("Wrong type.");
        }
    }
    #region Action editor factory

    [TypeGuid("{B6695AB5-1993-43be-B76A-08080C9934AE}")]
    public class NWLActionEditorFactory : IHasDynamicIcons, IModelessEditorViewFactory
    {
        /// <summary>
        /// One provider instance, which has no fields, is shared by every editor this factory
        /// creates.
        /// </summary>
        private static readonly INWLImplementationObjectProvider NWL_IMPLEMENTATION_OBJECT_PROVIDER = new NWLActionImplementationObjectProvider();

        #region IModelessEditorViewFactory members

        /// <summary>
        /// Creates a new instance of NWLEditor with ActionEditor.
        /// </summary>
        /// <returns>The new editor view.</returns>
        public IEditorView Create()
        {
            // create viewless editor
            IActionEditor actionEditor = APEnvironment.CreateActionEditor();
            // The assertion is compiled only into debug builds.
            System.Diagnostics.Debug.Assert(actionEditor != null);

            // create view
            IEditorView view = new NWLEditor();

            // initialize view
            ((NWLEditor)view).Initialize(actionEditor, NWL_IMPLEMENTATION_OBJECT_PROVIDER);

            // initialize editor
            actionEditor.Initialize(view);

            // return new editor
            return actionEditor;
        }

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Actions carry exactly one embedded type, the network implementation, with no
            // declaration part; a declaration plus implementation pair is rejected.
            return typeof(IActionObject).IsAssignableFrom(objectType) &&
                embeddedObjectTypes != null && embeddedObjectTypes.Length == 1 &&
                typeof(INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[0]);
        }

        #endregion

        #region IEditorViewFactory Members
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return Strings.NWLActionEditorFactory_Description; }
        }

        public string Name
        {
            get { return Strings.NWLActionEditorFactory_Name; }
        }

        public Icon SmallIcon
        {
            get { return PELTELOR.ElreVia.NWLEditor.Icons.NWLActionSmall; }
        }

        #endregion

        /// <summary>
        /// Makes the same view-mode choice as the POU factory but without the safety-level check.
        /// </summary>
        public Icon GetSmallIcon(IMetaObjectStub mos)
        {
            if (APEnvironment.ObjectMgr.IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    IActionObject a = mo.Object as IActionObject;
                    if (a != null)
                    {
                        // The implementation is cast directly rather than with as, so it must be a
                        // network implementation; otherwise InvalidCastException is thrown.
                        switch (((INWLImplementationObject)a.Implementation).DefaultViewMode)
                        {
                            case "Ld":
                                return Icons.LDActionSmall;
                            case "Il":
                                return Icons.ILActionSmall;
                        }
                    }
                }
            }
            return Icons.NWLActionSmall;
        }

        /// <summary>
        /// Returns the fixed action icon regardless of the object's view mode.
        /// </summary>
        public Icon GetLargeIcon(IMetaObjectStub mos)
        {
            return SmallIcon;
        }
    }
    #endregion

    #region Method editor factory

    [TypeGuid("{169E90A5-A0D5-46d0-8609-B14D10081918}")]
    public class NWLMethodEditorFactory : IHasDynamicIcons, IModelessEditorViewFactory
    {
        /// <summary>
        /// A single provider instance with no state, shared by all method editors from this
        /// factory.
        /// </summary>
        private static readonly INWLImplementationObjectProvider NWL_IMPLEMENTATION_OBJECT_PROVIDER = new NWLMethodImplementationObjectProvider();

        #region IModelessEditorViewFactory members

        /// <summary>
        /// Creates a new instance of NWLEditor with MethodEditor.
        /// </summary>
        /// <returns>The new editor view.</returns>
        public IEditorView Create()
        {
            // create viewless editor
            IMethodEditor editor = APEnvironment.CreateMethodEditor();
            // The assertion is compiled only into debug builds.
            System.Diagnostics.Debug.Assert(editor != null);

            // create view
            IEditorView view = new NWLEditor();

            // initialize view
            ((NWLEditor)view).Initialize(editor, NWL_IMPLEMENTATION_OBJECT_PROVIDER);

            // initialize editor
            editor.Initialize(view);

            // return new editor
            return editor;
        }

        /// <summary>
        /// Methods, like POUs, need exactly two embedded types: a declaration, then a network
        /// implementation.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return typeof(MethodObject.IPOUMethodObject).IsAssignableFrom(objectType) &&
                embeddedObjectTypes != null && embeddedObjectTypes.Length == 2 &&
                typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectTypes[0]) &&
                typeof(INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[1]);
        }

        #endregion

        #region IEditorViewFactory Members

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return Strings.NWLMethodEditorFactory_Description; }
        }

        public string Name
        {
            get { return Strings.NWLMethodEditorFactory_Name; }
        }

        public Icon SmallIcon
        {
            get { return Icons.NWLMethodSmall; }
        }
        #endregion

        /// <summary>
        /// For a loaded method, picks the LD or IL method icon from its default view mode; anything
        /// else gets the generic method icon.
        /// </summary>
        public Icon GetSmallIcon(IMetaObjectStub mos)
        {
            if (APEnvironment.ObjectMgr.IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    IPOUMethodObject pou = mo.Object as IPOUMethodObject;
                    if (pou != null)
                    {
                        // A direct cast, so the implementation must be a network implementation.
                        switch (((INWLImplementationObject)pou.Implementation).DefaultViewMode)
                        {
                            case "Ld":
                                return Icons.LDMethodSmall;
                            case "Il":
                                return Icons.ILMethodSmall;
                        }
                    }
                }
            }
            return Icons.NWLMethodSmall;
        }

        public Icon GetLargeIcon(IMetaObjectStub mos)
        {
            // Returns the fixed method icon regardless of the object's view mode.
            return SmallIcon;
        }
    }
    #endregion

    #region Property editor factory

    [TypeGuid("{fde6d0f2-5950-4577-97cd-74b2a6d77a42}")]
    public class NWLPropertyAccessorEditorFactory : IHasDynamicIcons, IModelessEditorViewFactory
    {
        /// <summary>
        /// A single provider instance with no state, shared by all property accessor editors from
        /// this factory.
        /// </summary>
        private static readonly INWLImplementationObjectProvider NWL_IMPLEMENTATION_OBJECT_PROVIDER = new NWLAccessorImplementationObjectProvider();

        #region IModelessEditorViewFactory members

        /// <summary>
        /// Creates a new instance of NWLEditor with PropertyAccessorEditor.
        /// </summary>
        /// <returns>The new editor view.</returns>
        public IEditorView Create()
        {
            // create viewless editor
            IPropertyAccessorEditor editor = APEnvironment.CreatePropertyAccessorEditor();
            // The assertion is compiled only into debug builds.
            Debug.Assert(editor != null);

            // create view
            IEditorView view = new NWLEditor();

            // initialize view
            ((NWLEditor)view).Initialize(editor, NWL_IMPLEMENTATION_OBJECT_PROVIDER);

            // initialize editor
            editor.Initialize(view);

            // return new editor
            return editor;
        }

        /// <summary>
        /// Property accessors need exactly a declaration followed by a network implementation, the
        /// same shape as POUs and methods.
        /// </summary>
        public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
        {
            return typeof(PropertyObject.IPropertyAccessorObject).IsAssignableFrom(objectItfType) &&
                embeddedObjectItfTypes != null && embeddedObjectItfTypes.Length == 2 &&
                typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectItfTypes[0]) &&
                typeof(INWLImplementationObject).IsAssignableFrom(embeddedObjectItfTypes[1]);
        }

        #endregion

        #region IEditorViewFactory Members

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return Strings.NWLPropertyEditorFactory_Description; }
        }

        public string Name
        {
            get { return Strings.NWLPropertyEditorFactory_Name; }
        }

        public Icon SmallIcon
        {
            get { return Icons.NWLPropertySmall; }
        }


        /// <summary>
        /// Gets a the type guid.
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                // Read by reflection from this class's TypeGuid attribute on every access.
                return ((TypeGuidAttribute)typeof(NWLPropertyAccessorEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
        #endregion

        /// <summary>
        /// For a loaded accessor, picks the LD or IL property icon from its default view mode;
        /// anything else gets the generic property icon.
        /// </summary>
        public Icon GetSmallIcon(IMetaObjectStub mos)
        {
            if (APEnvironment.ObjectMgr.IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    IPropertyAccessorObject pouObj = mo.Object as IPropertyAccessorObject;
                    if (pouObj != null)
                    {
                        switch (((INWLImplementationObject)pouObj.Implementation).DefaultViewMode)
                        {
                            case "Ld":
                                return Icons.LDPropertySmall;
                            case "Il":
                                return Icons.ILPropertySmall;
                        }
                    }
                }
            }
            return Icons.NWLPropertySmall;
        }

        public Icon GetLargeIcon(IMetaObjectStub mos)
        {
            return SmallIcon;
        }
    }
    #endregion

    #region Transition editor factory

    [TypeGuid("{40639471-63B3-4121-8EA8-035F41CEC0C5}")]
    public class NWLTransitionEditorFactory : IHasDynamicIcons, IModelessEditorViewFactory
    {
        /// <summary>
        /// A single provider instance with no state, shared by all transition editors from this
        /// factory.
        /// </summary>
        private static readonly INWLImplementationObjectProvider NWL_IMPLEMENTATION_OBJECT_PROVIDER = new NWLTransitionImplementationObjectProvider();

        #region IModelessEditorViewFactory members

        /// <summary>
        /// Creates a new instance of NWLEditor with TransitionEditor.
        /// </summary>
        /// <returns>The new editor view.</returns>
        public IEditorView Create()
        {
            // create viewless editor
            ITransitionEditor editor = APEnvironment.CreateTransitionEditor();
            // The assertion is compiled only into debug builds.
            Debug.Assert(editor != null);

            // create view
            IEditorView view = new NWLEditor();

            // initialize view
            ((NWLEditor)view).Initialize(editor, NWL_IMPLEMENTATION_OBJECT_PROVIDER);

            // initialize editor
            editor.Initialize(view);

            // return new editor
            return editor;
        }

        /// <summary>
        /// Transitions, like actions, carry exactly one embedded type, the network implementation.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return typeof(TransitionObject.ITransitionObject).IsAssignableFrom(objectType) &&
                embeddedObjectTypes != null && embeddedObjectTypes.Length == 1 &&
                typeof(INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[0]);
        }

        #endregion

        #region IEditorViewFactory Members
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return Strings.NWLTransitionEditorFactory_Description; }
        }

        public string Name
        {
            get { return Strings.NWLTransitionEditorFactory_Name; }
        }

        public Icon SmallIcon
        {
            get { return Icons.NWLTransitionSmall; }
        }
        #endregion

        /// <summary>
        /// For a loaded transition, picks the LD or IL transition icon from its default view mode;
        /// anything else gets the generic transition icon.
        /// </summary>
        public Icon GetSmallIcon(IMetaObjectStub mos)
        {
            if (APEnvironment.ObjectMgr.IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    ITransitionObject t = mo.Object as ITransitionObject;
                    if (t != null)
                    {
                        switch (((INWLImplementationObject)t.Implementation).DefaultViewMode)
                        {
                            case "Ld":
                                return Icons.LDTransitionSmall;
                            case "Il":
                                return Icons.ILTransitionSmall;
                        }
                    }
                }
            }
            return Icons.NWLTransitionSmall;
        }

        /// <summary>
        /// Returns the fixed transition icon regardless of the object's view mode.
        /// </summary>
        public Icon GetLargeIcon(IMetaObjectStub mos)
        {
            return SmallIcon;
        }
    }
    #endregion

    #region Action diff viewer factory

    [TypeGuid("{A4BEB5D9-32E0-4a95-B24B-482AF2B8D46C}")]
    public class NWLActionEmbeddedDiffViewFactory : IEmbeddedDiffViewerFactory
    {
        /// <summary>
        /// A single provider instance with no state, shared by all diff viewers this factory
        /// creates.
        /// </summary>
        private static readonly INWLImplementationObjectProvider NWL_OBJECT_PROVIDER = new NWLActionImplementationObjectProvider();

        /// <summary>
        /// Matches the same single-embedded-type shape as the action editor factory.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return typeof(ActionObject.IActionObject).IsAssignableFrom(objectType) &&
                embeddedObjectTypes != null && embeddedObjectTypes.Length == 1 &&
                typeof(INWLImplementationObject).IsAssignableFrom(embeddedObjectTypes[0]);
        }

        /// <summary>
        /// Builds a two-layer viewer. The inner network diff viewer gets both project handles and
        /// object GUIDs, the comparison flags, the labels and the provider. The action wrapper then
        /// receives the same settings plus the inner viewer, which is initialized before it is
        /// passed on.
        /// </summary>
        public IEmbeddedDiffViewer Create(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel)
        {
            // create the wrapper object
            IActionEmbeddedDiffViewer wdv = APEnvironment.CreateActionEmbeddedDiffViewer();
            System.Diagnostics.Debug.Assert(wdv != null);

            // create the editor wrapper object
            INWLEmbeddedDiffViewer nwlwdv = APEnvironment.CreateNWLEmbeddedDiffViewer();
            System.Diagnostics.Debug.Assert(nwlwdv != null);

            // INWLEmbeddedDiffViewerCommon
            nwlwdv.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, NWL_OBJECT_PROVIDER);

            // IEmbeddedDiffViewer wrapper
            wdv.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, nwlwdv);

            // Callers get the action wrapper, not the inner network viewer.
            return wdv;
        }
    }
    #endregion
}
