using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Holds information about the error rendering on the network on the gfx.
    /// </summary>
    public class MessageIndication
    {
        /// <summary>
        /// Item id of the graphical element (box or assignment), where a mark will be rendered.
        /// </summary>
        public long ItemId { get; private set; }
        /// <summary>
        /// Text of the error message.
        /// </summary>
        public string Text { get; private set; }
        /// <summary>
        /// Serverity of the error message.
        /// </summary>
        public Severity Severity { get; private set; }
        /// <summary>
        /// Flag, whether this message has been created by a precompile step and is not regularly saved and compiled.
        /// </summary>
        public bool Precompile { get; private set; }
        /// <summary>
        /// Guid of the object the error message belongs to.
        /// </summary>
        public Guid ObjectGuid { get; private set; }

        public Guid CategoryGuid { get; private set; }

        public IMessage Message { get; private set; }

        private MessageIndication() { }

        /// <summary>
        /// Accepts only errors, warnings and semantic errors; all other severities are declined.
        /// </summary>
        private static readonly Predicate<IMessage> _declineMessagePredicate =
            p =>
                (p.Severity != Severity.Error && p.Severity != Severity.Warning &&
                p.Severity != Severity.SemanticError);

        public static MessageIndication Create(IMessage message, IMessageCategory category, NWLEditor editor)
        {
            // A project handle of -1 matches any project.
            if ((message.ProjectHandle != editor.ProjectHandle) && (message.ProjectHandle != -1))
                return null;
            if (message.ObjectGuid != editor.ObjectGuid)
                return null;

            bool precompile;
            Guid categoryGuid = TypeGuidAttribute.FromObject(category).Guid;
            if (categoryGuid == MessageIndicationController.GUID_COMPILEMESSAGECATEGORY ||
                categoryGuid == MessageIndicationController.GUID_STATICANALYSISMESSAGECATEGORY)
            {
                precompile = false;
                if (_declineMessagePredicate(message))
                    return null;
            }
            else if (categoryGuid == MessageIndicationController.GUID_PRECOMPILEMESSAGECATEGORY)
            {
                precompile = true;
                if (_declineMessagePredicate(message))
                    return null;
            }
            else
                return null;

            PELTELOR.ElreVia.NWLObject.INWLImplementationObject network = editor.GetImplementationObject(false);
            if (network == null)
                return null;

            long id;
            short subId;
            // The message position packs the item id with a sub id; only the item id is used for
            // the mark.
            PELTELOR.ElreVia.Utilities.PositionHelper.SplitPosition(message.Position, out id, out subId);

            MessageIndication indication = new MessageIndication();
            indication.ItemId = id;
            // Line breaks and tabs become spaces and double spaces are collapsed once, so the text
            // fits a single line on the diagram.
            indication.Text = message.Text.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace(
                "\t", " ").Replace("  ", " ");
            // Texts longer than 80 characters are cut to 80 and " [...]" is added.
            if (indication.Text.Length > 80)
                indication.Text = indication.Text.Substring(0, 80) + " [...]";
            indication.Severity = message.Severity;
            indication.Precompile = precompile;
            indication.ObjectGuid = message.ObjectGuid;
            indication.CategoryGuid = categoryGuid;
            indication.Message = message;

            return indication;
        }
    }
}
