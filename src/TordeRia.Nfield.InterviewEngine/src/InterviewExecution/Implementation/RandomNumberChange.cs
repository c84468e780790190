/*
 * Records that the randomizer handed out random numbers, so that undoing the change rewinds the
 * randomizer's read index by that many numbers. Consecutive changes of this type merge into one
 * entry: FindSameItem looks up an existing entry in the history's dictionary, and SameItemAction
 * raises that entry's count.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class RandomNumberChange  : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        internal int _count;

        public RandomNumberChange()
        {
            // The count starts at one because each instance stands for at least one consumed
            // number.
            this._count = 1;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");
            cancellationToken.ThrowIfCancellationRequested();
            var randomizer = (IUndoRandomNumber)context.GetExtension<IRandomizer>();
            // A zero count is treated as one, which matches SameItemAction jumping straight from
            // zero to two.
            randomizer.UndoNumber(this._count == 0 ? 1 : this._count);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any other RandomNumberChange counts as the same item, whatever its count.
        /// </summary>
        public override bool IsSameItem(IChange change)
        {
            var randomNumberChange = change as RandomNumberChange;
            return randomNumberChange != null;
        }

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInDictionary(this);
        }

        /// <summary>
        /// Called on the entry already in the history when another number is consumed. For example,
        /// a count of 3 becomes 4, and the next undo rewinds four numbers.
        /// </summary>
        public override void SameItemAction(IChangeHistory changeHistory)
        {
            if (_count == 0)
            {
                _count = 2;
                return;
            }
            _count++;
        }

        public override int ItemHash
        {
            // The hash depends only on the type, so every instance of this change hashes alike and
            // can be looked up as one entry.
            get { return GetType().GetHashCode(); }
        }
    }
}
