/*
 * Undo record for the default rendering directive of one question type, serialized through
 * protobuf-net. Undoing it registers the stored directive again with the rendering directives
 * registry taken from the context.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoBuf.ProtoContract(AsReferenceDefault = true)]
    internal sealed class DefaultRenderingDirectiveChange : ChangeItemBase, IChange
    {
        [ProtoBuf.ProtoMember(1)]
        private readonly QuickCodeQuestionType _questionType;

        [ProtoBuf.ProtoMember(2)]
        private readonly string _directive;

        public DefaultRenderingDirectiveChange()
        {
        }

        public DefaultRenderingDirectiveChange(QuickCodeQuestionType questionType, string directive)
        {
            _questionType = questionType;
            _directive = directive;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context,"context");
            // Cancellation is checked once, before the registry is touched; a cancelled token
            // throws OperationCanceledException.
            cancellationToken.ThrowIfCancellationRequested();

            var re = context.GetExtension<IRenderingDirectivesRegistry>();
            re.RegisterDirective(_questionType, _directive, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Equality ignores the directive text: two changes for the same question type match even
        /// if their directives differ, which lets FindSameItem locate an earlier change for that
        /// type.
        /// </summary>
        public override bool IsSameItem(IChange change)
        {
            var otherChange = change as DefaultRenderingDirectiveChange;
            return otherChange != null &&
                   otherChange._questionType == _questionType;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInChangeStack(this);
        }
    }
}
