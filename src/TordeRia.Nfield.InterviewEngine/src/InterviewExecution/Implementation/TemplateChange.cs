/*
 * Undo record for a template and theme switch. It stores the template and theme names it is given,
 * and UndoAsync writes them back onto the execution context.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    class TemplateChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)] readonly string _templateName;
        [ProtoMember(2)] readonly string _themeName;

        public TemplateChange() { }

        /// <summary>
        /// The names passed here are the ones UndoAsync restores.
        /// </summary>
        internal TemplateChange(string templateName, string themeName)
        {
            _templateName = templateName;
            _themeName = themeName;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            cancellationToken.ThrowIfCancellationRequested();

            context.TemplateName = _templateName;
            context.ThemeName = _themeName;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any two template changes count as the same item whatever their names, and FindSameItem
        /// searches the change stack for such a match.
        /// </summary>
        public override bool IsSameItem(IChange change)
        {
            return change is TemplateChange;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInChangeStack(this);
        }
    }
}
