/*
 * Undo record for deactivating a subroutine. It keeps the subroutine and the block it was set to
 * return to. UndoAsync reactivates the subroutine with that same return block.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    class SubroutineDeactivateChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)] private IExecutingBlock _subroutineInstance;
        [ProtoMember(2)] private IBlock _previousReturnTo;

        /// <summary>
        /// The field is typed IExecutingBlock for serialization, and this property casts in both
        /// directions, so the instance must implement both interfaces.
        /// </summary>
        private IExecutingSubroutine SubroutineInstance
        {
            get { return (IExecutingSubroutine)_subroutineInstance; }
            set { _subroutineInstance = (IExecutingBlock)value; }
        }

        public SubroutineDeactivateChange()
        {
        }

        internal SubroutineDeactivateChange(IExecutingSubroutine subroutineInstance)
        {
            Ensure.ArgumentNotNull(subroutineInstance, "subroutineInstance");
            SubroutineInstance = subroutineInstance;
            // Captured at construction while ReturnTo is still set; undo reactivates with exactly
            // this element.
            _previousReturnTo = SubroutineInstance.ReturnTo.Element;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            SubroutineInstance.ActivateSubroutine(_previousReturnTo);

            return Task.CompletedTask;
        }
    }
}
