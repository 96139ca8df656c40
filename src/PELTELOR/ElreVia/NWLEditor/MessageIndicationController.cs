/*
 * Keeps the compile, static-analysis and precompile messages that belong to one network editor's
 * object, and repaints the editor when that list changes. Initialize first replays the messages
 * already in storage, then subscribes to message, graphic-cell and object-modified events;
 * Uninitialize removes the same handlers, so the two calls belong together. Message events pass
 * through MessageIndication.Create and add or remove entries, while cell edits only raise a flag.
 * A timer shared by every instance checks that flag once a second and saves all editors open on
 * the object, and it stops saving once a save round runs over its time budget.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.Libman.CompilerService;
using PELTELOR.ElreVia.PouEditor;
using PELTELOR.ElreVia.PouObject;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NWLEditor
{
    public class MessageIndicationController
    {

        public NWLEditor NWLEditor { get; private set; }

        /// <summary>
        /// Set by any cell edit or by SetUpdateLanguageModelRequired, and consumed by the next
        /// timer tick, so many edits within one second lead to one save round.
        /// </summary>
        private bool _requiresUpdateLanguageModel = false;

        /// <summary>
        /// Once set, timer ticks no longer save; nothing in this class clears it again.
        /// </summary>
        private bool _updateLanguageModelTakesTooLong = false;
        /// <summary>
        /// Static, so one timer drives every controller; each Initialize adds its own Tick handler
        /// to it.
        /// </summary>
        private static Timer s_timer = new Timer();
        /// <summary>
        /// DateTime ticks are 100 ns, so 10,000,000 ticks is one second of allowed save time per
        /// editor.
        /// </summary>
        private const long EDITOR_TIMESPAN = 10 * 1000 * 1000L;

        /// <summary>
        /// Category identities compared against the TypeGuidAttribute of a message category;
        /// messages of any other category are ignored by this class.
        /// </summary>
        public static readonly Guid GUID_COMPILEMESSAGECATEGORY = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");
        public static readonly Guid GUID_PRECOMPILEMESSAGECATEGORY = new Guid("{217bc73e-759b-4a3c-bfa1-991c938a6541}");
        public static readonly Guid GUID_STATICANALYSISMESSAGECATEGORY = new Guid("{220493A1-F49B-4416-9A3F-A545DB707CBE}");

        public List<MessageIndication> MessageIndications { get; private set; }

        /// <summary>
        /// True only while OnTimerTick is saving editors.
        /// </summary>
        public bool DuringUpdateLanguageModel { get; private set; }

        /// <summary>
        /// Runs once per type, so the timer ticks every 1000 ms from first use, even before any
        /// controller subscribes.
        /// </summary>
        static MessageIndicationController()
        {
            s_timer.Interval = 1000;
            s_timer.Start();
        }

        public MessageIndicationController(NWLEditor nwleditor)
        {
            if (nwleditor == null)
                throw new ArgumentNullException("implementationObject");
            this.NWLEditor = nwleditor;
            this.MessageIndications = new List<MessageIndication>();
        }

        /// <summary>
        /// Existing messages go through the same OnMessageAdded path as later ones, so both are
        /// filtered identically.
        /// </summary>
        public void Initialize()
        {
            //get existing messages
            foreach (IMessageCategory category in APEnvironment.MessageStorage.Categories)
            {
                foreach (IMessage msg in APEnvironment.MessageStorage.GetMessages(category))
                {
                    OnMessageAdded(category, msg);
                }
            }

            //tracking for further messages
            APEnvironment.MessageStorage.MessageAdded += new MessageEventHandler(OnMessageAdded);
            APEnvironment.MessageStorage.MessagesCleared += new MessageCategoryEventHandler(OnMessagesCleared);
            APEnvironment.MessageStorage.MessagesRemoved += new EventHandler<MessagesRemovedEventArgs>(OnMessagesRemoved);

            this.NWLEditor.GfxEdControl.CellAdded += new GfxCellEventHandler(OnGfxEdControlCellAdded);
            this.NWLEditor.GfxEdControl.CellRemoved += new GfxCellEventHandler(OnGfxEdControlCellRemoved);
            // A changed cell is treated like an added one, so it also sets the update flag.
            this.NWLEditor.GfxEdControl.CellChanged += new GfxCellEventHandler(OnGfxEdControlCellAdded);

            s_timer.Tick += new EventHandler(OnTimerTick);

            APEnvironment.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectMgrObjectModified);
        }

        /// <summary>
        /// An edit of this editor's object drops every compile and static-analysis indication and
        /// keeps only the precompile ones.
        /// </summary>
        void OnObjectMgrObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            if (e.ProjectHandle == NWLEditor.ProjectHandle && e.ObjectGuid == NWLEditor.ObjectGuid)
            {
                MessageIndications.RemoveAll(p => !p.Precompile);
            }
        }
        /// <summary>
        /// A removed network cell is unhooked, so its inner cells no longer raise the flag.
        /// </summary>
        void OnGfxEdControlCellRemoved(object sender, GfxCellEventArgs e)
        {
            _requiresUpdateLanguageModel = true;
            if (e.Cell is NWLNetworkCell)
            {
                ((NWLNetworkCell)(e.Cell)).CellAdded -= new GfxCellEventHandler(OnGfxEdControlCellAdded);
                ((NWLNetworkCell)(e.Cell)).CellRemoved -= new GfxCellEventHandler(OnGfxEdControlCellRemoved);
            }
        }

        /// <summary>
        /// Network cells contain their own cells, so their CellAdded and CellRemoved events are
        /// hooked too, and nested edits also raise the flag.
        /// </summary>
        void OnGfxEdControlCellAdded(object sender, GfxCellEventArgs e)
        {
            _requiresUpdateLanguageModel = true;
            if (e.Cell is NWLNetworkCell)
            {
                ((NWLNetworkCell)(e.Cell)).CellAdded += new GfxCellEventHandler(OnGfxEdControlCellAdded);
                ((NWLNetworkCell)(e.Cell)).CellRemoved += new GfxCellEventHandler(OnGfxEdControlCellRemoved);
            }
        }


        /// <summary>
        /// Removing a delegate built from the same method and target detaches the handler that
        /// Initialize added, since such delegates compare equal.
        /// </summary>
        public void Uninitialize()
        {
            if (s_timer != null)
                s_timer.Tick -= new EventHandler(OnTimerTick);

            APEnvironment.MessageStorage.MessageAdded -= new MessageEventHandler(OnMessageAdded);
            APEnvironment.MessageStorage.MessagesCleared -= new MessageCategoryEventHandler(OnMessagesCleared);
            this.NWLEditor.GfxEdControl.CellAdded -= new GfxCellEventHandler(OnGfxEdControlCellAdded);
            this.NWLEditor.GfxEdControl.CellRemoved -= new GfxCellEventHandler(OnGfxEdControlCellRemoved);
            this.NWLEditor.GfxEdControl.CellChanged -= new GfxCellEventHandler(OnGfxEdControlCellAdded);
            APEnvironment.MessageStorage.MessagesRemoved -= new EventHandler<MessagesRemovedEventArgs>(OnMessagesRemoved);
            APEnvironment.ObjectMgr.ObjectModified -= new ObjectModifiedEventHandler(OnObjectMgrObjectModified);
            // Network cells were hooked one by one in OnGfxEdControlCellAdded, so each current
            // cell is unhooked here.
            foreach (GfxCell cell in this.NWLEditor.GfxEdControl.Cells)
            {
                cell.CellAdded -= new GfxCellEventHandler(OnGfxEdControlCellAdded);
                cell.CellRemoved -= new GfxCellEventHandler(OnGfxEdControlCellRemoved);
            }
        }

        private void InvalidateEditorControl()
        {
            this.NWLEditor.GfxEdControl.Invalidate();
        }

        /// <summary>
        /// Read on every call, so a change of the precompile-check option takes effect immediately.
        /// </summary>
        private bool Enabled
        {
            get
            {
                return SmartCodingOptionsHelper.EnablePreCompileCheck;
            }
        }


        /// <summary>
        /// Enumerates all mssage indications matching the predicate. The predicate can be null if no
        /// filtering is required.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public IEnumerable<MessageIndication> GetMessageIndications(Predicate<MessageIndication> predicate)
        {
            // As an iterator, none of these checks run until the result is enumerated. It yields
            // nothing while an online application is set, while the option is off, or when the
            // editor has no implementation object.
            if (NWLEditor.OnlineState.OnlineApplication != Guid.Empty)
                yield break;

            bool enabled = Enabled;
            if (!enabled)
                yield break;

            PELTELOR.ElreVia.NWLObject.INWLImplementationObject network = NWLEditor.GetImplementationObject(false);
            if (network == null)
                yield break;

            // Indications with a negative item id are left out.
            foreach (MessageIndication indication in MessageIndications)
                if (indication.ItemId >= 0 && (predicate == null || predicate(indication)))
                    yield return indication;
        }

        /// <summary>
        /// Gets the message indication for a given network item id. Returns null, if offline or no message indication
        /// was found.
        /// </summary>
        /// <param name="nItemId"></param>
        /// <returns></returns>
        public MessageIndication GetMessageIndication(long nItemId)
        {
            if (NWLEditor.OnlineState.OnlineApplication != Guid.Empty)
                return null;

            bool enabled = Enabled;
            if (!enabled)
                return null;

            // Returns the first indication for the id; unlike GetMessageIndications, it does not
            // check the implementation object or skip negative ids.
            foreach (MessageIndication indication in MessageIndications)
                if (indication.ItemId == nItemId)
                    return indication;

            return null;
        }

        void OnMessageAdded(IMessageCategory category, IMessage message)
        {
            // Create returns null for messages of other projects, objects or categories, or with
            // other severities, so only matching messages are stored and trigger a repaint.
            MessageIndication indicator = MessageIndication.Create(message, category, NWLEditor);
            if (indicator != null)
            {
                MessageIndications.Add(indicator);

                InvalidateEditorControl();
            }
        }

        void OnMessagesRemoved(object sender, MessagesRemovedEventArgs args)
        {
            Guid categoryGuid = TypeGuidAttribute.FromObject(args.Category).Guid;
            // Precompile removals touch only precompile entries. Compile and static-analysis
            // removals also require the same category, so removing from one of those two leaves
            // the other's entries in place.
            if (categoryGuid == GUID_PRECOMPILEMESSAGECATEGORY)
                MessageIndications.RemoveAll(p => p.Precompile && args.Match(p.Message));
            else if (categoryGuid == GUID_COMPILEMESSAGECATEGORY || categoryGuid == GUID_STATICANALYSISMESSAGECATEGORY)
                MessageIndications.RemoveAll(p => (!p.Precompile) && args.Match(p.Message) && p.CategoryGuid == categoryGuid);
            else
                return;

            // Reached only for the three known categories; any other category returns without a
            // repaint.
            InvalidateEditorControl();

        }

        void OnMessagesCleared(IMessageCategory category)
        {
            Guid categoryGuid = TypeGuidAttribute.FromObject(category).Guid;
            // Same category split as in OnMessagesRemoved, but without message matching: the whole
            // category's entries go.
            if (categoryGuid == GUID_PRECOMPILEMESSAGECATEGORY)
                MessageIndications.RemoveAll(p => p.Precompile);
            else if (categoryGuid == GUID_COMPILEMESSAGECATEGORY || categoryGuid == GUID_STATICANALYSISMESSAGECATEGORY)
                MessageIndications.RemoveAll(p => (!p.Precompile) && p.CategoryGuid == categoryGuid);
            else
                return;
            InvalidateEditorControl();

        }

        public void SetUpdateLanguageModelRequired()
        {
            _requiresUpdateLanguageModel = true;
        }

        /// <summary>
        /// Example: with two editors on the object the budget is 3 × 10,000,000 ticks, three
        /// seconds. If their saves take longer, _updateLanguageModelTakesTooLong is set and later
        /// ticks stop saving.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (_requiresUpdateLanguageModel)
            {
                // Cleared before saving, so an edit made during the save round sets it again for
                // the next tick.
                _requiresUpdateLanguageModel = false;
                if (!_updateLanguageModelTakesTooLong)
                {
                    long timespan = EDITOR_TIMESPAN;
                    this.DuringUpdateLanguageModel = true;
                    long before = DateTime.Now.Ticks;
                    foreach (PELTELOR.ElreVia.Core.Objects.IEditor editor in APEnvironment.Engine.EditorManager.GetEditors(
                        NWLEditor.ProjectHandle, NWLEditor.ObjectGuid))
                    {
                        // An exception from one save is swallowed, so the remaining editors are
                        // still saved and timed.
                        try
                        {
                            APEnvironment.Engine.EditorManager.SaveEditor(editor, true);
                        }
                        catch { }
                        timespan += EDITOR_TIMESPAN;
                    }
                    long after = DateTime.Now.Ticks;
                    this.DuringUpdateLanguageModel = false;
                    if (after - before > timespan)
                        _updateLanguageModelTakesTooLong = true;
                }
            }
        }
    }
}
