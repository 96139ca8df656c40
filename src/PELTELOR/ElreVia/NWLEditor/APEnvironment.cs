/*
 * Gives the NWL editor one static place to reach the services and factories it needs. Every member
 * reads the single DependencyBag held in s_bag, which is built the first time any member is
 * touched, and then forwards to one provider in that bag. Members exposed as properties return the
 * provider's Value. Members named Create or TryCreate call the provider's Create on every call.
 * Nothing is cached or null-checked at this level, so lifetime and sharing of the returned objects
 * are decided by the providers, not here.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.NWLObject.Modification;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.PropertyEditor;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.TransitionEditor;
using PELTELOR.ElreVia.MethodEditor;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.ActionEditor;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Internal and static, so only this assembly reaches it and there is no instance to pass
    /// around; no member replaces s_bag once it is set.
    /// </summary>
    internal static class APEnvironment
    {
        #region Frame
        /// <summary>
        /// Goes through two hops on each read, the frame-form proxy and then its FrameForm, so a
        /// read always reflects whatever the proxy currently holds.
        /// </summary>
        public static IWinFormWrapper FrameForm { get { return s_bag.Value.FrameFormProxy.FrameForm; } }
        #endregion

        #region Online
        /// <summary>
        /// Reads the provider's Value on every access instead of keeping a copy here; whether two
        /// reads return the same object is up to the provider.
        /// </summary>
        public static IOnlineManager OnlineMgr { get { return s_bag.Value.OnlineMgrProvider.Value; } }
        #endregion

        #region Objects
        /// <summary>
        /// Calls the provider's Create per invocation and stores nothing, so keeping the returned
        /// undo manager alive for an editor is the caller's job.
        /// </summary>
        public static IUndoManager CreateUndoMgr() { return s_bag.Value.UndoMgrProvider.Create(); }
        
        /// <summary>
        /// The embedded diff viewer and editor factories come in pairs per element kind, and each
        /// of the two is served by its own provider in the bag.
        /// </summary>
        public static IPOUEmbeddedDiffViewer CreatePOUEmbeddedDiffViewer() { return s_bag.Value.POUEmbeddedDiffViewerProvider.Create(); }
        public static IPOUEditor CreatePOUEditor() { return s_bag.Value.POUEditorProvider.Create(); }
        public static IPropertyAccessorEmbeddedDiffViewer CreatePropertyAccessorEmbeddedDiffViewer() { return s_bag.Value.PropertyAccessorEmbeddedDiffViewerProvider.Create(); }
        public static IPropertyAccessorEditor CreatePropertyAccessorEditor() { return s_bag.Value.PropertyAccessorEditorProvider.Create(); }

        /// <summary>
        /// Each input-assistant factory uses a fully qualified return type and its own provider;
        /// the categories share only the bag.
        /// </summary>
        public static PELTELOR.ElreVia.InputAssistant.IStructuredTypesInputAssistantCategory CreateStructuredTypesInputAssistantCategory() { return s_bag.Value.StructuredTypesInputAssistantCategoryProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.IPOUsInputAssistantCategory CreatePOUsInputAssistantCategory() { return s_bag.Value.POUsInputAssistantCategoryProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.IVariablesInputAssistantCategory CreateVariablesInputAssistantCategory() { return s_bag.Value.VariablesInputAssistantCategoryProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.IInstanceCallsInputAssistantCategory CreateInstanceCallsInputAssistantCategory() { return s_bag.Value.InstanceCallsInputAssistantCategoryProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.IFBDImplementationKeywordsInputAssistantCategory CreateFBDImplementationKeywordsInputAssistantCategory() { return s_bag.Value.FBDImplementationKeywordsInputAssistantCategoryProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.IILImplementationKeywordsInputAssistantCategory CreateILImplementationKeywordsInputAssistantCategory() { return s_bag.Value.ILImplementationKeywordsInputAssistantCategoryProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.IConversionOperatorsInputAssistantCategory CreateConversionOperatorsInputAssistantCategory() { return s_bag.Value.ConversionOperatorsInputAssistantCategoryProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.ILabelsInputAssistantCategory CreateLabelsInputAssistantCategory() { return s_bag.Value.LabelsInputAssistantCategoryProvider.Create(); }
        /// <summary>
        /// The builder and the service are separate factories from the categories above; nothing
        /// here links a built category to a service, so the caller has to wire them together.
        /// </summary>
        public static PELTELOR.ElreVia.InputAssistant.IIntelliSenseBuilder CreateIntelliSenseBuilder() { return s_bag.Value.IntelliSenseBuilderProvider.Create(); }
        public static PELTELOR.ElreVia.InputAssistant.IInputAssistantService CreateInputAssistantService() { return s_bag.Value.InputAssistantServiceProvider.Create(); }

        /// <summary>
        /// Unlike CreateMetaObject below, this is a property backed by the provider's Value rather
        /// than a factory call.
        /// </summary>
        public static IObjectManager8 ObjectMgr { get { return s_bag.Value.ObjectMgrProvider.Value; } }
        public static IMetaObject CreateMetaObject() { return s_bag.Value.MetaObjectProvider.Create(); }

        /// <summary>
        /// Writer and reader come from independent providers, so code that writes and then reads
        /// data back needs one call to each.
        /// </summary>
        public static IArchiveWriter CreateBinaryArchiveWriter() { return s_bag.Value.BinaryArchiveWriterProvider.Create(); }
        public static IArchiveReader CreateBinaryArchiveReader() { return s_bag.Value.BinaryArchiveReaderProvider.Create(); }
        #endregion

        #region LibraryLoader
        /// <summary>
        /// The property type is the numbered loader interface, so callers get that contract without
        /// a cast.
        /// </summary>
        public static PELTELOR.ElreVia.LibManObject.ILibraryLoader6 LibraryLoader { get { return s_bag.Value.LibraryLoaderProvider.Value; } }
        #endregion

        #region OnlineUI
        public static IChangeForceValueService CreateChangeForceValueService() { return s_bag.Value.ChangeForceValueServiceProvider.Create(); }
        #endregion

        #region Messages
        /// <summary>
        /// Exposed as a property over the provider's Value, unlike the Create factories, so it is
        /// not built anew by this class on each read.
        /// </summary>
        public static PELTELOR.ElreVia.Core.Messages.IMessageStorage2 MessageStorage { get { return s_bag.Value.MessageStorageProvider.Value; } }
        #endregion

        #region Breakpoints
        public static IBPManager BPMgr { get { return s_bag.Value.BPMgrProvider.Value; } }
        #endregion

        #region AutoDeclare
        public static IAutoDeclareService4 CreateAutoDeclareService() { return s_bag.Value.AutoDeclareServiceProvider.Create(); }
        /// <summary>
        /// The Try prefix is only a name: this neither catches exceptions nor checks the result,
        /// and returns whatever the provider's Create yields.
        /// </summary>
        public static IAutoNameServiceProvider TryCreateAutoNameServiceProvider() { return s_bag.Value.AutoNameServiceProviderProvider.Create(); }
        #endregion

        #region Bookmark
        public static PELTELOR.ElreVia.Bookmarks.IBookmarkManager3 BookmarkMgr { get { return s_bag.Value.BookmarkMgrProvider.Value; } }
        #endregion

        #region OptionStorage
        /// <summary>
        /// Option storage is read through the provider on every access; nothing is kept in this
        /// class.
        /// </summary>
        public static IOptionStorage OptionStorage { get { return s_bag.Value.OptionStorageProvider.Value; } }
        #endregion

        #region NWLEditor
        public static INWLEmbeddedDiffViewer CreateNWLEmbeddedDiffViewer() { return s_bag.Value.NWLEmbeddedDiffViewerProvider.Create(); }
        #endregion

        #region ActionObject
        public static PELTELOR.ElreVia.ActionObject.IActionObject2 CreateActionObject() { return s_bag.Value.ActionObjectProvider.Create(); }
        #endregion

        #region MethodEditor
        public static IMethodEmbeddedDiffViewer CreateMethodEmbeddedDiffViewer() { return s_bag.Value.MethodEmbeddedDiffViewerProvider.Create(); }
        public static IMethodEditor CreateMethodEditor() { return s_bag.Value.MethodEditorProvider.Create(); }
        #endregion

        #region TextDocument
        public static ISingleLineIECTextEditor2 CreateSingleLineIECTextEditor() { return s_bag.Value.SingleLineIECTextEditorProvider.Create(); }
        public static IIECTextEditor CreateIECTextEditor() { return s_bag.Value.IECTextEditorProvider.Create(); }
        #endregion

        #region TransitionEditor
        public static ITransitionEmbeddedDiffViewer CreateTransitionEmbeddedDiffViewer() { return s_bag.Value.TransitionEmbeddedDiffViewerProvider.Create(); }
        public static ITransitionEditor CreateTransitionEditor() { return s_bag.Value.TransitionEditorProvider.Create(); }
        #endregion

        #region NWLOject
        public static INWLDiffComparer CreateNWLItemsComparer() { return s_bag.Value.NWLItemsComparerProvider.Create(); }
        
        /// <summary>
        /// The NWL object factories below each call their own provider's Create, so building an
        /// operand, box, assign or network never reuses an instance held here.
        /// </summary>
        public static IOperand5 CreateOperand() { return s_bag.Value.OperandProvider.Create(); }
        public static IILStatement CreateILStatement() { return s_bag.Value.ILStatementProvider.Create(); }
        public static IBoxTreeOperand CreateBoxTreeOperand() { return s_bag.Value.BoxTreeOperandProvider.Create(); }
        public static IBoxTreeAssign CreateBoxTreeAssign() { return s_bag.Value.BoxTreeAssignProvider.Create(); }
        public static IBoxTreeTerminator CreateBoxTreeTerminator() { return s_bag.Value.BoxTreeTerminatorProvider.Create(); }
        public static IBoxTreeBox8 CreateBoxTreeBox() { return s_bag.Value.BoxTreeBoxProvider.Create(); }
        public static IBoxTreeParallel CreateBoxTreeParallel() { return s_bag.Value.BoxTreeParallelProvider.Create(); }
        public static IBoxTreeDemux CreateBoxTreeDemux() { return s_bag.Value.BoxTreeDemuxProvider.Create(); }
        public static INetwork CreateNetwork() { return s_bag.Value.NetworkProvider.Create(); }
        public static INWLElementExplorer CreateElementExplorer() { return s_bag.Value.ElementExplorerProvider.Create(); }
        public static INWLImplementationObject CreateNWLImplementationObject() { return s_bag.Value.NWLImplementationObjectProvider.Create(); }
        public static ISnippet6 CreateSnippetHelper() { return s_bag.Value.SnippetHelperProvider.Create(); }
        public static PELTELOR.ElreVia.NWLObject.INWLTypeProvider CreateTypeProvider() { return s_bag.Value.TypeProviderProvider.Create(); }
        public static ISTSnippet CreateSTSnippet() { return s_bag.Value.STSnippetProvider.Create(); }

        /// <summary>
        /// Returns a checker from a separate provider; it is not tied to any network until the
        /// caller uses it.
        /// </summary>
        public static INWLChecker CreateGeneralNWLChecker() { return s_bag.Value.GeneralNWLCheckerProvider.Create(); }
        #endregion

        #region Engine
        /// <summary>
        /// The property type is the numbered engine interface, so callers get that version's
        /// members without casting.
        /// </summary>
        public static PELTELOR.ElreVia.Core.IEngine3 Engine { get { return s_bag.Value.EngineProvider.Value; } }
        #endregion

        #region CoreImpl
        /// <summary>
        /// As with the other Try method, no exception handling or null check is done here; the
        /// provider's Create result is passed straight through.
        /// </summary>
        public static IGenericInterfaceExtensionProvider TryCreateGenericInterfaceExtensionProviderImpl() { return s_bag.Value.GenericInterfaceExtensionProviderImplProvider.Create(); }
        #endregion

        #region ProjectCompare
        public static IDiffEngine CreateDiffEngine() { return s_bag.Value.DiffEngineProvider.Create(); }
        #endregion

        #region ActionEditor
        public static IActionEmbeddedDiffViewer CreateActionEmbeddedDiffViewer() { return s_bag.Value.ActionEmbeddedDiffViewerProvider.Create(); }
        public static IActionEditor CreateActionEditor() { return s_bag.Value.ActionEditorProvider.Create(); }
        #endregion

        #region LanguageModel
        /// <summary>
        /// Language model and compiler version managers are both properties over provider values,
        /// not factories.
        /// </summary>
        public static PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelManager27 LanguageModelMgr { get { return s_bag.Value.LanguageModelMgrProvider.Value; } }

        public static PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager6 CompilerVersionMgr { get { return s_bag.Value.CompilerVersionMgrProvider.Value; } }

        /// <summary>
        /// Hands back the provider's sequence as is; being typed IEnumerable, it offers iteration
        /// but no count or indexer.
        /// </summary>
        public static IEnumerable<IHiddenObjectAdorner> HiddenObjectAdorners { get { return s_bag.Value.HiddenObjectAdornersProvider.Value; } }
        #endregion

        #region LanguageModelUtilities
        public static PELTELOR.ElreVia.LanguageModelUtilities.IToolTipService CreateToolTipService() { return s_bag.Value.ToolTipServiceProvider.Create(); }
        #endregion

        #region ProjectLocalization
        /// <summary>
        /// The OrNull suffix is only a name: the getter returns the provider's Value with no check,
        /// so callers that dereference it should guard against null.
        /// </summary>
        public static PELTELOR.ElreVia.ProjectLocalization.ILocalizationManager LocalizationManagerOrNull { get { return s_bag.Value.LocalizationManagerProvider.Value; } }
        #endregion

        #region MessageService
        public static IMessageServiceWithKeys MessageService { get { return s_bag.Value.MessageServiceProvider.Value; } }
        #endregion
        
        #region SyntaxParser
        public static PELTELOR.ElreVia.Core.LanguageModel.ILineScanner CreateLineScanner() { return s_bag.Value.LineScannerProvider.Create(); }
        #endregion   

        #region OnlineUI
        /// <summary>
        /// A second OnlineUI region; this one exposes the shared services object as a property
        /// rather than a factory.
        /// </summary>
        public static PELTELOR.ElreVia.OnlineUI.IOnlineUIServices5 OnlineUIMgr { get { return s_bag.Value.OnlineUIMgrProvider.Value; } }
        #endregion

        #region NWLModification

        /// <summary>
        /// Normalization and parallelization services are properties over provider values, read
        /// from the bag on every access.
        /// </summary>
        public static INormalizationService NormalizationService { get { return s_bag.Value.NormalizationServiceProvider.Value; } }

        public static IParallelizationService ParallelizationService { get { return s_bag.Value.ParallelizationServiceProvider.Value; } }
        #endregion
        /// <summary>
        /// The Lazy constructor taking a factory defaults to ExecutionAndPublication mode, so
        /// concurrent first accesses still build only one DependencyBag. If the DependencyBag
        /// constructor throws, Lazy caches that exception, and every later access to any member
        /// here rethrows it instead of retrying.
        /// </summary>
        private static Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());
    }
}
