/*
 * Undo record for one code being added to or removed from a question's data. It holds the question
 * data object itself, so undoing acts on that object directly rather than through the context.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault=true)]
    internal class QuestionDataCodeChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        private readonly IQuestionData _questionData;
        [ProtoMember(2)]
        private readonly bool _removeCode;
        [ProtoMember(3)]
        private readonly int _code;

        public QuestionDataCodeChange()
        {
        }

        /// <summary>
        /// removeCode true means undoing removes the code; false means undoing adds it back.
        /// </summary>
        internal QuestionDataCodeChange(IQuestionData questionData, int code, bool removeCode)
        {
            Ensure.ArgumentNotNull(questionData, "questionData");
            _questionData = questionData;
            _code = code;
            _removeCode = removeCode;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A null history is passed, so with QuestionDataCodes the undo itself records no new
            // change.
            if (_removeCode)
            {
                _questionData.RemoveCode(_code, null);
            }
            else
            {
                _questionData.AddCode(_code, null);
            }
            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            var other = change as QuestionDataCodeChange;
            // A match needs the same question id and the same code. ItemHash XORs the type, id and
            // code hashes to agree with this test.
            return other != null && other._questionData.Id == _questionData.Id && other._code == _code;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInDictionary(this);
        }

        public override int ItemHash
        {
            get { return (GetType().GetHashCode() ^ _questionData.Id.GetHashCode() ^ _code.GetHashCode()); }
        }
    }
}
