/*
 * Records an order value for a repeat block as a protobuf-serializable change entry, so undoing
 * the change writes that order back onto the block. The history matches it against other order
 * changes for the same block instance through IsSameItem, ItemHash and FindSameItem.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class OrderChange : ChangeItemBase, IChange, IRepeatChange
    {
        [ProtoMember(1)]
        private IExecutingBlock _blockInstance;

        [ProtoMember(2)]
        private int _blockOrder;

        public OrderChange()
        {
        }

        internal OrderChange(IExecutingBlock repeatInstance, int repetitionOrder)
        {
            Ensure.ArgumentNotNull(repeatInstance, "repeatInstance");
            _blockInstance = repeatInstance;
            _blockOrder = repetitionOrder;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Completes synchronously; only cancellation before the write stops it.
            _blockInstance.CurrentOrder = _blockOrder;

            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            var repeatChange = change as IRepeatChange;
            // Interfaces cannot overload ==, so blocks are compared by reference: two order
            // changes on one block object match whatever orders they hold.
            return (repeatChange != null) && (repeatChange.ChangeType == RepeatChangeType.Order) && (_blockInstance == repeatChange.RepeatInstance);
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInDictionary(this);
        }

        public override int ItemHash => this.GetType().GetHashCode() ^ _blockInstance.GetHashCode();

        public RepeatChangeType ChangeType => RepeatChangeType.Order;

        public IExecutingBlock RepeatInstance => _blockInstance;
    }
}
