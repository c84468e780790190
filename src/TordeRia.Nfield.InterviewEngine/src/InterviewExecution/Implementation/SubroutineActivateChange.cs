/*
 * Undo record for activating a subroutine. The constructor captures the executing subroutine and
 * its CurrentOrder at that moment. UndoAsync deactivates the subroutine and puts that order back.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    class SubroutineActivateChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)] private IExecutingBlock _subroutineInstance;
        [ProtoMember(2)] private int _previousOrder;

        public override int LineNumber
        {
            // Casts the stored block to IExecutingSubroutine, so the block must be a subroutine.
            // The reported line is that of the block execution returns to.
            get { return ((IExecutingSubroutine)_subroutineInstance).ReturnTo.Element.LineNumber; }
        }

        public SubroutineActivateChange()
        {
        }

        internal SubroutineActivateChange(IExecutingBlock subroutineInstance)
        {
            Ensure.ArgumentNotNull(subroutineInstance, "subroutineInstance");
            _subroutineInstance = subroutineInstance;
            // Read at construction, so the change must be created before the subroutine's order
            // changes if undo is to restore the earlier value.
            _previousOrder = subroutineInstance.CurrentOrder;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            _subroutineInstance.Deactivate();
            _subroutineInstance.CurrentOrder = _previousOrder;

            return Task.CompletedTask;
        }
    }
}
