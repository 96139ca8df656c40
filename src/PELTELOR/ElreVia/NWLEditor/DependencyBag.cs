/*
 * Collects, in one object, the providers that the NWL editor's code uses to reach its services:
 * editors and embedded diff viewers, input-assistant categories, network and box-tree element
 * types, archive readers and writers, and managers for objects, online state, breakpoints,
 * bookmarks, messages, options and language models. The class never sets its properties itself;
 * the constructor passes the new instance to the component model's singleton, and each property's
 * attribute describes the provider expected there. Consumers only read the properties, because
 * every setter is private and the class body writes to none of them.
 */
using PELTELOR.ElreVia.ActionEditor;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.MethodEditor;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.NWLObject.Modification;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TransitionEditor;

namespace PELTELOR.ElreVia.NWLEditor
{
	internal class DependencyBag : IDependencyInjectable
	{
		public DependencyBag()
		{
			// GetType() returns the runtime type, so if a subclass adds attributed properties, the
			// type passed here includes them. Because the call runs inside the constructor, any
			// filling it performs finishes before the constructor returns. Code that reads the
			// properties therefore has to run after construction, not from a field initializer or
			// a base-class constructor.
			Core.ComponentModel.ComponentModel.Singleton.InjectDependencies(this, GetType());
		}

		/// <summary>
		/// This method is needed to satisfy IDependencyInjectable. Its body is empty, so the bag
		/// does no checking or setup of its own whenever it is called.
		/// </summary>
		public void InjectionComplete()
		{
		}

		/// <summary>
		/// The Shared flag is kept in step with the property type throughout the class. Every
		/// single-instance property marked Shared = true is typed ISharedSingleInstanceProvider,
		/// and every unmarked one is typed ISingleInstanceProvider. When changing the flag, change
		/// the type as well.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IOnlineManager> OnlineMgrProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IUndoManager> UndoMgrProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IPOUEmbeddedDiffViewer> POUEmbeddedDiffViewerProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IPOUEditor> POUEditorProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IPropertyAccessorEmbeddedDiffViewer> PropertyAccessorEmbeddedDiffViewerProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IPropertyAccessorEditor> PropertyAccessorEditorProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IStructuredTypesInputAssistantCategory> StructuredTypesInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IPOUsInputAssistantCategory> POUsInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IVariablesInputAssistantCategory> VariablesInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IInstanceCallsInputAssistantCategory> InstanceCallsInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IFBDImplementationKeywordsInputAssistantCategory> FBDImplementationKeywordsInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IILImplementationKeywordsInputAssistantCategory> ILImplementationKeywordsInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IConversionOperatorsInputAssistantCategory> ConversionOperatorsInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ILabelsInputAssistantCategory> LabelsInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IIntelliSenseBuilder> IntelliSenseBuilderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IInputAssistantService> InputAssistantServiceProvider { get; private set; }

		/// <summary>
		/// The object manager is requested through the shared provider type, like the library
		/// loader, message storage, engine and language-model manager further down.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManager8> ObjectMgrProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IMetaObject> MetaObjectProvider { get; private set; }

		/// <summary>
		/// The reader and writer come from two separate non-shared providers typed by the general
		/// IArchiveWriter and IArchiveReader interfaces. Only the property names say Binary.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveWriter> BinaryArchiveWriterProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveReader> BinaryArchiveReaderProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILibraryLoader6> LibraryLoaderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IChangeForceValueService> ChangeForceValueServiceProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageStorage2> MessageStorageProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IBPManager> BPMgrProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IAutoDeclareService4> AutoDeclareServiceProvider { get; private set; }

		/// <summary>
		/// Optional = true is set here. The property name ends in ProviderProvider because the
		/// provided interface's own name already ends in Provider.
		/// </summary>
		[InjectSingleInstance(Optional = true)]
		public ISingleInstanceProvider<IAutoNameServiceProvider> AutoNameServiceProviderProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IBookmarkManager3> BookmarkMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IOptionStorage> OptionStorageProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<INWLEmbeddedDiffViewer> NWLEmbeddedDiffViewerProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IActionObject2> ActionObjectProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IMethodEmbeddedDiffViewer> MethodEmbeddedDiffViewerProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IMethodEditor> MethodEditorProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ISingleLineIECTextEditor2> SingleLineIECTextEditorProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IIECTextEditor> IECTextEditorProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ITransitionEmbeddedDiffViewer> TransitionEmbeddedDiffViewerProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ITransitionEditor> TransitionEditorProvider { get; private set; }

		/// <summary>
		/// The property is named NWLItemsComparerProvider, but its type is INWLDiffComparer, so
		/// search by the type when tracing its uses.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<INWLDiffComparer> NWLItemsComparerProvider { get; private set; }

		/// <summary>
		/// This operand provider and the IL statement provider below come right before the six
		/// box-tree providers. Those six cover the operand, assign, terminator, box, parallel and
		/// demux node kinds.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IOperand5> OperandProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IILStatement> ILStatementProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IBoxTreeOperand> BoxTreeOperandProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IBoxTreeAssign> BoxTreeAssignProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IBoxTreeTerminator> BoxTreeTerminatorProvider { get; private set; }

		/// <summary>
		/// This is the only box-tree provider whose interface name carries a numeric suffix
		/// (IBoxTreeBox8). The other five use unnumbered interfaces.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IBoxTreeBox8> BoxTreeBoxProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IBoxTreeParallel> BoxTreeParallelProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IBoxTreeDemux> BoxTreeDemuxProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<INetwork> NetworkProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<INWLElementExplorer> ElementExplorerProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<INWLImplementationObject> NWLImplementationObjectProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ISnippet6> SnippetHelperProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<INWLTypeProvider> TypeProviderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ISTSnippet> STSnippetProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<INWLChecker> GeneralNWLCheckerProvider { get; private set; }

		/// <summary>
		/// The engine is provided through the shared single-instance type.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IEngine3> EngineProvider { get; private set; }

		/// <summary>
		/// This is one of four properties marked Optional. The others are
		/// AutoNameServiceProviderProvider, HiddenObjectAdornersProvider and
		/// LocalizationManagerProvider.
		/// </summary>
		[InjectSingleInstance(Optional = true)]
		public ISingleInstanceProvider<IGenericInterfaceExtensionProvider> GenericInterfaceExtensionProviderImplProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IDiffEngine> DiffEngineProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IActionEmbeddedDiffViewer> ActionEmbeddedDiffViewerProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IActionEditor> ActionEditorProvider { get; private set; }

		/// <summary>
		/// The language-model manager and the compiler-version manager below are both shared
		/// providers typed by numbered interface versions.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILanguageModelManager27> LanguageModelMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ICompilerVersionManager6> CompilerVersionMgrProvider { get; private set; }

		/// <summary>
		/// This is the only property that is not typed as a provider and the only one marked
		/// InjectFrameForm. It holds an IWinFormWrapperProxy directly rather than a provider to
		/// request it from.
		/// </summary>
		[InjectFrameForm]
		public IWinFormWrapperProxy FrameFormProxy { get; private set; }

		/// <summary>
		/// This is the only multiple-instances injection in the class. It carries both Shared and
		/// Optional, and its provider type is ISharedMultipleInstancesProvider rather than a
		/// single-instance one.
		/// </summary>
		[InjectMultipleInstances(Shared = true, Optional = true)]
		public ISharedMultipleInstancesProvider<IHiddenObjectAdorner> HiddenObjectAdornersProvider { get; private set; }

		/// <summary>
		/// The tooltip service uses a plain non-shared provider, unlike the message and
		/// localization services that follow.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IToolTipService> ToolTipServiceProvider { get; private set; }

		/// <summary>
		/// This is the only single-instance property marked both Shared and Optional. It is still
		/// typed ISharedSingleInstanceProvider, which matches the rule that the Shared flag decides
		/// the type.
		/// </summary>
		[InjectSingleInstance(Shared = true, Optional = true)]
		public ISharedSingleInstanceProvider<ILocalizationManager> LocalizationManagerProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

		/// <summary>
		/// The line scanner uses a plain non-shared provider. It is the last non-shared
		/// single-instance property in the class.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<ILineScanner> LineScannerProvider { get; private set; }

		/// <summary>
		/// The property is named OnlineUIMgrProvider, but its type is IOnlineUIServices5, so search
		/// by the type when tracing its uses.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IOnlineUIServices5> OnlineUIMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<INormalizationService> NormalizationServiceProvider { get; private set; }

		/// <summary>
		/// The normalization and parallelization services close the list. Both are shared and
		/// neither is optional.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IParallelizationService> ParallelizationServiceProvider { get; private set; }
	}
}
