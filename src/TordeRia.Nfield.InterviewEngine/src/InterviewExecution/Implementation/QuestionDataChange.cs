/*
 * Undo record for a whole question data object being added to or removed from the interview's
 * question data. Undoing applies the stored direction through IInterviewQuestionData, and records
 * match by question id.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault=true)]
    internal class QuestionDataChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        private IQuestionData _questionData;
        [ProtoMember(2)]
        private bool _removeData;

        public QuestionDataChange()
        {
        }

        /// <summary>
        /// removeData true means undoing removes the data; false means undoing adds it back.
        /// </summary>
        internal QuestionDataChange(IQuestionData questionData, bool removeData)
        {
            Ensure.ArgumentNotNull(questionData, "questionData");
            _questionData = questionData;
            _removeData = removeData;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            // A context is required, and cancellation is checked before anything changes.
            Ensure.ArgumentNotNull(context, "context");
            cancellationToken.ThrowIfCancellationRequested();
            
            var interviewQuestionData = context.GetExtension<IInterviewQuestionData>();

            if (_removeData)
            {
                interviewQuestionData.Remove(_questionData);
            }
            else
            {
                interviewQuestionData.Add(_questionData, null);
            }

            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            var other = change as QuestionDataChange;
            // Two records match when both are QuestionDataChange objects for the same question id.
            // ItemHash combines the same type and id, so matching records hash alike.
            return other != null && other._questionData.Id == _questionData.Id;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInDictionary(this);
        }

        public override int ItemHash
        {
            get { return (GetType().GetHashCode() ^ _questionData.Id.GetHashCode()); }
        }
    }
}
