/*
 * Records that a repeat instance was deactivated, along with the repetitions array it held. Undo
 * reactivates the instance through IExecutingRepeat.ActivateRepeat, passing the position's current
 * repeat and the saved repetitions, and then makes the instance current. Matching changes are
 * looked up in the history's change stack rather than its dictionary.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class RepeatDeactivateChange : ChangeItemBase, IChange, IRepeatChange
    {
        [ProtoMember(1)]
        private readonly IExecutingBlock _repeatInstance;

        [ProtoMember(2)]
        private readonly int[] _repetitions;

        public RepeatDeactivateChange()
        {
        }

        internal RepeatDeactivateChange(IExecutingBlock repeatInstance, int[] repetitions)
        {
            Ensure.ArgumentNotNull(repeatInstance, "repeatInstance");
            Ensure.ArgumentNotNull(repetitions, "repetitions");
            _repeatInstance = repeatInstance;
            _repetitions = repetitions;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            cancellationToken.ThrowIfCancellationRequested();
            var position = context.GetExtension<IPosition>();
            ((IExecutingRepeat)_repeatInstance).ActivateRepeat(position.CurrentRepeat, _repetitions);
            // Set only after ActivateRepeat, which receives the previous current repeat.
            position.CurrentRepeat = _repeatInstance;

            return Task.CompletedTask;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInChangeStack(this);
        }

        #region RepeatChange Members

        public RepeatChangeType ChangeType
        {
            get { return RepeatChangeType.Deactivate; }
        }

        public IExecutingBlock RepeatInstance
        {
            get { return _repeatInstance; }
        }

        #endregion
    }
}
