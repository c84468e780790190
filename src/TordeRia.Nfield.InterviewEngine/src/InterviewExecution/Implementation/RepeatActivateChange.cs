/*
 * Records that a repeat instance was activated. Undo deactivates the instance and makes whatever
 * Deactivate returns the position's current repeat. The change matches a Deactivate change on the
 * very same instance, compared by reference. When matched, SameItemAction asks the history to
 * remove its last repeat.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class RepeatActivateChange : ChangeItemBase, IChange, IRepeatChange
    {
        [ProtoMember(1)]
        private readonly IExecutingBlock _repeatInstance;

        public RepeatActivateChange()
        {
        }

        internal RepeatActivateChange(IExecutingBlock repeatInstance)
        {
            Ensure.ArgumentNotNull(repeatInstance, "repeatInstance");
            // The line number is taken from the repeat instance.
            LineNumber = repeatInstance.LineNumber;
            _repeatInstance = repeatInstance;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            cancellationToken.ThrowIfCancellationRequested();
            var position = context.GetExtension<IPosition>();
            position.CurrentRepeat = _repeatInstance.Deactivate();

            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            var repeatChange = change as IRepeatChange;
            return repeatChange != null && repeatChange.ChangeType == RepeatChangeType.Deactivate &&
                   ReferenceEquals(_repeatInstance, repeatChange.RepeatInstance);
        }

        public override void SameItemAction(IChangeHistory changeHistory)
        {
            changeHistory.RemoveLastRepeat();
        }

        #region RepeatChange Members

        public RepeatChangeType ChangeType
        {
            get { return RepeatChangeType.Activate; }
        }

        public IExecutingBlock RepeatInstance
        {
            get { return _repeatInstance; }
        }

        #endregion
    }
}
