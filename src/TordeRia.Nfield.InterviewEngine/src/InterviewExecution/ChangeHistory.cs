/*
 * Keeps an undo log of interview changes as a stack, newest on top. Add asks each change where its
 * duplicate would be found (FindSameItem may search the stack or the dictionary of unique
 * changes). When a duplicate exists, Add calls SameItemAction on it instead of pushing a second
 * entry. UndoAsync unwinds the stack newest first. RemoveLastRepeat cuts out the latest repeat
 * activation. LastActiveChange replays subroutine and repeat markers to find the innermost open
 * scope.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DependencyInjection;
    using ProtoBuf;
    using Implementation;

    [Binding(typeof(IChangeHistory))]
    [ProtoContract(AsReferenceDefault = true)]
    internal class ChangeHistory : IChangeHistory
    {
        [ProtoMember(1)]
        internal Stack<IChange> _changeStack = new Stack<IChange>();

        /// <summary>
        /// Not a ProtoMember, so only the stack is part of serialized state; keys are compared
        /// through ChangeComparer.
        /// </summary>
        internal Dictionary<IChange, IChange> _uniqueChanges = new Dictionary<IChange, IChange>(new ChangeComparer());

        public void Add(IChange change)
        {
            if (change == null)
            {
                return;
            }

            var sameChange = change.FindSameItem(this);

            if (sameChange != null)
            {
                sameChange.SameItemAction(this);
            }
            else
            {

                _changeStack.Push(change);
            }
        }

        /// <summary>
        /// Each change is popped before its undo is awaited, so a change whose undo throws is
        /// already off the stack. Cancellation is checked before each change.
        /// </summary>
        public async Task UndoAsync(
            IExecutionContext context,
            CancellationToken cancellationToken)
        {
            while (_changeStack.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var change = _changeStack.Pop();

                await change.UndoAsync(context, cancellationToken);
            }
        }

        /// <summary>
        /// Pops down to the newest Activate repeat change, dropping it and every repeat change
        /// above it. Non-repeat changes are pushed back in their original order, so top-first [A,
        /// RepeatDeactivate, B, RepeatActivate, C] becomes [A, B, C]. Without an Activate change,
        /// every repeat change is removed.
        /// </summary>
        public void RemoveLastRepeat()
        {
            Stack<IChange> tmpChangeStack = new Stack<IChange> ();
            while (_changeStack.Count > 0)
            {
                var change = _changeStack.Pop();
                if (!(change is IRepeatChange repeatChange))
                {
                    tmpChangeStack.Push(change);
                }
                else
                {
                    if (repeatChange.ChangeType == RepeatChangeType.Activate)
                    {
                        break;
                    }
                }
            }

            while (tmpChangeStack.Count > 0 )
            {
                _changeStack.Push(tmpChangeStack.Pop());
            }
        }

        /// <summary>
        /// The first call for an item stores it and returns null; later calls with an equal change
        /// return that stored first instance.
        /// </summary>
        public IChange FindSameChangeInDictionary(IChange change)
        {
            IChange foundChange;
            if (!_uniqueChanges.TryGetValue(change, out foundChange))
            {
                _uniqueChanges.Add(change, change);
            }

            return foundChange;
        }

        public IChange FindSameChangeInChangeStack(IChange change)
        {
            return _changeStack.FirstOrDefault(c => c.IsSameItem(change));
        }

        public IChange LastActiveChange() 
        {
            var subroutineStack = new Stack<IChange>();

            // Where enumerates the stack newest first, so Reverse lets the loop replay the markers
            // oldest first.
            var subroutineChanges = _changeStack.Where(
                c => c is SubroutineActivateChange || c is SubroutineDeactivateChange || c is RepeatActivateChange).Reverse();

            foreach (var change in subroutineChanges) 
            {
                if (change is SubroutineActivateChange)
                {
                    subroutineStack.Push(change);
                }
                else if (change is SubroutineDeactivateChange)
                {
                    subroutineStack.Pop();
                }
                else if (change is RepeatActivateChange repeatChange)
                {
                    // Stack enumeration runs top first, so FirstOrDefault gives the innermost open
                    // subroutine.
                    return subroutineStack.FirstOrDefault() ?? change;
                }
            }

            // When no repeat activation is met, the result is the innermost subroutine still open
            // after all markers, or null.
            return subroutineStack.FirstOrDefault();
        }
    }

    /// <summary>
    /// Dictionary lookups only work if changes that IsSameItem treats as equal also report the same
    /// ItemHash.
    /// </summary>
    internal class ChangeComparer : IEqualityComparer<IChange>
    {

        public bool Equals(IChange x, IChange y)
        {
            return x.IsSameItem(y);
        }

        public int GetHashCode(IChange obj)
        {
            return obj.ItemHash;
        }
    }
}
