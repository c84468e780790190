/*
 * Undo entry that remembers a question's earlier answer order and writes it back when undone.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Threading;
    using System.Threading.Tasks;
    using ProtoBuf;

    [ProtoContract(AsReferenceDefault = true)]
    internal class AnswerOrderChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        private readonly IQuestionData _questionData;

        [ProtoMember(2)]
        private readonly string _orderedAnswers;

        public AnswerOrderChange()
        {
        }

        public AnswerOrderChange(IQuestionData questionData, string orderedAnswers)
        {
            _questionData = questionData;
            _orderedAnswers = orderedAnswers;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Restores the saved order string, passing null as the second argument.
            _questionData.SetOrderedAnswers(_orderedAnswers, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Two order changes are the same item when their question data share an Id. FindSameItem
        /// searches the live stack, so Add pushes no second entry for that question while one is
        /// still there.
        /// </summary>
        public override bool IsSameItem(IChange change)
        {
            var otherChange = change as AnswerOrderChange;
            return otherChange != null && otherChange._questionData.Id == _questionData.Id;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInChangeStack(this);
        }
    }
}
